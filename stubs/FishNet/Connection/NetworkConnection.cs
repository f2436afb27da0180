// Stands in for FishNet's NetworkConnection: a client connection as the server sees it (or the client's own).
using FishNet.Transporting;

namespace FishNet.Connection
{
    public partial class NetworkConnection
    {
        internal readonly TcpPeer Peer;
        public int ClientId { get; }
        public bool IsActive { get; internal set; }

        internal NetworkConnection(int clientId, TcpPeer peer) { ClientId = clientId; Peer = peer; }

        public void Disconnect(bool immediately) => Peer?.Disconnect(immediately);
    }
}
