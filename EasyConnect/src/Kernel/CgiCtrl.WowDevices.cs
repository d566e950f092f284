/*
 * Fetches the device list of the logged-in remote wake account and merges it into
 * WowInfo.DeviceList. The credentials are the User and Token from LoginWowOrbweb, joined as
 * user:token and Base64-encoded for Send_Request. Each device in the reply replaces any entry with
 * the same PK. Calling the method again therefore refreshes the list without duplicates, while
 * entries absent from the reply stay.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using System.Net.Sockets;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.Serialization.Json;

using BaseCGI;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public long GetWowDevices(ref WowInfo info)
        {
            var url = "https://orbweb.me/api/v1/device/";

            // For User "u1" and Token "t9" the string u1:t9 is UTF-8 encoded and becomes dTE6dDk=.
            var byte_auth = System.Text.Encoding.UTF8.GetBytes(info.User + ":" + info.Token);
            var str_auth = Convert.ToBase64String(byte_auth);

            CGIResult cgi_result = Send_Request("GET", url, null, str_auth);
            if (CGIErrorCode.SUCCESS == cgi_result.ErrorCode)
            {
                var device_list = TryGetValue(cgi_result.JsonData, "devices");

                for (int i = 0; i < device_list.Count; ++i)
                {
                    WowDeviceInfo dev = new WowDeviceInfo();
                    {
                        dev.Lan = Convert.ToString(TryGetValue(device_list[i], "lan", ""));
                        // Missing keys fall back to defaults: empty strings for text, false for
                        // the flags and -1 for State.
                        dev.Power = Convert.ToBoolean(TryGetValue(device_list[i], "power", false));
                        dev.Plan = Convert.ToString(TryGetValue(device_list[i], "plan", ""));
                        dev.Expired = Convert.ToBoolean(TryGetValue(device_list[i], "expired", false));
                        dev.Wan = Convert.ToString(TryGetValue(device_list[i], "wan", ""));
                        dev.WOW_Alive = Convert.ToString(TryGetValue(device_list[i], "wow_alive", ""));
                        dev.UpToDate = Convert.ToBoolean(TryGetValue(device_list[i], "up_to_date", false));
                        dev.WOW_Pattern = Convert.ToString(TryGetValue(device_list[i], "wow_pattern", ""));
                        dev.State = Convert.ToInt32(TryGetValue(device_list[i], "state", -1));
                        dev.Version = Convert.ToString(TryGetValue(device_list[i], "version", ""));
                        dev.PK = Convert.ToString(TryGetValue(device_list[i], "pk", ""));
                        dev.Display = Convert.ToString(TryGetValue(device_list[i], "display", ""));
                    }

                    // Matching on PK drops the older copy before the new one is added, so the
                    // device appears once, now at the end of the list.
                    var dev_own = info.DeviceList.Find(x => x.PK == dev.PK);
                    if (dev_own != null)
                    {
                        info.DeviceList.Remove(dev_own);
                    }
                    info.DeviceList.Add(dev);
                    // DeviceState comes only from Power, so every device reporting power false
                    // overwrites DeviceID; with several such devices the last one in the reply
                    // wins.
                    if (dev.DeviceState == WowDeviceState.PowerOff)
                    {
                        info.DeviceID = dev.PK;
                    }
                   
                }
            }

            return (long)cgi_result.ErrorCode;
        }
    }
}
