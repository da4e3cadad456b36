// Stand-in for Barebones.MasterServer.StringPairPacket (Barebones Master Server Framework): two
// strings.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class StringPairPacket : SerializablePacket
    {
        public string A;
        public string B;

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(A);
            writer.Write(B);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            A = reader.ReadString();
            B = reader.ReadString();
        }
    }
}
