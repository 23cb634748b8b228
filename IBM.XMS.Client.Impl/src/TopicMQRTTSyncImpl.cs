using IBM.XMS.Util;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;

namespace IBM.XMS.Client.Impl
{
	///<summary>
    /// <p>The <code>Topic</code> class encapsulates a topic destination and implements the ISyncDestination interface,
    /// holding the destination that this topic is synchronised with.</p>
	///</summary>
    internal class TopicMQRTTSyncImpl : XmsDestinationImpl, ISyncDestination
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(TopicMQRTTSyncImpl), "XmsClientImpl","IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// May be null until a synchronised destination is assigned; no check is made on set.
		/// </summary>
		private IDestination syncDest_;
		public TopicMQRTTSyncImpl():base()
		{
		} // ctor

        /// <summary>
        /// <p>get or set the synchronised destination of this topic</p>
        /// </summary>
        /// 
		public IDestination SynchronisedDestination
		{
			get
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "SynchronisedDestination.get_()");
					IDestination value = syncDest_;
					if (tc.DebugEnabled) Tr.Debug(tc, "SynchronisedDestination.get_(): value = " + value);
					return value;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "SynchronisedDestination.get_()");
				}
			} // end of get

			set 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "SynchronisedDestination.set_()");
					if (tc.DebugEnabled) Tr.Debug(tc, "SynchronisedDestination.set_(): value = " + value);
					syncDest_ = value;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "SynchronisedDestination.set_()");
				}
			} // end of set

		} // SynchronisedDestination
	} // TopicMQRTTSyncImpl
}
