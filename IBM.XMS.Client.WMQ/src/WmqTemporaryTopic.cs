using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// WMQ Temporary topic class.
	/// </summary>
	public class WmqTemporaryTopic : WmqDestination {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqTemporaryTopic), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Creates a temporary topic.
		/// </summary>
		/// <param name="name">Topic name.</param>
		/// <param name="connection">MQ connection which owns this TemporaryTopic.</param>
		/// <param name="props">Optional properties.</param>	
		public WmqTemporaryTopic(string name, ProviderConnection connection, XmsPropertyContext props): base(true, 2, name, connection, props) { 
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String,ProviderConnection,IPropertyContext)", new Object[] { name, connection, props});

			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String,ProviderConnection,IPropertyContext)");
		}
	}
}
