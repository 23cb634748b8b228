using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Provides the WMQ XMS .NET specific extensions to the XMS .NET 
	/// ConnectionFactory class.
	/// <para/>
	/// This class also provides the set of WMQ XMS .NET specific
	/// Connection Factory property names and default values.
	/// </summary>
	public partial class WmqConnectionFactory : WmqPropertyContext, IBM.XMS.Provider.ProviderConnectionFactory, XmsPropertyContext, XmsReadablePropertyContext
	{
		#region Property Validator classes

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_WMQ_SYNCPOINT_ALL_GETS property.
		/// </summary>
		internal class WMQSyncpointAllGetsPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQSyncpointAllGetsPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQSyncpointAllGetsPropertyValidator (int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SYNCPOINTALLGETS");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SPAG");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SYNCPOINT_ALL_GETS");
				// Add the valid values for the boolean propertyies
				Hashtable valueToCanMapping = new Hashtable();
				// Admin keywords YES and NO become the booleans true and false. The same table
				// object serves both admin domains.
				valueToCanMapping["YES"] = true;
				valueToCanMapping["NO"] = false;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				// This runs after both domain tables are filled, so the reverse mapping is built
				// from the complete set of keywords.
				ReverseValueMappings();
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// target client matching property
		/// </summary>
		internal class WMQTargetClientMatchingPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQTargetClientMatchingPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQTargetClientMatchingPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TARGCLIENTMATCHING");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TCM");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "targetClient");
				// Add the valid values for the boolean propertyies
				Hashtable valueToCanMapping = new Hashtable();
				// YES and NO map to true and false for the target client matching property in both
				// admin domains.
				valueToCanMapping["YES"] = true;
				valueToCanMapping["NO"] = false;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				// This is called after the mappings are added, matching the order used by the
				// other boolean validators.
				ReverseValueMappings();
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// property XMSC.WMQ_TEMPORARY_MODEL
		/// </summary>
		internal class WMQTemporaryModelPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
		{
			/// <summary>
			/// Constructor for WMQTemporaryModelPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQTemporaryModelPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPMODEL");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TM");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_TEMPORARY_MODEL");
			}

			/// <summary>
			/// Validates that the object supplied is a valid temporary model property.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is a string containing the name of a WMQ Queue.
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				// All checking is left to the base queue-name validator. This override only adds
				// entry and exit tracing around it.
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
				bool isValid = base.Validate(value, parent);
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[]{isValid});
				return isValid;
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// property XMSC_WMQ_TEMP_TOPIC_PREFIX
		/// </summary>		
		internal class WMQTempTopicPrefixPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQTempTopicPrefixPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQTempTopicPrefixPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPTOPICPREFIX");
				// Only admin and short admin names are registered here, so this validator has no
				// canonical name entry.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TTP");
			}

			/// <summary>
			/// Validates that the object supplied is a valid tempTopicPrefix property value.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is a string containing a valid temporary topic prefix.
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				if (tc.EntryEnabled)  Tr.Entry(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
				// A non-string value, null included, returns false rather than throwing. Only a
				// string with a forbidden character raises INVALID_VALUE_CWSMQ0003.
				if (value is String)
				{
					// The pattern matches any string holding at least one '#', '+', '/', '*' or
					// '?' anywhere in it. For example "APP/" or "A*B" is rejected with an
					// exception, while "APP" or an empty string is accepted.
					System.Text.RegularExpressions.Regex tempTopicRegEx = new System.Text.RegularExpressions.Regex(@".*((#+)|(\++)|(/+)|(\*+)|(\?+)).*");
					if (tempTopicRegEx.IsMatch((String)value))
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
																									"INVALID_VALUE_CWSMQ0003",
																									new Object[]{"XMSC_WMQ_TEMP_TOPIC_PREFIX", value},
																									null,
																									null);
						if (tc.DebugEnabled)Tr.Exception(tc, invalidValueException);
						if (tc.EntryEnabled)Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[]{false,1});
						throw invalidValueException;
					}
					else
					{
						if (tc.EntryEnabled)Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[]{true,2});
						return true;
					}
				}
				else
				{
					if (tc.EntryEnabled)Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[]{false,3});
					return false;
				}
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// property XMSC_WMQ_TEMP_Q_PREFIX
		/// </summary>		
		internal class WMQTempQPrefixPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQTempQPrefixPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQTempQPrefixPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPQPREFIX");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TQP");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_TEMP_Q_PREFIX");
			}

			/// <summary>
			/// Validates that the object supplied is a valid tempQPrefix property value.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is a string containing a valid temporary q prefix.
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});

				// Null is treated as an empty prefix, and an empty prefix is accepted without
				// further checks.
				if (value == null) value = "";

				if (value is String)
				{
					String str = (String)value;
					try
					{
						// Empty strings return true here, before the length rule, so they never
						// reach the 2-character minimum.
						if ((str == null) || str.Equals(""))
						{
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[]{true,1});
							return true;
						}

						int dlen = 0;

						dlen = str.Length;

						// The length counts the trailing asterisk, so the accepted range is 2 to
						// 33 characters ending in '*'. For example "AMQ.*" (5 characters) passes,
						// "*" alone (1 character) fails on length, and "AMQ" fails because its
						// last character is not '*'. The Substring call reads just the final
						// character.
						if (dlen < 2 || dlen > 33
							|| !str.Substring(str.Length - 1, str.Length - (str.Length - 1)).Equals("*"))
						{
							String valStr = str;
							if (valStr == null)
								valStr = "<null>";

							XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
																										"INVALID_VALUE_CWSMQ0003",
																										new Object[]{"XMSC_WMQ_TEMP_Q_PREFIX", valStr},
																										null,
																										null);
							if (tc.DebugEnabled) Tr.Exception(tc, invalidValueException);
							throw invalidValueException;
						}

						if (tc.EntryEnabled) Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[]{true,2});
						return true;
					}
					catch(XMSException xe)
					{
						// The exception is traced a second time and passed on, so callers see the
						// same INVALID_VALUE_CWSMQ0003 error and not a false return.
						if (tc.DebugEnabled) Tr.Exception(tc, xe);
						if (tc.EntryEnabled) Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[]{false,3});
						throw xe;
					}
				}
				else
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[]{false,4});
					return false;
				}
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_WMQ_CONNECTION_MODE property
		/// </summary>
		internal class WMQConnectionModePropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQConnectionModePropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQConnectionModePropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CONNECTION_MODE");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TRANSPORT");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TRAN");
				// Add the valid values for the integer propertyies
				Hashtable valueToCanMapping = new Hashtable();

				// These are the integers the keywords become. BIND is 0, CLIENT is 1 and
				// BINDINGS_THEN_CLIENT is 8.
				valueToCanMapping["CLIENT"] = 1;
				valueToCanMapping["BIND"] = 0;
				valueToCanMapping["DIRECT"] = 2;
				valueToCanMapping["DIRECTHTTP"] = 4;
				valueToCanMapping["BINDINGS_THEN_CLIENT"] = 8;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				// All five keywords are reversed, including 2 and 4, which the switch below does
				// not accept.
				ReverseValueMappings(); // Reverse the name to value mapping
			}

			/// <summary>
			/// Validates that the object supplied is a valid transport type property.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is an integer, or a string holding either an
			/// admin keyword or an integer, that must denote a supported transport type
			/// (bindings, client, client reconnect or bindings then client).
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained. It is expected to
			/// be a WmqConnectionFactory as it must implement the XmsPropertyContext interface.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
				// The parent must implement XmsPropertyContext, or this cast throws
				// InvalidCastException before any value is examined.
				XmsPropertyContext ctx = (XmsPropertyContext)parent;
				if (value is Int32 || value is String)
				{
					// An Int32 is used as it stands. A string is looked up as a keyword in the
					// admin domains and parsed as a number in the canonical domain, so "1" becomes
					// 1.
					int transport;	// What is being sent in is an int
					if (value is Int32)
						transport = (int) value;
					else if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
					{	// This is a string through the admin interface, convert value to integer
						// The admin table is read for both admin domains, which is sound because
						// the constructor registers the same table under both.
						Hashtable valueToCanMapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
						// Keyword lookup is case-sensitive, so "client" is not found and the
						// method returns false without throwing.
						if (valueToCanMapping.ContainsKey((string)value))  // The value is a valid value
						{	// Retrieve the canonical value based on the given value
							transport = Convert.ToInt32(valueToCanMapping[(string)value]); // Internalize value
						}
						else	// Invalid value, abort
						{
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{false,1});
							return false;
						}
					}
					else
					{
						try	// Convert to an integer, if possible for canonical domain entries
						{
							// A non-numeric string returns false here. Only a FormatException is
							// caught at this point.
							transport = Int32.Parse((String)value);
						}
						catch (FormatException f)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, f);
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{false,2});
							return false;
						}
					}
					try
					{						// Check whether the integer is a valid Transport Type
						// Only transport values 0, 1, 5 and 8 are accepted. Any other integer
						// throws INVALID_VALUE_CWSMQ0003 instead of returning false. DIRECT (2)
						// and DIRECTHTTP (4) are mapped from keywords above but land in the
						// default branch here.
						switch (transport)
						{
							case 0:
							case 1:
							case 5:
							{
								// Only client mode (1) gets the connect options check. Bits 8 and
								// 16 are the options it tests against client mode.
								if (transport == 1)
								{
									// The options tested are this local value, so the check reads
									// no setting from the parent context.
									int connectOptions = 0;
									//  Client mode is not compatible with the NFT or JMS compliant connect options
									if ((connectOptions & 8) != 0 || (connectOptions & 16) != 0)
									{
										XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
																													"INVALID_VALUE_CWSMQ0003",
																													new Object[]{"XMSC_WMQ_CONNECT_OPTIONS", connectOptions},
																													null,
																													null);
										if (tc.DebugEnabled) Tr.Exception(tc, invalidValueException);
										throw invalidValueException;
									}

								}
								if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{true,4});

								return true;
							}
							// BINDINGS_THEN_CLIENT (8) is accepted with no connect options check.
							case 8:
							{
								if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{true,3});
								return true;
							}
							default:
							{
								XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
																											"INVALID_VALUE_CWSMQ0003",
																											new Object[]{"TransportType", transport},
																											null,
																											null);
								if (tc.DebugEnabled) Tr.Exception(tc, invalidValueException);
								throw invalidValueException;
							}
						}
					}
					catch(XMSException xe)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, xe);
						if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{false,5});
						throw xe;
					}
				}
				// Values that are neither Int32 nor string, null included, end here with false.
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[]{false,6});
				return false;
			}
		}


		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// USE_CONNECTION_POOLING property
		/// </summary>
		internal class WMQConnectionPoolingPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQConnectionPoolingPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQConnectionPoolingPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "USECONNPOOLING");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "UCP");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_USE_CONNECTION_POOLING");
				// Add the valid values for the boolean properties
				Hashtable valueToCanMapping = new Hashtable();
				// This table maps YES and NO, but the Validate override below does its own
				// case-insensitive string matching.
				valueToCanMapping["YES"] = true;
				valueToCanMapping["NO"] = false;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				ReverseValueMappings();
			}

			/// <summary>
			/// Validates that the object supplied is a valid use connection pooling boolean property value.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is a boolean.
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});

				if (value is String)
				{
					// Matching is case-insensitive on true, yes, false and no, so "Yes" and
					// "FALSE" are both accepted. Any other string stays a string and the method
					// returns false. Because the reassignment changes only the local parameter,
					// the caller's value is not converted.
					if (((string)value != null) && (((string) value).ToUpper().Equals("true".ToUpper()) || ((string) value).ToUpper().Equals("yes".ToUpper())))
						value = true;
					else if (((string)value != null) && (((string) value).ToUpper().Equals("false".ToUpper()) || ((string) value).ToUpper().Equals("no".ToUpper())))
						value = false;
				}


				// A real Boolean passed directly is accepted as it is.
				if (value is Boolean)
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new Object[]{true,1});
					return true;
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionPoolingPropertyValidator.Validate(Object,Object)", new Object[]{false,2});
				return false;
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// WMQ_WILDCARD_FORMAT property
		/// </summary>
		internal class WMQWildcardFormatPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQWildcardFormatPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQWildcardFormatPropertyValidator(int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "WILDCARDFORMAT");
				// No canonical name is registered for the wildcard format, only the admin and
				// short admin keywords.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "WCFMT");
				// Add the valid values for the integer propertyies
				Hashtable valueToCanMapping = new Hashtable();
				valueToCanMapping["CHAR_ONLY"] = 1;
				valueToCanMapping["TOPIC_ONLY"] = 0;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				ReverseValueMappings();
			}

			/// <summary>
			/// Validates that the object supplied is a valid wild card format property.
			/// </summary>
			/// <param name="value">
			/// A property value to be validated. This is an integer from 0 to 2, or a string
			/// holding an admin keyword or such an integer.
			/// </param>
			/// <param name="parent">
			/// The parent object within which the value being validated is contained.
			/// </param>
			/// <returns>true if valid, false otherwise</returns>
			public override bool Validate(Object value, Object parent)
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{value, parent});
				if (value is String)
				{
					// In the admin domains a string must be a keyword. A numeric string such as
					// "1" is therefore rejected there, although it is accepted in the canonical
					// domain.
					if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
					{	// This is a string through the admin interface, convert value to integer
						Hashtable valueToCanMapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
						if (valueToCanMapping.ContainsKey((string)value))	// The value is a valid value
						{	// Retrieve the canonical value based on the given value
							// CHAR_ONLY becomes 1 and TOPIC_ONLY becomes 0. The value is replaced
							// so the range check below handles keywords and numbers the same way.
							value = Convert.ToInt32(valueToCanMapping[(string)value]); // Internalize value
						}
						else	// Invalid value, abort
						{
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{false,1});
							return false;
						}
					}
					else
					{
						try	// Convert to an integer, if possible for canonical domain entries
						{
							// Only a FormatException is caught here. A non-numeric canonical
							// string returns false.
							value = Int32.Parse((String)value);
						}
						catch (FormatException f)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, f);
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{false,2});
							return false;
						}
					}
				}
				if (value is Int32)
				{
					int wildCardFormat = (int)value;
					// The accepted range is 0 to 2 inclusive, and 2 can only arrive as an integer
					// or a numeric canonical string. A number outside the range throws instead of
					// returning false. For example 3 throws, while "abc" in the canonical domain
					// returns false.
					if (wildCardFormat < 0 || wildCardFormat > 2)
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
							"INVALID_VALUE_CWSMQ0003",
							new Object[]{"wildcardFormat", wildCardFormat},
							null,
							null);
						if (tc.DebugEnabled)Tr.Exception(tc, invalidValueException);
						if (tc.EntryEnabled)Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{false,3});
						throw invalidValueException;
					}
					if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{true,4});
					return true;
				}
				// Other types, null included, return false.
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQWildcardFormatPropertyValidator.Validate(Object,Object)", new Object[]{false,5});
				return false;
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_CONNECTION_TYPE_NAME property
		/// </summary>
		internal class WMQConnectionTypeNamePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQConnectionTypeNamePropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQConnectionTypeNamePropertyValidator (int domain) : base (domain)
			{
				// Only a canonical name is registered, so this property cannot be set through an
				// admin keyword.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_CONNECTION_TYPE_NAME");
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_CONNECTION_TYPE property
		/// </summary>
		internal class WMQConnectionTypePropertyValidator : WmqStandardValidators.WmqIntPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQConnectionTypePropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQConnectionTypePropertyValidator (int domain) : base (domain)
			{
				// Only a canonical name is registered, and validation of the integer is left
				// entirely to the base class.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_CONNECTION_TYPE");
			}
		}
		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_PASSWORD  property
		/// </summary>
		internal class WMQPasswordPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQPasswordPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQPasswordPropertyValidator (int domain) : base (domain)
			{
				// The password is validated only as a string by the base class, with no admin
				// keyword name.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_PASSWORD");
			}
		}

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// XMSC_USERID property
		/// </summary>
		internal class WMQUserIDPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQUserIdPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQUserIDPropertyValidator (int domain) : base (domain)
			{
				// The user id is validated only as a string by the base class, with no admin
				// keyword name.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_USERID");
			}
		}
		#endregion Property Validator classes

		/// <summary>
		/// This class implements the WmqPropertyValidator interface for the
		/// ASYNC_EXCEPTIONS property.
		/// </summary>
		internal partial class WMQAsyncExceptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Constructor for WMQAsyncExceptionsPropertyValidator.
			/// </summary>
			/// <param name="domain">
			/// the type of domain employed for validating the property
			/// </param>
			public WMQAsyncExceptionsPropertyValidator (int domain) : base (domain)
			{
				// Add the valid names for the properties
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "ASYNCEXCEPTION");
				// Only the names are registered here. No keyword value table is added in this
				// constructor.
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "AEX");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_ASYNC_EXCEPTIONS");
			}
		}

	}

}
