// Stand-in for Lidgren.Network's NetIncomingMessage and NetOutgoingMessage (the networking library
// is not served here): buffers with the message type and the connection a message came from.
namespace Lidgren.Network
{
    public class NetIncomingMessage : NetBuffer
    {
        public NetIncomingMessageType MessageType { get; private set; }
        public NetConnection SenderConnection { get; private set; }

        internal NetIncomingMessage(NetIncomingMessageType _type, NetConnection _sender, byte[] _data)
        {
            MessageType = _type;
            SenderConnection = _sender;
            SetData(_data, _data.Length);
        }

        internal NetIncomingMessage(NetIncomingMessageType _type, NetConnection _sender, NetBuffer _content)
            : this(_type, _sender, _content.GetBytes())
        {
        }
    }

    public class NetOutgoingMessage : NetBuffer
    {
    }
}
