/*
 * Keeps a server-side ordering context in existence while some part of the client uses it. The
 * connected constructor sends a CreateOrderContext request and adopts the id in the reply as the
 * proxy id. IncrementUseCount and DecrementUseCount count users under the instance lock; they
 * close the server context when the count reaches zero and create a new one, with a new id, on the
 * next increment. The id-only constructor just wraps an existing id and makes no server call. A
 * queue can be attached and read back separately from this life cycle.
 */
using System;
using System.Diagnostics;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client
{
	//--------------------------------------------------------------------------
	//  Class        : OrderingContextProxy
	//--------------------------------------------------------------------------
	//  Notes: Proxy provides the details for a Ordering Context for
	//                        a Session
	//--------------------------------------------------------------------------
    internal class OrderingContextProxy : Proxy , IOrderingContext
    {
        private static readonly TraceComponent tc;
        static OrderingContextProxy()
        {
            tc = Tr.Register(typeof(OrderingContextProxy),
               "XmsSibComms",
               "IBM.XMS.NLS.CWSICMessages");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/OrderingContextProxy.cs, netClient, nn200, nn200-L140304 1.11.1.1");
        }

        //----------------------------------------------------------------------
        // Field members.
        //----------------------------------------------------------------------
        // Number of parts of client that are using this ordering context.
        private int useCount_ = 0;
        
        // Is the ordered context dead? (useCount_ == 0).
        private bool dead_;

        // The queue for the dead queue that we are being used to order the delivery of
        // orphaned messages to.
        private IQueue queue;

        //----------------------------------------------------------------------
        // Public methods.
        //----------------------------------------------------------------------
        public OrderingContextProxy(IConversation con, ConnectionProxy cp)
            : base(con, cp)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, ".ctor");
            // A freshly built context exists on the server with a use count of 0 and dead_ false,
            // so the first IncrementUseCount only moves the count to 1 without creating it again.
            Create();
            if (tc.EntryEnabled) Tr.Exit(tc, ".ctor");
        }

        public OrderingContextProxy(int id)
            : base(null, null)
        {
            // Only records the id: the base gets no conversation or connection, no request is
            // sent, and the count starts at 0 with dead_ false.
            SetProxyId((short)id);
        }

        //----------------------------------------------------------------------
        // Property accessors.
        //----------------------------------------------------------------------
        public virtual short Id
        {
            // Create replaces the proxy id each time it runs, so an id read before a close and
            // re-create no longer names the live context afterwards.
            get
            {
                // Just return the JFap channel Proxy ID.
                return this.ProxyId;
            }
        }

        public virtual int UseCount
        {
            get { return useCount_; }
        }

        #region IOrderingContext Members
        //----------------------------------------------------------------------
        // Method: IncrementUseCount
        //----------------------------------------------------------------------
        // Purpose: Increments the number of clients using this ordering context.
        //----------------------------------------------------------------------
        public void IncrementUseCount()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IncrementUseCount");
            // Check, re-create and increment all run under the lock that DecrementUseCount also
            // holds while closing, so an increment cannot land on a context that is halfway
            // through closing.
            lock (this)
            {
                // Example: with count 1, a decrement reaches 0, closes the context and sets dead_;
                // the next increment sees dead_, calls Create for a new context and id, clears
                // dead_ and leaves the count at 1.
                if (dead_)
                {
                    Create();
                    dead_ = false;
                }

                useCount_++;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "Use count is now: " + useCount_);
            if (tc.EntryEnabled) Tr.Exit(tc, "IncrementUseCount");
        }

        //----------------------------------------------------------------------
        // Method: DecrementUseCount
        //----------------------------------------------------------------------
        // Purpose: Decrements the number of clients using this ordering context.
        //----------------------------------------------------------------------
        public void DecrementUseCount()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DecrementUseCount");
            lock (this)
            {
                useCount_--;
                if (tc.DebugEnabled) Tr.Debug(tc, "Use count is now: " + useCount_);
                // Only the step that lands exactly on 0 closes the context; the server round trip
                // happens while the lock is held, so other threads' increments wait for it.
                if (useCount_ == 0)
                {
                    Close();
                    // Close records errors from its completion check through FFDCFilter without
                    // rethrowing, so the context is marked dead even then.
                    dead_ = true;
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "DecrementUseCount");
        }
        #endregion

        //----------------------------------------------------------------------
        // Method: Create
        //----------------------------------------------------------------------
        // Purpose: Create a new ordering context on the server.
        //----------------------------------------------------------------------
        public void Create() 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Create");

            // Two bytes holding only the connection object id; the server picks the new context's
            // id.
            IByteBuffer outByteBuff = GetByteBuffer(
                2);
            outByteBuff.WriteShort((short)ConnectionObjectId);
            outByteBuff.Flip();

            // The exchange sits outside the try below, so its own exceptions reach the caller
            // directly and the finally never touches a reply that was not received.
            ReplyData reply =
                    RequestReplyExchange(outByteBuff, 
                        JFAPSegmentType.CreateOrderContext, 
                        MessagePriority.High,
                        true);

            try
            {
                CheckCommandCompletionStatus(
                    reply,
                    JFAPSegmentType.CreateOrderContextReply);

                // The reply's first short is the new context id; it becomes this proxy's id and is
                // what Close later sends.
                short chid = reply.data.ReadShort();
                
                if (tc.DebugEnabled) Tr.Debug(tc, "Created the order proxy. ID: " + chid);
                SetProxyId(chid);
            }
            catch (SIConnectionLostException ex)
            {
                throw new SIConnectionDroppedException("", ex);
            }
            catch (Exception e)
            {
                // Any other failure, including one from the completion check, is recorded and not
                // rethrown; Create then returns normally and the proxy id keeps its previous
                // value.
                FFDCFilter.ProcessException(
                   e,
                   "IBM.XMS.SIB.Comms.Client.OrderingContextProxy.Create",
                   "XMS_SIBCOMMS_24",
                   this);
            }
            finally
            {
                reply.data.Release();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Create");
        }

        //----------------------------------------------------------------------
        // Method: Close
        //----------------------------------------------------------------------
        // Purpose: Closes the ordering context on the server.
        //----------------------------------------------------------------------
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close");

            // Four bytes: connection object id then the current proxy id, which tells the server
            // which context to close.
            IByteBuffer outByteBuff = GetByteBuffer(
                4);
            outByteBuff.WriteShort((short)ConnectionObjectId);
            outByteBuff.WriteShort(ProxyId);
            outByteBuff.Flip();

            ReplyData reply =
                    RequestReplyExchange(outByteBuff, 
                        JFAPSegmentType.CloseOrderContext,
                        MessagePriority.High,
                        true);

            try
            {
                CheckCommandCompletionStatus(
                    reply,
                    JFAPSegmentType.CloseOrderContextReply);
            }
            catch (SIConnectionLostException ex)
            {
                throw new SIConnectionDroppedException("", ex);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(
                   e,
                   "IBM.XMS.SIB.Comms.Client.OrderingContextProxy.Close",
                   "XMS_SIBCOMMS_25",
                   this);
            }
            finally
            {
                reply.data.Release();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Close");
        }

        //----------------------------------------------------------------------
        // Method: ToString
        //----------------------------------------------------------------------
        // Purpose: Returns a printable version of this class.
        //----------------------------------------------------------------------
        public override string ToString()
        {
            return "CommsOrderContext@" + Convert.ToString(this.GetHashCode(), 16) +
                ". " + "Id: " + ProxyId + ". " + "Use count: " + useCount_ +
                ". " + "Dead: " + dead_;
        }

        /// <summary>
        /// This instance of ordering context proxy is being used to order the
        /// delivery of async messages to the dead queue.
        /// </summary>
        /// <param name="queue">The queue object that the dead queue is using.</param>
        public void AssociateWithQueue(
            IQueue queue)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AssociateWithQueue", queue);

            // Only stored; it is read back through AssociatedQueue and is not sent to the server.
            this.queue = queue;

            if (tc.EntryEnabled) Tr.Exit(tc, "AssociateWithQueue");
        } 

        //----------------------------------------------------------------------
        // Method: AssociatedQueue
        //----------------------------------------------------------------------
        // Purpose: Returns the queue being used to order messages delivered
        //          to the dead queue.
        //----------------------------------------------------------------------
                public IQueue AssociatedQueue
        {
            get 
            {
                return queue;
            }
        }
    }
}
