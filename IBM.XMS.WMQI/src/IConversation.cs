namespace IBM.XMS.WMQI
{
  using System;

  using IBM.XMS.Core;
  using IBM.XMS.Util;
  using IBM.XMS.Comms;

    /// <summary>
    /// A single RTT conversation
    /// </summary>
    internal interface IConversation : IDisposable
    {
        /// <summary>
        /// An initiating conversation needs to be activated before
        /// we can receive reply messages to it.
        /// </summary>
        void Activate();

        /// <summary>
        /// This method encapasualtes each request reply conversation with
        /// the server.
        /// </summary>
        void Close();

        //Send data to RTT.
        void Send(IByteBuffer data);

        // Receive data from RTT.
        int Receive(IByteBuffer data,int offset, int len);

        // Exchange data with RTT.
        int RequestReplyExchange(IByteBuffer data,IByteBuffer reply);

    }
}
