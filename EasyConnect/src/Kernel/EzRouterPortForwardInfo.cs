/*
 * Holds one port forwarding service entry and formats it as a tag:port:protocol item for a port
 * list.
 */
using System.Collections.Generic;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// EZ-Router的端口转发服务项
    /// </summary>
    public class EzRouterPortForwardInfo
    {
        public string tag;
        public string desc;
        //端口文本：单个端口或"起始-结束"区间
        public string portText;
        public int port;
        //区间段展开后的端口
        public List<int> ports = new List<int>();
        public int tcp;
        public int forward;
        public bool editable;

        /// <summary>
        /// 转换为add_general的port_list中的一项："标签:端口:协议"
        /// </summary>
        public string GetPortInfoText()
        {
            // portText wins when set, so a range such as 8000-8010 stays text; otherwise the
            // single port is used, giving web:80:1 for tag web, port 80, tcp 1.
            return string.Format("{0}:{1}:{2}", tag, string.IsNullOrEmpty(portText) ? port.ToString() : portText, tcp);
        }
    }
}
