using System;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

using amqmdnet;

[assembly:XmsTraceGroup("com.ibm.mq.MQ.XMS.trace")]

namespace IBM.XMS.WMQ
{
	/// <summary> 
	/// An implementation of provider destination for temporary topics over WebSphere MQ. 
	/// </summary>
	internal sealed class WmqTemporaryTopic :WmqDestination  
	{

		/// <summary>
		/// Nothing shown ever assigns this field, so it keeps the default false for the life of the
		/// object.
		/// </summary>
		private bool deleteFlag; 
	        
		// Static variables
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqTemporaryTopic), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name of the topic</param>
		/// <param name="connection">Parent ProviderConnection object</param>
		/// <param name="props">property context of factory that created this object</param>
		internal  WmqTemporaryTopic(String name, ProviderConnection connection, XmsPropertyContext props)
			: base(true, XMSC.DESTINATION_TYPE_TOPIC, name, connection, props)
		{
			// Unlike the temporary queue, this constructor sets no delivery mode, so the topic
			// keeps whatever the base constructor and the factory properties give it.
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String,ProviderConnection,XmsPropertyContext)");
	               
			if(tc.DebugEnabled) Tr.Debug(tc, "Parameters passed are:", name,connection, props);

			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String,ProviderConnection,XmsPropertyContext)");

		} // end Constructor

		/// <summary>
		/// Read-only view of deleteFlag; with no setter shown it reports false unless the field is
		/// set elsewhere in this class.
		/// </summary>
		internal/*for testing*/ bool DeleteFlag
        {
			get
            {
				return deleteFlag;
			} // end get
		} // end DeleteFlag

	} // End of WmqTemporaryTopic 
}
