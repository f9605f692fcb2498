/*
 * Tests serialization, logging and SNTP time lookup against real XML, temp files and a UDP socket
 * on the loopback address. The Serializer tests round-trip a plain class, SerializableList,
 * SerializableDictionary and TDictionary, including empty collections nested in lists and bad
 * input that gives null unless rethrow is set. The logger test points the static MTLogging at a
 * new temp folder, forces a rollover by size and restores the shared settings afterwards. The NTP
 * tests bind UDP port 123 on loopback and answer through Responder, which checks offset
 * calculation, the mode check and the timeout without the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests.Util
{
    /// <summary>
    /// A plain class with public fields, used as the element probe for the serialization round
    /// trips.
    /// </summary>
    public class Probe005Item
    {
        public string Name;
        public int Qty;
    }

    /// <summary>
    /// Nests each collection type in a list, with an empty instance first, and ends with a string
    /// field, so a reader that overruns an empty element would lose After.
    /// </summary>
    public class Probe005Holder
    {
        public List<SerializableDictionary<string, int>> Dicts = new List<SerializableDictionary<string, int>>();
        public List<TDictionary<string, int>> TDicts = new List<TDictionary<string, int>>();
        public List<SerializableList<Probe005Item>> Lists = new List<SerializableList<Probe005Item>>();
        public string After;
    }

    public class IoTests
    {
        /// <summary>
        /// The second case puts XML special characters in the name, so escaping must survive the
        /// round trip, and the output may carry no xmlns attribute.
        /// </summary>
        [Theory]
        [InlineData("IBM", 3)]
        [InlineData("<&\"quoted\">", -1)]
        public void Serializer_ClassListAndDictionaryRoundTrip(string name, int qty)
        {
            var item = new Probe005Item { Name = name, Qty = qty };
            string xml = Serializer.Serialize(item);
            Assert.DoesNotContain("xmlns", xml);
            var back = Serializer.Deserialize<Probe005Item>(xml);
            Assert.Equal(name, back.Name);
            Assert.Equal(qty, back.Qty);

            var list = new SerializableList<Probe005Item> { item, new Probe005Item { Name = "second", Qty = 2 } };
            var listBack = Serializer.Deserialize<SerializableList<Probe005Item>>(Serializer.Serialize(list, Indent: true));
            Assert.Equal(new[] { name, "second" }, listBack.Select(i => i.Name));

            var dict = new SerializableDictionary<string, int> { { name, qty }, { "b", 0 } };
            var dictBack = Serializer.Deserialize<SerializableDictionary<string, int>>(Serializer.Serialize(dict));
            Assert.Equal(dict.OrderBy(kv => kv.Key), dictBack.OrderBy(kv => kv.Key));
            dict.IgnoreEmptyValues = true; // entries holding the default value are left out
            // "b" holds 0, the default int, so only name is written and read back.
            Assert.Equal(new[] { name }, Serializer.Deserialize<SerializableDictionary<string, int>>(Serializer.Serialize(dict)).Keys);

            var td = new TDictionary<string, Probe005Item> { { "k", item } };
            var tdBack = Serializer.Deserialize<TDictionary<string, Probe005Item>>(Serializer.Serialize(td));
            Assert.Equal(qty, tdBack["k"].Qty);
        }

        [Fact]
        public void Serializer_EmptyDictionaryOrListInAListKeepsWhatFollows()
        {
            var holder = new Probe005Holder();
            holder.Dicts.Add(new SerializableDictionary<string, int>());
            holder.Dicts.Add(new SerializableDictionary<string, int> { { "x", 1 } });
            holder.TDicts.Add(new TDictionary<string, int>());
            holder.TDicts.Add(new TDictionary<string, int> { { "y", 2 } });
            holder.Lists.Add(new SerializableList<Probe005Item>());
            holder.Lists.Add(new SerializableList<Probe005Item> { new Probe005Item { Name = "z" } });
            holder.After = "end";
            string xml = Serializer.Serialize(holder);
            // Deserializing runs on a task with a 10 s limit, so a reader stuck on an empty
            // element fails as a hang instead of blocking the run. Setting rethrow makes parse
            // errors surface instead of giving null.
            var task = System.Threading.Tasks.Task.Run(() => Serializer.Deserialize<Probe005Holder>(xml, rethrow: true));
            Assert.True(task.Wait(10000), "hangs");
            var back = task.Result;
            Assert.Equal(2, back.Dicts.Count);
            Assert.Equal(1, back.Dicts[1]["x"]);
            Assert.Equal(2, back.TDicts.Count);
            Assert.Equal(2, back.TDicts[1]["y"]);
            Assert.Equal(2, back.Lists.Count);
            Assert.Equal("z", back.Lists[1][0].Name);
            Assert.Equal("end", back.After);
        }

        [Fact]
        public void Serializer_BadXmlGivesDefaultUnlessRethrow()
        {
            // Malformed XML, whitespace and a null object all give null rather than an exception.
            // Only rethrow turns a parse failure into a thrown exception.
            Assert.Null(Serializer.Deserialize<Probe005Item>("<Probe005Item><Qty>x</Qty>"));
            Assert.Null(Serializer.Deserialize<Probe005Item>("   "));
            Assert.Null(Serializer.Serialize(null));
            Assert.ThrowsAny<Exception>(() => Serializer.Deserialize<Probe005Item>("<Probe005Item>", rethrow: true));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Logger_WritesAndRollsItsFile(bool backupWithDate)
        {
            // A unique temp folder per run that does not exist yet, so setting LogFileName must
            // create it.
            string dir = Path.Combine(Path.GetTempPath(), "t005log_" + Guid.NewGuid().ToString("N"));
            string log = Path.Combine(dir, "app.log");
            // The backup name is either the log name plus .BAK or the base name with today's UTC
            // date before the extension.
            string bak = backupWithDate ? Path.Combine(dir, "app" + DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log") : log + ".BAK";
            var rolled = new List<LogRolloverEventArgs>();
            LogRolloverEventHandler onRoll = (s, e) => rolled.Add(e);
            try
            {
                MTLogging.LogFileName = log; // creates the missing folder
                Assert.True(Directory.Exists(dir));
                MTLogging.Listener.BackupWithDate = backupWithDate;
                MTLogging.LogPrefix = "T005";
                // A 400-byte limit means a few 60-character error lines are enough to pass it. The
                // loop stops at the first rollover, and Assert.Single shows that exactly one
                // happened.
                MTLogging.MaxFileSize = 400;
                MTLogging.LogRollover += onRoll;
                MTLogging.WriteLine("first line {0}", 1);
                Assert.Contains("T005: ", File.ReadAllText(log));
                Assert.Contains(": first line 1", File.ReadAllText(log));
                for (int i = 0; i < 10 && rolled.Count == 0; i++) MTLogging.Error(new string('x', 60));
                Assert.Single(rolled);
                Assert.Equal(log, rolled[0].OldFileName);
                Assert.Equal(bak, rolled[0].NewFileName);
                Assert.Contains("first line 1", File.ReadAllText(bak));
                MTLogging.WriteLine("after roll");
                // After the roll, the live log starts fresh with only the new line, so its size
                // stays under the limit.
                Assert.DoesNotContain("first line", File.ReadAllText(log));
                Assert.True(MTLogging.CurrentFileSize < 400);
            }
            finally
            {
                // MTLogging is static, so the handler, file name and size limit are reset to leave
                // other tests unaffected. A failure to delete the folder is ignored.
                MTLogging.LogRollover -= onRoll;
                MTLogging.LogFileName = null;
                MTLogging.MaxFileSize = 50000000;
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        /// <summary>Answers one SNTP request on 127.0.0.1:123 with the clock moved by offsetMs.</summary>
        private static Task Responder(UdpClient udp, double offsetMs, byte mode)
        {
            // Receives one request and builds a 48-byte SNTP reply, sending it back to the
            // sender's endpoint.
            return Task.Factory.StartNew(() =>
            {
                IPEndPoint from = null;
                byte[] req = udp.Receive(ref from);
                byte[] rep = new byte[48];
                // Byte 0 holds version 3 in bits 3 to 5 and the given mode in the low three bits
                // (4 is server), and byte 1 sets stratum 1.
                rep[0] = (byte)(0x18 | mode); // version 3
                rep[1] = 1;
                // The request's transmit timestamp (bytes 40 to 47) is echoed as the originate
                // timestamp (bytes 24 to 31), as SNTP requires.
                Array.Copy(req, 40, rep, 24, 8);
                // An NTP timestamp is 32-bit whole seconds since its epoch plus a 32-bit binary
                // fraction. For example, 250 ms gives 250 × 2^32 / 1000 = 1073741824.
                var ts = DateTime.UtcNow.AddMilliseconds(offsetMs) - new DateTime(1900, 1, 1);
                ulong frac = (ulong)(ts.TotalMilliseconds % 1000 * 0x100000000L / 1000);
                byte[] stamp = EndianBitConverter.Big.GetBytes((uint)ts.TotalSeconds).Concat(EndianBitConverter.Big.GetBytes((uint)frac)).ToArray();
                // The same stamp fills the receive field (32) and the transmit field (40), so the
                // reply shows no processing time.
                Array.Copy(stamp, 0, rep, 32, 8);
                Array.Copy(stamp, 0, rep, 40, 8);
                udp.Send(rep, rep.Length, from);
            }, TaskCreationOptions.LongRunning);
        }

        [Theory]
        [InlineData(5000)]
        [InlineData(-3000.5)]
        [InlineData(0)]
        public async Task NTPServerTime_GetsOffsetFromLocalServer(double offsetMs)
        {
            // Binding the loopback SNTP port lets GetTimeOffset's query reach Responder. The 5 s
            // receive timeout keeps the responder from blocking forever.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                udp.Client.ReceiveTimeout = 5000;
                var server = Responder(udp, offsetMs, 4);
                // The offset must match the shifted clock within 200 ms to allow for the round
                // trip and rounding. Awaiting the server afterwards surfaces any exception from
                // the responder.
                Assert.InRange(NTPServerTime.GetTimeOffset("127.0.0.1"), offsetMs - 200, offsetMs + 200);
                await server;
                Assert.Equal("127.0.0.1", NTPServerTime.LastServer);
            }
        }

        [Fact]
        public async Task NTPServerTime_ReplyThatIsNotFromAServerIsRefused()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                udp.Client.ReceiveTimeout = 5000;
                var server = Responder(udp, 0, 3); // mode 3 = a client packet
                // A reply marked with client mode must be rejected with ApplicationException
                // instead of giving an offset.
                Assert.Throws<ApplicationException>(() => NTPServerTime.GetTimeOffset("127.0.0.1"));
                await server;
            }
        }

        [Fact]
        public async Task NTPServerTime_QuickGetTime_ServerThatNeverAnswers_Throws()
        {
            // The port is bound but nothing answers, so QuickGetTime must give up with a
            // SocketException by itself. Server is static and is reset in the finally block for
            // later tests.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
            {
                NTPServerTime.Server = "127.0.0.1";
                try
                {
                    var ask = Task.Factory.StartNew(() => NTPServerTime.QuickGetTime(), TaskCreationOptions.LongRunning);
                    Assert.Same(ask, await Task.WhenAny(ask, Task.Delay(15000))); // still waiting for a reply otherwise
                    await Assert.ThrowsAsync<SocketException>(() => ask);
                }
                finally { NTPServerTime.Server = null; }
            }
        }
    }
}
