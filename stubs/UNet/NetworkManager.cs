// Stand-in for UnityEngine.Networking.NetworkManager (Unity UNet): starts the server and the client and calls the virtual
// hooks; its Update hands the messages that arrived on socket threads to the handlers on the main thread.
// The base OnServerDisconnect destroys the connection's player objects; the other base hooks do nothing.
using System;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        private GameObject m_PlayerPrefab;
        private string m_NetworkAddress = "localhost";
        private int m_NetworkPort = 7777;
        [NonSerialized] private bool serverActive;

        [NonSerialized] public NetworkClient client;

        public GameObject playerPrefab
        {
            get { return m_PlayerPrefab; }
            set { m_PlayerPrefab = value; }
        }

        public string networkAddress
        {
            get { return m_NetworkAddress; }
            set { m_NetworkAddress = value; }
        }

        public int networkPort
        {
            get { return m_NetworkPort; }
            set { m_NetworkPort = value; }
        }

        public bool StartServer()
        {
            // The server listens on networkAddress, so the default localhost means loopback only;
            // UNet's NetworkManager listens on every interface unless serverBindToIP is set.
            if (!NetworkServer.Listen(networkAddress, networkPort))
            {
                return false;
            }
            serverActive = true;
            OnStartServer();
            return true;
        }

        public void StopServer()
        {
            if (!serverActive)
            {
                return;
            }
            serverActive = false;
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public NetworkClient StartClient()
        {
            client = new NetworkClient();
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public void StopClient()
        {
            if (client != null)
            {
                client.Disconnect();
                client = null;
            }
        }

        private void Update()
        {
            if (serverActive)
            {
                NetworkServer.Update(this);
            }
            if (client != null)
            {
                client.Update(this);
            }
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        /// <summary>
        /// Empty here; UNet's base spawns playerPrefab and calls AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
        }

        /// <summary>
        /// Empty here; UNet's base readies the client and may add a player.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
        }

        /// <summary>
        /// Empty here; UNet's base calls StopClient.
        /// </summary>
        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
        }
    }
}
