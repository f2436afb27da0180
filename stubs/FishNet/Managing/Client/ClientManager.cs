// Stands in for FishNet's ClientManager: one TCP connection to a server, its broadcasts and state events.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Serializing;
using FishNet.Transporting;

namespace FishNet.Managing.Client
{
    public sealed partial class ClientManager
    {
        internal readonly ConcurrentQueue<Action> Inbox = new ConcurrentQueue<Action>();
        readonly Dictionary<uint, Delegate> _handlers = new Dictionary<uint, Delegate>();
        readonly Dictionary<uint, Action<Reader>> _decoders = new Dictionary<uint, Action<Reader>>();
        LocalConnectionState _state;
        object _attempt;
        TcpPeer _peer;

        public NetworkConnection Connection { get; private set; } = new NetworkConnection(-1, null);
        public bool Started => _state == LocalConnectionState.Started;
        public string LastError { get; private set; }
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;

        // Started once the server's welcome (our client id) arrives; failures come as Stopped with LastError set.
        public bool StartConnection(string address, ushort port)
        {
            if (_state != LocalConnectionState.Stopped) return false;
            LastError = null;
            object attempt = _attempt = new object();
            Raise(LocalConnectionState.Starting);
            new Thread(() => Connect(attempt, address, port)) { IsBackground = true, Name = "FishNet connect" }.Start();
            return true;
        }

        void Connect(object attempt, string address, ushort port)
        {
            TcpClient tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(address, port).Wait(TcpPeer.TimeoutMs)) throw new SocketException((int)SocketError.TimedOut);
            }
            catch (Exception e)
            {
                tcp.Dispose();
                Inbox.Enqueue(() => Fail(attempt, $"cannot connect to {address}:{port}: {TcpPeer.Describe(e)}"));
                return;
            }
            TcpPeer peer = null;
            peer = new TcpPeer(tcp, (id, reader) => Inbox.Enqueue(() => Receive(attempt, peer, id, reader)),
                why => Inbox.Enqueue(() => Fail(attempt, $"{(Started ? "lost the server at" : "cannot connect to")} {address}:{port}: {why}")));
            peer.Start();
        }

        void Receive(object attempt, TcpPeer peer, uint id, Reader reader)
        {
            if (attempt != _attempt) { peer.Disconnect(true); return; }
            if (id == TcpPeer.WelcomeId)
            {
                _peer = peer;
                Connection = new NetworkConnection(reader.ReadInt32(), null) { IsActive = true };
                Raise(LocalConnectionState.Started);
            }
            else if (_peer != null && _decoders.TryGetValue(id, out Action<Reader> decode)) decode(reader);
        }

        void Fail(object attempt, string why)
        {
            if (attempt != _attempt) return;
            LastError = why;
            Stop(true);
        }

        public bool StopConnection()
        {
            if (_state == LocalConnectionState.Stopped) return false;
            Raise(LocalConnectionState.Stopping);
            Stop(false);
            return true;
        }

        void Stop(bool immediately)
        {
            _attempt = null;
            _peer?.Disconnect(immediately);
            _peer = null;
            Connection.IsActive = false;
            Raise(LocalConnectionState.Stopped);
        }

        void Raise(LocalConnectionState state)
        {
            _state = state;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(state));
        }

        public void RegisterBroadcast<T>(Action<T, Channel> handler) where T : struct, IBroadcast
        {
            uint id = BroadcastId<T>.Id;
            if (_handlers.TryGetValue(id, out Delegate existing)) { _handlers[id] = Delegate.Combine(existing, handler); return; }
            _handlers[id] = handler;
            // The handler is always given Channel.Reliable, whereas FishNet passes the channel the
            // broadcast actually arrived on.
            _decoders[id] = reader => ((Action<T, Channel>)_handlers[id])(GenericReader<T>.Read(reader), Channel.Reliable);
        }

        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            // The channel argument is ignored and every broadcast goes down the one TCP stream,
            // whereas FishNet sends on the channel asked for.
            if (Started) _peer.Send(BroadcastId<T>.Frame(message));
        }
    }
}
