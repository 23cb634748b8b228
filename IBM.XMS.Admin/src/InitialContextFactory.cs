namespace IBM.XMS.Admin {

  using System;
  using System.Collections;
  using System.Reflection;

  using IBM.XMS.Util;

  /**
   * Provides a factory from which Administrative naming contexts are obtained.
   */
  public class InitialContextFactory {
    // Tracing
    private static readonly TraceComponent tc = Tr.Register(typeof(FileInitialContext), "XmsAdmin", "IBM.XMS.NLS.XMSAOMessages");

    /// <summary>
    /// Environment key naming a context type to load by reflection; when present it wins over the
    /// URL scheme.
    /// </summary>
    public const string INITIAL_CONTEXT_FACTORY = "_XMSC_IC_CONTEXT_FACTORY" ;

    public static InitialContext GetInitialContext(Hashtable env)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetInitialContext");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetInitialContext", new Object[] {env["XMSC_IC_URL"]});

      ContextFactoryType cfType = ContextFactoryType.Unspecified;

      InitialContext iniCtx;

      string url,icName;

      iniCtx = null;

      // Get the naming service endpoint url
      url = (String) env["XMSC_IC_URL"];

      // Get the configured class name of the chosen naming context implementation
      icName = (String) env[INITIAL_CONTEXT_FACTORY];

      // If the factory is specified, use it...
      if (icName != null) {
        // Type.GetType needs an assembly-qualified name unless the type lives in the calling
        // assembly or mscorlib.
        Type type = System.Type.GetType(icName);

        if (type == null) {
          throw new TypeLoadException(icName);
        }

        Type[] args = {System.Type.GetType("System.Collections.Hashtable")};

        // The named type must have a public constructor taking one Hashtable; otherwise con is
        // null and Invoke throws NullReferenceException.
        ConstructorInfo con = type.GetConstructor(args);

        Object[] parms = {env} ;

        iniCtx = (InitialContext) con.Invoke(parms);
      }
      else if (url != null) {
        // otherwise, attempt to derive the type from the URL specified
        // within the environment context

        string prefix = null ;
        CaseInsensitiveComparer caseInsComp = CaseInsensitiveComparer.Default;

        // Find the type by looking at the prefix of the URL scheme
        if (url.IndexOf("://") > 0) {
          prefix = url.Substring(0, url.IndexOf("://") + 3);
        }

        // A URL without a scheme, such as a bare path, goes to the file context.
        if (prefix == null) {
          // assume the one and only simple service we supply
          cfType = ContextFactoryType.FileSystem;
        }
        else if (caseInsComp.Compare(prefix, "file://") == 0) {
          cfType = ContextFactoryType.FileSystem;
        }
        else if (caseInsComp.Compare(prefix, "LDAP://") == 0) {
          cfType = ContextFactoryType.LDAP;
        }
        else if (caseInsComp.Compare(prefix, "http://")  == 0 ||
                 caseInsComp.Compare(prefix, "cosnaming://") == 0 ||
                 caseInsComp.Compare(prefix, "wsvc://")   == 0) 
        {
          cfType = ContextFactoryType.Webservice;
        }
        else {
          throw ExceptionHelper.Create(typeof(XMSException), "BAD_URL_PREFIX_XMSAO0040", new object[]{prefix}, tc.NLSHelper, null);
        }

        switch (cfType) {
        case ContextFactoryType.FileSystem:
          iniCtx = new FileInitialContext(env);
          break;
        case ContextFactoryType.LDAP:
          iniCtx = new LDAPInitialContext(env);
          break;
        case ContextFactoryType.Webservice:
          iniCtx = new WSInitialContext(env);
          break;
        // Unreachable: every scheme not matched above has already thrown.
        default:
          break;
        }
      }
      else {
        throw ExceptionHelper.Create(typeof(ArgumentNullException), "REQUIRED_PROP_VALUE_XMSAO0041", new object[]{"XMSC_IC_URL"}, tc.NLSHelper, null);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "GetInitialContext");
      
      return iniCtx;
    }
  } // end class InitialContextFactory
} // end namespace IBM.XMS.Admin
