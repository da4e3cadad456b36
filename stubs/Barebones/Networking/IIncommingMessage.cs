// Stand-in for Barebones.Networking.IIncommingMessage (Barebones Master Server Framework): a received
// message (a request, an unprompted message or a response) and the way to answer a request.
namespace Barebones.Networking
{
    public interface IIncommingMessage
    {
        short OpCode { get; }
        IPeer Peer { get; }
        string AsString();
        T Deserialize<T>(T packetToBeFilled) where T : ISerializablePacket;
        void Respond(ISerializablePacket packet, ResponseStatus statusCode = ResponseStatus.Default);
        void Respond(string message, ResponseStatus statusCode = ResponseStatus.Default);
    }
}
