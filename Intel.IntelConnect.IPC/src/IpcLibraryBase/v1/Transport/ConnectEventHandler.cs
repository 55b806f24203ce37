namespace Intel.IntelConnect.IpcLibraryBase.v1.Transport
{
    /// <summary>
    /// Handles a client connecting to a channel.
    /// </summary>
    /// <param name="connection">The client's connection.</param>
    public delegate void ConnectEventHandler(object connection);
}
