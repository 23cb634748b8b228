using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Implementation of the IEnumerator interface for the WMQ provider. This
	/// uses a synchronous browser shadow.
	/// </summary>
	internal class WmqQueueEnumeration : IEnumerator
	{
		/// <summary>
		/// Trace </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqQueueEnumeration), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Extends the SyncConsumer </summary>
		private WmqSyncBrowserShadow browserShadow = null;

		/// <summary>
		/// Flag to indicate whether buffer is filled </summary>
		bool bufferFilled = false;

		/// <summary>
		/// One message as a buffer </summary>
		ProviderMessage message = null;

		/// <summary>
		/// Standard Constructor
		/// </summary>
		/// <param name="session"> Session object passed by consumer </param>
		/// <param name="queue"> Queue object to browse </param>
		/// <param name="selector"> Selector used for browsing </param>
		public WmqQueueEnumeration(XmsPropertyContext xmsProps, WmqSession session, WmqDestination queue, String selector)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqQueueEnumeration(XmsPropertyContext, WmqSession, WmqDestination, String)");

			browserShadow = new WmqSyncBrowserShadow(xmsProps, session, queue, selector, null);
			browserShadow.Initialize();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqQueueEnumeration(XmsPropertyContext, WmqSession, WmqDestination, String)");
		}

		/// <summary>
		/// 
 		/// Close the enumeration if it is not done
		/// </summary>
		internal void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			// run the sync shadow close routine
			if (browserShadow != null)
			{
				browserShadow.Close();
				browserShadow = null;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close()");
		}


		/// <summary>
		/// Retrieves the next message from the Destination
		/// </summary>
		/// <returns> ProviderMessage    </returns>
		private ProviderMessage RetrieveMessage()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RetrieveMessage()");

			try
			{
				// A wait of -1 is passed straight to ReceiveInternal, which treats it as "no wait"
				// rather than as a range error.
				ProviderMessage message = browserShadow.Receive(-1);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "RetrieveMessage()");

				return message;
			}
			catch (XMSException)
			{
				// No further message can be browsed, the enumeration ends
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);

				throw XMSErrUtils.NewException(typeof(IllegalStateException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[] {"WmqQueueEnumeration", "RetrieveMessage()"}, e, null);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "RetrieveMessage()");
			}

			// Any XMSException, not only "no more messages", ends the enumeration quietly this
			// way, so the caller sees it as an empty result.
			return null; // Only reached in the ignored exception case above
		}

		/// <summary>
		/// Returns the cached message, or retrieves the next one
		/// </summary>
		/// <returns> Object </returns>
		public Object Current
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Current.get()");

				Object returnObject = null;

				// A message fetched by MoveNext is cached and handed out once; after that Current
				// fetches a fresh message, so reading Current twice moves the browse cursor
				// forward.
				if (bufferFilled)
				{
					returnObject = message;
					bufferFilled = false;
				}
				else
				{
					returnObject = RetrieveMessage();
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "Current.get()");

				return returnObject;
			}
		}

		/// <summary>
		/// Check to see if thereare more messages
		/// </summary>
		/// <returns> Boolean true if there are further messages to retrieve </returns>
		public bool MoveNext()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "MoveNext()");

			// After Close the shadow is null, so the enumeration reports no more messages instead
			// of using the closed shadow.
			if (browserShadow == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "MoveNext()");

				return false;
			}

			bool hasMore;

			if (bufferFilled)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "hasMoreElements found previously cached message");

				hasMore = true;
			}
			else
			{
				// A null here also covers a browse that failed with an XMSException inside
				// RetrieveMessage.
				message = RetrieveMessage();
				if (message == null)
				{
					hasMore = false;
				}
				else
				{
					bufferFilled = true;
					hasMore = true;

					if (tc.DebugEnabled)
						Tr.Debug(tc, "hasMoreElements put message in cache");
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "MoveNext()");

			return hasMore;
		}

		public void Reset()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Reset()");

			// Closing and re-initialising the shadow reopens the queue, which starts browsing
			// again from the first message. Once Close has set browserShadow to null, this call
			// can no longer be made.
			browserShadow.Close();
			browserShadow.Initialize();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Reset()");
		}
	}
	// WmqQueueEnumeration
}
