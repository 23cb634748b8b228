/*
 * Copies debug and log events from the multicast receiver library into this client's trace, only
 * when debug tracing is on for the XmsMulticast component. Both callbacks write one line each: a
 * local timestamp, the event kind, the message key, the parameters joined with colons, and the
 * module the event came from.
 */
using System;
using System.Diagnostics;

using IBM.XMS.Util;

using com_ibm_rmm_receiver;

namespace IBM.XMS.Comms.Multicast.RmmImpl
{
    class RMMLogEventListener : LogEventListener
    {
        static private TraceComponent tc = Tr.Register(typeof(RMMLogEventListener), "XmsMulticast", null);

        static RMMLogEventListener()
        {
            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Comms/Multicast/RmmImpl/RMMLogEventListener.cs, netClient, nn200, nn200-L140304 1.8.1.1");
        }

        public virtual void onDebugEvent(int msgKey, object[] parms, object caller, string module)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, String.Format("{0}| RMM DebugEvent {1}: {2} |from {3}",
                            DateTime.Now.ToString("yyy.MM.dd.HH.mm.ss.fff"),
                            msgKey,
                            String.Join(":", (string[])parms), module));
        }

        /// <summary>
        /// The exception argument is not written out, so a log event leaves the same kind of trace
        /// line as a debug event, differing only in its label.
        /// </summary>
        public virtual void onLogEvent(int msgKey, object[] parms, Exception exception, string module)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, String.Format("{0}| RMM LogEvent {1}: {2} |from {3}",
                            DateTime.Now.ToString("yyy.MM.dd.HH.mm.ss.fff"),
                            msgKey,
                            String.Join(":", (string[])parms), module));
        }
    }
}
