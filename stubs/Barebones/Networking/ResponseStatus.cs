// Stand-in for Barebones.Networking.ResponseStatus (Barebones Master Server Framework): the status
// that a response carries. Timeout and NotConnected are given by the transport itself.
namespace Barebones.Networking
{
    public enum ResponseStatus
    {
        Default,
        Success,
        Timeout,
        Error,
        Failed,
        NotConnected
    }
}
