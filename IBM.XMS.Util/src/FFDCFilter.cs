using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace IBM.XMS.Util
{
    /// <summary>
    /// First failure data capture: writes a record of an unexpected exception (or of a probe
    /// point reached without one) with its source, probe id, the calling object and any extra
    /// data, to the FFDC file, and traces it. The file is
    /// [ffdcDirectory]/[FFDCFileBaseName]_[pid].log; the directory comes from
    /// XMSTraceAdapter.FFDCDirectory, else the "ffdcDirectory" attribute of the trace section,
    /// else the current directory. The "ffdc" attribute of the trace section set to false, or
    /// SetState(false), turns the records off. Nothing here throws to the caller.
    /// </summary>
    public sealed class FFDCFilter
    {
        private const string FFDC_DEFAULT_BASENAME = "xms_ffdc";

        private static readonly TraceComponent tc = Tr.Register(typeof(FFDCFilter), "XmsUtil", null);
        private static readonly object writeLock_ = new object();
        private static volatile bool enabled_ = true;
        private static int recordCount_ = 0;

        private FFDCFilter()
        {
        }

        /// <summary>
        /// Turns the writing of records on or off.
        /// </summary>
        public static void SetState(bool enabled)
        {
            enabled_ = enabled;
        }

        public static void ProcessException(Exception ex, string sourceId, string probeId)
        {
            ProcessException(ex, sourceId, probeId, null, null);
        }

        public static void ProcessException(Exception ex, string sourceId, string probeId,
            Object callerThis, params Object[] objectArray)
        {
            try
            {
                if (tc.EventEnabled)
                {
                    Tr.Event(tc, "FFDC " + probeId + " from " + sourceId + ": " + (ex == null ? "no exception" : ex.ToString()));
                }
                if (!enabled_ || !FfdcConfigured())
                {
                    return;
                }

                string record = FormatRecord(ex, sourceId, probeId, callerThis, objectArray);
                string path = FfdcFilePath();
                lock (writeLock_)
                {
                    File.AppendAllText(path, record);
                }
            }
            catch (Exception writeEx)
            {
                // A failure data capture must never disturb the failing code path it reports.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "FFDC record " + probeId + " not written: " + writeEx.Message);
                }
            }
        }

        /// <summary>
        /// Writes a record for a probe point reached without an exception.
        /// </summary>
        public static void WriteFFST(string sourceId, string probeId, Object callerThis, params Object[] objectArray)
        {
            ProcessException(null, sourceId, probeId, callerThis, objectArray);
        }

        private static bool FfdcConfigured()
        {
            string flag = ConfigMgr.ReadString(TraceConfig.TRACE_SECTION, TraceConfig.FFDC_FLAG);
            bool on;
            return !(flag != null && Boolean.TryParse(flag.Trim(), out on) && !on);
        }

        private static string FfdcFilePath()
        {
            string dir = XMSTraceAdapter.FFDCDirectory;
            if (dir == null || dir.Trim().Length == 0)
            {
                dir = ConfigMgr.ReadString(TraceConfig.TRACE_SECTION, TraceConfig.FFDC_DIRECTORY);
            }
            if (dir == null || dir.Trim().Length == 0)
            {
                dir = Environment.CurrentDirectory;
            }
            string baseName = XMSTraceAdapter.FFDCFileBaseName;
            if (baseName == null || baseName.Trim().Length == 0)
            {
                baseName = FFDC_DEFAULT_BASENAME;
            }
            return Path.Combine(dir.Trim(), baseName.Trim() + "_" + Process.GetCurrentProcess().Id + ".log");
        }

        private static string FormatRecord(Exception ex, string sourceId, string probeId,
            Object callerThis, Object[] objectArray)
        {
            StringBuilder sb = new StringBuilder();
            int number = Interlocked.Increment(ref recordCount_);
            sb.AppendLine("----------------------------------------------------------------------");
            sb.AppendLine("FFDC record " + number + "   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
            sb.AppendLine("Product    :- " + Tr.XMS_FORMAL_NAME);
            sb.AppendLine("Probe Id   :- " + probeId);
            sb.AppendLine("Source     :- " + sourceId);
            sb.AppendLine("Thread     :- " + Thread.CurrentThread.ManagedThreadId + " " + Thread.CurrentThread.Name);
            sb.AppendLine("Exception  :- " + (ex == null ? "(none)" : ex.ToString()));
            if (ex == null)
            {
                sb.AppendLine("Stack      :- " + Environment.StackTrace);
            }
            if (callerThis != null)
            {
                sb.AppendLine("Caller     :- " + callerThis.GetType().FullName + " " + SafeToString(callerThis));
            }
            if (objectArray != null)
            {
                for (int i = 0; i < objectArray.Length; i++)
                {
                    sb.AppendLine("Data[" + i + "]    :- " + SafeToString(objectArray[i]));
                }
            }
            return sb.ToString();
        }

        private static string SafeToString(Object o)
        {
            if (o == null)
            {
                return "null";
            }
            try
            {
                byte[] bytes = o as byte[];
                if (bytes != null)
                {
                    return Hex.ToString(bytes);
                }
                return o.ToString();
            }
            catch (Exception e)
            {
                return "<" + o.GetType().FullName + ": " + e.GetType().Name + ">";
            }
        }
    }
}
