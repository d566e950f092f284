/*
 * Wizard page that takes an administrator username and password, checks them by logging in through
 * the bound AdmVM, and on Next checks the SFTP service before opening the drive-mapping page. The
 * parameterless constructor reads its state from the shared WizardData, while the three-argument
 * one writes its arguments into WizardData and takes a snapshot of the credentials so that Cancel
 * can restore them. _tempPW holds the last password that passed login and is written back to the
 * view model when the password box unloads. Every edit to either field recomputes whether Next is
 * allowed, including a check that the cloud ID and username pair is not already in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ASTUIWidget.Wizards;
using EasyConnect.ViewModel;
using Utility;

namespace EasyConnect.UI.Wizard
{
	/// <summary>
	/// Interaction logic for Page_Login.xaml
	/// </summary>
	public partial class Page_Login : BaseWizardPage
	{
		#region Private Fields
		
		AdmVM _vm = null;
		string _cmdKey = null;
		/// <summary>
		/// Starts as the password the page opened with and is replaced only after LoginADM
		/// succeeds.
		/// </summary>
		string _tempPW = null;

		/// <summary>
		/// Snapshot of username, password and remember flag, used only by the Edit branch of
		/// On_Cancel.
		/// </summary>
		AdmVM _tempVM = null;
		/// <summary>
		/// Entries in the form "cloudID (username)", matched in CheckIDnUsernameExist.
		/// </summary>
		List<String> _lsIDnUsername = null;
		DriveVM _driveVM = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor to add a connection
		/// </summary>
		public Page_Login()
		{
			this.InitializeComponent();

			_vm = WizardData[WizardDataKey.NewVM] as AdmVM;
			_cmdKey = WizardData[WizardDataKey.CmdKey] as String;
			_lsIDnUsername = WizardData[WizardDataKey.IDnUsername] as List<String>;

			// Specify window title
			this.Title = LanguageControl.GetString("str_login_title");

			// Bind datasource
			this.DataContext = _vm;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cmdKey"></param>
		/// <param name="admVM"></param>
		/// <param name="driveVM"></param>
		public Page_Login(string cmdKey, AdmVM admVM, DriveVM driveVM)
		{
			this.InitializeComponent();

			// Each chained assignment stores the argument both in the field and in WizardData, so
			// later pages read the same objects.
			WizardData[WizardDataKey.CmdKey] = _cmdKey = cmdKey;
			WizardData[WizardDataKey.NewVM] = _driveVM = driveVM;
			WizardData[WizardDataKey.AdmVM] = _vm = admVM;

			// Create temp var to store for cancelling
			_tempVM = new AdmVM();

			// Set Text & Visibility
			if (cmdKey.Equals(WizardDataKey.CmdKey_CreateDrive))
			{
				TXT_Title.Title = LanguageControl.GetString("str_addconn_drive");
			}
			else if (cmdKey.Equals(WizardDataKey.CmdKey_Edit))
			{
				TXT_Title.Title = LanguageControl.GetString("str_edit_map_drive");
				TxtBox_User.IsEnabled = false;				// disable modify username
			}
			
			// The snapshot is copied before the DataContext is bound, so edits made through the
			// bindings do not reach it.
			_tempVM.Username = _vm.Username;
			_tempVM.Password = _tempPW = _vm.Password;
			_tempVM.IsRememberPW = _vm.IsRememberPW;

			// Bind datasource
			this.DataContext = _vm;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Click Finish
		/// </summary>
		/// <returns></returns>
		public override bool? On_Finish()
		{
			// On failed login the error text is shown and null is returned instead of the base
			// result.
			if (!_vm.LoginADM(_vm.Username, _vm.Password))
			{
				TXT_Login_Erorr.Visibility = System.Windows.Visibility.Visible;
				return null;
			}

			_tempPW = _vm.Password;

			return base.On_Finish();
		}

		public override bool On_Next()
		{
			if (!_vm.LoginADM(_vm.Username, _vm.Password))
			{
				TXT_Login_Erorr.Visibility = System.Windows.Visibility.Visible;
				return false;
			}

			_tempPW = _vm.Password;

			{
				// check SFTP service and get sftp port number
				int sftpPortNo = 0;
				// CheckSFTP writes the port into sftpPortNo by ref. If the status is not OK and
				// the user declines to turn the service on, the page stays put.
				AdmVM.SFtpStatus sftpStatus = _vm.CheckSFTP(ref sftpPortNo);
				if (sftpStatus != AdmVM.SFtpStatus.OK)
				{
					bool isUserAgreeTurnOnSFTP = _vm.ShowSFTPServiceErrorState(sftpStatus, sftpPortNo);
					if (!isUserAgreeTurnOnSFTP)
					{
						return false;
					}
				}

				// The port and the accepted password are copied into the drive view model before
				// it is passed to Page_MapDrive.
				_driveVM.RemotePort = sftpPortNo;
				_driveVM.Password = _tempPW;
			}

			Go_To_Next_Page(new Page_MapDrive(_vm, _driveVM, null), true);

			return base.On_Next();
		}

		/// <summary>
		/// Click Cancel
		/// </summary>
		/// <returns></returns>
		public override bool On_Cancel()
		{
			// In add mode Cancel logs out the session opened by login. In edit mode it restores
			// the values saved in the constructor.
			if (_cmdKey.Equals(WizardDataKey.CmdKey_AddConnection_ADM))
			{
				_vm.LogoutADM();
			}
			else if (_cmdKey.Equals(WizardDataKey.CmdKey_Edit))
			{
				_vm.Username = _tempVM.Username;
				_vm.Password = _tempVM.Password;
				_vm.IsRememberPW = _tempVM.IsRememberPW;
			}

			return base.On_Cancel();
		}

		/// <summary>
		/// Click Previous
		/// </summary>
		/// <returns></returns>
		public override bool On_Previous()
		{
			// Only add mode logs out here. Edit mode keeps the edited values.
			if (_cmdKey.Equals(WizardDataKey.CmdKey_AddConnection_ADM))
			{
				_vm.LogoutADM();
			}
			
			return base.On_Previous();
		}

		#endregion

		#region Event Handlers

		private void On_WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			// A prefilled username, as in edit mode, moves focus straight to the password box.
			if (TxtBox_User.Text != "")
			{
				PwdBox_Pwd.Focus();
			}
			else
			{
				TxtBox_User.Focus();
			}
		}

		private void On_TXTBox_UserName_TextChanged(object sender, TextChangedEventArgs e)
		{
			_Update_UI();
		}
		
		private void On_PwdBox_PWD_TextChanged(object sender, RoutedEventArgs e)
		{
			_Update_UI();
		}

    private void On_PwdBox_Pwd_Unloaded(object sender, RoutedEventArgs e)
    {
      // On unload the view model gets back the last password that passed LoginADM, or the one
      // the page opened with, whatever the bound password box last held.
      this._vm.Password = _tempPW;
    }
		private void On_CKB_RememberPW_CheckChanged(object sender, RoutedEventArgs e)
		{
			// The note appears only when a drive view model was supplied and the box is checked.
			if (_driveVM != null && CKB_RememberPW.IsChecked == true)
			{
				TXT_Note.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				TXT_Note.Visibility = System.Windows.Visibility.Hidden;
			}

		}
		#endregion

		#region Private Methods

		private void _Update_UI()
		{
			// The null checks cover handlers that fire before the named controls exist.
			if (TxtBox_User != null && PwdBox_Pwd != null && TxtBox_User.Text.Length > 0 && PwdBox_Pwd.Password.Length > 0)
			{
				this.CanGoToNextPage = true;
			}
			else
			{
				this.CanGoToNextPage = false;
			}
			// Runs after the emptiness check, so a duplicate entry can turn Next back off.
			CheckIDnUsernameExist();
			if (TXT_Login_Erorr != null)
			{
				TXT_Login_Erorr.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		void CheckIDnUsernameExist()
		{
			if (_lsIDnUsername != null)
			{
				// For example, CloudID "abc" and username "Admin" give "abc (Admin)", which
				// matches "ABC (admin)" because the comparison ignores case.
				string idnUsername = string.Format("{0} ({1})", _vm.CloudID, TxtBox_User.Text);
				foreach (var member in _lsIDnUsername)
				{
					if (string.Compare(idnUsername, member, true) == 0)
					{
						ToolTip tip = new ToolTip { Content = LanguageControl.GetString("str_wizard_same_cloudid_and_username_warning") };
						TxtBox_User.ToolTip = tip;
						tip.Placement = PlacementMode.Bottom; tip.PlacementTarget = TxtBox_User; tip.StaysOpen = true; tip.IsOpen = true;
						BD_UsernameError.BorderBrush = Brushes.Red;
						TxtBox_User.UpdateLayout();
						this.CanGoToNextPage = false;
						break;
					}
					else
					{
						// Each non-matching entry clears any warning, and the loop stops at a
						// match, so a match always leaves the warning shown.
						if (TxtBox_User.ToolTip is ToolTip tip)
						{
							tip.StaysOpen = false; tip.IsOpen = false;TxtBox_User.ToolTip = null;
						}
						BD_UsernameError.ClearValue(Border.BorderBrushProperty);
					}
				}
				return;
			}
		}

		#endregion
	}
}
