// Stand-in for Lidgren.Network's NetClient (the networking library is not served here): connects
// to a server by host name and port, sends it messages and reports its connection status.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        NetConnection m_serverConnection;

        public NetClient(NetPeerConfiguration _configuration) : base(_configuration)
        {
        }

        public NetConnectionStatus ConnectionStatus
        {
            get { return m_serverConnection != null ? m_serverConnection.Status : NetConnectionStatus.Disconnected; }
        }

        /// <summary>
        /// Resolves the host at once (an unknown host throws); the connection itself is made in
        /// the background and its outcome arrives as a StatusChanged message.
        /// </summary>
        public NetConnection Connect(string _host, int _port)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(_host);

            TcpClient tcp = new TcpClient();
            NetConnection connection = new NetConnection(this, tcp);
            m_serverConnection = connection;

            new Thread(() =>
            {
                try
                {
                    tcp.Connect(addresses, _port);
                    connection.Begin();
                }
                catch (Exception exc)
                {
                    connection.Close(exc.Message, false);
                    return;
                }

                connection.Send(NetConnection.FrameKind.Connect, StringPayload(m_configuration.AppIdentifier));
            }) { IsBackground = true, Name = "NetClient" }.Start();

            return connection;
        }

        /// <summary>
        /// Also ends a connection still being made.
        /// </summary>
        public override void Shutdown(string _reason)
        {
            base.Shutdown(_reason);
            if (m_serverConnection != null) m_serverConnection.Disconnect(_reason);
        }

        /// <summary>
        /// Every message goes over the connection's ordered stream, whatever the method and channel.
        /// </summary>
        public void SendMessage(NetOutgoingMessage _msg, NetDeliveryMethod _method, int _channel)
        {
            if (m_serverConnection != null)
                m_serverConnection.Send(NetConnection.FrameKind.Data, _msg.GetBytes());
        }

        internal override void OnFrame(NetConnection _connection, NetConnection.FrameKind _kind, byte[] _payload)
        {
            if (_kind == NetConnection.FrameKind.Accept)
            {
                OnConnected(_connection);
                return;
            }

            base.OnFrame(_connection, _kind, _payload);
        }

        /// <summary>
        /// The client reports every end of its connection, a refused or failed attempt included.
        /// </summary>
        internal override void OnConnectionClosed(NetConnection _connection, bool _bWasConnected, string _reason)
        {
            base.OnConnectionClosed(_connection, _bWasConnected, _reason);

            EnqueueStatus(_connection, NetConnectionStatus.Disconnected, _reason);
        }
    }
}
