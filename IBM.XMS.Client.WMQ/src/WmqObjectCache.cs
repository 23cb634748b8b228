using System;
using System.Collections;


using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// This class is used for looking up Phobj objects
	/// </summary>
	internal class QueueCacheKey
	{
	    /// <summary>
	    /// Trace component
	    /// </summary>
	    private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory),
	    											"XmsFactories", "IBM.XMS.NLS.CWSIAXMSMessages");

	    private int openOptions;						
	    private String queueName;
		private String qmgrName;
		private String selector;



	    /// <summary>
	    /// Constructor
	    /// </summary>
	    /// <param name="qName">Queue name</param>
	    /// <param name="selector">Selctor string</param>
		public QueueCacheKey(String qmgrName,String qName,String selector, int options)
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "QueueCacheKey_ctor(String,String,int)", qName, selector, options);
	        
	        this.qmgrName	= qmgrName;
			queueName		= qName;
	        this.selector	= selector;
	        openOptions		= options;
	        
	        if (tc.EntryEnabled) Tr.Exit(tc, "QueueCacheKey_ctor(String,String,int)");
	    } // QueueCacheKey(String, String, int)

	    /// <summary>
	    /// Overridden Equals method
	    /// </summary>
	    /// <param name="obj">Object to check equality against</param>
	    /// <returns>Boolean result</returns>
		public override bool Equals(Object obj)
		{
		    // See if the values in the two objects match
		    bool rt = true;
		    
		    // Any object that is not a QueueCacheKey, null included, is unequal.
		    if (obj is QueueCacheKey)
		    {
				QueueCacheKey rk = (QueueCacheKey) obj;
				// Queue manager name and queue name are dereferenced without a check, so neither
				// may be null in a stored key.
				rt  &= qmgrName.Equals(rk.qmgrName);
		        rt  &= queueName.Equals(rk.queueName);
		        
		        // Also cant just do a straight equals for this
		        if (selector!=null)
		        {
		            rt  &= selector.Equals(rk.selector);
		        }
		        else if (rk.selector!=null)
		        {
		            rt  &= rk.selector.Equals(selector);
		        }
		        else if (selector == null && rk.selector == null)
		        {
			        rt = rt;
		        }
		        else
		        	rt = false;
				// Keys that differ only in open options are separate cache entries, so one queue
				// can be cached once per set of options.
				rt  &= (openOptions == rk.openOptions);
		    }		    
		    else
		    {
		        rt = false;
		    }
		    return rt;
		}

		/// <summary>
		/// Overridden GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
	        // The queue manager name is left out of the hash; keys differing only by it hash alike
	        // and are told apart by Equals. The sum can overflow and wrap, which is harmless for
	        // hashing.
	        int result = this.openOptions;
	        
	        if (selector != null)
	        {
	            result += selector.GetHashCode();
	        }
	        
	        result += queueName.GetHashCode();
	        return result;
		}
	}
	
	internal class QueueCacheUsageEntry
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(QueueCacheUsageEntry),
										"XmsFactories", "IBM.XMS.NLS.CWSIAXMSMessages");
		
		/// <summary>
		/// Starts at 1 for the adding caller; raised by each cache hit and lowered by each remove.
		/// </summary>
		internal int 			count;
		/// <summary>
		/// Kept so the queueCache entry can be found again from the Phobj when the count reaches
		/// zero.
		/// </summary>
		internal QueueCacheKey	key;
		
		public QueueCacheUsageEntry(QueueCacheKey key)
		{
			
	        if (tc.EntryEnabled) Tr.Entry(tc, "QueueCacheUsageEntry_ctor",key);
			
			this.key = key;
			this.count = 1;
			
	        if (tc.EntryEnabled) Tr.Exit(tc, "QueueCacheUsageEntry_ctor",key);
			
		}
	}
}
