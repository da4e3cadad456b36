// Stand-in for Barebones.MasterServer.ServerModuleBehaviour (Barebones Master Server Framework): the
// base of the master's modules. MasterServerBehaviour calls Initialize in its Start, where a module
// adds the handlers of its requests.
using UnityEngine;

namespace Barebones.MasterServer
{
    public class ServerModuleBehaviour : MonoBehaviour
    {
        internal virtual void Initialize(MasterServerBehaviour master)
        {
        }
    }
}
