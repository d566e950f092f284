/*
 * Data holders for the result of registering a NAS: success flag, P2P type, mapped IP, error
 * details and the available services with their ports. Both constructors create empty lists.
 * ServiceList and Ports are therefore not null after construction, and entries can be added
 * straight away unless a caller sets the lists to null.
 */
using System.Collections.Generic;

namespace EasyConnect.Kernel
{
    /// <summary>
    /// NAS上P2P可用的服务
    /// </summary>
    public class P2PServiceInfo
    {
        public P2PServiceInfo()
        {
            Ports = new List<P2PServicePorts>();
        }

        public string Tag { get; set; }
        public string Desc { get; set; }
        public bool Enabled { get; set; }
        public List<P2PServicePorts> Ports { get; set; }
    }

    /// <summary>
    /// 服务的一个端口
    /// </summary>
    public class P2PServicePorts
    {
        public int Index { get; set; }
        public int Port { get; set; }
        public string Protocol { get; set; }
    }

    /// <summary>
    /// 注册NAS的返回结果
    /// </summary>
    public class RegisterNasResponse
    {
        public RegisterNasResponse()
        {
            ServiceList = new List<P2PServiceInfo>();
        }

        public bool Successed { get; set; }
        public int P2PType { get; set; }
        public string MappedIP { get; set; }
        public List<P2PServiceInfo> ServiceList { get; set; }
        public string ErrorMsg { get; set; }
        public int ErrorCode { get; set; }
    }
}
