/*
 * Test helper that accepts the TCP connections a channel under test opens, then sends or receives
 * on them through a channel that a subclass builds. Listen binds a listener and queues one
 * asynchronous accept per required socket. Each accept callback stores its socket in the next slot
 * under a lock, and the callback that fills the last slot builds the channel and raises
 * allCommunicationReceived. Send, Receive, BeginSend and BeginReceive spin until that flag is
 * raised before touching the channel. Transferred and CaughtException poll for a completion flag
 * set by worker threads, and when nothing completes they create an AssertionException naming the
 * stage that was not reached.
 */
using System;

using NUnit.Framework;

using System.Threading;

namespace IBM.XMS.Comms.Channels.Test
{ 
    /// Class used to receive and send data over TCP sockets,
    /// which was initiated from a remote socket
    internal abstract class InboundChannelInvoker
    {

        #region Abstract Methods
        /// <summary>
        /// Receives the array filled by the accept callbacks, with all NumSocketsRequired slots
        /// set, and must assign channel.
        /// </summary>
        protected abstract void CreateInboundChannel(ISocket[] sockets);
        /// <summary>
        /// Read in the constructor to size sockets, so its value must not depend on state set in a
        /// derived constructor body.
        /// </summary>
        public abstract int NumSocketsRequired { get;}
        #endregion

        #region Fields
        private int port;
        private Exception exception;
        /// <summary>
        /// Set by the accept callback and by the transmission threads, and polled across threads,
        /// hence volatile.
        /// </summary>
        private volatile bool someCommunicationReceived;
        private volatile bool allCommunicationReceived;
        private volatile bool completed;

        private ISocket listener;
        private volatile ISocket[] sockets;
        /// <summary>
        /// Next free slot in sockets, advanced only under lock(this).
        /// </summary>
        private volatile int socketIndex;

        private byte[] _buffer;
        private int _offset;
        private int _count;

        /// <summary>
        /// Shared by every transmission thread of this invoker; the last one to finish sets the
        /// value.
        /// </summary>
        private int transferred;

        protected IChannel channel;

        private AsyncCallback callback = new AsyncCallback(TransmissionCompleted);
        #endregion

        #region Constructors
        /// <summary>
        /// The socket array size fixes how many accepts Listen queues and how many connections must
        /// arrive before the channel is built.
        /// </summary>
        protected InboundChannelInvoker(int portNum)
        {
            port = portNum;
            exception = null;
            sockets = new ISocket[NumSocketsRequired];
        }
        #endregion

        #region Method Used to Initialise the Listener
        ///Method used to bind the listener to <code>endPoint</code> and start listening
        private void Bind(System.Net.IPEndPoint endPoint)
        {
            // Creates the listening socket and starts accepting on endPoint.
            listener = CreateSocket(endPoint);
            listener.Bind(endPoint);
            listener.Blocking = true;
            listener.Listen(-1);
        }

        public void Listen(System.Net.IPEndPoint endPoint)
        {
            Bind(endPoint);
            // One pending accept per required socket, so AcceptCommunication runs at most
            // NumSocketsRequired times and socketIndex stays inside the array.
            for (int i = 0; i < NumSocketsRequired; i++)
            {
                ListenOnSocket();
            }
        }

        private void ListenOnSocket()
        {
            listener.BeginAccept(new AsyncCallback(AcceptCommunication), listener);
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Subclasses can override this to supply a different socket; the default is a TCP stream
        /// socket from SocketFactory.
        /// </summary>
        protected virtual ISocket CreateSocket(System.Net.IPEndPoint endPoint)
        {
            return SocketFactory.CreateSocket(System.Net.Sockets.AddressFamily.Unspecified,
                            System.Net.Sockets.SocketType.Stream,
                            System.Net.Sockets.ProtocolType.Tcp);
        }
        #endregion

        /// Method used to accept an incoming connection
        public void AcceptCommunication(IAsyncResult result)
        {
            try
            {
                // Set before EndAccept, so a failed accept still counts as some communication, and
                // the reported error is the stored exception.
                someCommunicationReceived = true;
                // The state is the listener passed by ListenOnSocket.
                listener = (ISocket)result.AsyncState;
                ISocket soc = listener.EndAccept(result);
                bool last;
                lock (this)
                {
                    sockets[socketIndex] = soc;
                    socketIndex++;
                    last = (socketIndex == NumSocketsRequired);
                }
                Assert.IsNotNull(soc, "The accepted socket is null");
                // The count is taken inside the lock, so only the callback that filled the last
                // slot creates the channel.
                if (last)
                {
                    CreateInboundChannel(sockets);
                    allCommunicationReceived = true;
                }
                
            }
            catch (Exception e)
            {
                // The error is kept for CaughtException and WaitUntilFinished.
                // allCommunicationReceived then stays false, and callers that spin on it wait.
                lock (this)
                {
                    exception = e;
                }
            }
        }

        /// <summary>
        /// Waits up to TIMEOUTTIME for a transfer to complete before returning, so the result may
        /// be an AssertionException made by WaitUntilFinished.
        /// </summary>
        public Exception CaughtException
        {
            get
            {
                WaitUntilFinished();
                return exception;
            }
        }

        public int Transferred
        {
            get
            {
                WaitUntilFinished();
                return transferred;
            }
        }

        /// <summary>
        /// Starts a thread that waits for all connections and then calls the channel's Send. The
        /// caller joins the returned thread to know when it ends.
        /// </summary>
        public Thread Send(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _offset = offset;
            _count = count;
            TransmissionThread clientThread = new TransmissionThread(this, buffer, offset, count);
            Thread thread = new Thread(new ThreadStart(clientThread.AsyncSend));
            thread.Start();
            return thread;
        }

        public Thread Receive(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _offset = offset;
            _count = count;
            TransmissionThread clientThread = new TransmissionThread(this, buffer, offset, count);
            Thread thread = new Thread(new ThreadStart(clientThread.AsyncReceive));
            thread.Start();
            return thread;
        }

        public void Dispose()
        {
            // Slots whose connection never arrived are still null and are skipped.
            foreach (ISocket soc in sockets) 
            { 
                if (soc != null)
                {
                    soc.Dispose(); 
                }
            }
        }

        private void WaitUntilFinished()
        {
            DateTime start = DateTime.Now;
            // 2000 ms times 10000 ticks per ms gives a 2-second TimeSpan, so waitTime.Seconds in
            // the messages below is 2.
            TimeSpan waitTime = new TimeSpan((long)ChannelTest.TIMEOUTTIME * ChannelTest.HUNDREDNSPERMS);
            // The poll runs outside the lock, so accept callbacks can store their sockets and
            // errors meanwhile.
            while (!completed && DateTime.Now - start < waitTime)
            {
                Thread.Sleep(50);
            }
            // Only the first problem is recorded, because each branch checks that exception is
            // still null. A caught error wins, then "no connection", then "too few sockets", then
            // "never completed".
            lock (this)
            {
                if (!someCommunicationReceived && exception == null)
                {
                    exception = new AssertionException("No communication was received by the HTTP listener, even though it waited " + waitTime.Seconds + " seconds.");
                }
                if (!allCommunicationReceived)
                {
                    if (exception == null)
                    {
                        exception = new AssertionException("Communication was received on too few sockets by the HTTP listener, even though it waited " + waitTime.Seconds + " seconds.");
                    }
                }
                else
                    if (!completed && exception == null)
                    {
                        exception = new AssertionException("Some sort of communication was received   "
                            + " by the HTTP   "
                            + " listener, but the"
                            + " test did not have   "
                            + " time to   "
                            + " decide if it was"
                            + " valid.   "
                            + " It may be that the"
                            + " communication never"
                            + " terminated."
                            + " (The test waited "
                            + waitTime.Seconds
                            + " seconds.)");
                    }
                
            }
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _offset = offset;
            _count = count;
            // Spins until the last accept has built channel, because channel is null before then.
            do { } while (!allCommunicationReceived);
            return channel.BeginReceive(_buffer, _offset, _count, callback, this);
        }

        public void Close()
        {
            channel.Close();
        }
        public int EndSend(IAsyncResult asyncResult)
        {
            return channel.EndSend(asyncResult);
        }
        public void Restart()
        {
            channel.Restart();
        }
        public IAsyncResult BeginSend(byte[] buffer, int offset, int count)
        {
            _buffer = buffer;
            _offset = offset;
            _count = count;
            // Same wait as BeginReceive. The completion callback does nothing with the result, so
            // callers use the wait handle and EndSend.
            do { } while (!allCommunicationReceived);

            return channel.BeginSend(_buffer, _offset, _count, callback, this);
        }

        public int EndReceive(IAsyncResult asyncResult)
        {
            return channel.EndReceive(asyncResult);
        }

        public static void TransmissionCompleted(IAsyncResult result)
        {
            InboundChannelInvoker buffer = (InboundChannelInvoker)result.AsyncState;
        }

        /// <summary>
        /// Carries its own copy of the buffer arguments, so concurrent Send or Receive calls on one
        /// invoker do not overwrite each other's slice. It reports through the invoker's shared
        /// fields.
        /// </summary>
        private class TransmissionThread
        {
            private byte[] _buffer;
            private int _offset;
            private int _count;
            private InboundChannelInvoker _invoker;

            internal TransmissionThread(InboundChannelInvoker invoker, byte[] buffer, int offset, int count)
            {
                _invoker = invoker;
                _buffer = buffer;
                _offset = offset;
                _count = count;
            }

            internal void AsyncSend()
            {
                // Spins until the channel exists. completed is set only on success, so a failure
                // leaves Transferred waiting the full timeout and the stored exception gets
                // reported.
                do { } while (!_invoker.allCommunicationReceived);
                try
                {
                    _invoker.transferred = _invoker.channel.Send(_buffer, _offset, _count);
                    _invoker.completed = true;
                }
                catch (Exception e)
                {
                    _invoker.exception = e;
                }
            }

            internal void AsyncReceive()
            {
                // Same wait and reporting as AsyncSend, with the received bytes written into the
                // caller's buffer.
                do { } while (!_invoker.allCommunicationReceived);
                try
                {
                    _invoker.transferred = _invoker.channel.Receive(_buffer, _offset, _count);
                    _invoker.completed = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("grrr" + e);
                    _invoker.exception = e;
                }
            }
        }
    }
}
