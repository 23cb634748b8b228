using System;
using System.Collections;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS;
using IBM.XMS.Util;
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Implementation of the ConsumerShadow interface for the WMQ provider. This
	/// extends the standard shadow object.
	/// </summary>
	internal class WmqSyncBrowserShadow : WmqSyncConsumerShadow
	{
		/// <summary>
		/// Trace </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqSyncBrowserShadow), "XmsFactories", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// 
 		/// Standard Constructor for sync consumer shadow
		/// </summary>
		/// <param name="session"> Session object </param>
		/// <param name="queue"> Queue object to browse </param>
		/// <param name="selector"> Selector used for browsing </param>
		/// 
		public WmqSyncBrowserShadow(XmsPropertyContext xmsProps, WmqSession session, WmqDestination queue, String selector, String subscriptionName)
						: base(xmsProps, session, queue, selector, false, subscriptionName)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqSyncBrowserShadow(XmsPropertyContext,WmqSession, WmqDestination, String, String)");

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqSyncBrowserShadow(XmsPropertyContext,WmqSession, WmqDestination, String, String)");
		}

		/// <summary>
		/// GMO need special tweaking for browser shadow
		/// </summary>
		/// <param name="waitTime">  </param>
		/// <returns> MQGetMessageOptions </returns>
		internal override MQGetMessageOptions ComputeGMO(int waitTime)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeGMO(int)", waitTime);

			MQGetMessageOptions gmo = env.NewMQGMO();
			int options = 0;
			int failIfQuiesce = destination.GetIntProperty("failIfQuiesce");

			// Only the value 1 turns on fail-if-quiescing; any other value leaves it off.
			if (failIfQuiesce == XMSC.WMQ_FIQ_YES)
			{
				// fail if quiescing
				options |= MQC.MQGMO_FAIL_IF_QUIESCING;
			}

			// browse the next message, outside of syncpoint
			options |= MQC.MQGMO_BROWSE_NEXT | MQC.MQGMO_NO_SYNCPOINT;

			gmo.Options = options;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeGMO(int)", waitTime);
			return gmo;
		}

		/// <summary>
		/// BrowserShadow to override a different open options
		/// </summary>
		///<returns> SpiOpenOption </returns>
		internal override int ComputeQueueOpenOptions()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, " ComputeQueueOpenOptions()");

			int options = base.ComputeQueueOpenOptions();

			// Turn the bits on and off
			options &= ~MQC.MQOO_SAVE_ALL_CONTEXT;
			options &= ~MQC.MQOO_INPUT_AS_Q_DEF;
			options |= MQC.MQOO_BROWSE;

			if (tc.EntryEnabled)
				Tr.Exit(tc, " ComputeQueueOpenOptions()");

			return options;
		}

		/// <summary>
		/// NMQI limitation pass permission setting correctly
		/// </summary>
		///  <param name="queueOpenOptions">                  </param>
		/// <returns> SpiOpenOption </returns>
		internal override SpiOpenOptions ComputeSpiOpenOptions(int queueOpenOptions)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeSpiOpenOptions(int)");

			SpiOpenOptions openOptions = base.ComputeSpiOpenOptions(queueOpenOptions);
			int opts = openOptions.LpiOpts;

			// These two bits are cleared so the lower-level open asks for the same browse-only
			// access as the queue open options.
			opts &= ~1;
			opts &= ~2;
			openOptions.LpiOpts = opts;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeSpiOpenOptions(int)");

			return openOptions;
		}
	}
	// WmqSyncBrowserShadow
}
