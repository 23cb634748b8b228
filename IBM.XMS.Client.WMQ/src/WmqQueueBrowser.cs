using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Implementation of the ProviderQueueBrowser interface for the WMQ provider
	/// </summary>
	internal class WmqQueueBrowser : WmqPropertyContext, ProviderQueueBrowser
	{
		/// <summary>
		/// Trace </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqQueueBrowser), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Queue to browse </summary>
		private WmqDestination queue = null;

		/// <summary>
		/// selector for browsing </summary>
		private String selector = null;

		/// <summary>
		/// First enumeration </summary>
		private IEnumerator initialEnumeration = null;

		/// <summary>
		/// List of all the enumerations </summary>
		private ArrayList enumerations = new ArrayList();

		/// <summary>
		/// The session that the Queue browser is created from </summary>
		private WmqSession session = null;

		/// <summary>
		/// 
 		/// Standard Constructor for browser shadow object
		/// </summary>
		/// <param name="session"> Session object passed by consumer </param>
		/// <param name="queue"> Queue object to browse </param>
		/// <param name="selector"> Selector used for browsing </param>
		public WmqQueueBrowser(WmqSession session, ProviderDestination queue, String selector, XmsPropertyContext xmsProps)
					: base(xmsProps)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqQueueBrowser()");

			this.queue = (WmqDestination)queue;
			this.session = session;
			this.selector = selector;
			// Built through the getter while initialEnumeration is still null, so this instance is
			// created and added to enumerations; the first caller of Enumeration then receives it
			// rather than a new one.
			this.initialEnumeration = Enumeration;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqQueueBrowser()");
		}

		/// <summary>
		/// 
 		/// Close the browser, close all the enumerations
		/// </summary>
		public void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");
			try
			{
				// loop through all enumerations and close them
				for (int i = 0; i < enumerations.Count; i++)
				{
					WmqQueueEnumeration queueEnum = (WmqQueueEnumeration)enumerations[i];
					if (queueEnum != null)
					{
						try
						{
							queueEnum.Close();
						}
						
						catch (XMSException e)
						{
							if (tc.DebugEnabled)
								Tr.Exception(tc, e);

							// The first enumeration that fails to close ends the loop, so the
							// enumerations after it in the list are not closed.
							throw (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ2000", new Object[] {queue.Name}, e, null);
						}
					}
				}
			}

			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Close()");
			}
		}

		/// <summary>
		/// 
 		/// Returns the initial enumeration on first use, a new enumeration after that
		/// </summary>
		/// <returns> IEnumerator containing all the entities in queue </returns>
		public IEnumerator Enumeration
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Enumeration");
				IEnumerator enumer = null;

				// Only the first call returns the enumeration made in the constructor; each later
				// call opens a new browse over the same queue and selector.
				if (initialEnumeration != null)
				{
					enumer = initialEnumeration;
					initialEnumeration = null;
				}
				else
				{
					enumer = new WmqQueueEnumeration(this, session, queue, selector);
					// Recorded so that Close can close every enumeration handed out, including the
					// first one.
					enumerations.Add(enumer);
				}
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Enumeration");
				return enumer;
			}
		}

	} // WmqQueueBrowser
}
