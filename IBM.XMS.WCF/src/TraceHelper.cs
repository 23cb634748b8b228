/*
 * Sends every trace call to two places at once: an XMS TraceComponent registered per class, and
 * one TraceSource shared by the whole assembly whose extra config attributes drive the XMS trace
 * adapter. The static constructor reads assembly metadata, sets up the adapter, creates the shared
 * source and watches the application config file, so that later edits re-run UpdateXmsTraceConfig.
 * Instance methods wrap entry, exit, catch, throw, finally, debug and error events, keeping a
 * per-thread nesting count in a locked table for the WCF side. Static helpers build XML trace
 * records for messages and exceptions and move the correlation activity id as messages are sent
 * and received.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.Xml;
using System.Resources;
using System.Reflection;
using IBM.XMS.Util;
using IBM.XMS.WCF.NLS;
using System.Threading;
using System.Xml.XPath;
using System.IO;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Each instance belongs to one traced class; all instances share the static trace source,
    /// depth table and enable flags below.
    /// </summary>
    public class TraceHelper
    {

        #region Fields

        // environment variable to enable Tracing
        private const string TRACE_ENABLE_ENVVAR = "WCF_TRACE_ON";
        // name of the trace source identifier that XMS uses for trace 
        // - must match <source> element in app.config file
        private const string TRACE_SOURCE_NAME = "IBM.XMS.WCF";	
        // product identifier on XMS trace header -should _not_ be translated
        private const string TRACE_PRODUCT_NAME = "IBM WebSphere MQ Custom Channel for Windows Communication Foundation";
        // base name of the output file for trace
        private const string TRACE_FILE_BASE_NAME = "wcf";
        // base name of the output file for FFDC records
        private const string FFDC_FILE_BASE_NAME = "wcfffdc";
        //Resource bundle whose base name is to be passed to Tr.Register Method
        private const string RES_ROOT = "IBM.XMS.WCF.NLS.WCFCHMessages";
        //Group to which the resource bundle belongs
        private const string GROUP = "WCFComms";
        // index specifier for return label appended to exit call text
        private const string EXIT_INDEX = " codePoint=";
        //Static string tag appended for trace on catch-any exception
        private const string CATCH_ANY = "  Catch Any Exception";
        // probe identifier used where no real one is available
        internal const string DUMMY_PROBEID = "????????";
        private static string wcfAssemblyVersion_ = "Unknown";
        /// <summary>
        /// Filled from the assembly Description attribute in the static constructor and printed on
        /// the trace header line labelled CMVC Level.
        /// </summary>
        private static string cmvcAssemblyLevel_ = "Unknown";
        // depth of entry and exit calls that are traced on the WCF trace source
        // - 0 means no entry/exit calls are traced there
        private const int DEPTH_OF_ENTRIES_TO_TRACE = 0;

        // instance of the watcher that checks for file change
        private static string configFileName_ = null;
        /// <summary>
        /// Held in a static field so the watcher stays referenced for the life of the domain; stays
        /// null if setup in the static constructor fails, and then config edits are not picked up.
        /// </summary>
        private static FileSystemWatcher fsw_ = null;

        /// <summary>
        /// Set once in the constructor by Tr.Register; every XMS-side call on this instance is
        /// gated by its EntryEnabled or DebugEnabled flags.
        /// </summary>
        private readonly TraceComponent  tc_;      // the trace component for this instance of the trace helper
        /// <summary>
        /// Created once in the static constructor and used by every instance and static helper, so
        /// all classes write to the same configured source.
        /// </summary>
        private static WcfXmsTraceSource wcfTraceSource_ = null; // trace source for XMS
        /// <summary>
        /// Last write time already acted on; OnConfigFileChanged compares against it to ignore
        /// repeated watcher events for the same save.
        /// </summary>
        private static DateTime configFileLastChange_;

        /// <summary>
        /// Maps each Thread object to a boxed int nesting depth for Entry/Exit on the WCF side;
        /// every read and write happens inside lock(traceDepths).
        /// </summary>
        private static Hashtable traceDepths = new Hashtable();
        /// <summary>
        /// Recomputed by UpdateXmsTraceConfig from the shared switch; true when the switch passes
        /// Start, Stop, Suspend or Resume events.
        /// </summary>
        private static bool wcfEntryTraceEnabled = false;
        /// <summary>
        /// Recomputed by UpdateXmsTraceConfig; true when the switch passes Information, Verbose,
        /// Error, Critical or Warning events.
        /// </summary>
        private static bool wcfDebugTraceEnabled = false; 

        // Static constructor to do one-time initialization at startup
        static TraceHelper()
        {
            //
            // Set version strings of the assembly
            //

            Assembly asm = Assembly.GetExecutingAssembly();

            // asm billing string
            object[] objs = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            // GetCustomAttributes returns an empty array when the attribute is absent, so the
            // length test keeps the default "Unknown".
            if (objs != null && objs.Length > 0)
            {
                string asmVersion = ((AssemblyInformationalVersionAttribute)objs[0]).InformationalVersion;
                if (asmVersion != null)
                {
                    asmVersion = asmVersion.Trim();
                    if (asmVersion.Length > 0 && asmVersion.Equals("0.0.0.0") == false)
                    {
                        wcfAssemblyVersion_ = asmVersion;
                    }
                }
            }

            // CMVC information from Description metadata
            objs = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            // Same pattern as above: only a non-blank, trimmed Description replaces the default.
            if (objs != null && objs.Length > 0)
            {
                string asmCMVC = ((AssemblyDescriptionAttribute)objs[0]).Description;
                if (asmCMVC != null)
                {
                    asmCMVC = asmCMVC.Trim();
                    if (asmCMVC.Length > 0)
                    {
                        cmvcAssemblyLevel_ = asmCMVC;
                    }
                }
            }

            //
            // Prepare the XMS Trace classes
            //

            XMSTraceAdapter.TraceFileBaseName = TRACE_FILE_BASE_NAME;
            // The base names and header are set on the adapter before UpdateXmsTraceConfig below
            // calls LoadTraceSpecifications, so the first trace files already use them.
            XMSTraceAdapter.FFDCFileBaseName = FFDC_FILE_BASE_NAME;
            // The registered header prints the product name and the two version strings resolved
            // just above.
            XMSTraceAdapter.RegisterExternalTraceHeader(new WcfXmsTraceHeader());

            // Create the XMS trace source for the class
            wcfTraceSource_ = new WcfXmsTraceSource(TRACE_SOURCE_NAME);
            // Applies the config attributes read at startup; after this the same call runs again
            // only from the config file watcher.
            UpdateXmsTraceConfig(wcfTraceSource_);

            //
            // Now set up a file watcher to catch dynamic changes to the config file
            //
            try
            {
                // The config file path of the current AppDomain; if anything here throws, the
                // catch below leaves tracing on the startup settings only.
                configFileName_ = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                // setup last-change time of file
                FileInfo oFileInfo = new FileInfo(configFileName_);
                // Seeds the last-change time so the first watcher event for an unchanged file does
                // nothing.
                configFileLastChange_ = oFileInfo.LastWriteTime;

                fsw_ = new FileSystemWatcher();
                // The watcher is pointed at the config file's folder and filtered to its exact
                // file name, so other files in that folder raise no events.
                fsw_.Path = Path.GetDirectoryName(configFileName_);
                fsw_.Filter = Path.GetFileName(configFileName_);
                // FileName catches renames and LastWrite catches saves; Created and Deleted are
                // routed to the same handler.
                fsw_.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                fsw_.Changed += new FileSystemEventHandler(OnConfigFileChanged);
                fsw_.Created += new FileSystemEventHandler(OnConfigFileChanged);
                fsw_.Deleted += new FileSystemEventHandler(OnConfigFileChanged);
                // Renames use a different delegate type, so a small adapter method forwards them
                // to OnConfigFileChanged.
                fsw_.Renamed += new RenamedEventHandler(OnConfigFileRenamed);
                // Events start only after all handlers are attached, so no change is reported to a
                // half-built watcher.
                fsw_.EnableRaisingEvents = true;
            }
            catch
            {
                // just drop through if there is any problems setting this up
            }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Registers the given type with the XMS trace system under the WCFComms group and the
        /// message bundle in RES_ROOT, so NLS message keys resolve for this class.
        /// </summary>
        public TraceHelper(Type className)
        {
            //
            // Must register an NLS resource bundle name to get NLS
            // message support.
            //            

            Assembly asm = ResourceHelper.Assembly;
            // The returned TraceComponent is kept for the life of this helper and decides XMS-side
            // entry and debug output.
            tc_ = Tr.Register(className, GROUP, RES_ROOT, ref asm);
        }


        #endregion


        #region Properties

        public TraceComponent TcInstance
        {
            // Exposes the registered component for callers that need to use Tr directly.
            get { return tc_; }
        }

        /// <summary>
        /// True if either sink wants entry/exit output, so callers can skip building arguments when
        /// both are off.
        /// </summary>
        public bool EntryEnabled { get { return tc_.EntryEnabled || WCFEntryEnabled; } }
        /// <summary>
        /// True if either the XMS component or the WCF switch wants debug-level output.
        /// </summary>
        public bool DebugEnabled { get { return tc_.DebugEnabled || WCFDebugEnabled; } }
        private bool WCFEntryEnabled { get { return wcfEntryTraceEnabled; } }
        private bool WCFDebugEnabled { get { return wcfDebugTraceEnabled; } }

        #endregion


        #region Public Methods


        // ---------------------------------------------------------
        // Entry trace support
        // ---------------------------------------------------------

        public void Entry(String methodSignature)
        {
            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // No argument array is passed on this overload, so the XMS entry record carries
                // the signature alone.
                Tr.Entry(tc_, methodSignature, null);
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            // The whole read-increment-write happens under one lock because the table is shared by
            // all threads and instances.
            lock (traceDepths)
            {
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];

                // A thread already in the table has made an earlier Entry; its count goes up by
                // one, e.g. 2 becomes 3 on a third nested call.
                if (oDepth != null)
                {
                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) + 1;
                    // The boxed value is replaced by removing and re-adding the key, since
                    // Hashtable.Add throws if the key is still present.
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                }
                else
                {
                    // First Entry on this thread starts the count at 1.
                    oDepth = 1;
                }

                traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);

                // A Start event is written only while the depth is within
                // DEPTH_OF_ENTRIES_TO_TRACE, which limits the WCF source to outer calls.
                if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                {
                    wcfTraceSource_.TraceEvent(TraceEventType.Start, 0, methodSignature);
                    // Flushed at once so the entry record reaches the listeners even if the
                    // process stops soon after.
                    wcfTraceSource_.Flush();
                }
            }
        }


        /// <summary>
        /// Same depth bookkeeping as the single-argument Entry, but the arguments go to both sinks.
        /// </summary>
        public void Entry(String methodSignature, params Object[] objs)
        {
            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // The params array goes to the XMS entry record unchanged.
                Tr.Entry(tc_, methodSignature, objs);
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            lock (traceDepths)
            {
                // Reads this thread's current depth; null means no earlier Entry on this thread.
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];

                if (oDepth != null)
                {
                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) + 1;
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                }
                else
                {
                    oDepth = 1;
                }

                // Re-inserts the new depth after the Remove above, because Add throws on an
                // existing key.
                traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);

                if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                {
                    // Writes the Start event with objs as format arguments, then the same objects
                    // as a separate data record.
                    wcfTraceSource_.TraceEvent(TraceEventType.Start, 0, methodSignature, objs);
                    wcfTraceSource_.TraceData(TraceEventType.Information, 0, objs);
                    wcfTraceSource_.Flush();
                }
            }
        }



        // ---------------------------------------------------------
        // Exit trace support
        // ---------------------------------------------------------

        public void Exit(String methodSignature, int codePoint)
        {
            // The code point is appended after EXIT_INDEX, e.g. ("Open", 3) gives "Open
            // codePoint=3", so separate exit paths of a method can be told apart.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);

            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // XMS exit trace is gated by the entry flag, matching Entry so the records pair
                // up.
                Tr.Exit(tc_, tempMethodSignature, null);
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            // Exit undoes the Entry count for this thread under the same shared lock.
            lock (traceDepths)
            {
                // Get the value for a thread.
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];

                // Without an earlier Entry on this thread there is no counter, and nothing is
                // traced or changed on the WCF side.
                if (oDepth != null)
                {
                    // The Stop event is checked against the depth before it is decremented, so it
                    // pairs with the Start written at the same depth.
                    if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                    {
                        wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, tempMethodSignature);
                        // Flushed so the exit record is written in step with the entry record.
                        wcfTraceSource_.Flush();
                    }

                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) - 1;
                    // Remove then Add replaces the stored count, e.g. depth 2 becomes 1 on leaving
                    // the inner call.
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                    traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);
                }
            }
        }


        /// <summary>
        /// Without a code point the signature ends with the bare EXIT_INDEX text, e.g. "Open
        /// codePoint=".
        /// </summary>
        public void Exit(String methodSignature)
        {
            // Suffix without a number, giving the same label form as the code-point overloads.
            String tempMethodSignature = methodSignature + EXIT_INDEX;

            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // Passes no return data to the XMS exit record.
                Tr.Exit(tc_, tempMethodSignature, null);
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            lock (traceDepths)
            {
                // Get the value for a thread.
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];

                // A thread with no stored count is left untouched.
                if (oDepth != null)
                {
                    // Tested at the pre-decrement depth, as in the other Exit overloads.
                    if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                    {
                        wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, tempMethodSignature);
                        wcfTraceSource_.Flush();
                    }

                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) - 1;
                    // Stores the lowered count back for this thread.
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                    traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);
                }
            }
        }


        /// <summary>
        /// Like Exit(signature, codePoint) but also reports the return value on both sinks.
        /// </summary>
        public void Exit(String methodSignature, Object returnValue, int codePoint)
        {
            // For example ("Read", 7) gives "Read codePoint=7" as the label for this exit.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);

            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // The return value is wrapped in a one-element array as the XMS exit argument.
                Tr.Exit(tc_, tempMethodSignature, new Object[] { returnValue });
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            lock (traceDepths)
            {
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];
                // Nothing is done on the WCF side when this thread never called Entry.
                if (oDepth != null)
                {
                    if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                    {
                        // The return value is passed both as a format argument of the Stop event
                        // and as a separate data record below.
                        wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, tempMethodSignature, new Object[] { returnValue });
                        wcfTraceSource_.TraceData(TraceEventType.Information, 0, new Object[] { returnValue });
                        wcfTraceSource_.Flush();
                    }

                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) - 1;
                    // Lowers this thread's depth after tracing, keeping Entry and Exit balanced.
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                    traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);
                }
            }
        }


        /// <summary>
        /// Return-value exit without a code point; the label ends in the bare EXIT_INDEX text.
        /// </summary>
        public void Exit(String methodSignature, Object returnValue)
        {
            // Label such as "Read codePoint=" with nothing after the equals sign.
            String tempMethodSignature = methodSignature + EXIT_INDEX;

            //
            // deal with XMS TraceComponent
            //

            if (tc_.EntryEnabled)
            {
                // Return value wrapped as the single XMS exit argument.
                Tr.Exit(tc_, tempMethodSignature, new Object[] { returnValue });
            }


            //
            // now deal with WCF TraceSource
            //

            object oDepth;
            lock (traceDepths)
            {
                // Get the value for a thread.
                oDepth = traceDepths[System.Threading.Thread.CurrentThread];

                // Only threads with a stored depth are traced and decremented.
                if (oDepth != null)
                {
                    // Same depth check as the other Exit overloads, before the decrement.
                    if ((int)oDepth <= DEPTH_OF_ENTRIES_TO_TRACE)
                    {
                        wcfTraceSource_.TraceEvent(TraceEventType.Stop, 0, tempMethodSignature, new Object[] { returnValue });
                        wcfTraceSource_.TraceData(TraceEventType.Information, 0, new Object[] { returnValue });
                        wcfTraceSource_.Flush();
                    }

                    // Specify a new value corresponding to the object.
                    oDepth = ((int)oDepth) - 1;
                    traceDepths.Remove(System.Threading.Thread.CurrentThread);
                    // Writes back the decremented depth after the Remove above.
                    traceDepths.Add(System.Threading.Thread.CurrentThread, oDepth);
                }
            }
        }



        // ---------------------------------------------------------
        // Catch block methods
        // ---------------------------------------------------------

        public void catchBlock(String methodSignature, int codePoint)
        {
            // The label gets both the code point and CATCH_ANY, e.g. "Open codePoint=3  Catch Any
            // Exception", marking a catch with no exception object.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint) + CATCH_ANY;

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // XMS catch records use the debug flag rather than the entry flag.
                Tr.Debug(tc_, tempMethodSignature, null);
            }


            //
            // now deal with WCF TraceSource
            //

            wcfTraceSource_.TraceEvent(TraceEventType.Error, 0, methodSignature);
            // The WCF side gets a plain Error event carrying only the bare signature, without code
            // point or suffix, and is not gated by depth.
            wcfTraceSource_.Flush();
        }


        /// <summary>
        /// Records a caught exception on both sinks: as debug data on XMS and as a full XML
        /// exception record on the WCF source.
        /// </summary>
        public void catchBlock(String methodSignature, Exception e, int codePoint)
        {
            // The labelled signature is reused as the MethodName element of the XML record.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // The exception object itself is the single debug argument.
                Tr.Debug(tc_, tempMethodSignature, new Object[] { e });
            }

            // Builds the XML exception record only if the shared switch passes Error events.
            WcfException(e, tempMethodSignature);
        }


        /// <summary>
        /// Same as the code-point overload, with the bare EXIT_INDEX suffix in the label.
        /// </summary>
        public void catchBlock(String methodSignature, Exception e)
        {
            // Label ends with "codePoint=" and no number.
            String tempMethodSignature = methodSignature + EXIT_INDEX;

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // XMS debug record carrying the exception.
                Tr.Debug(tc_, tempMethodSignature, new Object[] { e });
            }

            // Passes the unnumbered label as the method name in the XML record.
            WcfException(e, tempMethodSignature);
        }




        // ---------------------------------------------------------
        // Throw block methods
        // ---------------------------------------------------------

        public void throwBlock(String methodSignature, Exception e, int codePoint)
        {
            // Records an exception just before it is thrown, using the same two-sink path as
            // catchBlock.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // XMS side gated by the debug flag, with the exception as argument.
                Tr.Debug(tc_, tempMethodSignature, new Object[] { e });
            }

            // WCF side gets the XML exception record described in WcfTraceData.
            WcfException(e, tempMethodSignature);
        }


        /// <summary>
        /// Unnumbered variant of throwBlock.
        /// </summary>
        public void throwBlock(String methodSignature, Exception e)
        {
            // Label such as "Send codePoint=".
            String tempMethodSignature = methodSignature + EXIT_INDEX;

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // Exception passed as the single XMS debug argument.
                Tr.Debug(tc_, tempMethodSignature, new Object[] { e });
            }

            // Writes the Error-level XML exception record to the shared source.
            WcfException(e, tempMethodSignature);
        }




        // ---------------------------------------------------------
        // Finally block methods
        // ---------------------------------------------------------

        public void finallyBlock(String methodSignature, int codePoint)
        {
            // The label keeps the code point for the XMS record only.
            String tempMethodSignature = methodSignature + EXIT_INDEX + Convert.ToString(codePoint);

            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // XMS finally records carry no data, only the label.
                Tr.Debug(tc_, tempMethodSignature, null);
            }


            //
            // now deal with WCF TraceSource
            //

            wcfTraceSource_.TraceEvent(TraceEventType.Verbose, 0, methodSignature);
            // The WCF side writes a Verbose event with the bare signature and flushes it.
            wcfTraceSource_.Flush();
        }


        // ---------------------------------------------------------
        // Debug methods
        // ---------------------------------------------------------

        public void Debug(String msg, params Object[] objs)
        {
            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // The message and its objects are handed to the XMS debug record as they are.
                Tr.Debug(tc_, msg, objs);
            }


            //
            // now deal with WCF TraceSource
            //

            wcfTraceSource_.TraceEvent(TraceEventType.Information, 0, msg, objs);
            // On the WCF side msg is a composite format string filled from objs, written as
            // Information and flushed.
            wcfTraceSource_.Flush();
        }


        // ---------------------------------------------------------
        // Error methods
        // ---------------------------------------------------------

        public void Error(String msgKey, params Object[] objs)
        {
            //
            // deal with XMS TraceComponent
            //

            if (tc_.DebugEnabled)
            {
                // The key names a message in the registered NLS bundle; the XMS error record is
                // gated by the component's debug flag.
                Tr.Error(tc_, msgKey, objs);
            }


            //
            // now deal with WCF TraceSource
            //

            wcfTraceSource_.TraceEvent(TraceEventType.Error, 0, msgKey, objs);
            // The WCF side writes the raw key as the format string with objs as arguments, at
            // Error level.
            wcfTraceSource_.Flush();
        }


        #endregion


        #region WCF XMS Tracing Methods

        /// <summary>
        /// Writes an XML trace record with the message headers and then the Message object itself
        /// as data; both calls are filtered by the shared switch.
        /// </summary>
        public static void WcfMessageSent(Message msg)
        {
            // Has no exception, so the record carries only the message header block.
            WcfTraceData(TraceEventType.Information,
                        "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageSent.aspx",
                        "Sent a message over channel",
                        "method",
                        null, // No exception      
                        msg
                  );
            // A second, plain data record so listeners that render objects get the message too.
            wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);

        }

        /// <summary>
        /// Before tracing a received message, picks the activity that the trace records will be
        /// correlated with.
        /// </summary>
        public static void WcfMessageReceived(Message msg)
        {
            // Skips the activity and header work entirely unless Information or Transfer events
            // would pass the switch.
            if ((wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information) == true) ||
                (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Transfer) == true))
            {
                // A new activity is set first, so the records below have an activity even when the
                // message carries none.
                Trace.CorrelationManager.ActivityId = Guid.NewGuid();
                Guid activityId = new Guid();

                // Looks for an ActivityId header in the ServiceModel diagnostics namespace;
                // FindHeader returns -1 when absent.
                int index = msg.Headers.FindHeader("ActivityId", "http://schemas.microsoft.com/2004/09/ServiceModel/Diagnostics");

                if (index >= 0)
                {
                    // Read the header directly
                    activityId = msg.Headers.GetHeader<Guid>(index);
                }

                // When a header value was read, a transfer to that id is traced and it becomes the
                // current activity, linking this trace to the sender's.
                if (activityId != new Guid())
                {
                    // Transfer is traced from the fresh activity set above to the message's own
                    // activity.
                    wcfTraceSource_.TraceTransfer(10, "Starting to proces new message", activityId);
                    Trace.CorrelationManager.ActivityId = activityId;
                    
                }

                // The XML record is written under whichever activity was chosen above.
                WcfTraceData(TraceEventType.Information,
                            "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageReceived.aspx", 
                            "Received a message over channel",
                            "method",
                            null, // No exception
                            msg
                    );
                // Also emits the Message object as a plain data record.
                wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
            }
        }

        /// <summary>
        /// After tracing a response, moves the thread to a new activity so later records do not mix
        /// with this exchange.
        /// </summary>
        public static void WcfResponseSent(Message msg)
        {
            // Same gate as WcfMessageReceived: Information or Transfer must pass the switch.
            if ((wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information) == true ) ||
                (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Transfer) == true ))
            {
                // XML record for the response, written under the current activity before it
                // changes.
                WcfTraceData(TraceEventType.Information,
                            "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageSent.aspx",
                            "Sent a response message over channel",
                            "method",
                            null, // No exception
                            msg
                    );
                wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
                // The fresh id is traced as a transfer target and then made current for the next
                // message on this thread.
                Guid activityId = Guid.NewGuid();
                wcfTraceSource_.TraceTransfer(10, "Next message", activityId);
                Trace.CorrelationManager.ActivityId = activityId;
            }
        }

        /// <summary>
        /// Traces an incoming response under the activity id it carries, then starts a fresh one.
        /// </summary>
        public static void WcfResponseReceived(Message msg)
        {
            // Unlike the other receive path, this one is gated on Information alone.
            if (wcfTraceSource_.Switch.ShouldTrace(TraceEventType.Information) == true)
            {
                Guid activityId = new Guid();

                // Reads the ActivityId header if present; -1 means none and the current activity
                // is kept.
                int index = msg.Headers.FindHeader("ActivityId", "http://schemas.microsoft.com/2004/09/ServiceModel/Diagnostics");

                if (index >= 0)
                {
                    // Read the header directly
                    activityId = msg.Headers.GetHeader<Guid>(index);
                }

                // Adopts the message's activity only when a header value was read; no transfer
                // event is traced here.
                if (activityId != new Guid())
                {
                    Trace.CorrelationManager.ActivityId = activityId;
                }

                // XML record with message headers, written under the adopted or existing activity.
                WcfTraceData(TraceEventType.Information,
                                "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Channels.MessageReceived.aspx",
                                "Received a response message over channel",
                                "method",
                                null, // No exception
                                msg
                        );
                wcfTraceSource_.TraceData(TraceEventType.Information, 0, msg);
                // After the response is traced, a new activity is set so later records are not
                // grouped with this response.
                Guid ActivityId = Guid.NewGuid();
                Trace.CorrelationManager.ActivityId = ActivityId;
            }
        }

        /// <summary>
        /// Wraps an exception as an Error-level XML trace record; the exception's inner chain is
        /// included by WcfWriteException.
        /// </summary>
        public static void WcfException(Exception e, String method)
        {
            // No Message is passed, so the record has only the exception block.
            WcfTraceData(TraceEventType.Error,
                            "http://msdn.microsoft.com/en-US/library/System.ServiceModel.Diagnostics.ThrowingException.aspx",
                            "Throwing an exception",
                            method,
                     e,
                     null // No Message
                     );
        }

        /// <summary>
        /// Builds one XML trace record in memory and writes it to the shared source as data, so
        /// listeners receive an XPathNavigator rather than a string.
        /// </summary>
        private static void WcfTraceData(TraceEventType traceType, string traceId, string text, string methodName, 
                                            Exception ex, Message msg)
        {
            // Need to build a trace record in XML and include it as extendedData.
            if (wcfTraceSource_.Switch.ShouldTrace(traceType) == true)
            {
                // The switch is checked before any XML is built, so disabled levels cost only the
                // ShouldTrace call.
                MemoryStream ms = new MemoryStream();
                XmlDictionaryWriter xml = XmlDictionaryWriter.CreateTextWriter(ms);

                xml.WriteStartElement("TraceRecord");
                // The root element is written in its own default namespace.
                xml.WriteAttributeString("xmlns", "http://schemas.microsoft.com/2004/10/E2ETraceEvent/TraceRecord");

                // The fixed elements are written in this order: identifier, description, AppDomain
                // name, method name and source name.
                xml.WriteElementString("TraceIdentifier", traceId);
                xml.WriteElementString("Description", text);
                xml.WriteElementString("AppDomain", AppDomain.CurrentDomain.FriendlyName);
                xml.WriteElementString("MethodName", methodName);
                xml.WriteElementString("Source", TRACE_SOURCE_NAME);
                if (ex != null)
                {
                    // Exception details are written only when an exception was given.
                    WcfWriteException(xml, ex);  // Include exception record if it is non Null
                }
                if (msg != null)
                {
                    // Message headers are written only when a message was given.
                    WcfWriteMessageRecord(xml, msg);  // Include message header record if it is non Null
                }
                // Closes TraceRecord, after any nested exception or message blocks.
                xml.WriteEndElement();

                // write to stream 
                xml.Flush();
                // The writer must be flushed and the stream rewound to the start before
                // XPathDocument reads it, or it would see nothing.
                ms.Position = 0;
                XPathDocument xpathdoc = new XPathDocument(ms);
                // The navigator over the parsed record is passed as the trace data object.
                wcfTraceSource_.TraceData(traceType, 0, xpathdoc.CreateNavigator());
                xml.Close();
                // The writer and stream are closed only after the record has been parsed and
                // traced.
                ms.Close();
            }
        }

        /// <summary>
        /// Writes one Exception element with type, message, stack trace and ToString text, then
        /// recurses into InnerException.
        /// </summary>
        private static void WcfWriteException(XmlWriter xml, Exception ex)
        {
            xml.WriteStartElement("Exception");

            xml.WriteElementString("ExceptionType", ex.GetType().ToString());
            xml.WriteElementString("Message", ex.Message);
            // StackTrace is null for an exception that was never thrown; WriteElementString then
            // writes an empty element.
            xml.WriteElementString("StackTrace", ex.StackTrace);
            xml.WriteElementString("ExceptionString", ex.ToString());

            // Each inner exception is nested as InnerException/Exception, so a chain of three
            // exceptions gives three levels of nesting.
            if (ex.InnerException != null)
            {
                xml.WriteStartElement("InnerException");
                WcfWriteException(xml, ex.InnerException);
                xml.WriteEndElement();
            }
            // Closes this level's Exception element after any nested inner ones.
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes an ExtendedData block holding every message header in order; the message body is
        /// not written.
        /// </summary>
        private static void WcfWriteMessageRecord(XmlWriter xml, Message msg)
        {
            xml.WriteStartElement("ExtendedData");
            xml.WriteAttributeString("xmlns", "http://schemas.microsoft.com/2006/08/ServiceModel/MessageTraceRecord");

            xml.WriteStartElement("MessageHeaders");
            // Headers are written by index, from 0 to Count - 1, straight into the record's
            // writer.
            for (int i = 0; i < msg.Headers.Count; ++i)
            {
                msg.Headers.WriteHeader(i, xml);
            }
            // Closes MessageHeaders and then ExtendedData.
            xml.WriteEndElement();

            xml.WriteEndElement();
        }


        #endregion WCF XMS Tracing Methods

        #region File Watcher methods and update

        // ------------------------------------------------------------------------
        //  File Watcher to determine when the config file changes
        //  then progagates the change into WCF and XMS trace objects
        // ------------------------------------------------------------------------
        private static void OnConfigFileChanged(Object source, FileSystemEventArgs e)
        {
            // the file watcher can report more than once for a single update,
            // so only act when the last write time has actually changed
            FileInfo oFileInfo = new FileInfo(configFileName_);
            // Only a changed last write time triggers the reload, which drops duplicate events for
            // one save.
            if (configFileLastChange_.Equals(oFileInfo.LastWriteTime) == false)
            {
                // Records the new time before reloading, so any further events for the same save
                // are ignored.
                configFileLastChange_ = oFileInfo.LastWriteTime;
                // Runs on the watcher's thread, so the catch below stops reload errors from
                // escaping into it.
                try
                {
                    // Trace.Refresh makes System.Diagnostics re-read the trace configuration, so
                    // the source's switch and attributes reflect the edited file before they are
                    // read again below.
                    System.Diagnostics.Trace.Refresh();
                    // Pushes the reloaded attributes into the adapter and recomputes the WCF
                    // enable flags.
                    UpdateXmsTraceConfig(wcfTraceSource_);
                }
                catch
                {
                    // just drop through if there is any problems setting this up
                }
            }
        }

        /// <summary>
        /// Forwards renames so a file renamed into place is handled like an edit.
        /// </summary>
        private static void OnConfigFileRenamed(Object source, RenamedEventArgs e)
        {
            // The same last-write-time check applies to renames.
            OnConfigFileChanged(source, e);
        }

        /// <summary>
        /// Copies the source's config attributes into the XMS adapter and recomputes the two static
        /// WCF enable flags from the switch level.
        /// </summary>
        private static void UpdateXmsTraceConfig(WcfXmsTraceSource ts)
        {
            if (ts != null)
            {
                // Only the presence of the variable matters; any value, including an empty string,
                // counts as set.
                bool xmsTraceEnable = (Environment.GetEnvironmentVariable(TRACE_ENABLE_ENVVAR) != null);

                //
                // Since the trace specification is no longer used to determine whether tracing is enabled
                // this hack turns it back on to keep the stuff in XmsTrace working unchanged.
                //
                if (xmsTraceEnable == true && ts.XmsTraceSpecification == null)
                {
                    // With the variable set and no specification in config, a specification that
                    // enables all trace is used.
                    XMSTraceAdapter.TraceSpecification = "*=all=enabled";
                }
                else
                {
                    // Otherwise the configured specification is passed through as it is, which may
                    // be null when nothing is configured.
                    XMSTraceAdapter.TraceSpecification = ts.XmsTraceSpecification;
                }
                // Each remaining setting is copied even when null, so an attribute removed from
                // config is also cleared on the adapter.
                XMSTraceAdapter.TraceFormat = ts.XmsTraceFormat;
                XMSTraceAdapter.TraceFileSize = ts.XmsTraceFileSize;
                XMSTraceAdapter.TraceFilePath = ts.XmsTraceFilePath;
                XMSTraceAdapter.TraceFileNumber = ts.XmsTraceFileNumber;
                XMSTraceAdapter.FFDCDirectory = ts.FfdcDirectory;

                // Called after all settings are copied so they take effect together.
                XMSTraceAdapter.LoadTraceSpecifications(); // needed for some trace specs to take effect
            }
            // Entry flag: on when the switch passes any of the start, stop, suspend or resume
            // event types.
            wcfEntryTraceEnabled = (ts.Switch.ShouldTrace(TraceEventType.Start) ||
                                ts.Switch.ShouldTrace(TraceEventType.Stop) ||
                                ts.Switch.ShouldTrace(TraceEventType.Suspend) ||
                                ts.Switch.ShouldTrace(TraceEventType.Resume));
            // Debug flag: on when any of these five levels would pass the switch.
            wcfDebugTraceEnabled = (ts.Switch.ShouldTrace(TraceEventType.Information) ||
                                ts.Switch.ShouldTrace(TraceEventType.Verbose) ||
                                ts.Switch.ShouldTrace(TraceEventType.Error) ||
                                ts.Switch.ShouldTrace(TraceEventType.Critical) ||
                                ts.Switch.ShouldTrace(TraceEventType.Warning));
                                
        }

        #endregion File Watcher methods and update

        #region Nested Classes for XMS Trace Support

        // extend IExternalTraceHeader to print the XMS WCF header
        class WcfXmsTraceHeader : IExternalTraceHeader
        {
            /// <summary>
            /// Registered with XMSTraceAdapter in the static constructor; writes a fixed banner
            /// with the product name and the version strings resolved there.
            /// </summary>
            public void PrintHeader(StreamWriter sw)
            {
                // Banner lines are written in a fixed order, with a trailing blank line after the
                // end marker.
                sw.WriteLine("************* Start Display XMS WCF Environment *************");
                sw.WriteLine("  Product Name  :- " + TRACE_PRODUCT_NAME);
                sw.WriteLine("  WCF Version   :- " + wcfAssemblyVersion_);
                sw.WriteLine("  CMVC Level    :- " + cmvcAssemblyLevel_);
                sw.WriteLine("*************  End Display XMS WCF Environment  *************\n");
            }
        }

        // Extend TraceSource to define custom attributes for the trace source instance for this assembly
        class WcfXmsTraceSource : TraceSource
        {
            //
            // Xms specific attributes
            //

            public WcfXmsTraceSource(String name) : base(name) { }
            /// <summary>
            /// These keys name the extra attributes the source accepts from its configuration
            /// element.
            /// </summary>
            private const String KEY_TRACE_SPEC = "xmsTraceSpecification";
            private const String KEY_TRACE_PATH = "xmsTraceFilePath";
            private const String KEY_TRACE_SIZE = "xmsTraceFileSize";
            private const String KEY_TRACE_NUM = "xmsTraceFileNumber";
            private const String KEY_TRACE_FORMAT = "xmsTraceFormat";
            private const String KEY_FFDC_PATH = "ffdcDirectory";

            //
            // Get the custom attributes by name
            //

            protected override String[] GetSupportedAttributes()
            {
                // TraceSource reads only the attribute names listed here into Attributes; config
                // attributes with other names are not accepted.
                return new string[]{KEY_TRACE_SPEC, KEY_TRACE_PATH, KEY_TRACE_SIZE, 
                                    KEY_TRACE_NUM, KEY_TRACE_FORMAT, KEY_FFDC_PATH};
            }

            //
            // Properties to return custom attribute values - null when the attribute is not set
            //

            public String XmsTraceSpecification
            {
                // Each property returns the matching attribute value, or null when the config does
                // not set it.
                get { return GetAttributeValue(KEY_TRACE_SPEC); }
            }

            public String XmsTraceFilePath
            {
                get { return GetAttributeValue(KEY_TRACE_PATH); }
            }

            public String XmsTraceFileSize
            {
                get { return GetAttributeValue(KEY_TRACE_SIZE); }
            }

            public String XmsTraceFileNumber
            {
                get { return GetAttributeValue(KEY_TRACE_NUM); }
            }

            public String XmsTraceFormat
            {
                get { return GetAttributeValue(KEY_TRACE_FORMAT); }
            }

            public String FfdcDirectory
            {
                get { return GetAttributeValue(KEY_FFDC_PATH); }
            }

            // case insensitive lookup on the attribute values
            private string GetAttributeValue(string name)
            {
                // Stays null when no key matches, which the callers pass on to the adapter as a
                // null setting.
                string res = null;
                // Scans every attribute instead of indexing, so the key comparison can ignore
                // case.
                foreach (DictionaryEntry de in Attributes)
                {
                    // Both names are lowercased, so "XMSTraceFilePath" and "xmsTraceFilePath"
                    // match; if several keys match, the last one scanned wins.
                    if (de.Key.ToString().ToLower().Equals(name.ToLower()))
                    {
                        res = de.Value.ToString();
                    }
                }
                return res;
            }
        }

        #endregion Nested Classes for XMS Trace Support

    }
}
