namespace IBM.XMS.Admin
{

  using System;
  using System.Collections;

  using IBM.XMS.Util;

  /**
   * This is a utility class
   */
  internal sealed class JcaReferenceUtils
  {
    // Tracing
    private static readonly TraceComponent tc = Tr.Register(typeof(JcaReferenceUtils), "XmsAdmin", "IBM.XMS.NLS.XMSAOMessages");

    // XMS Specific
    public const string PREFIX_NULL = "NULL";
    /// <summary>
    /// Type tags put in front of encoded keys; GetStringDecodedMap compares these exact,
    /// case-sensitive strings.
    /// </summary>
    public const string PREFIX_BOOLEAN = "BOOL";
    public const string PREFIX_INT = "INT";
    public const string PREFIX_BYTE = "BYTE";
    public const string PREFIX_SHORT = "SHORT";
    public const string PREFIX_STRING = "STRING";
    public const string PREFIX_SINGLE = "FLOAT";
    public const string PREFIX_DOUBLE = "DOUBLE";
    public const string PREFIX_LONG = "LONG";
    /// <summary>
    /// The separator follows the tag, so "INT_port" decodes as key "port". Keys may contain '_'
    /// because only the first one splits.
    /// </summary>
    public const string PREFIX_SEPARATOR = "_";

    public const string PATH_ELEMENT_SEPARATOR = "<#>";

    /**
     * A static table of object types and their associated reference prefix. The
     * prefix is prepended to a string representation of the object in order to
     * preserve the object type when the reference is serialized.
     */
    static IDictionary prefixTable_ ;

    /**
     * static initializer - initialize prefixTable_
     * 
     */
    static JcaReferenceUtils()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "static ctor()");
      {
        // Lookup is by exact runtime type, so derived or boxed types not listed here, such as char
        // or decimal, are not encoded.
        prefixTable_ = new Hashtable() ;
        prefixTable_[typeof(bool)]   = PREFIX_BOOLEAN;
        prefixTable_[typeof(int)]    = PREFIX_INT;
        prefixTable_[typeof(byte)]   = PREFIX_BYTE;
        prefixTable_[typeof(short)]  = PREFIX_SHORT;
        prefixTable_[typeof(string)] = PREFIX_STRING;
        prefixTable_[typeof(float)]  = PREFIX_SINGLE;
        prefixTable_[typeof(double)] = PREFIX_DOUBLE;
        prefixTable_[typeof(long)]   = PREFIX_LONG;
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "static ctor()");
    } /* end of static initializer for 'prefixTable_' */
 

    /**
     * Transforms a map of objects by prepending a short string reference prefix
     * to the string representation of the object. This ensures that the
     * reference prefix preserves the object type during its reference
     * marshalling.
     * 
     * The reference prefix and the object's string is map{stringValue_prefix =
     * objString}, i.e. "string_prefixValue = theStringOfTheObject"
     * 
     * @param raw
     * @return string encoded hashtable
     */
    public static Hashtable GetStringEncodedMap(IDictionary raw)
    {

      if (tc.EntryEnabled) Tr.Entry(tc, "GetStringEncodedMap");

      Hashtable stringEncodedMap = new Hashtable();

      IDictionaryEnumerator iter = raw.GetEnumerator();

      while (iter.MoveNext())
      {
        // Every key must be a string; any other key type makes this cast throw
        // InvalidCastException.
        string rawKey = (string) iter.Key;

        if (rawKey != null)
        {
          Object rawVal = iter.Value;

          string xmsPrefix = null;
          string xmsVal = null;

          // A null value is kept and tagged NULL so it decodes back to null instead of vanishing.
          if (rawVal == null)
          {
            xmsPrefix = PREFIX_NULL;
            xmsVal = null;
          }
          else
          {
            // Lookup the prefix
            xmsPrefix = (string) prefixTable_[rawVal.GetType()];

            if (xmsPrefix == null)
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "GetStringEncodedMap: Unsupported type for property: " + rawVal.GetType().Name);
              // Values of unsupported types are dropped silently, not failed on.
              continue;
            }
            // ToString uses the current culture, so a double such as 1.5 may be written as "1,5"
            // and then read back differently elsewhere.
            xmsVal = rawVal.ToString();
          }

          // Encode key=value pair into string reference nomenclature 
          string xmsKey = xmsPrefix + PREFIX_SEPARATOR + rawKey;

          stringEncodedMap[xmsKey] = xmsVal;

          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetStringEncodedMap: encoded: " + xmsKey + " = '" + xmsVal + "'");
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "GetStringEncodedMap");

      return stringEncodedMap;
    }

    /**
     * Transforms a string encoded Hashtable (such as is returned from a file
     * based lookup operation or a call to the Web services endpoint).
     *
     * This method will transform this encoded hashtable into a map of
     * referencable objects that can be used to supply the MLet Mbean (RA)
     * instantiator.
     *
     * @param encodedMap
     *            This should have been encoded using the
     *            {@link #getStringEncodedMap getStringEncodedMap} method
     */
    public static Hashtable GetStringDecodedMap(IDictionary encodedMap) 
    {
      if (tc.EntryEnabled) Tr.Entry(tc,"GetStringDecodedMap");

      Hashtable gsDecodedMap = new Hashtable();

      IDictionaryEnumerator iter = encodedMap.GetEnumerator();

      while (iter.MoveNext())
      {
        string gsKey = null;
        Object gsVal = null;

        // Get key Val
        string gsXmsKey = (string) iter.Key;

        // Get prefix Val
        string gsXmsValPrefix = (string) iter.Value;

        string  gsPrefix = null;

        // Split key/val pair 
        int sep = gsXmsKey.IndexOf(PREFIX_SEPARATOR);

        // Keys without '_' carry no type tag and are skipped.
        if (sep != -1) // double-check to make sure we're not looking at a string with no prefix, for some reason
        {
          gsPrefix = gsXmsKey.Substring(0, sep);
          gsKey = gsXmsKey.Substring( sep + PREFIX_SEPARATOR.Length);

          try
          {
            // determine val and convert appropriately
	    if ( gsPrefix == PREFIX_NULL)
	    {
              gsVal = null;
	    }
	    else if ( gsPrefix == PREFIX_STRING)
	    {
	      // A STRING entry stored with a null value decodes as "", not null.
	      gsVal = gsXmsValPrefix;
	      if (gsVal == null) {
		gsVal = "";
	      }
	    }
	    else if ( gsPrefix == PREFIX_BOOLEAN)
	    {
              gsVal = Convert.ToBoolean(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_INT)
	    {
              gsVal = Convert.ToInt32(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_BYTE)
	    {
              gsVal = Convert.ToByte(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_SHORT)
	    {
              gsVal = Convert.ToInt16(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_SINGLE)
	    {
              gsVal = Convert.ToSingle(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_DOUBLE)
	    {
              gsVal = Convert.ToDouble(gsXmsValPrefix);
	    }
	    else if ( gsPrefix == PREFIX_LONG)
	    {
              gsVal = Convert.ToInt64(gsXmsValPrefix);
	    } else {
	      if (tc.DebugEnabled)
		Tr.Debug(tc,"GetDecodedMap(): Ignoring unknown prefix: "+gsPrefix);
	      // An entry with an unknown tag is left out of the result.
	      continue;
	    }

	    // if we've got a good key=val, add it to the properties map
	    gsDecodedMap[gsKey] = gsVal;
            
	    if (tc.DebugEnabled)
	      Tr.Debug(tc,"GetStringDecodedMap: Retrieved: "+gsKey+" = "+gsVal);
	  }
	  catch (Exception e)
	  {
	    // A value that fails conversion, such as "abc" under INT or "300" under BYTE, is logged
	    // and left out; the rest of the map still decodes.
	    if (tc.DebugEnabled)
	      Tr.Debug(tc,"GetStringDecodedMap: Error decoding string to object: "+e.ToString());
	  }
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc,"GetStringDecodedMap");

      return gsDecodedMap;
    }

  } /* end of utility class JcaReferenceUtils */
} /* end of the IBM.XMS.Admin namespace */
