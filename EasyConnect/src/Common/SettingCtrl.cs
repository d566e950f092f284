using System.Reflection;
using Microsoft.Win32;

namespace EasyConnect.Common
{
    /// <summary>
    /// The program's settings beside the language: starting with Windows, kept as the program's entry in
    /// HKCU\Software\Microsoft\Windows\CurrentVersion\Run, which starts it with -autostart (App's IsAutoStart).
    /// </summary>
    public class SettingCtrl
    {
        #region "Private MemberVariable..."
        const string REG_RUN_PATH = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string REG_RUN_NAME = "EZ Connect";
        #endregion



        #region "Public Property..."
        public static readonly SettingCtrl Settings = new SettingCtrl();

        /// <summary>
        /// Whether Windows starts the program at sign-in.
        /// </summary>
        public bool IsAutoStart { get; set; }
        #endregion



        #region "Public Method..."
        public void LoadSetting()
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_RUN_PATH ) )
            {
                IsAutoStart = key.GetValue( REG_RUN_NAME ) != null;
            }
        }

        public void SaveSetting()
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_RUN_PATH ) )
            {
                if ( IsAutoStart )
                    key.SetValue( REG_RUN_NAME, string.Format( "\"{0}\" -autostart", Assembly.GetEntryAssembly().Location ) );
                else
                    key.DeleteValue( REG_RUN_NAME, false );
            }
        }
        #endregion
    }
}
