// Part of the Barebones.Networking stand-in (Barebones Master Server Framework), not a type of the
// real library: hands what the socket threads receive to the engine's main thread (EngineLoop.Post)
// and checks the request timeouts of the open peers every frame (EngineLoop.beforeUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Barebones.Networking
{
    internal static class MsfDispatcher
    {
        private static readonly List<TcpPeer> peers = new List<TcpPeer>();

        static MsfDispatcher()
        {
            EngineLoop.beforeUpdate += CheckTimeouts;
        }

        internal static void Enqueue(Action action)
        {
            EngineLoop.Post(action);
        }

        internal static void Add(TcpPeer peer)
        {
            lock (peers)
            {
                peers.Add(peer);
            }
        }

        internal static void Remove(TcpPeer peer)
        {
            lock (peers)
            {
                peers.Remove(peer);
            }
        }

        private static void CheckTimeouts()
        {
            TcpPeer[] open;
            lock (peers)
            {
                open = peers.ToArray();
            }
            long now = Environment.TickCount64;
            foreach (TcpPeer peer in open)
            {
                peer.CheckTimeouts(now);
            }
        }
    }
}
