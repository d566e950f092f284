/*
 * Fetches the router's port-forward service list with the session ID. It appends one
 * EzRouterPortForwardInfo per entry to lsPorts, turning each port text into either a single port
 * or an expanded range.
 */
using BaseCGI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl: BaseCGI.BaseCGI
    {
        public Int64 GetPortForwardList(ref List<EzRouterPortForwardInfo> lsPorts)
        {
            //获取Service列表
            const string uri = @"/portal/apis/settings/ezrouter.cgi?act=list_service";
            string param = string.Format("sid={0}", SID);
            // Only SUCCESS leads to parsing; any other code is returned with lsPorts untouched.
            CGIResult ret = base.Send_Request(WebSite, uri, param, null);
            if (CGIErrorCode.SUCCESS == ret.ErrorCode)
            {
                #region 解析数据
                dynamic jsonData = ret.JsonData;
                dynamic instanceList = TryGetValue(jsonData, "data");
                if (instanceList != null)
                {
                    int idx = 0;
                    while (idx < instanceList.Count)
                    {
                        EzRouterPortForwardInfo portInfo = new EzRouterPortForwardInfo();
                        portInfo.tag = Convert.ToString(TryGetValue(instanceList[idx], "tag", ""));
                        portInfo.desc = Convert.ToString(TryGetValue(instanceList[idx], "desc", ""));
                        portInfo.portText = Convert.ToString(TryGetValue(instanceList[idx], "port", ""));
                        // A plain number such as "8080" sets port and leaves ports empty; on a
                        // failed parse TryParse leaves port at 0.
                        if(false == Int32.TryParse(portInfo.portText, out portInfo.port)) //不是数字，是区间段
                        {
                            string[] ports = portInfo.portText.Split('-');
                            int beginPort;
                            int endPort;
                            // e.g. "6000-6010" adds 6000 through 6010, eleven ports. Parts past
                            // the second are ignored, and a begin above the end adds none. Text
                            // matching neither form leaves port 0 and ports empty.
                            if (ports.Length >= 2
                                && Int32.TryParse(ports[0], out beginPort)
                                && Int32.TryParse(ports[1], out endPort)
                                && beginPort >= IPEndPoint.MinPort
                                && endPort <= IPEndPoint.MaxPort)
                            {
                                for(int portVal = beginPort; portVal <= endPort; portVal++)
                                {
                                    portInfo.ports.Add(portVal);
                                }
                            }
                            
                        }
                        portInfo.tcp = Convert.ToInt32(TryGetValue(instanceList[idx], "tcp", 0));
                        portInfo.forward = Convert.ToInt32(TryGetValue(instanceList[idx], "forward", 0));
                        portInfo.editable = Convert.ToBoolean(TryGetValue(instanceList[idx], "editable", false));

                        // Entries are appended in server order; earlier contents of lsPorts stay.
                        lsPorts.Add(portInfo);

                        idx++;
                    }
                    
                }
                #endregion
            }
            return (Int64)ret.ErrorCode;
        }
    }
}
