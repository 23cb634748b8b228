/*
 * Drives the SendQueue of one connection, sending packets on the application thread that submitted
 * a request or on thread-pool threads. AsyncSendHandler queues a request and sends up to three
 * packets on the caller's thread. The rest are picked up by a shared timer, which every 100 ms
 * walks a static list of live senders and queues a work item for each one that has work and is
 * idle; that work item sends until the queue is empty or the sender is suspended. sendLock_ and
 * sending_, both changed with Interlocked, let at most one thread send for each sender. After a
 * terminating packet the sender marks itself terminated and leaves the list, and the timer stops
 * when the list becomes empty.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using IBM.XMS;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.JFAP.Packets;

namespace IBM.XMS.SIB.JFAP
{
    internal class Sender_Interlocked : ISender
    {
        /// <summary>
        /// The request priority is used directly as the queue index, so it must be below 16.
        /// </summary>
        private SendQueue queue_ = new SendQueue(16);
        /// <summary>
        /// Shared by every packet this sender sends, on whichever thread sends it.
        /// </summary>
        private PacketNumberGenerator pktNumGen = new PacketNumberGenerator();

        private const int WATCHDOG_TIME_DUETIME = 100;
        private const int WATCHDOG_TIMER_PERIOD = 100;
        /// <summary>
        /// The cap applies only on application threads; worker threads have no cap.
        /// </summary>
        private const int MAX_SENDS_PER_USER_THREAD = 3;
        static TraceComponent tc = Tr.Register(typeof(Sender_Interlocked), "XmsSibJFAP", "IBM.XMS.NLS.CWSIJMessages");

        private static Timer checkSendersWatchdogTimer_ = null;
        private static TimerCallback checkSendersTimerCallback_ = new TimerCallback(CheckSendersTimerHandler);
        private static WaitCallback resumeCallback_ = new WaitCallback(ResumeWorkerFunc);
        private static WaitCallback tryDriveQueuedSendsCallback_ = new WaitCallback(TryDriveQueuedSendsHandler);

        /// <summary>
        /// Head of a doubly linked list through next_ and prev_, read and changed only under
        /// lock(typeof(Sender_Interlocked)).
        /// </summary>
        private static Sender_Interlocked activeSenderList_ = null;
        private Sender_Interlocked next_;
        private Sender_Interlocked prev_;

        private IoCompletionCallback sendCompleteCallback_;
        private IoCompletionCallback sendCompleteClientCallback_;
        
        /// <summary>
        /// These are 0/1 flags: suspended_ stops sending, sending_ marks a thread inside
        /// DriveQueuedSends, and sendLock_ is the gate that TryToDriveQueuedSends takes.
        /// </summary>
        private int suspended_ = 0;
        private int sending_ = 0;
        private int sendLock_ = 0;
        private int numSendsOutstanding_ = 0;

        private IConnection conn_ = null;
        private bool terminated_ = false;
        private bool workItemQueued_;

        /// <summary>
        /// Adding the first sender starts the watchdog, which fires after 100 ms and then every 100
        /// ms.
        /// </summary>
        private static void AddToActiveSenderList(Sender_Interlocked sender)
        {
            lock(typeof(Sender_Interlocked))
            {
                bool first = (activeSenderList_ == null) ? true : false;
                
                sender.next_ = activeSenderList_;
                activeSenderList_ = sender;
                
                if (sender.next_ != null)
                {
                    sender.next_.prev_ = sender;
                }
                
                if (first)
                {
                    checkSendersWatchdogTimer_.Change(WATCHDOG_TIME_DUETIME, WATCHDOG_TIMER_PERIOD);
                }
            }
        }

        /// <summary>
        /// Removing the head needs no prev_ update; any other node is unlinked through its prev_.
        /// The timer is stopped when no sender is left.
        /// </summary>
        private static void RemoveFromActiveSenderList(Sender_Interlocked sender)
        {
            lock(typeof(Sender_Interlocked))
            {
                
                if (activeSenderList_ == sender)
                {
                    activeSenderList_ = sender.next_;
                    if (sender.next_ != null)
                    {
                        sender.next_.prev_ = null;
                    }
                }
                else
                {
                    sender.prev_.next_ = sender.next_;
                    if (sender.next_ != null)
                    {
                        sender.next_.prev_ = sender.prev_;
                    }
                }
                
                if (activeSenderList_ == null)
                {
                    checkSendersWatchdogTimer_.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        static Sender_Interlocked() // static constructor
        {
            activeSenderList_ = null;
            // The timer is created disabled; AddToActiveSenderList starts it.
            checkSendersWatchdogTimer_ = new Timer(checkSendersTimerCallback_, null, Timeout.Infinite, 0);
        }

        public Sender_Interlocked(IConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException("conn");
            }
            
            sendCompleteCallback_ = new IoCompletionCallback(AsyncSendComplete);
            
            conn_ = conn;
            
            AddToActiveSenderList(this);
        }

        /// <summary>
        /// Runs on a thread-pool thread after Suspend is set to false. It waits until no thread is
        /// inside DriveQueuedSends, clears suspended_ and then drives sends with no cap. It returns
        /// at once if suspended_ is already 0, and it spins in blocks of 1000 checks with Sleep(0)
        /// between blocks.
        /// </summary>
        private static void ResumeWorkerFunc(Object state)
        {
            Sender_Interlocked me = (Sender_Interlocked)state;

            while (true)
            {
                for (int i = 0; i < 1000; i++)
                {
                    if (Interlocked.CompareExchange(ref me.suspended_, 1, 1) == 1)
                    {
                        // The compare-exchange from 1 to 0 lets only one resume worker go on when
                        // several were queued.
                        if ((Interlocked.CompareExchange(ref me.sending_, 0, 0) == 0) && (Interlocked.CompareExchange(ref me.suspended_, 0, 1) == 1))
                        {
                            me.TryToDriveQueuedSends(true);
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Returns the number of packets sent. On an application thread it stops after
        /// MAX_SENDS_PER_USER_THREAD; for example, four queued packets leave one for the timer's
        /// worker. It also stops on suspension or when the queue is empty.
        /// </summary>
        private int DriveQueuedSends(bool calledOnWorkerThread)
        {
            if (Interlocked.CompareExchange(ref sending_, 1, 0) == 1)
            {
                return 0;
            }

            if (terminated_)
            {
                Interlocked.Exchange(ref sending_, 0);
                Interlocked.Exchange(ref sendLock_, 0);
                return 0;
            }

            try
            {
                int i = 0;

                while ((calledOnWorkerThread == true) || ((calledOnWorkerThread == false) && (i < MAX_SENDS_PER_USER_THREAD)))
                {
                    if (Interlocked.CompareExchange(ref suspended_, 1, 1) == 1)
                    {
                        break;
                    }
                    
                    SendPacket packet = queue_.Dequeue();
                    
                    if (packet == null)
                    {
                        break;
                    }

                    // Read before the send, so the flag is known even if Send throws.
                    bool term = false;
                    
                    try
                    {
                        term = packet.Terminate;
                        
                        packet.Send(conn_, pktNumGen);
                        
                        i++;
                    }
                    catch (Exception ex)
                    {
                        FFDCFilter.ProcessException(ex, "IBM.XMS.SIB.JFAP.Sender_Interlocked.DriveQueuedSends", "XMS_JFAP_39", this);
                        
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Sender_Interlocked::DriveQueuedSends() : exception occurred " + ex.ToString());
                        }
       
                    }

                    // Sending goes on after the terminating packet; later calls return at once
                    // because terminated_ is now set.
                    if (term)
                    {
                        terminated_ = true;
                        RemoveFromActiveSenderList(this);
                    }
                }

                return i;
            }
            finally
            {
                // Both flags are cleared so that the next TryToDriveQueuedSends can enter.
                Interlocked.Exchange(ref sending_, 0);
                Interlocked.Exchange(ref sendLock_, 0);
            }
        }

        /// <summary>
        /// Only the thread that moves sendLock_ from 0 to 1 drives sends. Others get 0 at once and
        /// leave their packets to that thread or to the timer.
        /// </summary>
        private int TryToDriveQueuedSends(bool calledOnWorkerThread)
        {
            int j = 0;
            int i = (Interlocked.CompareExchange(ref sendLock_, 1, 0) == 0) ? 1 : 0;

            if (i == 1)
            {
                j = DriveQueuedSends(calledOnWorkerThread);
            }

            return j;
        }

        #region ISender Members

        public bool Suspend                // Sender_Interlocked
        {
            get
            {
                return ((suspended_ == 1) ? true : false);
            }

            set
            {
                if (value)
                {
                    Interlocked.Exchange(ref suspended_, 1);
                }
                else
                {
                    // The resume is handed to a worker, so the caller does not wait for a running
                    // drive to finish.
                    ThreadPool.QueueUserWorkItem(resumeCallback_, this);
                }
            }
        }

        public SendQueue Queue              // Sender_Interlocked
        {
            get { return queue_;}
        }

        public int OutstandingSendCount     // Sender_Interlocked
        {

            get {return numSendsOutstanding_; }
            
        }

        public IoCompletionCallback SendCompleteCallback
        {
            get 
            {
               return (sendCompleteClientCallback_);
            }
            set
            {
                sendCompleteClientCallback_ = value;
            }
        }
        

        /// <summary>
        /// The outstanding count is raised before the request is queued; AsyncSendComplete lowers
        /// it when the whole request completes.
        /// </summary>
        public void AsyncSendHandler(SendRequest request)  //ApplicationThread
        {
            request.RequestCompleteHandler = sendCompleteCallback_;
            Interlocked.Increment(ref numSendsOutstanding_);
            queue_.Enqueue((int)request.Priority, request);
            TryToDriveQueuedSends(false);
        }

        private void AsyncSendComplete(int bytesTransferred, System.Exception ex, object state)
        {
            Interlocked.Decrement(ref numSendsOutstanding_);
            // Copied to a local so that a concurrent change of the callback cannot make it null
            // between the check and the call.
            IoCompletionCallback cb = sendCompleteClientCallback_;
            
            if (cb != null)
            {
                cb(bytesTransferred, ex, state);
            }
            
        }

        /// <summary>
        /// Called by the timer for each sender. It queues a worker drive only when the sender is
        /// live, not suspended, has queued work, has no work item pending and no thread holds the
        /// send lock.
        /// </summary>
        private void KickStartQueuedSends() // Sender_Interlocked
        {
            if (!terminated_ && suspended_ == 0 && !workItemQueued_  && !queue_.Empty && (sendLock_ == 0)) 
            {
                workItemQueued_ = true;
                ThreadPool.UnsafeQueueUserWorkItem(tryDriveQueuedSendsCallback_, this);
            }
        }

        private static void TryDriveQueuedSendsHandler(object state)
        {
            if (state != null)
            {
                Sender_Interlocked me = (Sender_Interlocked)state;

                me.TryToDriveQueuedSends(true);
                // Cleared only after the drive returns, so the timer does not queue another drive
                // while this one runs.
                me.workItemQueued_ = false;
            }
        }

        private static void CheckSendersTimerHandler(object state)
        {
            lock(typeof(Sender_Interlocked))
            {
                Sender_Interlocked sender = activeSenderList_;
            
                while (sender != null)
                {
                    sender.KickStartQueuedSends();
                    sender = sender.next_;
                }
            }
        }
        #endregion
   }
}
