/*
 * Models one local socket endpoint owned by a process, as either a UDP or a TCP connection. The
 * base class holds the local address, port, owning PID and protocol name. Each subclass fixes the
 * protocol string to "UDP" or "TCP". Only TCP adds a remote endpoint and a connection state.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace EasyFirewall.Model
{
    public abstract class IpConnection
    {
        public IPAddress LocalIP { get; }
        public int LocalPort { get; }
        public int PID { get; }
        public string Protocol { get; }

        protected IpConnection(IPAddress localIP, int localPort, int pID, string protocol)
        {
            LocalIP = localIP;
            LocalPort = localPort;
            PID = pID;
            Protocol = protocol;
        }
    }

    public class UdpConnection : IpConnection
    {
        public UdpConnection(IPAddress localIP, int localPort, int pID)
            : base(localIP, localPort, pID, "UDP")
        {
        }
    }

    public class TcpConnection : IpConnection
    {
        public IpConnectionState State { get; }
        public IPAddress RemoteIP { get; }
        public int RemotePort { get; }

        public TcpConnection(IPAddress localIP, int localPort, IPAddress remoteIP, int remotePort, int pID, IpConnectionState state)
            : base(localIP, localPort, pID, "TCP")
        {
            RemoteIP = remoteIP;
            RemotePort = remotePort;
            State = state;
        }
    }
}
