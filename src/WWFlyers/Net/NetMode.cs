namespace WWFlyers.Net
{
    /// What this machine is on the network: alone, hosting and playing, a client, or an unattended server.
    public enum NetMode { Offline = 0, Host = 1, Client = 2, Dedicated = 3 }
}
