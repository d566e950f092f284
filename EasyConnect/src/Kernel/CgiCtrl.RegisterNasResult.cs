/*
 * Turns a register-device JSON reply, already received by the caller, into a RegisterNasResponse;
 * no request is sent here. On SUCCESS it reads the P2P type, the mapped IP and each service with
 * its ports, expanding port ranges into one entry per port. Otherwise it copies the message and
 * the raw error code.
 */
using System;
using System.Net;

namespace EasyConnect.Kernel
{
    public partial class CgiCtrl : BaseCGI.BaseCGI
    {
        public RegisterNasResponse ParseRegisterNasResult(string json)
        {
            RegisterNasResponse response = new RegisterNasResponse();
            // CGIResult decides success from the reply's success field, with the rules of its JSON
            // constructor.
            BaseCGI.CGIResult result = new BaseCGI.CGIResult(json);

            if (result.ErrorCode == BaseCGI.CGIErrorCode.SUCCESS)
            {
                response.Successed = true;
                response.P2PType = Convert.ToInt32(TryGetValue(result.JsonData, "p2p_type", 0));
                response.MappedIP = Convert.ToString(TryGetValue(result.JsonData, "mapped_ip", ""));

                dynamic serviceList = TryGetValue(result.JsonData, "service_list");
                if (serviceList != null)
                {
                    for (int serviceIndex = 0; serviceIndex < serviceList.Count; serviceIndex++)
                    {
                        P2PServiceInfo service = new P2PServiceInfo();
                        service.Tag = Convert.ToString(TryGetValue(serviceList[serviceIndex], "tag", ""));
                        service.Desc = Convert.ToString(TryGetValue(serviceList[serviceIndex], "desc", ""));

                        dynamic ports = TryGetValue(serviceList[serviceIndex], "ports");
                        if (ports != null)
                        {
                            for (int portIndex = 0; portIndex < ports.Count; portIndex++)
                            {
                                // Each port item gives range, port, index and protocol; protocol
                                // is read with no default.
                                bool range = Convert.ToBoolean(TryGetValue(ports[portIndex], "range", false));
                                int port = Convert.ToInt32(TryGetValue(ports[portIndex], "port", 0));
                                int index = Convert.ToInt32(TryGetValue(ports[portIndex], "index", 0));
                                string protocol = Convert.ToString(TryGetValue(ports[portIndex], "protocol"));

                                if (range)
                                {
                                    int portEnd = Convert.ToInt32(TryGetValue(ports[portIndex], "port_end", 0));
                                    // The range is clamped to 0..65535. E.g. port 5000 and
                                    // port_end 5002 add three entries, 5000, 5001 and 5002, each
                                    // with the same index and protocol. A port_end below port adds
                                    // none.
                                    int firstPort = Math.Max(port, IPEndPoint.MinPort);
                                    int lastPort = Math.Min(portEnd, IPEndPoint.MaxPort);
                                    for (int currentPort = firstPort; currentPort <= lastPort; currentPort++)
                                    {
                                        P2PServicePorts servicePort = new P2PServicePorts();
                                        servicePort.Index = index;
                                        servicePort.Port = currentPort;
                                        servicePort.Protocol = protocol;
                                        service.Ports.Add(servicePort);
                                    }
                                }
                                else
                                {
                                    P2PServicePorts servicePort = new P2PServicePorts();
                                    servicePort.Index = index;
                                    // A single port is copied as given, without clamping.
                                    servicePort.Port = port;
                                    servicePort.Protocol = protocol;
                                    service.Ports.Add(servicePort);
                                }
                            }
                        }

                        // A service is added even when it has no ports list.
                        response.ServiceList.Add(service);
                    }
                }
            }
            else
            {
                response.Successed = false;
                // Message is null when the reply had no error_msg or did not parse.
                response.ErrorMsg = result.Message;
                // This is the server's raw error_code, not the mapped CGIErrorCode, which the
                // response does not keep.
                response.ErrorCode = Convert.ToInt32(TryGetValue(result.JsonData, "error_code"));
            }

            return response;
        }
    }
}
