/*
 * Drives a NAS discovery scan and reports results through two events that carry ScanEventArgs. The
 * constructor calls Module1.Init_Winsock and collects the IPv4 unicast addresses of every local
 * interface. Scan_Server clears the found list, starts a monitor thread running
 * Thread_Proc_Packet_Monitor, then sends discovery through Module1. IsScanning depends only on
 * whether that thread field is set.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

namespace NasScanManager
{
    /// <summary>
    /// nasInfo stays null unless the raiser sets it; completed starts false.
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        public NasInfo nasInfo;
        public bool completed;

        public ScanEventArgs()
        {
            completed = false;
        }
    }

    public partial class NasScanCtrl
    {
        public event EventHandler<ScanEventArgs> Event_Server_Found;
        public event EventHandler<ScanEventArgs> Event_Scan_Completed;

        /// <summary>
        /// Emptied at the start of every Scan_Server call, so entries never carry over from one
        /// scan to the next.
        /// </summary>
        private List<string> _aryFoundNas;
        private Thread _threadMonitor;
        private List<UnicastIPAddressInformation> _localIPInfo;

        /// <summary>
        /// 內部觸發事件
        /// </summary>
        protected void raise_Event_Server_Found(object sender, ScanEventArgs e)
        {
            // Handlers run synchronously on the calling thread; with no subscribers the call does
            // nothing.
            if (null != Event_Server_Found)
            {
                Event_Server_Found(sender, e);
            }
        }

        /// <summary>
        /// 內部觸發事件
        /// </summary>
        protected void raise_Event_Scan_Completed(object sender, ScanEventArgs e)
        {
            if (null != Event_Scan_Completed)
            {
                Event_Scan_Completed(sender, e);
            }
        }

        /// <summary>
        /// 回報是否正在掃描中
        /// </summary>
        public bool IsScanning
        {
            get
            {
                // True from Scan_Server until _threadMonitor is set back to null; Stop_Scan does
                // not change this field.
                return null != _threadMonitor;
            }
        }

        public NasScanCtrl()
        {
            // Init none-management resource.
            Module1.Init_Winsock();

            _aryFoundNas = new List<string>();

            // 取出本機網路位址資訊
            _localIPInfo = new List<UnicastIPAddressInformation>();
            NetworkInterface[] arrayNetInterface = NetworkInterface.GetAllNetworkInterfaces();
            int i, j;
            NetworkInterface netObj;
            UnicastIPAddressInformation ipInfo;
            for (i = 0; i < arrayNetInterface.Length; i++)
            {
                netObj = arrayNetInterface[i];
                for (j = 0; j < netObj.GetIPProperties().UnicastAddresses.Count; j++)
                {
                    ipInfo = netObj.GetIPProperties().UnicastAddresses[j];
                    // Only IPv4 entries are kept; IPv6 unicast addresses on the same interfaces
                    // are skipped.
                    if (System.Net.Sockets.AddressFamily.InterNetwork == ipInfo.Address.AddressFamily)
                        _localIPInfo.Add(ipInfo);
                }
            }

        }

        /// <summary>
        /// 開始掃描
        /// </summary>
        public bool Scan_Server()
        {
            // A second call while a monitor thread is set returns false and changes nothing.
            if (null != _threadMonitor) return false;

            _aryFoundNas.Clear();
            Module1.bSigTerm = 0;
            // The monitor thread is started before the discovery send, so it is already running
            // when the packets go out.
            _threadMonitor = new Thread(this.Thread_Proc_Packet_Monitor);
            _threadMonitor.Start();

            Module1.Info_Packet_Send_Discovering(3);

            return true;
        }

        public void Stop_Scan()
        {
            Module1.Info_Packet_Monitor_Stop();
        }
    }
}
