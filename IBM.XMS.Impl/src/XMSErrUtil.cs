/*
 * Builds exception objects for this assembly from a class type, message key and parameters, using
 * the message helper of this class's own trace component. The short overload forwards to the full
 * one with no caller trace component and no probe id. The full one creates the exception,
 * optionally logs it through the caller's trace, and returns it without throwing, so callers write
 * throw NewException(...).
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
   /// <summary>
   /// Utility class for the XMS .NET code path to handle the instantiation of
   /// new exceptions.
   /// </summary>
   internal class XMSErrUtil
   {

      // ----------------------------------------------------------------------
      // Constants
      // ----------------------------------------------------------------------
      private const string MSGS_FILE = "IBM.XMS.NLS.CWSIAXMSMessages";


      // ----------------------------------------------------------------------
      // Trace
      // ----------------------------------------------------------------------
      private static readonly TraceComponent tc = 
         Tr.Register( typeof( XMSErrUtil ),
                      "XmsExternal", 
                      "IBM.XMS.NLS.CWSIAXMSMessages" );


      // ----------------------------------------------------------------------
      // Local variables
      // ----------------------------------------------------------------------
      private static NLSHelper nlsHelper = tc.NLSHelper;


      // ----------------------------------------------------------------------
      // Internal API to create new exceptions
      // ----------------------------------------------------------------------
      internal static NLSHelper NLS
      {
        get { return nlsHelper; }
      }

      /// <summary>
      /// Five-argument calls resolve here, because the other overload has no default for its trace
      /// component. Since no trace component is passed on, nothing is logged on the caller's side.
      /// </summary>
      internal static Exception NewException(Type classType,
                                             String messageName,
                                             Object[] messageParams,
                                             Exception caughtException = null,
                                             Object caller = null)
      {
         return NewException( classType,
                              messageName,
                              messageParams,
                              caughtException,
                              caller,
                              null, // probeId
                              null );
      }

      internal static Exception NewException(Type classType,
                                             String messageName,
                                             Object[] messageParams,
                                             Exception caughtException,
                                             Object caller,
                                             TraceComponent theirTc,
                                             String probeId = null)
      {
        if ( tc.EntryEnabled )
            Tr.Entry( tc, "NewException() " );

        try
        {
            // Message text is resolved through the shared nlsHelper taken from tc when the type is
            // initialized, so every exception uses the same message helper regardless of caller.
            Exception xmse =
                ExceptionHelper.Create(classType,
                                       messageName,
                                       messageParams,
                                       nlsHelper,
                                       caller,
                                       caughtException, 
                                       probeId);

            // Logging happens only if the caller supplied its trace component and has debug
            // enabled on it. This class's own tc only governs entry and exit tracing.
            if (theirTc != null) { 
               if (theirTc.DebugEnabled) {
                  Tr.Debug( theirTc, "NewException() : exception : " + xmse );
               }
            }

            return xmse;
        }
        finally
        {
            // In finally so the exit trace pairs with the entry trace even if
            // ExceptionHelper.Create throws.
            if (tc.EntryEnabled) {
                Tr.Exit( tc, "NewException() " );
            }
        }
      } // eof NewException

   } //eof: class XMSErrUtil
}
