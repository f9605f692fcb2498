/*
 * Decides whether an address is loopback or in a private or local network range. IPv4-mapped IPv6
 * addresses are converted back to IPv4 first, so both forms of one address get the same answer.
 */
using System.Net;
using System.Net.Sockets;

namespace PRIRONOR.APIServer
{
    internal static class IPAddressExtensions
    {
        /// <summary>This machine (loopback) or the local network (10/8, 172.16/12, 192.168/16, IPv6 link or site local).</summary>
        public static bool IsLocal(this IPAddress address)
        {
            if (address == null) return false;
            if (IPAddress.IsLoopback(address)) return true;
            if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal;
            byte[] b = address.GetAddressBytes();
            // For example, 172.20.x.x passes because 20 lies in 16 to 31, while 172.32.x.x fails.
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168);
        }
    }
}
