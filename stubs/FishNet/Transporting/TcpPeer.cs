// Stands in for FishNet's transport (Tugboat): one TCP connection with length-prefixed frames, I/O on background threads.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FishNet.Serializing;

namespace FishNet.Transporting
{
    // Frame = int32 payload length + payload; payload = uint32 message id + body. Id 0 = keep-alive, 1 = welcome (int32 client id).
    internal sealed class TcpPeer
    {
        internal const uint PingId = 0, WelcomeId = 1;
        internal const int PingMs = 1000, TimeoutMs = 5000, MaxFrame = 64 << 20;
        static readonly byte[] Ping = { 4, 0, 0, 0, 0, 0, 0, 0 };

        readonly TcpClient _tcp;
        readonly NetworkStream _stream;
        readonly BlockingCollection<byte[]> _outbox = new BlockingCollection<byte[]>();
        readonly Action<uint, Reader> _onFrame;
        readonly Action<string> _onClosed;
        volatile bool _closedLocally;
        string _why;

        // onFrame gets (id, a reader of the body) on the reader thread; onClosed gets a readable reason once the connection is gone.
        internal TcpPeer(TcpClient tcp, Action<uint, Reader> onFrame, Action<string> onClosed)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _tcp.ReceiveTimeout = TimeoutMs;
            _stream = tcp.GetStream();
            _onFrame = onFrame;
            _onClosed = onClosed;
        }

        internal void Start()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "FishNet read" }.Start();
            new Thread(WriteLoop) { IsBackground = true, Name = "FishNet write" }.Start();
        }

        /// <summary>
        /// Every frame goes on one ordered TCP stream, whereas Tugboat runs over UDP.
        /// </summary>
        internal void Send(byte[] frame)
        {
            try { _outbox.Add(frame); } catch (InvalidOperationException) { }
        }

        // Not immediately: frames already queued are sent first, then the socket closes.
        internal void Disconnect(bool immediately)
        {
            _closedLocally = true;
            _outbox.CompleteAdding();
            if (immediately) Close();
        }

        void Close()
        {
            try { _tcp.Client.Shutdown(SocketShutdown.Both); } catch { }
            _tcp.Close();
        }

        void WriteLoop()
        {
            try
            {
                while (true)
                {
                    if (!_outbox.TryTake(out byte[] frame, PingMs))
                    {
                        if (_outbox.IsCompleted) break;
                        frame = Ping;
                    }
                    _stream.Write(frame);
                }
            }
            catch (Exception e) { _why ??= "send failed: " + e.Message; }
            Close();
        }

        void ReadLoop()
        {
            try
            {
                byte[] header = new byte[4];
                while (true)
                {
                    Fill(header);
                    int n = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (n < 4 || n > MaxFrame) throw new InvalidDataException("not a game server/client (bad frame)");
                    byte[] payload = new byte[n];
                    Fill(payload);
                    uint id = BinaryPrimitives.ReadUInt32LittleEndian(payload);
                    if (id != PingId) _onFrame(id, new Reader(new ArraySegment<byte>(payload, 4, n - 4)));
                }
            }
            catch (Exception e) { _why ??= Describe(e); }
            Close();
            _outbox.CompleteAdding();
            _onClosed(_closedLocally ? "disconnected locally" : _why);
        }

        void Fill(byte[] buffer)
        {
            for (int got = 0; got < buffer.Length;)
            {
                int n = _stream.Read(buffer, got, buffer.Length - got);
                if (n == 0) throw new EndOfStreamException();
                got += n;
            }
        }

        internal static string Describe(Exception e)
        {
            if (e is EndOfStreamException) return "connection closed by the other side";
            if (e is AggregateException a && a.InnerException != null) e = a.InnerException;
            SocketException s = e as SocketException ?? e.InnerException as SocketException;
            return s?.SocketErrorCode switch
            {
                SocketError.TimedOut or SocketError.WouldBlock => $"timed out (nothing received for {TimeoutMs / 1000} s)",
                SocketError.ConnectionReset => "connection reset by the other side",
                SocketError.ConnectionRefused => "connection refused (no server on that port)",
                SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain => "host not found",
                SocketError.AddressAlreadyInUse => "port already in use",
                _ => e.Message
            };
        }
    }
}
