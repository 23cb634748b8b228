namespace IBM.XMS.Admin
{
  using System;
  using System.Collections;

  using System.DirectoryServices;

  using IBM.XMS.Util;

  public class LDAPInitialContext : InitialContext
  {
    // Tracing
    private static readonly TraceComponent tc = Tr.Register(typeof(LDAPInitialContext), "XmsAdmin", "IBM.XMS.NLS.XMSAOMessages");

    private DirectoryEntry topEntry;

    public LDAPInitialContext(Hashtable env) : base()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "LDAPInitialContext");

      try
      {
        // save the environment in the superclass
        this.env = env;
        
        // Get the directory URL from the mandatory URL property
        string url = (string)env["XMSC_IC_URL"];

        if (url == null) {
          throw ExceptionHelper.Create(typeof(ArgumentNullException), "REQUIRED_PROP_VALUE_XMSAO0120", new object[]{"XMSC_IC_URL"}, tc.NLSHelper, this);
        }

        // Remove any URL scheme prefix we might have
        int end = url.IndexOf("://"); 
        if (end > 0) {
           url = url.Remove(0, end+3);
        }

        string dn = "LDAP://";
        
        if ((url.Length == 0) || (url[0] == '/') || (url[0] == ':'))
           dn += "localhost";

        url = dn + url;

        // Connect to the directory
        ProcessContext(url);

      } finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "LDAPInitialContext");
      }
    }

    void ProcessContext(string url) 
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ProcessContext", new Object[] {url});

      try
      {
        try
	{
            // Binds anonymously; RefreshCache forces the first round trip, so a bad host or path
            // fails here inside the constructor rather than at first lookup.
            topEntry = new DirectoryEntry(url);
            topEntry.AuthenticationType = AuthenticationTypes.None;

          // try to connect by asking for the something...
          topEntry.RefreshCache();

	}
	catch (Exception ex)
	{
	  throw ExceptionHelper.Create(typeof(XMSException), "LDAP_SERVICE_ERROR_XMSAO0121", null, tc.NLSHelper, this, ex, null);
	}
      }
      finally
      {
        if (tc.EntryEnabled)	Tr.Exit(tc, "ProcessContext");
      }
    } /* end method ProcessContext */

    public override Object Lookup(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Lookup", new Object[] {name});

      DirectoryEntry currEntry = topEntry;

      Object lookupObj = null;
      try
      {

	// A null or empty name returns null without touching the directory.
	if (name != null && name != "")
	  {
            // Allow a shortcut
            if (!name.StartsWith("cn=") && !name.StartsWith("CN=")) {
                // A bare name is treated as a CN relative to the top entry, so "qcf" looks up
                // "CN=qcf"; only "cn=" and "CN=" count as already prefixed.
                name = "CN=" + name;
            }
	    // try to find the object
            currEntry = topEntry.Children.Find(name);
            // Mono's Find gives null for a missing child, where ADSI throws the COMException below.
            if (currEntry == null) return null;
            currEntry.AuthenticationType = AuthenticationTypes.None;

	    // create the reference
	    PropertyCollection attrs = currEntry.Properties;

	    // get the className
	    PropertyValueCollection className = attrs["javaClassName"];

	    // The entry is used only when it has exactly one string javaClassName; otherwise Lookup
	    // returns null.
	    if (className != null && ( className.Count == 1) && (className[0] is string)) {
                ArrayList rawAddrs = new ArrayList();
		PropertyValueCollection refAddrs = attrs["javaReferenceAddress"];

		if (refAddrs != null) {
		  for (int i = 0; i < refAddrs.Count; i++) {
		    // Address values that are not strings are skipped.
		    if (refAddrs[i] is string) {
                        rawAddrs.Add(refAddrs[i]);
                      }
                    }
                }

                 Reference reference = new Reference((string)className[0], rawAddrs);
		 if (reference != null) {
		   // Dereference it to get the object that was bound
		   reference.InstanceType = Reference.AdminInstanceType.LdapContext;
		   lookupObj = reference.Dereference();
		 }
              }
           }
        }
	catch (System.Runtime.InteropServices.COMException ce)
	{
	  // This HRESULT is the one Children.Find raises for a missing child; it maps to a null
	  // result, while any other COM error is wrapped and rethrown.
	  if (ce.ErrorCode != -2147016656)
	    {
	      throw ExceptionHelper.Create(typeof(XMSException), "LDAP_SERVICE_ERROR_XMSAO0121", null, tc.NLSHelper, this, ce, null);
	    }
	  // else,
	  // ignore an unbound object exception; just return null
	}
        finally
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Object " + (lookupObj == null ? "not found" : "found"));

          if (tc.EntryEnabled) Tr.Exit(tc, "Lookup");
        }

	return lookupObj;
    }


    public override void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close");
      // Close assumes the constructor succeeded, since topEntry is set only in ProcessContext.
      topEntry.Close();
      base.Close();
      if (tc.EntryEnabled) Tr.Exit(tc, "Close");
    }

  }
}
