// Stands in for FishNet's ServerManager: a TCP listener on this machine, its client connections and server broadcasts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Serializing;
using FishNet.Transporting;

namespace FishNet.Managing.Server
{
    public sealed partial class ServerManager
    {
        internal readonly ConcurrentQueue<Action> Inbox = new ConcurrentQueue<Action>();
        readonly Dictionary<uint, Delegate> _handlers = new Dictionary<uint, Delegate>();
        readonly Dictionary<uint, Action<NetworkConnection, Reader>> _decoders = new Dictionary<uint, Action<NetworkConnection, Reader>>();
        TcpListener _listener;
        int _nextId;

        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();
        public string LastError { get; private set; }
        public event Action<ServerConnectionStateArgs> OnServerConnectionState;
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        public bool StartConnection(ushort port)
        {
            if (_listener != null) return false;
            LastError = null;
            Raise(LocalConnectionState.Starting);
            try { _listener = Listen(port); }
            catch (Exception e)
            {
                LastError = $"cannot listen on port {port}: {TcpPeer.Describe(e)}";
                Raise(LocalConnectionState.Stopped);
                return false;
            }
            TcpListener listener = _listener;
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "FishNet accept" }.Start();
            Raise(LocalConnectionState.Started);
            return true;
        }

        // All interfaces, IPv4 and IPv6 where the machine has it.
        static TcpListener Listen(ushort port)
        {
            try
            {
                TcpListener l = new TcpListener(IPAddress.IPv6Any, port);
                l.Server.DualMode = true;
                l.Start();
                return l;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressFamilyNotSupported)
            {
                TcpListener l = new TcpListener(IPAddress.Any, port);
                l.Start();
                return l;
            }
        }

        public bool StopConnection(bool sendDisconnectMessage)
        {
            if (_listener == null) return false;
            Raise(LocalConnectionState.Stopping);
            _listener.Stop();
            _listener = null;
            foreach (NetworkConnection c in Clients.Values)
            {
                c.IsActive = false;
                c.Disconnect(!sendDisconnectMessage);
            }
            Clients.Clear();
            Raise(LocalConnectionState.Stopped);
            return true;
        }

        void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                NetworkConnection conn = null;
                TcpPeer peer = new TcpPeer(tcp,
                    (id, reader) => Inbox.Enqueue(() => Dispatch(conn, id, reader)),
                    why => Inbox.Enqueue(() => Drop(conn)));
                conn = new NetworkConnection(_nextId++, peer);
                Writer welcome = new Writer();
                welcome.WriteInt32(0);
                welcome.WriteUInt32(TcpPeer.WelcomeId);
                welcome.WriteInt32(conn.ClientId);
                peer.Send(welcome.ToFrame());
                Inbox.Enqueue(() => Add(listener, conn));
                peer.Start();
            }
        }

        void Add(TcpListener listener, NetworkConnection conn)
        {
            if (listener != _listener) { conn.Disconnect(true); return; }
            conn.IsActive = true;
            Clients[conn.ClientId] = conn;
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Started, conn.ClientId));
        }

        void Drop(NetworkConnection conn)
        {
            if (!Clients.Remove(conn.ClientId)) return;
            conn.IsActive = false;
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Stopped, conn.ClientId));
        }

        void Dispatch(NetworkConnection conn, uint id, Reader reader)
        {
            if (conn.IsActive && _decoders.TryGetValue(id, out var decode)) decode(conn, reader);
        }

        void Raise(LocalConnectionState state) => OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(state));

        // Every connected client counts as authenticated (there is no authenticator).
        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true) where T : struct, IBroadcast
        {
            uint id = BroadcastId<T>.Id;
            if (_handlers.TryGetValue(id, out Delegate existing)) { _handlers[id] = Delegate.Combine(existing, handler); return; }
            _handlers[id] = handler;
            // Handlers are always given Channel.Reliable, whereas FishNet passes the channel the
            // broadcast actually arrived on.
            _decoders[id] = (conn, reader) => ((Action<NetworkConnection, T, Channel>)_handlers[id])(conn, GenericReader<T>.Read(reader), Channel.Reliable);
        }

        public void Broadcast<T>(T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            // The channel argument is ignored: each client in Clients gets the same frame over its
            // TCP stream, whereas FishNet sends on the channel asked for.
            if (Clients.Count == 0) return;
            byte[] frame = BroadcastId<T>.Frame(message);
            foreach (NetworkConnection c in Clients.Values) c.Peer.Send(frame);
        }

        public void Broadcast<T>(NetworkConnection connection, T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            // The channel argument is ignored here too, so the frame always goes over this
            // connection's TCP stream.
            if (connection != null && connection.IsActive) connection.Peer.Send(BroadcastId<T>.Frame(message));
        }
    }
}
