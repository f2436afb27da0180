// Stands in for FishNet's NetworkManager: holds the server and client sides and runs their received messages on the main thread.
using System;
using System.Collections.Concurrent;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet.Managing
{
    public partial class NetworkManager : MonoBehaviour
    {
        public ServerManager ServerManager { get; } = new ServerManager();
        public ClientManager ClientManager { get; } = new ClientManager();
        public bool IsClientStarted => ClientManager.Started;

        void Update()
        {
            Drain(ServerManager.Inbox);
            Drain(ClientManager.Inbox);
        }

        void OnDestroy()
        {
            ClientManager.StopConnection();
            ServerManager.StopConnection(false);
        }

        // Only what was queued before this frame, so a flood cannot hold the frame.
        static void Drain(ConcurrentQueue<Action> inbox)
        {
            for (int n = inbox.Count; n > 0 && inbox.TryDequeue(out Action work); n--)
            {
                try { work(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
