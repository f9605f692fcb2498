/*
 * Exercises the line-oriented TCP clients against in-process loopback servers: TCPClientConnection
 * for plain exchange, reconnecting, seeing the peer close, refusal and starting TLS, and
 * SocketConnection either direct or through a SOCKS4 or SOCKS5 proxy played by the server's
 * handler. Each exchange sends a newline-terminated line and passes a GetLine lambda to
 * Loopback.WaitFor until the echo arrives. The proxy settings on SocketConnection are static, so
 * every test that sets them restores the type, address and ignore list in a finally block. The
 * bypass check relies on the restored ignore list holding 127.0.0.1.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PRIRONOR.SocketHandler;
using Xunit;

namespace PRIRONOR.Tests.HTTPHandler
{
    public class SocketTests
    {
        [Theory]
        [InlineData("hello")]
        [InlineData("second line")]
        public void TcpClientConnectionExchangesLines(string line)
        {
            // With no handler, the test expects the server to return each line exactly as sent, so
            // GetLine's result must keep the trailing newline.
            using (var server = new EchoServer())
            using (var conn = new TCPClientConnection("127.0.0.1", server.Port))
            {
                conn.Send(line + "\n");
                // GetLine reports through its bool whether a whole line is buffered; the lambda
                // turns "not yet" into null, which WaitFor treats as no result.
                string got = Loopback.WaitFor(() => conn.GetLine(out string s) ? s : null);
                Assert.Equal(line + "\n", got);
                // After Disconnect the same object must report Connected false and still accept
                // Connect, which the second exchange on the same port checks.
                conn.Disconnect();
                Assert.False(conn.Connected);
                // A later Connect builds a fresh client.
                conn.Connect("127.0.0.1", server.Port);
                conn.Send(line + "\n");
                Assert.Equal(line + "\n", Loopback.WaitFor(() => conn.GetLine(out string s) ? s : null));
            }
        }

        [Fact]
        public void TcpClientConnectionSeesThePeerClose()
        {
            // The handler returns false at once and echoes nothing; the test expects the server
            // then to drop the socket and the client to notice it by Connected turning false.
            using (var server = new EchoServer(s => false))
            using (var conn = new TCPClientConnection("127.0.0.1", server.Port))
            {
                // The lambda yields "" only once Connected is false, so a non-null result from
                // WaitFor shows the close was seen.
                Assert.NotNull(Loopback.WaitFor(() => conn.Connected ? null : ""));
            }
        }

        [Fact]
        public void TcpClientConnectionRefusedAndUnconnectedSend()
        {
            var conn = new TCPClientConnection();
            // Loopback.FreePort gives a port with no listener, so Connect is refused with a
            // SocketException; the object stays unconnected, and Send then throws IOException
            // instead of writing.
            Assert.Throws<SocketException>(() => conn.Connect("127.0.0.1", Loopback.FreePort()));
            Assert.Throws<IOException>(() => conn.Send("x"));
        }

        [Fact]
        public void TcpClientConnectionSecureStartsTls()
        {
            int first = -1;
            // The handler records only the first byte the client sends and returns false, so no
            // TLS handshake ever completes.
            using (var server = new EchoServer(s => { first = s.ReadByte(); return false; }))
            {
                // The constructor or Send may throw once the server drops the half-done handshake;
                // the exception is ignored because only the first byte sent matters.
                try { new TCPClientConnection("127.0.0.1", server.Port, Secure: true).Send("hello\n"); } catch (Exception) { }
                // first is written on the server's handler thread; waiting until it is set keeps
                // the assert from racing that write.
                Loopback.WaitFor(() => first >= 0 ? "" : null);
                // 0x16 opens a TLS handshake record.
                Assert.Equal(0x16, first);
            }
        }

        // The proxy side of a SOCKS handshake: checks the request for 127.0.0.1:7001, and
        // answers with reply code `reply` (SOCKS5 codes; 0 = success).
        static Func<NetworkStream, bool> SocksProxy(ProxyTypes type, string user, byte reply = 0)
        {
            return s =>
            {
                if (type == ProxyTypes.Socks4)
                {
                    // SOCKS4 request: version 4, command 1 (connect), a two-byte big-endian port
                    // and a four-byte IPv4 address, then a user ID ended by a zero byte, which the
                    // loop below reads one byte at a time.
                    byte[] req = Loopback.ReadExactly(s, 8);
                    var id = new StringBuilder();
                    for (int b; (b = s.ReadByte()) > 0;) id.Append((char)b);
                    // Example: port 7001 arrives as bytes 0x1B, 0x59, and (0x1B << 8 | 0x59) gives
                    // 7001; the user ID must equal user, or be empty when user is null.
                    bool ok = req[0] == 4 && req[1] == 1 && (req[2] << 8 | req[3]) == 7001 && req[4] == 127 && req[7] == 1 && id.ToString() == (user ?? "");
                    // The eight-byte SOCKS4 reply carries 90 (granted) or 91 (rejected) in its
                    // second byte.
                    s.Write(new byte[] { 0, (byte)(ok ? 90 : 91), 0, 0, 0, 0, 0, 0 }, 0, 8);
                    return ok;
                }
                // SOCKS5 greeting: a version byte and a method count, then that many method bytes,
                // which are read and ignored; the answer picks method 0 (no authentication) when
                // user is null and 2 (username/password) otherwise.
                byte[] hello = Loopback.ReadExactly(s, 2);
                Loopback.ReadExactly(s, hello[1]);
                s.Write(new byte[] { 5, (byte)(user == null ? 0 : 2) }, 0, 2);
                if (user != null)
                {
                    // Username/password sub-negotiation: a version byte, then a length-prefixed
                    // name and a length-prefixed password; the password must be "pw", the value
                    // ThroughProxy sets, and status 0 means accepted.
                    Loopback.ReadExactly(s, 1);
                    string u = Encoding.ASCII.GetString(Loopback.ReadExactly(s, Loopback.ReadExactly(s, 1)[0]));
                    string p = Encoding.ASCII.GetString(Loopback.ReadExactly(s, Loopback.ReadExactly(s, 1)[0]));
                    s.Write(new byte[] { 1, (byte)(u == user && p == "pw" ? 0 : 1) }, 0, 2);
                }
                // The connect request is read as exactly 10 bytes, which fits only an IPv4 target:
                // version, command, reserved, address type, four address bytes and two port bytes.
                byte[] head = Loopback.ReadExactly(s, 10);
                // A target whose address type is not IPv4, whose first address byte is not 127 or
                // whose port is not 7001 overrides the chosen reply with 1 (general failure).
                if (head[3] != 1 || head[4] != 127 || (head[8] << 8 | head[9]) != 7001) reply = 1;
                // The reply gives an all-zero IPv4 bound address, and the handler returns true
                // only when the reply is success.
                s.Write(new byte[] { 5, reply, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
                return reply == 0;
            };
        }

        static SocketConnection ThroughProxy(EchoServer proxy, ProxyTypes type, string user, bool withTimeout = false)
        {
            SocketConnection.SocksProxyAddress = "127.0.0.1";
            SocketConnection.SocksProxyPort = proxy.Port;
            SocketConnection.SocksProxyType = type;
            SocketConnection.SocksProxyLoginName = user;
            SocketConnection.SocksProxyLoginPassword = "pw";
            SocketConnection.SocksProxyIgnoreAddresses = "";
            try
            {
                // withTimeout takes the separate Connect(address, port, timeout) path instead of
                // the connecting constructor.
                if (!withTimeout) return new SocketConnection(IPAddress.Loopback, 7001, name: "t");
                var conn = new SocketConnection(name: "t");
                conn.Connect(IPAddress.Loopback, 7001, 5000);
                return conn;
            }
            finally
            {
                SocketConnection.SocksProxyType = ProxyTypes.None;
                SocketConnection.SocksProxyAddress = null;
                SocketConnection.SocksProxyIgnoreAddresses = "127.0.0.1";
            }
        }

        [Theory]
        [InlineData(ProxyTypes.None, null, false)]
        [InlineData(ProxyTypes.Socks4, "me", false)]
        [InlineData(ProxyTypes.Socks5, null, false)]
        [InlineData(ProxyTypes.Socks5, "me", true)]
        public void SocketConnectionExchangesDataDirectOrThroughProxy(ProxyTypes type, string user, bool withTimeout)
        {
            // In the proxy cases one EchoServer plays both proxy and target: once the handshake
            // succeeds, the test expects it to echo on the same socket.
            using (var server = new EchoServer(type == ProxyTypes.None ? null : SocksProxy(type, user)))
            using (var conn = type == ProxyTypes.None ? new SocketConnection(IPAddress.Loopback, server.Port) : ThroughProxy(server, type, user, withTimeout))
            {
                Assert.True(conn.Connected);
                conn.Send("ping " + type + "\n");
                Assert.Equal("ping " + type + "\n", Loopback.WaitFor(() => conn.GetLine(out string s) ? s : null));
                conn.Disconnect();
            }
        }

        [Fact]
        public void SocketConnectionConnectsAgainAfterATimeout()
        {
            var release = new System.Threading.ManualResetEventSlim();
            // The proxy handler blocks until release is set, so it never answers the SOCKS5
            // greeting.
            using (var proxy = new EchoServer(s => { release.Wait(); return false; }))
            using (var server = new EchoServer())
            {
                SocketConnection.SocksProxyAddress = "127.0.0.1";
                SocketConnection.SocksProxyPort = proxy.Port;
                SocketConnection.SocksProxyType = ProxyTypes.Socks5;
                SocketConnection.SocksProxyIgnoreAddresses = "";
                SocketConnection conn;
                try
                {
                    // The proxy never answers, so the connect times out.
                    conn = new SocketConnection(name: "t");
                    // The 300 ms timeout runs out while the proxy is silent and leaves the object
                    // unconnected but still usable.
                    conn.Connect(IPAddress.Loopback, server.Port, 300);
                    Assert.False(conn.Connected);
                }
                finally
                {
                    // Setting release lets the blocked handler return; the proxy statics are reset
                    // before the retry, so that attempt goes straight to server.
                    release.Set();
                    SocketConnection.SocksProxyType = ProxyTypes.None;
                    SocketConnection.SocksProxyAddress = null;
                    SocketConnection.SocksProxyIgnoreAddresses = "127.0.0.1";
                }
                using (conn)
                {
                    // The same object, after its timed-out attempt, must connect directly within a
                    // fresh 5000 ms timeout.
                    conn.Connect(IPAddress.Loopback, server.Port, 5000);
                    Assert.True(conn.Connected);
                    conn.Disconnect();
                }
            }
        }

        [Fact]
        public void ProxyRefusalAndBypassList()
        {
            // The proxy answers "Connection refused": the handshake fails and the socket is closed.
            using (var proxy = new EchoServer(SocksProxy(ProxyTypes.Socks5, null, reply: 5)))
            {
                // Reply code 5 from the proxy makes the connecting constructor throw
                // ProtocolViolationException with the text for that code.
                var ex = Assert.Throws<ProtocolViolationException>(() => ThroughProxy(proxy, ProxyTypes.Socks5, null));
                Assert.Contains("Connection refused", ex.Message);
            }
            // A target on the ignore list connects directly, although a proxy is set.
            using (var server = new EchoServer())
            {
                SocketConnection.SocksProxyAddress = "127.0.0.1";
                SocketConnection.SocksProxyPort = Loopback.FreePort();
                SocketConnection.SocksProxyType = ProxyTypes.Socks5;
                try
                {
                    using (var conn = new SocketConnection("127.0.0.1", server.Port))
                        Assert.True(conn.Connected);
                    // Connecting with a timeout too.
                    using (var conn = new SocketConnection(name: "t"))
                    {
                        conn.Connect("127.0.0.1", server.Port, 5000);
                        Assert.True(conn.Connected);
                    }
                }
                finally { SocketConnection.SocksProxyType = ProxyTypes.None; SocketConnection.SocksProxyAddress = null; }
            }
        }
    }
}
