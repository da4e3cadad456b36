// Stand-in for UnityEngine.Networking.NetworkIdentity (Unity UNet): the network id and roles of a networked object.
// isServer, isClient, isLocalPlayer and connectionToClient back NetworkBehaviour's properties; SetUp is the stand-in's own.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Holds the network id, client connection and roles that SetUp gives; as non-serialized
    /// fields, they start at defaults on every Instantiate copy.
    /// </summary>
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] private NetworkInstanceId m_NetId;
        [NonSerialized] private NetworkConnection m_ConnectionToClient;
        [NonSerialized] private bool m_IsServer;
        [NonSerialized] private bool m_IsClient;
        [NonSerialized] private bool m_IsLocalPlayer;

        public NetworkInstanceId netId
        {
            get { return m_NetId; }
        }

        public NetworkConnection connectionToClient
        {
            get { return m_ConnectionToClient; }
        }

        public bool isServer
        {
            get { return m_IsServer; }
        }

        public bool isClient
        {
            get { return m_IsClient; }
        }

        public bool isLocalPlayer
        {
            get { return m_IsLocalPlayer; }
        }

        internal void SetUp(NetworkInstanceId netId, NetworkConnection connectionToClient, bool isServer, bool isClient, bool isLocalPlayer)
        {
            m_NetId = netId;
            m_ConnectionToClient = connectionToClient;
            m_IsServer = isServer;
            m_IsClient = isClient;
            m_IsLocalPlayer = isLocalPlayer;
        }
    }
}
