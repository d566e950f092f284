/*
 * Holds the details of one discovered NAS as plain get/set properties over private fields, and
 * builds an HTTP or HTTPS URL from its address, port and scheme flag. Two private helpers do
 * subnet checks together: Get_Network_Address masks an address byte by byte, and Is_Same_SubNet
 * compares the masked NAS address with the network of each local IPv4 entry it is given. The
 * protected Dispose path calls Free_Local_Var, which nulls the identity strings, address and MAC
 * list and clears the initial flag.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;

namespace NasScanManager
{
    /// <summary>
    /// 掃到的 NAS 詳細資訊 (包括 IP/MAC/serverName/hostID/model...等等.)
    /// </summary>
    public class NasInfo
    {
        #region Private member
        private string m_strServerName;
        private string m_strHostID;
        private string m_strModel;
        private string m_strVersion;
        private string m_strIPv4Addr;
        private string m_strSerialNumber;
        private bool m_bIsHttps;
        private uint m_uiPort;
        private bool m_bHasInitial;
        private bool m_bIsSupportWOL;
        private bool m_bIsSameSubnet;
        /// <summary>
        /// Null until assigned, and Free_Local_Var sets it back to null, so readers of MacAddrList
        /// must allow for null.
        /// </summary>
        private List<string> m_aryMacAddr;

        private string m_strBiosVer;

        #endregion

        public string ServerName
        {
            get { return m_strServerName; }
            set { m_strServerName = value; }
        }
        public string HostID
        {
            get { return m_strHostID; }
            set { m_strHostID = value; }
        }
        public string Model
        {
            get { return m_strModel; }
            set { m_strModel = value; }
        }
        public string Version
        {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }
        public string Address
        {
            get { return m_strIPv4Addr; }
            set { m_strIPv4Addr = value; }
        }
        public string SerialNumber
        {
            get { return m_strSerialNumber; }
            set { m_strSerialNumber = value; }
        }
        public bool IsHttps
        {
            get { return m_bIsHttps; }
            set { m_bIsHttps = value; }
        }
        public uint Port
        {
            get { return m_uiPort; }
            set { m_uiPort = value; }
        }
        public bool HasInitial
        {
            get { return m_bHasInitial; }
            set { m_bHasInitial = value; }
        }
        public bool IsSupportWOL
        {
            get { return m_bIsSupportWOL; }
            set { m_bIsSupportWOL = value; }
        }
        public bool IsSameSubnet
        {
            get { return m_bIsSameSubnet; }
            set { m_bIsSameSubnet = value; }
        }
        public List<string> MacAddrList
        {
            get { return m_aryMacAddr; }
            set { m_aryMacAddr = value; }
        }
        public string BiosVer
        {
            get { return m_strBiosVer; }
            set { m_strBiosVer = value; }
        }

        /// <summary>
        /// 組合 NAS 主機的 HTTP(S) 網址
        /// </summary>
        public string HostSite
        {
            get
            {
                if (null != m_strIPv4Addr)
                    return ((IsHttps) ? "https://" : "http://") + m_strIPv4Addr + ":" + Port;

                return null;
            }
        }

        #region Private method

        /// <summary>
        /// 取出網路位址
        /// </summary>
        private IPAddress Get_Network_Address(IPAddress address, IPAddress subnetMask)
        {
            int i;
            // The loop is sized by the address, so the mask must have at least as many bytes: an
            // IPv4 address needs an IPv4 mask, 4 bytes each.
            byte[] ipAddressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            byte[] networkAddress = new byte[ipAddressBytes.Length];

            for (i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(subnetMaskBytes[i] & (ipAddressBytes[i]));
            }

            return new IPAddress(networkAddress);
        }

        /// <summary>
        /// 判斷是否在同一 subnet
        /// </summary>
        private bool Is_Same_SubNet(List<UnicastIPAddressInformation> localIPList, IPAddress address2, IPAddress subnetMask)
        {
            int i;
            UnicastIPAddressInformation localInfo;
            bool bIsSameNet = false;
            // Stops at the first local entry whose network matches; an empty list gives false.
            for (i = 0; i < localIPList.Count; i++)
            {
                localInfo = localIPList[i];
                IPAddress network1 = Get_Network_Address(localInfo.Address, localInfo.IPv4Mask);
                IPAddress network2 = Get_Network_Address(address2, localInfo.IPv4Mask);
                if (network1.Equals(network2))
                {
                    bIsSameNet = true;
                    break;
                }
            }
            return bIsSameNet;
        }

        /// <summary>
        /// 清除當地變數成員
        /// </summary>
        private void Free_Local_Var()
        {
            // Resets only the identity strings, the address, the MAC list and HasInitial; BiosVer,
            // IsHttps, Port, IsSupportWOL and IsSameSubnet keep their values.
            m_strServerName = null; m_strHostID = null; m_strModel = null; m_strVersion = null;
            m_strSerialNumber = null;
            m_bHasInitial = false;
            m_strIPv4Addr = null;
            m_aryMacAddr = null;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Does the cleanup only when disposing is true; SuppressFinalize sits in finally, so it
        /// still runs if clearing the fields throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Free_Local_Var();
                }
                finally
                {
                    GC.SuppressFinalize(this);
                }
            }
        }
        #endregion
    }
}
