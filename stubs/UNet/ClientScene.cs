// Stand-in for UnityEngine.Networking.ClientScene (Unity UNet): asks the server for a player (with the extra message) and
// spawns the player object that the server answers with, as the local player. Spawn is the stand-in's own.
namespace UnityEngine.Networking
{
    public sealed class ClientScene
    {
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
        {
            NetworkWriter extra = new NetworkWriter();
            if (extraMessage != null)
            {
                extraMessage.Serialize(extra);
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write(playerControllerId);
            writer.WriteBytesAndSize(extra.ToArray());
            return readyConn.SendBytes(InternalMsgType.AddPlayer, writer.ToArray());
        }

        internal static void Spawn(NetworkManager manager, NetworkReader reader)
        {
            NetworkInstanceId netId = new NetworkInstanceId((uint)reader.ReadInt32());
            Vector3 position = reader.ReadVector3();
            GameObject player = Object.Instantiate(manager.playerPrefab, position, Quaternion.identity);
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                identity = player.AddComponent<NetworkIdentity>();
            }
            identity.SetUp(netId, null, false, true, true);
            NetworkBehaviour[] behaviours = player.GetComponents<NetworkBehaviour>();
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartClient();
            }
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.OnStartLocalPlayer();
            }
        }
    }
}
