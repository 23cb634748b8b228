/*
 * Converts a destination object into a compact byte array and back, so a destination can travel
 * inside a message. Encoding starts in GetMessageRepresentationFromDest. It maps the destination's
 * properties to native names and packs delivery mode, priority and time-to-live into a two- or
 * ten-byte header through GetEncodedBasicInfo. It then writes each non-default property as either
 * a two-byte short name or a '*'-marked long name, followed by a two-byte length and a UTF-8
 * value. GetDestinationFromMsgRepresentation reverses this: it picks a queue or topic from the
 * header, and DecodeBasicInfo and DecodeDestProperties walk the bytes and apply each property by
 * reflection or as a generic property. The name, value and type tables built once in the
 * constructor serve both directions, and GetInstance hands out one shared instance per connection
 * type.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Holds lookup tables that are filled during construction and only read afterwards.
	/// LoadProperties is virtual so a subclass can register extra properties, and the WMQI instance
	/// returned by GetInstance is such a subclass.
	/// </summary>
	internal class MsgDestEncodingUtils : IMessageDestEncodingUtils
	{

		/// <summary>
		/// Each trace call below is guarded by its enabled flag, so trace strings are only built
		/// when tracing is on.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(MsgDestEncodingUtils),
			"XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// Single byte holding the '*' prefix. It is written before a property whose name has no
		/// short form, telling the decoder that a two-byte name length and the full name follow.
		/// </summary>
		private static readonly Byte[] DEFAULT_ENCODING_BYTES = {(Byte)(DEFAULT_ENCODING_PREFIX[0])};

		/// <summary>
		/// Sentinel compared by reference, not by content: only this exact array, passed as
		/// permittedValues, marks a property whose values are written unchanged. Any other empty
		/// array would not match.
		/// </summary>
		private static readonly Object[] ANY_STRING = new Object[0];
		
		/// <summary>
		/// Marks default encoding in two places: as the first byte of a property entry and as the
		/// first character of a value string. LoadPropertyInfo rejects short keys and short forms
		/// that begin with it, so neither can be mistaken for the marker.
		/// </summary>
		private const String DEFAULT_ENCODING_PREFIX = "*";

		/// <summary>
		/// The destination type lives in the high nibble of header byte 0. The decoder treats a
		/// high nibble of 0x00 as a queue and any other value as a topic.
		/// </summary>
		private const Byte QUEUE_TYPE = 0x0;
		private const Byte TOPIC_TYPE = 0x10;

		/// <summary>
		/// Delivery mode occupies the low nibble of header byte 0, so it can be ORed with the
		/// destination type without overlap.
		/// </summary>
		private const Byte DM_NOT_SET = 0x0;
		private const Byte DM_PERSISTENT = 0x1;
		private const Byte DM_NON_PERSISTENT = 0x2;

		/// <summary>
		/// The high nibble of header byte 1 carries the priority. 0xF0, which is 15 shifted left by
		/// four, means no priority was set.
		/// </summary>
		private const Byte PRIORITY_NOT_SET = 0xF0;

		/// <summary>
		/// Low nibble of header byte 1. TTL_SET tells the decoder that eight big-endian
		/// time-to-live bytes follow the two header bytes.
		/// </summary>
		private const Byte TTL_NOT_SET = 0x0;
		private const Byte TTL_SET = 0x1;

		private const String ENCODING = "UTF-8";

		/// <summary>
		/// One lazily created instance per supported connection type, shared by every caller of
		/// GetInstance.
		/// </summary>
		private static MsgDestEncodingUtils wpmDestEncoder;
		private static MsgDestEncodingUtils wmqiDestEncoder;

		/// <summary>
		/// Returns the cached encoder for WPM or WMQI and creates it on the first request. Any
		/// other connection type matches no case and yields null.
		/// </summary>
		internal static MsgDestEncodingUtils GetInstance(ConnectionType connectionType)
		{
			MsgDestEncodingUtils encodingUtils = null;
			switch(connectionType)
			{
				case ConnectionType.WPM:
					if(wpmDestEncoder == null)
					{
						wpmDestEncoder = new MsgDestEncodingUtils(ConnectionType.WPM);
					}

					encodingUtils = wpmDestEncoder;
					break;

				case ConnectionType.WMQI:
					if(wmqiDestEncoder == null)
					{
						wmqiDestEncoder = new WmqiDestEncodingUtils();
					}

					encodingUtils = wmqiDestEncoder;
					break;
			}
			return encodingUtils;
		}

		/// <summary>
		/// connectionType_ must be assigned before LoadAndValidate, because GetNativePropertyType,
		/// called while each property is registered, passes it to PropertyMapper. The virtual
		/// LoadProperties runs inside this constructor, so a subclass override executes before the
		/// subclass constructor body.
		/// </summary>
		internal MsgDestEncodingUtils(ConnectionType connectionType)
		{
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "ctor()");

				connectionType_ = connectionType;

				LoadAndValidate();

				// The first argument turns off the UTF-8 preamble. The second makes malformed
				// bytes throw during decoding instead of being replaced.
				encoding_ = new UTF8Encoding(false, true);	
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "ctor()");
			}	
		}


		/// <summary>
		/// Each Messaging System can override this operation
		/// to include Messaging System specific properties.
		/// </summary>
		
		internal virtual void LoadProperties()
		{
			// These three properties are registered without permitted values, so they get no value
			// mapping. Any non-default value is therefore written with the '*' default encoding
			// and parsed back from its native type.
			LoadPropertyInfo("priority", "priority", "pr", MessageDefaults.DefaultPriority, null, null);
			LoadPropertyInfo("timeToLive", "timeToLive", "tl", MessageDefaults.DefaultTimeToLive, null, null); 
			LoadPropertyInfo("deliveryMode", "deliveryMode", "dm", "Application", null, null);
			// readAhead maps AlwaysOff to F and AlwaysOn to N. Its default, AsConnection, is never
			// written because default values are skipped, and any other value makes
			// ShortenValueEncoding throw.
			LoadPropertyInfo("readAhead", "XMSC_WPM_READ_AHEAD", "ra", "AsConnection", new Object[] {"AlwaysOff", "AlwaysOn"}, new String[] {"F", "N"});
		}

		/// <summary>
		/// Builds fresh tables and lets LoadProperties register connection-specific properties
		/// first, then adds the three destination-name properties. Because name lookups return the
		/// first matching entry, a name registered by LoadProperties wins over a later duplicate
		/// here.
		/// </summary>
		private void LoadAndValidate()
		{
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "LoadAndValidate()");

				propertyNames_ = new BiDirectionalMapping();
				propertyValues_ = new Hashtable();
				propertyTypes_ = new Hashtable();

				LoadProperties();

				// These types are seeded as String before registration, so GetNativePropertyType
				// finds them in the cache instead of asking PropertyMapper.
				propertyTypes_["topicName"] = typeof(String);
				propertyTypes_["topicSpace"] = typeof(String);
				propertyTypes_["queueName"] = typeof(String);

				// topicSpace defaults to Default.Topic.Space, so a topic whose space equals that
				// string is left out of the encoding entirely. topicName and queueName have a null
				// default and are left out only when their value is null.
				LoadPropertyInfo("topicName", "topicName", "tn", null, ANY_STRING, null);
				LoadPropertyInfo("topicSpace", "topicSpace", "ts", "Default.Topic.Space", ANY_STRING, null);
				LoadPropertyInfo("queueName", "queueName", "qn", null, ANY_STRING, null);
			}
			catch(XMSException xmse)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "LoadAndValidate(): Caught exception: " + xmse);
				throw xmse;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "LoadAndValidate()");
			}
		}

		

		/// <summary>
		/// Returns one of three things. For a property that accepts any string, it returns the
		/// value's ToString(). For a permitted value, it returns the registered short form. For a
		/// property with no value mapping, it returns null, which tells GetShortPropertyValue to
		/// fall back to default encoding. A mapped property given an unlisted value throws.
		/// Examples: readAhead with AlwaysOn gives N; queueName with Q1 gives Q1.
		/// </summary>
		private String ShortenValueEncoding(String longPropertyName, Object propVal)
		{
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "ShortenValueEncoding()");

				if(tc.DebugEnabled) Tr.Debug(tc, "ShortenValueEncoding(): longPropertyName = " + longPropertyName);
				if(tc.DebugEnabled) Tr.Debug(tc, "ShortenValueEncoding():          propVal = " + propVal);

				String propValEncoded = null;
				BiDirectionalMapping mapping = (BiDirectionalMapping)propertyValues_[longPropertyName];

				if(mapping != null) //if there is no mapping, then we need to use the default encoding.
				{
					// Only the ANY_STRING instance itself can be found here, since arrays compare
					// by reference.
					if(mapping.ContainsLongKey(ANY_STRING))
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "ShortenValueEncoding(): ANY_STRING is allowed for this property.");
						propValEncoded = propVal.ToString();
					}
					else if(mapping.ContainsLongKey(propVal))
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "ShortenValueEncoding(): The mapping contains " + propVal);
						propValEncoded  = (String)mapping.GetShortKeyFromLong(propVal);
					}
					else
					{
						throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
							new Object[]{"MsgDestEncodingUtilsImpl.ShortenValueEncoding#1", longPropertyName, propVal}, null, this, tc, 
							"XMS_IMPL_23");
					}
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "ShortenValueEncoding(): Returns: " + propValEncoded);

				return propValEncoded;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "ShortenValueEncoding()");
			}
		}

		
		/// <summary>
		/// Inverse of ShortenValueEncoding for values without the '*' prefix. Any-string properties
		/// return the text unchanged, and mapped properties return the long value registered for
		/// the short form (N gives AlwaysOn back). An unknown short form throws, and a property
		/// with no value mapping returns null.
		/// </summary>
		private Object LengthenValueEncoding(String longPropertyName, String shortForm)
		{
			
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "LengthenValueEncoding()");

				if(tc.DebugEnabled) Tr.Debug(tc, "LengthenValueEncoding(): longPropertyName = " + longPropertyName);
				if(tc.DebugEnabled) Tr.Debug(tc, "LengthenValueEncoding():        shortForm = " + shortForm);

				Object longForm = null;
				BiDirectionalMapping mapping = (BiDirectionalMapping)propertyValues_[longPropertyName];

				if(mapping != null) //Might have a default value encoded property - and if so, we shouldn't lengthen that.
				{
					if(mapping.ContainsShortKey(ANY_STRING))
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "LengthenValueEncoding(): This property can be set to ANY_STRING");
						longForm = shortForm;
					}
					else if(mapping.ContainsShortKey(shortForm))
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "LengthenValueEncoding(): Mapping contains the shortform.");
						longForm = mapping.GetLongKeyFromShort(shortForm);
					}
					else
					{
						throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
							new Object[]{"MsgDestEncodingUtils.LengthenValueEncoding#1", longPropertyName, shortForm}, null, this, tc, 
							"XMS_IMPL_24");
					}
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "LengthenValueEncoding(): Returning: " + longForm);

				return longForm;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "LengthenValueEncoding()");
			}
		}

		/// <summary>
		/// Registers one property: its three names and its default go into propertyNames_, and its
		/// permitted values, if any, into propertyValues_. Registration fails when the short key or
		/// any short form starts with '*', or when no native type exists for longKey.
		/// permittedValues and shortForms are paired by index, so shortForms must be at least as
		/// long. Null permittedValues leaves the property without a value mapping.
		/// </summary>
		protected void LoadPropertyInfo(String longKey, String xmsKey, String shortKey,
			Object defaultValue, Object[] permittedValues, String[] shortForms)
		{
						
			if(tc.EntryEnabled) Tr.Entry(tc, "LoadPropertyInfo()");

			try
			{
				if(tc.DebugEnabled) 
				{
					Tr.Debug(tc, "LoadPropertyInfo(): longKey = " + longKey);
					Tr.Debug(tc, "LoadPropertyInfo(): xmsKey = " + xmsKey);
					Tr.Debug(tc, "LoadPropertyInfo(): shortKey = " + shortKey);
					Tr.Debug(tc, "LoadPropertyInfo(): defaultValue = " + defaultValue);

					if(permittedValues != null)
					{
						for(int i=0; i<permittedValues.Length; i++)
						{
							Tr.Debug(tc, "LoadPropertyInfo(): permittedValues[" + i + "] = " + permittedValues[i]);
						}
					}
					else
					{
						Tr.Debug(tc, "LoadPropertyInfo(): permittedValues = null");
					}

					if(shortForms != null)
					{
						for(int i=0; i<shortForms.Length; i++)
						{
							Tr.Debug(tc, "LoadPropertyInfo(): shortForms[" + i + "] = " + shortForms[i]);
						}
					}
					else
					{
						Tr.Debug(tc, "LoadPropertyInfo(): shortForms = null");
					}
				}

				//now validate the parameter set - the validation is local to the individual property, and the combination.
				if(shortKey.StartsWith(DEFAULT_ENCODING_PREFIX))
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
						new Object[]{"MsgDestEncodingUtils.LoadPropertyInfo#1", longKey, shortKey}, null, this, tc, 
						"XMS_IMPL_25");
				}

				if(shortForms != null)
				{
					for(int i=0; i<shortForms.Length; i++)
					{
						if(shortForms[i].StartsWith(DEFAULT_ENCODING_PREFIX))
						{
							throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
								new Object[]{"MsgDestEncodingUtils.LoadPropertyInfo#2", longKey + "shortForms[" + i +"]", shortForms[i]}, 
								null, this, tc, "XMS_IMPL_26");
						}
					}
				}

				// Called for its effect only: it caches the type in propertyTypes_ and throws when
				// the property is unknown, so one unresolvable property stops construction.
				try
				{
					GetNativePropertyType(longKey); //this will check - if not will throw an exception
				}
				catch(XMSException x)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "MsDestEncodingUtils.LoadPropertyInfo(): Property " + longKey + " does not have a setter!");
					throw x;
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "LoadPropertyInfo(): Add the property association [" + longKey + ", " + shortKey + ", " + defaultValue + "]");
				// Lookups in propertyNames_ return the first match, so if the same long or short
				// key is registered twice, the earlier entry stays in effect.
				propertyNames_.PutEntry(longKey, shortKey, xmsKey, defaultValue);

				// Reference comparison, so only the ANY_STRING instance selects this branch. Its
				// mapping holds the sentinel as both long and short key, which is what
				// ShortenValueEncoding and LengthenValueEncoding test for.
				if(permittedValues == ANY_STRING)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "LoadPropertyInfo(): This property takes ANY_STRING as a value");

					BiDirectionalMapping anyStringMapping = new BiDirectionalMapping();
					anyStringMapping.PutEntry(ANY_STRING, ANY_STRING, ANY_STRING, null);
					propertyValues_[longKey] = anyStringMapping;
				}
				else if(permittedValues != null)
				{
					// Each permitted value becomes one entry. A later call for the same longKey
					// replaces the whole value mapping, unlike the name table, where the first
					// entry wins.
					BiDirectionalMapping mapping = new BiDirectionalMapping();
					for(int i=0; i<permittedValues.Length; i++)
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "LoadPropertyInfo(): Add value association [" + permittedValues[i] + ", " + shortForms[i] + "]");
						mapping.PutEntry(permittedValues[i], shortForms[i], null, null);
					}
					propertyValues_[longKey] = mapping;
				}
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "LoadPropertyInfo()");
			}
		}

		/// <summary>
		/// Prefixes the value's ToString() with '*', so priority 4 becomes *4.
		/// GetDefaultValueDecoding reverses this using the property's native type.
		/// </summary>
		internal String GetDefaultValueEncoding(String longPropertyName, Object propVal)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetDefaultValueEncoding()");

			String defEncodedPropVal = DEFAULT_ENCODING_PREFIX + propVal.ToString();
			if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueEncoding(): Returning: " + defEncodedPropVal);

			if(tc.EntryEnabled) Tr.Exit(tc, "GetDefaultValueEncoding()");

			return defEncodedPropVal;
		}
		
		/// <summary>
		/// Strips one leading '*' if present and parses the rest as the native type returned by
		/// GetNativePropertyType. For example, *4 for an Int32 property gives 4, and *TRUE for a
		/// Boolean gives true. Types outside the eight listed below throw. Text that a Convert call
		/// cannot parse raises that call's own exception, which the XMSException catch does not
		/// intercept.
		/// </summary>
		internal Object GetDefaultValueDecoding(String longPropertyName, String shortPropVal)
		{			
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "GetDefaultValueDecoding()");

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueDecoding(): longPropertyName = " + longPropertyName);
				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueDecoding():     shortPropVal = " + shortPropVal);

				Object retVal = null;				
				Type propType = GetNativePropertyType(longPropertyName);

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueDecoding(): Property type: " + propType);
				

				String workingValue = shortPropVal;
				//bytes are encoded in a character encoding
				//GetDefaultValueEncoding puts the * on the front if it is a default value
				//this should take the * off and convert it to appropriate type
				if(shortPropVal.StartsWith(DEFAULT_ENCODING_PREFIX))
				{
					workingValue = shortPropVal.Substring(DEFAULT_ENCODING_PREFIX.Length);
				}

				if(propType == typeof(String))
				{
					retVal = workingValue;
				}
				else if(propType == typeof(Int32))
				{
					retVal = Convert.ToInt32(workingValue);
				}
				else if(propType == typeof(Int64))
				{
					retVal = Convert.ToInt64(workingValue);
				}
				else if(propType == typeof(Boolean))
				{			
					if(String.Compare(workingValue, "true", true) == 0)
					{
						workingValue = Boolean.TrueString;
					}
					else if(String.Compare(workingValue, "false", true) == 0)
					{
						workingValue = Boolean.FalseString;
					}

					retVal = Convert.ToBoolean(workingValue);
				}
				else if(propType == typeof(Byte))
				{
					retVal = Convert.ToByte(workingValue);
				}
				else if(propType == typeof(Single))
				{
					retVal = Convert.ToSingle(workingValue);
				}
				else if(propType == typeof(Double))
				{
					retVal = Convert.ToDouble(workingValue);
				}
				else if(propType == typeof(Int16))
				{
					retVal = Convert.ToInt16(workingValue);
				}
				else
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362", new Object[]{"MsgDestEncodingUtils.GetDefaultValueDecoding#1", longPropertyName, propType}, null, this, tc, "XMS_IMPL_27");
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueDecoding(): Returning: " + retVal);

				return retVal;
				
			}
			catch(XMSException x)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultValueDecoding(): Rethrowing caught exception: " + x);
				throw x;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetDefaultValueDecoding()");
			}

		}

		/// <summary>
		/// Looks in propertyTypes_ first; otherwise it asks PropertyMapper for the DestinationURI
		/// type under this instance's connection type and stores the answer. A null answer is
		/// stored as well, but the stored null sends the next call back to the mapper, and a
		/// property with no type always ends in an exception.
		/// </summary>
		internal Type GetNativePropertyType(String longPropertyName)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetNativePropertyType()");

			try
			{			
				if(tc.DebugEnabled) Tr.Debug(tc, "GetNativePropertyType(): longPropertyName = " + longPropertyName);

				Type propType = null;
				if(propertyTypes_.Contains(longPropertyName))
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetNativePropertyType(): Looking for property type in cache.");
					propType = (Type)propertyTypes_[longPropertyName];
					if(tc.DebugEnabled) Tr.Debug(tc, "GetNativePropertyType(): Retrieved cached type: " + propType);
				}

				if(propType == null)
				{
					propType = PropertyMapper.GetNativeType(longPropertyName, connectionType_, PropertyMapper.ObjectType.DestinationURI);
					propertyTypes_[longPropertyName] = propType;
				}

				if(propType == null)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetNativePropertyType(): Property " + longPropertyName + " was not found at all.");
					throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
						new Object[]{"MsgDestEncodingUtils.GetNativePropertyType#1", longPropertyName, null}, null, this, tc, null);
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetNativePropertyType(): Returns: " + propType);

				return propType;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetNativePropertyType()");
			}
		}

		/// <summary>
		/// Removes deliveryMode, priority and timeToLive from destProps, so the caller's loop does
		/// not encode them again, and packs them into a header. Byte 0 is the destination type ORed
		/// with delivery mode. Byte 1 is the priority shifted into the high nibble, ORed with the
		/// TTL flag. When a TTL is present, bytes 2 to 9 hold it big-endian. Example: a topic,
		/// Persistent, priority 4, TTL 1000 gives 0x11, 0x41, then 00 00 00 00 00 00 03 E8.
		/// </summary>
		private Byte[] GetEncodedBasicInfo(IDictionary destProps, bool isTopic)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetEncodedBasicInfo()");

			Byte destTypeByte = QUEUE_TYPE;
			if(isTopic)
			{
				destTypeByte = TOPIC_TYPE;
			}
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodeBasicInfo(): destTypeByte: " + destTypeByte + " (isTopic=" + isTopic + ")");

			Byte[] outputbytes = null;		
			Byte ttlByte = TTL_NOT_SET;

			Object dm  = destProps["deliveryMode"];
			destProps.Remove("deliveryMode");
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodedBasicInfo(): dm: " + dm);

			Object pri = destProps["priority"];
			destProps.Remove("priority");
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodedBasicInfo(): pri: " + pri);

			Object ttl = destProps["timeToLive"];
			destProps.Remove("timeToLive");
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodedBasicInfo(): ttl: " + ttl);

			if(ttl != null)
			{
				ttlByte = TTL_SET;
				outputbytes = new Byte[10];

				// The unboxing cast requires the stored TTL to be a boxed Int64. Each pass
				// extracts one byte, most significant first.
				long longTTL = (long)ttl;
				for(int i=0; i<8; i++)
				{
					int shiftSize = (7-i)*8;

					long mask = 0xffL << shiftSize;
					outputbytes[2+i] = (Byte)((longTTL & mask) >> shiftSize);
				}
			}
			else
			{
				outputbytes = new Byte[2];
			}

			Byte deliveryModeByte = DM_NOT_SET;
			// Application, null or any unrecognised string leaves DM_NOT_SET. The == compares
			// string contents here because both operands are typed String.
			if(dm != null && (String)dm != "Application")
			{
				if((String)dm == "Persistent")
				{
					deliveryModeByte = DM_PERSISTENT;
				}
				else if((String)dm == "NonPersistent")
				{
					deliveryModeByte = DM_NON_PERSISTENT;
				}
			}
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodedBasicInfo(): deliveryModeByte: " + deliveryModeByte);

			Byte priorityByte = PRIORITY_NOT_SET;
			if(pri != null)
			{
				// The value must be a boxed Int32. Only its low four bits survive the shift:
				// priorities 0 to 14 round-trip, 15 reads back as unset, and 17 would become 0x10
				// and decode as 1.
				Byte onebyteInt = (Byte)(Int32)pri;
				priorityByte = (Byte)(onebyteInt << 4);
			}
			if(tc.DebugEnabled) Tr.Debug(tc, "GetEncodedBasicInfo(): priorityByte: " + priorityByte);
			
			// Both bytes are written last because the array length depended on whether a TTL was
			// present.
			outputbytes[0] = (Byte)(destTypeByte | deliveryModeByte);
			outputbytes[1] = (Byte)(priorityByte | ttlByte);

			if(tc.DebugEnabled) 
			{
				Tr.Debug(tc, "GetEncodedBasicInfo(): Basic data portion:");
				Tr.Debug(tc, "GetEncodedBasicInfo(): " + outputbytes);
			}

			if(tc.EntryEnabled) Tr.Exit(tc, "GetEncodedBasicInfo()");

			return outputbytes;
		}

		/// <summary>
		/// Reads the header through DecodeBasicInfo, then walks entries until the end of the array.
		/// An entry that starts with '*' is laid out as a two-byte name length, the name, a
		/// two-byte value length and the value; it advances by 3 + name length + 2 + value length.
		/// Any other entry is a two-byte short name, a two-byte value length and the value; it
		/// advances by 4 + value length. Example: bytes 'q','n',00,02,'Q','1' set queueName to Q1
		/// and move six bytes.
		/// </summary>
		private void DecodeDestProperties(Byte[] msgForm, IDestination newDest)
		{			
			if(tc.EntryEnabled) Tr.Entry(tc, "DecodeDestProperties()");

			int offset = DecodeBasicInfo(msgForm, newDest);

			while(offset < msgForm.Length)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): nextStart offset: " + offset);
				if(msgForm[offset] == DEFAULT_ENCODING_PREFIX[0])
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): Default encoded property found");
					int propertyNameLength = ConvertBytesToInt(msgForm, offset+1);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): name length: " + propertyNameLength);

					// The long name is used exactly as written and does not go through
					// GetLongPropertyName.
					String longPropName = encoding_.GetString(msgForm, offset+3, propertyNameLength);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): name string: " + longPropName);

					int valueOffset = (offset+3+propertyNameLength);
					int valueLength = ConvertBytesToInt(msgForm, valueOffset);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): value length: " + valueLength);

					String longPropValueString = encoding_.GetString(msgForm, valueOffset+2, valueLength);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperty(): value string: " + longPropValueString);
					
					Object longValue = GetLongPropertyValue(longPropName, longPropValueString);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): long value: " + longValue);
					SetDestinationProperty(newDest, longPropName, longValue);
					
					offset += (3+propertyNameLength+2+valueLength);
				}
				else
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): shortform property found");
					// Exactly two bytes are read as the short name, so every registered short key
					// must encode to two UTF-8 bytes for the walk to stay aligned.
					String shortName = encoding_.GetString(msgForm, offset, 2);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): shortName: " + shortName);

					int valueLength = ConvertBytesToInt(msgForm, offset+2);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): value length: " + valueLength);

					String shortValue = encoding_.GetString(msgForm, offset+4, valueLength);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): value string: " + shortValue);
					
					// An unknown short name falls back to itself as the long name.
					String longName = GetLongPropertyName(shortName);
					Object longValue = GetLongPropertyValue(longName, shortValue);

					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): longName: " + longName);
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeDestProperties(): longValue: " + longValue);

					SetDestinationProperty(newDest, longName, longValue);
					
					offset += (4+valueLength);
				}
			}
			if(tc.EntryEnabled) Tr.Exit(tc, "DecodeDestProperties()");
		}

		/// <summary>
		/// Converts the native name and value to a key/value pair through
		/// PropertyMapper.NativeToXms. It then looks for a public method named after the native
		/// name that takes exactly the value's runtime type; for example, priority with an Int32
		/// value looks for set_Priority(Int32). If that method exists it is invoked; otherwise the
		/// value is stored with SetObjectProperty under the returned key. A null converted value
		/// fails at GetType and is reported through the general catch.
		/// </summary>
		internal void SetDestinationProperty(IDestination newDest, String longName, Object longValue)
		{
			String setMethodName = null;
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "SetDestinationProperty()");
				
				DictionaryEntry xmsEntry = PropertyMapper.NativeToXms(longName, longValue, connectionType_, PropertyMapper.ObjectType.DestinationURI);
				
				Object xmsValue = xmsEntry.Value;

				Type destType = newDest.GetType();
				Type valueType = xmsValue.GetType();
			
				setMethodName = GetSetMethodName(longName);
				MethodInfo setMethod = destType.GetMethod(setMethodName, new Type[]{valueType});

				if(setMethod != null)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "SetDestinationProperty(): Setting directly using c# property: " + setMethodName);
					setMethod.Invoke(newDest, new Object[]{xmsValue});
				}
				else
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "SetDestinationProperty(): Setting as XMS prop: " + xmsEntry.Key);
					newDest.SetObjectProperty((String)xmsEntry.Key, xmsEntry.Value);
				}

			}
			catch(System.Reflection.TargetInvocationException x)
			{
				Exception underL = x.InnerException;
				
				if(tc.DebugEnabled) Tr.Debug(tc, "SetDestinationProperty(): Caught TargetInvocationException - inner exception: " + underL);

				XMSException xmse = underL as XMSException;

				if(xmse != null) //if it is an XMSException, then rethrow it rather than wrapping because its probably ok.
				{
					throw xmse;
				}

				throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362",
					new Object[]{"MsgDestEncodingUtils.SetDestinationProperty#1", setMethodName, ""}, 
					x, this, tc, "XMS_IMPL_30");
			}
			catch(Exception x)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_ERROR_CWSIA0362", null, x, this, tc, "XMS_IMPL_31");
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "SetDestinationProperty()");
			}
		}

		/// <summary>
		/// The argument must be a Destination, since DeliveryMode, Priority and TimeToLive are set
		/// on it directly. Delivery mode comes from the low nibble of byte 0: unset maps to -2, and
		/// values other than 0, 1 and 2 leave it untouched. Priority comes from the high nibble of
		/// byte 1 and is applied only when it is not 15. Returns the offset where property entries
		/// start: 2 without TTL, 10 with it.
		/// </summary>
		private int DecodeBasicInfo(Byte[] msgForm, IDestination newDest)
		{			
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "DecodeBasicInfo()");
			
		
				Byte DM = msgForm[0];
				if(tc.DebugEnabled) Tr.Debug(tc, "DecodeBasicInfo(): DM byte: " + (DM & 0x0F));

				Destination destination = (Destination)newDest;

				if((DM & 0x0F) == DM_NOT_SET)
				{
					destination.DeliveryMode = -2;
				}
				else if((DM & 0x0F) == DM_PERSISTENT)
				{
					destination.DeliveryMode = XMSC.DELIVERY_PERSISTENT;
				}
				else if((DM & 0x0F) == DM_NON_PERSISTENT)
				{
					destination.DeliveryMode = XMSC.DELIVERY_NOT_PERSISTENT;
				}

				Byte PRIORITY = msgForm[1];
				if(tc.DebugEnabled) Tr.Debug(tc, "DecodeBasicInfo(): Priority byte: " + (PRIORITY & 0xF0));

				if((PRIORITY & 0xF0) != PRIORITY_NOT_SET)
				{
					int onebyteInt = (PRIORITY & 0xF0) >> 4;

					if(onebyteInt != 15)
					{
						destination.Priority = onebyteInt;
					}
				}

				int length = 2; //this is the length of the basic information
				if((PRIORITY & 0x0F) == TTL_SET) //if TTL has been set
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "DecodeBasicInfo(): TTL has been stored in the byte[]");
					long ttlVal = 0;
					// Rebuilds the big-endian value written by GetEncodedBasicInfo. Widening a
					// byte to char is unsigned, so 0x03 and 0xE8 in the last two positions give
					// 1000.
					for(int i=0; i<8; i++)
					{
						byte a = msgForm[2+i];
						char b = (char)a;
						long mask = ((long)b << (7-i)*8);
						ttlVal |= mask;
					}
					destination.TimeToLive = ttlVal;
					length = 10;
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "DecodeBasicInfo(): next offset is " + length);
				return length;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "DecodeBasicInfo()");
			}
		}


		private String GetSetMethodName(String longName)
		{
			// Builds the CLR property-setter name; for example, timeToLive becomes set_TimeToLive.
			// An empty name throws on the index.
			return "set_" + Char.ToUpper(longName[0]) + longName.Substring(1);
		}

		/// <summary>
		/// This method is able to transform an int, no bigger than 65535, into a two byte representation
		/// </summary>
		/// <param name="length">The integer to transform</param>
		/// <returns>The representation</returns>
		protected Byte[] ConvertIntToBytes(int length)
		{
			// Big-endian: 300 gives 0x01, 0x2C. Bits above the lowest sixteen are dropped, so
			// 70000 is written as 0x11, 0x70 and reads back as 4464.
			Byte[] twoBytes = new Byte[2];
			twoBytes[0] = (Byte)((length & 0xFF00) >> 8);
			twoBytes[1] = (Byte)((length & 0x00FF));

			return twoBytes;
		}

		/// <summary>
		/// This method is able to convert a two byte length into an int no bigger than 65535
		/// It is useful when converting from the character encoded bytes, into the variable
		/// sized bytes.
		/// </summary>
		/// <param name="twoBytes">
		/// The array of encoded bytes, which contains a two byte representation of a int 
		/// no bigger than 65535 in the array position offset..offset+1
		/// </param>
		/// <param name="offset">The array position where the higher order bits exist</param>
		/// <returns>The integer represented in the two byte representation</returns>
		protected int ConvertBytesToInt(Byte[] twoBytes, int offset)
		{
			// Reads offset and offset+1 as an unsigned big-endian value, so 0x01, 0x2C gives 300.
			// The result always lies between 0 and 65535.
			int outputInt = 0;
			Byte higherByte = twoBytes[offset];
			int  high = (higherByte & 0xff); //extend to an int byte
			int  higher = high << 8;
			Byte lowerByte = twoBytes[1+offset];
			int low  = (lowerByte & 0xff); //extend to an int byte
			int lower = low;
			outputInt = higher | lower; //concatenate the values
			
			return outputInt;
		}

		/// <summary>
		/// An external user of this class will call this method, which turns the IDestination
		/// object into a byte array.
		/// </summary>
		/// <param name="dest">The IDestination object to convert to bytes.</param>
		/// <param name="fullEncode">True if the reply To header settings are required also or false if 
		/// only the one for the destination are required.</param>
		/// <returns>The full byte encoded message destination.</returns>
		public virtual Byte[] GetMessageRepresentationFromDest(IDestination dest, bool fullEncode)
		{ 
			if(tc.EntryEnabled) Tr.Entry(tc, "GetMessageRepresentationFromDest()");
			
			try
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): dest = " + dest);
				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullEncode = " + fullEncode);

				if(dest == null)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), "INTERNAL_INVALID_VALUE_CWSIA0361",
						new Object[]{"null", "IDestination"}, null, this, tc, 
						"XMS_IMPL_21");
				}

				Byte[] fullBytes = null;
				// dest must be a Destination. Entries of this dictionary are removed and renamed
				// in place in the steps below.
				IDictionary destProps = ((Destination)dest).CopyOfProperties;

				//Strip off the topicSpace - then we can encode special things - like the option to encode the default.
				destProps.Remove("topicSpace");

				// topicSpace is dropped before mapping to native names. For topics it is recreated
				// from DEST_NAME further down.
				destProps = PropertyMapper.XmsToNative(destProps, connectionType_,
					PropertyMapper.ObjectType.DestinationURI);

				destProps.Remove("forwardRP");
				destProps.Remove("reverseRP");
				
				// With fullEncode false, the name, discriminator, priority, time-to-live and
				// busName are removed before anything is written, so none of them appear in the
				// bytes.
				if(!fullEncode)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Removing reply header properties from list");
					destProps.Remove("DEST_NAME");
					destProps.Remove("DEST_DISCRIM");
					destProps.Remove("priority");
					destProps.Remove("timeToLive");
					destProps.Remove("busName");
				}

				ArrayList byteArrays = new ArrayList();

				bool isTopic = (dest is ITopic);	

				// Must run before the property loop, because it removes deliveryMode, priority and
				// timeToLive from destProps. The header is always the first array.
				Byte[] basicInfoBytes = GetEncodedBasicInfo(destProps, isTopic);
				byteArrays.Add(basicInfoBytes);
				
				// Renames native name keys to the long names registered in the tables. For a
				// topic, DEST_NAME becomes topicSpace and DEST_DISCRIM becomes topicName; for a
				// queue, DEST_NAME becomes queueName. Null values are dropped rather than renamed.
				if(isTopic)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Renaming topic specific properties");
					
					Object properties = destProps["DEST_NAME"];
					destProps.Remove("DEST_NAME");
					if(properties != null)
					{
						destProps["topicSpace"] = properties;
					}
					
					Object discrim = destProps["DEST_DISCRIM"];
					destProps.Remove("DEST_DISCRIM");
					if(discrim != null)
					{
						destProps["topicName"] = discrim;
					}
				}
				else
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Renaming queue specific properties");
					Object queueName = destProps["DEST_NAME"];
					destProps.Remove("DEST_NAME");
					if(queueName != null)
					{
						destProps["queueName"] = queueName;
					}
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Properties for encoding: " + destProps);

				IEnumerator keys = destProps.Keys.GetEnumerator();
				while(keys.MoveNext())
				{
					String longKey = (String)keys.Current;
					Object longValue = destProps[longKey];	
					Object defaultValue = GetDefaultPropertyValue(longKey);

					// A value equal to the registered default, or a null value where the default
					// is null, is left out, so the decoder never sees it. Unregistered keys have a
					// null default and are written unless their value is null.
					if((defaultValue == null && defaultValue ==
						longValue) || (defaultValue != null &&
						defaultValue.Equals(longValue)))
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): The default property value was supplied for " + longKey);
					}
					else
					{
						String propShortName = GetShortPropertyName(longKey);
						String propShortValue = GetShortPropertyValue(longKey, longValue);
		
						if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest() shortName for " + longKey + " is: " + propShortName);
						if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest() shortValue for " + longKey + " is: " + propShortValue);
				
						// GetShortPropertyName returns the long key itself when no short key is
						// registered. Since string != compares contents, this branch writes only
						// the two-byte short name.
						if(propShortName != longKey)
						{
							byteArrays.Add(encoding_.GetBytes(propShortName));
						}
						else //the dev side has given us a property we don't know - we don't normally even in getShortPropName transform.
						{
							// Long-name entry: the '*' byte, the name's UTF-8 byte length as two
							// bytes, then the name. This matches the layout DecodeDestProperties
							// expects after the marker.
							byteArrays.Add(DEFAULT_ENCODING_BYTES);
							Byte[] lengthBytes = encoding_.GetBytes(propShortName);
							int lengthInt = lengthBytes.Length;
							Byte[] lengthOfLengthBytes = ConvertIntToBytes(lengthInt);
							byteArrays.Add(lengthOfLengthBytes); //add the two bytes that hold the length of the name
							byteArrays.Add(lengthBytes);//add the byte[] that represents the text
						}	
						// Every value is preceded by its two-byte length, so a value longer than
						// 65535 bytes cannot be represented.
						Byte[] shortValueBytes = encoding_.GetBytes(propShortValue);
						int shortValueLength = shortValueBytes.Length;
						Byte[] lengthOfShortValueBytes = ConvertIntToBytes(shortValueLength);
						byteArrays.Add(lengthOfShortValueBytes);
						byteArrays.Add(shortValueBytes);
					}
				}
			
				// Concatenates the pieces in insertion order: the total size is summed first so
				// one array can be allocated, then bytes are copied across. Property entries
				// follow the dictionary's key order, which the decoder does not depend on.
				int lengthofFull = 0;
				for(int i=0; i<byteArrays.Count; i++)
				{
					lengthofFull += ((Byte[])byteArrays[i]).Length;
				}

				fullBytes = new Byte[lengthofFull]; //this is the complete byte[] encoding of the Destination and its properties

				int newArrayCount = 0;
				for(int i=0; i<byteArrays.Count; i++)
				{
					Byte[] tmpBytes = (Byte[])byteArrays[i];
					for(int j=0; j<tmpBytes.Length; j++)
					{
						fullBytes[newArrayCount++] = tmpBytes[j];
					}
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Returning the following bytes");
				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullBytes = " + fullBytes);

				return fullBytes;
			}
			catch(XMSException xmse)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "GetMessageRepresentationFromDest(): Caught exception: " + xmse);
				throw xmse;
			}
			catch(Exception x)
			{
				// Exceptions other than XMSException are recorded through FFDCFilter and then
				// rethrown.
				FFDCFilter.ProcessException(x, "IBM.XMS.Impl.MsgDestEncodingUtils.GetMessageRepresentationFromDest", "XMS_IMPL_21", this, new Object[]{dest});
				throw x;
			}
			finally
			{
				if(tc.DebugEnabled) Tr.Exit(tc, "GetMessageRepresentationFromDest()");
			}
		}

		public virtual IDestination GetDestinationFromMsgRepresentation(Byte[] msgForm)
		{
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "GetDestinationFromMsgRepresentation()");
			
				if(tc.DebugEnabled) Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): parameter bytes:");
				if(tc.DebugEnabled) Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): " + msgForm);

				if(msgForm == null)
				{
					throw XMSErrUtil.NewException(typeof(XMSException),
						"INTERNAL_INVALID_VALUE_CWSIA0361",
						new Object[]{"null", "GetDestinationFromMsgRepresentation(byte[])"}, null, this, tc, 
						"XMS_IMPL_22");
				}

				IDestination newDest = null;

				// Only the high nibble of the first byte picks the type: 0x00 creates a Queue and
				// any other value creates a Topic, both bound to this encoder's connection type.
				// The array must hold at least the two header bytes, or ten when the TTL flag is
				// set.
				if((msgForm[0] & 0xF0) == QUEUE_TYPE)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Queue type destination found.");
					newDest = new Queue(connectionType_);
				}
				else
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Topic type destination found.");
					newDest = new Topic(connectionType_);
				}

				DecodeDestProperties(msgForm, newDest); 

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): Returns: " + newDest);
				return newDest;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetDestinationFromMsgRepresentation()");
			}
		}

		/// <summary>
		/// Dispatches on the first character. A value starting with '*' is parsed by type in
		/// GetDefaultValueDecoding; anything else goes through the value mapping in
		/// LengthenValueEncoding. For example, *4 for priority gives 4, and N for readAhead gives
		/// AlwaysOn.
		/// </summary>
		public Object GetLongPropertyValue(String longPropertyName, String shortPropVal)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetLongPropertyValue()");

			try
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "GetLongPropertyValue(): longPropertyName = " + longPropertyName);
				if(tc.DebugEnabled) Tr.Debug(tc, "GetLongPropertyValue():      shortPropVal = " + shortPropVal);

				Object longPropVal = null;
				if(shortPropVal.StartsWith(DEFAULT_ENCODING_PREFIX))
				{
					longPropVal = GetDefaultValueDecoding(longPropertyName, shortPropVal);
				}
				else
				{
					longPropVal = LengthenValueEncoding(longPropertyName, shortPropVal);
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetLongPropertyValue(): Returning: " + longPropVal);

				return longPropVal;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetLongPropertyValue()");
			}
		}

		/// <summary>
		/// Returns the default passed to LoadPropertyInfo, or null when the name is not registered
		/// or was registered without a default.
		/// </summary>
		public Object GetDefaultPropertyValue(String longPropertyName)
		{
			try
			{
				if(tc.EntryEnabled) Tr.Entry(tc, "GetDefaultPropertyValue()");

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultPropertyValue(): longPropertyName = " + longPropertyName);

				Object longPropertyDefault = propertyNames_.GetDefaultFromLongKey(longPropertyName);

				if(tc.DebugEnabled) Tr.Debug(tc, "GetDefaultPropertyValue(): Returning: " + longPropertyDefault);

				return longPropertyDefault;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetDefaultPropertyValue()");
			}
		}

		/// <summary>
		/// Falls back to the long name when no short key is registered.
		/// GetMessageRepresentationFromDest relies on that equality to choose between a short-name
		/// entry and a '*' long-name entry.
		/// </summary>
		public String GetShortPropertyName(String longPropertyName)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetShortPropertyName()");
			if(tc.DebugEnabled) Tr.Debug(tc, "GetShortPropertyName(): longPropertyName = " + longPropertyName);

			String shortPropName = (String)propertyNames_.GetShortKeyFromLong(longPropertyName);
			if(shortPropName == null)
			{
				shortPropName = longPropertyName;
			}

			if(tc.DebugEnabled) Tr.Debug(tc, "GetShortPropertyName(): Returns: " + shortPropName);
			if(tc.EntryEnabled) Tr.Exit(tc, "GetShortPropertyName()");

			return shortPropName;
		}

		
		/// <summary>
		/// Tries the value mapping first and uses '*' default encoding only when
		/// ShortenValueEncoding returns null, which happens for properties with no value mapping.
		/// For example, priority 4 yields *4, and readAhead AlwaysOn yields N.
		/// </summary>
		public String GetShortPropertyValue(String longPropertyName, Object propVal)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetShortPropertyValue()");

			try
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "GetShortPropertyValue(): longPropertyName = " + longPropertyName);
				if(tc.DebugEnabled) Tr.Debug(tc, "GetShortPropertyValue():          propVal = " + propVal);

				String propValEncoded = ShortenValueEncoding(longPropertyName, propVal);
				
				if(propValEncoded == null)
				{
					propValEncoded = GetDefaultValueEncoding(longPropertyName, propVal);
				}

				if(tc.DebugEnabled) Tr.Debug(tc, "GetShortPropertyValue(): Returning: " + propValEncoded);
			
				return propValEncoded;
			}
			finally
			{
				if(tc.EntryEnabled) Tr.Exit(tc, "GetShortPropertyValue()");
			}
		}
		
		/// <summary>
		/// Reverse of GetShortPropertyName, with the same fall back to the input when nothing
		/// matches.
		/// </summary>
		public String GetLongPropertyName(String shortPropertyName)
		{
			if(tc.EntryEnabled) Tr.Entry(tc, "GetLongPropertyName()");
			if(tc.DebugEnabled) Tr.Debug(tc, "GetLongPropertyName(): shortPropertyName = " + shortPropertyName);

			String longPropName = (String)propertyNames_.GetLongKeyFromShort(shortPropertyName);
			if(longPropName == null)
			{
				longPropName = shortPropertyName;
			}

			if(tc.DebugEnabled) Tr.Debug(tc, "GetLongPropertyName(): Returns: " + longPropName);
			if(tc.EntryEnabled) Tr.Exit(tc, "GetLongPropertyName()");

			return longPropName;
		}

		/// <summary>
		/// Bi-Directional mapping.
		/// </summary>
		private class BiDirectionalMapping
		{
			/// <summary>
			/// Four parallel lists: index i in each describes one entry, so PutEntry must always
			/// add to all four. Lookups scan linearly with IndexOf, which uses Equals and returns
			/// the first match.
			/// </summary>
			private ArrayList shortKeys_;
			private ArrayList longKeys_;
			private ArrayList xmsKeys_;
			private ArrayList defaults_;

			public BiDirectionalMapping()
			{
				shortKeys_ = new ArrayList();
				longKeys_ = new ArrayList();
				xmsKeys_ = new ArrayList();
				defaults_ = new ArrayList();
			}

			public void PutEntry(Object longKey, Object shortKey, Object xmsKey, Object defaultValue)
			{
				longKeys_.Add(longKey);
				shortKeys_.Add(shortKey);
				xmsKeys_.Add(xmsKey);
				defaults_.Add(defaultValue);
			}

			public Object GetShortKeyFromLong(Object longKey)
			{
				Object key = null;
				int index = longKeys_.IndexOf(longKey);
				if(index != -1)
				{
					key = shortKeys_[index];
				}
				return key;
			}

			public Object GetLongKeyFromShort(Object shortKey)
			{
				Object key = null;
				int index = shortKeys_.IndexOf(shortKey);
				if(index != -1)
				{
					key = longKeys_[index];
				}
				return key;
			}

			public Object GetDefaultFromLongKey(Object longKey)
			{
				Object defaultValue = null;
				int index = longKeys_.IndexOf(longKey);
				if(index != -1)
				{
					defaultValue = defaults_[index];
				}
				return defaultValue;
			}

			public bool ContainsLongKey(Object longKey)
			{
				// ArrayList.Contains uses Equals, so for the ANY_STRING sentinel only that same
				// array instance matches.
				return longKeys_.Contains(longKey);
			}

			public bool ContainsShortKey(Object shortKey)
			{
				return shortKeys_.Contains(shortKey);
			}
		}

		/// <summary>
		/// Object of type BiDirectionalMapping.
		/// This hash is used to store the values the the specific properties
		/// can be set to, and their short forms.
		/// If the property contains no hash entry, it does not support the
		/// shortening or encoding of the property values.
		/// </summary>
		private IDictionary propertyValues_;

		/// <summary>
		/// Short keys are used instead of the long property names
		/// to reduce the number of bytes required for encoding.
		/// </summary>
		private BiDirectionalMapping propertyNames_;

		/// <summary>
		/// Types of the various properties, needed for conversion to default values.
		/// </summary>
		private IDictionary propertyTypes_;

		/// <summary>
		/// Strict UTF-8 encoding used for every name and value in both directions. It is created in
		/// the constructor.
		/// </summary>
		private Encoding encoding_;

		/// <summary>
		/// Passed to PropertyMapper for every name, value and type translation, and to the Queue
		/// and Topic constructors, so each instance handles exactly one connection type.
		/// </summary>
		private ConnectionType connectionType_;
	}
}
