// Stand-in for UnityEngine.Networking.NetworkSystem's IntegerMessage and StringMessage (Unity UNet): built-in messages of one value.
namespace UnityEngine.Networking.NetworkSystem
{
    public class IntegerMessage : MessageBase
    {
        public int value;

        public IntegerMessage()
        {
        }

        public IntegerMessage(int v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Writes four fixed bytes; Unity's IntegerMessage writes a packed variable-length
            // integer.
            writer.Write(value);
        }
    }

    public class StringMessage : MessageBase
    {
        public string value;

        public StringMessage()
        {
        }

        public StringMessage(string v)
        {
            value = v;
        }

        public override void Deserialize(NetworkReader reader)
        {
            value = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(value);
        }
    }
}
