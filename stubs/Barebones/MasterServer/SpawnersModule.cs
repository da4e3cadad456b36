// Stand-in for Barebones.MasterServer.SpawnersModule with its spawner (Barebones Master Server
// Framework): the master starts a game server process for a client's spawn request,
// `dotnet ExecutablePath game-server --port P --master IP --master-port N --spawn-id ID --room-ip IP
// --room-name NAME --max-players N --map MAP --scene SCENE`, on the next free port from FirstPort.
// The requesting client is told when the spawn's status changes: Finalized once the game server has
// registered its room and finalized the spawn with its data (MsfDictKeys.RoomId), Aborted when the
// process ends before that. The processes' output is copied to the master's console with the port
// in front; OnDestroy ends the processes still running. ExecutablePath (default: the entry
// assembly), MachineIp and FirstPort are the stand-in's own settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Barebones.Networking;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Barebones.MasterServer
{
    public class SpawnersModule : ServerModuleBehaviour
    {
        public string ExecutablePath;
        public string MachineIp = "127.0.0.1";
        public int FirstPort = 1500;

        private class Spawn
        {
            public int Id;
            public IPeer Requester;
            public Process Process;
            public SpawnStatus Status;
            public Dictionary<string, string> Data;
        }

        private readonly Dictionary<int, Spawn> spawns = new Dictionary<int, Spawn>();
        private MasterServerBehaviour master;
        private int lastSpawnId;
        private int nextPort;

        internal override void Initialize(MasterServerBehaviour master)
        {
            this.master = master;
            nextPort = FirstPort;
            master.SetHandler(MsfOpCodes.RequestSpawn, HandleRequestSpawn);
            master.SetHandler(MsfOpCodes.FinalizeSpawn, HandleFinalizeSpawn);
            master.SetHandler(MsfOpCodes.GetFinalizationData, HandleGetFinalizationData);
        }

        /// <summary>
        /// Barebones turns down a client whose earlier spawn request is still in progress and hands
        /// the work to a registered spawner picked by region; this stub starts a new process here
        /// for every request from a logged-in client.
        /// </summary>
        private void HandleRequestSpawn(IIncommingMessage message)
        {
            if (master.GetUsername(message.Peer) == null)
            {
                message.Respond("You must be logged in", ResponseStatus.Failed);
                return;
            }
            Dictionary<string, string> options = message.Deserialize(new ValuesPacket()).ToDictionary();
            Spawn spawn = new Spawn { Id = ++lastSpawnId, Requester = message.Peer, Status = SpawnStatus.Starting };
            int port = FreePort();
            string path = ExecutablePath ?? Assembly.GetEntryAssembly().Location;
            string host = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            ProcessStartInfo start = new ProcessStartInfo(host)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(path);
            // Barebones also gives the process a spawn code that it must present when it registers
            // with the master; this stub passes only the spawn id, and HandleFinalizeSpawn accepts
            // any peer that sends an id still Starting.
            foreach (string argument in new[]
            {
                "game-server", "--port", port.ToString(), "--master", MachineIp, "--master-port", master.Port.ToString(),
                "--spawn-id", spawn.Id.ToString(), "--room-ip", MachineIp,
                "--room-name", Option(options, MsfDictKeys.RoomName, "Room"), "--max-players", Option(options, MsfDictKeys.MaxPlayers, "10"),
                "--map", Option(options, MsfDictKeys.MapName, string.Empty), "--scene", Option(options, MsfDictKeys.SceneName, string.Empty)
            })
            {
                start.ArgumentList.Add(argument);
            }
            try
            {
                spawn.Process = Process.Start(start);
            }
            catch (Exception e)
            {
                message.Respond("Cannot start a game server: " + e.Message, ResponseStatus.Failed);
                return;
            }
            string prefix = "[game-server " + port + "] ";
            spawn.Process.OutputDataReceived += (sender, line) => { if (line.Data != null) Console.WriteLine(prefix + line.Data); };
            spawn.Process.ErrorDataReceived += (sender, line) => { if (line.Data != null) Console.Error.WriteLine(prefix + line.Data); };
            spawn.Process.BeginOutputReadLine();
            spawn.Process.BeginErrorReadLine();
            spawn.Process.EnableRaisingEvents = true;
            spawn.Process.Exited += (sender, e) => EngineLoop.Post(() => OnExited(spawn));
            spawns[spawn.Id] = spawn;
            Debug.Log("Master: spawn " + spawn.Id + " starts a game server on port " + port);
            message.Respond(spawn.Id.ToString(), ResponseStatus.Success);
        }

        private static string Option(Dictionary<string, string> options, string key, string fallback)
        {
            string value;
            return options.TryGetValue(key, out value) && value != null ? value : fallback;
        }

        private int FreePort()
        {
            while (true)
            {
                int port = nextPort++;
                try
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                    probe.Start();
                    probe.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        private void HandleFinalizeSpawn(IIncommingMessage message)
        {
            ValuesPacket packet = message.Deserialize(new ValuesPacket());
            Spawn spawn = Find(packet[0]);
            if (spawn == null || spawn.Status != SpawnStatus.Starting)
            {
                message.Respond("There is no such spawn", ResponseStatus.Failed);
                return;
            }
            packet.Values.RemoveAt(0);
            spawn.Data = packet.ToDictionary();
            SetStatus(spawn, SpawnStatus.Finalized);
            message.Respond("Finalized", ResponseStatus.Success);
        }

        private void HandleGetFinalizationData(IIncommingMessage message)
        {
            Spawn spawn = Find(message.Deserialize(new ValuesPacket())[0]);
            if (spawn == null || spawn.Requester != message.Peer || spawn.Data == null)
            {
                message.Respond("The spawn is not finalized", ResponseStatus.Failed);
                return;
            }
            message.Respond(ValuesPacket.FromDictionary(spawn.Data), ResponseStatus.Success);
        }

        private Spawn Find(string id)
        {
            Spawn spawn;
            int spawnId;
            return int.TryParse(id, out spawnId) && spawns.TryGetValue(spawnId, out spawn) ? spawn : null;
        }

        private void OnExited(Spawn spawn)
        {
            spawns.Remove(spawn.Id);
            Debug.Log("Master: the game server of spawn " + spawn.Id + " has ended");
            if (spawn.Status == SpawnStatus.Starting)
            {
                SetStatus(spawn, SpawnStatus.Aborted);
            }
        }

        /// <summary>
        /// Only Finalized and Aborted are sent from here; Barebones also reports the steps in
        /// between, such as the process having started.
        /// </summary>
        private void SetStatus(Spawn spawn, SpawnStatus status)
        {
            spawn.Status = status;
            spawn.Requester.SendMessage(MsfOpCodes.SpawnStatusChange, new ValuesPacket(spawn.Id.ToString(), ((int)status).ToString()));
        }

        private void OnDestroy()
        {
            foreach (Spawn spawn in spawns.Values)
            {
                try
                {
                    spawn.Process.Kill();
                }
                catch (Exception)
                {
                }
            }
            spawns.Clear();
        }
    }
}
