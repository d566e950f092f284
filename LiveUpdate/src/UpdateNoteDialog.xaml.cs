/*
 * Update notice dialog: OK and Cancel are relabelled "download now" and "later" through string
 * keys, the localized description is formatted with the app name and version, and the release
 * notes fill a text box.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EvviVio.Controls;
using Utility;
using EvviVio.MVVM.ViewModels;

namespace LiveUpdate
{
  /// <summary>
  /// UpdateNoteDialog.xaml 的互動邏輯
  /// </summary>
  public partial class UpdateNoteDialog : BaseDialog
  {
    public UpdateNoteDialog(string Name, string Ver, string Note)
    {
      InitializeComponent();

      ViewModelButtons.Build_Button_List(ButtonOptions.Cancel | ButtonOptions.OK);

      ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_download_now");
      ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_later");

      string descStr = string.Format(LanguageControl.GetString("str_new_update_desc"), Name, Ver);
      TXT_Desc.Text = descStr;

      TXTBox_Note.Text = Note;
    }
  }
}
