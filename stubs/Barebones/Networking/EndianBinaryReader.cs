// Stand-in for Barebones.Networking.EndianBinaryReader (Barebones Master Server Framework): reads
// what EndianBinaryWriter writes. The constructor taking only a stream is this stand-in's own.
using System;
using System.IO;
using System.Text;

namespace Barebones.Networking
{
    public class EndianBinaryReader : IDisposable
    {
        private readonly Stream stream;

        public EndianBinaryReader(Stream stream)
        {
            this.stream = stream;
        }

        public int ReadInt32()
        {
            byte[] b = new byte[4];
            stream.ReadExactly(b, 0, 4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        public string ReadString()
        {
            int length = ReadInt32();
            if (length < 0)
            {
                return null;
            }
            byte[] bytes = new byte[length];
            stream.ReadExactly(bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
