// Stand-in for UnityEngine.Networking.Match (Unity UNet matchmaking): only imported by the code, so an empty namespace.
namespace UnityEngine.Networking.Match
{
}
