/*
 * Fills the language list and the start-with-Windows box from the given LanguageControl and the
 * shared SettingCtrl.Settings, then on OK loads the chosen language and saves the flag.
 */
using EasyConnect.Common;
using EvviVio.Controls;
using Utility;

namespace EasyConnect.UI.Dialog
{
    /// <summary>
    /// The program's settings: its language and whether it starts with Windows. OK applies both.
    /// </summary>
    public partial class Dlg_Setting : BaseDialog
    {
        LanguageControl _langCtrl;

        public Dlg_Setting(LanguageControl langCtrl)
        {
            InitializeComponent();

            _langCtrl = langCtrl;
            CMB_Lang.ItemsSource = langCtrl.Languages;
            CMB_Lang.SelectedItem = langCtrl.CurrentLanguage;
            CKB_AutoStart.IsChecked = SettingCtrl.Settings.IsAutoStart;
        }

        public override bool On_Button_OK_Click()
        {
            // With no language selected the cast yields null and the language is kept, while the
            // auto-start flag is still written and saved.
            LanguageData data = CMB_Lang.SelectedItem as LanguageData;
            if (data != null)
                _langCtrl.LoadLanguage(data.Name);

            SettingCtrl.Settings.IsAutoStart = CKB_AutoStart.IsChecked == true;
            SettingCtrl.Settings.SaveSetting();
            return true;
        }
    }
}
