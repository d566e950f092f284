using System;
using System.Windows;
using System.Windows.Input;
using ASTUIWidget.Dialogs;
using EvviVio.MVVM;
using Utility;

namespace EasyConnect.ViewModel
{
    /// <summary>
    /// One entry of the main window's list: an ADM connection (AdmVM) or a mapped drive (DriveVM).
    /// Each command hands its key to CommandAction, which MainWindow handles.
    /// </summary>
    public abstract class ConnectionVM : ViewModelBase
    {
        #region "Types..."
        public enum ConnTypes
        {
            ADM,
            MapDrive
        }

        public enum ConnStatus
        {
            Null,
            Initialize,
            Waiting,
            Connecting,
            Connected,
            Mounted,
            Abort,
            Disconnected
        }

        public delegate void ConnectionBreakEventHandler(ConnectionVM sender, EventArgs e);
        #endregion



        #region "Private MemberVariable..."
        ConnStatus _status = ConnStatus.Null;
        #endregion



        #region "Constructor..."
        protected ConnectionVM(ConnTypes connType)
        {
            ConnType = connType;

            CmdRemove          = new CommandBase(p => Raise_Command("CmdKey_Remove"));
            CmdRun             = new CommandBase(p => Raise_Command("CmdKey_Run"));
            CmdStop            = new CommandBase(p => Raise_Command("CmdKey_Stop"));
            CmdOpen            = new CommandBase(p => Raise_Command("CmdKey_Open"));
            CmdCreateDrive     = new CommandBase(p => Raise_Command("CmdKey_CreateDrive"), p => ConnType == ConnTypes.ADM);
            CmdEdit            = new CommandBase(p => Raise_Command("CmdKey_Edit"));
            CmdReconnect       = new CommandBase(p => Raise_Command("CmdKey_Reconnect"));
            CmdOpenInformation = new CommandBase(p => Raise_Command("CmdKey_OpneInformation"));
            CmdWakeUpWOW       = new CommandBase(p => Raise_Command("CmdKey_WakeUpWOW"), p => ConnType == ConnTypes.ADM);
            CmdAbort           = new CommandBase(p => Raise_Command("CmdKey_Abort"));
        }
        #endregion



        #region "Public Property..."
        public Func<string, ConnectionVM, bool> CommandAction { get; set; }

        public event ConnectionBreakEventHandler OnConnectionBreak;

        public ConnTypes ConnType { get; private set; }

        public ConnStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusText");
                OnPropertyChanged("CanReconnect");
            }
        }

        /// <summary>
        /// The status in the current language, for the list; the state's name when the language has no text for it.
        /// </summary>
        public string StatusText
        {
            get { return Get_String("str_status_" + Status.ToString().ToLower(), Status.ToString()); }
        }

        public abstract string TitleName { get; }

        /// <summary>
        /// Breaks raised since the last successful connect; MainWindow gives up retrying past 3.
        /// </summary>
        public int ConnectionBreakCount { get; set; }

        /// <summary>
        /// Whether MainWindow waits a random time before retrying, so that clients cut off together do not all
        /// come back at once.
        /// </summary>
        public bool EnableDelayReconnect { get; set; }

        /// <summary>
        /// False while the connection is up or on its way up: reconnecting then asks the user first.
        /// </summary>
        public bool CanReconnect
        {
            get
            {
                return Status != ConnStatus.Connecting &&
                       Status != ConnStatus.Connected &&
                       Status != ConnStatus.Mounted;
            }
        }

        public ICommand CmdRemove { get; private set; }
        public ICommand CmdRun { get; private set; }
        public ICommand CmdStop { get; private set; }
        public ICommand CmdOpen { get; private set; }
        public ICommand CmdCreateDrive { get; private set; }
        public ICommand CmdEdit { get; private set; }
        public ICommand CmdReconnect { get; private set; }
        public ICommand CmdOpenInformation { get; private set; }
        public ICommand CmdWakeUpWOW { get; private set; }
        public ICommand CmdAbort { get; private set; }
        #endregion



        #region "Public Method..."
        public abstract bool StartConnect();

        public abstract void StopConnect();

        public abstract void Open();

        /// <summary>
        /// Stops waiting for a connect under way: StartConnect sees the Abort state and ends without a break.
        /// </summary>
        public void AbortConnection()
        {
            Status = ConnStatus.Abort;
        }

        /// <summary>
        /// Shows the connection's details in a message box.
        /// </summary>
        public void OpenInformation()
        {
            Tell_User( Get_Information_Text(), TitleName );
        }

        public void UpdateMultiLangString()
        {
            OnPropertyChanged("StatusText");
        }
        #endregion



        #region "Protected Method..."
        protected void Raise_ConnectionBreak()
        {
            ConnectionBreakCount++;
            ConnectionBreakEventHandler handler = OnConnectionBreak;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The lines OpenInformation shows.
        /// </summary>
        protected abstract string Get_Information_Text();

        /// <summary>
        /// One labelled line of the information text.
        /// </summary>
        protected static string Get_Information_Line(string resKey, string label, object value)
        {
            return string.Format("{0}: {1}\n", Get_String(resKey, label), value);
        }

        protected static string Get_String(string resKey, string fallback)
        {
            return LanguageControl.GetString(resKey) ?? fallback;
        }

        /// <summary>
        /// Asks with OK and Cancel over the main window; true for OK.
        /// </summary>
        protected static bool Ask_User(string text)
        {
            return MessageDialog.Show(Application.Current.MainWindow, text, null) == MessageDialogResult.OK;
        }

        protected static void Tell_User(string text, string title = null)
        {
            MessageDialog.Show(Application.Current.MainWindow, MessageDialogButton.OK, text, title);
        }
        #endregion



        #region "Private Method..."
        void Raise_Command(string cmdKey)
        {
            Func<string, ConnectionVM, bool> action = CommandAction;
            if (action != null)
            {
                action(cmdKey, this);
            }
        }
        #endregion
    }
}
