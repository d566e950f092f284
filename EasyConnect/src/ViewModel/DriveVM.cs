using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace EasyConnect.ViewModel
{
    /// <summary>
    /// A folder of the NAS mapped to a drive letter over SFTP.
    /// </summary>
    public class DriveVM : ConnectionVM
    {
        #region "Private MemberVariable..."
        string _driveName = "";
        char   _driveLetter;
        char   _mountedLetter;
        bool   _isADMConnected;
        #endregion



        #region "Constructor..."
        public DriveVM()
            : base( ConnTypes.MapDrive )
        {
            Address = "";
            Username = "";
            Password = "";
            DriveRootFolder = "";
            DriveLetterList = new List<string>();
        }
        #endregion



        #region "Public Property..."
        /// <summary>
        /// The NAS's address (its ADM's ADMAddress).
        /// </summary>
        public string Address { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The NAS's SFTP port.
        /// </summary>
        public int RemotePort { get; set; }

        public char DriveLetter
        {
            get { return _driveLetter; }
            set
            {
                _driveLetter = value;
                OnPropertyChanged( "DriveLetter" );
                OnPropertyChanged( "DrivePath" );
                OnPropertyChanged( "TitleName" );
            }
        }

        /// <summary>
        /// The letters the wizard offers, as "X:".
        /// </summary>
        public List<string> DriveLetterList { get; set; }

        /// <summary>
        /// The NAS folder mapped, as the NAS names it ("/Public/Photos"; "/" for all share folders).
        /// </summary>
        public string DriveRootFolder { get; set; }

        public string DriveName
        {
            get { return _driveName; }
            set
            {
                _driveName = value;
                OnPropertyChanged( "DriveName" );
                OnPropertyChanged( "TitleName" );
            }
        }

        public string DrivePath
        {
            get { return DriveLetter + @":\"; }
        }

        public bool IsRememberPW { get; set; }

        /// <summary>
        /// Mapped when its ADM has connected at start.
        /// </summary>
        public bool IsAutoMount { get; set; }

        public bool IsOpenWhenFinished { get; set; }

        public bool IsADMConnected
        {
            get { return _isADMConnected; }
            set
            {
                _isADMConnected = value;
                OnPropertyChanged( "IsADMConnected" );
            }
        }

        public override string TitleName
        {
            get { return string.Format( "{0} ({1}:)", DriveName, DriveLetter ); }
        }
        #endregion



        #region "Public Method..."
        /// <summary>
        /// Maps the folder to the drive letter through the Windows host: `net use` with SSHFS-Win's provider, whose
        /// \\sshfs.r\user@host!port\path names a folder from the SFTP root.
        /// </summary>
        public override bool StartConnect()
        {
            //An edit may have changed the letter of a mapped drive: the old mapping goes first
            StopConnect();
            Status = ConnStatus.Connecting;

            string folder = DriveRootFolder.Trim( '/' ).Replace( '/', '\\' );
            string remote = string.Format( @"\\sshfs.r\{0}@{1}!{2}\{3}", Username, Address, RemotePort, folder ).TrimEnd( '\\' );
            bool isMounted = Run_Net_Use( string.Format( "use {0}: \"{1}\" \"{2}\" /user:\"{3}\" /persistent:no",
                                                         DriveLetter, remote, Password, Username ) );

            if ( Status == ConnStatus.Abort )
            {
                if ( isMounted )
                    Run_Net_Use( string.Format( "use {0}: /delete /y", DriveLetter ) );
                return ( false );
            }

            if ( isMounted )
                _mountedLetter = DriveLetter;
            Status = isMounted ? ConnStatus.Mounted : ConnStatus.Disconnected;
            return ( isMounted );
        }

        public override void StopConnect()
        {
            if ( _mountedLetter != '\0' )
                Run_Net_Use( string.Format( "use {0}: /delete /y", _mountedLetter ) );
            _mountedLetter = '\0';
            Status = ConnStatus.Null;
        }

        public override void Open()
        {
            Process.Start( DrivePath );
        }
        #endregion



        #region "Protected Method..."
        protected override string Get_Information_Text()
        {
            return Get_Information_Line( "str_info_drive", "Drive", DrivePath ) +
                   Get_Information_Line( "str_info_folder", "Folder", DriveRootFolder ) +
                   Get_Information_Line( "str_info_address", "Address", string.Format( "{0}:{1}", Address, RemotePort ) ) +
                   Get_Information_Line( "str_info_username", "Username", Username ) +
                   Get_Information_Line( "str_info_status", "Status", StatusText );
        }
        #endregion



        #region "Private Method..."
        static bool Run_Net_Use( string arguments )
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo( "net", arguments );
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using ( Process process = Process.Start( info ) )
                {
                    process.WaitForExit();
                    return ( process.ExitCode == 0 );
                }
            }
            catch ( Exception )
            {
                return ( false );
            }
        }
        #endregion
    }
}
