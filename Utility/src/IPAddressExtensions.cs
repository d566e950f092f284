/*
 * Checks whether an IPv4 address lies on the same subnet as any IPv4 address assigned to a local
 * network interface. IsInSubnet parses the target and walks every interface's unicast addresses.
 * For each IPv4 address it masks both that address and the target with the interface's mask
 * through GetNetworkAddress, then compares the resulting network addresses.
 */
using System;
using System.Net;

namespace Utility
{
    public static class IPAddressExtensions
    {
        private static bool IsInSameSubnet(IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1 = GetNetworkAddress(address, subnetMask);
            IPAddress network2 = GetNetworkAddress(address2, subnetMask);
            return network1.Equals(network2);
        }

        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAddressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            // The byte lengths differ when IPv4 and IPv6 values are mixed, 4 bytes against 16.
            if (ipAddressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }
            byte[] networkAddressBytes = new byte[ipAddressBytes.Length];
            for (int i = 0; i < networkAddressBytes.Length; i++)
            {
                networkAddressBytes[i] = (byte)(ipAddressBytes[i] & subnetMaskBytes[i]);
            }
            return new IPAddress(networkAddressBytes);
        }

        public static bool IsInSubnet(string targetIp)
        {
            // A string that does not parse, or a target that is not IPv4, returns false without
            // examining any interface.
            if (IPAddress.TryParse(targetIp, out System.Net.IPAddress targetIpConv) && targetIpConv.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    for (int i = 0; i < nic.GetIPProperties().UnicastAddresses.Count; i++)
                    {
                        System.Net.NetworkInformation.UnicastIPAddressInformation unicastIPInfo = nic.GetIPProperties().UnicastAddresses[i];
                        // Returns on the first match. IPv6 interface addresses are skipped, so
                        // only IPv4 masks are applied.
                        if ((unicastIPInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) && IsInSameSubnet(targetIpConv, unicastIPInfo.Address, unicastIPInfo.IPv4Mask))
                            return true;
                    }
                }
            return false;
        }
    }

}
