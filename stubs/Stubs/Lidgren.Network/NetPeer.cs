// Stand-in for Lidgren.Network's NetPeer (the networking library is not served here): what the
// server and the client share: the queue of incoming messages the game reads each frame, message
// creation, the periodic ping that measures each connection's round trip, and shutdown.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Lidgren.Network
{
    public abstract class NetPeer
    {
        /// <summary>
        /// Pings go out every second at a fixed rate here, while Lidgren takes the ping interval
        /// from NetPeerConfiguration.PingInterval.
        /// </summary>
        const int PingIntervalMs = 1000;

        protected readonly NetPeerConfiguration m_configuration;
        protected readonly List<NetConnection> m_connections = new List<NetConnection>();
        readonly Queue<NetIncomingMessage> m_incoming = new Queue<NetIncomingMessage>();
        Timer m_pingTimer;
        volatile bool m_bShutdown;

        protected NetPeer(NetPeerConfiguration _configuration)
        {
            m_configuration = _configuration;
        }

        public virtual void Start()
        {
            m_pingTimer = new Timer(_state => PingConnections(), null, PingIntervalMs, PingIntervalMs);
        }

        public virtual void Shutdown(string _reason)
        {
            m_bShutdown = true;
            if (m_pingTimer != null) m_pingTimer.Dispose();

            foreach (NetConnection connection in ConnectionsCopy())
                connection.Disconnect(_reason);
        }

        public NetOutgoingMessage CreateMessage()
        {
            // Each call allocates a new message here, where Lidgren takes one from its message
            // pool.
            return new NetOutgoingMessage();
        }

        /// <summary>
        /// Returns the next received message, or null when none is waiting.
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            lock (m_incoming)
            {
                return m_incoming.Count > 0 ? m_incoming.Dequeue() : null;
            }
        }

        /// <summary>
        /// Drops the message's content once the caller is done with it.
        /// </summary>
        public void Recycle(NetIncomingMessage _msg)
        {
            // Only the content is emptied here, while Lidgren's Recycle returns the message to its
            // pool for reuse.
            _msg.SetData(new byte[0], 0);
        }

        protected List<NetConnection> ConnectionsCopy()
        {
            lock (m_connections)
            {
                return new List<NetConnection>(m_connections);
            }
        }

        protected void Enqueue(NetIncomingMessage _msg)
        {
            if (m_bShutdown || !m_configuration.IsMessageTypeEnabled(_msg.MessageType)) return;

            lock (m_incoming)
            {
                m_incoming.Enqueue(_msg);
            }
        }

        protected void OnConnected(NetConnection _connection)
        {
            lock (m_connections)
            {
                m_connections.Add(_connection);
            }
            _connection.Status = NetConnectionStatus.Connected;
            EnqueueStatus(_connection, NetConnectionStatus.Connected, string.Empty);
        }

        protected void EnqueueStatus(NetConnection _connection, NetConnectionStatus _status, string _reason)
        {
            NetOutgoingMessage content = new NetOutgoingMessage();
            content.Write((byte)_status);
            content.Write(_reason);
            Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, _connection, content));
        }

        internal virtual void OnConnectionClosed(NetConnection _connection, bool _bWasConnected, string _reason)
        {
            lock (m_connections)
            {
                m_connections.Remove(_connection);
            }
        }

        internal virtual void OnFrame(NetConnection _connection, NetConnection.FrameKind _kind, byte[] _payload)
        {
            if (_connection.Status != NetConnectionStatus.Connected) return;

            switch (_kind)
            {
                case NetConnection.FrameKind.Data:
                    Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, _connection, _payload));
                    break;
                case NetConnection.FrameKind.Ping:
                    _connection.Send(NetConnection.FrameKind.Pong, _payload);
                    break;
                case NetConnection.FrameKind.Pong:
                    {
                        double sentAt = new NetIncomingMessage(NetIncomingMessageType.Data, _connection, _payload).ReadDouble();
                        float roundtrip = (float)(Now() - sentAt);
                        _connection.AverageRoundtripTime = _connection.AverageRoundtripTime < 0f ? roundtrip : _connection.AverageRoundtripTime * 0.7f + roundtrip * 0.3f;

                        NetOutgoingMessage content = new NetOutgoingMessage();
                        content.Write(_connection.AverageRoundtripTime);
                        Enqueue(new NetIncomingMessage(NetIncomingMessageType.ConnectionLatencyUpdated, _connection, content));
                        break;
                    }
            }
        }

        void PingConnections()
        {
            NetOutgoingMessage ping = new NetOutgoingMessage();
            ping.Write(Now());
            byte[] payload = ping.GetBytes();

            foreach (NetConnection connection in ConnectionsCopy())
                connection.Send(NetConnection.FrameKind.Ping, payload);
        }

        static double Now()
        {
            return (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
        }

        internal static byte[] StringPayload(string _value)
        {
            NetOutgoingMessage content = new NetOutgoingMessage();
            content.Write(_value);
            return content.GetBytes();
        }
    }
}
