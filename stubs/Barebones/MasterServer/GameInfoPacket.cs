// Stand-in for Barebones.MasterServer.GameInfoPacket (Barebones Master Server Framework): a game that
// the matchmaker lists.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class GameInfoPacket : SerializablePacket
    {
        public int Id;
        public int OnlinePlayers;
        public int MaxPlayers;

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(OnlinePlayers);
            writer.Write(MaxPlayers);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Id = reader.ReadInt32();
            OnlinePlayers = reader.ReadInt32();
            MaxPlayers = reader.ReadInt32();
        }
    }
}
