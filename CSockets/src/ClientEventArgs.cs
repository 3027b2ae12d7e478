using System;
using System.Net.Sockets;

namespace CSockets
{
    /// <summary>
    /// Values for event.
    /// </summary>
    public enum ClientEvent { Connected, Disconnected }

    /// <summary>
    /// Arguments for client event.
    /// </summary>
    public class ClientEventArgs : EventArgs
    {
        /// <summary>
        /// ClientSocket is assigned only by the constructor and is not checked, so it may be null.
        /// </summary>
        private Socket clientSocket;
        private ClientEvent clientState;

        /// <summary>
        /// Gets socket represents client.
        /// </summary>
        public Socket ClientSocket { get { return clientSocket; } private set { clientSocket = value; } }

        /// <summary>
        /// Gets state of client.
        /// </summary>
        public ClientEvent ClientState { get { return clientState; } set { clientState = value; } }

        /// <summary>
        /// Initializes a new instance of System.EventArgs with certains params.
        /// </summary>
        /// <param name="Client">Represents Client.</param>
        /// <param name="state">State of Client.</param>
        public ClientEventArgs(Socket Client, ClientEvent state)
        {
            ClientSocket = Client;
            // ClientState stays publicly writable, so any handler receiving these args can change
            // it for handlers invoked after it.
            ClientState = state;
        }
    }
}
