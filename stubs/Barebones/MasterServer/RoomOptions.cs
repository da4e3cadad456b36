// Stand-in for Barebones.MasterServer.RoomOptions (Barebones Master Server Framework): what a game
// server tells the master about the room it registers.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    /// <summary>
    /// Barebones' RoomOptions also has IsPublic and Password, but this stub has neither, so every
    /// registered room is listed and open to access requests.
    /// </summary>
    public class RoomOptions : SerializablePacket
    {
        public string Name = "Unnamed";
        public string RoomIp = "127.0.0.1";
        public int RoomPort;
        public int MaxPlayers;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(RoomIp);
            writer.Write(RoomPort);
            writer.Write(MaxPlayers);
            ValuesPacket.FromDictionary(Properties).ToBinaryWriter(writer);
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Name = reader.ReadString();
            RoomIp = reader.ReadString();
            RoomPort = reader.ReadInt32();
            MaxPlayers = reader.ReadInt32();
            ValuesPacket properties = new ValuesPacket();
            properties.FromBinaryReader(reader);
            Properties = properties.ToDictionary();
        }
    }
}
