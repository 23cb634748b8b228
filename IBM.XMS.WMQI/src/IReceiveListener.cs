namespace IBM.XMS.WMQI
{
   using IBM.XMS.Util;
   using IBM.XMS.Core;

   using IBM.XMS.Formats.MFP;

    /// <summary>
    /// Interface to implement for anyone that wants to receive data.
    /// </summary>
    internal interface IReceiveListener
    {
        /// <summary>
        /// Called whenever new data is added to the queue.
        /// </summary>
        void OnNewData(IByteBuffer data, IConversation conversation, object state );
        /// <summary>
        /// Called in place of OnNewData when the connection is lost, with the same conversation and
        /// state.
        /// </summary>
        void OnError(SIConnectionLostException exception,
                     IConversation conversation,
                     object state);
    }
}
