// Stand-in for UnityEngine.Networking.NetworkReader (Unity UNet): reads what NetworkWriter wrote, in the same order.
// ReadInt16 and ReadBytesAndSize are used by the stand-in's own transport messages.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader() : this(new byte[0])
        {
        }

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer), new UTF8Encoding(false));
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public short ReadInt16()
        {
            return reader.ReadInt16();
        }

        public bool ReadBoolean()
        {
            return reader.ReadBoolean();
        }

        public float ReadSingle()
        {
            return reader.ReadSingle();
        }

        /// <summary>
        /// The length prefix is BinaryReader's 7-bit encoded count, not UNet's 16-bit byte count.
        /// </summary>
        public string ReadString()
        {
            return reader.ReadString();
        }

        public Vector3 ReadVector3()
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        public byte[] ReadBytesAndSize()
        {
            // The count is 32-bit here; UNet's ReadBytesAndSize reads a 16-bit one.
            int count = reader.ReadInt32();
            return reader.ReadBytes(count);
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(this);
            return msg;
        }
    }
}
