using System;

using IBM.XMS.Util;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Thin wrappers that forward failure-data records to FFDCFilter, with entry and exit tracing.
    /// </summary>
    public class FFDCHelper
    {
        private static readonly TraceHelper trace_ =
                new TraceHelper(typeof(FFDCHelper));

        /// <summary>
        /// Writes a FFST record to the XMS FFST file.
        /// </summary>
        /// <param name="ex">The exception that was caught.</param>
        /// <param name="source">The calling method name.</param>
        /// <param name="probeId">The probe point. This should be unique for the code,
        /// and should be of the form "XC000n - xxx - 00s".</param>
        public static void ProcessException(System.Exception ex,
                                            String source,
                                            String probeId)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ProcessException(Exception,String,String)",
                             ex, source, probeId);
            }

            FFDCFilter.ProcessException(ex, source, probeId);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ProcessException(Exception,String,String)");
            }
        }

        /// <summary>
        /// Writes a FFST record to the XMS FFST file.
        /// </summary>
        /// <param name="ex">The exception that was caught.</param>
        /// <param name="source">The calling method name.</param>
        /// <param name="probeId">The probe point. This should be unique for the code,
        /// and should be of the form "XC000n - xxx - 00s".</param>
        /// <param name="caller">The calling object.</param>
        public static void ProcessException(System.Exception ex,
                                            String source,
                                            String probeId,
                                            Object caller)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ProcessException(Exception,String,String,Object)",
                             ex, source, probeId, caller);
            }

            FFDCFilter.ProcessException(ex, source, probeId, caller);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ProcessException(Exception,String,String,Object)");
            }
        }

        /// <summary>
        /// Writes a FFST record to the XMS FFST file.
        /// </summary>
        /// <param name="ex">The exception that was caught.</param>
        /// <param name="source">The calling method name.</param>
        /// <param name="probeId">The probe point. This should be unique for the code,
        /// and should be of the form "XC000n - xxx - 00s".</param>
        /// <param name="caller">The calling object.</param>
        /// <param name="args">Informational arguments that are to be logged.</param>
        public static void ProcessException(System.Exception ex,
                                            String source,
                                            String probeId,
                                            Object caller,
                                            params Object[] args)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ProcessException(Exception,String,String,Object,params Object [ ])",
                             ex, source, probeId, caller, args);
            }

            FFDCFilter.ProcessException(ex, source, probeId, caller, args);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ProcessException(Exception,String,String,Object,params Object [ ])");
            }
        }

        /// <summary>
        /// Writes a FFST record to the XMS FFST file.
        /// </summary>
        /// <param name="source">The calling method name.</param>
        /// <param name="probeId">The probe point. This should be unique for the code,
        /// and should be of the form "XC000n - xxx - 00s".</param>
        /// <param name="caller">The calling object.</param>
        /// <param name="args">Informational arguments that are to be logged.</param>
        public static void WriteFFST(String source,
                                     String probeId,
                                     Object caller,
                                     params Object[] args)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("WriteFFST(String,String,Object,params Object [ ])",
                             source, probeId, caller, args);
            }

            // A fresh exception with no stack trace is used so that a record can be written when
            // nothing was thrown.
            Exception e = new Exception();
            ProcessException(e, source, probeId, caller, args);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("WriteFFST(String,String,Object,params Object [ ])");
            }
        }


    } // End of class
}
