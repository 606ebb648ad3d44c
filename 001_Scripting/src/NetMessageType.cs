/// <summary>
/// The first byte of every game data message.
/// </summary>
enum NetMessageType : byte
{
    GameObjectMessage = 0
}
