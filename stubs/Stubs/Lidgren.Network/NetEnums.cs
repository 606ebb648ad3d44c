// Stand-in for Lidgren.Network's enums (the networking library is not served here): the message
// types, connection statuses and delivery methods the callers name.
namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        /// <summary>
        /// Holds the status byte, then the reason string.
        /// </summary>
        StatusChanged,
        Data,
        /// <summary>
        /// Holds the average round trip time in seconds as a float; delivered only when enabled.
        /// </summary>
        ConnectionLatencyUpdated
    }

    public enum NetConnectionStatus : byte
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Every message travels over one ordered stream, so each method delivers all of them in order.
    /// </summary>
    public enum NetDeliveryMethod
    {
        Unreliable,
        UnreliableSequenced,
        ReliableSequenced,
        ReliableOrdered
    }
}
