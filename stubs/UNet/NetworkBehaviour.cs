// Stand-in for UnityEngine.Networking.NetworkBehaviour (Unity UNet): a script on a networked object; its id and roles come
// from the object's NetworkIdentity, and NetworkServer/ClientScene call the OnStart hooks when the object is spawned.
// OnSerialize/OnDeserialize are never called: the stand-in has no state sync.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity
        {
            get { return GetComponent<NetworkIdentity>(); }
        }

        public NetworkInstanceId netId
        {
            get
            {
                NetworkIdentity id = identity;
                return id != null ? id.netId : new NetworkInstanceId();
            }
        }

        public bool isServer
        {
            get
            {
                NetworkIdentity id = identity;
                return id != null && id.isServer;
            }
        }

        public bool isClient
        {
            get
            {
                NetworkIdentity id = identity;
                return id != null && id.isClient;
            }
        }

        public bool isLocalPlayer
        {
            get
            {
                NetworkIdentity id = identity;
                return id != null && id.isLocalPlayer;
            }
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }
    }
}
