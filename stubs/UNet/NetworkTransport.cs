// Stand-in for UnityEngine.Networking.NetworkTransport (Unity UNet): timestamps in ms from the machine's tick count, which every
// process on the same machine shares, so the delay of a loopback message is the difference of two ticks.
using System;

namespace UnityEngine.Networking
{
    public sealed class NetworkTransport
    {
        public static int GetNetworkTimestamp()
        {
            return Environment.TickCount;
        }

        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            return Math.Max(0, Environment.TickCount - remoteTime);
        }
    }
}
