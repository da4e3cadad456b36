// Stand-in for Barebones.Networking.IPeer (Barebones Master Server Framework): one end of a
// connection; MessageReceived gets the messages that are not responses. Dispose closes it.
using System;

namespace Barebones.Networking
{
    public interface IPeer : IDisposable, IMsgDispatcher
    {
        int Id { get; }
        event Action<IIncommingMessage> MessageReceived;
    }
}
