/*
 * Builds localized exceptions for the WMQ layer and returns them without throwing, so callers
 * throw the result. Both shorter NewException overloads pass nulls for the missing trace component
 * and probe id to the full overload. That overload delegates to ExceptionHelper.Create with the
 * shared message helper and traces the created exception to the caller's trace component.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
	/// <summary>
	/// This class contains static utility methods to the WMQV6Util
	/// package for providing error reporting.
	/// </summary>
	internal sealed class XMSErrUtil
	{
		private static readonly TraceComponent tc =
			Tr.Register(typeof (XMSErrUtil),  "WMQClient",	
						"IBM.XMS.NLS.CWSMQMessages");
		private const string MSGS_FILE = "IBM.XMS.NLS.CWSIAXMSMessages";
		/// <summary>
		/// Taken from this class's trace component when the type is initialized; NLS and every
		/// exception built here share this one instance.
		/// </summary>
		private static NLSHelper nlsHelper = tc.NLSHelper;

		internal static NLSHelper NLS
		{
			get
			{ 
				return nlsHelper;
			}
		}

        /// <summary>
        /// Passes null for both the caller's trace component and the probe id, so no debug line is
        /// written for the new exception.
        /// </summary>
        internal static Exception NewException(Type classType, string messageName,
                                                   object[] messageParams, Exception caughtException,
                                                            object caller)
        {
            return NewException(classType, messageName, messageParams, caughtException, caller, null, null);
        }

        /// <summary>
        /// Same as the full overload, with no probe id.
        /// </summary>
        internal static Exception NewException(Type classType, string messageName,
                                                   object[] messageParams, Exception caughtException,
                                                            object caller, TraceComponent theirTc)
        {
            return NewException(classType, messageName, messageParams, caughtException, caller, theirTc, null);
        }
          
		internal static Exception NewException(Type classType, String messageName,
										       Object[] messageParams, Exception caughtException,
												Object caller, TraceComponent theirTc, String probeId)
		{
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NewException() ");

                Exception ex = ExceptionHelper.Create(classType, messageName, messageParams, nlsHelper, caller, caughtException, probeId);

                // Debug output goes to the caller's trace component rather than this class's, and
                // only when one is supplied with debug enabled.
                if (theirTc != null && theirTc.DebugEnabled)
                {
                    Tr.Debug(theirTc, "NewException() : exception created : " + ex);
                }

                return ex;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "NewException() ");
            }
		}

	


	}

     

}
