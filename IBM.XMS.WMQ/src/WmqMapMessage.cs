using System;
using System.Collections;
using System.Text;
using System.Xml;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
  /// <summary>
  /// Holds named values of the accepted types and converts them to and from an XML body wrapped in
  /// map tags; once a body has been imported it stays read only until ClearBody.
  /// </summary>
  internal sealed class WmqMapMessage : WmqMessage, ProviderMapMessage
  {
    // The opening Xml tag of the 'map-formatted' data 
    private const String MAP_BODY_START = "<map>";
    // The closing Xml tag of the 'map-formatted' data 
    private const String MAP_BODY_END = "</map>";

    /// <summary>Internal collection of data stored to this MapMessage</summary>
    private Hashtable mapData_ = new Hashtable();

    // Cached String form of the map data, built by ToString()
    private String cachedMapToString_ = null;


    /// <summary>
    /// Shared trace component for every instance; the Entry, Exit and Debug calls below only
    /// produce output when the matching level is enabled.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqMapMessage),
                                                            "WMQClient",
                                                            "IBM.XMS.NLS.CWSMQMessages");

    public WmqMapMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

      messageClass_ = "XMS_MESSAGE_TYPE_MAP";

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
    }

    /// <summary>
    /// Enumerates the live key collection, so adding or replacing an entry while enumerating makes
    /// MoveNext throw.
    /// </summary>
    public IEnumerator MapNames
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "MapNames.get()");

        if (tc.EntryEnabled) Tr.Exit(tc, "MapNames.get()");
        return mapData_.Keys.GetEnumerator();
      }
    }

    public Boolean ItemExists(String name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ItemExists()");

      // The name is checked before the lookup because a Hashtable rejects a null key.
      CheckNotNullPropName(name, "ItemExists");
      
      if (tc.DebugEnabled) Tr.Debug(tc, "ItemExist(): name = " + name);

      Boolean exists = mapData_.ContainsKey(name);

      if (tc.DebugEnabled) Tr.Debug(tc, "ItemExist(): exists = " + exists);

      if (tc.EntryEnabled) Tr.Exit(tc, "ItemExists()");

      return exists;
    }

    public Object GetObject(String name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetObject()");

      if (tc.DebugEnabled) Tr.Debug(tc, "GetObject(): name = " + name);

      try {
        CheckNotNullPropName(name, "GetObject");

        // An absent name and a name stored with a null value both come back as null; ItemExists
        // tells them apart.
        Object obj = mapData_[name];
        
        return obj;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetObject()");
      }
    }

    public void SetBoolean(String name, Boolean value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBoolean()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): value = " + value);

      try {
        // Hashtable will actually wrap as a Boolean for me anyway
        SetMember(name, value, "SetBoolean");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetBoolean()");
      }
    }

    public void SetByte(String name, Byte value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetByte()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): value = " + value);

      try {
        // Hashtable will actually wrap as a Byte for me anyway
        SetMember(name, value, "SetByte");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetByte()");
      }
    }

    /// <summary>
    /// The cast keeps only the low eight bits, so -1 is stored as 255 and 300 as 44; the value is
    /// stored as a Byte, not an SByte.
    /// </summary>
    public void SetSignedByte(String name, short value)
    {
      // The signed byte is stored as a byte since it
      // cannot otherwise be represented here
      SetByte(name, (Byte)value);      
    }

    public void SetBytes(String name, byte[] value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);

      try {
        // Both checks are repeated by the four-argument overload; they run here as well so the
        // failure names this overload.
        CheckBodyWriteable("SetBytes(String, byte[])");
        CheckNotNullPropName(name, "SetBytes(String, byte[])");

        // If the byte array is null then set the length to zero, leaving newByteArray
        // set to null. This is then interpreted correctly as a zero length byte[]
        Int32 valueLength;

        if (value != null)
        {
          valueLength = value.Length;
        }
        else
        {
          valueLength = 0;
        }

        // A null array with length zero reaches the overload, which stores null rather than an
        // empty array.
        SetBytes(name, value, 0, valueLength);

        // Clear the cached map.toString.
        cachedMapToString_ = null;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
      }
    }

    /// <summary>
    /// Copies the requested slice so later changes to the caller's array do not alter the stored
    /// value; offset 2 and length 3 on a five-byte array store its last three bytes.
    /// </summary>
    public void SetBytes(String name, byte[] value, int offset, int length)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): offset = " + offset);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): length = " + length);

      try {
        CheckBodyWriteable("SetBytes");
        CheckNotNullPropName(name, "SetBytes(String, byte[], int, int)");

        byte[] newByteArray = null;

        // If the byte array is null then we leave newByteArray as null
        if (value != null)
        {
          // Allocate an array to hold length bytes
          newByteArray = new byte[length];

          // Copy the bytes that the user has asked for to the start of the
          // allocated array
          Array.Copy(value, offset, newByteArray, 0, length);
        }

        // Replaces any earlier value under the same name.
        mapData_[name] = newByteArray;

        // Clear the cached map.toString.
        cachedMapToString_ = null;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
      }
    }

    public void SetChar(String name, Char value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetChar()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): value = " + value);

      try {
        //Hashtable will actually box a Char for me anyway
        SetMember(name, value, "SetChar");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetChar()");
      }
    }

    public void SetDouble(String name, Double value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetDouble()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): value = " + value);

      try {
        //Hashtable will box the Double for me anyway
        SetMember(name, value, "SetDouble");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetDouble()");
      }
    }

    public void SetFloat(String name, Single value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetFloat()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): value = " + value);

      try {
        //Hashtable will box the Float for me anyway
        SetMember(name, value, "SetFloat");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetFloat()");
      }
    }

    public void SetInt(String name, Int32 value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetInt()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): value = " + value);

      try {
        //Hashtable will box an Int for me anyway
        SetMember(name, value, "SetInt");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetInt()");
      }
    }

    public void SetLong(String name, Int64 value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetLong()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): value = " + value);

      try {
        //Hashtable will box a Long for me anyway
        SetMember(name, value, "SetLong");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetLong()");
      }
    }

    /// <summary>
    /// Only null, strings, the primitive types listed and byte arrays are accepted, the same set
    /// the typed setters store, so ToXml only meets values it can write.
    /// </summary>
    public void SetObject(String name, Object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetObject()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): value = " + value);

      try {
        CheckBodyWriteable("SetObject");
        CheckNotNullPropName(name, "SetObject");

        // Special validation here. No point checking with Hashtable since 
        // it will allow anything
        if (// Accepted object types are ....
            // - String
            (value == null) ||
            (value is string) ||
            // - Character
            (value is char) ||
            // - Boolean
            (value is Boolean) ||
            // - Byte
            (value is Byte) ||
            (value is SByte) ||
            // - Short
            (value is Int16) ||
            // - Int
            (value is Int32) ||
            // - Long
            (value is Int64) ||
            // - Float
            (value is Single) ||
            // - Double
            (value is Double) ||
            // - byte[]
            (value is Byte[])
            ) {
          // Hashtable will allow anything, as I do not want to have to
          // translate from say a StringBuilder to a String (or even wrap
          // say an Byte[] as an Object[])
          mapData_[name] = value;

          // Clear the cached map.toString.
          cachedMapToString_ = null;
        }
        else {
          // Reached only for a non-null value, so GetType cannot fail here.
          throw XMSErrUtil.NewException(typeof(MessageFormatException),
            "BAD_OBJECT_CWSMQ0140", new Object[] { value.GetType().FullName }, null, this, tc, null);
        }
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetObject()");
      }
    }

    public void SetShort(String name, Int16 value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetShort()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): value = " + value);

      try {
        //Hashtable will box a Short for me anyway
        SetMember(name, value, "SetShort");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetShort()");
      }
    }

    public void SetString(String name, String value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetString()");

      if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): name = " + name);
      if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): value = " + value);

      try {
        SetMember(name, value, "SetString");
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetString()");
      }
    }

    /// <summary>
    /// Clears the read only flag as well as the data, so the setters work again after a received
    /// body is cleared.
    /// </summary>
    public override void ClearBody()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

      bodyReadOnly_ = false;
      // The cached string form is not reset here, so ToString can still show entries removed by
      // this call.
      mapData_.Clear();

      if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
    }

    // Set the member supplied. Accepts all forms of the members, and is provided
    // as a common member invoked by the SetX() methods.
    private void SetMember(String name, Object value, String callingMethodName)
    {
      // Every typed setter passes through here, so writability and name checks and cache
      // invalidation happen in one place.
      if (tc.EntryEnabled) Tr.Entry(tc, "SetMember()");
      
      try {  
        CheckBodyWriteable(callingMethodName);
        CheckNotNullPropName(name, callingMethodName);

        // The cached string is reset after every successful store so ToString rebuilds it from the
        // new contents.
        mapData_[name] = value;

        // Clear the cached map.toString.
        cachedMapToString_ = null;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetMember()");
      }

      return;
    }

    // build up the body of the message in the 'map-format' that it appears
    // in. This will call the ToString() method on every value, but will not
    // go through the extra effort of converting unsupported types to String
    // format -- only map-formatted supported types are built into the 
    // string.
    private String ToXml()
    {
      // The body is always wrapped in map start and end tags, so an empty map exports as the two
      // tags alone.
      StringBuilder buf = new StringBuilder(100);
      buf.Append(MAP_BODY_START);

      // add each bit of the map individually
      IEnumerator mapNames = MapNames;
      if (mapNames != null)
      {
        while (mapNames.MoveNext())
        {
          Object current = mapNames.Current;
          String name = (String)current;
          Object data = GetObject(name);

          // Entries are written in Hashtable enumeration order, which is not insertion order and
          // may change between runs.
          WmqMessageBase.WriteTriplet(buf, name, data, true);          
        }        
      }
      
      buf.Append(MAP_BODY_END);

      return buf.ToString();
    }


    internal override Byte[] ExportBody(Int32 encoding, Int32 characterSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");

      if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
      if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);
      
      try {
        // Get the whole message as Xml
        String xmlMapToExport = ToXml();

        // Get the Xml as bytes, in the desired form
        Byte[] xmlAsBytes = WmqMessageBase.StringToBytesForDesiredCcsid(xmlMapToExport, characterSet);
        
        if (tc.DebugEnabled) Tr.Bytes(tc, xmlAsBytes, 0, xmlAsBytes.Length, "ExportBody() resultant byte[]");

        return xmlAsBytes;        
      }
      catch (System.Exception t) {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody() via Exception");
        throw t;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
      }
    }


    internal override void ImportBody(Byte[] input, Int32 offset, Int32 encoding, Int32 characterSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");

      if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
      if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet);
      // This trace reads input.Length before the null check below, so with debug tracing on a null
      // input fails here instead.
      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, input.Length - offset, "ImportBody() input byte[]");

      try {
        // Convert the body bytes into a String
        if ((input == null) || (input.Length == 0)) {
          throw XMSErrUtil.NewException(typeof(ArgumentNullException),
            "NULL_ARGUMENT_CWSMQ0270", new Object[] { "input", "ImportBody(byte[], int, int, int)" }, null, this, tc, null);
        }

        String messageBodyAsXml = WmqMessageBase.BytesToStringForDesiredCcsid(input, characterSet, offset);

        // Check the given String actually has the closing and opening map
        // tags in it to signify a valid MapMessage
        if (!messageBodyAsXml.StartsWith(MAP_BODY_START) ||
            !messageBodyAsXml.EndsWith(MAP_BODY_END))
        {
          throw XMSErrUtil.NewException(typeof(MessageFormatException),
            "MALFORMED_FOLDER_CWSMQ0271", new Object[] { messageBodyAsXml, "ImportBody(byte[], int, int, int)" }, null, this, tc, "XMS_WMQ_400");
        }

        // Determine if the string is "name" or " name" below.
        Boolean useName = false;

        // The bodies read carry the entry name as a name attribute, written either with or without
        // a space before it; useName records whether any name attribute was found so each entry
        // can be read in that form.
        if (messageBodyAsXml.IndexOf("name=\"") != -1)
        {
          useName = true;
        }
        else
        {
          // Removing spaces lets a form such as name = " still be recognised as a name attribute.
          String messageBodyAsXmlWithoutSpace = messageBodyAsXml.Replace(" ", "");
          if (messageBodyAsXmlWithoutSpace.IndexOf("name=\"") == -1)
            useName = false;
          else
            useName = true;
        }

        // Create an XmlReader around this string -- XmlTextReader will allow
        // us to already have the bytes in a converted string fragment
        XmlTextReader reader = null;

        try {

          reader = WmqMessageBase.CreateXmlTextReader(messageBodyAsXml);

          String itemName;
          Object itemValue = null;

          // Need to read the name-value pairs in that
          // we find in the reader.
          while (reader.Read())
          {
            // Depth 2 means one level below the map element's children, so the map element and its
            // direct children are skipped.
            if (reader.NodeType == XmlNodeType.Element)
            {              
              // Only elements at Depth = 2 hold the name-value pairs;
              // the enclosing tags are skipped.
              if (reader.Depth == 2)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, String.Concat("ImportBody() : Entering element node = ", reader.Name));
               
                // Process the element into the name value pairs.
                itemValue = WmqMessageBase.ProcessXmlTextReaderNode(reader, out itemName, useName);

                if (tc.DebugEnabled) Tr.Debug(tc, String.Concat("ImportBody() : Processed element node = ", itemName));
                
                if (tc.DebugEnabled)
                {
                  if (itemValue != null)
                  {
                    Tr.Debug(tc, String.Concat("ImportBody() : Processed element value = [", itemValue, "]"));  
                  }
                  else
                  {
                    Tr.Debug(tc, "ImportBody() : Processed element value = <null>");  
                  }
                }

                // The body is not yet read only here, so SetObject
                // can be used to store the name-value pair.
                SetObject(itemName, itemValue);
              }
            }
          }

        }
        finally
        {
          // Always need to close an XmlReader
          if (reader != null) reader.Close();
        }        
        // Set only after every entry has been read; if parsing fails partway, the entries already
        // stored remain and the body stays writable.
        bodyReadOnly_ = true;
      }
      catch (System.Exception t)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody() via Exception");
        throw t;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
      
      }
    }
    

    /// <summary>
    /// The name and value listing is cached until the next set, but the XML form is rebuilt on
    /// every call.
    /// </summary>
    public override String ToString()
    {
      String baseString = base.ToString();

      if (cachedMapToString_ == null)
      {

        // Add the data held internally in the map
        StringBuilder buf = new StringBuilder();

        try {
          IEnumerator mapNames = MapNames;
          while (mapNames.MoveNext()) {
            String name = (String) mapNames.Current;
            
            Object data = GetObject(name);
            if (data == null)
              data = "<null>";

            buf.Append("\n" + name + " = " + data);
          }

        }
        catch (XMSException) {
          // Any exception in getting the data is ignored during 
          // conversion to string
        }

        cachedMapToString_ = buf.ToString();
      }

      baseString = baseString + cachedMapToString_;

      baseString = baseString + "\n";
      baseString = baseString + ToXml();
      return baseString;
    }
  }

}
