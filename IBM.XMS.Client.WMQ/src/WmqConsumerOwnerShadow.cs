using System;
using System.Collections;


using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Shadow class for WmqConsumerOwner.  Contains the underlying methods and data for
    /// the OwnerShadow class.  Is used as a container for housekeeping MQ operations and metadata
    /// </summary>
    internal class WmqConsumerOwnerShadow
	{	
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqConsumerOwnerShadow),
        "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

	    //Counter to indicate how many active async consumers are
	    private int numAsyncConsumers;		

	    //Variable to indicate whether or not async service is running 
	    private bool asyncRunning;					

	    //Variable that indicates whether or not this service has been 
	    //stopped or is in fact still running.		    
	    private bool started;

		//Variable to signify an async stop is running but has not completed
		private bool asyncStopping;

		// Save the Qmgr name for XMST reporting
		private string queueManagerName;

        // Used for housekeeping operations
	    private NmqiEnvironment environment = null;
        private Hconn hconn                 = null;
        private NmqiMQ mq                   = null;
		/// <summary>
		/// Keyed by QueueCacheKey and mapping to the cached Phobj; queueCacheUsage maps that Phobj
		/// back to a usage entry. The two tables must always hold matching pairs, so every add and
		/// remove touches both.
		/// </summary>
		private Hashtable queueCache		= null;
		private Hashtable queueCacheUsage	= null;
		/// <summary>
		/// Only changed by the increment and decrement methods; nothing here checks its range, so
		/// unbalanced calls can drive it below zero.
		/// </summary>
		private int closeCounter			= 0;
		private readonly object hconnLock	= new object();

		// list containing all the exisiting active durable subscription names
		private static ArrayList subscriptionNames = ArrayList.Synchronized(new ArrayList());

        /// <summary>
        /// Constructor to help create instance of WmqConsumerOwnerShadow
        /// </summary>
        /// <param name="helper">Object containing housekeeping operations</param>
	    public WmqConsumerOwnerShadow(WmqConsumerOwner helper, String qmname)
	    {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqConsumerOwnerShadow_ctor(WmqConsumerOwner,String)", helper, qmname);

			// Environment, connection handle and MQ entry point are taken from the owner once;
			// every MQCTL call below runs on these.
			this.environment = helper.NmqiEnvironment;
            this.hconn = helper.Hconn;
            this.mq    = helper.NmqiMQ;
			queueManagerName = qmname;

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqConsumerOwnerShadow_ctor(WmqConsumerOwner,String)", helper, qmname);
        } // WmqConsumerOwnerShadow(WmqConsumerOwner, String)	


	    public void AddAsyncConsumer()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "AddAsynConsumer()");
	        
	        // The count rises before the service check so that the first consumer on a started
	        // connection triggers MQOP_START.
	        numAsyncConsumers++;
	        
            ControlAsyncService();
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "AddAsynConsumer()");
	    } // AddAsyncConsumer()
		
		public void AddQueueToCache(Phobj phobj,string qmgrName ,string queueName, string selector, int options)
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "AddQueueToCache(Phobj, String, String, String, int)");
			try
			{
				if (queueCache == null)
				{
					queueCache = new Hashtable();
				}
				if (queueCacheUsage == null)
				{
					queueCacheUsage = new Hashtable();
				}
				QueueCacheKey key = new QueueCacheKey(qmgrName,queueName,selector, options);
				// A key already cached, or a Phobj already tracked under another key, would break
				// the one-to-one pairing of the two tables, so both are rejected.
				if (queueCache.ContainsKey(key) || queueCacheUsage.ContainsKey(phobj))
				{
					// We should not be putting an object in the cache if it is already there.
					// We will throw an exception to warn that something strange is happening.
					throw XMSErrUtils.NewException(typeof(ArgumentException),
						"EXCEPTION_RECEIVED_CWSMQ0006", new object[]{"WmqConsumerOwnerShadow","AddQueueToCache(Phobj,String,String,in)"}, null, null);
				}

				queueCache.Add(key,phobj);
				// A new usage entry begins at a count of 1, standing for the caller that opened
				// the handle.
				queueCacheUsage.Add(phobj,new QueueCacheUsageEntry(key));

				return;
			}
			finally
			{
	        	if (tc.EntryEnabled) Tr.Exit(tc, "AddQueueToCache(Phobj, String, String, String, int)");
			}
		}

        /// <summary>
        /// Method to control starting and stopping async service
        /// </summary>
        private void ControlAsyncService()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "ControlAsyncService()");
	        
	        if (tc.DebugEnabled) Tr.Info(tc, "ControlAsyncService(), asyncRunning="+asyncRunning+" started="+started+" numAsyncConsumers="+numAsyncConsumers);
	        
	        try
	        {
				// While a stop is in progress, control falls to the start branch, whose own test
				// only passes when started is true and consumers remain.
				if ((asyncRunning) && (!asyncStopping))
	            {//If async service is running check whether we need to stop it
					// Stop when the connection is stopped or no consumers are left, e.g. when the
					// count falls from 1 to 0 after a remove.
					if ((!started) || (numAsyncConsumers <= 0))
	                {
					    // Avoid entering this code multiple times. asycnStopping acts as a lock around
                        // this method
						asyncStopping = true;

						// MQCTL Stop all async
	                    int compCode;
	                    int reason;
	                    MQCTLO mqctlo = environment.NewMQCTLO();
                        mq.MQCTL(hconn, CMQC.MQOP_STOP, mqctlo, out compCode, out reason);

                        // An error occurs if the client was unable to stop the async scheduler
	                    if (reason != CMQC.MQRC_NONE)
	                    {			
							// Cleared before throwing so that a failed stop does not leave later
							// calls believing a stop is still under way; asyncRunning stays true.
							asyncStopping = false;
							
							Hashtable data = new Hashtable();
							data.Add("Reason", reason);
							data.Add("Compcode", compCode);
							data.Add("Queuemanager Name",queueManagerName);
							data.Add("Hconn",hconn);
							if (WmqReason.IsImpossibleReason(compCode,reason))
							{
								FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()","XN008009", null, new object[]{data});
							}

							// Get the MQException or the XMSException
							MQException mqException = null;
							// The environment's last exception, when present, becomes the cause of
							// the MQException so the underlying error is kept.
							if (environment.LastException != null)
							{
								mqException = new MQException(compCode,reason,environment.LastException);
							}
							else
							{
								mqException = new MQException(compCode,reason);
							}
							XMSException xmse =  (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[]{"MQCTL"}, null, null);
							xmse.LinkedException = mqException;
							
							if (tc.DebugEnabled) Tr.Exception(tc, xmse);
							
							throw xmse;
						}

		                // numAsyncConsumer is not allowed to go negative
                        // if it is log it so we can debug it with support
                        if (numAsyncConsumers < 0)
                        {
                            Hashtable data = new Hashtable();
                            data.Add("numAsyncConsumers", numAsyncConsumers);
                            data.Add("queuemanager", queueManagerName);
                            FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()", "XN00N002", null, new object[] { data });
                        }

						asyncRunning = false;
						asyncStopping = false;
	                }
	            }
	            else
	            {   //Start the async service
					// Needs both conditions: consumers added before Start are only started when
					// Start runs, and Start with zero consumers starts nothing.
					if ((started) && (numAsyncConsumers > 0))
	                {	                    
	                    int compCode;
	                    int reason;
	                    MQCTLO mqctlo = environment.NewMQCTLO();
                        mq.MQCTL(hconn, CMQC.MQOP_START, mqctlo, out compCode, out reason);
	                    if (reason != CMQC.MQRC_NONE)
	                    {							
							Hashtable data = new Hashtable();
							data.Add("Reason", reason);
							data.Add("Compcode", compCode);
							data.Add("Queuemanager Name",queueManagerName);
							data.Add("Hconn",hconn);
							if (WmqReason.IsImpossibleReason(compCode,reason))
							{
								FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ControlAsyncService()","XN008008", null, new object[]{data});
							}


							// Get the MQException or the XMSException
							MQException mqException = null;
							if (environment.LastException != null)
							{
								mqException = new MQException(compCode,reason,environment.LastException);
							}
							else
							{
								mqException = new MQException(compCode,reason);
							}
							XMSException xmse =  (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[]{"MQCTL"}, null, null);
							xmse.LinkedException = mqException;

							if (tc.DebugEnabled) Tr.Exception(tc, xmse);

							throw xmse;
	                    }

						// Set only after MQCTL succeeds; on failure asyncRunning stays false, so a
						// later call retries the start.
						asyncRunning = true;
						asyncStopping = false;
	                }
	            }
	        }
	        finally
	        {
	            if (tc.EntryEnabled) Tr.Exit(tc, "ControlAsyncService()");
	        }
	    } // ControlAsyncService()
				
		public Phobj GetQueueFromCache(String qmgrName,string queueName, string selector, int options )
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "GetQueueFromCache(String, String, String, int)");
			if (queueCache == null)
			{
				queueCache = new Hashtable();
			}
			if (queueCacheUsage == null)
			{
				queueCacheUsage = new Hashtable();
			}
			QueueCacheKey newKey = new QueueCacheKey(qmgrName,queueName,selector, options);

			// A miss returns null and leaves the usage counts unchanged.
			Phobj phobj = (Phobj)queueCache[newKey];
			
			// If we are returning an object from the context cache then we need to manage the uses of the cache object.
			if (phobj != null)
			{
				QueueCacheUsageEntry entry = (QueueCacheUsageEntry)queueCacheUsage[phobj];
				// A cached Phobj with no usage entry means the tables are out of step; it is
				// logged and the Phobj is still returned without a count.
				if (entry == null)
				{
					// We have got in to an state that we should be able to debug.
					// We need to keep the entries in sync.
					Hashtable ht = new Hashtable();
					ht.Add("QueueCache", 		queueCache);
					ht.Add("QueueCacheUsage",	queueCacheUsage);
					FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_GetQueueFromCache(String, String,String,Int)",
						"XN00N003",null, new object[]{ht});
				}
				else
				{
					// Each hit counts as one more user; every hit needs a matching
					// RemoveQueueFromCache call before the entry is dropped.
					entry.count++;
				}
			
			}
	        if (tc.EntryEnabled) Tr.Exit(tc, "GetQueueFromCache(String, String, String, int)");
			return phobj;
		}


	    /// <summary>
	    /// Method to return whether or not Async service is running
	    /// </summary>
	    /// <returns>Returns whether or not async is running</returns>
	    internal bool IsAsyncRunning()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "IsAsyncRunning()");

	        if (tc.EntryEnabled) Tr.Exit(tc, "IsAsyncRunning()");
	        return asyncRunning;
	    } // IsAsyncRunning()

	    /// <summary>
	    /// Method to check if the given durable subscription 
	    /// is being used by any other consumer
	    /// </summary>
	    /// <param name="subscriptionName">Durable subscription name to check against</param>
	    /// <returns>Boolen to indicate if the subscription is in use, false if not</returns>
	    internal bool IsSubscriptionInUse(String subscriptionName)
	    {	        
	        if (tc.EntryEnabled) Tr.Entry(tc, "IsSubscriptionInUse(String)", subscriptionName);

			// Checking and adding are two separate calls; two threads passing the same new name
			// together can both be told it is free.
			if (!subscriptionNames.Contains(subscriptionName))
			{
				// Asking also reserves the name: a false result means the caller now holds it and
				// must release it through RemoveSubscription.
				subscriptionNames.Add(subscriptionName);
		        if (tc.EntryEnabled) Tr.Exit(tc, "IsSubscriptionInUse(String)");
				return false;
			}
			else
	        {
		        if (tc.EntryEnabled) Tr.Exit(tc, "IsSubscriptionInUse(String)");
				return true;
			}
		}

	    internal void RemoveAsyncConsumer()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "RemoveAsyncConsumer()");
	        
	        // The count is not floored at zero; a remove without a matching add makes it negative,
	        // which the stop branch logs.
	        numAsyncConsumers--;
	        ControlAsyncService();
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveAsyncConsumer()");
	    } // RemoveAsyncConsumer()

		internal bool RemoveQueueFromCache(Phobj phobj)
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj)");
			if (queueCache == null)
			{
				queueCache = new Hashtable();
			}
			if (queueCacheUsage == null)
			{
				queueCacheUsage = new Hashtable();
			}

			// Locate the cache usage entry
			QueueCacheUsageEntry entry = (QueueCacheUsageEntry)queueCacheUsage[phobj];

			// Validate the object has been cached for use
			if (entry != null)
			{
				// Decrement the cache usage count
				entry.count--;
		   
				// Only the last release drops the Phobj; e.g. after two gets the count is 3, and
				// three removes are needed.
				if (entry.count == 0)
				{
					// The usage count has reached zero so it is time
					// to drop the object from the cache		
					// Find the cache usage entry

					entry = (QueueCacheUsageEntry)queueCacheUsage[phobj];
					// The usage entry is removed first, and its stored key then locates the
					// matching queueCache entry.
					queueCacheUsage.Remove(phobj);
					queueCache.Remove(entry.key);
	        		if (tc.EntryEnabled) Tr.Entry(tc, "RemoveQueueFromCache(Phobj)",phobj);
					return true;
				}
				else if (entry.count < 0)
				{
					// We have got in to an state tat we should be able to debug.
					// Our reference count has gone negative.
					Hashtable ht = new Hashtable();
					ht.Add("usage count", entry.count);
					FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_RemoveQueueFromCache(Phobj)",
						"XN00N004",null, new object[]{ht});
				}
			}
			else
			{
				// We have got in to an state tat we should be able to debug.
				// We should not be removing usage if an entry can not be found.
				Hashtable ht = new Hashtable();
				ht.Add("queueCacheUsage",	queueCacheUsage);
				ht.Add("usage entry",		entry);
				FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_RemoveQueueFromCache(Phobj)",
					"XN00N005",null, new object[]{ht});
			}

	        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveQueueFromCache(Phobj)");
			return false;
		}

	    internal void RemoveSubscription(String subscriptionName)
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSubscription(String)", subscriptionName);
	        
			lock (subscriptionNames.SyncRoot)
			{
				// Removing a name that is absent does nothing.
				subscriptionNames.Remove(subscriptionName);
			}
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSubscription(String)");
	    } // RemoveSubscription(String)

        /// <summary>
        /// Method to resume async service
        /// </summary>
        internal void ResumeAsyncService()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "ResumeAsyncService()");
	        
	        try
	        {
                // Resume is only sent while delivery is running and no stop is in progress;
                // otherwise it is skipped without error.
                if (IsAsyncRunning() && (!asyncStopping))
	            {
	                // Call the NMQI parent not the child,
	                // The child will perform checks we do not want
	                int compCode;
	                int reason;
	                MQCTLO mqctlo = environment.NewMQCTLO();

                    mq.MQCTL(hconn, CMQC.MQOP_RESUME, mqctlo, out compCode, out reason);

	                if (reason != CMQC.MQRC_NONE)
	                {
							Hashtable data = new Hashtable();
							data.Add("reason", reason);
							data.Add("compcode", compCode);
							data.Add("queuemanager", queueManagerName);
							data.Add("hconn", hconn);

							
							if (WmqReason.IsImpossibleReason(compCode,reason))
							{
								FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_ResumeAsyncService()","XN00N006", null, new object[]{data});
							}

							// Get the MQException or the XMSException
							MQException mqException = null;
							if (environment.LastException != null)
							{
								mqException = new MQException(compCode,reason,environment.LastException);
							}
							else
							{
								mqException = new MQException(compCode,reason);
							}
							XMSException xmse =  (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[]{"MQCTL"}, null, null);
							xmse.LinkedException = mqException;

							throw xmse;
	                }
	            }
					else
		        	{
						if (tc.EntryEnabled) Tr.Debug(tc, "WMQConsumerOwnerShadow::ResumeAsyncService()","Resume not called as async service not running");
		        	}	        	
	        }
	        finally
	        {
	            if (tc.EntryEnabled) Tr.Exit(tc, "ResumeAsyncService()");
	        }
	    } // ResumeAsyncService()

	    internal void Start()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
	        
	        // Set before the service check so that the check sees the new state; Stop does the
	        // same with false.
	        started = true;
	        ControlAsyncService();
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
	    } // Start()

        internal void Stop()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
	        
	        started = false;
	        ControlAsyncService();
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
	    } // Stop()

	    internal void SuspendAsyncService()
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "SuspentAsyncService()");
	        
	        try
	        {
	            // Same guard as resume: no suspend while delivery is not running or is being
	            // stopped.
	            if (IsAsyncRunning() && (!asyncStopping))
	            {
	                // Call the NMQI parent not the child,
	                // The child will perform checks we do not want
	                int compCode;
	                int reason;
	                MQCTLO mqctlo = environment.NewMQCTLO();

                    mq.MQCTL(hconn, CMQC.MQOP_SUSPEND, mqctlo, out compCode, out reason);

	                if (reason != CMQC.MQRC_NONE)
	                {
							Hashtable data = new Hashtable();
							data.Add("Reason", reason);
							data.Add("Compcode", compCode);
							data.Add("Queuemanager Name",queueManagerName);
							data.Add("Hconn",hconn);

							if (WmqReason.IsImpossibleReason(compCode,reason))
							{
								FFDCFilter.WriteFFST("WmqConsumerOwnerShadow_SuspendAsyncService()","XN00N007", null, new object[]{data});
							}

							// Get the MQException or the XMSException
							MQException mqException = null;
							if (environment.LastException != null)
							{
								mqException = new MQException(compCode,reason,environment.LastException);
							}
							else
							{
								mqException = new MQException(compCode,reason);
							}
							XMSException xmse =  (XMSException)
							XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0002", new object[]{"MQCTL"}, null, null);
							xmse.LinkedException = mqException;

							throw xmse;

	                }
	            }
				else
		        {
					if (tc.DebugEnabled) Tr.Debug(tc, "WMQConsumerOwnerShadow", "Suspend not called as async service not running");
		        }
	        }
	        finally
	        {
	            if (tc.EntryEnabled) Tr.Exit(tc, "SuspentAsyncService()");
	        }
	    } // SuspendAsyncService()
	    
		/// <summary>
		/// Increment the internal count of close calls
		/// </summary>
		public void IncrementCloseCounter()
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "IncrementCloseCounter()");
			closeCounter++;

	        if (tc.EntryEnabled) Tr.Exit(tc, "IncrementCloseCounter()");

		}
		/// <summary>
		/// Decrement the internal count of close calls
		/// </summary>
		public void DecrementCloseCounter()
		{
	        if (tc.EntryEnabled) Tr.Entry(tc, "DecrementCloseCounter()");
			closeCounter--;
	        if (tc.EntryEnabled) Tr.Exit(tc, "DecrementCloseCounter()");
		}
		/// <summary>
		/// The current number of close calls that have been resolved
		/// to zero.
		/// </summary>
		public int CloseCounter
		{
			get
			{
		        if (tc.EntryEnabled) Tr.Entry(tc, "CloseCounter.get()");
		        if (tc.EntryEnabled) Tr.Exit(tc, "CloseCounter.get()");
				return closeCounter;
			}
		}

		/// <summary>
		/// Used to sync accesss to the HCONN when processing commands
		/// </summary>
		public object HconnLock
		{
			// Callers lock on this object around commands on the shared connection handle; the
			// object is created once and never replaced.
			get
			{
		        if (tc.EntryEnabled) Tr.Entry(tc, "HconnLock.get()");
		        if (tc.EntryEnabled) Tr.Exit(tc, "HconnLock.get()");
				return hconnLock;
			}
		}

		
	} // class WmqConsumerOwnerShadow
}
