/*
 * Two session calls on the router. SetPortForwardingList posts the forwarded entries as one
 * comma-joined port_list. GetServiceStateList reads the cloud service list into P2PServiceInfo
 * items, against this.WebSite or another given site.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using EasyConnect.Utils;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// Cgi管理
    /// </summary>
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
       
        /// <summary>
        /// 设置端口转发列表
        /// </summary>
        public long SetPortForwardingList(List<EzRouterPortForwardInfo> lsInfo)
        {
            string url = "/portal/apis/settings/ezrouter.cgi?act=add_general";
            string postdata = string.Format("sid={0}", this.SID);

            string strPortList = "";
            //转换Info为Text
            foreach (EzRouterPortForwardInfo info in lsInfo)
            {
                // Only entries with forward equal to 1 are sent. E.g. two such entries with texts
                // A and B give "A,B,", then "A,B" once the trailing comma is cut. With none,
                // port_list is sent empty.
                if(info.forward == 1)
                    strPortList += info.GetPortInfoText() + ",";
            }
            if (strPortList.Length > 0)
                strPortList = strPortList.Remove(strPortList.Length - 1, 1);//去掉最后的,号


            postdata += string.Format("&port_list={0}", strPortList);
            BaseCGI.CGIResult result = Send_Request(this.WebSite, url, postdata, null);
            // In both branches the result equals the error code cast to long.
            long res = (long)BaseCGI.CGIErrorCode.SUCCESS;
            if (result.ErrorCode != BaseCGI.CGIErrorCode.SUCCESS){
                res = (long)result.ErrorCode;
            }
            return res;
        }

        /// <summary>
        /// 获取服务列表
        /// </summary>
        public long GetServiceStateList(ref List<P2PServiceInfo> lsServices, string webSite = "")
        {
            string url = "/portal/apis/settings/cloudid.cgi?act=get_services_list";
            // This request carries no sid.
            string postdata = "";

            BaseCGI.CGIResult result;

            // An empty webSite, the default, means this.WebSite.
            if(webSite != "")
            {
                result = Send_Request(webSite, url, postdata, null);
            }else
            {
                result = Send_Request(this.WebSite, url, postdata, null);
            }

            if (BaseCGI.CGIErrorCode.SUCCESS == result.ErrorCode)
            {
                //获取服务列表
                var services = TryGetValue(result.JsonData, "services_list");
                if (services != null)
                {
                    for (int i = 0; i < services.Count; i++)
                    {
                        P2PServiceInfo serviceInfo = new P2PServiceInfo();

                        serviceInfo.Tag = Convert.ToString(TryGetValue(services[i], "tag", ""));
                        serviceInfo.Desc = Convert.ToString(TryGetValue(services[i], "desc", ""));
                        serviceInfo.Enabled = Convert.ToBoolean(TryGetValue(services[i], "enable", false));

                        // Services are appended to lsServices in list order; any earlier items
                        // remain.
                        lsServices.Add(serviceInfo);
                    }
                }
            }
            return (long)result.ErrorCode;
        }
    }
}
