using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
  /// <summary>Represents a connection factory or destination object.</summary>
  public class Reference
  {
    private static TraceComponent tc = Tr.Register(typeof(Reference),
                                                   "XmsAdmin",
                                                   "IBM.XMS.NLS.XMSAOMessages");

    internal enum AdminInstanceType
    {
      FileContext = 1,
      LdapContext = 2,
      CosnamingContext = 3,
    }

    /// <summary>The name of the class defining the connection factory or destination object</summary>
    private string className;
    /// <summary>
    /// Left at its default (zero, not a declared member) unless InstanceType is set, so only the
    /// web service lookup path ever equals CosnamingContext.
    /// </summary>
    private AdminInstanceType instanceType;

    /// <summary>The list of properties for the connection factory or destination object.</summary>
    private Hashtable properties = new Hashtable();

    /// <summary>The factory classes used to create connection factories and destination objects.
    /// </summary>
    private static Type[] registeredFactories;

    /// <summary>
    /// Used only by Lookup, which fills the shared properties table afterwards, so no factories are
    /// registered or traced here.
    /// </summary>
    private Reference(string className)
    {
      this.className = className;
    }

    /// <summary>Builds an instance around the information in jndiProps that has
    /// been stored in a JNDI filesystem context.</summary>
    /// <param name="className">The name of the class defining the connection factory
    /// or destination.</param>
    /// <param name="javaRefProps">The list of strings encoding the properties for the
    /// connection factory or destination</param>
    internal Reference(string className, ArrayList javaRefProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Reference");

      this.className = className;

      // javaRefProp is of format
      // ClassName + '#' + Encoding + '#' + Property + '#' + Value

      foreach (string javaRefProp in javaRefProps)
      {
        // The count of 4 keeps any further '#' inside the value as part of javaProp[3]; fewer than
        // four fields means the entry is skipped.
        string[] javaProp = javaRefProp.Split(new char[]{'#'}, 4);

        if (javaProp.Length != 4)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "Ignoring property", javaRefProp);
          continue;
        }

        // Hashtable.Add throws on a duplicate property name, so two stored entries for one
        // property fail the whole build.
        properties.Add(javaProp[2], javaProp[3]);
      }

      RegisterFactories();
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "className: " + className);
        foreach (DictionaryEntry entry in properties)
        {
          Tr.Debug(tc, "Prop: " + (string) entry.Key + " = " + (string) entry.Value);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "Reference");
    }

    /// <summary>Builds an instance explicitly from the supplied list of properties
    /// </summary>/// <param name="className">The name of the class defining the
    /// connection factory or destination.</param>
    /// <param name="properties">The list of properties for the connection factory
    /// or destionation</param>
    internal Reference(string className, Hashtable properties)
    {

      if (tc.EntryEnabled) Tr.Entry(tc, "Reference");

      this.className = className;
      // The caller's table is kept by reference, not copied, so later changes on either side are
      // seen by both.
      this.properties = properties;

      RegisterFactories();

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "className: " + className);
        foreach (DictionaryEntry entry in properties)
        {
          Tr.Debug(tc, "Prop: " + entry.Key + " = " + entry.Value);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "Reference");
    }


    /// <summary>Identify the factory classes in this assembly.</summary>
    private static void RegisterFactories()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RegisterFactories");

      // Only the first call resolves the types; an empty array is cached too, so a failed
      // resolution is never retried and Dereference then returns null.
      if (registeredFactories == null)
      {
        Type wmqClass = XMSClasses.GetType("IBM.XMS.Client.Impl",
                       "IBM.XMS.Client.Impl.WmqFactoryFactoryImpl");
        Type wpmClass = XMSClasses.GetType("IBM.XMS.Impl",
                       "IBM.XMS.Impl.WpmFactoryFactoryImpl");
        Type wmqiClass = XMSClasses.GetType("IBM.XMS.Impl",
                       "IBM.XMS.Impl.WmqiFactoryFactoryImpl");
        // if components are enabled then all these classes can be resolved
        if (wmqClass != null && wpmClass != null && wmqiClass != null)
        {
          // The order decides which factory's object becomes the primary when more than one is
          // returned in Dereference, and the WMQ factory runs last.
          registeredFactories = new Type[3];
          registeredFactories[0] = wpmClass;
          registeredFactories[1] = wmqiClass;
          registeredFactories[2] = wmqClass;
        }
        else
        {
          registeredFactories = new Type[0];
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "RegisterFactories");
    }


    /// <summary>Builds an instance from JNDI properties by extracting the class
    /// name and all available reference properties.</summary>
    /// <param name="name">The JNDI name to lookup</param>
    /// <param name="jndiProps">The JNDI properties passed in by the application</param>
    /// <returns>The reference built from the file context</returns>
    public static Reference Lookup(string name, Hashtable jndiProps)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Lookup");

      string className = (string) jndiProps[name + "/ClassName"];
      // A missing ClassName entry means the name is not bound in this context, which is reported
      // as null rather than an exception.
      if (className == null) return null;

      Reference reference = new Reference(className);

      // A property is held under keys of the form
      //    name/RefAddr/index/Type
      // with the property name as value, and
      //    name/RefAddr/index/Encoding
      //    name/RefAddr/index/Content
      // with its encoding and the string to pass to the property.

      string prefix = name + "/RefAddr/";

      foreach (string key in jndiProps.Keys)
      {
        if (key.StartsWith(prefix))
        {
          string tail = key.Substring(prefix.Length);
          // Only keys with exactly two segments after the prefix, such as "name/RefAddr/3/Type",
          // are read; the Encoding and Content keys are reached through the index.
          string[] tails = tail.Split('/');

          if (tails.Length == 2 && tails[1].Equals("Type"))
          {
            // Throws FormatException if the segment between RefAddr and Type is not an integer.
            int index = Convert.ToInt32(tails[0]);

            string enc = (string) jndiProps[prefix + index + "/Encoding"];
            string content = (string) jndiProps[prefix + index + "/Content"];

            if(enc != null)
              enc = enc.Trim();
            if(content != null)
              content = content.Trim();

            
            // A missing encoding is accepted as String; any other named encoding aborts the whole
            // lookup.
            if (enc != null && !enc.Equals("String"))
            {
              throw ExceptionHelper.Create(
                  typeof(NotSupportedException), "ENCODING_NOT_SUPPORTED_XMSAO0160",
                  new Object[] {enc, name}, tc.NLSHelper, null, null,
                  AdminProbeIds.Reference_Lookup_1);
            }

            string javaDecoded;
            javaDecoded = (string)jndiProps[key];
            
            // sContent is not null-checked, so a property starting with "TOP" and lacking a
            // Content entry throws NullReferenceException.
            if (javaDecoded != null && javaDecoded.StartsWith("TOP"))
            {
              if (tc.EntryEnabled)
                Tr.Debug(tc, "PMR-56037,019,866, object contents have '#'s in them. contents(Before) = "
                           + content);

              // if one of the destination properties has a '#'
              // character in it then the content holds escaping
              // backslashes, which are removed here.
              string sContent = content;

              // Every backslash is dropped, not only those before '#': "a\#b\\c" becomes "a#bc".
              string[] sReplaceArr = sContent.Split('\\');

              StringBuilder FixBuilder = new StringBuilder();

              foreach (string tempStr in sReplaceArr)
              {
                FixBuilder.Append(tempStr);
              }

              // If stripping leaves an empty string, the unstripped content is kept.
              if (!FixBuilder.ToString().Equals(""))
              {
                content = FixBuilder.ToString();
                if (tc.EntryEnabled)
                  Tr.Debug(tc, "PMR-56037,019,866, object contents have '#'s in them. contents(After) = "
                             + content);
              }

              FixBuilder = null;
            }

            if (javaDecoded != null)
            {
              javaDecoded = javaDecoded.Trim();
              // The indexer overwrites, so a repeated property name keeps the value of the last
              // key enumerated, in unspecified Hashtable order.
              reference.properties[javaDecoded] = content;
            }
          }
        }
      }

      RegisterFactories();
      if (tc.EntryEnabled) Tr.Exit(tc, "Lookup");
      return reference;
    }


    /// <summary>Build the object out of the reference information by invoking the
    /// getObject method on one of the factory classes</summary>
    /// <returns>The JMS object (destination or connection factory)</returns>
    public Object Dereference()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dereference");
      Object retval = null;

      try
      {
        // Throws NullReferenceException if no constructor or Lookup has run RegisterFactories,
        // since the array is only assigned there.
        foreach (Type factoryClazz in registeredFactories)
        {
          MethodInfo getObjectMethod = factoryClazz.GetMethod("GetObject",
                                        new Type[] {typeof(Reference)});

          if (getObjectMethod == null)
          {
            // Raised on the first factory lacking a public static GetObject(Reference); later
            // factories are not tried.
            throw ExceptionHelper.Create(typeof(NotSupportedException),
              "BAD_CLASS_REFERENCE_XMSAO0161", new Object[] { className },
              tc.NLSHelper, this, null, AdminProbeIds.Reference_Dereference_1);
          }

          if (this.instanceType == AdminInstanceType.CosnamingContext &&
              factoryClazz.Name.Equals("WmqFactoryFactoryImpl"))
          {
            // This runs just before the WMQ factory, which is last in the registered order, so the
            // earlier factories see the undecoded properties and the WMQ factory sees the
            // converted table.
            properties = Reference.GetWMQAdminObject(this.properties);
          }
          // The static method is invoked with this instance; a factory that does not recognise the
          // class name is expected to return null.
          object newObj = getObjectMethod.Invoke(null, new Object[] { this });
          if (newObj != null)
          {
            if (retval == null)
            {
              retval = newObj;
            }
            else
            {
              // found another object, try and link them together
              if (retval is ISyncDestination)
              {
                if(tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, wrapping second in first");
                ((ISyncDestination) retval).SynchronisedDestination = (IDestination) newObj;
                // With at most one link, the loop stops at the second object found and any later
                // factory is not consulted.
                break;
              }
              if (newObj is ISyncDestination)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, wrapping first in second");
                ((ISyncDestination) newObj).SynchronisedDestination = (IDestination) retval;
                retval = newObj;
                break;
              }
              // can't link together, we shouldn't find both anyway
              if (tc.DebugEnabled) Tr.Debug(tc, "Multiple classes returned, using first");
              break;
            }
          }
        }
      }
      finally
      { 
        if (tc.EntryEnabled) Tr.Exit(tc, "Dereference");
      }
      return retval;
    }

    /// <summary>Gets the name of the class that defines the connection factory or
    /// destination.</summary>
    public String ClassName { get { return className; } }

    public Hashtable Properties { get { return properties; } }

    internal AdminInstanceType InstanceType 
    {
      get
      {
        return instanceType;
      }
      set
      {
        instanceType = value;
      }
    }

    /// <summary>
    /// Returns an empty table when no key marks a connection factory or destination, and also when
    /// decoding throws, because the exception is only traced.
    /// </summary>
    public static Hashtable GetWMQAdminObject(IDictionary decodedMap)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetWMQAdminObject");

      Hashtable properties = new Hashtable();
      IDictionaryEnumerator de = decodedMap.GetEnumerator();
      while (de.MoveNext())
      {
        string key = (string) de.Key;
        string decodedVal = Convert.ToString(de.Value);

        try
        {
          // Key matching here is case-insensitive, but ParseDecodedDestination matches its keys
          // case-sensitively.
          if (key != null && key.ToLower().Equals("managedconnectionfactory"))
          {
            // This indicates a connection factory object
            properties = ParseDecodedConnectionFactory(decodedVal);

            // since we have found the managedConnectionFactory object
            // in the serialisedMap, break out of the loop.
            break;
          }
          else if (key != null && (key.ToLower().Equals("queuename") ||
                                   key.ToLower().Equals("topicname")))
          {
            // A destination is recognised by its queueName or topicName key.
            properties = ParseDecodedDestination(decodedMap);
            // The whole map is passed, not just the matched value, because every destination
            // property is a separate key.
            break;
          }

        }
        catch (Exception e)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetWMQAdminObject: Error decoding string to object: " + e.ToString());
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "GetWMQAdminObject");
      return properties;
    }
    public static Hashtable ParseDecodedConnectionFactory(String encodedVal)
    {
      Hashtable retval = new Hashtable();
      string[] sCf = null;

      // Without "properties" in the text the result is empty. Only the first '{' and first '}' are
      // used, so a nested brace cuts the list short.
      if (encodedVal.Contains("properties"))
      {
        // The context contents for connection factories is encoded in
        // the manner "properties = {host = <host name>, port = <port
        // number>, queueManager = <queue manager name>, messageBatchSize
        // = <batch size>, transport = <connection model — 0 = BINDINGS,
        // 1 = CLIENT, 2 = MQJMS, 3 = REMOTETCPIP>, channel = <channel name>}".
        int LbracIndex = encodedVal.IndexOf('{');
        int RbracIndex = encodedVal.IndexOf('}');
        string s = encodedVal.Substring(LbracIndex + 1,
                    (RbracIndex - LbracIndex - 1));

        Regex cfReg = new Regex(", ");
        // Splitting on ", " means a value containing a comma followed by a space is broken into
        // two pairs.
        sCf = cfReg.Split(s);

        // Splitting the array of key-value pairs so constructed
        // with the "=" sign as delimiter
        if (sCf != null)
        {
          for (int j = 0; j != sCf.Length; j++)
          {
            Regex equalReg = new Regex("=");
            // A pair with no '=' gives a one-element array, so keyToVal[1] throws
            // IndexOutOfRangeException; Regex.Split never returns null elements, so the null
            // checks do not catch this. Text after a second '=' is dropped.
            string[] keyToVal = equalReg.Split(sCf[j]);

            if (keyToVal[0] != null)
            {
              if (keyToVal[1] == null)
              {
                keyToVal[1] = "";
              }
              // A repeated key in the list makes Add throw.
              retval.Add(keyToVal[0].Trim(), keyToVal[1].Trim());
            }
          }
        }
      }

      return retval;
    }

    public static Hashtable ParseDecodedDestination(IDictionary decodedMap)
    {
      Hashtable properties = new Hashtable();
      IDictionaryEnumerator de = decodedMap.GetEnumerator();
      while (de.MoveNext())
      {
        string key = (string) de.Key;
        string val = Convert.ToString(de.Value);

        // Keys not listed are dropped. baseQueueName and baseTopicName both map to QU, so a map
        // holding both makes Add throw.
        switch (key)
        {
          case "targetClient":
            properties.Add("TC", val);
            break;
          case "failIfQuiesce":
            properties.Add("FIQ", val);
            break;
          case "CCSID":
            properties.Add("CCS", val);
            break;
          case "encoding":
            properties.Add("ENC", val);
            break;
          case "expiry":
            properties.Add("EXP", val);
            break;
          case "priority":
            properties.Add("PRI", val);
            break;
          case "persistence":
            properties.Add("PER", val);
            break;
          case "baseQueueName":
          case "baseTopicName":
            properties.Add("QU", val);
            break;
          case "baseQueueManagerName":
            properties.Add("QMGR", val);
            break;
          case "brokerDurSubQueue":
            properties.Add("BDSUB", val);
            break;
          case "brokerPubQueue":
            properties.Add("BPUB", val);
            break;
          case "brokerVersion":
            properties.Add("BVER", val);
            break;
          case "brokerPubQueueManager":
            properties.Add("BPQM", val);
            break;
        }
      }

      return properties;
    }
  }
}
