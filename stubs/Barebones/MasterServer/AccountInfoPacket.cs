// Stand-in for Barebones.MasterServer.AccountInfoPacket (the game's modified Barebones Master Server
// Framework): the account that has logged in; the game reads only IsVerified.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class AccountInfoPacket : SerializablePacket
    {
        public bool IsVerified;

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(IsVerified ? 1 : 0);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            IsVerified = reader.ReadInt32() != 0;
        }
    }
}
