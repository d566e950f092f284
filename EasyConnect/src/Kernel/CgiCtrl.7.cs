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
                        EzRouterPortForwardInfo st = new EzRouterPortForwardInfo();
                        st.tag = Convert.ToString(TryGetValue(instanceList[idx], "tag", ""));
                        st.desc = Convert.ToString(TryGetValue(instanceList[idx], "desc", ""));
                        st.portText = Convert.ToString(TryGetValue(instanceList[idx], "port", ""));
                        if(false == Int32.TryParse(st.portText, out st.port)) //不是数字，是区间段
                        {
                            string[] ports = st.portText.Split('-');
                            int beginPort;
                            int endPort;
                            if (ports.Length >= 2
                                && Int32.TryParse(ports[0], out beginPort)
                                && Int32.TryParse(ports[1], out endPort)
                                && beginPort >= IPEndPoint.MinPort
                                && endPort <= IPEndPoint.MaxPort)
                            {
                                for(int portVal = beginPort; portVal <= endPort; portVal++)
                                {
                                    st.ports.Add(portVal);
                                }
                            }
                            
                        }
                        st.tcp = Convert.ToInt32(TryGetValue(instanceList[idx], "tcp", 0));
                        st.forward = Convert.ToInt32(TryGetValue(instanceList[idx], "forward", 0));
                        st.editable = Convert.ToBoolean(TryGetValue(instanceList[idx], "editable", false));

                        lsPorts.Add(st);

                        idx++;
                    }
                    
                }
                #endregion
            }
            return (Int64)ret.ErrorCode;
        }
    }
}
