/*
 * Keeps an in-memory, newest-first list of log entries for WPF binding and mirrors each entry to a
 * text file from a dedicated writer thread. WriteMessage queues an entry under a reader-writer
 * lock, posts its insertion into the observable collection to the UI dispatcher and signals the
 * writer, which appends it as three lines: type label, timestamp and message. Init must set the
 * file path before entries are written, and it reloads earlier entries from that file in the same
 * three-line format. Clear and the writer share a file lock, and Dispose stops the writer once the
 * queue is drained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using EvviVio.MVVM;
using System.Windows;
using System.Collections.Concurrent;
using System.Threading;
using System.IO;

namespace Utility
{
    /// <summary>
    /// One log entry as shown in the UI; its setters raise change notifications so bindings
    /// refresh.
    /// </summary>
    public class LogMsgVM : ViewModelBase
    {
        private string _strMsg;
        private LogControl.MessageType _msgType;
        private DateTime _msgTime;

        public LogMsgVM(DateTime time, LogControl.MessageType type, string msg)
        {
            _msgTime = time;
            _msgType = type;
            _strMsg = msg;
        }

        public string Message
        {
            get
            {
                return _strMsg;
            }
            set
            {
                _strMsg = value;
                OnPropertyChanged("Message");
            }
        }

        public string TypeName
        {
            get
            {
                string msg = "";

                // Labels come from the current language's resources, with the English word used
                // when the key is missing or empty; Unknown shows the Information label.
                switch (_msgType)
                {
                    case LogControl.MessageType.Information:
                        msg = LanguageControl.GetString("str_info");
                        if (msg == "" || msg == null)
                            msg = "Information";
                        break;
                    case LogControl.MessageType.Error:
                        msg = LanguageControl.GetString("str_error");
                        if (msg == "" || msg == null)
                            msg = "Error";
                        break;
                    default:
                        msg = LanguageControl.GetString("str_info");
                        if (msg == "" || msg == null)
                            msg = "Information";
                        break;
                }
                return msg;
            }
            private set
            { }
        }

        public LogControl.MessageType MsgType
        {
            get
            {
                return _msgType;
            }
            set
            {
                _msgType = value;
                OnPropertyChanged("MsgType");
                // TypeName is derived from the type, so it is announced as changed too.
                OnPropertyChanged("TypeName");
            }
        }

        public DateTime MsgTime
        {
            get
            {
                return _msgTime;
            }
            set
            {
                _msgTime = value;
                OnPropertyChanged("MsgTime");
            }
        }
    }

    public class LogMsgCollection : ObservableCollection<LogMsgVM>
    {
        public LogMsgCollection() : base() { }
    }


    public class LogControl
    {
        /// <summary>
        /// Index 0 holds the newest entry, since both Init and WriteMessage insert at the front.
        /// </summary>
        private LogMsgCollection _msgCollection;
        /// <summary>
        /// Guards _logQueue, which callers of WriteMessage fill and the writer thread drains.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockQ = new ReaderWriterLockSlim();
        /// <summary>
        /// Auto-reset signal that wakes the writer thread after an enqueue or a Dispose.
        /// </summary>
        private AutoResetEvent _eventWriteToLog = new AutoResetEvent(false);
        private string _logFilePath;
        private Thread _tLogProcess;
        private Queue<LogMsgVM> _logQueue;
        private bool _bDispose;
        private readonly object _lockFile = new object();
        public enum MessageType
        {
            Unknown = 0,
            Information = 1,
            Error = 2,
        }

        public LogControl()
        {
            _msgCollection = new LogMsgCollection();
            _logQueue = new Queue<LogMsgVM>();
            // The writer starts at once and waits for its first signal; its loop ends only after
            // Dispose.
            _tLogProcess = new Thread(DoWriteToLog);
            _tLogProcess.Start();

        }

        public LogMsgCollection MessageCollection
        {
            get
            {
                return _msgCollection;
            }
            private set { }
        }

        public void Init(string strLogFilePath)
        {
            _msgCollection.Clear();
            _logFilePath = strLogFilePath;
            DateTime Time;
            string logMsg;
            try
            {
                using (StreamReader sr = new StreamReader(_logFilePath))
                {
                    // Each record is three lines: type label, timestamp, message; inserting at
                    // index 0 turns the file's oldest-first order into newest-first.
                    while (sr.Peek() != -1)
                    {
                        Time = new DateTime();
                        MessageType type = ParseType(sr.ReadLine());
                        // An unparsable timestamp leaves Time at DateTime.MinValue.
                        DateTime.TryParse(sr.ReadLine(), out Time);
                        logMsg = sr.ReadLine();
                        _msgCollection.Insert(0,new LogMsgVM (Time, type, logMsg));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading ends here, and opening a StreamWriter on the path
                // creates the file or empties an existing one.
                StreamWriter str = new StreamWriter(_logFilePath); //If file doesn't exist,create new on.
                str.Close();
            }
        }

        public void WriteMessage(MessageType type, string msg)
        {
            // Line breaks are removed so the message stays on one line of the three-line record
            // Init reads back; msg must not be null.
            LogMsgVM msgVM = new LogMsgVM(DateTime.Now, type, msg.Replace("\r", "").Replace("\n", ""));

            _lockQ.EnterWriteLock();
            _logQueue.Enqueue(msgVM);
            _lockQ.ExitWriteLock();
            try
            {
                // The collection is bound to the UI, so the insert is posted to the dispatcher; if
                // that throws, the exception is swallowed and the entry is still queued for the
                // file.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        _msgCollection.Insert(0, msgVM);
                    }));

            }
            catch (Exception)
            {
                ;
            }

            _eventWriteToLog.Set();

        }

        public void SaveLogDialog(Window parent, MessageType type = MessageType.Unknown)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();

            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text files (*.txt)|*.txt"; // Filter files by extension

            Nullable<bool> result = dlg.ShowDialog(parent);

            if (result == true)
            {
                string strPath = dlg.FileName;

               

                List<LogMsgVM> queryLogMsg;
                // Unknown means no filter, so every entry is saved newest first; any other type
                // keeps only entries of that type.
                if (type == MessageType.Unknown)
                    queryLogMsg= _msgCollection.ToList();
                else
                    queryLogMsg = _msgCollection.Where(msg => msg.MsgType == type).ToList();

                

                try
                {
                    using (StreamWriter sw = new StreamWriter(strPath))
                    {
                        foreach (LogMsgVM item in queryLogMsg)
                        {
                            // Each entry becomes one line: time to the minute, the localized type
                            // label, then the message.
                            sw.WriteLine(string.Format("{0:yyyy/MM/dd HH:mm} {1} {2}", item.MsgTime,
                                item.TypeName, item.Message));

                        }
                    }
                }
                catch (Exception)
                {
                    ;
                }
            }           
        }

        public void Clear()
        {
            _msgCollection.Clear();
            // Holding the file lock keeps this truncation from interleaving with an append by the
            // writer thread.
            lock (_lockFile)
            {
                StreamWriter sw = new StreamWriter(_logFilePath);
                sw.Close();
            }
        }

        /// <summary>
        /// A label written under a UI language other than the current one parses as Unknown, since
        /// only the current resources and the English words are compared.
        /// </summary>
        public MessageType ParseType(string msgType)
        {
            // The English labels are what the writer puts in the file when the resources are missing.
            if (msgType == LanguageControl.GetString("str_info") || msgType == "Information")
                return MessageType.Information;
            else if (msgType == LanguageControl.GetString("str_error") || msgType == "Error")
                return MessageType.Error;
            else
                return MessageType.Unknown;
        }
        public void Dispose()
        {
            // Setting the event after the flag wakes the writer for one last drain instead of
            // leaving it waiting for another message.
            _bDispose = true;
            _eventWriteToLog.Set();
        }


        private void DoWriteToLog()
        {
            while (true)
            {
                // Read before draining, so entries queued before Dispose are written before the loop ends.
                bool bDispose = _bDispose;
                int logQueueCount = 0;
                do
                {
                    // The count is read under the read lock and the entry removed under the write
                    // lock; this thread is the only consumer, so a nonzero count cannot drop
                    // before the Dequeue.
                    _lockQ.EnterReadLock();
                    logQueueCount = _logQueue.Count;
                    _lockQ.ExitReadLock();

                    if (logQueueCount != 0)
                    {
                        _lockQ.EnterWriteLock();
                        var msgVM = _logQueue.Dequeue();
                        _lockQ.ExitWriteLock();
                        // A failed write, including one made before Init has set the path, drops
                        // that entry and the loop moves on to the next.
                        try
                        {
                            lock (_lockFile)
                            {
                                // The file is opened in append mode and closed again for each
                                // entry, so Clear can truncate it between entries under the same
                                // lock.
                                using (StreamWriter sw = new StreamWriter(_logFilePath, true))
                                {
                                    sw.WriteLine(msgVM.TypeName);
                                    sw.WriteLine(msgVM.MsgTime.ToString("yyyy/MM/dd HH:mm:ss"));
                                    sw.WriteLine(msgVM.Message);

                                    sw.Flush();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            ;
                        }
                    }
                }
                while (logQueueCount != 0);

                if (bDispose)
                    break;
                // Blocks until WriteMessage or Dispose sets the event; a set made while draining
                // leaves it signalled, so that wakeup is not lost.
                _eventWriteToLog.WaitOne();
            }
        }



    }
}
