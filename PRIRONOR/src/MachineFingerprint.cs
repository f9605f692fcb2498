using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR
{
	/// <summary>
	/// The machine's ID (MTSettings.MachineID): 32 hex digits hashed from what tells this machine
	/// apart (name, processors, system, the network adapters' hardware addresses). Worked out once,
	/// on the first call (the start runs it on a worker thread).
	/// </summary>
	public static class MachineFingerprint
	{
		private static readonly object valueLock = new object();
		private static string _value = null;

		public static string Value()
		{
			lock (valueLock)
			{
				if (_value == null)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append(Environment.MachineName).Append('|');
					sb.Append(Environment.ProcessorCount).Append('|');
					sb.Append(Environment.OSVersion.Platform).Append('|');
					sb.Append(Environment.Is64BitOperatingSystem).Append('|');
					try
					{
						var macs = NetworkInterface.GetAllNetworkInterfaces()
							.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
							.Select(n => n.GetPhysicalAddress().ToString())
							.Where(m => !string.IsNullOrEmpty(m) && m.Trim('0').Length > 0)
							.OrderBy(m => m);
						sb.Append(string.Join(",", macs));
					}
					catch (Exception) { }

					using (MD5 md5 = MD5.Create())
					{
						byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
						_value = string.Concat(hash.Select(b => b.ToString("X2")));
					}
				}
				return _value;
			}
		}
	}
}
