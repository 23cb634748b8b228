using System;
using System.Threading;

using IBM.XMS.Comms;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// Creates a communication channel which can be used to send
    /// and receive data to a particular remote host and port number.
    /// Creates a thread which blocks waiting for incoming data.
    /// When the data is received by the thread, it is passed to an
    /// object implementing the IReceiveListener interface.
    ///
    /// Supports the IConversation interface.
    /// </summary>
    internal class ConversationImpl : IConversation
    {
        private static readonly TraceComponent tc
            = Tr.Register(
                typeof(ConversationImpl), 
                "XmsWmqi", 
                "IBM.XMS.NLS.CWSWIMessages");

        private IChannel channel;
        private IConnection connection;
        private bool isClosed;
        private Thread listenerThread;
        private IReceiveListener receiveListener;
        private SegmentReader segmentReader;

        /// <summary>
        /// Constructs an IConversation instance.
        /// </summary>
        internal ConversationImpl(
            ConnectionProperties connProps,
            IReceiveListener receiveListener,
            BaseConfig baseConfig)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ConversationImpl");

            // Create the target - the remote host and port number
            ConnectionTarget target =
                new ConnectionTarget(
                (System.Net.IPEndPoint)connProps.EndPoint,
                connProps.Transport);

            // Create a new outbound channel
            channel = ChannelFactory.CreateOutboundChannel(
                target, connProps.LocalAddress);

            // Create a new conversation
            connection = ConnectionFactory.NewConnection(channel);

            // Create a segment reader
            segmentReader = new SegmentReader(
                this,
                baseConfig.maxMessageSize + baseConfig.messageSizeExtraAllowance);

            // Save the receive listener
            this.receiveListener = receiveListener;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ConversationImpl");
        } //constructor

        /// <summary>
        /// Starts the thread which listens for incoming messages.
        /// </summary>
        public void Activate()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Activate");

            // Start a thread which waits for incoming messages
            listenerThread = new Thread(new ThreadStart(this.MessageListener));
            listenerThread.Start();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Activate");
        } // Activate

        /// <summary>
        /// Close the conversation.  This terminates the connection too.
        /// Stop the message listener thread.
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close");

            lock (this)
            {
                // Don't do if closed already
                if (!isClosed)
                {
                    // Close communications channel
                    // This closes the connection too
                    channel.Close();

                    // Interrupt the listener thread
                    Thread thread = listenerThread;
                    if (thread != null)
                    {
                        // Aborting raises ThreadAbortException in the listener, which
                        // MessageListener treats as a normal exit and does not report as an error.
                        thread.Abort();
                    }

                    isClosed = true;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close");
        }

        public void Send(IByteBuffer data)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Send");

            if (tc.DebugEnabled)
            {
                Tr.Bytes(
                    null,
                    data.ByteArray,
                    data.Position,
                    data.NumberRemaining,
                    "Send");
            }

            // Send the data
            connection.Send(data);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Send");
        } // Send

        /// <summary>
        /// Performs a call-reply transfer over the communication channel.
        /// The data is first sent, and then reply list is filled.
        /// </summary>
        public int RequestReplyExchange(IByteBuffer data, IByteBuffer reply)
        {
            // Send the data
            Send(data);

            // Receive the reply
            return Receive(reply, reply.Position, reply.NumberRemaining);
        }

        public int Receive(IByteBuffer data, int offset, int len)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Receive");

            // The read is limited to the range from offset to offset plus len. For example, offset
            // 4 and len 10 allow bytes 4 to 13.
            data.Position = offset;
            data.Limit = offset + len;

            int retVal = connection.Receive(data);

            // Position the buffer at the front of the returned data
            data.Position = offset;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Receive", new Object[] { retVal });

            return retVal;
        }//Receive

        public void Dispose(bool disposing)
        {
            // call close() in dispose(boolean)
            Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This runs in its own thread.  It waits for incoming
        /// messages and passes each one to the receive listener.
        /// </summary>
        private void MessageListener()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MessageListener");

            while (true)
            {
                try
                {
                    IByteBuffer data = segmentReader.Get();
                    receiveListener.OnNewData(data, this, null);
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    if (tc.EventEnabled)
                    {
                        Tr.Exception(tc, e);
                    }

                    // Any failure other than an abort is reported to the listener as a lost
                    // connection, and the thread then ends, so no further data is read.
                    listenerThread = null;
                    receiveListener.OnError(new SIConnectionLostException(e), this, null);
                    break;
                } // catch
            } // while

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MessageListener");
        } //messageListener
    }  // class ConversationImpl
}
