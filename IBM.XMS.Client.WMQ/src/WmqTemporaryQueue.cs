using System;
using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// An XMS WmqTemporaryQueue object represents a temporary destination
	/// for use when implementing request/response message handling.
	/// A WmqTemporaryQueue object is a WmqQueue and so all methods associated with
	/// a WmqQueue can also be called on it.
	/// 
	/// Temporary queues differ slightly from permanent queue in that they
	/// can only be accessed from the connection on which they were
	/// created, and are destroyed when the connection is closed.
	/// </summary>
	public class WmqTemporaryQueue : WmqDestination {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqTemporaryQueue), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");


		/// <summary>
		/// Creates a temporary queue with a non-persistent delivery mode.
		/// </summary>
		///
		/// <param name="name"> Name of temp queue.
		/// </param>
		///
		/// <param name="connection"> Connection which owns this temporary queue.
		/// </param>
		///
		/// <param name="props"> optional properties
		/// </param>

		public WmqTemporaryQueue(String name, ProviderConnection connection, XmsPropertyContext props) : base(true, 1, name, connection, props) {
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String,ProviderConnection,IPropertyContext)");
			// Delivery mode 1 is set after the base constructor runs, so it overrides any
			// deliveryMode that came in through props.
			SetIntProperty("deliveryMode", 1);
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String,ProviderConnection,IPropertyContext)");
		}

		/// <summary>
		/// This methods checks whether a WmqTemporaryQueue can be accessed via a given
		/// WmqCommonConnection.  Temporary queues can only be accessed on the
		/// same WmqCommonConnection on which they were created.
		/// </summary>
		///
		/// <param name="connection">
		/// WmqCommonConnection to check.
		/// </param>
		///
		public override void CheckAccess(WmqCommonConnection connection) {
			// Ownership is checked by reference identity, so an equal but separate connection
			// object is rejected as well.
			if (connection != this.connection) {
				throw XMSErrUtils.NewException(typeof(IllegalStateException), "CONNECTION_CLOSED_CWSMQ0040", null, null, this, tc, null);
			}
		}
	}
}
