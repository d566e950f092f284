using System;
using System.Collections.Generic;
using System.Reflection;
using EasyConnect.ViewModel;
using Microsoft.Win32;

namespace EasyConnect.RegOperation
{
    /// <summary>
    /// What the program keeps under HKCU\Software\DALTANIA\Easy Connect (beside LanguageControl's "lang"):
    /// each ADM connection as a key of Connections named by its TitleName, its drives as keys under it named by
    /// theirs, the background tip flag, the main window's title and the version. A password is kept only when
    /// its connection remembers it.
    /// </summary>
    public static class RegMethod
    {
        #region "Private MemberVariable..."
        const string REG_PATH             = @"Software\DALTANIA\Easy Connect";
        const string REG_CONNECTIONS_PATH = REG_PATH + @"\Connections";
        #endregion



        #region "Connections..."
        /// <summary>
        /// The kept ADM connections, each with its drives in GetDriveList(); the drives are not in the collection.
        /// </summary>
        public static ConnectionCollection LoadConections()
        {
            ConnectionCollection connections = new ConnectionCollection();

            using ( RegistryKey connKey = Registry.CurrentUser.CreateSubKey( REG_CONNECTIONS_PATH ) )
            {
                foreach ( string admName in connKey.GetSubKeyNames() )
                {
                    using ( RegistryKey admKey = connKey.OpenSubKey( admName ) )
                    {
                        AdmVM adm = new AdmVM();
                        adm.CloudID      = Get_String( admKey, "CloudID" );
                        adm.Username     = Get_String( admKey, "Username" );
                        adm.Password     = Get_String( admKey, "Password" );
                        adm.IsRememberPW = Get_Bool( admKey, "IsRememberPW" );

                        foreach ( string driveName in admKey.GetSubKeyNames() )
                        {
                            using ( RegistryKey driveKey = admKey.OpenSubKey( driveName ) )
                            {
                                DriveVM drive = new DriveVM();
                                drive.Address            = Get_String( driveKey, "Address" );
                                drive.Username           = Get_String( driveKey, "Username" );
                                drive.Password           = Get_String( driveKey, "Password" );
                                drive.RemotePort         = Convert.ToInt32( driveKey.GetValue( "RemotePort", 0 ) );
                                drive.DriveLetter        = Get_String( driveKey, "DriveLetter" ).PadRight( 1 )[ 0 ];
                                drive.DriveRootFolder    = Get_String( driveKey, "DriveRootFolder" );
                                drive.DriveName          = Get_String( driveKey, "DriveName" );
                                drive.IsRememberPW       = Get_Bool( driveKey, "IsRememberPW" );
                                drive.IsAutoMount        = Get_Bool( driveKey, "IsAutoMount" );
                                drive.IsOpenWhenFinished = Get_Bool( driveKey, "IsOpenWhenFinished" );
                                adm.AddDrive( drive );
                            }
                        }

                        connections.Add( adm );
                    }
                }
            }

            return ( connections );
        }

        /// <summary>
        /// Keeps the ADM connection and all its drives.
        /// </summary>
        public static void SaveAdmConnection( AdmVM adm )
        {
            using ( RegistryKey admKey = Registry.CurrentUser.CreateSubKey( REG_CONNECTIONS_PATH + @"\" + adm.TitleName ) )
            {
                admKey.SetValue( "CloudID", adm.CloudID );
                admKey.SetValue( "Username", adm.Username );
                admKey.SetValue( "Password", adm.IsRememberPW ? adm.Password : "" );
                admKey.SetValue( "IsRememberPW", adm.IsRememberPW ? 1 : 0 );

                foreach ( DriveVM drive in adm.GetDriveList() )
                    Save_Drive( admKey, adm, drive );
            }
        }

        /// <summary>
        /// Keeps one drive of the ADM connection.
        /// </summary>
        public static void SaveDriveConnection( AdmVM adm, DriveVM drive )
        {
            using ( RegistryKey admKey = Registry.CurrentUser.CreateSubKey( REG_CONNECTIONS_PATH + @"\" + adm.TitleName ) )
            {
                Save_Drive( admKey, adm, drive );
            }
        }

        public static void RemoveAdmConnection( string titleName )
        {
            using ( RegistryKey connKey = Registry.CurrentUser.CreateSubKey( REG_CONNECTIONS_PATH ) )
            {
                connKey.DeleteSubKeyTree( titleName, false );
            }
        }

        public static void RemoveDriveConnection( AdmVM adm, string titleName )
        {
            using ( RegistryKey admKey = Registry.CurrentUser.CreateSubKey( REG_CONNECTIONS_PATH + @"\" + adm.TitleName ) )
            {
                admKey.DeleteSubKeyTree( titleName, false );
            }
        }
        #endregion



        #region "Program..."
        public static void SetMainWindowTitle( string title )
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_PATH ) )
            {
                key.SetValue( "MainWindowTitle", title ?? "" );
            }
        }

        /// <summary>
        /// Whether the tip that the program goes on in the tray is still to be shown (true until it was).
        /// </summary>
        public static bool GetRunBackgroundTipFlag()
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_PATH ) )
            {
                return ( Convert.ToInt32( key.GetValue( "RunBackgroundTip", 1 ) ) != 0 );
            }
        }

        public static void SetRunBackgroundTipFlag( bool isShow )
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_PATH ) )
            {
                key.SetValue( "RunBackgroundTip", isShow ? 1 : 0 );
            }
        }

        /// <summary>
        /// The version kept by the installer or an update, else the program's own.
        /// </summary>
        public static string Get_Current_Version()
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( REG_PATH ) )
            {
                return ( Convert.ToString( key.GetValue( "Version", Assembly.GetExecutingAssembly().GetName().Version.ToString() ) ) );
            }
        }
        #endregion



        #region "Private Method..."
        /// <summary>
        /// Writes the drive under its TitleName, first dropping the keys of drives the ADM no longer has under
        /// that name (a drive renamed or given another letter).
        /// </summary>
        static void Save_Drive( RegistryKey admKey, AdmVM adm, DriveVM drive )
        {
            List<string> names = new List<string>();
            foreach ( DriveVM item in adm.GetDriveList() )
                names.Add( item.TitleName );
            foreach ( string name in admKey.GetSubKeyNames() )
            {
                if ( names.Contains( name ) == false )
                    admKey.DeleteSubKeyTree( name, false );
            }

            using ( RegistryKey driveKey = admKey.CreateSubKey( drive.TitleName ) )
            {
                driveKey.SetValue( "Address", drive.Address );
                driveKey.SetValue( "Username", drive.Username );
                driveKey.SetValue( "Password", drive.IsRememberPW ? drive.Password : "" );
                driveKey.SetValue( "RemotePort", drive.RemotePort );
                driveKey.SetValue( "DriveLetter", drive.DriveLetter.ToString() );
                driveKey.SetValue( "DriveRootFolder", drive.DriveRootFolder );
                driveKey.SetValue( "DriveName", drive.DriveName );
                driveKey.SetValue( "IsRememberPW", drive.IsRememberPW ? 1 : 0 );
                driveKey.SetValue( "IsAutoMount", drive.IsAutoMount ? 1 : 0 );
                driveKey.SetValue( "IsOpenWhenFinished", drive.IsOpenWhenFinished ? 1 : 0 );
            }
        }

        static string Get_String( RegistryKey key, string name )
        {
            return ( Convert.ToString( key.GetValue( name, "" ) ) );
        }

        static bool Get_Bool( RegistryKey key, string name )
        {
            return ( Convert.ToInt32( key.GetValue( name, 0 ) ) != 0 );
        }
        #endregion
    }
}
