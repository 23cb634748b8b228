// Stand-in for the outside queue-manager client library (amqmdnet): its common services (message
// texts with inserts, trace entry points that write nothing, code-page conversion) and the client
// configuration.
using System;
using System.Diagnostics;
using System.Text;

namespace IBM.WMQ
{
    /// <summary>
    /// Message display with inserts, trace entry points and code-page conversion. Message texts are
    /// kept for the message numbers the callers display (those of the endmqdnm command).
    /// </summary>
    public class CommonServices
    {
        // destination bit that sends a message to the console; other destinations go to the error stream
        private const uint DestinationConsole = 32u;

        private static readonly object insertLock = new object();

        public static Type CommonServicesClass { get; set; }
        public static string CommentInsert1 { get; set; }
        public static string CommentInsert2 { get; set; }
        public static uint ArithInsert1 { get; set; }

        /// <summary>Clears the inserts so a message shows only those set after this call.</summary>
        public static void SetValidInserts()
        {
            lock (insertLock)
            {
                CommentInsert1 = null;
                CommentInsert2 = null;
                ArithInsert1 = 0;
            }
        }

        public static void DisplayCopyright()
        {
            Console.Out.WriteLine(Process.GetCurrentProcess().ProcessName + " (queue-manager client stand-in)");
        }

        /// <summary>Prints the text of a message number with the current inserts.</summary>
        public static void DisplayMessage(string qmgrName, uint messageId, uint destination)
        {
            string text = MessageText(qmgrName, messageId);
            if ((destination & DestinationConsole) != 0)
            {
                Console.Out.WriteLine(text);
            }
            else
            {
                Console.Error.WriteLine(text);
            }
        }

        private static string QmText(string name)
        {
            return String.IsNullOrEmpty(name) ? "the default queue manager" : "queue manager '" + name + "'";
        }

        internal static string MessageText(string qmgrName, uint messageId)
        {
            string i1 = CommentInsert1, i2 = CommentInsert2;
            switch (messageId)
            {
                case 33680u:
                    return "Usage: endmqdnm [-m QMgrName] -q QueueName";
                case 1073775505u:
                    return "Unexpected command-line option '" + i1 + "'.";
                case 1073775506u:
                    return "The command-line option " + i1 + " is required.";
                case 1073775507u:
                    return "The command-line option '" + i1 + "' is not valid.";
                case 1073775508u:
                    return "The queue manager name is not valid: " + QmText(i1) + " does not exist.";
                case 1073775509u:
                    return QmText(i1) + " is not available.";
                case 1073775510u:
                    return "Queue '" + i1 + "' does not exist on " + QmText(qmgrName) + ".";
                case 1073775511u:
                    return "Unexpected queue-manager error, reason code " + ArithInsert1 + ".";
                case 1073775512u:
                    return "Unexpected exception: " + i1 + (i2 != null ? Environment.NewLine + i2 : "");
                default:
                    return "Message " + messageId + ": " + i1 + " " + i2 + " " + ArithInsert1;
            }
        }

        public static void TraceEntry(uint component, uint method)
        {
        }

        public static void TraceExit(uint component, uint method, int returnCode)
        {
        }

        public static void TraceText(uint component, uint method, string text)
        {
        }

        public static void TraceText(string text)
        {
        }

        public static void TraceDetail(uint component, uint method, ushort level, string text)
        {
        }

        public static void TraceDetail(ushort level, string text)
        {
        }

        /// <summary>
        /// Converts text from one coded character set to another. Returns 0 when converted (the result
        /// in target/targetLength), otherwise 2 with errorCode set.
        /// </summary>
        public static uint ConvertString(string objectId, int sourceCcsid, int targetCcsid, byte[] source, int sourceLength,
            out byte[] target, ref int targetLength, int options, out uint errorCode)
        {
            target = null;
            errorCode = 0;
            try
            {
                Encoding from = Ccsid.GetEncoding(sourceCcsid);
                Encoding to = Ccsid.GetEncoding(targetCcsid);
                target = Encoding.Convert(from, to, source, 0, sourceLength);
                targetLength = target.Length;
                return 0;
            }
            catch (Exception)
            {
                errorCode = (uint)MQC.MQRC_UNEXPECTED_ERROR;
                return (uint)MQC.MQCC_FAILED;
            }
        }
    }

    /// <summary>Maps coded character set ids to .NET encodings.</summary>
    internal static class Ccsid
    {
        internal static Encoding GetEncoding(int ccsid)
        {
            switch (ccsid)
            {
                case 0:
                case 1208:
                    return new UTF8Encoding(false);
                case 1200:
                case 13488:
                    return Encoding.BigEndianUnicode;
                case 819:
                    return Encoding.GetEncoding(28591);
                case 367:
                    return Encoding.ASCII;
                case 37:
                    return Encoding.GetEncoding("IBM037");
                default:
                    return Encoding.GetEncoding(ccsid);
            }
        }
    }

    /// <summary>
    /// Base of the callers' own common-services classes: process facts and overridable trace methods
    /// (which write nothing here).
    /// </summary>
    public abstract class ManagedCommonServices
    {
        private const string Vrmf = "7.0.1.0";

        protected static int processId;
        protected static int threadId;
        protected static string processName;
        protected static string productName;
        protected static string vrmf;
        protected static string cmvcLevelName;
        protected static DateTime buildDate;
        protected static bool traceIsOn;
        protected static bool ffstIsOn;
        protected static bool logIsOn;

        static ManagedCommonServices()
        {
            Process p = Process.GetCurrentProcess();
            processId = p.Id;
            processName = p.ProcessName;
            threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            productName = "queue-manager client stand-in";
            vrmf = Vrmf;
            cmvcLevelName = "stand-in";
            buildDate = new DateTime(2000, 1, 1);
        }

        protected ManagedCommonServices()
        {
        }

        private static long Part(int index)
        {
            // Version parts come from the fixed string above, so GetMQVersion, GetMQRelease and
            // GetMQCSDApplied give 7, 0 and 1 on every machine, whereas the real client reports
            // the level that is installed.
            return Int64.Parse(Vrmf.Split('.')[index]);
        }

        public long GetMQVersion() { return Part(0); }
        public long GetMQRelease() { return Part(1); }
        public long GetMQCSDApplied() { return Part(2); }

        public virtual void TraceEnvironment() { }
        public virtual void TraceEntry(string objectId, uint component, uint method, object[] parameters) { }
        public virtual void TraceExit(string objectId, uint component, uint method, object result, int index, int returnCode) { }
        public void TraceExit(string objectId, uint component, uint method, int returnCode) { }
        public virtual void TraceData(string objectId, uint component, uint method, ushort level, string caption, uint offset, int length, byte[] buf) { }
        public virtual void TraceUserData(string objectId, uint component, uint method, ushort level, string caption, uint offset, int length, byte[] buf) { }
        public virtual void TraceDetail(string objectId, uint component, uint method, ushort level, string text) { }
        public virtual void TraceException(string objectId, uint component, uint method, Exception ex) { }
    }

    /// <summary>Names of traced functions; the stand-in names them by their numbers.</summary>
    public class FUNCID
    {
        public static string GetFunctionName(uint component, uint method)
        {
            return "Component" + component + ".Function" + method;
        }
    }

    /// <summary>Client configuration: each property is read from the environment variable of its name.</summary>
    public class MQClientCfg
    {
        public abstract class CfgProperty
        {
            internal readonly string Name;

            internal CfgProperty(string name)
            {
                Name = name;
            }
        }

        public class StringCfgProperty : CfgProperty
        {
            internal StringCfgProperty(string name) : base(name) { }
        }

        public class IntCfgProperty : CfgProperty
        {
            internal readonly int Default;

            internal IntCfgProperty(string name, int defaultValue) : base(name)
            {
                Default = defaultValue;
            }
        }

        public class BoolCfgProperty : CfgProperty
        {
            internal BoolCfgProperty(string name) : base(name) { }
        }

        public static readonly StringCfgProperty ENV_MQSERVER = new StringCfgProperty("MQSERVER");
        public static readonly StringCfgProperty ENV_MQCHLLIB = new StringCfgProperty("MQCHLLIB");
        public static readonly StringCfgProperty ENV_MQCHLTAB = new StringCfgProperty("MQCHLTAB");
        public static readonly StringCfgProperty ENV_MQCLNTCF = new StringCfgProperty("MQCLNTCF");
        public static readonly StringCfgProperty ENV_MQ_FILE_PATH = new StringCfgProperty("MQ_FILE_PATH");
        public static readonly StringCfgProperty ENV_MQ_LCLADDR = new StringCfgProperty("MQ_LCLADDR");
        public static readonly StringCfgProperty ENV_MQCCSID = new StringCfgProperty("MQCCSID");
        public static readonly StringCfgProperty ENV_MQIPADDRV = new StringCfgProperty("MQIPADDRV");
        public static readonly StringCfgProperty ENV_MQ_COMM = new StringCfgProperty("MQ_COMM");
        public static readonly StringCfgProperty ENV_MQ_READA = new StringCfgProperty("MQ_READA");
        public static readonly StringCfgProperty CLIENTEXITPATH_EXITSDEFAULTPATH = new StringCfgProperty("ExitsDefaultPath");
        public static readonly StringCfgProperty CLIENTEXITPATH_EXITSDEFAULTPATH64 = new StringCfgProperty("ExitsDefaultPath64");
        public static readonly StringCfgProperty XMS_ENV_PROVIDER_VERSION = new StringCfgProperty("XMSC_WMQ_OVERRIDEPROVIDERVERSION");
        public static readonly IntCfgProperty TCP_STRPORT = new IntCfgProperty("StrPort", 0);
        public static readonly IntCfgProperty TCP_ENDPORT = new IntCfgProperty("EndPort", 0);
        public static readonly IntCfgProperty TCP_CLNTRCVBUFFSIZE = new IntCfgProperty("ClntRcvBuffSize", 32768);
        public static readonly IntCfgProperty TCP_CLNTSNDBUFFSIZE = new IntCfgProperty("ClntSndBuffSize", 32768);
        public static readonly IntCfgProperty TCP_LINGER = new IntCfgProperty("Linger", 0);
        public static readonly IntCfgProperty MESSAGEBUFFER_MAXIMUMSIZE = new IntCfgProperty("MaximumSize", 100);
        public static readonly IntCfgProperty MESSAGEBUFFER_UPDATEPERCENTAGE = new IntCfgProperty("UpdatePercentage", -1);
        public static readonly IntCfgProperty MESSAGEBUFFER_PURGETIME = new IntCfgProperty("PurgeTime", 600);
        public static readonly IntCfgProperty ENV_MQRCVBLKTO = new IntCfgProperty("MQRCVBLKTO", 0);
        public static readonly IntCfgProperty ENV_MQRCVBLKMIN = new IntCfgProperty("MQRCVBLKMIN", 0);
        public static readonly BoolCfgProperty TCP_KEEPALIVE = new BoolCfgProperty("KeepAlive");
        public static readonly BoolCfgProperty ENV_MQPUT1DEFSYNC = new BoolCfgProperty("Put1DefaultAlwaysSync");

        public MQClientCfg()
        {
        }

        /// <summary>The stand-in has no configuration file: every value comes from the environment.</summary>
        public void FindAndParse()
        {
        }

        public string GetStringValue(StringCfgProperty p)
        {
            string value = Environment.GetEnvironmentVariable(p.Name);
            return String.IsNullOrEmpty(value) ? null : value;
        }

        public int GetIntValue(IntCfgProperty p)
        {
            int value;
            return Int32.TryParse(Environment.GetEnvironmentVariable(p.Name), out value) ? value : p.Default;
        }

        public bool GetBoolValue(BoolCfgProperty p)
        {
            string value = Environment.GetEnvironmentVariable(p.Name);
            return value != null && (value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase));
        }
    }
}
