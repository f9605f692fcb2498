using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PRIRONOR.SocketHandler
{
	/// <summary>
	/// A Socket that can reach its target through a SOCKS4 or SOCKS5 proxy. With ProxyType None
	/// it behaves as a plain Socket. Otherwise Connect opens ProxyEndPoint and asks the proxy to
	/// connect on to the target; once the handshake is done the socket carries the target's data.
	/// A failed handshake closes the socket, so Connected reads false afterwards.
	/// </summary>
	public class ProxySocket : Socket
	{
		public ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
			: base(addressFamily, socketType, protocolType)
		{
		}

		public ProxyTypes ProxyType { get; set; } = ProxyTypes.None;
		public IPEndPoint ProxyEndPoint { get; set; }
		public string ProxyUser { get; set; }
		public string ProxyPass { get; set; }

		public new void Connect(EndPoint remoteEP)
		{
			if (ProxyType == ProxyTypes.None || ProxyEndPoint == null)
			{
				base.Connect(remoteEP);
				return;
			}
			base.Connect(ProxyEndPoint);
			try
			{
				HandShake((IPEndPoint)remoteEP);
			}
			catch
			{
				Close();
				throw;
			}
		}

		/// <summary>
		/// The returned result's AsyncWaitHandle is set once the proxy handshake has finished too,
		/// not only the connect to the proxy.
		/// </summary>
		public new IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
		{
			if (ProxyType == ProxyTypes.None || ProxyEndPoint == null)
				return base.BeginConnect(remoteEP, callback, state);

			var result = new ProxyConnectResult(state);
			HandShakeComplete done = error =>
			{
				if (error != null)
					System.Diagnostics.Trace.WriteLine("PROXY SOCKET: CONNECT FAILED: " + error.Message, "~WRN~");
				result.Complete();
				callback?.Invoke(result);
			};
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					Connect(remoteEP);
					done(null);
				}
				catch (Exception ex)
				{
					done(ex);
				}
			});
			return result;
		}

		private void HandShake(IPEndPoint target)
		{
			if (ProxyType == ProxyTypes.Socks4)
				Socks4HandShake(target);
			else
				Socks5HandShake(target);
		}

		// SOCKS4: VN=4, CD=1 (connect), DSTPORT, DSTIP, USERID, NUL. Reply: VN=0, CD=90 granted.
		private void Socks4HandShake(IPEndPoint target)
		{
			if (target.AddressFamily != AddressFamily.InterNetwork)
				throw new ProtocolViolationException("SOCKS4 proxies only reach IPv4 addresses");
			byte[] user = Encoding.ASCII.GetBytes(ProxyUser ?? "");
			byte[] req = new byte[9 + user.Length];
			req[0] = 4;
			req[1] = 1;
			req[2] = (byte)(target.Port >> 8);
			req[3] = (byte)target.Port;
			Array.Copy(target.Address.GetAddressBytes(), 0, req, 4, 4);
			Array.Copy(user, 0, req, 8, user.Length);
			Send(req);
			byte[] reply = ReceiveFully(8);
			if (reply[1] != 90)
				throw new ProtocolViolationException("SOCKS4 proxy refused the connection, code " + reply[1]);
		}

		private static readonly string[] Socks5Replies =
		{
			"succeeded", "general SOCKS server failure", "connection not allowed by ruleset", "Network unreachable",
			"Host unreachable", "Connection refused", "TTL expired", "Command not supported", "Address type not supported"
		};

		// SOCKS5 (RFC 1928), with username/password authentication (RFC 1929) offered when
		// ProxyUser is set.
		private void Socks5HandShake(IPEndPoint target)
		{
			bool withLogin = !string.IsNullOrEmpty(ProxyUser);
			Send(withLogin ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
			byte[] method = ReceiveFully(2);
			if (method[0] != 5 || method[1] == 0xFF)
				throw new ProtocolViolationException("SOCKS5 proxy accepted none of the offered authentication methods");
			if (method[1] == 2)
			{
				if (!withLogin)
					throw new ProtocolViolationException("SOCKS5 proxy asks for a login and none is set");
				byte[] user = Encoding.ASCII.GetBytes(ProxyUser);
				byte[] pass = Encoding.ASCII.GetBytes(ProxyPass ?? "");
				byte[] auth = new byte[3 + user.Length + pass.Length];
				auth[0] = 1;
				auth[1] = (byte)user.Length;
				Array.Copy(user, 0, auth, 2, user.Length);
				auth[2 + user.Length] = (byte)pass.Length;
				Array.Copy(pass, 0, auth, 3 + user.Length, pass.Length);
				Send(auth);
				if (ReceiveFully(2)[1] != 0)
					throw new ProtocolViolationException("SOCKS5 proxy rejected the login");
			}
			else if (method[1] != 0)
				throw new ProtocolViolationException("SOCKS5 proxy chose an unsupported authentication method " + method[1]);

			byte[] addr = target.Address.GetAddressBytes();
			byte[] req = new byte[6 + addr.Length];
			req[0] = 5;
			req[1] = 1;
			req[3] = (byte)(addr.Length == 4 ? 1 : 4);
			Array.Copy(addr, 0, req, 4, addr.Length);
			req[4 + addr.Length] = (byte)(target.Port >> 8);
			req[5 + addr.Length] = (byte)target.Port;
			Send(req);

			byte[] reply = ReceiveFully(4);
			if (reply[1] != 0)
				throw new ProtocolViolationException("SOCKS5 proxy: " + (reply[1] < Socks5Replies.Length ? Socks5Replies[reply[1]] : "error " + reply[1]));
			// The bound address and port that follow are read and dropped.
			int rest = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReceiveFully(1)[0];
			ReceiveFully(rest + 2);
		}

		private byte[] ReceiveFully(int count)
		{
			byte[] buf = new byte[count];
			int got = 0;
			while (got < count)
			{
				int n = Receive(buf, got, count - got, SocketFlags.None);
				if (n <= 0)
					throw new IOException("The proxy closed the connection during the handshake");
				got += n;
			}
			return buf;
		}

		private sealed class ProxyConnectResult : IAsyncResult
		{
			private readonly ManualResetEvent _event = new ManualResetEvent(false);
			public ProxyConnectResult(object state) { AsyncState = state; }
			public object AsyncState { get; }
			public WaitHandle AsyncWaitHandle => _event;
			public bool CompletedSynchronously => false;
			public bool IsCompleted { get; private set; }
			public void Complete()
			{
				IsCompleted = true;
				_event.Set();
			}
		}
	}
}
