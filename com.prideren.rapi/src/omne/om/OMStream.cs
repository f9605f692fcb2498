/*
 * Turns device names into addresses and carries length-prefixed records over a TCP connection.
 * OMResolver.OMresolveAddrType parses a physical name into an OMAddress whose type records which
 * form matched. OMStream reads each record as a 4-byte length plus that many bytes and returns the
 * whole frame as an OMMessage. It writes each message's buffer under a lock. The connector, file
 * and server stream classes keep at most a name, and their methods return default values or do
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.omne.om
{
    /// <summary>
    /// A device address: type 2 is "host:port", type 3 "port" alone (this host); type 1 is a
    /// plain name with no port.
    /// </summary>
    internal class OMAddress
    {
        private readonly string PRI_sHost;
        private readonly int PRI_iPort;
        private readonly int PRI_iType;
        public OMAddress(string sHost, int iPort, int iType)
        {
            PRI_sHost = sHost;
            PRI_iPort = iPort;
            PRI_iType = iType;
        }
        public object OMgetAddress()
        {
            return PRI_sHost;
        }
        public string OMgetHost()
        {
            return PRI_sHost;
        }
        public object OMgetPort()
        {
            return PRI_iPort;
        }
        public int OMgetType()
        {
            return PRI_iType;
        }
        /// <summary>
        /// The port is always appended, so a type 1 address prints as its name followed by ":0".
        /// </summary>
        public override string ToString()
        {
            return PRI_sHost + ":" + PRI_iPort;
        }
    }

    internal class OMConnector
    {
        public void OMcloseConnector()
        {
        }
        public void OMcloseRawConnector()
        {
        }
        public object OMgetMeters()
        {
            return default(object);
        }
        public OMServerStream OMgetServer(int iStreamFlags, int iEncoding)
        {
            return default(OMServerStream);
        }
        public object OMgetSocket()
        {
            return default(object);
        }
        public OMServerStream OMgetTnlServer(int iStreamFlags)
        {
            return default(OMServerStream);
        }
        protected internal string PRO_iCounter;
        protected internal string PRO_sName;
        /// <summary>
        /// The constructors that take arguments keep only the name; the other arguments are not
        /// stored.
        /// </summary>
        public OMConnector(string sName, object p1, object p2, object p3)
        {
            PRO_sName = sName;
        }
        public OMConnector(string sName, object p1)
        {
            PRO_sName = sName;
        }
        public OMConnector()
        {
        }
    }

    /// <summary>
    /// Every getter here returns null, and every setter and counter returns without effect.
    /// </summary>
    internal class OMConnectorInfo : OMDeviceInfo
    {
        public object OMgetContext()
        {
            return default(object);
        }
        public string OMgetDeviceName()
        {
            return default(string);
        }
        public object OMgetEnvKey()
        {
            return default(object);
        }
        public OMOpenCloseCallback OMgetFinishOpen()
        {
            return default(OMOpenCloseCallback);
        }
        public OMOpenCloseCallback OMgetStartClose()
        {
            return default(OMOpenCloseCallback);
        }
        public void OMincCloseCount()
        {
        }
        public void OMincOpenCount()
        {
        }
        public void OMsetDevice(OMConnectorDevice p0)
        {
        }
        public void OMsetDeviceMeters(object p0)
        {
        }
        public void OMsetState(int p0)
        {
        }
        public void OMsetStatus(object p0)
        {
        }
    }

    internal class OMFileStream
    {
        public void OMcloseStream()
        {
        }
        public OMMessage OMgetMessage()
        {
            return default(OMMessage);
        }
        /// <summary>
        /// The arguments are not stored, and OMgetMessage returns null, so a loop that reads until
        /// null ends on its first call.
        /// </summary>
        public OMFileStream(int p0, string sFile, string p2)
        {
        }
        public OMFileStream()
        {
        }
    }

    internal class OMResolver
    {
        /// <summary>
        /// "host:port" gives type 2, a bare port number type 3 on 127.0.0.1, anything else type 1.
        /// </summary>
        public static OMAddress OMresolveAddrType(string sPhysicalName)
        {
            if (sPhysicalName == null) throw OMErrors.OMcreate(OMErrors.OM_NULLARG, null, "OMresolveAddrType");
            string s = sPhysicalName.Trim();
            int iPort;
            // The name is trimmed, then split at the last colon: "db1:7000" gives host "db1", port
            // 7000, type 2. ":7000" fails the i > 0 test and then fails to parse whole, so it ends
            // as type 1.
            int i = s.LastIndexOf(':');
            if (i > 0 && int.TryParse(s.Substring(i + 1), out iPort))
                return new OMAddress(s.Substring(0, i), iPort, 2);
            if (int.TryParse(s, out iPort))
                return new OMAddress("127.0.0.1", iPort, 3);
            // Anything else, such as "db1:abc", is kept whole as a plain name with port 0.
            return new OMAddress(s, 0, 1);
        }
    }

    internal class OMServerStream
    {
        public void OMcloseStream()
        {
        }
    }

    internal class OMSslServerStream : OMServerStream
    {
        public OMSslServerStream(object p0, string[] sAliases, string sHandle, int iStreamFlags, string sCertFile, int iEncoding)
        {
        }
        public OMSslServerStream()
        {
        }
    }

    /// <summary>
    /// A connected byte stream carrying NM records: each read returns one record (its int32
    /// length and the bytes it counts) as a message; null at end of input.
    /// </summary>
    internal class OMStream
    {
        private readonly System.Net.Sockets.TcpClient PRI_oClient;
        private readonly System.IO.Stream PRI_oStream;
        private readonly object PRI_oWriteLock = new object();
        /// <summary>
        /// OMresetMeters replaces this instance, while the lifetime meters keep theirs. No code in
        /// this class increments either.
        /// </summary>
        private OMStreamMeters PRI_oMeters = new OMStreamMeters();
        private readonly OMStreamMeters PRI_oLifeTimeMeters = new OMStreamMeters();

        public OMStream(System.Net.Sockets.TcpClient oClient)
        {
            PRI_oClient = oClient;
            PRI_oStream = oClient.GetStream();
        }
        /// <summary>
        /// Errors from Close are swallowed. A read blocked on the stream then fails with an I/O or
        /// disposed error, which OMgetMessage turns into null.
        /// </summary>
        public void OMcloseInputStream()
        {
            try { PRI_oClient.Close(); } catch (System.Exception) { }
        }
        public OMStreamMeters OMgetLifeTimeMeters()
        {
            return PRI_oLifeTimeMeters;
        }
        public OMMessage OMgetMessage()
        {
            byte[] abLen = new byte[4];
            try
            {
                if (!readFully(abLen)) return null;
                // BitConverter reads the length in the machine's byte order, so bytes 05 00 00 00
                // on a little-endian host give 5 and a 9-byte frame. A negative length returns
                // null.
                int iLen = System.BitConverter.ToInt32(abLen, 0);
                if (iLen < 0) return null;
                // The frame keeps the 4-byte header, so a zero length yields a 4-byte message. A
                // length near int.MaxValue makes 4 + iLen overflow, and the allocation then
                // throws.
                byte[] ab = new byte[4 + iLen];
                System.Buffer.BlockCopy(abLen, 0, ab, 0, 4);
                if (!readFully(ab, 4)) return null;
                return new OMMessage(ab);
            }
            catch (System.IO.IOException) { return null; }
            catch (System.ObjectDisposedException) { return null; }
        }
        private bool readFully(byte[] ab, int iFrom = 0)
        {
            // Read may return fewer bytes than asked, so the loop keeps reading until the array is
            // full. A return of 0 means end of input and gives false.
            for (int p = iFrom; p < ab.Length; )
            {
                int n = PRI_oStream.Read(ab, p, ab.Length - p);
                if (n <= 0) return false;
                p += n;
            }
            return true;
        }
        public void OMwriteMessage(OMMessage oMsg)
        {
            byte[] ab = oMsg.OMgetBuffer().OMgetBytes();
            try
            {
                // The lock keeps each message's bytes contiguous when several threads write to the
                // stream.
                lock (PRI_oWriteLock) { PRI_oStream.Write(ab, 0, ab.Length); PRI_oStream.Flush(); }
            }
            catch (System.Exception oE)
            {
                // Any failure, I/O included, is reported as OM_DEVICE_STOPPED with the original
                // message appended.
                throw OMErrors.OMcreate(OMErrors.OM_DEVICE_STOPPED, this, "OMwriteMessage : " + oE.Message);
            }
        }
        public OMStreamMeters OMgetMeters()
        {
            return PRI_oMeters;
        }
        public OMByteBuffer OMgetRawBuffer()
        {
            return new OMByteBuffer();
        }
        public void OMresetMeters()
        {
            PRI_oMeters = new OMStreamMeters();
        }
    }
}
