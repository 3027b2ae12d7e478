using System;

namespace CSockets
{
    /// <summary>
    /// Serializable class for representing packet as an object.
    /// </summary>
    [Serializable]
    public class PacketData
    {
        /// <summary>
        /// Every field must be serializable for the BinaryFormatter in Packet.ObjectBuffer,
        /// including whatever object is placed in MainData.
        /// </summary>
        private string dataType;
        private string dataCategory;
        private string dataParameters;
        private object mainData;

        /// <summary>
        /// Gets or sets the packet type.
        /// </summary>
        public string DataType 
        {
            get { return dataType; }
            set
            {
                dataType = value;
            } 
        }

        /// <summary>
        /// Gets or sets the packet category.
        /// </summary>
        public string DataCategory
        {
            get { return dataCategory; }
            set
            {
                dataCategory = value;
            }
        }

        /// <summary>
        /// Gets or sets the packet's distinguishing data.
        /// </summary>
        public string DataParameters
        {
            get { return dataParameters; }
            set
            {
                dataParameters = value;
            }
        }

        /// <summary>
        /// Gets or sets the packet's main data.
        /// </summary>
        public object MainData
        {
            get { return mainData; }
            set
            {
                mainData = value;
            }
        }

        /// <summary>
        /// Creates instance of packet's data object.
        /// </summary>
        public PacketData()
        {
            // Members start as empty strings rather than null, so a fresh instance can be read,
            // compared or concatenated without null checks. MainData starts as a string.
            DataCategory = "";
            DataType = "";
            DataParameters = "";
            MainData = "";
        }
    }
}
