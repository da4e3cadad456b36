// Stand-in for Barebones.Networking.ResponseCallback (Barebones Master Server Framework): called with
// the response to a request, or with Timeout / NotConnected.
namespace Barebones.Networking
{
    public delegate void ResponseCallback(ResponseStatus status, IIncommingMessage response);
}
