// Stand-in for Barebones.Networking.ISerializablePacket (Barebones Master Server Framework): a
// packet that turns into bytes and is filled back from a reader.
namespace Barebones.Networking
{
    public interface ISerializablePacket
    {
        byte[] ToBytes();
        void FromBinaryReader(EndianBinaryReader reader);
    }
}
