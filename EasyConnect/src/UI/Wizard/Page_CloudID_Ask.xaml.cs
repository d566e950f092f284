using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ASTUIWidget.Wizards;
using EasyConnect.ViewModel;
using Utility;

namespace EasyConnect.UI.Wizard
{
	/// <summary>
	/// First page of adding a connection: asks the NAS's Cloud ID, then hands the wizard on to Page_Login.
	/// </summary>
	public partial class Page_CloudID_Ask : BaseWizardPage
	{
		#region Private Fields

		AdmVM _vm = null;
		string _cmdKey = null;
		List<String> _lsIDnUsername = null;

		#endregion

		#region Constructors

		/// <param name="cmdKey">the wizard's command key, handed on to Page_Login</param>
		/// <param name="admVM">the new connection</param>
		/// <param name="lsIDnUsername">the "CloudID (username)" titles of the existing connections</param>
		public Page_CloudID_Ask(string cmdKey, AdmVM admVM, List<String> lsIDnUsername)
		{
			this.InitializeComponent();

			_cmdKey = cmdKey;
			_vm = admVM;
			_lsIDnUsername = lsIDnUsername;

			this.Title = LanguageControl.GetString("str_login_title");
			TXT_Title.Title = LanguageControl.GetString("str_addconn_adm");
			TxtBox_CloudID.Text = _vm.CloudID;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Click Next: Page_Login reads the connection from WizardData in its constructor and ends the wizard.
		/// </summary>
		public override bool On_Next()
		{
			_vm.CloudID = TxtBox_CloudID.Text.Trim();

			WizardData[WizardDataKey.CmdKey] = _cmdKey;
			WizardData[WizardDataKey.NewVM] = _vm;
			WizardData[WizardDataKey.IDnUsername] = _lsIDnUsername;

			Page_Login page = new Page_Login();
			page.IsLastPage = true;
			Go_To_Next_Page(page, true);

			return base.On_Next();
		}

		#endregion

		#region Event Handlers

		private void On_WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			TxtBox_CloudID.Focus();
		}

		private void On_TXTBox_CloudID_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.CanGoToNextPage = TxtBox_CloudID.Text.Trim().Length > 0;
		}

		#endregion
	}
}
