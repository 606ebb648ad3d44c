// Stand-in for Lidgren.Network's NetConnection (the networking library is not served here): one
// TCP connection carrying length-prefixed frames (handshake, data, ping/pong, disconnect), read on
// its own thread.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public class NetConnection
    {
        internal enum FrameKind : byte { Connect, Accept, Data, Disconnect, Ping, Pong }

        readonly NetPeer m_peer;
        readonly TcpClient m_tcp;
        NetworkStream m_stream;
        readonly object m_writeLock = new object();
        int m_closed;

        public object Tag;

        /// <summary>
        /// The other end's address and port, known once the socket is connected.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        internal volatile NetConnectionStatus Status = NetConnectionStatus.Disconnected;
        internal float AverageRoundtripTime = -1f;

        internal NetConnection(NetPeer _peer, TcpClient _tcp)
        {
            m_peer = _peer;
            m_tcp = _tcp;
        }

        /// <summary>
        /// Starts reading frames once the socket is connected.
        /// </summary>
        internal void Begin()
        {
            m_tcp.NoDelay = true;
            IPEndPoint remote = (IPEndPoint)m_tcp.Client.RemoteEndPoint;
            RemoteEndPoint = remote.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(remote.Address.MapToIPv4(), remote.Port) : remote;
            m_stream = m_tcp.GetStream();
            new Thread(ReadLoop) { IsBackground = true, Name = "NetConnection" }.Start();
        }

        public void Disconnect(string _reason)
        {
            Close(_reason, true);
        }

        internal void Send(FrameKind _kind, byte[] _payload)
        {
            byte[] frame = new byte[5 + _payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, _payload.Length);
            frame[4] = (byte)_kind;
            Buffer.BlockCopy(_payload, 0, frame, 5, _payload.Length);

            try
            {
                lock (m_writeLock)
                {
                    if (m_closed != 0 || m_stream == null) return;
                    m_stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                Close("Connection lost", false);
            }
        }

        /// <summary>
        /// Closes the connection once and tells the peer. With _bTellRemote the reason goes to the
        /// other end first and the socket is only shut for sending, so that the other end reads
        /// the reason; the read loop then drains until the other end closes.
        /// </summary>
        internal void Close(string _reason, bool _bTellRemote)
        {
            bool bWasConnected;
            if (_bTellRemote) Send(FrameKind.Disconnect, NetPeer.StringPayload(_reason));

            if (Interlocked.Exchange(ref m_closed, 1) != 0) return;
            bWasConnected = Status == NetConnectionStatus.Connected;
            Status = NetConnectionStatus.Disconnected;

            try
            {
                if (_bTellRemote && m_stream != null)
                {
                    m_tcp.ReceiveTimeout = 5000;
                    m_tcp.Client.Shutdown(SocketShutdown.Send);
                }
                else
                    m_tcp.Close();
            }
            catch (Exception)
            {
                m_tcp.Close();
            }

            m_peer.OnConnectionClosed(this, bWasConnected, _reason);
        }

        void ReadLoop()
        {
            string reason = "Connection lost";
            try
            {
                BinaryReader reader = new BinaryReader(m_stream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    FrameKind kind = (FrameKind)reader.ReadByte();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length) break;

                    if (kind == FrameKind.Disconnect)
                    {
                        reason = new NetIncomingMessage(NetIncomingMessageType.Data, this, payload).ReadString();
                        break;
                    }

                    // After a close the loop only drains what is left
                    if (m_closed == 0) m_peer.OnFrame(this, kind, payload);
                }
            }
            catch (Exception)
            {
                // The socket was closed or broken
            }

            m_tcp.Close();
            Close(reason, false);
        }
    }
}
