/*
 * Holds the state of one file transfer: the local and web paths, the expected byte totals, and
 * running counters of bytes sent and received.
 */
using System;

namespace BaseCGI
{
    public class ProgressInfo
    {
        public ProgressInfo()
        {
            LocalPath = WebPath = "";
            AllBytesToSend = AllBytesToReceive = BytesReceived = BytesSent = TotalBytesReceived = TotalBytesSent = 0;
        }
        public string LocalPath { get; set; }
        public string WebPath { get; set; }
        private Int64 _bytesReceived;
        public Int64 BytesReceived
        {
            get { return _bytesReceived; }
            set
            {
                // Each assignment adds the new value to the running total, so callers pass
                // per-chunk counts, not cumulative ones. Setting 100 and then 50 leaves
                // BytesReceived at 50 and TotalBytesReceived at 150.
                _bytesReceived = value;
                TotalBytesReceived += _bytesReceived;
            }
        }
        private Int64 _bytesSent;
        public Int64 BytesSent
        {
            get { return _bytesSent; }
            set
            {
                _bytesSent = value;
                TotalBytesSent += _bytesSent;
            }
        }
        public Int64 AllBytesToReceive { get; set; }
        public Int64 AllBytesToSend { get; set; }
        /// <summary>
        /// Changed only through the BytesReceived and BytesSent setters.
        /// </summary>
        public Int64 TotalBytesReceived { get; private set; }
        public Int64 TotalBytesSent { get; private set; }
    }
}
