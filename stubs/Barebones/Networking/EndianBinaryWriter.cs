// Stand-in for Barebones.Networking.EndianBinaryWriter (Barebones Master Server Framework): writes
// big-endian ints and length-prefixed UTF-8 strings (-1 for null) to a stream. The constructor
// taking only a stream is this stand-in's own; the game never constructs one.
using System;
using System.IO;
using System.Text;

namespace Barebones.Networking
{
    public class EndianBinaryWriter : IDisposable
    {
        private readonly Stream stream;

        public EndianBinaryWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void Write(int value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        public void Write(string value)
        {
            if (value == null)
            {
                Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
