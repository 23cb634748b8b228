/*
 * Builds provider exceptions for the WMQ client by passing the type, message key and inserts to
 * ExceptionHelper.Create with this class's message helper. The short overload forwards to the full
 * one with no probe id, and the created exception is logged to the caller's trace component.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;

namespace IBM.XMS.Client.WMQ
{
	internal sealed class WmqXmsErrUtil
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqXmsErrUtil),
			"XmsCommon", "IBM.XMS.NLS.CWSMQMessages");
		
		private const string MSGS_FILE
			= "IBM.XMS.NLS.CWSIAXMSMessages";
		
		/// <summary>
		/// Taken once from the trace component when the type is initialised.
		/// </summary>
		private static NLSHelper nlsHelper = tc.NLSHelper;
		
		internal static NLSHelper NLS
		{
			get
			{
				return nlsHelper;
			}
		}
		
		internal static XMSException NewException(Type classType,
			string messageName,
			System.Object[] messageParams,
			System.Exception caughtException = null,
			object caller = null,
			TraceComponent trClass = null)
		{
			return NewException(classType, messageName, messageParams, caughtException,
				caller, trClass, null);
		}
		
		internal static XMSException NewException(Type classType,
			string messageName,
			System.Object[] messageParams,
			System.Exception caughtException,
			object caller,
			TraceComponent theirTc,
			string probeId)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "NewException() ");
				XMSException ex = (XMSException)ExceptionHelper.Create(classType, messageName, messageParams, nlsHelper, caller,
					caughtException, probeId);
				// Casting to object forces a plain reference null check, bypassing any overloaded
				// == on TraceComponent.
				if ((object)theirTc != null && theirTc.DebugEnabled) Tr.Debug(theirTc, "NewException() : exception created : " + ex);
				return ex;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "NewException() ");
			}
		}

	}
}
