using System;

namespace CSockets
{
    /// <summary>
    /// Arguments for events.
    /// </summary>
    public class PacketEventArgs : EventArgs
    {
        private Packet receivedPacket;
        private PacketDirection direction;
        
        /// <summary>
        /// Gets the packet that was transmitted.
        /// </summary>
        public Packet ReceivedPacket { get { return receivedPacket; } private set { receivedPacket = value; } }

        /// <summary>
        /// Gets or sets direction of packages.
        /// </summary>
        public PacketDirection Direction { get { return direction; } set { direction = value; } }

        /// <summary>
        /// Initializes a new instance of System.EventArgs with certain values.
        /// </summary>
        /// <param name="p">Received packet.</param>
        /// <param name="d">Direction of packet.</param>
        public PacketEventArgs(Packet p, PacketDirection d)
        {
            // ReceivedPacket is fixed at construction, but Direction stays publicly writable, so a
            // handler can change it for later handlers sharing these args.
            ReceivedPacket = p;
            Direction = d;
        }
    }
}
