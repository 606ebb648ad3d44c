/*
 * Per-client server record: the id assigned on connect, the connection whose Tag points back to
 * it, a name and an authorization flag.
 */
using Lidgren.Network;

internal sealed class NetPlayer
{
    public uint PlayerId;
    public NetConnection Connection;
    public string Name;
    public bool IsAuthorized;

    public NetPlayer(uint in_playerId, NetConnection in_connection, string in_name, bool in_isAuthorized)
    {
        PlayerId = in_playerId;
        Connection = in_connection;
        Name = in_name;
        IsAuthorized = in_isAuthorized;
    }
}
