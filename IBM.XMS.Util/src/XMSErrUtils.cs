using System;
using IBM.XMS.Util;


namespace IBM.XMS.Util
{
	/// <summary>
	/// Creates XMS exceptions with NLS messages.
	/// </summary>
	public sealed class XMSErrUtils
	{
		/// <summary>
		/// Standard constructor
		/// </summary>
		public XMSErrUtils()
		{
		}

		/// <summary> Gets the NLS helper used for the XMS messages.
		/// </summary>
		/// <returns> NLSHelper
		/// </returns>
		public static NLSHelper NLS
		{
			// Shared by every caller. It comes from the trace component registered with the
			// message bundle below.
			get { return nlsHelper; }
		}


		//-----------------------------------------------------------------------------
		/// <summary> Returns a new XMS aspecific exception
		/// </summary>
		/// <param name="classType">Type
		/// </param>
		/// <param name="messageName">String
		/// </param>
		/// <param name="messageParams">Object[]
		/// </param>
		/// <param name="caughtException">Exception
		/// </param>
		/// <param name="caller">Object
		/// </param>
		/// <returns> XMSException
		/// </returns>
		public static Exception NewException(Type    classType,  
			string  messageName, 
			Object[] messageParams,
			Exception   caughtException,
			Object      caller)
		{
			// Overload for callers that have no trace component of their own and no probe id.
			return NewException(classType, messageName, messageParams,
				caughtException, caller, null, null);
		} //----- End of Method : NewException -------------------------------------



		/// <summary> Returns a new XMS aspecific exception, for callers with no caller object.
		/// </summary>
		public static Exception NewException(Type    classType,  
			string  messageName, 
			Object[] messageParams,
			Exception   caughtException)
		{
			return NewException(classType, messageName, messageParams,
				caughtException, null, null, null);
		}

		/// <summary> Returns a new XMS aspecific exception, for callers with a trace component
		/// and no probe id.
		/// </summary>
		public static Exception NewException(Type    classType,  
			string  messageName, 
			Object[] messageParams,
			Exception   caughtException,
			Object      caller,
			TraceComponent  theirTc)
		{
			return NewException(classType, messageName, messageParams,
				caughtException, caller, theirTc, null);
		}

		//-----------------------------------------------------------------------------
		/// <summary> Returns a new XMS aspecific exception.
		/// </summary>
		/// <param name="classType">Type
		/// </param>
		/// <param name="messageName">String
		/// </param>
		/// <param name="messageParams">Object[]
		/// </param>
		/// <param name="caughtException">Exception
		/// </param>
		/// <param name="caller">Object
		/// </param>
		/// <param name="theirTc">TraceComponent - Used when this method is called by
		///          another other TraceComponent
		/// </param>
		/// <param name="probeId">String
		/// </param>
		/// <returns> XMSException
		/// </returns>
		public static Exception NewException(Type    classType,   
			string  messageName, 
			Object[] messageParams,
			Exception   caughtException,
			Object      caller,
			TraceComponent  theirTc,
			string      probeId)
		{
			try
			{
				// Entry and exit are traced against this class's own component. The caller's
				// component is used only for the debug line.
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "NewException() ");
				}
				
				// Message lookup and exception construction are left to ExceptionHelper, using the
				// shared NLS helper.
				Exception xmse = ExceptionHelper.Create(classType, messageName,
					messageParams, nlsHelper, caller, caughtException, probeId);
				
				if ((theirTc != null) && (theirTc.DebugEnabled))
				{
					Tr.Debug(theirTc, "NewException() : exception created : " + xmse);
				}
				return xmse;
			}
			finally
			{
				// Runs even if Create throws, so entry and exit trace records always stay paired.
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "NewException() ");
				}
			}
		} //----- End of Method : NewException -------------------------------------

		// Tracing helper
		private static readonly TraceComponent tc = Tr.Register(typeof(XMSErrUtils), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");
		/// <summary>
		/// Static fields are initialized in textual order, so tc has to be declared before this
		/// line or nlsHelper would read a null tc.
		/// </summary>
		private static NLSHelper nlsHelper = tc.NLSHelper;
	} //---- End of Class : XMSErrUtils ---------------------------------
}
