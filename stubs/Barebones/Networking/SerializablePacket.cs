// Stand-in for Barebones.Networking.SerializablePacket (Barebones Master Server Framework): a packet
// that writes its fields with ToBinaryWriter and reads them back with FromBinaryReader.
using System.IO;

namespace Barebones.Networking
{
    public abstract class SerializablePacket : ISerializablePacket
    {
        public abstract void ToBinaryWriter(EndianBinaryWriter writer);
        public abstract void FromBinaryReader(EndianBinaryReader reader);

        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            using (EndianBinaryWriter writer = new EndianBinaryWriter(stream))
            {
                ToBinaryWriter(writer);
            }
            return stream.ToArray();
        }
    }
}
