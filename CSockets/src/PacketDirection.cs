using System.Net.Sockets;

namespace CSockets
{
    /// <summary>
    /// Informs what has happenned (sending or receving packet)
    /// </summary>
    public enum PacketDirection
    {
        /// <summary>
        /// Incoming is 0, so it is the enum's default value.
        /// </summary>
        Incoming,
        Outgoing
    }
}
