// Stand-in for Barebones.MasterServer.ConnectionToMaster (Barebones Master Server Framework): the
// scene component that connects Msf.Connection to the master at ServerIp:ServerPort. While it is not
// connected it tries again every second, and at once when a connection ends (as after
// MsfAuthClient.LogOut). A connection that is already up (from an earlier scene) is kept.
using UnityEngine;

namespace Barebones.MasterServer
{
    public class ConnectionToMaster : MonoBehaviour
    {
        public string ServerIp = "127.0.0.1";
        public int ServerPort = 5000;

        private const float RetryInterval = 1f;
        private bool wasConnected;
        private float nextAttempt;

        private void Start()
        {
            if (!Msf.Connection.IsConnected)
            {
                Connect();
            }
        }

        private void Update()
        {
            if (Msf.Connection.IsConnected)
            {
                wasConnected = true;
                return;
            }
            if (wasConnected || Time.unscaledTime >= nextAttempt)
            {
                Connect();
            }
        }

        private void Connect()
        {
            wasConnected = false;
            nextAttempt = Time.unscaledTime + RetryInterval;
            Msf.Connection.Connect(ServerIp, ServerPort);
        }
    }
}
