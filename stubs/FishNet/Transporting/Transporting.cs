// Stands in for FishNet.Transporting: channels, connection states and their event arguments.
namespace FishNet.Transporting
{
    public enum Channel : byte { Reliable = 0, Unreliable = 1 }
    public enum LocalConnectionState : byte { Stopped, Starting, Started, Stopping }
    public enum RemoteConnectionState : byte { Stopped, Started }

    /// <summary>
    /// Unlike FishNet's, these args carry no transport index.
    /// </summary>
    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ServerConnectionStateArgs(LocalConnectionState state) { ConnectionState = state; }
    }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ClientConnectionStateArgs(LocalConnectionState state) { ConnectionState = state; }
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;
        public RemoteConnectionStateArgs(RemoteConnectionState state, int connectionId) { ConnectionState = state; ConnectionId = connectionId; }
    }
}
