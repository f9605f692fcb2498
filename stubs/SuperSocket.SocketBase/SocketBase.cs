// Stand-in for SuperSocket.SocketBase, which no registry here serves.
using System.Net;

namespace SuperSocket.SocketBase
{
    /// <summary>Why a session closed.</summary>
    public enum CloseReason
    {
        Unknown = 0,
        ServerShutdown = 1,
        ClientClosing = 2,
        ServerClosing = 3,
        ApplicationError = 4,
        SocketError = 5,
        TimeOut = 6,
        ProtocolError = 7,
        InternalError = 8,
    }

    /// <summary>A server that filters and sessions belong to.</summary>
    public interface IAppServer
    {
        string Name { get; }
    }

    /// <summary>Decides whether a remote address may connect.</summary>
    public interface IConnectionFilter
    {
        string Name { get; }
        bool Initialize(string name, IAppServer appServer);
        bool AllowConnect(IPEndPoint remoteAddress);
    }
}

namespace SuperSocket.SocketBase.Config
{
    /// <summary>Where and how a server listens: "Any" or an IP address, a port, a connection limit.</summary>
    public class ServerConfig
    {
        public string Name { get; set; }
        public string Ip { get; set; } = "Any";
        public int Port { get; set; }
        public int MaxConnectionNumber { get; set; } = 100;
    }

    /// <summary>Settings shared by all servers of a process.</summary>
    public class RootConfig
    {
    }
}
