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
    internal class OMAddress
    {
        public object OMgetAddress()
        {
            return default(object);
        }
        public string OMgetHost()
        {
            return default(string);
        }
        public object OMgetPort()
        {
            return default(object);
        }
        public int OMgetType()
        {
            return default(int);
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
        public OMFileStream(int p0, string sFile, string p2)
        {
        }
        public OMFileStream()
        {
        }
    }

    internal class OMResolver
    {
        public static OMAddress OMresolveAddrType(string sPhysicalName)
        {
            return default(OMAddress);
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

    internal class OMStream
    {
        public void OMcloseInputStream()
        {
        }
        public OMStreamMeters OMgetLifeTimeMeters()
        {
            return default(OMStreamMeters);
        }
        public OMMessage OMgetMessage()
        {
            return default(OMMessage);
        }
        public OMStreamMeters OMgetMeters()
        {
            return default(OMStreamMeters);
        }
        public OMByteBuffer OMgetRawBuffer()
        {
            return default(OMByteBuffer);
        }
        public void OMresetMeters()
        {
        }
    }
}
