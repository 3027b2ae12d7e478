using System;
using System.Net.Sockets;

namespace CSockets
{
    /// <summary>
    /// Adress of function responsible for handling packages during client events.
    /// </summary>
    /// <param name="sender">Object that sent event.</param>
    /// <param name="e">Event args.</param>
    public delegate void ClientEventHandler(object sender, ClientEventArgs e);

    /// <summary>
    /// Adress of function responsible for handling packages during packet events.
    /// </summary>
    /// <param name="sender">Object that sent event.</param>
    /// <param name="e">Event args.</param>
    public delegate void PacketEventHandler(object sender, PacketEventArgs e);
}
