namespace Intel.IntelConnect.IPC.Channel
{
    /// <summary>
    /// Exposes the identity of the process on the other end of the pipe.
    /// </summary>
    public interface ISecurity
    {
        /// <summary>
        /// Get connected process pid.
        /// </summary>
        /// <returns>Returns pid of the client process connected to the file</returns>
        /// <exception cref="System.Exception">If pipe is not connected </exception>
        int GetConnectedProcessId();
    }
}
