// Stand-in for UnityEngine.Networking.MessageBase (Unity UNet): a message that writes itself to a NetworkWriter and reads itself back.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }
}
