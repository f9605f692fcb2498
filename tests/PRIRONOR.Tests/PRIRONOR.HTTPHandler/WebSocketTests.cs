/*
 * Runs WebSocketConnection against a loopback server whose handler performs the RFC 6455 opening
 * handshake and then echoes text and binary frames, optionally behind an HTTP CONNECT proxy that
 * the same handler plays. ReadHead collects a request head, WebSocketEcho answers the upgrade and
 * loops over frames, and ConnectProxy accepts the tunnel before handing the stream to
 * WebSocketEcho. The tests watch the Opened and Error events for the outcome of a connection, and
 * the static proxy settings are reset in a finally block after each use.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PRIRONOR.SocketHandler;
using Xunit;

namespace PRIRONOR.Tests.HTTPHandler
{
    public class WebSocketTests
    {
        // Server side of the RFC 6455 opening handshake; after it, EchoServer's loop is replaced by
        // a frame echo (text and binary frames come back unmasked, with the same opcode).
        static string ReadHead(NetworkStream s)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)s.ReadByte());
            return head.ToString();
        }

        // An HTTP CONNECT proxy that serves the tunnel itself.
        static bool ConnectProxy(NetworkStream s, int port)
        {
            // Only a CONNECT for the expected loopback port is accepted; anything else returns
            // false without a response.
            if (!ReadHead(s).StartsWith($"CONNECT 127.0.0.1:{port} HTTP/1.1")) return false;
            byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
            s.Write(ok, 0, ok.Length);
            return WebSocketEcho(s);
        }

        static bool WebSocketEcho(NetworkStream s)
        {
            string head = ReadHead(s);
            string key = Regex.Match(head, @"Sec-WebSocket-Key:\s*(\S+)").Groups[1].Value;
            // Sec-WebSocket-Accept is the Base64 SHA-1 of the client key joined with the fixed RFC
            // 6455 GUID, which the client checks.
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n");
            s.Write(reply, 0, reply.Length);
            try
            {
                while (true)
                {
                    byte[] h = Loopback.ReadExactly(s, 2);
                    // The low 7 bits hold the length; the client's mask bit is stripped, e.g. a
                    // 14-byte frame has 0x8E here and 0x8E & 0x7F gives 14, while 126 means a
                    // 16-bit big-endian length follows.
                    int len = h[1] & 0x7F;
                    if (len == 126) { var l = Loopback.ReadExactly(s, 2); len = l[0] << 8 | l[1]; }
                    // Client frames are always masked under RFC 6455, so a 4-byte key precedes the
                    // payload and each byte is XORed with key[i % 4].
                    byte[] mask = Loopback.ReadExactly(s, 4);
                    byte[] data = Loopback.ReadExactly(s, len);
                    for (int i = 0; i < len; i++) data[i] ^= mask[i % 4];
                    int op = h[0] & 0x0F;
                    // Opcode 8 is a close frame and ends the echo; opcodes other than text (1) and
                    // binary (2), such as ping, are read and dropped.
                    if (op == 8) return false;
                    if (op != 1 && op != 2) continue;
                    // The echo sets FIN with the same opcode and an unmasked one-byte length, as a
                    // server sends; the test messages are all shorter than 126 bytes.
                    s.WriteByte((byte)(0x80 | op));
                    s.WriteByte((byte)len);
                    s.Write(data, 0, len);
                }
            }
            catch (IOException) { return false; }
        }

        static WebSocketConnection Open(int port, ManualResetEventSlim opened)
        {
            var ws = new WebSocketConnection(name: "t");
            // Opened is subscribed before Connect, so a connection that opens at once still sets
            // the event.
            ws.Opened += (o, e) => opened.Set();
            ws.Connect($"ws://127.0.0.1:{port}/");
            return ws;
        }

        [Theory]
        [InlineData(true, "{\"sym\":\"IBM\"}", false)]
        [InlineData(false, "binary payload", false)]
        [InlineData(true, "through a proxy", true)]
        public void WebSocketExchangesTextAndBinaryMessages(bool asText, string message, bool viaProxy)
        {
            // target has no listener; in proxy mode the CONNECT must name it and the proxy serves
            // the WebSocket itself, so success proves the tunnel was used.
            int target = Loopback.FreePort();
            using (var server = new EchoServer(s => viaProxy ? ConnectProxy(s, target) : WebSocketEcho(s)))
            {
                var opened = new ManualResetEventSlim();
                WebSocketConnection.ProxyAddress = viaProxy ? "127.0.0.1" : null;
                WebSocketConnection.ProxyPort = server.Port;
                WebSocketConnection ws;
                try { ws = Open(viaProxy ? target : server.Port, opened); }
                finally { WebSocketConnection.ProxyAddress = null; WebSocketConnection.ProxyPort = 0; }
                // The receive flags pick the queue that incoming messages go to; they are set
                // after Connect but before the wait and the send.
                ws.DoReceiveStringQueue = asText;
                ws.DoReceiveBinaryQueue = !asText;
                ws.SendAsText = asText;
                Assert.True(opened.Wait(5000));
                Assert.True(ws.Connected);

                ws.Send(message);
                string got = Loopback.WaitFor(() => asText ? ws.GetLine() : ws.GetBinary() is byte[] b ? Encoding.UTF8.GetString(b) : null);
                Assert.Equal(message, got);

                ws.Disconnect();
                Assert.False(ws.Connected);
            }
        }

        [Fact]
        public void WebSocketRefusedConnectionRaisesErrorAndSendThrows()
        {
            var failed = new ManualResetEventSlim();
            var ws = new WebSocketConnection();
            ws.Error += (o, e) => failed.Set();
            // Nothing listens on the free port; the failure is expected through the Error event
            // within five seconds, after which Send throws IOException.
            ws.Connect($"ws://127.0.0.1:{Loopback.FreePort()}/");
            Assert.True(failed.Wait(5000));
            Assert.False(ws.Connected);
            Assert.Throws<IOException>(() => ws.Send("x"));
        }
    }
}
