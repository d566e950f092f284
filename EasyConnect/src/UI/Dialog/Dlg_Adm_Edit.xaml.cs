using EasyConnect.ViewModel;
using EvviVio.Controls;

namespace EasyConnect.UI.Dialog
{
    /// <summary>
    /// Edits an ADM connection's password and whether it is remembered; OK writes them to the view model,
    /// Cancel leaves it as it was.
    /// </summary>
    public partial class Dlg_Adm_Edit : BaseDialog
    {
        AdmVM _vm;

        public Dlg_Adm_Edit(AdmVM vm)
        {
            InitializeComponent();

            _vm = vm;
            TXTBOX_CloudID.Text = vm.CloudID;
            TXTBOX_User.Text = vm.Username;
            PwdBox_Pwd.Password = vm.Password;
            CKB_RememberPW.IsChecked = vm.IsRememberPW;
        }

        public override bool On_Button_OK_Click()
        {
            _vm.Password = PwdBox_Pwd.Password;
            _vm.IsRememberPW = CKB_RememberPW.IsChecked == true;
            return true;
        }
    }
}
