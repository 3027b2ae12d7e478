using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CSockets
{
    /// <summary>
    /// Handles function for handling and managing incoming packets and returning out packets.
    /// </summary>
    /// <param name="NewPacket">Packet that was received.</param>
    /// <returns>Returns out packages to send.</returns>
    public delegate List<Packet> PacketHandler(Packet NewPacket);

    /// <summary>
    /// Server class.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Timer responsible for handling queue of packets
        /// </summary>
        System.Timers.Timer QueueTimer = new System.Timers.Timer(1000);
        
        /// <summary>
        /// Variable for SynTimer - timer responsible for checking if client is online
        /// </summary>
        System.Timers.Timer SynTimer = new System.Timers.Timer(15000);

        /// <summary>
        /// Port that Server for listening connections of Clients.
        /// </summary>
        private int port;

        /// <summary>
        /// Instance of Server's socket.
        /// </summary>
        private Socket ServerSocket;

        /// <summary>
        /// Informs if server is currently running.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// List of connected clients.
        /// </summary>
        private List<Socket> clientSockets;

        /// <summary>
        /// Queue of incoming packets.
        /// </summary>
        public List<Packet> Queue;

        /// <summary>
        /// CallBack for Connection.
        /// </summary>
        private AsyncCallback pfnCallBack;

        /// <summary>
        /// Handler for handling and returning incoming packets.
        /// </summary>
        private PacketHandler packetHandler;

        #region Events

        /// <summary>
        /// Occurs when a client state was changed.
        /// </summary>
        public event ClientEventHandler ClientChange;


        /// <summary>
        /// Raised when Port, IsRunning or ClientSockets is assigned.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChange;

        /// <summary>
        /// Occurs when a packet was received from or sent to a client.
        /// </summary>
        public event PacketEventHandler PacketTransmit;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the port that Server will listen on. Port cann't be modified when property IsRunning
        /// is set to true.
        /// </summary>
        /// <exception cref="System.Exception">Throws when trying to set port higher then 65535 or lower
        /// then 1.</exception>
        public int Port
        {
            get { return port; }
            set
            {
                // 1 to 65535 is the usable TCP port range.
                if (value > 65535 || value < 1)
                    throw new Exception("Port must be between 1 and 65535.");
                
                if (IsRunning)
                    throw new Exception("Can't change port while server is running.");

                port = value;

                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("Port"));
            }
        }

        /// <summary>
        /// Gets true if Server is currently running else false.
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            private set
            {
                isRunning = value;

                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("IsRunning"));    
            }
        }

        /// <summary>
        /// Gets list of connected clients to Server.
        /// </summary>
        public List<Socket> ClientSockets
        {
            get { return clientSockets; }
            // Only the constructor assigns the list. Adding or removing clients does not raise
            // PropertyChange.
            private set
            {
                clientSockets = value;

                if (PropertyChange != null)
                    PropertyChange(this, new System.ComponentModel.PropertyChangedEventArgs("ClientSockets"));
            }
        }

        #endregion

        /// <summary>
        /// Starts the Server.
        /// </summary>
        public void Start()
        {
            // Calling Start while running does nothing.
            if (IsRunning)
                return;

            // Create a TCP/IP socket.
            ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Bind address and listen port.
            ServerSocket.Bind(new IPEndPoint(IPAddress.Any, Port));
            // The backlog of 5 limits how many connections can wait to be accepted at once.
            ServerSocket.Listen(5);
            // IsRunning must be true before BeginAccept, because OnClientConnect drops an accept
            // that completes while it is false.
            IsRunning = true;
            ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            // Elapsed handlers run on thread-pool threads. The queue is polled every 1000 ms, and
            // SYN packets go out every 15000 ms.
            QueueTimer.Start();
            SynTimer.Start();
        }

        /// <summary>
        /// Stop the Server. Disconnecting all Clients.
        /// </summary>
        public void Stop()
        {
            if (IsRunning)
            {
                // Disconnected is raised before each socket is closed, so handlers can still read
                // it.
                foreach (Socket cl in ClientSockets)
                {
                    if (ClientChange != null)
                        ClientChange(this, new ClientEventArgs(cl, ClientEvent.Disconnected));
                    cl.Close();
                }

                // The list is cleared after the loop, because removing items inside the foreach
                // would throw.
                ClientSockets.Clear();
                // IsRunning goes false before the listening socket closes. The pending accept that
                // the close completes then returns in OnClientConnect without calling EndAccept.
                IsRunning = false;
                ServerSocket.Close();
            }
        }

        /// <summary>
        /// Accept connection on another side, create packets and creates event.
        /// </summary>
        /// <param name="asyn">Socket that connects.</param>
        private void OnClientConnect(IAsyncResult asyn)
        {
            // Returning here ends the accept loop once the server has stopped.
            if (!IsRunning)
                return;

            Socket clientSocket = ServerSocket.EndAccept(asyn);
            ClientSockets.Add(clientSocket);

            if (ClientChange != null)
                ClientChange(this, new ClientEventArgs(clientSocket, ClientEvent.Connected));

            // Each client gets its own receive loop. Only then is the next accept issued, so one
            // accept is outstanding at a time.
            WaitForData(clientSocket);
            ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
        }

        /// <summary>
        /// Wait for incoming data using one thread for one packet.
        /// </summary>
        /// <param name="ClientSocket">Socket of Client connected.</param>
        private void WaitForData(Socket ClientSocket)
        {
                // Each receive gets its own 10240-byte buffer, and one Packet holds one read.
                Packet packet = new Packet(ClientSocket, new byte[10240]);
                if (pfnCallBack == null)
                pfnCallBack = new AsyncCallback(OnDataReceived);
                try
                {
                    ClientSocket.BeginReceive(
                                 packet.Buffer,
                                 0,
                                 packet.Buffer.Length,
                                 SocketFlags.None,
                                 pfnCallBack,
                                 packet);
                }
                catch (SocketException)
                {
                    // A failed BeginReceive is treated as a disconnect: the socket is dropped and
                    // ClientChange is raised.
                    ClientSockets.Remove(ClientSocket);
                    if (ClientChange != null)
                        ClientChange(this, new ClientEventArgs(ClientSocket, ClientEvent.Disconnected));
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
                // AsyncState is the Packet passed to BeginReceive, carrying the client socket and
                // the buffer.
                packetsize = ((Packet)asyn.AsyncState).StateSocket.EndReceive(asyn);

                // 0 bytes: the client has closed the connection.
                if (packetsize == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
            }
            catch (SocketException)
            {
                // The client is removed before ClientChange is raised, so handlers no longer find
                // it in ClientSockets.
                ClientSockets.Remove(((Packet)asyn.AsyncState).StateSocket);
                
                if (ClientChange != null)
                    ClientChange(this, new ClientEventArgs(((Packet)asyn.AsyncState).StateSocket, ClientEvent.Disconnected));
                return;
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed by Stop, which already cleared the list and raised
                // Disconnected.
                return;
            }
            // The copy trims the buffer to the bytes read. For example, 120 bytes read give a
            // 120-byte packet.
            byte[] buffer = new byte[packetsize];
            for (int i = 0; i < packetsize; i++)
                buffer[i] = ((Packet)asyn.AsyncState).Buffer[i];
            Packet packet = new Packet(((Packet)asyn.AsyncState).StateSocket, buffer);

            if (packetsize != 0)
            {
                // Queued packets are consumed one per QueueTimer tick by ProceedPacketFromQueue.
                Queue.Add(packet);

                if (PacketTransmit != null)
                    PacketTransmit(this, new PacketEventArgs(packet, PacketDirection.Incoming));
            }
            // The receive is rearmed on the same client socket only after the handlers return.
            WaitForData(((Packet)asyn.AsyncState).StateSocket);
        }

        /// <summary>
        /// Sends packets from list.
        /// </summary>
        /// <param name="PacketList"></param>
        private void SendPackets(List<Packet> PacketList)
        {
            // Each packet gets its own BeginSend, so the sends complete independently.
            for(int i=0; i<PacketList.Count; i++)
                Send(PacketList[i]);
        }

        /// <summary>
        /// Sends packet to Client.
        /// </summary>
        /// <param name="PacketToSend">Packet that will be sended.</param>
        public void Send(Packet PacketToSend)
        {
            // The target client is the Packet's own StateSocket, not any server-wide socket.
            PacketToSend.StateSocket.BeginSend(PacketToSend.Buffer, 0, PacketToSend.Buffer.Length, SocketFlags.None, new AsyncCallback(OnDataSent), PacketToSend);
        }

        /// <summary>
        /// End sends and creates transmit event.
        /// </summary>
        /// <param name="asyn">Packet's info.</param>
        private void OnDataSent(IAsyncResult asyn)
        {
            ((Packet)asyn.AsyncState).StateSocket.EndSend(asyn);

            // PacketTransmit is raised only after EndSend has returned.
            if (PacketTransmit != null)
                PacketTransmit(this, new PacketEventArgs((Packet)asyn.AsyncState, PacketDirection.Outgoing));
        }

        /// <summary>
        /// Proceed packet from queue
        /// </summary>
        private void QueueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // One packet per 1000 ms tick: at most one queued packet is handled each second.
            ProceedPacketFromQueue();
        }

        /// <summary>
        /// SYN timer
        /// </summary>
        private void SynTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Every 15000 ms, each connected client is sent a "SYN" packet.
            if (clientSockets.Count > 0)
            {
                List<Packet> packetsToSend = new List<Packet>();

                for(int i =0; i<clientSockets.Count;i++)
                    packetsToSend.Add(new Packet(clientSockets[i], "SYN"));

                SendPackets(packetsToSend);
            }
        }

        /// <summary>
        /// Proceed packet from queue
        /// </summary>
        private void ProceedPacketFromQueue()
        {
            if (Queue.Count > 0)
            {
                // The handler's replies are sent before the packet leaves the queue. The handler
                // must return a list, not null, because SendPackets reads Count.
                SendPackets(packetHandler(Queue[0]));
                // Always index 0, so packets are handled in arrival order.
                Queue.RemoveAt(0);
            }
        }

        /// <summary>
        /// Creates instance of Server.
        /// </summary>
        /// <param name="port">Port that server will listen on.</param>
        /// <param name="Handler"></param>
        public Server(int port, PacketHandler Handler)
        {
            // Create new instance of Server with certain values.
            Port = port;
            // Start replaces this socket with a new one.
            ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IsRunning = false;
            packetHandler = Handler;
            ClientSockets = new List<Socket>();
            Queue = new List<Packet>();
            // The timers are wired here but only begin ticking in Start.
            QueueTimer.Elapsed += new System.Timers.ElapsedEventHandler(QueueTimer_Elapsed);
            SynTimer.Elapsed += new System.Timers.ElapsedEventHandler(SynTimer_Elapsed);
        }
    }
}
