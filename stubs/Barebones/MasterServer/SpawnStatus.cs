// Stand-in for Barebones.MasterServer.SpawnStatus (Barebones Master Server Framework): how far a
// spawn request has got.
namespace Barebones.MasterServer
{
    public enum SpawnStatus
    {
        None,
        Starting,
        Finalized,
        Aborted
    }
}
