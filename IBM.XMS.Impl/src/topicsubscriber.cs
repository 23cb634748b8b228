using System;
using System.Diagnostics;

using IBM.XMS;
using IBM.XMS.Impl;
using IBM.XMS.Util;

using IBM.XMS.Core;
using IBM.XMS.Formats;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// The TopicSubscriber forms part of the Implementation (JMS)
	/// It implements the ITopicSubscriber interface of JMS, and as such the client
	/// application actually has access to this object to call methods in it.
	///
	/// The TopicSubscriber provides access to a Topic (ITopic), and consumes messages from it according to the 
	/// properties the session gave it.
	///
	/// The TopicSubscriber builds on top of the MessageConsumer, which provides generic
	/// Consumer functions, which this object builds on (i.e. receiving messages)
	///
	/// The underlying MessageConsumer works with a core api object (ConsumerSession in this case) which
	/// is a core api/SPI construct.
	/// </summary>
	internal class TopicSubscriber : MsgConsumer, ITopicSubscriber
	{
		/// <summary>
		/// Trace component for this class; every Entry/Exit/Debug call below is gated on its
		/// EntryEnabled or DebugEnabled flag, so tracing costs nothing when switched off.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(TopicSubscriber), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// All consumer setup, including creation of the core consumer session, happens in the
		/// MsgConsumer base; this constructor adds only tracing of the arguments it was given.
		/// </summary>
		internal TopicSubscriber(ISICoreConnection coreConnection,
		                   Session session,
		                   ConsumerProperties props)
		: base(coreConnection, session,
		                        props)
		{
			// The try/finally makes sure the Exit trace is written even if the trace calls
			// themselves throw.
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties) ");

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
					// props is dereferenced here and below, so a null props throws before the Exit
					// trace in the finally runs.
					Tr.Debug(tc, "ctor(): dest = " + props.Destination);
					Tr.Debug(tc, "ctor(): selector = " + props.Selector);
					Tr.Debug(tc, "ctor(): noLocal = " + props.NoLocal);
					Tr.Debug(tc, "ctor(): session = " + session);
				}
			}
            finally
            {
				if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties) ");
            }
		}


		/**
	     * Get the value of the noLocal test
	     *
	     * @return The boolean value of the test
	     */
		public override bool NoLocal 
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "NoLocal.get()");
					// Throws once the subscriber is closed, so the noLocal flag is never reported
					// for a closed consumer.
					CheckClosed();
					
					Boolean rc = base.NoLocal;
					if (tc.DebugEnabled) Tr.Debug(tc, "NoLocal.get(): Return boolean : " + rc);
					return rc;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "NoLocal.get()");
				}
			}
		}

       /**
        * Return the corresponding ITopic object.
        *
        * @return The topic object that was created with this subscriber.
        */
		public ITopic Topic
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");
					// Checked before the cast, so a closed subscriber fails with the closed-state
					// error and not with a cast error.
					CheckClosed();

					// The destination is assumed to be an ITopic; any other destination type makes
					// this cast throw InvalidCastException.
					ITopic rc = (ITopic) this.Destination;
					if (tc.DebugEnabled) Tr.Debug(tc, "Topic.get(): returns : " + rc);
					return rc;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Topic.get()");
				}
			}
		}
	}
}
