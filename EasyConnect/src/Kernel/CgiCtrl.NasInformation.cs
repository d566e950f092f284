/*
 * Asks the cloud lookup service over HTTPS for the device registered under a cloud ID. It copies
 * the device's LAN addresses, WAN and host details, ports, access flags and P2P client data into
 * the caller's info. The request blocks on its result. An HTTP failure or a thrown exception
 * returns at once with the code a CGIResult gives it, and only a body that parses to SUCCESS fills
 * info. The return value is always a CGIErrorCode cast to long.
 */
using BaseCGI;
using System;
using System.Linq;
using System.Runtime.Caching;
using System.Text;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// 用于执行和控制器上通过CGI传递数据的操作
    /// 2018.7.4 新增获取Http端口和Https端口
    /// </summary>
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        /// <summary>
        /// 获取设备相关信息接口
        /// 2018.7.6  加入建立https安全连接
        /// </summary>
        /// <param name="cloudID">云ID</param>
        /// <param name="info">相关返回信息</param>
        /// <returns>错误码</returns>
        public long GetNasInformation(string cloudID, ref OrbwebInfo info)
        {
            //2018.7.5 加入对云服务器的https访问
            var httpHandler = new System.Net.Http.HttpClientHandler();
            // The handler supplies these credentials when the server asks for authentication.
            httpHandler.Credentials = new System.Net.NetworkCredential("client", "<password>");

            string returndata = "";
            using (var httpClient = new System.Net.Http.HttpClient(httpHandler))
            {
                var info_url = @"https://nasapi.example/test/ez_connect/" + cloudID;

                try
                {
                    // .Result blocks the calling thread until the response arrives; failures
                    // surface as an AggregateException, caught below.
                    var response = httpClient.GetAsync(new Uri(info_url)).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var buffer = response.Content.ReadAsByteArrayAsync().Result;
                        returndata = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    }

                    //添加http请求失败的错误判断
                    else
                    {
                        // A non-success status maps to HTTP_CLIENT_ERROR before any body is read.
                        return (long)new CGIResult(response).ErrorCode;
                    }
                }
                catch (Exception ex)
                {
                    //网络错误时返回其错误码
                    return (long)new CGIResult(ex).ErrorCode;
                }
            }

            // An empty or non-object body gives EMPTY_RESULT here, so info is left as it was.
            var cgiret = new CGIResult(returndata);

            if (cgiret.ErrorCode == CGIErrorCode.SUCCESS)
            {
                dynamic infos = this.TryGetValue(cgiret.JsonData, "infos");
                dynamic p2pData = this.TryGetValue(cgiret.JsonData, "p2p_client_infos");

                //获取局域网IP
                if (infos != null)
                {
                    dynamic lanIp = this.TryGetValue(infos, "lan_ip");
                    if (lanIp != null)
                    {
                        // Entries are appended to info.LanIPList in array order without clearing
                        // it; e.g. an array of two objects adds two LanIPInfo items.
                        var lanIpCount = 0;
                        
                        //添加局域网路由数量判断，防止进入死循环
                        while (lanIpCount < lanIp.Count)
                        {
                            string ip = Convert.ToString(this.TryGetValue(lanIp[lanIpCount], "ip", ""));
                            string subnet = Convert.ToString(this.TryGetValue(lanIp[lanIpCount], "mask", ""));
                            info.LanIPList.Add(new LanIPInfo(ip, subnet));
                            lanIpCount++;
                        }

                    }

                    //获取获相关信息
                    info.WanIP = Convert.ToString(this.TryGetValue(infos, "wan_ip", ""));
                    info.HostName = Convert.ToString(this.TryGetValue(infos, "hostname", ""));
                    info.LastKeepTime = Convert.ToString(this.TryGetValue(infos, "last_keep_time", ""));
                    info.Uptime = Convert.ToInt32(this.TryGetValue(infos, "uptime", 0));
                    info.OrbwebSID = Convert.ToString(this.TryGetValue(infos, "p2p_sid", ""));

                    //2018.7.4 获取Http和https端口
                    info.HttpPort = Convert.ToInt32(this.TryGetValue(infos, "adm_http", 0));
                    info.HttpsPort = Convert.ToInt32(this.TryGetValue(infos, "adm_https", 0));

                    info.IsEZConnectEnabled = Convert.ToBoolean(this.TryGetValue(infos, "ez_connect", false));
                    info.IsWanIPAccessable = Convert.ToBoolean(this.TryGetValue(infos, "wanip_access", false));
                    info.IsP2PAccessable = Convert.ToBoolean(this.TryGetValue(infos, "p2p_access", false));
                    info.P2PRegPort = Convert.ToInt32(this.TryGetValue(infos, "p2p_reg_port", 0));
                }

                //获取P2P client相关信息
                if (p2pData != null)
                {
                    var p2pCinfo = new P2PClientInfo();
                    p2pCinfo.IP = Convert.ToString(this.TryGetValue(p2pData, "ip", ""));
                    p2pCinfo.TimeStamp = Convert.ToString(this.TryGetValue(p2pData, "timestamp", ""));
                    p2pCinfo.Auth = Convert.ToString(this.TryGetValue(p2pData, "auth", ""));
                    // P2PClientData is replaced only when p2p_client_infos is present; otherwise
                    // the caller's earlier value stays.
                    info.P2PClientData = p2pCinfo;
                }
            }

            // On SUCCESS this is SUCCESS even when infos and p2p_client_infos were both absent.
            return (long)cgiret.ErrorCode;
        }

    }
}
