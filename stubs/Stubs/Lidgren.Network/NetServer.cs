// Stand-in for Lidgren.Network's NetServer (the networking library is not served here): listens
// on the configured port, accepts clients with the same application identifier up to the
// connection limit and sends messages to a list of connections.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        TcpListener m_listener;

        public NetServer(NetPeerConfiguration _configuration) : base(_configuration)
        {
        }

        /// <summary>
        /// The connected connections, as a new list.
        /// </summary>
        public List<NetConnection> Connections
        {
            get { return ConnectionsCopy(); }
        }

        public override void Start()
        {
            m_listener = TcpListener.Create(m_configuration.Port);
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "NetServer" }.Start();

            base.Start();
        }

        public override void Shutdown(string _reason)
        {
            m_listener.Stop();
            base.Shutdown(_reason);
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                    new NetConnection(this, m_listener.AcceptTcpClient()).Begin();
            }
            catch (Exception)
            {
                // The listener was stopped
            }
        }

        /// <summary>
        /// Every message goes over the connection's ordered stream, whatever the method and channel.
        /// </summary>
        public void SendMessage(NetOutgoingMessage _msg, List<NetConnection> _recipients, NetDeliveryMethod _method, int _channel)
        {
            byte[] payload = _msg.GetBytes();
            foreach (NetConnection connection in _recipients)
                connection.Send(NetConnection.FrameKind.Data, payload);
        }

        internal override void OnFrame(NetConnection _connection, NetConnection.FrameKind _kind, byte[] _payload)
        {
            if (_kind == NetConnection.FrameKind.Connect && _connection.Status != NetConnectionStatus.Connected)
            {
                string appIdentifier = new NetIncomingMessage(NetIncomingMessageType.Data, _connection, _payload).ReadString();
                if (appIdentifier != m_configuration.AppIdentifier)
                    _connection.Disconnect("Wrong application identifier");
                else if (Connections.Count >= m_configuration.MaximumConnections)
                    _connection.Disconnect("Server full");
                else
                {
                    OnConnected(_connection);
                    _connection.Send(NetConnection.FrameKind.Accept, new byte[0]);
                }
                return;
            }

            base.OnFrame(_connection, _kind, _payload);
        }

        internal override void OnConnectionClosed(NetConnection _connection, bool _bWasConnected, string _reason)
        {
            base.OnConnectionClosed(_connection, _bWasConnected, _reason);

            if (_bWasConnected) EnqueueStatus(_connection, NetConnectionStatus.Disconnected, _reason);
        }
    }
}
