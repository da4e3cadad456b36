using System.IO;
using Barebones.MasterServer;
using UnityEngine;
using Xunit;

// Play on the main menu when no listed game can be joined: the menu scene against the master
// scene in one process (MenuSession), whose spawner is pointed at a game server that is not there.
public class PlayTests : MenuSession
{
    [Fact]
    public void WithEveryListedGameFullPlayStartsAServer_AndAFailedStartOrARefusedAccessShowsTheError()
    {
        EngineLoop.Reset();
        Open();
        master.GetComponent<SpawnersModule>().ExecutablePath = Path.Combine(Path.GetTempPath(), "no-game-server.dll");
        // A listed game whose one place is taken.
        RoomController room = null;
        Msf.Server.Rooms.RegisterRoom(new RoomOptions { Name = "Full", RoomPort = 1, MaxPlayers = 1 }, (controller, error) => room = controller);
        Until(() => room != null, "the room");
        bool taken = false;
        Msf.Client.Rooms.GetAccess(room.RoomId, (access, error) => taken = access != null);
        Until(() => taken, "the room's place");

        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("click messageOK");
        Sees("buttonPlay: PLAY");
        Do("click buttonPlay");
        Sees("messageText: The game server could not be started");
        Do("click messageOK");

        GameClient.instance.GetRoomAccess(room.RoomId);
        Sees("messageText: The room is full");
    }
}
