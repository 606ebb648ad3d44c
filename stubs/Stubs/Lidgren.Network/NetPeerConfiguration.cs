// Stand-in for Lidgren.Network's NetPeerConfiguration (the networking library is not served here):
// the application identifier both ends must share, the listening port, the connection limit and
// the optional message types a peer delivers.
using System.Collections.Generic;

namespace Lidgren.Network
{
    public class NetPeerConfiguration
    {
        internal string AppIdentifier { get; private set; }
        public int Port;
        public int MaximumConnections = 32;

        readonly HashSet<NetIncomingMessageType> m_enabledTypes = new HashSet<NetIncomingMessageType> { NetIncomingMessageType.StatusChanged, NetIncomingMessageType.Data };

        public NetPeerConfiguration(string _appIdentifier)
        {
            AppIdentifier = _appIdentifier;
        }

        public void EnableMessageType(NetIncomingMessageType _type)
        {
            m_enabledTypes.Add(_type);
        }

        internal bool IsMessageTypeEnabled(NetIncomingMessageType _type)
        {
            return m_enabledTypes.Contains(_type);
        }
    }
}
