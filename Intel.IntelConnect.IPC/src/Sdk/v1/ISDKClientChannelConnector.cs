/*
 * Raises events when a client connects to or leaves the channel.
 */
using Intel.IntelConnect.IpcLibraryBase.v1.Transport;
using System;

namespace Intel.IntelConnect.IPC.Sdk.v1
{
    public interface ISDKClientChannelConnector
    {
        event ConnectEventHandler OnConnect;

        event Action OnDisconnect;
    }
}
