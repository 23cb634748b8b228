/*
 * Translates between MQ message descriptor fields and JMS_IBM_MQMD_* message properties, and
 * builds the XML text of map messages. OverrideHeaderFromMQMDProps copies properties into an
 * outgoing MQMD when the destination's mdWriteEnabled is true. SetMQMDPropsFromHeader copies a
 * received MQMD into properties when mdReadEnabled is true, and byte-array properties pass through
 * ObjectAsByteArray. WriteTriplet appends one typed XML element per value to a StringBuilder owned
 * by the caller and passes text through EscapeXMLChars, which uses IntToHex to write surrogate
 * pairs as numeric character references. GetFormatAsLong packs an eight-byte Format field into one
 * integer, and the only shared state is the static trace component.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// A utility class that has methods for handling marshaling
    /// and un-marshaling of data from MQMD.
    /// </summary>
    public abstract class WmqMarshalUtils
    {
        /// <summary>
        /// This is the constant that represent CHAR type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_CHAR = " dt='char'>";

        /// <summary>
        /// This is the constant that represent STRING type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_STRING = " dt='string'>";

        /// <summary>
        /// This is the constant that represent BOOL type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_BOOL = " dt='boolean'>";

        /// <summary>
        /// This is the constant that represent BYTEARRAY type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_BYTEARRAY = " dt='bin.hex'>";

        /// <summary>
        /// This is the constant that represent BYTE type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_BYTE = " dt='i1'>";

        /// <summary>
        /// This is the constant that represent SHORT type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_SHORT = " dt='i2'>";

        /// <summary>
        /// This is the constant that represent INT type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_INT = " dt='i4'>";

        /// <summary>
        /// This is the constant that represent LONG type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_LONG = " dt='i8'>";

        /// <summary>
        /// This is the constant that represent FLOAT type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_FLOAT = " dt='r4'>";

        /// <summary>
        /// This is the constant that represent DOUBLE type in XML encoded message body.
        /// </summary>
        private const String DATATYPE_DOUBLE = " dt='r8'>";

        /// <summary>
        /// This is the constant that represent a null value in XML encoded message body.
        /// </summary>
        private const String DATA_NULL_VALUE = " xsi:nil='true'>";

        /// <summary>
        /// Escape sequence for '<' = <
        /// </summary>
        private const String ESC_SEQUENCE_LT = "&lt;";

        /// <summary>
        /// Escape sequence for '>' = >
        /// </summary>
        private const String ESC_SEQUENCE_GT = "&gt;";

        /// <summary>
        /// Escape sequence for '&' = &amp;
        /// </summary>
        private const String ESC_SEQUENCE_AMP = "&amp;";

        /// <summary>
        /// Escape sequence for '"' = &quot;
        /// </summary>
        private const String ESC_SEQUENCE_QUOT = "&quot;";

        /// <summary>
        /// Escape sequence for ''' = &apos;
        /// </summary>
        private const String ESC_SEQUENCE_APOS = "&apos;";

        /// <summary>
        /// The number of bytes in a Format string.  This value
        /// has a fixed .net MQ type in the low level MQ API.
        /// </summary>
        private const int MQC_FMT_SIZEOF = 8;

        /// <summary>
        /// Static trace component used by every method here; each method checks EntryEnabled or
        /// DebugEnabled before building trace text, so little work is done when tracing is off.
        /// </summary>
        private static readonly TraceComponent tc
          = Tr.Register(typeof(WmqMarshalUtils),
            "XmsCommon",
            "IBM.XMS.NLS.CWSMQMessages");

        ///
        /// <summary>Reads the MQMD properties out of the JMS properties
        /// and overrides any existing MQMD fields with the contents of
        /// the JMS properties.</summary>
        ///
        /// <param name="destination">the destination</param>
        /// <param name="message">the message</param>
        /// <param name="mqmd">the mqmd</param>
        ///
        internal static void OverrideHeaderFromMQMDProps(
            ProviderDestination destination,
            ProviderMessage message,
            MQMessageDescriptor mqmd)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "OverrideHeaderFromMQMDProps()");

            // Nothing is written unless the destination enables MQMD writes. When it does, only
            // properties that exist on the message replace MQMD fields, and every other field
            // keeps the value already in mqmd.
            if (destination.GetBooleanProperty("mdWriteEnabled")){
                    // Set by any of the five group or segment fields below; it decides whether a
                    // version 1 descriptor is raised to version 2, the version that carries those
                    // fields.
                    bool groupOrBackout = false;

                    if (message.PropertyExists("JMS_IBM_MQMD_Report")) {
                        // Numeric fields are read with GetIntProperty, one after another. If a
                        // later read throws, mqmd is left partly updated, because the earlier
                        // fields have already been assigned.
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Report");
                        mqmd.Report = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_MsgType")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_MsgType");
                        mqmd.MsgType = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Expiry")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Expiry");
                        mqmd.Expiry = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Feedback")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Feedback");
                        mqmd.Feedback = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Encoding")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Encoding");
                        mqmd.Encoding = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_CodedCharSetId")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_CodedCharSetId");
                        mqmd.CodedCharacterSetId = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Format")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_Format");
                        // The current field array is passed by ref so WmqMarshal.GetBytes can fill
                        // it from the string. It is then assigned back so the descriptor holds
                        // whatever array GetBytes leaves in b, including a new one if GetBytes
                        // replaced it.
                        byte[] b = mqmd.Format;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.Format = b;
                    }

                    if (message.PropertyExists("JMS_IBM_MQMD_Priority")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Priority");
                        mqmd.Priority = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Persistence")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Persistence");
                        mqmd.Persistence = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_MsgId")) {
                        Object val = message.GetObjectProperty("JMS_IBM_MQMD_MsgId");
                        // Id-like fields must be set as byte[] properties; ObjectAsByteArray
                        // throws XMSException for any other type, including a null value.
                        byte[] b = ObjectAsByteArray("JMS_IBM_MQMD_MsgId", val);
                        mqmd.MsgId = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_CorrelId")) {
                        Object val = message.GetObjectProperty("JMS_IBM_MQMD_CorrelId");
                        byte[] b = ObjectAsByteArray("JMS_IBM_MQMD_CorrelId", val);
                        mqmd.CorrelId = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQ")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQ");
                        // Same ref-then-assign pattern as Format, used for every fixed-length
                        // character field that follows.
                        byte[] b = mqmd.ReplyToQueue;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.ReplyToQueue = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_ReplyToQMgr")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_ReplyToQMgr");
                        byte[] b = mqmd.ReplyToQueueMgr;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.ReplyToQueueMgr = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_UserIdentifier")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_UserIdentifier");
                        byte[] b = mqmd.UserID;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.UserID = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_AccountingToken")) {
                        Object val = message.GetObjectProperty("JMS_IBM_MQMD_AccountingToken");
                        byte[] b = ObjectAsByteArray("JMS_IBM_MQMD_AccountingToken", val);
                        mqmd.AccountingToken = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_ApplIdentityData")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_ApplIdentityData");
                        byte[] b = mqmd.ApplIdentityData;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.ApplIdentityData = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_PutApplType")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_PutApplType");
                        mqmd.PutApplType = val;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_PutApplName")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_PutApplName");
                        byte[] b = mqmd.PutApplName;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.PutApplName = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_PutDate")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_PutDate");
                        byte[] b = mqmd.PutDate;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.PutDate = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_PutTime")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_PutTime");
                        byte[] b = mqmd.PutTime;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.PutTime = b;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_ApplOriginData")) {
                        String val = message.GetStringProperty("JMS_IBM_MQMD_ApplOriginData");
                        byte[] b = mqmd.ApplOriginData;
                        WmqMarshal.GetBytes(val, ref b);
                        mqmd.ApplOriginData = b;
                    }

                    // Do we need to promote the message version to 2

                    // The groupId affects the message version
                    if (message.PropertyExists("JMS_IBM_MQMD_GroupId")) {
                        Object val = message.GetObjectProperty("JMS_IBM_MQMD_GroupId");
                        byte[] b = ObjectAsByteArray("JMS_IBM_MQMD_GroupId", val);
                        mqmd.GroupID = b;
                        // Example: setting only JMS_IBM_MQMD_MsgSeqNumber to 3 on a version 1
                        // descriptor stores 3 and, at the end, promotes the descriptor to version
                        // 2.
                        groupOrBackout = true;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_MsgSeqNumber")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_MsgSeqNumber");
                        mqmd.MsgSequenceNumber = val;
                        groupOrBackout = true;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_Offset")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_Offset");
                        mqmd.Offset = val;
                        groupOrBackout = true;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_MsgFlags")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_MsgFlags");
                        mqmd.MsgFlags = val;
                        groupOrBackout = true;
                    }
                    if (message.PropertyExists("JMS_IBM_MQMD_OriginalLength")) {
                        int val = message.GetIntProperty("JMS_IBM_MQMD_OriginalLength");
                        mqmd.OriginalLength = val;
                        groupOrBackout = true;
                    }

                    // Just to make sure.  This should not be necessary, but if the user changed the
                    // message version due to customizing the MQMD, let that take priority.
                    if(mqmd.Version == MQC.MQMD_VERSION_1){
                        // Promotion only moves version 1 up to 2. A descriptor already at another
                        // version is left untouched, and a version 1 descriptor with none of the
                        // group fields stays at 1.
                        if (groupOrBackout) {
                            mqmd.Version = MQC.MQMD_VERSION_2;
                        }
                    }
            } // Write enabled

            if (tc.EntryEnabled) Tr.Exit(tc, "OverrideHeaderFromMQMDProps()");
        }

        ///
        /// <summary>Sets the JMS properties for fields of MQMD.</summary>
        ///
        /// <param name="destination">the destination</param>
        /// <param name="message">the message</param>
        /// <param name="mqmd">the mqmd</param>
        ///
        internal static void SetMQMDPropsFromHeader(
            ProviderDestination destination,
            ProviderMessage message,
            MQMessageDescriptor mqmd)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetMQMDPropsFromHeader()");

            // Runs only when the destination enables MQMD reads. Every listed field is then copied
            // whatever its value, so the group fields are set even from a version 1 descriptor,
            // holding whatever mqmd reports for them.
            if (destination.GetBooleanProperty("mdReadEnabled") == true)
            {
                int val = mqmd.Report;
                message.SetIntProperty("JMS_IBM_MQMD_Report", val);
                val = mqmd.MsgType;
                message.SetIntProperty("JMS_IBM_MQMD_MsgType", val);
                val = mqmd.Expiry;
                message.SetIntProperty("JMS_IBM_MQMD_Expiry", val);
                val = mqmd.Feedback;
                message.SetIntProperty("JMS_IBM_MQMD_Feedback", val);
                val = mqmd.Encoding;
                message.SetIntProperty("JMS_IBM_MQMD_Encoding", val);
                val = mqmd.CodedCharacterSetId;
                message.SetIntProperty("JMS_IBM_MQMD_CodedCharSetId", val);
                // Fixed-length character fields such as Format are turned into strings by
                // WmqMarshal.GetString and stored as string properties; the integer fields go
                // straight across.
                String format = WmqMarshal.GetString(mqmd.Format);
                message.SetStringProperty("JMS_IBM_MQMD_Format", format);
                val = mqmd.Priority;
                message.SetIntProperty("JMS_IBM_MQMD_Priority", val);
                val = mqmd.Persistence;
                message.SetIntProperty("JMS_IBM_MQMD_Persistence", val);
                byte[] b = mqmd.MsgId;
                // Id and token fields are stored as the byte[] that mqmd returns, as object
                // properties. This matches what ObjectAsByteArray expects when the same properties
                // are written back.
                message.SetObjectProperty("JMS_IBM_MQMD_MsgId", b);
                b = mqmd.CorrelId;
                message.SetObjectProperty("JMS_IBM_MQMD_CorrelId", b);
                // BackoutCount is only read out here. OverrideHeaderFromMQMDProps has no matching
                // property, so setting JMS_IBM_MQMD_BackoutCount does not change an outgoing
                // descriptor.
                val = mqmd.BackoutCount;
                message.SetIntProperty("JMS_IBM_MQMD_BackoutCount", val);
                String str = WmqMarshal.GetString(mqmd.ReplyToQueue);
                message.SetStringProperty("JMS_IBM_MQMD_ReplyToQ", str);
                str = WmqMarshal.GetString(mqmd.ReplyToQueueMgr);
                message.SetStringProperty("JMS_IBM_MQMD_ReplyToQMgr", str);
                str = WmqMarshal.GetString(mqmd.UserID);
                message.SetStringProperty("JMS_IBM_MQMD_UserIdentifier", str);
                b = mqmd.AccountingToken;
                message.SetObjectProperty("JMS_IBM_MQMD_AccountingToken", b);
                str = WmqMarshal.GetString(mqmd.ApplIdentityData);
                message.SetStringProperty("JMS_IBM_MQMD_ApplIdentityData", str);
                val = mqmd.PutApplType;
                message.SetIntProperty("JMS_IBM_MQMD_PutApplType", val);
                str = WmqMarshal.GetString(mqmd.PutApplName);
                message.SetStringProperty("JMS_IBM_MQMD_PutApplName", str);
                str = WmqMarshal.GetString(mqmd.PutDate);
                message.SetStringProperty("JMS_IBM_MQMD_PutDate", str);
                str = WmqMarshal.GetString(mqmd.PutTime);
                message.SetStringProperty("JMS_IBM_MQMD_PutTime", str);
                str = WmqMarshal.GetString(mqmd.ApplOriginData);
                message.SetStringProperty("JMS_IBM_MQMD_ApplOriginData", str);
                b = mqmd.GroupID;
                message.SetObjectProperty("JMS_IBM_MQMD_GroupId", b);
                val = mqmd.MsgSequenceNumber;
                message.SetIntProperty("JMS_IBM_MQMD_MsgSeqNumber", val);
                val = mqmd.Offset;
                message.SetIntProperty("JMS_IBM_MQMD_Offset", val);
                val = mqmd.MsgFlags;
                message.SetIntProperty("JMS_IBM_MQMD_MsgFlags", val);
                val = mqmd.OriginalLength;
                message.SetIntProperty("JMS_IBM_MQMD_OriginalLength", val);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetMQMDPropsFromHeader()");
        }

        /// <summary>
        /// Returns the property value as byte[] without conversion: the cast hands back the same
        /// array object the message holds. Any other type, including null, is rejected.
        /// </summary>
        private static byte[] ObjectAsByteArray(String propName, Object obj)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ObjectAsByteArray(String, Object ) ");

            byte[] b = null;

            try
            {
                if (obj is System.Byte[])
                {
                    b = (byte[])obj;
                }
                else
                {
                    // The error carries the property name and the offending value, so the message
                    // can say which MQMD property had the wrong type.
                    throw XMSErrUtils.NewException(
                  typeof(XMSException),
                  "INVALID_VALUE_CWSMQ0003",
                 new object[] { propName, obj},
                  null,
                  null);
                }

            }
            finally
            {
                // Exit is traced in finally so it is also logged on the throwing path.
                if (tc.EntryEnabled) Tr.Exit(tc, "ObjectAsByteArray(String, Object )");
            }

            return b;
        }

        /// <summary>
        /// This method writes out a triplet in the current message body.
        /// </summary>
        ///
        /// <param name="name">name of the element</param>
        /// <param name="value">value</param>
        ///
        internal static void WriteTriplet(
            System.Text.StringBuilder output,
            System.String name,
            System.Object value)
        {
            // The three-argument form keeps the old layout, where the property name itself becomes
            // the element tag.
            WmqMarshalUtils.WriteTriplet(output, name, value, false);
        }
        /// <summary>
        /// This method writes out a triplet in the current message body.
        /// </summary>
        ///
        /// <param name="name">name of the element</param>
        /// <param name="value">value</param>
        /// <param name="newStyle">true, if new XML style is used for encoding</param>
        ///
        internal static void WriteTriplet(
            System.Text.StringBuilder output,
                System.String name,
                System.Object value,
                   bool newStyle)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WriteTriplet()");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "WriteTriplet() : Property name = " + name);
                Tr.Debug(tc, "WriteTriplet() : New map message style = " + newStyle);
            }
            // The output builder is required. The value may be null, and it is then written as an
            // empty nil element.
            if (output == null)
                throw XMSErrUtils.NewException(typeof(XMSException),
                    "NULL_ARGUMENT_CWSMQ0282",
                    new object[] { "output", "WriteTriplet(StringBuilder, string, Object, bool)" },
                    null, null, tc);

            // Example: name "qty" with Int32 5 gives <qty dt='i4'>5</qty> in old style and <elt
            // name="qty" dt='i4'>5</elt> in new style. Each type constant ends with '>', so it
            // closes the start tag as well as adding the dt attribute.
            output.Append("<");
            // New style puts the name in a name attribute of a fixed elt tag, while old style uses
            // the name itself as the tag. In both styles the name is appended as given, without
            // escaping.
            if (newStyle)
                output.Append("elt name=\"" + name + "\"");
            else
                output.Append(name);

            // Strings carry no dt attribute, only a bare '>', and their text is escaped.
            if (value is System.String) {
                output.Append(">");
                EscapeXMLChars(output, (System.String)value);
            } else if (value is System.Int32) {
                output.Append(DATATYPE_INT);
                output.Append(((Int32)value));
            } else if (value is System.Int16) {
                output.Append(DATATYPE_SHORT);
                output.Append(((Int16)value));
            } else if (value is System.Byte) {
                output.Append(DATATYPE_BYTE);
                // Byte is written as a signed value to match the i1 type: 200 is cast to SByte and
                // appears as -56, while 100 stays 100.
                output.Append(((SByte)(Byte)value));
            } else if (value is System.Int64) {
                output.Append(DATATYPE_LONG);
                output.Append(((Int64)value));
            } else if (value is System.Single) {
                output.Append(DATATYPE_FLOAT);
                // Single and Double use the invariant culture, so the decimal separator is '.'
                // whatever the thread culture; 1.5 is written as 1.5, not 1,5.
                output.Append(((Single)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value is System.Double) {
                output.Append(DATATYPE_DOUBLE);
                output.Append(((Double)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
            } else if (value is System.Byte[]) {
                output.Append(DATATYPE_BYTEARRAY);
                try {
                    // The array's hex form, over its whole length, is written straight into output
                    // by BinToHex.Convert.
                    BinToHex.Convert((Byte[])value, 0, ((Byte[])value).Length, output);
                } catch (Exception e) {
                    // On failure the array is traced and the exception rethrown. Output keeps
                    // whatever was appended before the failure, including the open start tag.
                    if (tc.DebugEnabled) Tr.Debug(tc, "WriteTriplet() : Failed to convert byte[] to hex string, byte[] = " + value);
                    throw e;
                }
            } else if (value is System.Boolean) {
                output.Append(DATATYPE_BOOL);
                // Booleans are written as 1 or 0, not as true or false.
                output.Append(((bool)value) ? "1" : "0");
            } else if (value is System.Char) {
                output.Append(DATATYPE_CHAR);
                // A char is turned into a one-character string so it goes through the same
                // escaping as strings; '<' becomes &lt;.
                EscapeXMLChars(output, "" + value);
            } else if (value == null) {
                // The null test comes after the type tests because 'is' is false for null, so a
                // null value falls through to here. The element becomes <name
                // xsi:nil='true'></name> with no content.
                output.Append(DATA_NULL_VALUE);

            } else {
                // Any other type falls back to its string form, escaped, with no dt attribute.
                output.Append(">");
                EscapeXMLChars(output, "" + value);
            }
            // The closing tag mirrors the opening one: elt in new style, the name otherwise.
            output.Append("</");
            if (newStyle)
                output.Append("elt");
            else
                output.Append(name);
            output.Append(">");

            if (tc.DebugEnabled) Tr.Debug(tc, "WriteTriplet() : Wrote triplet.");
            if (tc.EntryEnabled) Tr.Exit(tc, "WriteTriplet()");
        }

        /// <summary>
        /// Appends input to output with the five XML special characters replaced by entities and
        /// each surrogate pair replaced by a numeric reference; every other character is copied as
        /// is. Example: a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;.
        /// </summary>
        internal static void EscapeXMLChars(
            System.Text.StringBuilder output,
                System.String input)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "EscapeXMLChars()");
            if (tc.DebugEnabled) Tr.Debug(tc, "EscapeXMLChars() : Input string = " + input);

            try
            {
                if (output == null)
                    throw XMSErrUtils.NewException(typeof(XMSException),
                        "NULL_ARGUMENT_CWSMQ0282",
                        new object[] { "output", "EscapeXMLChars(StringBuilder, string)" },
                        null, null, tc);

                // A null input is an error rather than empty output; an empty string appends
                // nothing.
                if (input == null)
                    throw XMSErrUtils.NewException(typeof(XMSException),
                        "NULL_ARGUMENT_CWSMQ0282",
                        new object[] { "input", "EscapeXMLChars(StringBuilder, string)" },
                        null, null, tc);

                char[] cArray = input.ToCharArray();


                for (int i = 0; i < cArray.Length; i++) {
                    char c = cArray[i];

                    // Each special character is appended as its entity and the loop continues at
                    // once, so a character is never both escaped and copied.
                    if ('<' == c) {
                        output.Append(ESC_SEQUENCE_LT);
                        continue;
                    }
                    if ('>' == c) {
                        output.Append(ESC_SEQUENCE_GT);
                        continue;
                    }
                    if ('&' == c) {
                        output.Append(ESC_SEQUENCE_AMP);
                        continue;
                    }
                    if ('\"' == c) {
                        output.Append(ESC_SEQUENCE_QUOT);
                        continue;
                    }
                    if ('\'' == c) {
                        output.Append(ESC_SEQUENCE_APOS);
                        continue;
                    }
                    // High surrogate: the next character must complete the pair
                    if (c >= 0xd800 && c < 0xdc00) {
                        // Next character may or may not exist
                        if (i + 1 >= cArray.Length)
                        {
                            // A high surrogate in the last position has no partner. The error text
                            // shows its hex value followed by ' ?' for the missing half.
                            String chars = IntToHex(c) + " ?";
                            throw XMSErrUtils.NewException(typeof(XMSException),
                                "UTF16_CONV_PARTIAL_CWSMQ0290",
                                new object[] { chars },
                                null, null, tc);

                        }
                        // Advancing i here means the loop's own i++ then moves past the whole
                        // pair.
                        i++; // first char consumed
                        int second = cArray[i];

                        // Following character must be a low surrogate
                        if (second < 0xdc00 || second >= 0xdfff + 1) {
                            // Anything outside 0xDC00 to 0xDFFF is rejected, and both halves are
                            // reported in hex. A low surrogate not preceded by a high one never
                            // reaches this branch.
                            String chars = IntToHex(c) + " " + IntToHex(second);
                            throw XMSErrUtils.NewException(typeof(XMSException),
                                "UTF16_CONV_CWSMQ0291",
                                new object[] { chars },
                                null, null, tc);
                        }

                        // Compute value
                        second = (((c - 0xd800) << 10) + second - 0xdc00) + 0x010000;

                        // Append hex character and move on
                        output.Append("&#x");
                        // Worked example: c 0xD83D with low 0xDE00 gives ((0x3D << 10) + 0x200) +
                        // 0x10000 = 0x1F600. This is appended as &#x, then the digits from
                        // IntToHex, then ';'.
                        output.Append(IntToHex(second));
                        output.Append(";");
                        continue;
                    }

                    // Ordinary characters are copied unchanged, and so is a low surrogate that
                    // appears on its own.
                    output.Append(c);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "EscapeXMLChars()");
            }
        }

        /// <summary>
        /// Returns the hex digits of number without leading zeros. It writes the four big-endian
        /// bytes of the int through BinToHex.Convert and drops leading '0' characters. Example:
        /// 0x1F600 gives bytes 00 01 F6 00, then hex 0001F600, and the result is 1F600. Zero gives
        /// an empty string, since every digit is a leading zero; a negative number keeps all eight
        /// digits.
        /// </summary>
        internal static String IntToHex(int number)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IntToHex()");
            if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as int = " + number);

            String returnString;
            byte[] bytes = new byte[4];

            // Fill the byte[].  It is big-endian (high order bytes at lower indexes)
            bytes[0] = (byte)((number >> 24));
            // Each cast keeps only the low eight bits of the shifted value, so each element holds
            // one octet of the int.
            bytes[1] = (byte)((number >> 16));
            bytes[2] = (byte)((number >> 8));
            bytes[3] = (byte)((number));

            System.Text.StringBuilder full = new System.Text.StringBuilder();
            System.Text.StringBuilder partial = new System.Text.StringBuilder();
            BinToHex.Convert(bytes, 0, bytes.Length, full);
            if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as big-endian hex string = " + full);

            // Clean it up (remove leading zeros)
            bool trim = false;
            foreach (char c in full.ToString().ToCharArray())
            {
                // Once a non-zero digit is seen, trim stays true and every later digit is kept,
                // zeros included, so 0x1000 yields 1000, not 1.
                if (trim || c != '0')
                {
                    trim = true;
                    partial.Append(c);
                }
            }
            returnString = partial.ToString();


            if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as big-endian hex string, no leading zeros = " + returnString);
            if (tc.EntryEnabled) Tr.Exit(tc, "IntToHex()");
            return returnString;
        }

        /// <summary>
        /// Packs the first eight bytes of format into a ulong, with the first byte most
        /// significant. Example: bytes 01 02 03 04 05 06 07 08 give 0x0102030405060708. A format
        /// shorter than eight bytes makes the loop index past its end and throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static ulong GetFormatAsLong(System.Text.Encoding encoding, byte[] format)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetFormatAsLong(Encoding)");

            ulong value = 0L;

            try
            {
                // A null format makes this call throw ArgumentNullException before any packing.
                System.Text.Encoding.UTF8.GetString(format);

                for (int i = 0; i < MQC_FMT_SIZEOF; i++)
                {
                    // Shifting before adding makes room for the next byte. After eight rounds the
                    // first byte sits in the top eight bits of the 64-bit value, so nothing is
                    // lost.
                    value = value << 8;
                    ulong val = (ulong)format[i];
                    value = value + val;
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "GetFormatAsLong(Encoding),Format = " + value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFormatAsLong(Encoding)");
            }

            return value;
        }

    }
}
