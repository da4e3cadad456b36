// Part of the Barebones.Networking stand-in (Barebones Master Server Framework), not a type of the
// real library: one end of a TCP connection. A frame is a big-endian length, then opcode (2 bytes),
// request id (4, 0 when no response is awaited), id of the request it answers (4, 0 when it is not
// a response), status (1) and the payload. Frames are read on a thread of their own and handled on
// the main thread through MsfDispatcher; a request that gets no answer in 60 s is answered Timeout.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Barebones.Networking
{
    internal class TcpPeer : IPeer
    {
        private const int HeaderSize = 11;
        private const int MaxFrameSize = 64 * 1024 * 1024;
        private const long TimeoutMs = 60000;

        private static int lastPeerId;

        private class Pending
        {
            public ResponseCallback Callback;
            public long Deadline;
            public short OpCode;
        }

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private readonly Dictionary<int, Pending> pending = new Dictionary<int, Pending>();
        private int lastRequestId;
        private int closed;

        public event Action<IIncommingMessage> MessageReceived;

        internal event Action<TcpPeer> Closed;

        public TcpPeer(TcpClient client)
        {
            Id = Interlocked.Increment(ref lastPeerId);
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public int Id { get; private set; }

        public IPeer Peer
        {
            get { return this; }
        }

        public bool IsOpen
        {
            get { return Volatile.Read(ref closed) == 0; }
        }

        internal void Start()
        {
            MsfDispatcher.Add(this);
            Thread thread = new Thread(ReadLoop);
            thread.IsBackground = true;
            thread.Name = "Barebones peer " + Id;
            thread.Start();
        }

        public void SendMessage(short opCode, ISerializablePacket packet)
        {
            Send(opCode, 0, 0, ResponseStatus.Default, packet.ToBytes());
        }

        public void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback responseCallback)
        {
            if (responseCallback == null)
            {
                SendMessage(opCode, packet);
                return;
            }
            if (!IsOpen)
            {
                MsfDispatcher.Enqueue(() => Answer(responseCallback, opCode, ResponseStatus.NotConnected, "Not connected"));
                return;
            }
            int requestId;
            lock (pending)
            {
                requestId = ++lastRequestId;
                pending[requestId] = new Pending
                {
                    Callback = responseCallback,
                    Deadline = Environment.TickCount64 + TimeoutMs,
                    OpCode = opCode
                };
            }
            Send(opCode, requestId, 0, ResponseStatus.Default, packet.ToBytes());
        }

        internal void Send(short opCode, int requestId, int responseTo, ResponseStatus status, byte[] payload)
        {
            if (!IsOpen)
            {
                return;
            }
            int length = HeaderSize + payload.Length;
            byte[] frame = new byte[4 + length];
            WriteInt(frame, 0, length);
            frame[4] = (byte)(opCode >> 8);
            frame[5] = (byte)opCode;
            WriteInt(frame, 6, requestId);
            WriteInt(frame, 10, responseTo);
            frame[14] = (byte)status;
            Buffer.BlockCopy(payload, 0, frame, 4 + HeaderSize, payload.Length);
            try
            {
                lock (writeLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        internal void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            client.Close();
            MsfDispatcher.Enqueue(OnClosed);
        }

        private void OnClosed()
        {
            MsfDispatcher.Remove(this);
            List<Pending> unanswered;
            lock (pending)
            {
                unanswered = new List<Pending>(pending.Values);
                pending.Clear();
            }
            foreach (Pending p in unanswered)
            {
                Answer(p.Callback, p.OpCode, ResponseStatus.NotConnected, "Not connected");
            }
            if (Closed != null)
            {
                Closed(this);
            }
        }

        internal void CheckTimeouts(long now)
        {
            List<Pending> expired = new List<Pending>();
            lock (pending)
            {
                List<int> ids = new List<int>();
                foreach (KeyValuePair<int, Pending> p in pending)
                {
                    if (p.Value.Deadline <= now)
                    {
                        ids.Add(p.Key);
                        expired.Add(p.Value);
                    }
                }
                foreach (int id in ids)
                {
                    pending.Remove(id);
                }
            }
            foreach (Pending p in expired)
            {
                Answer(p.Callback, p.OpCode, ResponseStatus.Timeout, "Time out");
            }
        }

        private void Answer(ResponseCallback callback, short opCode, ResponseStatus status, string text)
        {
            callback(status, new IncommingMessage(opCode, this, 0, Encoding.UTF8.GetBytes(text)));
        }

        private void ReadLoop()
        {
            byte[] lengthBytes = new byte[4];
            try
            {
                while (IsOpen)
                {
                    stream.ReadExactly(lengthBytes, 0, 4);
                    int length = ReadInt(lengthBytes, 0);
                    if (length < HeaderSize || length > MaxFrameSize)
                    {
                        break;
                    }
                    byte[] body = new byte[length];
                    stream.ReadExactly(body, 0, length);
                    short opCode = (short)((body[0] << 8) | body[1]);
                    int requestId = ReadInt(body, 2);
                    int responseTo = ReadInt(body, 6);
                    ResponseStatus status = (ResponseStatus)body[10];
                    byte[] payload = new byte[length - HeaderSize];
                    Buffer.BlockCopy(body, HeaderSize, payload, 0, payload.Length);
                    MsfDispatcher.Enqueue(() => Handle(opCode, requestId, responseTo, status, payload));
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        private void Handle(short opCode, int requestId, int responseTo, ResponseStatus status, byte[] payload)
        {
            IncommingMessage message = new IncommingMessage(opCode, this, requestId, payload);
            if (responseTo == 0)
            {
                if (MessageReceived != null)
                {
                    MessageReceived(message);
                }
                return;
            }
            Pending p;
            lock (pending)
            {
                if (!pending.TryGetValue(responseTo, out p))
                {
                    return;
                }
                pending.Remove(responseTo);
            }
            p.Callback(status, message);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static int ReadInt(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
