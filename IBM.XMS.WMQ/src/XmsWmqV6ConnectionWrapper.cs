/*
 * Creates a provider connection for the WMQ client by constructing a WmqConnection from the user
 * name, password, property context and CCDT flag. Tracing here is registered under the
 * WmqConnectionFactory type, and construction failures are traced and rethrown.
 */
using System;
using System.Diagnostics;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
    public class XmsWmqV6ConnectionWrapper
    {
        ///
		/// Trace component for this class
		///
		private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqConnectionFactory), "XmsClientImpl", "IBM.XMS.NLS.CWSIAXMSMessages");
	
    	public XmsWmqV6ConnectionWrapper()
		{

		}

		public static ProviderConnection GetV6Connection(string userName, string password
           , XmsPropertyContext connectionProperties, bool isCCDTSet)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetV6Connection(String,String, XmsPropertyContext)");
			try
            {
						             
               WmqConnection	p = new WmqConnection(userName, password, connectionProperties,isCCDTSet);
				if(tc.DebugEnabled) Tr.Debug(tc, "GetV6Connection() : " + p.ConnectionID);
				return p;
			}
			catch ( XMSException exc)
			{
				// Both catch blocks trace and rethrow the same exception, so XMSException and
				// other failures reach the caller alike.
				if (tc.DebugEnabled)  Tr.Exception(tc, exc);
				throw exc;
			}
			catch ( Exception exc)
			{
				if (tc.DebugEnabled)  Tr.Exception(tc, exc);
				throw exc;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetV6Connection(String,String, XmsPropertyContext)");
			}
		}

    }

}
