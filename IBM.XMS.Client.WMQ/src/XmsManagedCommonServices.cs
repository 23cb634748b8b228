namespace IBM.XMS.Client.WMQ
{
  using System;
  using System.Collections;
  using IBM.WMQ;
  using IBM.XMS.Util;

  /// <summary>
  /// Provides jmqi diagnostic services.
  /// </summary>
  internal sealed class XmsManagedCommonServices : ManagedCommonServices
  {
    // keyed by Trace Class name, possibly unsupported (not createed using the Tr services).
    static private Hashtable traceComponents;
    /// <summary>
    /// Root component gates every trace override below; per-class components are only consulted
    /// once this one is enabled.
    /// </summary>
    static private TraceComponent tcRoot;
    private bool tracedEnvironment = false;

    /// <summary>
    /// Static fields set by an instance constructor, so they stay zero or null until an instance
    /// has been built; each new instance overwrites them.
    /// </summary>
    static long mqVersion;
    static long mqRelease;
    static long mqCsdApplied;
    static string mqVrmf;

    /// <summary>
    /// Static initializer
    /// </summary>
    static XmsManagedCommonServices()
    {
      tcRoot = Tr.Register(typeof(CommonServices), "WMQClient", null);
      traceComponents = new Hashtable(20);
      if (tcRoot.DebugEnabled) Tr.Debug(tcRoot, "XmsManagedCommonServices loaded");
    }

    /// <summary>
    /// The private constructor
    /// </summary>
    private XmsManagedCommonServices() : base()
    {
      mqVersion = GetMQVersion();
      mqRelease = GetMQRelease();
      mqCsdApplied = GetMQCSDApplied();
      mqVrmf = Registry.GetRegistryValue("SOFTWARE\\IBM\\MQSeries\\CurrentVersion", "VRMF");
    }

    /// <summary>
    /// Helper method to trace C# environmental details.
    /// </summary>
    private void TraceEnvironmentInternal()
    {
      // pid, tid, process-name, productName, buildLevel, trace
      if (tcRoot.DebugEnabled)
      {
        // Trace is flagged as on before the flag is itself traced, so the logged traceIsOn value
        // is always true here.
        ManagedCommonServices.traceIsOn = true;
        Tr.Debug(tcRoot, "Info from IBM.WMQ: pid           = " + ManagedCommonServices.processId);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: tid           = " + threadId);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: process       = " + ManagedCommonServices.processName);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: productName   = " + ManagedCommonServices.productName);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: vrmf          = " + ManagedCommonServices.vrmf);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: cmvcLevelName = " + ManagedCommonServices.cmvcLevelName);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: buildDate     = " + ManagedCommonServices.buildDate.ToString());
        Tr.Debug(tcRoot, "Info from IBM.WMQ: API traceIsOn = " + ManagedCommonServices.traceIsOn);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: ffstIsOn      = " + ManagedCommonServices.ffstIsOn);
        Tr.Debug(tcRoot, "Info from IBM.WMQ: logIsOn       = " + ManagedCommonServices.logIsOn);
      }
    }

    /// <summary>
    /// Overridden to adapt to XMS tracing.
    /// </summary>
    public override void TraceEnvironment()
    {
      // do only once
      if (tracedEnvironment == false)
      {
        // Set before the base call so that a re-entrant call during tracing does not repeat the
        // output; the guard is per instance.
        tracedEnvironment = true;

        // trace qmgrservices details - maps to static builds of the MQ C underlying software
        base.TraceEnvironment();

        // tracing mqjms & co details
        TraceEnvironmentInternal();
      }
    }

    /// <summary>
    /// Caches one trace component per class name so that repeated trace calls do not register the
    /// same component again.
    /// </summary>
    private static TraceComponent TraceComponentFactory(String key)
    {
      // NOTE : Map from MQ class to a trace component in XMS
      if (key == null)
        key = "IBM.WMQ.UnknownClass";
      // Check then insert is not atomic; two threads may both register the same key and the later
      // one wins in the table.
      if (traceComponents[key] == null)
      {
        TraceComponent tc = Tr.Register(key, "WMQClient");
        traceComponents[key] = tc;
        return tc;
      }
      else
        return (TraceComponent)traceComponents[key];
    }

    /// <summary>
    /// Function name is expected as "Class.Method"; missing parts fall back to placeholders.
    /// fullName is the objectId text before the first '#', e.g. "IBM.WMQ.MQQueue#12" gives
    /// "IBM.WMQ.MQQueue".
    /// </summary>
    private static void ParseMQStyleFunctionName(String objectId, uint component, uint method, out String fullName, out String className, out String methodName)
    {
      // function is a number ...
      String func = FUNCID.GetFunctionName(component, method);
      if (func != null)
      {
        String[] names = func.Split('.');
        className = names.Length > 0 ? names[0] : "UnknownClass";
        methodName = names.Length > 1 ? names[1] : "UnknownMethod";
      }
      else
      {
        className = "UnknownClass";
        methodName = "UnknownMethod";
      }
      // Split always yields at least one element, so fullName is never null here unless objectId
      // itself is null, which throws.
      String[] separated = objectId.Split('#');
      fullName = separated.Length > 0 ? separated[0] : null;
    }

    private static void ParseMQStyleFunctionName(String objectId, out string fullName)
    {
      String[] names = objectId.Split('#');
      fullName = names.Length > 0 ? names[0] : null;
    }

    /// <summary>
    /// Method to trace method entry of a class in MQ
    /// and convert to the format one would expect in XMS.
    /// </summary>
    public override void TraceEntry(String objectId, uint component, uint method, Object[] parameters)
    {
      // only do work if we have to
      if (tcRoot.EntryEnabled)
      {
        // '.' separates class name and method name - '#' separates the classname and a unique identifier
        String fullName;
        String className;
        String methodName;
        ParseMQStyleFunctionName(objectId, component, method, out fullName, out className, out methodName);

        TraceComponent tc = TraceComponentFactory(fullName);
        if (tc.EntryEnabled)
          Tr.Entry(tc, methodName);
      }
    }

    /// <summary>
    /// Delegates to the standard TraceEntry method.
    /// </summary>
    public void TraceEntry(String objectId, uint component, uint method)
    {
      TraceEntry(objectId, component, method, null);
    }

    /// <summary>
    /// Method to trace method exit of a class in MQ
    /// and convert to the format one would expect in XMS.
    /// </summary>
    public override void TraceExit(String objectId, uint component, uint method, Object result, int index, int returnCode)
    {
      // only do work if we have to
      if (tcRoot.EntryEnabled)
      {
        // '.' separates class name and method name - '#' separates the classname and a unique identifier
        String fullName;
        String className;
        String methodName;
        ParseMQStyleFunctionName(objectId, component, method, out fullName, out className, out methodName);

        TraceComponent tc = TraceComponentFactory(fullName);
        if (tc.EntryEnabled)
        {
          // Only zero is reported as OK; any other code is shown raw, e.g. 2035 gives
          // "rc=(Unknown(2035))".
          String rc = returnCode == 0 ? "rc=OK" : "rc=(Unknown(" + returnCode + "))";
          Tr.Exit(tc, methodName, rc);
        }
      }
    }

    /// <summary>
    /// Delegates to the standard TraceExit method.
    /// </summary>
    public void TraceExit(String objectId, uint component, uint method, int returnCode)
    {
      TraceExit(objectId, component, method, null, -1, returnCode);
    }

    /// <summary>
    /// Method to trace method data of a class in MQ
    /// and convert to the format one would expect in XMS.
    /// </summary>
    public override void TraceData(String objectId, uint component, uint method, ushort level, String caption, uint offset, int length, byte[] buf)
    {
      // only do work if we have to
      if (tcRoot.DumpEnabled)
      {
        // '.' separates class name and method name - '#' separates the classname and a unique identifier
        String fullName;
        String className;
        String methodName;
        ParseMQStyleFunctionName(objectId, component, method, out fullName, out className, out methodName);
        TraceComponent tc = TraceComponentFactory(fullName);
        if (tc.DebugEnabled)
        {
          // A length of -1 means dump from the offset to the end of the buffer; the offset must
          // fit in an int before it is cast.
          if (buf != null && length >= -1 && offset <= Int32.MaxValue)
          {
            // Example: a 100-byte buffer, offset 10 and length -1 give 90 bytes.
            int actualLength = length == -1 ? buf.Length - (int)offset : length;
            Tr.Bytes(tc, buf, (int)offset, actualLength, caption);
          }
          else
            Tr.Debug(tc, caption + " <Unknown>");
        }
      }
    }

    /// <summary>
    /// Convenient method to output user data, really just delegating to the TraceData method.
    /// </summary>
    public override void TraceUserData(String objectId, uint component, uint method, ushort level, String caption, uint offset, int length, byte[] buf)
    {
      // only do work if we have to
      if (tcRoot.DumpEnabled)
      {
        // The dump check is repeated inside TraceData, so this outer check only avoids the call.
        TraceData(objectId, component, method, level, caption, offset, length, buf);
      }
    }

    /// <summary>
    /// Method to trace string details in MQ
    /// and convert to the format one would expect in XMS.
    /// </summary>
    public override void TraceDetail(String objectId, uint component, uint method, ushort level, String text)
    {
      // only do work if we have to
      if (tcRoot.DebugEnabled)
      {
        // '.' separates class name and method name - '#' separates the classname and a unique identifier
        String fullName;
        String className;
        String methodName;
        ParseMQStyleFunctionName(objectId, component, method, out fullName, out className, out methodName);
        TraceComponent tc = TraceComponentFactory(fullName);
        if (tc.DebugEnabled)
        {
          if (text != null)
          {
            // Removes the five-character "!! - " prefix; text that becomes empty after removal is
            // shown as <empty>.
            if (text.StartsWith("!! - "))
              text = text.Substring(5);
            if (text.Equals(""))
              text = "<empty>";
            Tr.Debug(tc, text);
          }
          else
            Tr.Debug(tc, "<null>");
        }
      }
    }

    /// <summary>
    /// Traces the input exception.
    /// </summary>
    public override void TraceException(String objectId, uint component, uint method, Exception ex)
    {
      // only do work if we have to
      if (tcRoot.DebugEnabled)
      {
        // '.' separates class name and method name - '#' separates the classname and a unique identifier
        String fullName;
        String className;
        String methodName;
        ParseMQStyleFunctionName(objectId, component, method, out fullName, out className, out methodName);
        TraceComponent tc = TraceComponentFactory(fullName);
        // Gated on event level at class scope but on debug level at root scope, so both must be
        // enabled for output.
        if (tc.EventEnabled)
        {
          if (ex != null)
          {
            Tr.Debug(tc, "Exception in method " + methodName);
            Tr.Exception(tc, ex);
          }
          else
            Tr.Debug(tc, "<null>");
        }
      }
    }

    public static long MQVersion
    {
      get { return mqVersion; }
    }

    public static long MQRelease
    {
      get { return mqRelease; }
    }

    public static long MQCSDApplied
    {
      get { return mqCsdApplied; }
    }

    public static string MQVRMF
    {
      get { return mqVrmf; }
    }
  }
}
