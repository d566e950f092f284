/*
 * Holds a host's connection state (cloud ID, WAN and LAN addresses, ports, reachability flags and
 * P2P client data) and turns the P2P client fields into a JSON registration message.
 * P2PClientInfo.GetJsonData copies IP, TimeStamp and Auth into a P2PClientRegisterJsonData tagged
 * with the given action, whose ToString serializes it with JavaScriptSerializer.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace EasyConnect.Kernel
{
    public class OrbwebInfo
    {
        public OrbwebInfo() 
        {
            // Both members start non-null, so callers can add LAN entries or set P2P fields
            // without a null check.
            LanIPList = new List<LanIPInfo>();
            P2PClientData = new P2PClientInfo();
        }

        public string CloudID { get; set; }
        public string WanIP { get; set; }
        public string HostName { get; set; }
        public string LastKeepTime { get; set; }
        public int Uptime { get; set; }
        public string OrbwebSID { get; set; }
        public List<LanIPInfo> LanIPList { get; set; }
        public int HttpPort { get; set; }
        public int HttpsPort { get; set; }
        public bool IsEZConnectEnabled { get; set; }
        public bool IsWanIPAccessable { get; set; }
        public bool IsP2PAccessable { get; set; }
        public int P2PRegPort { get; set; }
        public P2PClientInfo P2PClientData { get; set; }
    }

    public class LanIPInfo
    {
        public LanIPInfo(string ip, string mask) 
        {
            IP = ip;
            Mask = mask;
        }

        public string IP { get; set; }
        public string Mask { get; set; }
    }

    public class P2PClientInfo
    {
        public string IP { get; set; }
        public string TimeStamp { get; set; }
        public string Auth { get; set; }
        public string GetJsonData(string action)
        {
            // The nested initializer below fills the P2pClientInfos instance that the constructor
            // already created rather than making a new one.
            return new P2PClientRegisterJsonData
            {
                action = action,
                p2p_client_infos =
                {
                    ip = this.IP,
                    timestamp = this.TimeStamp,
                    auth = this.Auth
                }
            }.ToString();
        }
    }

    public class P2PClientRegisterJsonData
    {
        public class P2pClientInfos
        {

            public string ip { get; set; }

            public string timestamp { get; set; }

            public string auth { get; set; }
        }

        public P2PClientRegisterJsonData() 
        {
            // GetJsonData's nested initializer writes into this instance, so leaving it null would
            // throw NullReferenceException there.
            p2p_client_infos = new P2pClientInfos();
        }

        public string action { get; set; }

        public P2pClientInfos p2p_client_infos { get; set; }

        public override string ToString()
        {
            // Public property names become JSON keys as spelled, giving
            // {"action":…,"p2p_client_infos":{"ip":…,"timestamp":…,"auth":…}}.
            return new JavaScriptSerializer().Serialize(this);
        }
    }
}
