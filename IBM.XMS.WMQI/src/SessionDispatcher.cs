/*
 * Runs one background thread that takes messages from a MessageQueue and hands each to the
 * consumer stored on it. Start launches that thread, at most once, and restarts the queue. Stop
 * stops the queue and then blocks until any dispatch running on another thread has finished. The
 * two sides coordinate through the monitor of messageQueue and the dispatcherThread field. Close
 * marks the dispatcher dead, then closes and drops the queue. Dispose aborts the thread.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
	sealed class SessionDispatcher : IOrderingContext, IDisposable
	{
		private static readonly TraceComponent tc = Tr.Register (typeof (SessionDispatcher),
			"XmsWmqi",
			"IBM.XMS.NLS.CWSWIMessages");

		/// <summary>
		/// Worker thread created by the constructor; Start starts it at most once, and Dispose
		/// aborts it and clears the reference.
		/// </summary>
		private System.Threading.Thread thread;
        private MessageQueue messageQueue;
        /// <summary>
        /// Thread currently inside a consumer's Dispatch call, or null between messages; it is read
        /// and written only under the messageQueue lock so that Stop can wait for it.
        /// </summary>
        private System.Threading.Thread dispatcherThread = null;
        private bool stopped = false;
		/// <summary>
		/// Volatile because Run reads it on the worker thread without taking the lock; once Close
		/// clears it, the loop ends after its current pass.
		/// </summary>
		private volatile bool alive = false;

		public SessionDispatcher (bool enableFlowControl)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SessionDispatcher");

            this.messageQueue = new MessageQueue(1000, enableFlowControl);
            this.alive = true;

            // The thread is created here but not started, so no message is taken until Start is
            // called.
            this.thread = new
                System.Threading.Thread(new System.Threading.ThreadStart(Run));

            if (tc.EntryEnabled) Tr.Exit(tc, "SessionDispatcher");
        }
		
        public bool IsStopped
		{
            get { return stopped; }
		}

    	public MessageQueue MessageQueue
		{
			get { return messageQueue; }
        }

        public void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start");

            lock (messageQueue)
            {
                if (alive)
                {
                    // The IsAlive check keeps a later Start, for example one after Stop, from
                    // starting the same thread a second time, which Thread does not allow.
                    if (!thread.IsAlive)
                    {
                        thread.Start();
                    }
                    stopped = false;
                    messageQueue.Start();
                    // Wakes every thread waiting on the queue's monitor once the queue has been
                    // restarted.
                    System.Threading.Monitor.PulseAll(messageQueue);
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Start");
        }

        public void Close(Exception e, bool appClose)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close");

            alive = false;

			if (messageQueue != null)
			{ 
				messageQueue.Close(e, appClose);
			}
			messageQueue = null;

            if (tc.EntryEnabled) Tr.Exit(tc, "Close");
        }

        public void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop");

            lock (messageQueue)
            {
                if (!stopped)
                {
                    stopped = true;
                    messageQueue.Stop();
                    // Blocks while another thread is dispatching; the check against the current
                    // thread lets a consumer call Stop from inside Dispatch without waiting on
                    // itself.
                    while (dispatcherThread != null && dispatcherThread != System.Threading.Thread.CurrentThread)
                    {
                        try
                        {
                            // Releases the lock while waiting; Run pulses the same monitor after
                            // each dispatch.
                            System.Threading.Monitor.Wait(messageQueue);
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Stop");
        }

        public void Run()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Run");
            }

            while (alive)
            {
				try
				{
                    RTTMessage msg = null;
                    lock (messageQueue)
                    {
                        msg = messageQueue.Dequeue();
                        // A null from Dequeue ends the loop and the thread.
                        if (msg == null)
                        {
                            break;
                        }
                        dispatcherThread = System.Threading.Thread.CurrentThread;
                    }
                    try
                    {
                        try
						{
							msg.consumer.Dispatch(msg);
						}
						catch (Exception e)
						{
							// An exception from a consumer is recorded, and the loop goes on to
							// the next message.
							FFDCFilter.ProcessException(e, "IBM.XMS.WMQI.SessionDispatcher.Run", "XMS_WMQI_7", this);
						}
					}
					finally
					{
                        lock (messageQueue)
                        {
                            // Cleared in finally so that a waiting Stop is released even when
                            // Dispatch throws.
                            dispatcherThread = null;
                            System.Threading.Monitor.PulseAll(messageQueue);
                        }
					}
				}
				catch (Exception)
				{
					// Any other exception, such as one from Dequeue, ends the worker thread.
					break;
				}

			} // end of while (alive) 

            if (tc.EntryEnabled) Tr.Exit(tc, "Run");
		} // end of Run method
		
	
		public void Dispose()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Dispose");

			if (thread != null)
			{
				thread.Abort();
				thread = null;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "Dispose");
		}

	} // end of class SessionDispatcher
} // end of namespace
