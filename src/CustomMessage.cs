/*
 * Defines the network messages passed between client and server, each as a nested type with a
 * matching pair of write and read methods. Most types derive from UNet's MessageBase and use
 * NetworkWriter and NetworkReader. IAP and the three character packets instead derive from
 * Barebones' SerializablePacket. Every reader consumes fields in exactly the order and types its
 * writer emitted, so both halves must change together. Lists and nested records are flattened into
 * single strings using the three separator constants, then rebuilt with Split and int or bool
 * parsing.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Barebones.Networking; 

/// <summary>
/// Serves only as a container: it holds the separator constants and the nested message types, and
/// the nested types use the constants without qualification.
/// </summary>
public class CustomMessage : MonoBehaviour
{
    // base of serialization is: object:type^type^type
    public const char __SplitList = ':';
    /// <summary>
    /// Separates the fields inside one flattened record. For example, an answer becomes "r1^Yes^4".
    /// </summary>
    public const char __SplitAttributes = '^';
    /// <summary>
    /// Separates whole records whose fields already use '^'. For example, two rewards become
    /// "101^2|7^1", so splitting on '|' first and then on '^' recovers each field.
    /// </summary>
    public const char __SplitChunk = '|';

    /// <summary>
    /// Barebones packet whose wire order is provID, completionID, ID, username, address, then data
    /// as one string. FromBinaryReader reads the same sequence, so inserting a field means editing
    /// both methods at the same position.
    /// </summary>
    public class IAP : SerializablePacket
    {
        public int provID;
        public string completionID;
        public string ID;
        public string email;
        public string username;
        public string address;

        public List<string> data;

        public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
        {
            writer.Write(provID);
            writer.Write(completionID);
            writer.Write(ID);
            writer.Write(username);
            writer.Write(address);
            // The list goes out as a single string, so the receiver must run it back through
            // Decode.
            writer.Write(Encode(data));
        }
        public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
        {
            provID = reader.ReadInt32();
            completionID = reader.ReadString();
            ID = reader.ReadString();
            username = reader.ReadString();
            address = reader.ReadString();
            data = Decode(reader.ReadString());
        }
        /// <summary>
        /// An empty or null string yields a fresh empty list rather than a list holding one empty
        /// string. This lets an empty list round-trip as empty.
        /// </summary>
        private List<string> Decode(string s)
        {
            if (string.IsNullOrEmpty(s)) { return new List<string>(); }
            return new List<string>(s.Split(__SplitList));
        }
        /// <summary>
        /// Joins the items with ':' and adds no trailing separator, so ["a","b","c"] becomes
        /// "a:b:c". Null and empty lists both become "". A list holding only "" therefore decodes
        /// as empty. Any item containing ':' would be split into extra items by Decode.
        /// </summary>
        private string Encode(List<string> items)
        {
            if (items == null || items.Count == 0) { return string.Empty; }
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                data.Append(items[i]);
                if (i != items.Count - 1) { data.Append(__SplitList); }
            }
            return data.ToString();
        }
    }

    /// <summary>
    /// Barebones packet written as username, charname, then charID, and read back in that order.
    /// </summary>
    public class AddCharacter : SerializablePacket
    {
        public string username;
        public string charname;
        public int charID;

        public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
        {
            writer.Write(username);
            writer.Write(charname);
            writer.Write(charID);
        }
        public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
        {
            username = reader.ReadString();
            charname = reader.ReadString();
            charID = reader.ReadInt32();
        }
    }

    /// <summary>
    /// Written as username, charname, then index. The int is last, so the reader takes two strings
    /// before ReadInt32.
    /// </summary>
    public class RenameCharacter : SerializablePacket
    {
        public string username;
        public string charname;
        public int index;

        public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
        {
            writer.Write(username);
            writer.Write(charname);
            writer.Write(index);
        }
        public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
        {
            username = reader.ReadString();
            charname = reader.ReadString();
            index = reader.ReadInt32();
        }
    }

    /// <summary>
    /// Carries only the account name and an index, written and read in that order.
    /// </summary>
    public class DeleteCharacter : SerializablePacket
    {
        public string username;
        public int index;

        public override void ToBinaryWriter(Barebones.Networking.EndianBinaryWriter writer)
        {
            writer.Write(username);
            writer.Write(index);
        }
        public override void FromBinaryReader(Barebones.Networking.EndianBinaryReader reader)
        {
            username = reader.ReadString();
            index = reader.ReadInt32();
        }
    }

    /// <summary>
    /// UNet message sent as username, index, guid, isGuest. Reading any field out of order shifts
    /// every later field and misreads its type.
    /// </summary>
    public class CharacterRequestClient : MessageBase
    {
        public string username;
        public int index;
        public string guid;
        public bool isGuest;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(username);
            writer.Write(index);
            writer.Write(guid);
            writer.Write(isGuest);
        }

        public override void Deserialize(NetworkReader reader)
        {
            username = reader.ReadString();
            index = reader.ReadInt32();
            guid = reader.ReadString();
            isGuest = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Sends the scalar fields natively. The answer and reward lists each travel as one flattened
    /// string, answers before rewards.
    /// </summary>
    public class Dialogue : MessageBase
    {
        /// <summary>
        /// Flattened by encodeAnswers as ref^text^MID. The ref comes first on the wire even though
        /// text is declared first.
        /// </summary>
        public class Answer
        {
            public string answerText;
            public string answerRef;
            public int answerMID;
        }

        /// <summary>
        /// Flattened by encodeRewards as hash^quantity.
        /// </summary>
        public class Reward
        {
            public int itemHash;
            public int itemQuantity;
        }

        public int CUID;
        public int resourceID;
        public string name;
        public string dialog;
        /// <summary>
        /// Both lists start empty so that Serialize works on a freshly built message; Deserialize
        /// replaces them with newly decoded lists.
        /// </summary>
        public List<Answer> answers = new List<Answer>();
        public List<Reward> rewards = new List<Reward>();

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CUID);
            writer.Write(resourceID);
            writer.Write(name);
            writer.Write(dialog);
            writer.Write(encodeAnswers());
            writer.Write(encodeRewards());
        }

        public override void Deserialize(NetworkReader reader)
        {
            CUID = reader.ReadInt32();
            resourceID = reader.ReadInt32();
            name = reader.ReadString();
            dialog = reader.ReadString();
            answers = decodeAnswers(reader.ReadString());
            rewards = decodeRewards(reader.ReadString());
        }

        /// <summary>
        /// Walks answers in order and separates them with '|' only between entries. Answers
        /// ("r1","Yes",4) and ("r2","No",5) give "r1^Yes^4|r2^No^5". The format relies on ref and
        /// text holding no '^' or '|'.
        /// </summary>
        private string encodeAnswers()
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < answers.Count; i++)
            {
                Answer a = answers[i];
                data.Append(a.answerRef);
                data.Append(__SplitAttributes);
                data.Append(a.answerText);
                data.Append(__SplitAttributes);
                data.Append(a.answerMID);
                if (i != answers.Count - 1) { data.Append(__SplitChunk); }
            }
            return data.ToString();
        }

        /// <summary>
        /// Reverses encodeAnswers by splitting on '|' and then on '^'. Each chunk needs three
        /// fields: fewer throws IndexOutOfRangeException, and a non-numeric third field makes
        /// int.Parse throw FormatException.
        /// </summary>
        private List<Answer> decodeAnswers(string s)
        {
            List<Answer> list = new List<Answer>();
            if (string.IsNullOrEmpty(s)) { return list; }
            string[] items = s.Split(__SplitChunk);
            foreach (string item in items)
            {
                // Index 0 is the ref and index 1 is the text, matching the order encodeAnswers
                // appended them.
                string[] data = item.Split(__SplitAttributes);
                list.Add(new Answer
                {
                    answerRef = data[0],
                    answerText = data[1],
                    answerMID = int.Parse(data[2])
                });
            }
            return list;
        }

        /// <summary>
        /// Rewards (101,2) and (7,1) give "101^2|7^1". No rewards gives "", which decodeRewards
        /// turns back into an empty list.
        /// </summary>
        private string encodeRewards()
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < rewards.Count; i++)
            {
                Reward r = rewards[i];
                data.Append(r.itemHash);
                data.Append(__SplitAttributes);
                data.Append(r.itemQuantity);
                if (i != rewards.Count - 1) { data.Append(__SplitChunk); }
            }
            return data.ToString();
        }

        /// <summary>
        /// Both fields go through int.Parse, so any non-numeric chunk aborts the whole Deserialize
        /// with FormatException.
        /// </summary>
        private List<Reward> decodeRewards(string s)
        {
            List<Reward> list = new List<Reward>();
            if (string.IsNullOrEmpty(s)) { return list; }
            string[] items = s.Split(__SplitChunk);
            foreach (string item in items)
            {
                string[] data = item.Split(__SplitAttributes);
                list.Add(new Reward
                {
                    itemHash = int.Parse(data[0]),
                    itemQuantity = int.Parse(data[1]),
                });
            }
            return list;
        }
    }

    /// <summary>
    /// Sends the Vector3 through NetworkWriter's native Vector3 write, unlike ClientExplosion,
    /// which sends its positions as text.
    /// </summary>
    public class SFX : MessageBase
    {
        public string netID;
        public int typeID;
        public int fxID;
        public Vector3 position;
        public float volume;
        public float distance;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(typeID);
            writer.Write(fxID);
            writer.Write(position);
            writer.Write(volume);
            writer.Write(distance);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            typeID = reader.ReadInt32();
            fxID = reader.ReadInt32();
            position = reader.ReadVector3();
            volume = reader.ReadSingle();
            distance = reader.ReadSingle();
        }
    }

    /// <summary>
    /// Two strings, A before B.
    /// </summary>
    public class StringPair : MessageBase
    {
        public string A;
        public string B;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(A);
            writer.Write(B);
        }

        public override void Deserialize(NetworkReader reader)
        {
            A = reader.ReadString();
            B = reader.ReadString();
        }
    }

    /// <summary>
    /// One string, two ints, then one float. The reader must use ReadInt32 twice before ReadSingle.
    /// </summary>
    public class StringTwoIntsAndAFloat : MessageBase
    {
        public string ID;
        public int index1;
        public int index2;
        public float float1;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ID);
            writer.Write(index1);
            writer.Write(index2);
            writer.Write(float1);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ID = reader.ReadString();
            index1 = reader.ReadInt32();
            index2 = reader.ReadInt32();
            float1 = reader.ReadSingle();
        }
    }

    /// <summary>
    /// Fields go out as netID, CUID, then tx.
    /// </summary>
    public class DialogueReply : MessageBase
    {
        public string netID;
        public int CUID;
        public string tx;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(CUID);
            writer.Write(tx);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            CUID = reader.ReadInt32();
            tx = reader.ReadString();
        }
    }

    /// <summary>
    /// Sends the scalar weapon state natively and the attachment ints as one ':'-joined string at
    /// the end.
    /// </summary>
    public class WeaponSet : MessageBase
    {
        public int CUID;
        public int itemHash;
        public float accuracy;
        public int magazine;
        public float wearlevel;
        public List<int> attachments = new List<int>();

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CUID);
            writer.Write(itemHash);
            writer.Write(accuracy);
            writer.Write(magazine);
            writer.Write(wearlevel);
            writer.Write(Encode(attachments));
        }

        public override void Deserialize(NetworkReader reader)
        {
            CUID = reader.ReadInt32();
            itemHash = reader.ReadInt32();
            accuracy = reader.ReadSingle();
            magazine = reader.ReadInt32();
            wearlevel = reader.ReadSingle();
            attachments = Decode(reader.ReadString());
        }

        /// <summary>
        /// Parses each ':'-separated token with int.Parse. "3:5:9" gives [3,5,9], and "" gives an
        /// empty list without parsing.
        /// </summary>
        private List<int> Decode(string s)
        {
            List<int> items = new List<int>();
            if (string.IsNullOrEmpty(s)) { return items; }
            string[] values = s.Split(__SplitList);
            foreach (string item in values)
            {
                items.Add(int.Parse(item));
            }
            return items;
        }

        /// <summary>
        /// The inverse of Decode: [3,5,9] gives "3:5:9". Because the list field is initialized, a
        /// new message encodes to "".
        /// </summary>
        private string Encode(List<int> items)
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                data.Append(items[i]);
                if (i != items.Count - 1) { data.Append(__SplitList); }
            }
            return data.ToString();
        }
    }

    /// <summary>
    /// Position and force use the native Vector3 writes, followed by the isDead flag.
    /// </summary>
    public class ClientKnockdown : MessageBase
    {
        public int CUID;
        public Vector3 position;
        public Vector3 force;
        public bool isDead;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CUID);
            writer.Write(position);
            writer.Write(force);
            writer.Write(isDead);
        }

        public override void Deserialize(NetworkReader reader)
        {
            CUID = reader.ReadInt32();
            position = reader.ReadVector3();
            force = reader.ReadVector3();
            isDead = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Sends one explosion plus every affected unit. Each unit is a Candidate flattened into a
    /// single string.
    /// </summary>
    public class ClientExplosion : MessageBase
    {
        public class Candidate
        {
            public int CUID;
            public Vector3 position;
            public Vector3 force;
            public bool isDead;
        }

        public VFXType vfx;
        public float scale;
        public Vector3 position;
        public List<Candidate> candidates = new List<Candidate>();

        /// <summary>
        /// Appends one affected unit. Entries keep insertion order through Encode and Decode.
        /// </summary>
        public void addCandidate(int _CUID, Vector3 _position, Vector3 _force, bool _isDead)
        {
            candidates.Add(new Candidate()
            {
                CUID = _CUID,
                force = _force,
                position = _position,
                isDead = _isDead
            });
        }

        public override void Serialize(NetworkWriter writer)
        {
            // The enum travels as its int value, and Deserialize casts it back. Reordering VFXType
            // members changes what the receiver sees.
            writer.Write((int)vfx);
            writer.Write(scale);
            // The centre position is sent as text from toLittleString(1), not as a native Vector3.
            // Deserialize therefore reads a string and runs parseLittleVector3 on it.
            writer.Write(position.toLittleString(1));
            writer.Write(Encode());
        }

        public override void Deserialize(NetworkReader reader)
        {
            vfx = (VFXType)reader.ReadInt32();
            scale = reader.ReadSingle();
            position = reader.ReadString().parseLittleVector3();
            candidates = Decode(reader.ReadString());
        }

        /// <summary>
        /// Splits candidates on ':' and their fields on '^', in the order CUID, position, force,
        /// isDead. The text produced by toLittleString must contain neither separator, or the field
        /// indices shift.
        /// </summary>
        private List<Candidate> Decode(string s)
        {
            List<Candidate> list = new List<Candidate>();
            if (string.IsNullOrEmpty(s)) { return list; }
            string[] items = s.Split(__SplitList);
            foreach (string item in items)
            {
                string[] data = item.Split(__SplitAttributes);
                int itemCUID = int.Parse(data[0]);
                Vector3 itemPosition = data[1].parseLittleVector3();
                Vector3 itemForce = data[2].parseLittleVector3();
                // bool.Parse accepts the "True" or "False" that StringBuilder.Append wrote for the
                // bool.
                bool itemIsDead = bool.Parse(data[3]);
                list.Add(new Candidate
                {
                    CUID = itemCUID,
                    position = itemPosition,
                    force = itemForce,
                    isDead = itemIsDead
                });
            }
            return list;
        }

        /// <summary>
        /// Each candidate becomes CUID^position^force^isDead, and candidates are joined by ':'.
        /// Here ':' is the outer separator, unlike Dialogue and Shop, which use '|' for records.
        /// </summary>
        private string Encode()
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < candidates.Count; i++)
            {
                Candidate c = candidates[i];
                data.Append(c.CUID);
                data.Append(__SplitAttributes);
                // The vectors inside candidates call toLittleString(2), while the explosion centre
                // uses toLittleString(1). Both pass through parseLittleVector3 on the receiving
                // side.
                data.Append(c.position.toLittleString(2));
                data.Append(__SplitAttributes);
                data.Append(c.force.toLittleString(2));
                data.Append(__SplitAttributes);
                data.Append(c.isDead);
                if (i != candidates.Count - 1) { data.Append(__SplitList); }
            }
            return data.ToString();
        }
    }

    /// <summary>
    /// Carries the firing unit, the grenade's hashID and its native Vector3 position.
    /// </summary>
    public class ClientFireGrenade : MessageBase
    {
        public int CUID;
        public int hashID;
        public Vector3 position;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CUID);
            writer.Write(hashID);
            writer.Write(position);
        }

        public override void Deserialize(NetworkReader reader)
        {
            CUID = reader.ReadInt32();
            hashID = reader.ReadInt32();
            position = reader.ReadVector3();
        }
    }

    /// <summary>
    /// Sent as the owner's netID followed by the source and destination slot indices.
    /// </summary>
    public class InventoryMove : MessageBase
    {
        public string netID;
        public int fromIndex;
        public int toIndex;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(fromIndex);
            writer.Write(toIndex);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            fromIndex = reader.ReadInt32();
            toIndex = reader.ReadInt32();
        }
    }

    /// <summary>
    /// attachments has no initializer, so a sender must assign a list before Serialize reads its
    /// Count.
    /// </summary>
    public class Weapon : MessageBase
    {
        public string netID;
        public int CUID;
        public int hashID;
        public List<int> attachments;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(CUID);
            writer.Write(hashID);
            writer.Write(Encode(attachments));
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            CUID = reader.ReadInt32();
            hashID = reader.ReadInt32();
            attachments = Decode(reader.ReadString());
        }

        /// <summary>
        /// Same ':'-separated int format as WeaponSet: "" gives an empty list, and each other token
        /// must parse as an int.
        /// </summary>
        private List<int> Decode(string s)
        {
            List<int> items = new List<int>();
            if (string.IsNullOrEmpty(s)) { return items; }
            string[] values = s.Split(__SplitList);
            foreach (string item in values)
            {
                items.Add(int.Parse(item));
            }
            return items;
        }

        /// <summary>
        /// [2,7] gives "2:7", and an empty list gives "".
        /// </summary>
        private string Encode(List<int> items)
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                data.Append(items[i]);
                if (i != items.Count - 1) { data.Append(__SplitList); }
            }
            return data.ToString();
        }
    }

    /// <summary>
    /// Sends CUID and dollars natively, then two flattened strings: the plain item ids joined by
    /// ':' and the weapons joined by '|'.
    /// </summary>
    [System.Serializable]
    public class Shop : MessageBase
    {
        /// <summary>
        /// One shop weapon, flattened by EncodeWeapons as hashID^skillLevel^attachments^owned, with
        /// the attachments themselves joined by ':'.
        /// </summary>
        [System.Serializable]
        public class Weapon
        {
            public int hashID;
            public int skillLevel;
            public List<int> attachments;
            public bool owned;
        }

        public int CUID;
        public float dollars;
        /// <summary>
        /// Neither list is initialized, so a sender must assign both before Serialize.
        /// </summary>
        public List<int> items;
        public List<Weapon> weapons;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CUID);
            writer.Write(dollars);
            writer.Write(Encode(items));
            writer.Write(EncodeWeapons());
        }

        public override void Deserialize(NetworkReader reader)
        {
            CUID = reader.ReadInt32();
            dollars = reader.ReadSingle();
            items = Decode(reader.ReadString());
            weapons = DecodeWeapons(reader.ReadString());
        }

        /// <summary>
        /// Linear search that returns the first weapon with a matching hashID, or null when none
        /// matches. It needs weapons to be set, for example by Deserialize.
        /// </summary>
        public Weapon getSerializedWeapon(int hashID)
        {
            foreach (var w in weapons)
            {
                if (hashID == w.hashID) { return w; }
            }
            return null;
        }

        private List<int> Decode(string s)
        {
            List<int> items = new List<int>();
            if (string.IsNullOrEmpty(s)) { return items; }
            string[] values = s.Split(__SplitList);
            foreach (string item in values)
            {
                items.Add(int.Parse(item));
            }
            return items;
        }

        private string Encode(List<int> items)
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                data.Append(items[i]);
                if (i != items.Count - 1) { data.Append(__SplitList); }
            }
            return data.ToString();
        }

        /// <summary>
        /// Uses three nesting levels, each with its own separator. A weapon with hash 12, skill 3,
        /// attachments [4,8] and owned true becomes "12^3^4:8^True". The ':' inside the third field
        /// survives both the '|' split and the '^' split.
        /// </summary>
        private string EncodeWeapons()
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < weapons.Count; i++)
            {
                var w = weapons[i];
                data.Append(w.hashID);
                data.Append(__SplitAttributes);
                data.Append(w.skillLevel);
                data.Append(__SplitAttributes);
                data.Append(Encode(w.attachments));
                data.Append(__SplitAttributes);
                // The bool is written as "True" or "False", which bool.Parse in DecodeWeapons
                // reads back.
                data.Append(w.owned);

                if (i != weapons.Count - 1) { data.Append(__SplitChunk); }
            }
            return data.ToString();
        }

        /// <summary>
        /// Each chunk must have four '^' fields. No attachments encodes as "12^3^^False", which
        /// splits into ["12","3","","False"]; Decode then turns the empty third field into an empty
        /// list.
        /// </summary>
        private List<Weapon> DecodeWeapons(string s)
        {
            List<Weapon> weapons = new List<Weapon>();
            if (string.IsNullOrEmpty(s)) { return weapons; }
            string[] items = s.Split(__SplitChunk);
            foreach (string item in items)
            {
                string[] chunk = item.Split(__SplitAttributes);
                Weapon w = new Weapon();
                w.hashID = int.Parse(chunk[0]);
                w.skillLevel = int.Parse(chunk[1]);
                w.attachments = Decode(chunk[2]);
                w.owned = bool.Parse(chunk[3]);

                weapons.Add(w);
            }
            return weapons;
        }
    }

    /// <summary>
    /// Sends the inventory and the quick bar as two strings in the same format, inventory first.
    /// </summary>
    public class InventorySet : MessageBase
    {
        public List<InventoryItem> inventory = new List<InventoryItem>();
        public List<InventoryItem> quickBar = new List<InventoryItem>();

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Encode(inventory));
            writer.Write(Encode(quickBar));
        }

        public override void Deserialize(NetworkReader reader)
        {
            inventory = Decode(reader.ReadString());
            quickBar = Decode(reader.ReadString());
        }

        /// <summary>
        /// Each '|' chunk must hold hashID^uniqueID^quantity as ints. "5^40^1|9^41^3" yields two
        /// items, and "" yields none.
        /// </summary>
        private List<InventoryItem> Decode(string s)
        {
            List<InventoryItem> items = new List<InventoryItem>();
            if (string.IsNullOrEmpty(s)) { return items; }
            string[] list = s.Split(__SplitChunk);
            foreach (string item in list)
            {
                string[] chunk = item.Split(__SplitAttributes);
                InventoryItem ii = new InventoryItem
                {
                    hashID = int.Parse(chunk[0]),
                    uniqueID = int.Parse(chunk[1]),
                    quantity = int.Parse(chunk[2]),
                };
                items.Add(ii);
            }
            return items;
        }

        /// <summary>
        /// Writes the three InventoryItem fields in the same order Decode reads them. Items with
        /// hash 5, uid 40, quantity 1 and hash 9, uid 41, quantity 3 give "5^40^1|9^41^3".
        /// </summary>
        private string Encode(List<InventoryItem> items)
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < items.Count; i++)
            {
                InventoryItem ii = items[i];
                data.Append(ii.hashID);
                data.Append(__SplitAttributes);
                data.Append(ii.uniqueID);
                data.Append(__SplitAttributes);
                data.Append(ii.quantity);
                if (i != items.Count - 1) { data.Append(__SplitChunk); }
            }
            return data.ToString();
        }
    }
    /// <summary>
    /// Two ints, itemUID first, then CUID.
    /// </summary>
    public class ItemConsume : MessageBase
    {
        public int itemUID;
        public int CUID;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(itemUID);
            writer.Write(CUID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            itemUID = reader.ReadInt32();
            CUID = reader.ReadInt32();
        }
    }
    /// <summary>
    /// Four strings followed by the int type, read back in the same order.
    /// </summary>
    public class Message : MessageBase
    {
        public string netID;
        public string text;
        public string name;
        public string uid;
        public int type;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(text);
            writer.Write(name);
            writer.Write(uid);
            writer.Write(type);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            text = reader.ReadString();
            name = reader.ReadString();
            uid = reader.ReadString();
            type = reader.ReadInt32();
        }
    }
    /// <summary>
    /// Mission summary whose objectives are flattened into one '|'-joined string of
    /// ObjectiveClient.ToString records.
    /// </summary>
    public class MissionClient : MessageBase
    {
        public int mUID;
        public string name;
        public string txt;
        public List<ObjectiveClient> objectives = new List<ObjectiveClient>();

        /// <summary>
        /// The empty constructor lets the message be created blank and then filled by Deserialize.
        /// </summary>
        public MissionClient() { }
        /// <summary>
        /// Copies the mission's shortDescription into txt. It builds one ObjectiveClient per
        /// objective, in the mission's order, and each one formats its own text.
        /// </summary>
        public MissionClient(MissionBase m)
        {
            this.mUID = m.mUID;
            this.name = m.name;
            this.txt = m.shortDescription;
            foreach (ObjectiveBase o in m.objectives) {
                objectives.Add(new ObjectiveClient(o));
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(mUID);
            writer.Write(name);
            writer.Write(txt);
            // Joins the objective records with '|' and adds none after the last, so two objectives
            // give "a^...|b^...". No objectives gives "".
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < objectives.Count; i++)
            {
                data.Append(objectives[i].ToString());
                if (i < (objectives.Count - 1)) { data.Append(__SplitChunk); }
            }
            writer.Write(data.ToString());
        }

        public override void Deserialize(NetworkReader reader)
        {
            mUID = reader.ReadInt32();
            name = reader.ReadString();
            txt = reader.ReadString();
            // An empty string is a mission with no objectives.
            string[] chunk = reader.ReadString().Split(new[] { __SplitChunk }, System.StringSplitOptions.RemoveEmptyEntries);
            // Appends to the existing objectives list rather than replacing it, so Deserialize
            // expects a fresh instance whose list is still empty.
            for (int i = 0; i < chunk.Length; i++)
            {
                objectives.Add(new ObjectiveClient(chunk[i]));
            }
        }
    }
    /// <summary>
    /// One objective, sent either standalone through Serialize and Deserialize or embedded inside
    /// MissionClient through ToString and the string constructor.
    /// </summary>
    public class ObjectiveClient : MessageBase
    {
        public int mUID;
        public int oUID;
        public string txt;
        public bool watched;
        public int state;

        public ObjectiveClient() { }
        /// <summary>
        /// Parses the record written by ToString: mUID^oUID^txt^watched^state. Text containing '^'
        /// or '|' would break this split or the outer '|' split in MissionClient.
        /// </summary>
        public ObjectiveClient(string data)
        {
            string[] fields = data.Split(__SplitAttributes);
            this.mUID = int.Parse(fields[0]);
            this.oUID = int.Parse(fields[1]);
            this.txt = fields[2];
            this.watched = bool.Parse(fields[3]);
            this.state = int.Parse(fields[4]);
        }
        /// <summary>
        /// The state enum is stored as its int value. txt is not copied directly but built by
        /// getText from the objective's name template.
        /// </summary>
        public ObjectiveClient(ObjectiveBase o) 
        {
            this.mUID = o.mUID;
            this.oUID = o.oUID;
            this.watched = o.watched;
            this.state = (int)o.state;
            getText(o);
        }
        /// <summary>
        /// Builds txt by treating o.name as a format string, where {0} is the remaining quantity
        /// and {1} is a time phrase.
        /// </summary>
        private void getText(ObjectiveBase o)
        {
            // build time
            string time = string.Empty; // in X minutes
            // Timers above 60 are shown in minutes. The division is integer, so 150 gives "in 2
            // minutes" and 90 gives "in 1 minute". Exactly 60 falls to the seconds branch as "in
            // 60 seconds".
            if (o.timer > 60)
            {
                int minutes = o.timer / 60;
                time = "in " + Mathf.Round(o.timer / 60) + " minute";
                if (minutes > 1)
                {
                    time += 's';
                }
            }
            else if (o.timer != 0)
            {
                // One second stays singular, giving "in 1 second". A timer of 0 leaves time empty.
                time = "in " + o.timer + " second";
                if (o.timer > 1)
                {
                    time += 's';
                }
            }

            // -1 marks an objective without a quantity. Only collect and kill objectives replace
            // it with their counts.
            int maxQuantity = -1;
            int curQuantity = -1;

            // is it collection or kill?
            if (o is ObjectiveCollect)
            {
                ObjectiveCollect collect = o as ObjectiveCollect;
                maxQuantity = collect.maxQuantity;
                curQuantity = collect.curQuantity;
            }

            if (o is ObjectiveKill)
            {
                ObjectiveKill kill = o as ObjectiveKill;
                maxQuantity = kill.maxQuantity;
                curQuantity = kill.curQuantity;
            }

            // we need to check if the text has quantities in then or not
            if (maxQuantity > -1)
            {
                // For example, name "Collect {0} crates {1}" with max 5, cur 2 and timer 150 gives
                // "Collect 3 crates in 2 minutes".
                int remaining = maxQuantity - curQuantity;
                // the objective supports quantity, is it complete?
                if (remaining > 0)
                {
                    txt = string.Format(o.name, maxQuantity - curQuantity, time);
                }
                else
                {
                    // Once the count is reached, both placeholders become empty, so the template
                    // shows neither a number nor a time.
                    txt = string.Format(o.name, string.Empty, string.Empty);
                }
            }
            else
            {
                // Objectives without quantities use the name verbatim, so their braces are not
                // formatted and the time phrase is dropped.
                txt = o.name;
            }
        }

        /// <summary>
        /// Field order here must stay identical to the string constructor's indices 0 to 4. The
        /// bool appends as "True" or "False" for bool.Parse.
        /// </summary>
        public override string ToString()
        {
            StringBuilder data = new StringBuilder();
            data.Append(mUID);
            data.Append(__SplitAttributes);
            data.Append(oUID);
            data.Append(__SplitAttributes);
            data.Append(txt);
            data.Append(__SplitAttributes);
            data.Append(watched);
            data.Append(__SplitAttributes);
            data.Append(state);
            return data.ToString();
        }

        /// <summary>
        /// The native wire form, used when an objective is sent on its own rather than inside a
        /// MissionClient string.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(mUID);
            writer.Write(oUID);
            writer.Write(txt);
            writer.Write(watched);
            writer.Write(state);
        }

        public override void Deserialize(NetworkReader reader)
        {
            mUID = reader.ReadInt32();
            oUID = reader.ReadInt32();
            txt = reader.ReadString();
            watched = reader.ReadBoolean();
            state = reader.ReadInt32();
        }
    }
    /// <summary>
    /// Sent as netID, native Vector3 position, then the item's unique id.
    /// </summary>
    public class DropInventoryItem : MessageBase
    {
        public string netID;
        public Vector3 position;
        public int itemUID;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(position);
            writer.Write(itemUID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            position = reader.ReadVector3();
            itemUID = reader.ReadInt32();
        }
    }

    #region class ClientInputData
    /// <summary>
    /// The client's current input state, sent to the server through GameNetworkManager. Calls pass
    /// through a time-based throttle unless forced.
    /// </summary>
    [System.Serializable]
    public class ClientInputData : MessageBase
    {
        public string netID; // NetID of the client
        public Vector3 position; // current position
        public UnitPlayer.InputType type; // what type of input have they used?
        public int targetCUID = -1; // their target if they used input type as focus, track
        public bool isCrouched;
        public bool directionLock;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netID);
            writer.Write(position);
            writer.Write((int)type);
            writer.Write(targetCUID);
            writer.Write(isCrouched);
            writer.Write(directionLock);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netID = reader.ReadString();
            position = reader.ReadVector3();
            type = (UnitPlayer.InputType)reader.ReadInt32();
            targetCUID = reader.ReadInt32();
            isCrouched = reader.ReadBoolean();
            directionLock = reader.ReadBoolean();
        }

        /// <summary>
        /// Sends immediately, regardless of the throttle in send.
        /// </summary>
        public void forceSend()
        {
            GameNetworkManager.SendClientInputData(this);
        }

        /// <summary>
        /// The earliest unscaled time at which send may transmit again. -1 means the next send goes
        /// out at once. This is local state and is not written by Serialize.
        /// </summary>
        public float time = -1f;
        /// <summary>
        /// Throttles sends to the configured rate. With a rate of 0.1 and a first call at 5.0, it
        /// sends and sets time to 5.1. A call at 5.05 is dropped, and one at 5.12 sends again.
        /// Unscaled time keeps the throttle running when timeScale changes.
        /// </summary>
        public void send()
        {
            if (Time.unscaledTime > time)
            {
                forceSend();
                time = Time.unscaledTime + GameNetworkStreamer.Settings.ClientInputSendRate;
            }
        }

        /// <summary>
        /// Sends the current input first and clears it afterwards. Reversing the order would
        /// transmit the reset values.
        /// </summary>
        public void forceSendAndReset()
        {
            forceSend();
            reset();
        }

        /// <summary>
        /// Clears the one-shot input and the throttle so the next send goes out immediately. netID,
        /// position and directionLock keep their values.
        /// </summary>
        public void reset()
        {
            type = UnitPlayer.InputType.Default;
            time = -1f;
            targetCUID = -1;
            isCrouched = false;
        }
    }
    #endregion

    #region class ClientFireWeapon
    /// <summary>
    /// One shot's outcome. Its fields are written in declaration order, with the enum sent as an
    /// int.
    /// </summary>
    [System.Serializable]
    public class ClientFireWeapon : MessageBase
    {
        public Vector3 end; // where does the trace get plotted to?
        public int frm_CUID; // authority unit firing
        public int hit_CUID = -1; // victim of the fire
        public int bodyPart = -1; // body part of the victim, helps with damage
        public VFXType vfx;
        public bool grounded;
        public bool isDead;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(end);
            writer.Write(frm_CUID);
            writer.Write(hit_CUID);
            writer.Write(bodyPart);
            // The enum travels as its int value, so both sides must share the same VFXType member
            // order.
            writer.Write((int)vfx);
            writer.Write(grounded);
            writer.Write(isDead);
        }

        public override void Deserialize(NetworkReader reader)
        {
            end = reader.ReadVector3();
            frm_CUID = reader.ReadInt32();
            hit_CUID = reader.ReadInt32();
            bodyPart = reader.ReadInt32();
            vfx = (VFXType)reader.ReadInt32();
            grounded = reader.ReadBoolean();
            isDead = reader.ReadBoolean();
        }
    }
    #endregion

    #region class ClientAnimationSync
    /// <summary>
    /// Three animation flags, read back in the order reloading, crouched, shooting.
    /// </summary>
    [System.Serializable]
    public class ClientAnimationSync : MessageBase
    {
        public bool isReloading, isCrouched, isShooting;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(isReloading);
            writer.Write(isCrouched);
            writer.Write(isShooting);
        }

        public override void Deserialize(NetworkReader reader)
        {
            isReloading = reader.ReadBoolean();
            isCrouched = reader.ReadBoolean();
            isShooting = reader.ReadBoolean();
        }
    }
    #endregion
}

#region class InventoryItem
/// <summary>
/// A flat item record used by InventorySet, whose '^' format carries exactly these three ints. The
/// -1 defaults mark fields that were never set.
/// </summary>
[System.Serializable]
public class InventoryItem
{
    public int hashID = -1; // the type of item we have: use UIDL to locate
    public int uniqueID = -1; // unique ID
    public int quantity = -1; // if we're stacking, we'll do it here too

    public InventoryItem() { }

    /// <summary>
    /// Copies the type, the item's UID and its current amount.
    /// </summary>
    public InventoryItem(Item item)
    {
        this.hashID = item.hashID;
        this.uniqueID = item.UID;
        this.quantity = item.amount;
    }

    /// <summary>
    /// Overrides the amount with the given value. uniqueID is not assigned, so it keeps its -1
    /// default.
    /// </summary>
    public InventoryItem(Item item, int amount) {
        this.hashID = item.hashID;
        this.quantity = amount;
    }
}
#endregion
