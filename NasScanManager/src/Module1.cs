/*
 * Swaps values in place between host and network byte order using the Winsock conversion calls,
 * and wraps socket send, receive and cleanup. A nonzero pack converts host to network order, and
 * zero converts network to host order.
 */
using System.Runtime.InteropServices;
using System.Security;


internal partial class Module1
{
	[DllImport("ws2_32.dll", SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
	internal extern static int WSACleanup();

	[DllImport("ws2_32.dll", SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
	internal extern static ushort ntohs(ushort netshort);

	[DllImport("ws2_32.dll", SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
	internal extern static ushort htons(ushort hostshort);

	[DllImport("ws2_32.dll", SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
	internal extern static uint ntohl(uint netlong);

	[DllImport("ws2_32.dll", SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
	internal extern static uint htonl(uint hostlong);

	/// <summary>
	/// On a little-endian host both directions reverse the bytes, so 0x01020304 becomes 0x04030201.
	/// </summary>
	internal static unsafe void pack_uint32_t(int pack, uint* num)
	{
		uint value;
		if (pack != 0)
		{
			value = htonl(*num);
		}
		else
		{
			value = ntohl(*num);
		}
		*num = value;
	}

	internal static unsafe void pack_uint16_t(int pack, ushort* num)
	{
		ushort value;
		if (pack != 0)
		{
			value = htons(*num);
		}
		else
		{
			value = ntohs(*num);
		}
		*num = value;
	}

	internal static unsafe void pack_usb_device(int pack, usb_device* udev)
	{
		// The offsets are raw byte positions, so they depend on usb_device's unmanaged layout:
		// three 4-byte fields at 288–299, then three 2-byte fields at 300–305.
		byte* raw = (byte*)udev;
		pack_uint32_t(pack, (uint*)(raw + 288));
		pack_uint32_t(pack, (uint*)(raw + 292));
		pack_uint32_t(pack, (uint*)(raw + 296));
		pack_uint16_t(pack, (ushort*)(raw + 300));
		pack_uint16_t(pack, (ushort*)(raw + 302));
		pack_uint16_t(pack, (ushort*)(raw + 304));
	}

	internal static unsafe void pack_usb_interface(int pack, usb_interface* udev)
	{
	}

	internal static unsafe int usbip_recv(int sockfd, void* buff, uint bufflen)
	{
		// This is the same call as usbip_send except that the final argument is 0 instead of 1.
		return akk(sockfd, buff, bufflen, 0);
	}

	internal static unsafe int usbip_send(int sockfd, void* buff, uint bufflen)
	{
		return akk(sockfd, buff, bufflen, 1);
	}

	internal static int cleanup_socket()
	{
		// The WSACleanup result is discarded, and 0 is returned regardless.
		WSACleanup();
		return 0;
	}
}
