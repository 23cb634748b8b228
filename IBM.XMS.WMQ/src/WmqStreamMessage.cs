/*
 * Holds a stream message body as an ordered list of typed values and converts it to and from a
 * tagged text body of the form <stream><elt dt='i4'>5</elt>...</stream>. The Write methods append
 * to the list, ReadObject walks it with a cursor that Reset and StepBack move, and ClearBody and
 * ImportBody empty both. ExportBody formats each value through FormatElement, which escapes text
 * with BackReference and hex-encodes byte arrays, then encodes the text in the requested character
 * set. ImportBody decodes the bytes and ParseStreamBody rebuilds the list, using DeformatElement
 * and DeformatTypedElement to turn each dt name and text into a value and ExpandRefs to undo
 * escapes. The two hashtables filled in the constructor link .NET types to dt names and dt names
 * to numeric codes.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
  internal sealed class WmqStreamMessage : WmqMessage, ProviderStreamMessage
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqStreamMessage), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// The dt attribute names written and read for each element; STRING_ID is the name mapped to
    /// String values, while on reading an element with no dt attribute is treated as 'string'.
    /// </summary>
    private static readonly String
                                   STREAM_BODY_NAME     = "stream",
                                   STREAM_ELT_NAME      = "elt",
                                   BOOLEAN_ID           = "boolean",
                                   BYTEARRAY_ID         = "bin.hex",
                                   CHAR_ID              = "char",
                                   BYTE_ID              = "i1",
                                   SHORT_ID             = "i2",
                                   INT_ID               = "i4",
                                   INT_GENERIC_ID       = "int",   // only used when reading messages so that non-XMS apps are supported
                                   LONG_ID              = "i8",
                                   FLOAT_ID             = "r4",
                                   DOUBLE_ID            = "r8",
                                   STRING_ID            = "";

    /// <summary>
    /// Numeric codes that DeformatTypedElement switches on; RFH2_DT_INT and RFH2_DT_I8 share the
    /// value 7, so both decode to Int64.
    /// </summary>
    private const int RFH2_DT_BOOLEAN = 1,
                      RFH2_DT_BYTEARRAY = 2,
                      RFH2_DT_CHAR = 3,
                      RFH2_DT_I1 = 4,
                      RFH2_DT_I2 = 5,
                      RFH2_DT_I4 = 6,
                      RFH2_DT_I8 = 7,
                      RFH2_DT_INT = 7,
                      RFH2_DT_R4 = 8,
                      RFH2_DT_R8 = 9,
                      RFH2_DT_STRING = 10;

    /// <summary>
    /// Index of the element ReadObject returns next; the Write methods append without moving it.
    /// </summary>
    private int streamPos = 0;
    /// <summary>
    /// The values in message order; entries may be null and are written as nil elements.
    /// </summary>
    private ArrayList stream = new ArrayList();

    // Hashtable of type to string for datatypes
    private Hashtable datatypeElements = new Hashtable(10);

    // Hashtable of string to datatype number for datatypes
    private Hashtable datatypeNameToNumber = new Hashtable(10);

    public WmqStreamMessage()
      : base()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
      try
      {
        // Resets the list and cursor before the lookup tables are filled; ClearBody does not touch
        // the tables.
        ClearBody();

        messageClass_ = "XMS_MESSAGE_TYPE_STREAM";

        // Keyed by exact runtime type, so lookups with value.GetType() match only these ten types;
        // Byte maps to the signed "i1" name.
        datatypeElements.Add(Type.GetType("System.Boolean"), BOOLEAN_ID);
        datatypeElements.Add(Type.GetType("System.Byte"), BYTE_ID);
        datatypeElements.Add(Type.GetType("System.Byte[]"), BYTEARRAY_ID);
        datatypeElements.Add(Type.GetType("System.Char"), CHAR_ID);
        datatypeElements.Add(Type.GetType("System.Int16"), SHORT_ID);
        datatypeElements.Add(Type.GetType("System.Int32"), INT_ID);
        datatypeElements.Add(Type.GetType("System.Int64"), LONG_ID);
        datatypeElements.Add(Type.GetType("System.Single"), FLOAT_ID);
        datatypeElements.Add(Type.GetType("System.Double"), DOUBLE_ID);
        datatypeElements.Add(Type.GetType("System.String"), STRING_ID);

        // "int" maps to the 64-bit code, so such elements read back as Int64; strings are keyed by
        // the literal "string" to match the default used in ParseStreamBody.
        datatypeNameToNumber.Add(BOOLEAN_ID, RFH2_DT_BOOLEAN);
        datatypeNameToNumber.Add(BYTE_ID, RFH2_DT_I1);
        datatypeNameToNumber.Add(BYTEARRAY_ID, RFH2_DT_BYTEARRAY);
        datatypeNameToNumber.Add(CHAR_ID, RFH2_DT_CHAR);
        datatypeNameToNumber.Add(SHORT_ID, RFH2_DT_I2);
        datatypeNameToNumber.Add(INT_ID, RFH2_DT_I4);
        datatypeNameToNumber.Add(INT_GENERIC_ID, RFH2_DT_I8);
        datatypeNameToNumber.Add(LONG_ID, RFH2_DT_I8);
        datatypeNameToNumber.Add(FLOAT_ID, RFH2_DT_R4);
        datatypeNameToNumber.Add(DOUBLE_ID, RFH2_DT_R8);
        datatypeNameToNumber.Add("string", RFH2_DT_STRING);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
      }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made through it show up in ExportBody and
    /// ReadObject.
    /// </summary>
    public ArrayList StreamData
    {
      get
      {
        return stream;
      }
    }

    /// <summary>
    /// Builds the whole body as text first; the encoding argument is only traced, and only
    /// characterSet affects the bytes. An empty list gives "&lt;stream&gt;&lt;/stream&gt;".
    /// </summary>
    internal override Byte[] ExportBody(int encoding, int characterSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
        Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);
      }

      StringBuilder output = new StringBuilder();
      Byte[] outputbody = null;

      output.Append('<');
      output.Append(STREAM_BODY_NAME);
      output.Append('>');

      IEnumerator it = stream.GetEnumerator();
      Object value = null;

      try
      {
        while (it.MoveNext())
        {
          value = it.Current;
          FormatElement(STREAM_ELT_NAME, value, output);
        }

        output.Append("</");
        output.Append(STREAM_BODY_NAME);
        output.Append('>');

        // The text is encoded only after the closing tag is appended, so output is produced only
        // when every element formatted.
        outputbody = WmqMessageBase.StringToBytesForDesiredCcsid(output.ToString(), characterSet);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
      }

      return outputbody;
    }

    /// <summary>
    /// Replaces the current body with the decoded input starting at offset, leaving the cursor at
    /// the first element.
    /// </summary>
    internal override void ImportBody(Byte[] input, int offset, int encoding, int cSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
        Tr.Debug(tc, "ImportBody() : CharacterSet = " + cSet);
        Tr.Bytes(tc, input, offset, input.Length - offset, "ImportBody() input byte[]");
      }

      // The list and cursor are reset before the input check, so a rejected call still leaves the
      // message empty.
      streamPos = 0;
      stream.Clear();

      if (input == null || input.Length == 0)
      {
        throw (ArgumentNullException)XMSErrUtil.NewException(
              typeof(ArgumentNullException), 
              "NULL_ARGUMENT_CWSMQ0320",
              new Object[]{"input", "ImportBody(byte[], int, int, int)"}, null, this, tc, null);
      }

      String inputMessageString = WmqMessageBase.BytesToStringForDesiredCcsid(input, cSet, offset);
      ParseStreamBody(inputMessageString);

      if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
    }

    public override void ClearBody()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

      streamPos = 0;
      stream.Clear();

      if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
    }

    /// <summary>
    /// Splitting on '&lt;' and '&gt;' turns "&lt;stream&gt;&lt;elt
    /// dt='i4'&gt;5&lt;/elt&gt;&lt;/stream&gt;" into "stream", "elt dt='i4'", "5", "/elt",
    /// "/stream"; each loop pass consumes one element's parts and leaves head on the next opening
    /// tag or "/stream".
    /// </summary>
    private void ParseStreamBody(String streamBody)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ParseStreamBody(String)");

      String[] parts = streamBody.Split(new char[] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
      IEnumerator it = parts.GetEnumerator();

      // The first part must be exactly "stream"; if there are no parts at all this check passes,
      // head stays empty and indexing its last character throws, which the catch below turns into
      // EXCEPTION_MESSAGE_EOF.
      if (it.MoveNext() && !it.Current.Equals(STREAM_BODY_NAME))
      {
        XMSException e = (XMSException)NLSHelper.CreateException("INVALID_STREAM_MESSAGE", null);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      String head = "";
      if (it.MoveNext())
        head = (String)it.Current;

      String tail = null,
             temp2 = null;  //to create type and value

      Object nextvalue = null;

      try
      {
        // loop until </stream>
        while (!head.Equals("/" + STREAM_BODY_NAME))
        {
          // A head ending in '/' is a self-closing tag such as "elt/", which has no value or
          // closing part.
          bool isEmpty = (head[head.Length - 1] == '/');

          // element is a null
          int isnull = head.IndexOf(" xsi:nil");
          // A nil element becomes a null entry; for an open tag, the closing part may follow
          // directly or after one intervening text part, and anything else is rejected.
          if (isnull != -1)
          {
            int cutat = head.IndexOf(XMSC.XSI_NIL_TRUE);
            head = head.Substring(0, cutat);

            if (!isEmpty)
            {
              if (!(it.MoveNext()))
                throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                    "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

              tail = (String)it.Current;
              if (tail[0] != '/')
              {
                if (!(it.MoveNext()))
                  throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                      "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

                tail = (String)it.Current;
              }

              if (tail[0] != '/')
              {
                XMSException e = (XMSException)NLSHelper.CreateException("INVALID_STREAM_MESSAGE", null);
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
              }
            }

            // The null is added only after the closing tag has been checked.
            stream.Add(null);
            if (!(it.MoveNext()))
              throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                  "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

            head = (String)it.Current;
          }
          else
          {
            // extract type attribute if there
            int datatype_start = head.IndexOf(" dt=");
            // For "elt dt='i4'", datatype_start is 3 and the attribute text from index 7 is
            // "'i4'"; on a self-closing tag it is "'i4'/", and DeformatElement reads only up to
            // the closing quote.
            String datatype = XMSC.RFH2_ELEMENT_DATATYPE_DEFAULT;

            if (datatype_start != -1)
            {
              datatype = head.Substring(datatype_start + 4, head.Length - (datatype_start + 4));
              head = head.Substring(0, datatype_start);
            }
            else
            {
              // Elements without a dt attribute are read as strings.
              datatype = "'string'";
            }

            // A self-closing typed element decodes from empty text, so "elt dt='i4'/" fails the
            // Int32 conversion while "elt/" yields an empty string.
            if (isEmpty)
            {
              nextvalue = DeformatElement(datatype, "");
              stream.Add(nextvalue);

              // There should be a next part
              if (!(it.MoveNext()))
                throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                    "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

              // next part should be a tail
              head = (String)it.Current;
            }
            else
            {
              // otherwise get value, temp2 and tail
              if (it.MoveNext())
                temp2 = (String)it.Current;

              // <elt type='boolean'></elt>
              if (temp2[0] == '/')
              {
                // An open tag directly followed by its closing tag is likewise decoded from empty
                // text.
                nextvalue = DeformatElement(datatype, "");
                stream.Add(nextvalue);
              }
              else
              {
                // A text part must be followed by a closing part, otherwise the body is rejected.
                if (!(it.MoveNext()))
                  throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                      "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

                tail = (String)it.Current;
                if (tail[0] != '/')
                {
                  XMSException e = (XMSException)NLSHelper.CreateException("INVALID_STREAM_MESSAGE", null);
                  if (tc.DebugEnabled) Tr.Exception(tc, e);
                  throw e;
                }

                // The element is converted only after its closing part is confirmed.
                nextvalue = DeformatElement(datatype, temp2);
                stream.Add(nextvalue);
              }

              // next part should be a tail
              if (!(it.MoveNext()))
                throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                    "NULL_ARGUMENT_CWSMQ0320", new Object[] { it }, null, this, tc, null);

              // Moves head to the part after the closing tag; running out of parts before
              // "/stream" ends the loop with an exception.
              head = (String)it.Current;
            }
          }
        }
      }
      catch (Exception)
      {
        // Every failure inside the loop, including INVALID_STREAM_MESSAGE, UNSUPPORTED_TYPE,
        // conversion errors and running out of parts, surfaces as EXCEPTION_MESSAGE_EOF; elements
        // already added stay in the list.
        XMSException e = (XMSException)NLSHelper.CreateException("EXCEPTION_MESSAGE_EOF", null);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "ParseStreamBody(String)");
    }

    /// <summary>
    /// Returns the element at the cursor and advances it; once the cursor reaches Count, every call
    /// throws END_OF_STREAM until Reset or StepBack moves it back.
    /// </summary>
    public Object ReadObject()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadObject()");
      if (streamPos >= stream.Count)
      {
        XMSException e = (XMSException)NLSHelper.CreateException("END_OF_STREAM", null);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      Object result = stream[streamPos];
      streamPos++;

      if (tc.EntryEnabled) Tr.Exit(tc, "ReadObject()");
      return result;
    }

    public void Reset()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

      // Rewinds to the first element without changing the list.
      streamPos = 0;

      if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
    }

    public void StepBack()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "StepBack()");
      // Moves back one element and stops at zero, so calling it at the start has no effect.
      if (streamPos > 0) streamPos--;
      if (tc.EntryEnabled) Tr.Exit(tc, "StepBack()");
    }


    public void WriteBoolean(bool value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(bool)");

      // Every Write method appends at the end of the list, whatever the cursor position.
      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(bool)");
    }

    public void WriteByte(Byte value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte)");
    }

    public void WriteBytes(Byte[] value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte[])");

      // ArrayList.Add stores the array reference, so later changes the caller makes to the array
      // change the exported body.
      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte[])");
    }

    public void WriteBytes(Byte[] value, int offset, int length)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte[],int,int)");

      // Copies only the requested slice, so later changes to the caller's array do not affect the
      // message; Array.Copy throws if offset and length fall outside it.
      Byte[] temp = new Byte[length];
      Array.Copy((Array)value, offset, temp, 0, length);
      stream.Add(temp);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte[],int,int)");
    }

    public void WriteChar(char value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(char)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(char)");
    }

    public void WriteDouble(double value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(double)");
      stream.Add(value);
      if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(double)");
    }

    public void WriteFloat(float value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(Single)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(Single)");
    }

    public void WriteInt(int value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(int)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(int)");
    }

    public void WriteLong(Int64 value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(Int64)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(Int64)");
    }

    public void WriteObject(Object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject(Object)");

      // Null and the ten mapped types are accepted; any other type, including a subclass of a
      // mapped type, throws UNSUPPORTED_TYPE and leaves the list unchanged.
      if (value != null && !datatypeElements.ContainsKey(value.GetType()))
      {
        Hashtable inserts = new Hashtable();
        inserts.Add("XMSC_INSERT_TYPE", value.GetType().ToString());
        XMSException e = (XMSException)NLSHelper.CreateException("UNSUPPORTED_TYPE", inserts);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(Object)");
    }

    public void WriteShort(Int16 value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(Int16)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(Int16)");
    }

    public void WriteString(String value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteString(String)");

      stream.Add(value);

      if (tc.EntryEnabled) Tr.Exit(tc, "WriteString(String)");
    }

    /// <summary>
    /// Appends one element as &lt;name dt='...'&gt;text&lt;/name&gt;, choosing the text form from
    /// the value's runtime type.
    /// </summary>
    private void FormatElement(String name, Object value, StringBuilder buffer)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "FormatElement(String,Object,StringBuilder)");

      buffer.Append('<').Append(name);

      // Nulls carry no dt attribute and no content, matching the nil handling in ParseStreamBody.
      if (value == null)
      {
        buffer.Append(" xsi:nil='true'>");
        buffer.Append("</").Append(name).Append('>');

        if (tc.EntryEnabled) Tr.Exit(tc, "FormatElement(String,Object,StringBuilder)");
        return;
      }

      // The dt attribute is omitted when the mapped name equals
      // XMSC.RFH2_ELEMENT_DATATYPE_DEFAULT.
      String datatype = (String)datatypeElements[value.GetType()];
      if (datatype != XMSC.RFH2_ELEMENT_DATATYPE_DEFAULT)
        buffer.Append(" dt='" + datatype + "'");

      buffer.Append('>');

      if (value is Byte[])
      {
        StringBuilder temp = null;
        // Byte arrays are written as uppercase hex, two digits per byte.
        temp = ConvertByteArrayToHex((Byte[])value, 0, ((Byte[])value).Length);
        buffer.Append(temp.ToString());
      }
      else if (value is Boolean)
      {
        Boolean temp = (Boolean)value;
        // Writes "1" for true and "0" for false, the only two texts DeformatTypedElement accepts
        // for booleans.
        if (temp.Equals(Boolean.TrueString) || ((Boolean)value).Equals(true))
        {
          buffer.Append("1");
        }
        else
        {
          buffer.Append("0");
        }
      }
      else if (value is String)
      {
        // Strings and chars are escaped so that '<' and '>' in the text cannot break the split in
        // ParseStreamBody.
        BackReference(buffer, (String)value);
      }
      else if (value is Char)
      {
        BackReference(buffer, ((Char)value).ToString());
      }
      else if (value is Byte)
      {
        // Bytes are written as signed values, so 200 is written as -56 and reads back through
        // ToSByte as an SByte of -56.
        buffer.Append((sbyte)((Byte)value));
      }
      else if (value is Single || value is Double)
      {
        // "R" with the invariant culture writes a text that parses back to the same Single or
        // Double and always uses '.' as the decimal separator.
        buffer.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
      }
      else
      {
        // Int16, Int32 and Int64 are written with their default ToString form.
        buffer.Append(value.ToString());
      }

      buffer.Append("</").Append(name).Append('>');

      if (tc.EntryEnabled) Tr.Exit(tc, "FormatElement(String,Object,StringBuilder)");
    }

    /// <summary>
    /// Covers indexes from startIndex up to length; for {0x0A, 0xFF} from 0 with length 2 the
    /// result is "0AFF".
    /// </summary>
    private StringBuilder ConvertByteArrayToHex(Byte[] byteArray, int startIndex, int length)
    {
      StringBuilder result = new StringBuilder();
      for (int i = startIndex; i < length; i++)
      {
        result.Append(byteArray[i].ToString("X2"));
      }
      return result;
    }

    /// <summary>
    /// Appends the type text verbatim after " dt=", so the caller must supply the quotes, and the
    /// value is not escaped.
    /// </summary>
    private void FormatElement(String name, String type, String value, StringBuilder buffer)
    {
      buffer.Append('<').Append(name);

      if (type != XMSC.RFH2_ELEMENT_DATATYPE_DEFAULT)
        buffer.Append(" dt=" + type);

      buffer.Append('>').Append(value);
      buffer.Append("</").Append(name).Append('>');
    }

    /// Decode a datatype string from a stream message's message body.  This
    /// code treats non-XMS elements defensively to improve compatibility.
    /// rfh2 datatype elements are identified in single or double quotes.
    private Object DeformatElement(String datatype, String value)
    {
      String type;
      // The datatype must start with a single or double quote; an empty datatype makes this index
      // throw.
      char quote = datatype[0];

      // check for a quote (single or double)
      if (quote != '\'' && quote != '"')
      {
        XMSException e = (XMSException)NLSHelper.CreateException("EXCEPTION_MESSAGE_FORMAT", null);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      // Takes the text up to the matching quote, so "'i4'/" gives "i4" and "\"r8\"" gives "r8".
      type = datatype.Substring(1, datatype.IndexOf(quote, 1) - 1);

      // convert the datatype to a number (trap the unimplemented data types)
      int datatype_num = 0;
      // Names missing from the table, such as "i4 " or an unknown type, throw UNSUPPORTED_TYPE.
      Object objNum = datatypeNameToNumber[type];
      if (objNum != null)
      {
        datatype_num = System.Convert.ToInt32(objNum);
      }
      else
      {
        Hashtable inserts = new Hashtable();
        inserts.Add("XMSC_INSERT_TYPE", type);
        XMSException e = (XMSException)NLSHelper.CreateException("UNSUPPORTED_TYPE", inserts);
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        throw e;
      }

      // convert the element
      return DeformatTypedElement(datatype_num, value);
    }


    /// Decode an element from a stream message's message body based on it's
    /// datatype.
    private Object DeformatTypedElement(int datatype, String value)
    {
      // Turns element text into a value for one numeric code; the result type follows the code,
      // not the type that was written.
      Object converted_value = null;

      switch (datatype)
      {
        case RFH2_DT_STRING:
          // String text has its escapes expanded, so "a&lt;b" reads back as "a<b".
          if (value == null)
            converted_value = null;
          else
            converted_value = ExpandRefs(value);
          break;
        case RFH2_DT_I4:
          // Integer conversions throw on empty text or out-of-range numbers.
          converted_value = System.Convert.ToInt32(value);
          break;
        case RFH2_DT_BOOLEAN:
          // Only "1" and "0" are accepted; "true" or an empty text throws
          // EXCEPTION_MESSAGE_FORMAT.
          if (value.Equals("1"))
          {
            converted_value = true;
          }
          else if (value.Equals("0"))
          {
            converted_value = false;
          }
          else
          {
            XMSException e = (XMSException)NLSHelper.CreateException("EXCEPTION_MESSAGE_FORMAT", null);
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
          }
          break;
        case RFH2_DT_BYTEARRAY:
          // Empty hex text yields an empty array rather than being passed to HexToBin.
          if (value.Length == 0)
          {
            converted_value = new byte[0];
          }
          else
          {
            try
            {
              // Any decoding failure is reported as INVALID_HEX_STRING with the offending text.
              converted_value = WMQXMSUtil.HexToBin(value, 0);
            }
            catch (Exception)
            {
              Hashtable inserts = new Hashtable();
              inserts.Add("XMSC_INSERT_HEX_STRING", value);
              XMSException e = (XMSException)NLSHelper.CreateException("INVALID_HEX_STRING", inserts);
              if (tc.DebugEnabled) Tr.Exception(tc, e);
              throw e;
            }
          }
          break;
        case RFH2_DT_I2:
          converted_value = System.Convert.ToInt16(value);
          break;
        case RFH2_DT_I8:
          converted_value = System.Convert.ToInt64(value);
          break;
        case RFH2_DT_R4:
          // Floats and doubles are parsed with the invariant culture to match the "R" form written
          // by FormatElement.
          converted_value = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
          break;
        case RFH2_DT_R8:
          converted_value = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
          break;
        case RFH2_DT_CHAR:
          // A char element decodes to the first character after escape expansion, so "&amp;" gives
          // '&'.
          converted_value = ExpandRefs(value)[0];
          break;
        case RFH2_DT_I1:
          // Signed parsing mirrors the signed form written for Byte, so "-56" gives an SByte of
          // -56.
          converted_value = System.Convert.ToSByte(value);
          break;
        default:
          {
            // An unrecognised code records an FFST and returns null instead of throwing.
            Hashtable ffstInserts = new Hashtable();
            ffstInserts.Add("info", "Unexpected RFH2 datatype numeric code.");
            ffstInserts.Add("datatype", datatype);
            FFDCFilter.WriteFFST("DeformatTypedElement", "XMS", this, new Object[] { ffstInserts });
          } break;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "DeformatTypedElement(int, String)");
      return converted_value;
    }

    /// Decode escape characters used in serialized strings such as &amp;
    private String ExpandRefs(String input)
    {
      // Empty input returns an empty string and input without '&' is returned unchanged.
      String result = "";
      String escapeSeq;
      if (input.Length == 0)
      {
        return result;
      }

      // If we have no ampersands, then we cannot have escapes - so we don't
      // need to check any further, and will help us to proceed quicker in our common case
      if (input.IndexOf('&') == -1)
      {
        return input;
      }

      // If we have some ampersands, we need to check for encoded escapes
      StringBuilder sb = new StringBuilder(input.Length);
      for (int index = 0; index < input.Length; index++)
      {
        char c = input[index];
        if ('&' == c)
        {
          // Always reads the three characters after the '&', so an '&' with fewer than three
          // characters after it makes Substring throw an ArgumentOutOfRangeException.
          escapeSeq = (input.Substring(index + 1, (index + 1 + 3) - (index + 1)));

          if (escapeSeq.Equals("lt;"))
          {
            sb.Append('<');
            // Skips the three escape characters; the loop increment then passes the ';', so
            // "a&lt;b" resumes at 'b'.
            index = index + 3;
          }
          else if (escapeSeq.Equals("gt;"))
          {
            sb.Append('>');
            index = index + 3;
          }
          else if (escapeSeq.StartsWith("#x"))
          {
            // For "&#x1F600;" at index 0, end is 8 and the hex text "1F600" from index 3 becomes
            // the two UTF-16 chars of that code point; index moves to the ';'.
            int end = input.IndexOf(';', index);
            sb.Append(Char.ConvertFromUtf32(Convert.ToInt32(input.Substring(index + 3, end - (index + 3)), 16)));
            index = end;
          }
          else if (input.Substring(index + 1, (index + 1 + 4) - (index + 1)).Equals("amp;"))
          {
            sb.Append("&");
            index = index + 4;
          }
          else if (input.Substring(index + 1, (index + 1 + 5) - (index + 1)).Equals("apos;"))
          {
            sb.Append("'");
            index = index + 5;
          }
          else if (input.Substring(index + 1, (index + 1 + 5) - (index + 1)).Equals("quot;"))
          {
            sb.Append('"');
            index = index + 5;
          }
          else
          {
            // Any other sequence after '&' throws INVALID_ESCAPE quoting '&' and the three
            // characters read.
            Hashtable inserts = new Hashtable();
            inserts.Add("XMSC_INSERT_STRING", "&" + escapeSeq);
            XMSException e = (XMSException)NLSHelper.CreateException("INVALID_ESCAPE", inserts);
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
          }
        }
        else
        {
          sb.Append(c);
        }
      }
      result = sb.ToString();

      return result;
    }

    /// Produce a serialized form of a string; this inserts escape characters where needed.
    private void BackReference(StringBuilder sb, String unescaped)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "BackReference(StringBuilder, String)");

      for (int index = 0; index < unescaped.Length; index++)
      {
        char c = unescaped[index];
        if ('<' == c)
        {
          sb.Append("&lt;");
        }
        else if ('>' == c)
        {
          sb.Append("&gt;");
        }
        else if ('&' == c)
        {
          sb.Append("&amp;");
        }
        else if ('"' == c)
        {
          sb.Append("&quot;");
        }
        else if ('\'' == c)
        {
          sb.Append("&apos;");
        }

        else if (0xd800 <= c && c < 0xdc00)
        {
          // we are at the start of a surrogate pair so we need to find the other one to produce an escaped character:
          // if the end is here, we throw an error

          if ((index + 1) >= unescaped.Length)
          {
            Hashtable inserts = new Hashtable();
            inserts.Add("XMSC_INSERT_CHARACTER", Convert.ToString((int)c, 16) + " ?");
            XMSException e = (XMSException)NLSHelper.CreateException("INVALID_SURROGATE", inserts);
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
          }

          int c2 = unescaped[++index];
          if (!(0xdc00 <= c2 && c2 < 0xe000))
          {
            Hashtable inserts = new Hashtable();
            inserts.Add("XMSC_INSERT_CHARACTER", Convert.ToString((int)c, 16) + " " + c2.ToString("X"));
            XMSException e = (XMSException)NLSHelper.CreateException("INVALID_SURROGATE", inserts);
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            throw e;
          }

          // Combines the surrogate pair into one code point. For 0xD83D, 0xDE00: (0x3D << 10) +
          // 0x200 + 0x10000 = 0x1F600, written as "&#x1F600;".
          c2 = ((c - 0xd800) << 10) + (c2 - 0xdc00) + 0x10000;
          sb.Append("&#x");
          sb.Append(c2.ToString("X")); // X not x gives uppercase
          sb.Append(';');
        }
        else
        {
          // All other chars, including a low surrogate without a high one before it, are appended
          // unchanged.
          sb.Append(c);
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "BackReference(StringBuilder, String)");
    }
  }
}
