// Stand-in for Barebones.MasterServer.RoomsModule and MatchmakerModule (Barebones Master Server
// Framework): the master's list of rooms. A game server registers its room (address, port, most
// players, properties such as the scene name) and the room goes when that connection ends; clients
// list the rooms as games (Msf.Client.Matchmaker.FindGames) and ask for a room's access
// (Msf.Client.Rooms.GetAccess). A room counts as a player each access it has handed out.
using System.Collections.Generic;
using Barebones.Networking;
using UnityEngine;

namespace Barebones.MasterServer
{
    public class RoomsModule : ServerModuleBehaviour
    {
        private class Room
        {
            public int Id;
            public IPeer Peer;
            public RoomOptions Options;
            public int OnlinePlayers;
        }

        private readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        private int lastRoomId;

        internal override void Initialize(MasterServerBehaviour master)
        {
            master.SetHandler(MsfOpCodes.RegisterRoom, HandleRegisterRoom);
            master.SetHandler(MsfOpCodes.FindGames, HandleFindGames);
            master.SetHandler(MsfOpCodes.GetRoomAccess, HandleGetRoomAccess);
        }

        internal bool IsRoomPeer(IPeer peer)
        {
            foreach (Room room in rooms.Values)
            {
                if (room.Peer == peer)
                {
                    return true;
                }
            }
            return false;
        }

        private void HandleRegisterRoom(IIncommingMessage message)
        {
            Room room = new Room { Id = ++lastRoomId, Peer = message.Peer, Options = message.Deserialize(new RoomOptions()) };
            rooms[room.Id] = room;
            ((TcpPeer)message.Peer).Closed += closed =>
            {
                if (rooms.Remove(room.Id))
                {
                    Debug.Log("Master: room " + room.Id + " (" + room.Options.Name + ") closed");
                }
            };
            Debug.Log("Master: room " + room.Id + " (" + room.Options.Name + ") registered at " + room.Options.RoomIp + ":" + room.Options.RoomPort);
            message.Respond(room.Id.ToString(), ResponseStatus.Success);
        }

        private void HandleFindGames(IIncommingMessage message)
        {
            ValuesPacket games = new ValuesPacket();
            foreach (Room room in rooms.Values)
            {
                games.Values.Add(room.Id.ToString());
                games.Values.Add(room.OnlinePlayers.ToString());
                games.Values.Add(room.Options.MaxPlayers.ToString());
            }
            message.Respond(games, ResponseStatus.Success);
        }

        /// <summary>
        /// Barebones has the master ask the room's game server whether to grant the access, and
        /// that server hands out a token; this stub grants the access itself from the stored
        /// options.
        /// </summary>
        private void HandleGetRoomAccess(IIncommingMessage message)
        {
            Room room;
            int roomId;
            if (!int.TryParse(message.Deserialize(new ValuesPacket())[0], out roomId) || !rooms.TryGetValue(roomId, out room))
            {
                message.Respond("There is no such room", ResponseStatus.Failed);
                return;
            }
            if (room.OnlinePlayers >= room.Options.MaxPlayers)
            {
                message.Respond("The room is full", ResponseStatus.Failed);
                return;
            }
            room.OnlinePlayers++;
            RoomAccessPacket access = new RoomAccessPacket
            {
                RoomIp = room.Options.RoomIp,
                RoomPort = room.Options.RoomPort,
                Properties = new Dictionary<string, string>(room.Options.Properties)
            };
            message.Respond(access, ResponseStatus.Success);
        }
    }
}
