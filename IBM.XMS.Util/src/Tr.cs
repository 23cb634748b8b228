namespace IBM.XMS.Util
{
    #region Using Directives

    using System;
    using System.Threading;
    using System.Reflection;
    using System.Diagnostics;
    using System.Text;
    using System.Collections;

    #endregion Using Directives

    public class Tr
    {
        #region Internal Members

        internal static string timeZone;
        #endregion Internal Members

        #region Private Static Constants
        public const string       XMS_FORMAL_NAME = "Message Service Client for .NET";
        private const string      ls = "\r\n";
        #endregion Private Static Constants

        #region Private Static Fields
        private static volatile bool               advanced_ = false;
        private static volatile string             traceSpec_ = null;
        private static volatile string             traceFullFilePath_ = null;
        private static volatile StringBuilder      traceFileName_ = null;
        private static volatile int                traceNumFiles_ = 0;
        private static volatile int                traceFileSizeK_ = 0;
        private static          bool               disabled_ = true;
        private static          string             fullFilePath_ = null;
        private static          ReaderWriterLock   loadCfgRWLock_ = new ReaderWriterLock();
        private static          TraceListener      traceListener_ = null;
        private static AssemblyLoadEventHandler    assemblyLoadEventHandler_ = new AssemblyLoadEventHandler(TrAssemblyLoadEventHandler);
        private static Hashtable                   depthTable = new Hashtable();

        // The directory separator of the platform (a backslash on Windows).
        private static readonly string dirSep = System.IO.Path.DirectorySeparatorChar.ToString();
        private static string blank20 = new string(' ', 20);
        private static string blank40 = new string(' ', 40);
        #endregion Private Static Fields

        #region Private Constructor
        /// <summary>
        /// The configuration is loaded before the change callback is registered, so the first
        /// callback always finds fields that are already set.
        /// </summary>
        static Tr()
        {
            //Setting the initial configuration state for the static fields
            //in Tr here, as a place to add this type of code needs to exist
            //anyway.
            Tr.timeZone = TimeZone.CurrentTimeZone.StandardName;

            // Load initial trace configuration
            LoadTraceConfig();

            // Create the callback delegate
            ConfigFileChangeDelegate OnConfigFileChangeDelegate = new ConfigFileChangeDelegate(OnConfigFileChange);

            // Register the OnChange delegate
            ConfigMgr.RegisterOnChangeNotification(OnConfigFileChangeDelegate);
        }

        /// <summary>
        /// This is called on every config file change and re-runs the whole resolution.
        /// </summary>
        private static void OnConfigFileChange()
        {
            try
            {
                LoadTraceConfig();
            }
            catch
            {
                // Any errors are handled inside the load so this will
                // most probably never happen.
            }
        }

        #region Private Methods

        private static string ReadFromConfigFileOrEnv(string configAttr, string envVar)
        {
            string value = null;

            // Read the configured value from the config file
            value = ConfigMgr.ReadString("IBM.XMS/Trace", configAttr);

            // If we got nothing from the config file was there an
            // environment variable?
            if (value == null)
            {
                value = Environment.GetEnvironmentVariable(envVar);
            }
            return value;
        }

        private static string ResolveTraceSpec()
        {
            string value = null;

            // Look in config file or environment
            value = ReadFromConfigFileOrEnv("traceSpecification", "XMS_TRACE_SPECIFICATION");
            // XMS_TRACE_ON is used only when no explicit specification was found in config or the
            // environment. It turns on everything.
            if (value == null && Environment.GetEnvironmentVariable("XMS_TRACE_ON") != null)
            {
                value = "*=all=enabled";
            }

            // If XMs has a value then take that instead
            if (XMSTraceAdapter.TraceSpecification != null && XMSTraceAdapter.TraceSpecification.Trim().Length > 0)
            {
                value = XMSTraceAdapter.TraceSpecification.Trim();
            }
            return value;
        }

        private static void ResolveTraceFileSize()
        {
            long tfsBS;
            string value = null;

            // Look in config file or environment
            value = ReadFromConfigFileOrEnv("traceFileSize", "XMS_TRACE_FILE_SIZE");

            // If XMS has a value then take that
            if (XMSTraceAdapter.TraceFileSize != null && XMSTraceAdapter.TraceFileSize.Trim().Length > 0)
            {
                value = XMSTraceAdapter.TraceFileSize.Trim();
            }

            // Enforce some limits on the values
            if (value != null && value.Length > 0)
            {
                // long.Parse throws on non-numeric text. Numeric values are raised to at least
                // 102400 bytes.
                tfsBS = long.Parse(value);
                tfsBS = Math.Max(102400L, tfsBS);
            }
            else
            {
                //If tfs is not specified, ~20M bytes is used as the default trace file size.
                tfsBS = 20971520L;
            }

            //Need to update the static volatile fields in one go.
            UpdateVolatileSize(tfsBS);
        }

        private static int ResolveTraceFileNumber()
        {
            int fn;
            string value = ReadFromConfigFileOrEnv("traceFileNumber", "XMS_TRACE_FILE_NUMBER");

            // If XMS has a value then take that instead
            if (XMSTraceAdapter.TraceFileNumber != null && XMSTraceAdapter.TraceFileNumber.Trim().Length > 0)
            {
                value = XMSTraceAdapter.TraceFileNumber.Trim();
            }

            // Enforce some limits on the values
            if (value != null && value.Length > 0)
            {
                fn = int.Parse(value);
                // A file count below 2 is raised to 2, and the per-file size is halved at the same
                // time. This runs after ResolveTraceFileSize in LoadTraceConfig, so it reads the
                // size just resolved. For example, 20480K becomes 20480*1024/2 = 10485760 bytes,
                // which is 10240K. The halved size never drops below the 102400 byte floor.
                if (fn < 2)
                {
                    fn = 2;
                    //If tnf is changed, there are two case when we need to update tfs.
                    //1. If tnf is specified with prefix -tn, tfs is still the value read from environments.
                    //   We need to set the tfs value to tnf X the value read from enviroment
                    //2. If tnf is specified via environment, tfs is the value sepcified in -tz prefix in
                    //   command string or environment. If this value is bigger than the value read from
                    //   environments, we need to use the value specified in -tz/environment.
                    //
                    //The following method takes care of these two cases
                    UpdateVolatileSize(Math.Max(102400L, (long)(traceFileSizeK_ * 1024/2)));
                }
            }
            else
            {
                // When no file number is configured, 4 files are used and the resolved size is
                // left unchanged.
                fn = 4;
            }
            return fn;
        }

        private static string ResolveTraceFormat()
        {
            string value = null;

            // Look in config file or environment
            value = ReadFromConfigFileOrEnv("traceFormat", "XMS_TRACE_FORMAT");

            // If XMS has a value then take that instead
            if (XMSTraceAdapter.TraceFormat != null && XMSTraceAdapter.TraceFormat.Trim().Length > 0)
            {
                value = XMSTraceAdapter.TraceFormat.Trim();
            }
            return value;
        }

        private static string ResolveTraceFilePath()
        {
            string value = null;

            // Look in config file or environment
            value = ReadFromConfigFileOrEnv("traceFilePath", "XMS_TRACE_FILE_PATH");

            // If XMS has a value then take that instead
            if (XMSTraceAdapter.TraceFilePath != null && XMSTraceAdapter.TraceFilePath.Trim().Length > 0)
            {
                value = XMSTraceAdapter.TraceFilePath.Trim();
            }

            if (value != null)
            {
                // A non-empty path gets a trailing separator so the file name can be appended
                // directly. An empty string stays empty, so the file name is used on its own.
                if (value.Length > 0 && !value.EndsWith(dirSep)) value = value + dirSep;
            }
            else
            {
                // no value was provided - default to cwd
                value = Environment.CurrentDirectory + dirSep;
            }
            return value;
        }

        #endregion Private Methods

        #endregion Private Constructor

        #region Public Static Methods
        public static void LoadTraceConfig()
        {
            // The whole reload runs under the reader lock, and the lock is released at the end of
            // the method. If a step throws first, the lock stays held.
            loadCfgRWLock_.AcquireReaderLock(-1);

            // ----------------------
            // Trace Specification
            // ----------------------
            traceSpec_ = ResolveTraceSpec();

            // ----------------------
            // Trace File Size
            // ----------------------
            ResolveTraceFileSize();

            // ----------------------
            // Trace File Number
            // ----------------------
            traceNumFiles_ = ResolveTraceFileNumber();

            // ----------------------
            // File Format
            // ----------------------
            string traceFormat = ResolveTraceFormat();

            if (traceFormat == null || traceFormat.Length < 1)
            {
                // Default to Basic JRAS format -- simple
                advanced_ = false;
            }
            else if (traceFormat.ToUpper().Equals("ADVANCED"))
            {
                // Trace JRAS Advanced Logs file format
                advanced_ = true;
            }
            else
            {
                // Trace JRAS Basic Logs file format
                advanced_ = false;
            }

            // ----------------------
            // File Path
            // ----------------------
            string value = ResolveTraceFilePath();

            // Set the full path name for the trace
            // first is it to be prefixed on base name
            if (XMSTraceAdapter.TraceFileBaseName != null && XMSTraceAdapter.TraceFileBaseName.Trim().Length > 0)
                traceFileName_ = new StringBuilder(XMSTraceAdapter.TraceFileBaseName.Trim() + "xms_trace_");
            else
              traceFileName_ = new StringBuilder("xms_trace_");
            // then its pid
            try
            {
                traceFileName_.Append(Process.GetCurrentProcess().Id);
            }
            catch
            {

            }
            // then its ext
            traceFileName_.Append(".log");

            string tfn = traceFileName_.ToString();
            traceFullFilePath_ = value + tfn;

            TraceComponent.ProcessTraceSpecification(traceSpec_);

            bool tempTraceDisabled = TraceComponent.TraceDisabled;
            // fullFilePath_ starts as null, so the first load always counts as a path change.
            bool tempPathChanged = !traceFullFilePath_.Equals(fullFilePath_);
            bool enabledChanged = (tempTraceDisabled != disabled_);

            // Has our "disabled" status changed or the filename changed?
            if ((enabledChanged && tempTraceDisabled == true) ||
                (!enabledChanged && !tempTraceDisabled && tempPathChanged == true))
            {
                // If so we first remove the old listener - if there was one
                // Remove us from "AssemblyLoaded" event list
                AppDomain.CurrentDomain.AssemblyLoad -= assemblyLoadEventHandler_;

                // Remove all of the Listeners
                Trace.Listeners.Remove(traceListener_);

                // Reset status
                disabled_ = true;
            }

            if (!tempTraceDisabled)
            {
                // Are we going to change the listener?
                // Create a new listener?
                if (traceListener_ == null || tempPathChanged == true)
                {
                    traceListener_ = new XMSTraceListener(traceSpec_, traceFileSizeK_, traceNumFiles_, advanced_, traceFullFilePath_);

                    // The path is recorded only when a listener is built for it, so the next
                    // reload can compare against the path actually in use.
                    fullFilePath_ = traceFullFilePath_;
                }
                // Change existing listener -- don't change filename as we don't
                // know what has changed.
                else
                {
                    ((XMSTraceListener)traceListener_).Specification = traceSpec_;
                    ((XMSTraceListener)traceListener_).MaxFileSize = traceFileSizeK_;
                    ((XMSTraceListener)traceListener_).MaxNumberOfFiles = traceNumFiles_;
                    ((XMSTraceListener)traceListener_).IsAdvancedFormat = advanced_;
                    ((XMSTraceListener)traceListener_).FullFilePath = traceFullFilePath_;
                }

                // Set up trace support if it wasn't already there and we're writing
                // to a different file than was being used before
                if (enabledChanged || tempPathChanged)
                {
                    // Use a Tracelistener that writes to a file at the same place
                    // Add the output interceptor trace listener to the list
                    Trace.Listeners.Add(traceListener_);

                    // Add us to "AssemblyLoaded" event list
                    AppDomain.CurrentDomain.AssemblyLoad += assemblyLoadEventHandler_;

                    // Mark that we're enabled now
                    disabled_ = false;
                }
            }

            loadCfgRWLock_.ReleaseReaderLock();
        }

        public static TraceComponent Register(string name,
                                              string group,     // NOT USED
                                              string resourceBundleName)
        {
            // This is the assembly that called Register. Its simple name qualifies names that have
            // no dot, to match the package-qualified names in the trace config.
            Assembly caller = Assembly.GetCallingAssembly();

            //Prefix component name with assembly name only if component name (passed in)
            // is not package qualified.  Upon return from this method, the name retrieved
            //from TraceComponent.getName returns the package qualified name. This cannot
            //be detected by the caller unless it is checking for "." in component name.

            //This change was needed because trace config file uses components with package
            //name space as qualifier, whereas ras annotation and messageBundle are dependent
            //on assembly name in which the component factory is defined.

            if (name.IndexOf('.') == -1)
            {
                name = caller.GetName().Name + "." + name;
            }
            return new TraceComponent(name, group, resourceBundleName);
        }   //  public static TraceComponent Register

        public static TraceComponent Register(
          Type aClass,
          string group, 	// NOT USED
          string resourceBundleName,
          ref Assembly messageAssembly)
        {
            return new TraceComponent(
              aClass.FullName,
              group,
              resourceBundleName,
              ref messageAssembly);
        }   //  public static TraceComponent Register
          
        public static TraceComponent Register(
          Type aClass,
		  string group, 			// NOT USED
          string resourceBundleName)
        {
            return new TraceComponent(
              aClass.FullName,
              group,
              resourceBundleName);
        }   //  public static TraceComponent Register
          
        /// <summary>
        /// No assembly prefix is added here, unlike the overload that takes a name and a resource
        /// bundle.
        /// </summary>
        public static TraceComponent Register(
		  string name,
		  string group)		// NOT USED
        {
            return new TraceComponent(name, group, null);
        }   //  public static TraceComponent Register

        public static bool IsEntryEnabled(TraceComponent tc)
        {
            return tc.EntryEnabled;
        }

        public static bool IsDebugEnabled(TraceComponent tc)
        {
            return tc.DebugEnabled;
        }

        public static void RegisterDumpable(TraceComponent tc, object d)
        {
        }

        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// This writes the name, where the assembly was loaded from, the runtime version, and any
        /// informational version, description and flags attributes. Each goes on its own info line.
        /// </summary>
        private static void TraceAssembly(Assembly a)
        {
            // Trace this new assembly
            TraceWrite(null, null, "ASSEMBLY LOADED: " + a.FullName, "I", new object[0]);
            TraceWrite(null, null, "\tLoaded from " + (a.GlobalAssemblyCache ? "Global Assembly Cache." : "File System."), "I", new object[0]);
            TraceWrite(null, null, "\t .NET Runtime Version: " + a.ImageRuntimeVersion, "I", new object[0]);
            object[] attribs;
            attribs = a.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyInformationalVersionAttribute)
            {
                TraceWrite(null, null, "\t Informational Version: " + ((AssemblyInformationalVersionAttribute)attribs[0]).InformationalVersion, "I", new object[0]);
            }
            TraceWrite(null, null, "\t Codebase: " + a.CodeBase, "I", new object[0]);
            attribs = a.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyDescriptionAttribute)
            {
                TraceWrite(null, null, "\t Assembly Description: " + ((AssemblyDescriptionAttribute)attribs[0]).Description, "I", new object[0]);
            }
            attribs = a.GetCustomAttributes(typeof(AssemblyFlagsAttribute), false);
            if (attribs != null && attribs.Length > 0 && attribs[0] is AssemblyFlagsAttribute)
            {
                TraceWrite(null, null, "\t Assembly Flags: " + ((AssemblyFlagsAttribute)attribs[0]).AssemblyFlags, "I", new object[0]);
            }
        }

        /// <summary>
        /// This handler is attached only while tracing is enabled, through LoadTraceConfig.
        /// </summary>
        private static void TrAssemblyLoadEventHandler(object sender, AssemblyLoadEventArgs args)
        {
            TraceAssembly(args.LoadedAssembly);
        }

        private static void DumpLoadedAssemblies()
        {
            AppDomain d = AppDomain.CurrentDomain;
            Assembly[] assembs = d.GetAssemblies();
            foreach(Assembly a in assembs)
            {
                TraceAssembly(a);
            }
        }

        /// <summary>
        /// This writes one trace entry in either advanced or basic layout. Only
        /// ThreadAbortException is caught here. Other exceptions, such as a null msg, reach the
        /// caller.
        /// </summary>
        private static void TraceWrite(TraceComponent tc, string methodName, string msg, string traceType, params object[] objs)                                
        {
            try
            {
                DateTime now = DateTime.Now;

                string className;
                string tidString;
                StringBuilder traceData;

                if (advanced_)
                {
                    className = (tc == null ? blank20 : tc.ClassName);
                    int tid = CurrentThreadId();
                    tidString = tid.ToString("d08");

                    // print the initial string
                    traceData = new StringBuilder();
                    traceData.Append("[");
                    // The advanced header carries the date, the time to microseconds and the
                    // standard time zone name, in the fixed field order shown.
                    traceData.Append(now.ToString("dd/MM/yyyy HH:mm:ss:ffffff"));
                    traceData.Append(" ");
                    traceData.Append(timeZone);
                    traceData.Append("] ");
                    traceData.Append(tidString);
                    traceData.Append(" " + traceType);
                    traceData.Append(" UOW= source=" + className);
                    if (methodName != null)
                    {
                        traceData.Append(" method=" + methodName + " [:]");
                    }
                    traceData.Append(" org=IBM prod=WebSphere component=" + XMS_FORMAL_NAME);
                    traceData.Append(" thread=[1 : 0]");
                    traceData.Append("\n");

                    // trace the message
                    traceData.Append(msg.TrimStart());
                    Trace.WriteLine(traceData.ToString());

                    // Do we have parameters to trace? Trace them after the message.
                    if (objs != null)
                    {
                        for (int i = 0; i < objs.Length; i++)
                        {
                            Trace.WriteLine("\t\t\t" + objs[i]);
                        }
                    }
                }
                else
                {
                    // Basic layout is time, pid.tid, fixed-width class, depth indent, type,
                    // method, then the message.
                    className = (tc == null ? blank40 : tc.FixedWidthClassName);
                    String tid = CurrentThreadIdAsString();
                    string pid = Process.GetCurrentProcess().Id.ToString();

                    // print the initial string
                    traceData = new StringBuilder();
                    if (tid != null)
                    {
                        tid = tid.Trim();                         
                    }
                    traceData.Append(now.ToString("HH:mm:ss.ffffff"));
                    traceData.Append("  ");
                    traceData.Append(pid);
                    traceData.Append(".");
                    traceData.Append(tid);
                    traceData.Append("  ");
                    traceData.Append(className);
                    traceData.Append("  ");
                    traceData.Append(CreateIndentationString(GetDepthCounter(CurrentThreadId())));
                    traceData.Append("  ");
                    traceData.Append(traceType);
                    traceData.Append(methodName == null ? " " : "  " + methodName);
                    traceData.Append(" ");
                    traceData.Append(msg.TrimStart());

                    if (objs == null || objs.Length == 0)
                    {
                        Trace.WriteLine(traceData.ToString());
                    }
                    else
                    {
                        // This replaces null references to a String of "<null>" or "" to String of "<empty-string>"
                        for (int i = 0; i < objs.Length; i++)
                        {
                            if (objs[i] == null)
                            {
                                objs[i] = "<null>";
                            }
                            else if ((objs[i] is String) && ((String)objs[i]).Equals(""))
                            {
                                objs[i] = "<empty-string>";
                            }
                        }

                        // One or two single-line arguments go on the same line as the message.
                        // Otherwise each argument gets its own line, and multi-line values are
                        // written with CRLF endings.
                        if (objs.Length <= 2 && objs[0] != null && objs[0].ToString().IndexOf('\n') == -1)
                        {
                            if (objs.Length == 2 && objs[1] != null)
                            {
                                if (objs[1].ToString().IndexOf('\n') == -1)
                                {
                                    Trace.WriteLine(traceData.ToString()+" [o] "+objs[0]+", [o] "+objs[1]);
                                }
                                else
                                {
                                    Trace.WriteLine(traceData.ToString() + " [o] " + objs[0] + ls + ConvertWithWindowsNewLines(objs[1].ToString()));
                                }
                            }
                            else
                            {
                                Trace.WriteLine(traceData.ToString() + " [o] " + objs[0]);
                            }
                        }
                        else
                        {
                            Trace.WriteLine(traceData.ToString());

                            for (int i = 0; i < objs.Length; i++)
                            {
                                if (objs[i] != null)
                                {
                                    if (objs[i].ToString().IndexOf('\n') == -1)
                                    {
                                        Trace.WriteLine("\t\t\t" + objs[i]);
                                    }
                                    else
                                    {
                                        Trace.WriteLine(ConvertWithWindowsNewLines(objs[i].ToString()));
                                    }
                                }
                            }
                        }
                    }   // if objs == null ... else
                }   // if advanced_ ... else
            }   // try

            // In case the thread is aborted, don't log the exception
            catch (ThreadAbortException)
            {}
        }

        /// <summary>
        /// Formats msgKey through the component's resource bundle. tc is read before the null check
        /// on it, so a null tc throws here.
        /// </summary>
        private static void TraceWriteNLS(TraceComponent tc, 
                                          string msgKey, 
                                          string traceType, 
                                          params object[] objs)
        {
            // Lets try to find this message in the bundle
            NLSHelper nlsHelp = tc.NLSHelper;
            string X = null;

            // There is no point proceeding if you couldn't load or find a bundle
            // Oneload nlsHelp will be null
            if (nlsHelp != null)
            {
                X = nlsHelp.FormatResString(msgKey, objs);
            }

            // If we found the Message in the bundle then log it
            if (X != null)
            {
                DateTime now = DateTime.Now;
                string className = (tc == null ? blank40 : tc.ClassNameWithPadding);
                string tid = CurrentThreadIdAsString();

                StringBuilder traceData = new StringBuilder();
                if (tid != null)
                {
                    tid = tid.Trim();                         
                }
                // This layout is not the basic or advanced one. It has a full date and four-space
                // separators.
                traceData.Append(now.ToString("dd/MM/yyyy HH:mm:ss.ffffff"));
                traceData.Append("    ");
                traceData.Append(tid);
                traceData.Append("    ");
                traceData.Append(className);
                traceData.Append("    ");
                traceData.Append(traceType);
                traceData.Append("    ");
                traceData.Append(X);

                Trace.WriteLine(traceData.ToString());
            }
            // Whoops, we couldn't find the message or find a bundle something is still not working
            // revert to the old method
            else
            {
                // When no bundle or message is found, the raw key and arguments are written in the
                // normal layout.
                TraceWrite(tc, null, msgKey, traceType, objs);
            }
        }
        #endregion Private Static Methods

        #region Public Static Methods

        public static void Audit(TraceComponent tc, string msgKey, params object[] objs)
        {
            if (tc.AuditEnabled)
            {
                TraceWrite(tc, null, msgKey, "A", objs);
            }
        }

        public static void Debug(TraceComponent tc, string msg, params object[] objs)
        {
            if (tc.DebugEnabled)
            {
                TraceWrite(tc, null, msg, "d", objs);
            }
        }

        public static void Dump(TraceComponent tc, string msg, params object[] objs)
        {
            if (tc.DumpEnabled)
            {
                TraceWrite(tc, null, msg, "D", objs);
            }
        }

        public static void Error(TraceComponent tc, string msgKey, params object[] objs)
        {
            TraceWriteNLS(tc, msgKey, "E", objs);
        }

        public static void ErrorMessage(TraceComponent tc, string message, params object[] objs)
        {
            TraceWriteNLS(tc, message, "E", objs); 
        }

        public static void Event(TraceComponent tc, string msg, params object[] objs)
        {
            if (tc.EventEnabled)
            {
                TraceWrite(tc, null, msg, "e", objs);
            }
        }

        /// <summary>
        /// The depth is raised before the entry line is written and lowered after the exit line, so
        /// a method's entry and exit lines share one indent.
        /// </summary>
        public static void Entry(TraceComponent tc, string methodName, params object[] objs)
        {
            if (tc.EntryEnabled) {
                ModifyDepthCounter(CurrentThreadId(), 1);
                TraceWrite(tc, methodName, "entry", ">", objs);
            }
        }

        public static void Exit(TraceComponent tc, string methodName, params object[] objs)
        {
            if (tc.EntryEnabled) {
                TraceWrite(tc, methodName, "exit", "<", objs);
                ModifyDepthCounter(CurrentThreadId(), -1);
            }
        }

        public static void Fatal(TraceComponent tc, string msgKey, params object[] objs)
        {
            TraceWriteNLS(tc, msgKey, "F", objs);

            // Besides tracing, a fixed notice is written to standard error on every call.
            System.Console.Error.WriteLine("Tr.Fatal: Not implemented");
        }

        public static void Info(TraceComponent tc, string msgKey, params object[] objs)
        {
            TraceWriteNLS(tc, msgKey, "I", objs);
        }

        public static void Warning(TraceComponent tc, string msgKey, params object[] objs)
        {
            if (tc.WarningEnabled)
            {
                TraceWriteNLS(tc, msgKey, "W", objs);
            }
        }

        #endregion Public Static Methods

        #region Protected Static Methods

        /// <summary>
        /// Pads with '0' by default.
        /// </summary>
        private static string pad(String s, int l)
        {
            return pad(s, l, null);
        }

        /// <summary>
        /// Left-pads S to length L with P. When S is already L or longer, only its rightmost L
        /// characters are kept. For example, pad("a",2) gives "0a" and pad("12345",3) gives "345".
        /// </summary>
        private static string pad (String S, int L, String P) 
        {
            string X;
            if (P == null) 
            {
                P = "0";             // 'Default' for non-space padding.
            }
      
            if (S.Length < L) 
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < L - S.Length; i++) 
                {
                    sb.Append(P);
                }
                sb.Append(S);
                X = sb.ToString();
            } 
            else 
            {
                X = S.Substring(S.Length - L);
            }
            return X;
        }

        /// <summary>
        /// This writes the line that stands in for a run of identical dump rows that were not
        /// printed.
        /// </summary>
        private static string dup(int i)
        {
            return new StringBuilder("                          " + i + " duplicate line(s) suppressed" + ls).ToString();
        }
        #endregion Protected Static Methods    

        #region Public Static Methods

        public static void Bytes(TraceComponent tc, byte[] data)                             
        { 
            // When data is null, count is 0 and the dump just notes that the data is null.
            Bytes(tc, data, 0, (data == null ? 0 : data.Length), ""); 
        }    // public static void Bytes

        public static void Bytes(TraceComponent tc, byte[] data, int start)
        {
          // count is the full array length, not the part after start. Rows past the end of the
          // array are never dumped.
          Bytes(tc, data, start, (data == null ? 0 : data.Length), "");
        }    // public static void Bytes

        public static void Bytes(TraceComponent tc, byte[] data, int start, int count)   
        { 
            Bytes(tc, data, start, count, ""); 
        }    // public static void Bytes

        public static void bytes(TraceComponent tc, byte[] data, int start, int count)   
        { 
            Bytes(tc, data, start, count, ""); 
        }    // public static void Bytes

        /// <summary>
        /// Writes a hex dump in rows of 16 bytes. Each row shows the hex offset, the decimal
        /// offset, 16 hex pairs in groups of four, and their ASCII form. Only bytes within [start,
        /// start+count) are shown, and other positions are blank.
        /// </summary>
        public static void Bytes(TraceComponent tc, byte[] data, int start, int count, String comment)
        {
            // count*3 is only an initial capacity hint. It throws if count is negative.
            StringBuilder sb = new StringBuilder(count * 3);

            if (comment == null)
            {
                comment = "<data>";
            }

            sb.Append(comment + ls);

            if (data != null)
            {
                int length = data.Length;
                sb.Append(ls);
                sb.Append("Length = 0x" + Convert.ToString(length, 16));
                sb.Append(" (" + length + ") bytes ");
                sb.Append("start=" + start);
                sb.Append(" count=" + count + ls);
                sb.Append(ls);
                sb.Append("        offset        : 0 1 2 3  4 5 6 7  8 9 A B  C D E F" + ls);

                int o;                               // A work variable.
                bool allZeros;                       // Was this row all zeros?
                int duplicateCount = 0;              // How many duplications in a row.
                // end can be past data.Length. The o < length check below bounds it.
                int end = start + count;             // The "ending" point of the dump (rather than the length of data).
                
                String[] currentData = new String[ 16 ];
                String[] previousData = new String[ 16 ];
                char[] testbuff = null;

                for (int i = 0; i < 16; i++)
                {
                    currentData[i] = null;
                }

                for (int io = 0; io < length; io += 16)
                {
                    allZeros = true;

                    for (int j = 0; j < 16; j++)
                    {
                        o = io + j;
                        // Here allZeros becomes false as soon as one byte of the row falls inside
                        // the requested range. It does not test the byte values.
                        if ((o >= start) && (o < end) && (o < length))
                        {
                            currentData[j] = pad(Convert.ToString((int)data[o], 16), 2);
                            allZeros = false;
                        }
                        else
                        {
                            currentData[j] = "  ";
                        }
                    }

                    // A row with no byte in range is not printed. It flushes any pending duplicate
                    // count, and it nulls slot 0 so it cannot match a later row.
                    if (allZeros)
                    {
                        if (duplicateCount > 0)
                        {
                            sb.Append(dup(duplicateCount));
                        }
                        duplicateCount = 0;
                        currentData[0] = null;
                    }
                    else
                    {
                        // A row identical to the last printed row is counted instead of printed.
                        // previousData starts null, but String.Equals(null) is false, so the first
                        // row is always printed.
                        if (currentData[0].Equals(previousData[0])
                          && currentData[1].Equals(previousData[1])
                          && currentData[2].Equals(previousData[2])
                          && currentData[3].Equals(previousData[3])
                          && currentData[4].Equals(previousData[4])
                          && currentData[5].Equals(previousData[5])
                          && currentData[6].Equals(previousData[6])
                          && currentData[7].Equals(previousData[7])
                          && currentData[8].Equals(previousData[8])
                          && currentData[9].Equals(previousData[9])
                          && currentData[10].Equals(previousData[10])
                          && currentData[11].Equals(previousData[11])
                          && currentData[12].Equals(previousData[12])
                          && currentData[13].Equals(previousData[13])
                          && currentData[14].Equals(previousData[14])
                          && currentData[15].Equals(previousData[15])
                          ) 
                        {
                            duplicateCount++;
                        }
                        else 
                        {
                            if (duplicateCount > 0)
                            {
                                sb.Append(dup(duplicateCount));
                            }
        
                            sb.Append("0x");
                            // The offset is shown in hex and in decimal. For example, row 16 gives
                            // "0x00000010 (      16) : ".
                            sb.Append(pad(Convert.ToString(io, 16), 8));
                            sb.Append(" (" + pad(io.ToString(), 8, " ") + ") : ");

                            sb.Append(currentData[0]);
                            sb.Append(currentData[1]);
                            sb.Append(currentData[2]);
                            sb.Append(currentData[3]);
                            sb.Append(" ");
                            sb.Append(currentData[4]);
                            sb.Append(currentData[5]);
                            sb.Append(currentData[6]);
                            sb.Append(currentData[7]);
                            sb.Append(" ");
                            sb.Append(currentData[8]);
                            sb.Append(currentData[9]);
                            sb.Append(currentData[10]);
                            sb.Append(currentData[11]);
                            sb.Append(" ");
                            sb.Append(currentData[12]);
                            sb.Append(currentData[13]);
                            sb.Append(currentData[14]);
                            sb.Append(currentData[15]);

                            sb.Append(" : ");
      
                            // An English dependency here
                            // This is the character translation part.
                            testbuff = System.Text.Encoding.ASCII.GetChars(data, io, io + 16 <= length ? 16 : length - io);

                            for (int i = io; i < io + 16; i++ )
                            {
                                if ((i < length) && (i - start < count) )
                                {
                                    if (i >= start)
                                    {
                                        byte c = data[i];
                    
                                        // NUL, CR, LF and space are shown as '.' so the text
                                        // column keeps its width and stays on one line.
                                        switch (c)
                                        {
                                            case 0:
                                            case 0xD:
                                            case 0xA:
                                            case 0x20:
                                                sb.Append(".");
                                                break;

                                            default:
                                                // i % 16 is the index within this row, because io is
                                                // always a multiple of 16.
                                                sb.Append(testbuff[i % 16]);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        sb.Append(" ");
                                    }
                                }
                            }

                            sb.Append(ls);

                            for (int n = 0; n < 16; n ++)
                            {
                                previousData[n] = currentData[n];
                            }
                        
                            duplicateCount = 0;
                        }
                    }
                    
                }   // for (int io = 0; io < length; io += 16) 

                // Duplicates that were still pending when the data ended are reported here.
                if (duplicateCount > 0)
                {
                    sb.Append(dup(duplicateCount));
                }
            }
            else
            {
                // A null array gives a one-line note instead of a dump. count is still used for
                // the capacity above.
                sb.Append("data is null");
            }

            TraceWrite(tc, null, sb.ToString(), "d", new Object[0]);
        }    // public static void bytes()

        public static void Exception(TraceComponent tc, Exception ex)
        {
            // Exceptions are written only when event tracing is on for the component.
            if (tc.EventEnabled)
            {
                TraceWrite(tc, null, ex.ToString(), "X", new Object[0]);
            }
        }    // public static void Exception()
        #endregion Public Static Methods    

        // Utilities

        #region Protected Static Methods
        public static string ConvertWithWindowsNewLines(string input)
        {
            // Existing CRLF pairs are first reduced to LF so they are not doubled, and then every
            // LF becomes CRLF. For example, "a\r\nb\nc" gives "a\r\nb\r\nc".
            string temp = input.Replace(ls, "\n");
            temp = temp.Replace("\n", ls);
            return temp;            
        }

        private static void UpdateVolatileSize(long size)
        {
            //The actual size of the trace file includes 36 bytes of file header and 28 bytes of each this header.
            //So, when tfs is big enough, it is very close to the number specified.
 
            //The reason to assign these values to sizeK is .NET provided "getters" return value in the
            //units of Kbytes, rather than bytes.
            size = size / 1024;
            long tempmin = 1;
            long tempmax = (size > 0x7FFFFFFF ? 0x7FFFFFFF : size);

            //We need to update the field in one line!!
            traceFileSizeK_ = (int)Math.Max(tempmin, tempmax);
        }

        private static int CurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Ids shorter than four digits are zero-padded, so 7 becomes "0007". Longer ids are used
        /// as they are.
        /// </summary>
        private static string CurrentThreadIdAsString()
        {
            string shortString, fullString, str;
            int thisthread;
            thisthread = CurrentThreadId();
            shortString = thisthread.ToString();
            fullString = CurrentThreadId().ToString("d04");
            if (shortString.Length >= 4)
            {
                str = shortString;
            }
            else
            {
                str = fullString;
            }
            return str;
        }

        /// <summary>
        /// Every fifth level is marked with '+'. For example, depth 7 gives "----+--".
        /// </summary>
        private static string CreateIndentationString(int depth)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < depth; i++)
            {
                if ((i + 1) % 5 == 0)
                {
                    sb.Append("+");
                }
                else
                {
                    sb.Append("-");
                }
            }
            return sb.ToString();
        }

        #region Indentation helpers
            
        /// <summary>
        /// A thread seen for the first time is set to 1, whatever modifyBy is. After that the
        /// change is simply added.
        /// </summary>
        private static void ModifyDepthCounter(int threadId, int modifyBy) 
        {
            if (depthTable.ContainsKey(threadId)) 
            {
                lock (depthTable.SyncRoot)
                {
                    depthTable[threadId] = ((int) depthTable[threadId] + modifyBy);
                }
                return;
            } 
            else 
            {
                lock (depthTable.SyncRoot)
                {
                    depthTable[threadId] = 1;
                }
                return;
            }
        }
        
        /// <summary>
        /// A thread with no entry has depth 0, which gives no indent.
        /// </summary>
        private static int GetDepthCounter(int threadId) 
        {
            if (depthTable.ContainsKey(threadId)) 
            {
                return (int)depthTable[threadId];
            } 
            else
            {
                return 0;
            }
        }
        #endregion Indentation helpers
        #endregion Protected Static Methods
    }
}
