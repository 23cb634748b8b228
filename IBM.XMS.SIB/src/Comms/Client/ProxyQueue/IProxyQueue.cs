namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using IBM.XMS.Util;

    /// <summary>
    /// A client-side queue that receives the messages the messaging engine pushes for one
    /// consumer or browser session, identified by its proxy queue id.
    /// </summary>
    interface IProxyQueue
    {
        short Id { get; }
        IConversationHelper ConversationHelper { get; }
        DestinationSessionProxy DestinationSessionProxy { get; }
        void Put(IByteBuffer msgBuffer, short msgBatch, bool lastInBatch);
    }
}
