namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    /// <summary>
    /// Kind of queue behind an asynch consumer proxy queue.
    /// </summary>
    internal enum ProxyQueueType
    {
        Asynch,
        Ordered,
        ReadAhead
    }
}
