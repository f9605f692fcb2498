using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace InternetTime {
	/// <summary>
	/// One SNTP (RFC 4330) exchange with a time server: sends a client request on UDP port 123 and
	/// works out how far the local clock is off from the server's.
	/// </summary>
	public class SNTPClient
	{
		private const int NTPPort = 123;
		private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private readonly string TimeServer;

		/// <summary>
		/// Milliseconds to add to the local clock to get the server's time.
		/// </summary>
		public double LocalClockOffset { get; private set; }

		public SNTPClient(string host)
		{
			TimeServer = host;
		}

		/// <summary>
		/// Queries the server; throws where it gives no valid reply within timeout milliseconds.
		/// With updateSystemTime the local clock is set to the server's time.
		/// </summary>
		public void Connect(int timeout, bool updateSystemTime)
		{
			IPAddress address;
			if (!IPAddress.TryParse(TimeServer, out address))
				address = Array.Find(Dns.GetHostAddresses(TimeServer), a => a.AddressFamily == AddressFamily.InterNetwork);
			byte[] data = new byte[48];
			// Leap indicator 0, version 3, mode 3 (client).
			data[0] = 0x1B;
			using (UdpClient udp = new UdpClient(address.AddressFamily))
			{
				udp.Client.ReceiveTimeout = timeout;
				udp.Connect(new IPEndPoint(address, NTPPort));
				DateTime originate = DateTime.UtcNow;
				WriteTimestamp(data, 40, originate);
				udp.Send(data, data.Length);
				IPEndPoint from = null;
				data = udp.Receive(ref from);
				DateTime destination = DateTime.UtcNow;
				// Mode 4 is a server's reply.
				if (data.Length < 48 || (data[0] & 0x7) != 4)
					throw new ApplicationException("Invalid reply from the time server.");
				double receive = (ReadTimestamp(data, 32) - originate).TotalMilliseconds;
				double transmit = (ReadTimestamp(data, 40) - destination).TotalMilliseconds;
				LocalClockOffset = (receive + transmit) / 2;
			}
			if (updateSystemTime) SetTime(DateTime.UtcNow.AddMilliseconds(LocalClockOffset));
		}

		private static DateTime ReadTimestamp(byte[] data, int offset)
		{
			ulong seconds = 0, fraction = 0;
			for (int i = 0; i < 4; i++)
			{
				seconds = (seconds << 8) | data[offset + i];
				fraction = (fraction << 8) | data[offset + 4 + i];
			}
			return Epoch.AddMilliseconds(seconds * 1000 + fraction * 1000 / 0x100000000L);
		}

		private static void WriteTimestamp(byte[] data, int offset, DateTime time)
		{
			ulong milliseconds = (ulong)(time - Epoch).TotalMilliseconds;
			ulong seconds = milliseconds / 1000;
			ulong fraction = milliseconds % 1000 * 0x100000000L / 1000;
			for (int i = 3; i >= 0; i--)
			{
				data[offset + i] = (byte)seconds;
				data[offset + 4 + i] = (byte)fraction;
				seconds >>= 8;
				fraction >>= 8;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEMTIME
		{
			public short Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetSystemTime(ref SYSTEMTIME time);

		private static void SetTime(DateTime utc)
		{
			SYSTEMTIME st = new SYSTEMTIME { Year = (short)utc.Year, Month = (short)utc.Month, DayOfWeek = (short)utc.DayOfWeek, Day = (short)utc.Day,
				Hour = (short)utc.Hour, Minute = (short)utc.Minute, Second = (short)utc.Second, Milliseconds = (short)utc.Millisecond };
			SetSystemTime(ref st);
		}
	}
}
