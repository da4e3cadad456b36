// Stand-in for UnityEngine.Networking.Channels (Unity UNet): the channel ids; every channel of the stand-in is reliable and ordered.
namespace UnityEngine.Networking
{
    public class Channels
    {
        public const int DefaultReliable = 0;
    }
}
