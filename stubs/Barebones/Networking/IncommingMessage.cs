// Part of the Barebones.Networking stand-in (Barebones Master Server Framework), not a type of the
// real library: a message received by a TcpPeer; Respond answers it with the request's id.
using System.IO;
using System.Text;

namespace Barebones.Networking
{
    internal class IncommingMessage : IIncommingMessage
    {
        private readonly TcpPeer peer;
        private readonly int requestId;
        private readonly byte[] data;

        public IncommingMessage(short opCode, TcpPeer peer, int requestId, byte[] data)
        {
            OpCode = opCode;
            this.peer = peer;
            this.requestId = requestId;
            this.data = data;
        }

        public short OpCode { get; private set; }

        public IPeer Peer
        {
            get { return peer; }
        }

        public string AsString()
        {
            return Encoding.UTF8.GetString(data);
        }

        public T Deserialize<T>(T packetToBeFilled) where T : ISerializablePacket
        {
            using (EndianBinaryReader reader = new EndianBinaryReader(new MemoryStream(data)))
            {
                packetToBeFilled.FromBinaryReader(reader);
            }
            return packetToBeFilled;
        }

        public void Respond(ISerializablePacket packet, ResponseStatus statusCode = ResponseStatus.Default)
        {
            Respond(packet.ToBytes(), statusCode);
        }

        public void Respond(string message, ResponseStatus statusCode = ResponseStatus.Default)
        {
            Respond(Encoding.UTF8.GetBytes(message ?? string.Empty), statusCode);
        }

        private void Respond(byte[] payload, ResponseStatus statusCode)
        {
            if (requestId != 0 && peer != null)
            {
                peer.Send(OpCode, 0, requestId, statusCode, payload);
            }
        }
    }
}
