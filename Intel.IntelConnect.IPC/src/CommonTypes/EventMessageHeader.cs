namespace Intel.IntelConnect.IPC.CommonTypes
{
    /// <summary>
    /// Base of every event message that a monitor or a plug-in dispatches to its clients.
    /// </summary>
    public abstract class EventMessageHeader
    {
        /// <summary>
        /// The topic is fixed at construction, so each derived event type sets its topic once.
        /// </summary>
        protected EventMessageHeader(string topic)
        {
            Topic = topic;
        }

        /// <summary>
        /// Topic the clients register for.
        /// </summary>
        public string Topic { get; }
    }
}
