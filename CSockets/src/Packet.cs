using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace CSockets
{
    /// <summary>
    /// Class for holding informations about incoming and outgoing packets.
    /// </summary>
    public class Packet
    {
        /// <summary>
        /// Socket that is sender or receiver.
        /// </summary>
        private Socket stateSocket;

        /// <summary>
        /// Buffer that is holding packet's data.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Get or sets Socket that is sender or receiver.
        /// </summary>
        public Socket StateSocket { get { return stateSocket; } set { stateSocket = value; } }

        /// <summary>
        /// Gets or sets data from buffer as object.
        /// </summary>
        public object ObjectBuffer
        {
            get
            {
                // This deserializes on every read, so each access returns a new object graph. It
                // throws if Buffer does not hold BinaryFormatter output.
                MemoryStream memStream = new MemoryStream(this.Buffer);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                return binaryFormatter.Deserialize(memStream);
            }
            set
            {
                MemoryStream memStream = new MemoryStream();
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memStream, value);
                // The setter replaces the byte buffer entirely; the object itself is not kept.
                buffer = memStream.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets data from buffer as byte array.
        /// </summary>
        public byte[] Buffer { get { return buffer; } set { buffer = value; } }

        /// <summary>
        /// Creates instance of Packet with certain state and buffer in byte array.
        /// </summary>
        /// <param name="state">State of packet.</param>
        /// <param name="buffer">Buffer of packet as byte array.</param>
        public Packet(Socket state, byte[] buffer)
        {
            // The array reference is stored as given, with no copy made.
            StateSocket = state;
            Buffer = buffer;
        }

        /// <summary>
        /// Creates instance of Packet with certain state and buffer as a object.
        /// </summary>
        /// <param name="state">State of packet.</param>
        /// <param name="buffer">Buffer of packet as object instance.</param>
        public Packet(Socket state, object buffer)
        {
            StateSocket = state;
            // This overload is chosen only when the argument's static type is not byte[]. A byte[]
            // held in an object variable is serialized here rather than stored as is.
            ObjectBuffer = buffer;
        }
    }
}
