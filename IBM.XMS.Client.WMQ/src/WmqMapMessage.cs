/*
 * Holds a map message body as name/value pairs in a synchronized Hashtable and converts it to and
 * from an XML text body. The typed setters and SetObject each add one entry; when name style is
 * off they first run CheckMapNameStyle, which applies the identifier-start and identifier-part
 * character tests. ExportBody calls ToXml, which wraps one element per entry in "<map>" and
 * "</map>", and then turns the text into bytes for the requested character set. ImportBody
 * reverses this: it decodes and checks the wrapper, works out whether names sit in name="..."
 * attributes, and feeds each element two levels below the root through SetObject. Because every
 * insert uses Hashtable.Add, a name can be set only once until ClearBody empties the map.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Text;

using IBM.XMS.Util;
using IBM.XMS;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ
{
    /// <remarks>
    /// The MapMessage is used to send a set of name-value pairs where names are strings
    /// and values are primitive types, strings or byte arrays. The body is marshalled to
    /// and from XML.
    /// <para>When the map name style is switched off, each name is checked against the
    /// identifier rules at the time its value is set.</para>
    /// </remarks>
    internal class WmqMapMessage : WmqMessage, ProviderMapMessage
    {
        /// <summary>
        /// Every Entry, Exit and Debug call below is guarded by this component's flags, so trace
        /// strings are only built when that level of tracing is enabled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMapMessage), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// This is the start of the marshalled xml message
        /// </summary>
        private const string MAP_BODY_START = "<map>";

        /// <summary>
        /// This is the end of the marshalled xml message
        /// </summary>
        private const string MAP_BODY_END = "</map>";

        /// <summary>
        /// These constants define the data type strings.
        /// </summary>
        private const string DATATYPE_CHAR = " dt='char'>";
        private const string DATATYPE_STRING = " dt='string'>";
        private const string DATATYPE_BOOL = " dt='boolean'>";
        private const string DATATYPE_BYTEARRAY = " dt='bin.hex'>";
        private const string DATATYPE_BYTE = " dt='i1'>";
        private const string DATATYPE_SHORT = " dt='i2'>";
        private const string DATATYPE_INT = " dt='i4'>";
        private const string DATATYPE_LONG = " dt='i8'>";
        private const string DATATYPE_FLOAT = " dt='r4'>";
        private const string DATATYPE_DOUBLE = " dt='r8'>";

        /// <summary>
        /// This is the value given to null entries
        /// </summary>
        private const string DATA_NULL_VALUE = " xsi:nil='true'>";

        /// <summary>
        /// strings to define the predefined XML entities
        /// </summary>
        private const string ESC_SEQUENCE_LT = "&lt;";
        private const string ESC_SEQUENCE_GT = "&gt;";
        private const string ESC_SEQUENCE_AMP = "&amp;";
        private const string ESC_SEQUENCE_QUOT = "&quot;";
        private const string ESC_SEQUENCE_APOS = "&apos;";

        /// <summary>
        /// Keys are the map names and values are boxed primitives, strings, byte arrays or null.
        /// Hashtable.Add throws ArgumentException for a name already present and
        /// ArgumentNullException for a null name. Enumeration order is the hash order, not the
        /// order of the setter calls, so exported elements may appear in a different order.
        /// </summary>
        private System.Collections.Hashtable mapBody =
            System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

        //  Map names are "Name Style" valids
        private bool mapNameStyle = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WmqMapMessage()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WmqMapMessage_ctor()");

                // Tags the inherited message class with the map constant as soon as the object is
                // built.
                messageClass_ = CLASS_MAP;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "WmqMapMessage_ctor()");
            }
        }

        /// <summary>
        /// Hands out an enumerator over the live key collection, so the map must not change while a
        /// caller is still walking it; the synchronized wrapper does not lock across an
        /// enumeration.
        /// </summary>
        public virtual IEnumerator MapNames
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "MapNames.get()");
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MapNames.get()");
                }
                return mapBody.Keys.GetEnumerator();
            }
        }

        public override void ClearBody()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");
                // After clearing, any name may be set again without the duplicate-key exception
                // from Add.
                mapBody.Clear();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
            }
        }

        public object GetObject(string name)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetObject()");
                // The Hashtable indexer returns null both for a missing name and for a name stored
                // with a null value; ItemExists tells the two apart.
                return mapBody[name];
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetObject()");
            }
        }

        public bool ItemExists(string name)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ItemExists()");

                // ContainsKey is true even when the stored value is null, unlike a null check on
                // GetObject.
                return mapBody.ContainsKey(name);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ItemExists()");
            }
        }

        public override byte[] ExportBody(int encoding, int characterSet)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
                if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);

                // The XML text is built in full before any byte conversion, so a failure inside
                // ToXml leaves nothing partly encoded.
                string mapHeaderString = ToXml();

                // The byte conversion is driven by characterSet alone; the encoding value only
                // appears in the trace output above.
                byte[] b = WmqMessageBase.StringToBytesForDesiredCcsid(mapHeaderString, characterSet);

                if (tc.DebugEnabled) Tr.Bytes(tc, b, 0, b.Length, "ExportBody() resultant byte[]");

                return b;
            }
            catch (Exception e)
            {
                if (tc.EntryEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
            }
        }

        // Serializes the Context to XML format.
        // returns Xml content as String
        private string ToXml()
        {
            // The initial capacity of 100 is only a starting size; the builder grows for larger
            // maps. An empty map produces "<map></map>".
            StringBuilder buf = new StringBuilder(100);

            buf.Append(MAP_BODY_START);

            //Keys
            IEnumerator keys = this.MapNames;
            if (keys != null)
            {
                while (keys.MoveNext())
                {
                    // The cast holds because every setter takes a string name, so every key in
                    // mapBody is a string.
                    string key = (string) keys.Current;

                    // Values
                    Object value = GetObject(key);

                    // Each entry is written as a single element by WmqMarshalUtils.WriteTriplet,
                    // which decides the element and type markup; ImportBody expects the same
                    // layout when reading it back.
                    WmqMarshalUtils.WriteTriplet(buf, key, value, true);
                }
            }

            buf.Append(MAP_BODY_END);

            return buf.ToString();
        }

        /// <summary>
        /// Unmarshals a message body.
        /// </summary>
        public override void ImportBody(byte[] input, int offset, int length, int encoding, int characterSet)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");

                // A zero-length array is rejected with the same ArgumentNullException as null;
                // offset and length are not checked here.
                if (input == null || input.Length == 0)
                {
                    throw (ArgumentNullException)XMSErrUtils.NewException(
                        typeof(ArgumentNullException),
                        "NULL_ARGUMENT_CWSMQ0270", new object[] { "input", "ImportBody(byte[], int, int, int)" },
                        null, this, tc);
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
                if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet);
                if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, length - offset, "ImportBody() input byte[]");


                // Only the bytes selected by offset and length are decoded, using the given
                // character set.
                string inputString = WmqMessageBase.BytesToStringForDesiredCcsid(input, characterSet, offset, length);
                // Trimming lets surrounding whitespace through the wrapper check, which otherwise
                // needs the exact first and last characters.
                inputString = inputString.Trim();

                // The test is literal text, so a root tag carrying attributes, such as "<map
                // a='1'>", fails StartsWith and is reported as a malformed body.
                if (!inputString.StartsWith(MAP_BODY_START) || !inputString.EndsWith(MAP_BODY_END))
                {
                    throw (MessageFormatException)XMSErrUtils.NewException(
                        typeof(MessageFormatException),
                        "MALFORMED_FOLDER_CWSMQ0271", new object[] { inputString, "ImportBody(byte[], int, int, int)" },
                        null, this, tc, "XMS_WMQ_400");
                }

                bool isTypedStyle;                
 
                // Any occurrence of name=" anywhere in the body switches the whole import to typed
                // style; the style is chosen once for all elements, not per element.
                if (inputString.IndexOf("name=\"") != -1)
                {
                    isTypedStyle = true;  // Typed name style
                }
                else
                {
                    // Removing plain spaces also catches spacing around the equals sign, e.g. name
                    // = "a" becomes name="a"; tabs and line breaks are not removed.
                    string inputStringWithoutBlanks = inputString.Replace(" ", "");

                    if (inputStringWithoutBlanks.IndexOf("name=\"") == - 1)
                    {
                        isTypedStyle = false;  // Non typed name style
                    }
                    else
                    {
                        isTypedStyle = true;  // Typed name style
                    }
                }

                // The reader is built from the trimmed string, not from the raw bytes, so the
                // character set decoding above already applies.
                XmlTextReader xmlTextReader = WmqMessageBase.CreateXmlTextReader(inputString);

                string fieldname = null;
                object jmsValue = null;

                while (xmlTextReader.Read()) 
                {
                    if (xmlTextReader.NodeType == XmlNodeType.Element)
                    {

                        // The root map element is depth 0 and its children depth 1, so only
                        // elements two levels below the root become entries; shallower elements
                        // are passed over as containers.
                        if (xmlTextReader.Depth == 2)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Entering element node = " + xmlTextReader.Name);

                            
                            // The helper reads the current element, returns its value and hands
                            // back the entry name through the out parameter; isTypedStyle tells it
                            // which naming layout to expect.
                            jmsValue = WmqMessageBase.ProcessXmlTextReaderNode(xmlTextReader, out fieldname, isTypedStyle);
                           

                            if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Processed element node = " + fieldname);
                            if (jmsValue != null)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Processed element value = [" + jmsValue + "]");
                            }
                            else
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "ImportBody() : Processed element value = <null>");
                            }
                            // Entries go through SetObject, so the name check applies when name
                            // style is off, and a name repeated in the body or already in the map
                            // throws, since the map is not cleared before import.
                            this.SetObject(fieldname, jmsValue);
                        }
                    }
                }

                // The reader is closed only on the normal path; an exception thrown inside the
                // loop reaches the catch block without closing it.
                if (xmlTextReader != null)
                    xmlTextReader.Close();

            }
            catch (Exception e)
            {
                if (tc.EntryEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
            }
        }


        /// <summary>
        /// Each setter follows the same pattern: trace, check the name only when name style is off,
        /// then Add. A check failure throws before the map is touched.
        /// </summary>
        public void SetBoolean(string name, bool value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBoolean()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBoolean(): value = " + value);

            if (this.mapNameStyle == false)
            {
                CheckMapNameStyle(name);
            }

            // Add throws if the name is already present; there is no replace-on-set.
            mapBody.Add(name, value);

            if (tc.EntryEnabled) Tr.Exit(tc, "SetBoolean()");
        }

        public void SetByte(string name, byte value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetByte()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetByte(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetByte()");
            }
        }

        public void SetBytes(string name, byte[] value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                // The caller's array is stored by reference, so later changes to it show up in the
                // next ExportBody.
                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            } 
        }

        /// <summary>
        /// Unlike the two-argument overload, this copies a slice into a new array, so the stored
        /// value is detached from the caller's buffer.
        /// </summary>
        public void SetBytes(string name, byte[] value, int offset, int length)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetBytes()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): value = " + value);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): offset = " + offset);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetBytes(): length = " + length);

            if (this.mapNameStyle == false)
            {
                CheckMapNameStyle(name);
            }

            try
            {
                byte[] b = new byte[length];
                // Example: a 10-byte value with offset 2 and length 3 stores a new 3-byte array
                // holding value[2], value[3] and value[4]. Array.Copy throws if offset plus length
                // runs past the end of value.
                Array.Copy(value, offset, b, 0, length);

                mapBody.Add(name, b);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetBytes()");
            } 
        }

        public void SetChar(string name, char value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetChar()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetChar(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetChar()");
            } 
        }

        public void SetDouble(string name, double value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDouble()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetDouble(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetDouble()");
            } 
        }

        public void SetFloat(string name, float value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetFloat()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetFloat(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetFloat()");
            }
        }

        public void SetInt(string name, int value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetInt()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetInt(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetInt()");
            }
        }

        public void SetLong(string name, long value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetLong()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetLong(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetLong()");
            } 
        }

        /// <summary>
        /// Accepts any object, including null, with no type check; ImportBody uses this path for
        /// every decoded entry.
        /// </summary>
        public void SetObject(string name, object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetObject()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetObject(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetObject()");
            } 
        }

       
        public void SetShort(string name, short value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetShort()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetShort(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetShort()");
            } 
           
        }

        public void SetString(string name, string value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetString()");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): name = " + name);
            if (tc.DebugEnabled) Tr.Debug(tc, "SetString(): value = " + value);

            try
            {
                if (this.mapNameStyle == false)
                {
                    CheckMapNameStyle(name);
                }

                mapBody.Add(name, value);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetString()");
            }
            
        }

        /// <summary>
        /// Returns whether the map names are in "Name Style".
        /// </summary>
        private bool IsMapNameStyle()
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "IsMapNameStyle()");

            return mapNameStyle;
        }

        /// <summary>
        /// Checks only if the given name follows the C# identifier mark conventions.
        /// </summary>
        /// <param name="name"></param>
        private void CheckMapNameStyle(string name)
        {
            // Throws XMSException XMSWMQ1047, carrying the name, when any character fails its
            // test; the map itself is not touched by this method.
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckMapNameStyle(String)");

            try
            {

                // Loop from the start of the string applying IsCSharpIdentifierStart
                // Loop from the second char applying IsCSharpIdentifierPart
                bool validName = true;
                {
                    char ch;
                    // An empty name never enters the loop and passes; a null name fails at
                    // name.Length before any character test.
                    for (int i = 0; i < name.Length;i++)
                    {
                        ch = name[i];  
                        // Only the first character uses the stricter start test. Example: "_a1"
                        // passes, "1a" fails at index 0 because digits are not start characters,
                        // and "a-b" fails at the dash, which is dash punctuation.
                        if (i == 0)
                        {
                            if (IsCSharpIdentifierStart(ch))
                            {
                                // valid at this char
                                // continue with next char
                                continue;
                            }
                            // non valid at this char
                            // this string is not name style
                            validName = false;
                            break;
                        }
                        else
                        {
                            if (IsCSharpIdentifierPart(ch))
                            {
                                // valid at this char
                                // continue with next char
                            }
                            else
                            {
                                // non valid at this char
                                // this string is not name style
                                validName = false;
                                break;
                            }
                        }
                    }
                }

                // The break above leaves the loop at the first bad character, so only one failure
                // is ever reported.
                if (!validName)
                {
                    throw (XMSException)XMSErrUtils.NewException(
                        typeof(XMSException),
                        "XMSWMQ1047",
                        new object [] { name },
                        null, 
                        null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckMapNameStyle(String)");
            }
        }

        /// <summary>
        /// Accepts letters (Char.IsLetter), currency symbols such as '$' and connector punctuation
        /// such as '_'; digits are rejected, so a name cannot start with '0'.
        /// </summary>
        internal static bool IsCSharpIdentifierStart(char c)
        {
	        // Letters Lu, Ll, Lt, Lm, Lo, Nl -> OK
	        if (Char.IsLetter(c)) return true;
	
	        // Also The Currency Symbols
	        UnicodeCategory uc = Char.GetUnicodeCategory(c);
	        if (uc == UnicodeCategory.CurrencySymbol) return true;

	        // Connector Punctuation
	        if (uc == UnicodeCategory.ConnectorPunctuation) return true;
            
            return false;
        }

        /// <summary>
        /// A superset of the start test: it also admits decimal digits, letter numbers, spacing and
        /// non-spacing marks, format characters and three control-character ranges.
        /// </summary>
        internal static bool IsCSharpIdentifierPart(char c)
        {
	        // Valid IdentifierPart chars => letters
	        //                               UnicodeCategory.CurrencySymbol
	        //                               UnicodeCategory.ConnectorPunctuation
	        //                               UnicodeCategory.DecimalDigitNumber
	        //                               UnicodeCategory.LetterNumber
	        //                               UnicodeCategory.SpacingCombiningMark
	        //                               UnicodeCategory.NonSpacingMark
	        //                               UnicodeCategory.Format
	        //                               chars with 0-8 || 14-27 || 127-159
            if (Char.IsLetter(c)) return true;

			UnicodeCategory test = Char.GetUnicodeCategory(c);
            if (test == UnicodeCategory.CurrencySymbol) return true;

			if (test == UnicodeCategory.ConnectorPunctuation) return true;

			if (test == UnicodeCategory.DecimalDigitNumber) return true;
			if (test == UnicodeCategory.LetterNumber) return true;

			if (test == UnicodeCategory.SpacingCombiningMark) return true;
			if (test == UnicodeCategory.NonSpacingMark) return true;

			char hexZero = '\x0000';
			char hextAsciiLast = '\x0008';
			char backtocontrol = '\x007F';
			char hexRangeLimit = '\x009F';
	
			// The three ranges admit U+0000-U+0008, U+000E-U+001B and U+007F-U+009F; tab, line
			// feed, carriage return (U+0009-U+000D) and U+001C-U+001F fall outside them and fail.
			if (c >= hexZero && c <= hextAsciiLast) return true;
			if (c >= '\x000E' && c <= '\x001B') return true;
			if (c >= backtocontrol && c <= hexRangeLimit) return true;

			if (test == UnicodeCategory.Format) return true;

            return false;
        }

        /// <summary>
        /// Passing false turns on the check for later setter calls and imports; names already
        /// stored are not rechecked, and passing true turns checking off again.
        /// </summary>
        public void SetMapNameStyle(bool mapNameStyle)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "SetMapNameStyle(bool)");
            this.mapNameStyle = mapNameStyle;
        }
    }
}
