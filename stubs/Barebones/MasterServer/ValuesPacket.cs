// Part of the Barebones.MasterServer stand-in (Barebones Master Server Framework), not a type of the
// real library: a list of strings, the payload of the stand-in's auth, profile, matchmaking, spawn
// and room messages (a dictionary travels as key, value, key, value...).
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    internal class ValuesPacket : SerializablePacket
    {
        public List<string> Values = new List<string>();

        public ValuesPacket(params string[] values)
        {
            Values.AddRange(values);
        }

        public string this[int index]
        {
            get { return index < Values.Count ? Values[index] : null; }
        }

        public override void ToBinaryWriter(EndianBinaryWriter writer)
        {
            writer.Write(Values.Count);
            foreach (string value in Values)
            {
                writer.Write(value);
            }
        }

        public override void FromBinaryReader(EndianBinaryReader reader)
        {
            Values = new List<string>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Values.Add(reader.ReadString());
            }
        }

        public static ValuesPacket FromProperties(IEnumerable<IObservableProperty> properties)
        {
            ValuesPacket packet = new ValuesPacket();
            foreach (IObservableProperty property in properties)
            {
                ObservableString text = property as ObservableString;
                if (text != null)
                {
                    packet.Values.Add(text.Key.ToString());
                    packet.Values.Add(text.Value);
                }
            }
            return packet;
        }

        public static ValuesPacket FromDictionary(Dictionary<string, string> pairs)
        {
            ValuesPacket packet = new ValuesPacket();
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                packet.Values.Add(pair.Key);
                packet.Values.Add(pair.Value);
            }
            return packet;
        }

        public Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            for (int i = 0; i + 1 < Values.Count; i += 2)
            {
                pairs[Values[i]] = Values[i + 1];
            }
            return pairs;
        }

        public void ApplyTo(ObservableProfile profile)
        {
            for (int i = 0; i + 1 < Values.Count; i += 2)
            {
                ObservableString text = profile.GetProperty(short.Parse(Values[i])) as ObservableString;
                if (text != null)
                {
                    text.Set(Values[i + 1]);
                }
            }
        }
    }
}
