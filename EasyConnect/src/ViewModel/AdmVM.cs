using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BaseCGI;
using EasyConnect.Kernel;
using Utility;

namespace EasyConnect.ViewModel
{
    /// <summary>
    /// A connection to an ADM (the NAS's web API) found by its Cloud ID, with the drives mapped from it.
    /// </summary>
    public class AdmVM : ConnectionVM
    {
        #region "Types..."
        public enum SFtpStatus
        {
            OK,
            Disabled,
            Error
        }
        #endregion



        #region "Private MemberVariable..."
        const int KEEPALIVE_MILLISECONDS = 30000;
        //A woken NAS may take this long to boot: until then a failing connect is retried
        static readonly TimeSpan WOW_RETRY_TIME = TimeSpan.FromMinutes( 5 );

        readonly CgiCtrl       _cgi = new CgiCtrl();
        readonly List<DriveVM> _driveList = new List<DriveVM>();
        string                 _site;
        string                 _cloudID = "";
        string                 _username = "";
        WowInfo                _wowInfo;
        DateTime?              _wowWakeupTime;
        Timer                  _keepAliveTimer;
        #endregion



        #region "Constructor..."
        public AdmVM()
            : base( ConnTypes.ADM )
        {
            Password = "";
            ADMAddress = "";
        }
        #endregion



        #region "Public Property..."
        public string CloudID
        {
            get { return _cloudID; }
            set
            {
                _cloudID = value;
                OnPropertyChanged( "CloudID" );
                OnPropertyChanged( "TitleName" );
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged( "Username" );
                OnPropertyChanged( "TitleName" );
            }
        }

        public string Password { get; set; }

        public bool IsRememberPW { get; set; }

        /// <summary>
        /// The NAS's address chosen by the last look-up: its LAN address in the local subnet, else its WAN address.
        /// </summary>
        public string ADMAddress { get; private set; }

        /// <summary>
        /// "CloudID (username)", the form Page_Login's duplicate check compares.
        /// </summary>
        public override string TitleName
        {
            get { return string.Format( "{0} ({1})", CloudID, Username ); }
        }

        /// <summary>
        /// True for a while after the NAS was woken: MainWindow keeps retrying the connect while it boots.
        /// </summary>
        public bool WowNeedReTryConnect
        {
            get { return _wowWakeupTime.HasValue && DateTime.Now - _wowWakeupTime.Value < WOW_RETRY_TIME; }
        }
        #endregion



        #region "Connection..."
        /// <summary>
        /// Finds the NAS by its Cloud ID and logs in; on failure the state is Disconnected and OnConnectionBreak is raised.
        /// While connected the session is checked every 30 seconds, and a lost one raises OnConnectionBreak too.
        /// </summary>
        public override bool StartConnect()
        {
            Status = ConnStatus.Connecting;

            //Without a password (not remembered) there is nothing to try: the user logs in through Edit
            if ( string.IsNullOrEmpty( Password ) )
            {
                Status = ConnStatus.Disconnected;
                return ( false );
            }

            bool isLogin = Find_Nas() && LoginADM( Username, Password );

            if ( Status == ConnStatus.Abort )
            {
                if ( isLogin )
                    LogoutADM();
                return ( false );
            }

            if ( isLogin == false )
            {
                Status = ConnStatus.Disconnected;
                EnableDelayReconnect = false;
                Raise_ConnectionBreak();
                return ( false );
            }

            //The Orbweb account the NAS wakes through, kept for when the NAS sleeps
            WowInfo wowInfo = new WowInfo();
            if ( _cgi.GetWowInfomation( ref wowInfo ) == (long)CGIErrorCode.SUCCESS )
                _wowInfo = wowInfo;

            ConnectionBreakCount = 0;
            _wowWakeupTime = null;
            Set_Drives_Connected( true );
            Status = ConnStatus.Connected;

            _keepAliveTimer = new Timer( On_KeepAlive_Timer, null, KEEPALIVE_MILLISECONDS, KEEPALIVE_MILLISECONDS );
            return ( true );
        }

        public override void StopConnect()
        {
            Stop_KeepAlive();
            if ( _cgi.IsLogin )
                LogoutADM();
            Set_Drives_Connected( false );
            Status = ConnStatus.Null;
        }

        /// <summary>
        /// Opens the ADM's web page in the browser.
        /// </summary>
        public override void Open()
        {
            if ( _site != null )
                Process.Start( _site );
        }

        /// <summary>
        /// Logs in to the NAS, looking it up by its Cloud ID first when no look-up was made yet.
        /// </summary>
        public bool LoginADM( string user, string pwd )
        {
            if ( _site == null && Find_Nas() == false )
                return ( false );

            return ( _cgi.Login( _site, user, pwd ) == (long)CGIErrorCode.SUCCESS );
        }

        public void LogoutADM()
        {
            _cgi.Logout();
        }
        #endregion



        #region "SFTP & Folders..."
        /// <summary>
        /// The state of the NAS's SFTP service; port gets the service's port, on or off.
        /// </summary>
        public SFtpStatus CheckSFTP( ref int port )
        {
            SftpInfo info = new SftpInfo();
            if ( _cgi.GetSFTP( ref info ) != (long)CGIErrorCode.SUCCESS )
                return ( SFtpStatus.Error );

            int.TryParse( info.Port, out port );
            return ( info.IsEnable ? SFtpStatus.OK : SFtpStatus.Disabled );
        }

        /// <summary>
        /// Tells the user why no drive can be mapped. When SFTP is only off and this account is an administrator's,
        /// offers to turn it on at port; returns whether SFTP is on now and the wizard may go on.
        /// </summary>
        public bool ShowSFTPServiceErrorState( SFtpStatus status, int port )
        {
            if ( status == SFtpStatus.Disabled && _cgi.IsAdmin )
            {
                if ( Ask_User( Get_String( "str_sftp_ask_enable", "The SFTP service of the NAS is off. Turn it on?" ) ) == false )
                    return ( false );

                if ( _cgi.SetSFTP( true, port ) == (long)CGIErrorCode.SUCCESS )
                    return ( true );

                Tell_User( Get_String( "str_sftp_enable_fail", "The SFTP service could not be turned on." ) );
                return ( false );
            }

            if ( status == SFtpStatus.Disabled )
                Tell_User( Get_String( "str_sftp_disabled", "The SFTP service of the NAS is off. Ask its administrator to turn it on." ) );
            else
                Tell_User( Get_String( "str_sftp_error", "The SFTP service of the NAS could not be read." ) );
            return ( false );
        }

        /// <summary>
        /// The folders under path ("" for the share folders); empty when they cannot be read.
        /// </summary>
        public List<NasFileInfo> GetFolderList( string path )
        {
            List<NasFileInfo> folderList = new List<NasFileInfo>();
            _cgi.GetTreeList( path, ref folderList );
            return ( folderList );
        }
        #endregion



        #region "Drives..."
        public List<DriveVM> GetDriveList()
        {
            return ( _driveList );
        }

        public void AddDrive( DriveVM drive )
        {
            _driveList.Add( drive );
        }

        public void RemoveDrive( DriveVM drive )
        {
            _driveList.Remove( drive );
        }

        public bool IsSubDriveItem( DriveVM drive )
        {
            return ( _driveList.Contains( drive ) );
        }
        #endregion



        #region "WOW..."
        /// <summary>
        /// Wakes the NAS through the Orbweb account it is bound to (read from the NAS at the last connect).
        /// </summary>
        public bool WakeupWowDevice()
        {
            WowInfo info = _wowInfo;
            if ( info == null || info.CanWOW == false )
                return ( false );

            if ( _cgi.LoginWowOrbweb( info.Username, info.Password, ref info ) != (long)CGIErrorCode.SUCCESS ||
                 _cgi.GetWowDevices( ref info ) != (long)CGIErrorCode.SUCCESS ||
                 _cgi.WakeupWowDevice( info ) != (long)CGIErrorCode.SUCCESS )
                return ( false );

            _wowWakeupTime = DateTime.Now;
            return ( true );
        }
        #endregion



        #region "Information..."
        protected override string Get_Information_Text()
        {
            return Get_Information_Line( "str_info_cloudid", "Cloud ID", CloudID ) +
                   Get_Information_Line( "str_info_username", "Username", Username ) +
                   Get_Information_Line( "str_info_address", "Address", ADMAddress ) +
                   Get_Information_Line( "str_info_status", "Status", StatusText );
        }
        #endregion



        #region "Private Method..."
        /// <summary>
        /// Looks the NAS up by its Cloud ID and takes its LAN address in the local subnet, else its WAN address
        /// where that is reachable.
        /// </summary>
        bool Find_Nas()
        {
            OrbwebInfo info = new OrbwebInfo();
            if ( _cgi.GetNasInformation( CloudID, ref info ) != (long)CGIErrorCode.SUCCESS )
                return ( false );

            string address = null;
            foreach ( LanIPInfo lan in info.LanIPList )
            {
                if ( IPAddressExtensions.IsInSubnet( lan.IP ) )
                {
                    address = lan.IP;
                    break;
                }
            }

            if ( address == null && info.IsWanIPAccessable && info.WanIP != "" )
                address = info.WanIP;

            if ( address == null )
                return ( false );

            ADMAddress = address;
            _site = string.Format( "http://{0}:{1}", address, info.HttpPort );
            return ( true );
        }

        void On_KeepAlive_Timer( object state )
        {
            List<NasFileInfo> folderList = new List<NasFileInfo>();
            if ( Status != ConnStatus.Connected ||
                 _cgi.GetTreeList( "", ref folderList ) == (long)CGIErrorCode.SUCCESS )
                return;

            //The session or the NAS is gone
            Stop_KeepAlive();
            Set_Drives_Connected( false );
            Status = ConnStatus.Disconnected;
            EnableDelayReconnect = true;
            Raise_ConnectionBreak();
        }

        void Stop_KeepAlive()
        {
            Timer timer = Interlocked.Exchange( ref _keepAliveTimer, null );
            if ( timer != null )
                timer.Dispose();
        }

        void Set_Drives_Connected( bool isConnected )
        {
            foreach ( DriveVM drive in _driveList.ToArray() )
            {
                if ( isConnected )
                    drive.Address = ADMAddress;
                drive.IsADMConnected = isConnected;
            }
        }
        #endregion
    }
}
