/*
 * Runs the update-info download behind a progress dialog and closes with OK when it succeeds. The
 * constructor binds the progress bar to the given download view model and subscribes to its
 * completion event. The download starts only when the window loads, and Cancel stops it before
 * closing.
 */
using EvviVio.Controls;
using EvviVio.MVVM.ViewModels;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Utility;

namespace LiveUpdate
{
    /// <summary>
    /// CheckUpdateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CheckUpdateDialog : BaseDialog
    {
        private DownloadVM _downloader = null;

        public CheckUpdateDialog(DownloadVM downloader)
        {
            InitializeComponent();
            this.ViewModelButtons.Build_Button_List(ButtonOptions.Cancel);
            this.ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_stop");
            this._downloader = downloader;
            this.PGB_Update.DataContext = this._downloader;
            this._downloader.Event_Download_Info_Completed += new EventHandler<DownloadVM.DownloadEventArgs>(On_Download_Completed);
        }

        private void On_Download_Completed(object sender, DownloadVM.DownloadEventArgs e)
        {
            // Any non-Success result keeps the dialog open and shows the error text.
            if (e.Result == DownloadVMResult.Success)
            {
                this.Execute_Close(ButtonResult.OK);
            }
            else
            {
                //更新失败！
                TXT_Desc.Text = LanguageControl.GetString("str_error");
                TXT_Download_Erorr.Visibility = Visibility.Visible;
            }
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            _downloader.DownloadUpdateInfo();
        }

        public override bool On_Button_Cancel_Click()
        {
            // The download is stopped first, before the base handler closes the dialog.
            _downloader.CancelDownloadUpdateInfo();
            return base.On_Button_Cancel_Click();
        }
    }
}
