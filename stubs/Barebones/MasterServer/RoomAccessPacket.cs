// Stand-in for Barebones.MasterServer.RoomAccessPacket (Barebones Master Server Framework): where to
// connect to join a room, and the room's properties.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    /// <summary>
    /// Barebones' RoomAccessPacket also carries an access token that the game server checks when
    /// the player joins; this stub sends only the address, port and properties.
    /// </summary>
    public class RoomAccessPacket : SerializablePacket
    {
        public string RoomIp;
        public int RoomPort;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(RoomIp);
            writer.Write(RoomPort);
            writer.Write(Properties.Count);
            foreach (KeyValuePair<string, string> pair in Properties)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            RoomIp = reader.ReadString();
            RoomPort = reader.ReadInt32();
            Properties = new Dictionary<string, string>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                Properties[key] = reader.ReadString();
            }
        }
    }
}
