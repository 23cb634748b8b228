using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Admin;
using IBM.XMS.Admin.WebReference;
using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
  /// <summary>
  ///    Represents the initial JNDI context to root lookups in
  /// </summary>
  public class WSInitialContext : InitialContext
  {
    // Initialised in the static constructor.
    private static readonly TraceComponent tc;

    // set of valid java Initial Context properties and their corresponding .Net
    // names.
    private const string JAVA_INITIAL_CONTEXT_FACTORY = "java.naming.factory.initial";
    private const string JAVA_OBJECT_FACTORIES = "java.naming.factory.object";
    private const string JAVA_STATE_FACTORIES = "java.naming.factory.state";
    private const string JAVA_URL_PKG_PREFIXES = "java.naming.factory.url.pkgs";
    private const string JAVA_PROVIDER_URL = "java.naming.provider.url";
    private const string JAVA_DNS_URL = "java.naming.dns.url";
    private const string JAVA_AUTHORITATIVE = "java.naming.authoritative";
    private const string JAVA_BATCHSIZE = "java.naming.batchsize";
    private const string JAVA_REFERRAL = "java.naming.referral";
    private const string JAVA_SECURITY_PROTOCOL = "java.naming.security.protocol";
    private const string JAVA_SECURITY_AUTHENTICATION = "java.naming.security.authentication";
    private const string JAVA_SECURITY_PRINCIPAL = "java.naming.security.principal";
    private const string JAVA_SECURITY_CREDENTIALS = "java.naming.security.credentials";
    private const string JAVA_LANGUAGE = "java.naming.language";
    private const string JAVA_APPLET = "java.naming.applet";

    // mapping from .Net property names to java defined ones.
    private static readonly Hashtable javaPropertyMap;

    private JndiLookup jndiService;

    /// <summary>
    /// Sent with every lookup call; built once in the constructor, so later changes to env are not
    /// seen.
    /// </summary>
    private Item[] envItems;
    /// <summary>Constructs an initial context with the specified environment.</summary>
    /// <remarks>
    ///    See table 1 of the Java XMS and JMS specifications for details of which
    ///    elements are relevant to this constructor
    ///    </remarks>
    /// <param name="env">The environment</param>
    public WSInitialContext(Hashtable env)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WSInitialContext");

      try
      {
        this.env = env;

        jndiService = new JndiLookup();

        string providerUrl = (string)env["XMSC_IC_URL"];
        if (providerUrl == null)
        {
          throw ExceptionHelper.Create(
              typeof(ArgumentNullException), "REQUIRED_PROP_VALUE_XMSAO0200",
              new Object[] { "XMSC_IC_URL" }, tc.NLSHelper, this);
        }

        // Web service URL can be provided as webservice://host.example:2280/
        // so strip off the service type.
        // An https URL keeps its scheme.
        int i = 0;
        string scheme = "http://";
        int schemeEnd = providerUrl.IndexOf("://");
        if (schemeEnd > 0)
        {
          i = schemeEnd + 3;
          if (String.Compare(providerUrl.Substring(0, schemeEnd), "https",
                             StringComparison.OrdinalIgnoreCase) == 0)
          {
            scheme = "https://";
          }
        }
        providerUrl = scheme + providerUrl.Substring(i);

        // convert hashtable into an array of items
        envItems = new Item[env.Count];
        int j = 0;

        // iterate through the hashtable
        foreach (string key in env.Keys)
        {
          envItems[j] = new Item();
          // check for java property name
          if (WSInitialContext.javaPropertyMap.ContainsKey(key))
          {
            // Only the five XMSC_IC_* keys set in the static constructor are renamed; all others,
            // including XMSC_IC_URL, are passed to the service under their own names.
            envItems[j].key = WSInitialContext.javaPropertyMap[key];
          }
          else // just add it
          {
            envItems[j].key = key;
          }

          envItems[j].value = env[key];
          j++;
        }

        jndiService.Url = providerUrl;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WSInitialContext");
      }
    }

    static WSInitialContext()
    {
      tc = Tr.Register(typeof(WSInitialContext),
                       "XmsAdmin",
                       "IBM.XMS.NLS.XMSAOMessages");
      javaPropertyMap = new Hashtable();
      javaPropertyMap["XMSC_IC_PROVIDER_URL"] = JAVA_PROVIDER_URL;
      javaPropertyMap["XMSC_IC_SECURITY_AUTHENTICATION"] = JAVA_SECURITY_AUTHENTICATION;
      javaPropertyMap["XMSC_IC_SECURITY_CREDENTIALS"] = JAVA_SECURITY_CREDENTIALS;
      javaPropertyMap["XMSC_IC_SECURITY_PRINCIPAL"] = JAVA_SECURITY_PRINCIPAL;
      javaPropertyMap["XMSC_IC_SECURITY_PROTOCOL"] = JAVA_SECURITY_PROTOCOL;
    }

    /// <summary>Looks up the specified object in the Webservice context.</summary>
    public override Object Lookup(string name)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "Lookup", name);
      try
      {
        Object retval = null;

        if (name != null && name != "")
        {
          // lookup the name in the context store
          ReferenceObject reference_obj = null;
          try
          {
            // Any transport or SOAP failure is wrapped, with the original as inner exception.
            reference_obj = jndiService.lookup(envItems, name);
          }
          catch (Exception e)
          {
            throw ExceptionHelper.Create(
                typeof(XMSException), "COS_SERVICE_ERROR_XMSAO0201",
                null, tc.NLSHelper, this, e, null);
          }

          if (reference_obj != null)
          {
            // convert serialized to hashtable
            StringItem[] props = reference_obj.properties;
            Hashtable propsTable = new Hashtable();
            if (props != null)
            {
              for (int i = 0; i<props.Length; i++)
              {
                // A duplicate key in the service reply makes Add throw; that exception is not
                // wrapped as the lookup failure is.
                propsTable.Add(props[i].key, props[i].value);
              }
            }
            // decode the string encoded property values
            propsTable = JcaReferenceUtils.GetStringDecodedMap(propsTable);


            Reference reference = new Reference(reference_obj.className, propsTable);
            if (reference != null)
            {
              // Must be set before Dereference so the WMQ factory receives properties converted by
              // GetWMQAdminObject.
              reference.InstanceType = Reference.AdminInstanceType.CosnamingContext;
              retval = reference.Dereference();
            }
          }
        }

        if(tc.DebugEnabled)
        {
          Tr.Debug(tc, "Object " + (retval == null ? "not found" : "found"));
        }
        return retval;
      }
      finally
      {
        if(tc.EntryEnabled) Tr.Exit(tc, "Lookup");
      }
    }


    /// <summary>Closes the context</summary>
    public override void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close");
      // Releases the web service proxy before the base context is closed.
      jndiService.Dispose();
      base.Close();

      if (tc.EntryEnabled) Tr.Exit(tc, "Close");
    }
  }
}
