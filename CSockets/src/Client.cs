using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;

namespace CSockets
{
    /// <summary>
    /// Client class.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Port that Client will use to connect.
        /// </summary>
        private int port;

        /// <summary>
        /// Instance of Client's socket.
        /// </summary>
        private Socket ClientSocket;

        /// <summary>
        /// Informs if Client is connected to Server.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Address of the Server to connect to.
        /// </summary>
        private IPAddress remoteIP;

        /// <summary>
        /// List of incoming packets from Server.
        /// </summary>
        private List<Packet> ReceivedList;

        /// <summary>
        /// CallBack for Connection.
        /// </summary>
        private AsyncCallback pfnCallBack;

        #region Events

        #region PropertyChange

        /// <summary>
        /// Occurs when the value of any property of the current instance of Client object was changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChange;

        #endregion

        #region PacketTransmit

        /// <summary>
        /// Occurs when a packet was sent or received.
        /// </summary>
        public event PacketEventHandler PacketTransmit;

        #endregion

        #endregion

        #region Propeties

        /// <summary>
        /// Gets or sets the port that Client will use to connect. Port cann't be modified when property IsConnected
        /// is set to true.
        /// </summary>
        /// <exception cref="System.Exception">Throws when trying to set port higher then 65535 or lower
        /// then 1.</exception>
        public int Port
        {
            get { return port; }
            set
            {
                // 1 to 65535 is the usable TCP port range; 0 and negatives are rejected along with
                // values that are too high.
                if (value > 65535 || value < 1)
                    throw new Exception("Port must be between 1 and 65535.");

                if (IsConnected)
                    throw new Exception("Can't change port while client is connected.");

                port = value;

                // The event is raised after the field is stored, so handlers reading Port see the
                // new value.
                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("Port"));
            }
        }

        /// <summary>
        /// Gets true if Client is connected to Server.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            // Only Connect's callbacks and Disconnect change the state. Every assignment raises
            // PropertyChange, even one that repeats the current value.
            private set
            {
                isConnected = value;

                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("IsConnected"));
            }
        }

        /// <summary>
        /// Gets or sets the IP of the Server.
        /// </summary>
        /// <exception cref="System.Exception">Throws when trying to set IP address when IsConnected true.</exception>
        public IPAddress RemoteIP
        {
            get { return remoteIP; }
            set
            {
                if (IsConnected)
                    throw new Exception("Can't change remote IP Address while client is connected.");

                remoteIP = value;

                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("RemoteIP"));
            }
        }

        #endregion

        /// <summary>
        /// Connects to Server.
        /// </summary>
        public void Connect()
        {
            // Calling Connect while already connected does nothing.
            if (IsConnected)
                return;

            // A closed Socket can't connect again, and Disconnect closes it, so each Connect
            // builds a fresh one.
            ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // This returns at once. IsConnected stays false until OnClientConnect runs on a
            // thread-pool thread.
            ClientSocket.BeginConnect(new IPEndPoint(remoteIP, Port), new AsyncCallback(OnClientConnect), null);
        }

        /// <summary>
        /// Disconnect from Server.
        /// </summary>
        public void Disconnect()
        {
            if (!IsConnected)
                return;
            // Closing ends the pending receive. OnDataReceived then returns without starting
            // another one.
            ClientSocket.Close();
            IsConnected = false;
        }

        /// <summary>
        /// Accept connection on another side.
        /// </summary>
        /// <param name="asyn">Socket represents Server.</param>
        private void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                // EndConnect throws when the connection is refused or fails. Any failure ends the
                // attempt with IsConnected false, which still raises PropertyChange so listeners
                // learn the outcome.
                ClientSocket.EndConnect(asyn);
            }
            catch
            {
                IsConnected = false;
                return;
            }
            // The state is set before the receive loop starts, so PropertyChange handlers may
            // already call Send.
            IsConnected = true;
            WaitForData();
        }

        /// <summary>
        /// Waits for incoming data using one thread for one packet.
        /// </summary>
        private void WaitForData()
        {
            // Each receive gets its own 10240-byte buffer. One read returns up to that many bytes,
            // so a Packet here holds one read rather than one message sent by the server.
            Packet newPacket = new Packet(ClientSocket, new byte[10240]);
            // The callback delegate is created once and reused for every receive.
            if (pfnCallBack == null)
                pfnCallBack = new AsyncCallback(OnDataReceived);
            try
            {
                ClientSocket.BeginReceive(newPacket.Buffer, 0, newPacket.Buffer.Length, SocketFlags.None, pfnCallBack, newPacket);
            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Transform incoming packages from buffer to packet object.
        /// </summary>
        /// <param name="asyn">Socket represents sender.</param>
        private void OnDataReceived(IAsyncResult asyn)
        {
            int packetsize = 0;

            try
            {
                // AsyncState is the Packet passed to BeginReceive in WaitForData, carrying both
                // the socket and the buffer.
                packetsize = ((Packet)asyn.AsyncState).StateSocket.EndReceive(asyn);

                // 0 bytes: the server has closed the connection.
                if (packetsize == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
            }
            catch (SocketException)
            {
                // A reset or closed connection ends the receive loop, because no new BeginReceive
                // is issued.
                IsConnected = false;
                return;
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed by Disconnect, which already set IsConnected to false.
                return;
            }

            // The copy trims the buffer to the bytes actually read. For example, 37 bytes read
            // into the 10240-byte buffer give a 37-byte packet.
            byte[] buffer = new byte[packetsize];
            for (int i = 0; i < packetsize; i++)
                buffer[i] = ((Packet)asyn.AsyncState).Buffer[i];

            Packet newPacket = new Packet(((Packet)asyn.AsyncState).StateSocket, buffer);

            if (packetsize != 0)
            {
                // ReceivedList keeps growing until callers remove packets with
                // RemovePacketFromReceivedList.
                ReceivedList.Add(newPacket);

                if (PacketTransmit != null)
                    PacketTransmit(this, new PacketEventArgs(newPacket, PacketDirection.Incoming));
            }

            // The next receive starts only after the event handlers return, so one receive is
            // outstanding at a time and packets are raised in arrival order.
            WaitForData();
        }

        /// <summary>
        /// Remove packet from list of received packets.
        /// </summary>
        /// <param name="p">Packet need to be deleted.</param>
        public void RemovePacketFromReceivedList(Packet p)
        {
            ReceivedList.Remove(p);
        }

        /// <summary>
        /// Sends packet to Server.
        /// </summary>
        /// <param name="buffer">Buffer.</param>
        public void Send(byte[] buffer)
        {
            // Create new packet.
            Packet PacketToSend = new Packet(ClientSocket, buffer);
            // The whole buffer is handed to one BeginSend. The outgoing event is raised from
            // OnDataSent.
            ClientSocket.BeginSend(PacketToSend.Buffer, 0, PacketToSend.Buffer.Length, SocketFlags.None, new AsyncCallback(OnDataSent), PacketToSend);
        }

        /// <summary>
        /// Ends send and creates event about sending.
        /// </summary>
        /// <param name="asyn">Information about packet.</param>
        private void OnDataSent(IAsyncResult asyn)
        {
            // PacketTransmit is raised only after EndSend has returned.
            ClientSocket.EndSend(asyn);

            if (PacketTransmit != null)
                PacketTransmit(this, new PacketEventArgs((Packet)asyn.AsyncState, PacketDirection.Outgoing));
        }

        /// <summary>
        /// Creates instance of Client.
        /// </summary>
        /// <param name="RemoteIPAddress">IP of Server.</param>
        /// <param name="port">Port to be used.</param>
        public Client(IPAddress RemoteIPAddress,int port)
        {
            // Create new instance of Client with certain values.
            IsConnected = false;
            // These setters run their checks here, so a port outside 1 to 65535 throws from the
            // constructor. IsConnected is false first, so the connected checks pass.
            RemoteIP = RemoteIPAddress;
            Port = port;
            ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // The list must exist before any receive callback adds to it.
            ReceivedList = new List<Packet>();
        }
    }
}
