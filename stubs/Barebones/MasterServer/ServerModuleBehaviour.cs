// Stand-in for Barebones.MasterServer.ServerModuleBehaviour (Barebones Master Server Framework): the
// base of the master's modules.
using UnityEngine;

namespace Barebones.MasterServer
{
    public class ServerModuleBehaviour : MonoBehaviour
    {
    }
}
