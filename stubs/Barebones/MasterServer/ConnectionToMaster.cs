// Stand-in for Barebones.MasterServer.ConnectionToMaster (Barebones Master Server Framework): the
// scene component that names the master's address. It does not connect Msf.Connection yet (that
// comes with the master stand-in).
using UnityEngine;

namespace Barebones.MasterServer
{
    public class ConnectionToMaster : MonoBehaviour
    {
        public string ServerIp = "127.0.0.1";
        public int ServerPort = 5000;
    }
}
