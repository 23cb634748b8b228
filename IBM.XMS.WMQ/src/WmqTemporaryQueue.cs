using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

using amqmdnet;

[assembly:XmsTraceGroup("com.ibm.mq.MQ.XMS.trace")]

namespace IBM.XMS.WMQ
{
	/// <summary> 
	/// An implementation of provider destination for temporary queues over WebSphere MQ. 
	/// </summary>
	internal sealed class WmqTemporaryQueue : WmqDestination
	{
		// Static variables
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqTemporaryQueue), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of the queue</param>
		/// <param name="connection">Parent ProviderConnection object</param>
		/// <param name="props">property context of factory that created this object</param>
		internal WmqTemporaryQueue(String name, ProviderConnection connection, XmsPropertyContext props)
			: base(true, XMSC.DESTINATION_TYPE_QUEUE, name, connection, props)
		{
			// The base constructor has already run with the temporary flag set, so the property
			// context exists before the delivery mode is changed below.
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String,ProviderConnection,XmsPropertyContext)");

			// For compatability with older release stuff to JMS, default persistence
			// on a temporary queue is still NON_PERSISTENT
			SetIntProperty(XMSC.DELIVERY_MODE,XMSC.DELIVERY_NOT_PERSISTENT);

			// Only the parameters are logged; the delivery mode just set is not part of this trace
			// line.
			if(tc.DebugEnabled) Tr.Debug(tc, "Parameters passed are:", name,connection, props);

			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String,ProviderConnection,XmsPropertyContext)");

		}

		/// <summary> 
		/// <p>This method is called exclusively from the SecurityManager.checkPerm
		/// upcall. </p>
		/// <p>The objective is to allow the SecurityManager to determine if access
		/// should be granted or not.</p>
		/// <p>For temporary queues we need to ensure that only the process that created the 
		/// destination is allowed to delete it...If the connection in use is
		/// not the same as the one being asked for then we need to throw a security
		/// Exception.</p>
		/// <p>Based on the IBM JMS implementation of temporary destinations</p>
		/// </summary>
		/// <param name="connection">The WmqCommonConnection you are asking for</param>
		public void checkAccess(WmqCommonConnection connection) 
		{
			// Ownership is by object identity, so an equal-looking but separate connection object
			// is still refused; a null connection is always refused unless this destination's own
			// connection is null.
			if(!ReferenceEquals(connection,this.connection))
			{
				// The inserts table supplies the destination name to the message text of
				// JMSCMQ0003, so the caller sees which temporary queue was refused.
				Hashtable inserts = new Hashtable();
				inserts.Add("XMSC_DESTINATION_NAME",base.Name);
				XMSException e = (XMSException)NLSHelper.CreateException("JMSCMQ0003",inserts); 
				throw e;
			}//end if
		}


	} // End of WmqTemporaryQueue 
}
