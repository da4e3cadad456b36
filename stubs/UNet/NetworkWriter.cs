// Stand-in for UnityEngine.Networking.NetworkWriter (Unity UNet): little-endian binary writer; NetworkReader reads the same encoding.
// Write(short) and WriteBytesAndSize are used by the stand-in's own transport messages.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream, new UTF8Encoding(false));
        }

        public void Write(int value)
        {
            writer.Write(value);
        }

        public void Write(short value)
        {
            writer.Write(value);
        }

        public void Write(bool value)
        {
            writer.Write(value);
        }

        public void Write(float value)
        {
            writer.Write(value);
        }

        public void Write(string value)
        {
            // Null becomes empty, and the length prefix is BinaryWriter's 7-bit encoded count,
            // where Unity writes a two-byte length.
            writer.Write(value ?? string.Empty);
        }

        public void Write(Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public void WriteBytesAndSize(byte[] buffer)
        {
            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }
}
