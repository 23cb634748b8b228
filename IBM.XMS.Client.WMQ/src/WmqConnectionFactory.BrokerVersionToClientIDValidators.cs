/*
 * Validates connection-factory properties for a WMQ client: broker version, queue manager CCSID,
 * CCDT URL, channel, cleanup interval, cleanup level and client ID. The constructors shown
 * register each property's admin, short admin and canonical names in domainNames, and the
 * cleanup-level one also registers admin-word-to-integer mappings in valueToCanMappings. Validate
 * checks one value: it turns a string into a number, through those mappings when mapperDomain is
 * an admin domain or by parsing otherwise, then returns false for unusable input or throws
 * XMSException for an out-of-range number. CrossPropertyValidate reads other properties from the
 * parent context to check combinations. Both report entry and exit through the static trace
 * helpers below, tagging each exit with a number.
 */
namespace IBM.XMS.Client.WMQ
{
	using System;
	using System.Collections;
	using System.Resources;
	using IBM.XMS;
	using IBM.XMS.Util;

	using IBM.XMS.Admin.Objects;
	using IBM.XMS.Client.Impl;
	using WmqStandardValidators = IBM.XMS.Client.WMQ.WmqStandardValidators;
	using IBM.WMQ;
	public partial class WmqConnectionFactory : WmqPropertyContext, IBM.XMS.Provider.ProviderConnectionFactory
	{
		internal partial class WMQBrokerVersionPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Strings are turned into a number first, then judged. -1 and 1 are accepted. 0 is
			/// accepted unless the parent's TransportType is 4 or 2. Any other number throws. A
			/// value that is neither a string nor an int after conversion returns false.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				ValidatorTraceEntry("Validate(Object,Object)", new Object[] { value, parent });
				if ((value is string))
				{
					if (((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
 || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)))
					{
						// The short admin domain also reads the table stored under the admin key.
						// The mapped value replaces the string, and it is only accepted below if
						// it is an int.
						Hashtable mappings = (Hashtable)(valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN]);
						if (mappings.ContainsKey(value))
						{
							value = mappings[value];
						}
						else
						{
							ValidatorTraceExit("Validate(Object,Object)", false, 1);
							return false;
						}
					}
					else
					{
						try
						{
							value = int.Parse((String)value);
						}
						catch (FormatException f)
						{
							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, f);
							}
							ValidatorTraceExit("Validate(Object,Object)", false, 2);
							return false;
						}
					}
				}
				if ((value is int))
				{
					int brokerVersion = ((int)(value));
					if ((brokerVersion == -1))
					{
						ValidatorTraceExit("Validate(Object,Object)", true, 3);
						return true;
					}
					else
					{
						if ((brokerVersion == 0))
						{
							int transportType = ((IBM.XMS.Admin.Objects.MQConnectionFactory)(parent)).TransportType;
							// The parent must be an MQConnectionFactory here, because it is cast
							// directly to read TransportType.
							if (((transportType == 4)
 || (transportType == 2)))
							{
								XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]
								{
									brokerVersion,
									"BrokerVersion"
								}, null, null);
								if (tc.DebugEnabled)
								{
									Tr.Exception(tc, e);
								}
								ValidatorTraceExit("Validate(Object,Object)", false, 4);
								throw e;
							}
							else
							{
								ValidatorTraceExit("Validate(Object,Object)", true, 5);
								return true;
							}
						}
						else
						{
							if ((brokerVersion == 1))
							{
								ValidatorTraceExit("Validate(Object,Object)", true, 6);
								return true;
							}
							else
							{
								// For example, 5 reaches this branch and produces
								// MQXMS_EXCEPTION_BAD_VALUE with the inserts "5" and
								// "brokerVersion".
								Hashtable substitution = new Hashtable();
								substitution["XMSC_INSERT_VALUE"] = Convert.ToString(brokerVersion);
								substitution["XMSC_INSERT_NAME"] = "brokerVersion";
								XMSException e = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", substitution);
								if (tc.DebugEnabled)
								{
									Tr.Exception(tc, e);
								}
								ValidatorTraceExit("Validate(Object,Object)", false, 7);
								throw e;
							}
						}
					}
				}
				// Reached by null, by a non-int type such as a long, or by a mapped admin value
				// that is not an int.
				ValidatorTraceExit("Validate(Object,Object)", false, 8);
				return false;
			}
		}
		internal class WMQQMgrCCSIDPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			public WMQQMgrCCSIDPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CCSID");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCS");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_QMGR_CCSID);
			}
			/// <summary>
			/// A string is parsed as an int; text that does not parse returns false rather than
			/// throwing. Zero and every positive int are accepted, and a negative one throws.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				ValidatorTraceEntry("Validate(Object,Object)", new Object[] { value, parent });
				if ((value is string))
				{
					try
					{
						value = int.Parse((String)value);
					}
					catch (FormatException f)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, f);
						}
						ValidatorTraceExit("Validate(Object,Object)", false, 1);
						return false;
					}
				}
				if ((value is int))
				{
					int ccsid = ((int)(value));
					try
					{
						if ((ccsid < 0))
						{
							XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]
							{
								"CCSID",
								ccsid
							}, null, null);
							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, e);
							}
							throw (e);
						}
						ValidatorTraceExit("Validate(Object,Object)", true, 2);
						return true;
					}
					catch (XMSException e)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, e);
						}
						ValidatorTraceExit("Validate(Object,Object)", false, 3);
						throw (e);
					}
				}
				else
				{
					ValidatorTraceExit("Validate(Object,Object)", false, 4);
					return false;
				}
			}
			/// <summary>
			/// Fails only when the CCSID differs from 819 while the connection mode is bindings.
			/// For example, 1208 in bindings mode returns false, but 1208 in client mode returns
			/// true.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				ValidatorTraceEntry("CrossPropertyValidate(Object)", new Object[] { parent });
				if ((((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_QMGR_CCSID) != 819)
 && (((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == XMSC.WMQ_CM_BINDINGS))
				{
					ValidatorTraceExit("CrossPropertyValidate(Object)", false, 1);
					return false;
				}
				ValidatorTraceExit("CrossPropertyValidate(Object)", true, 2);
				return true;
			}
		}
		internal class WMQCCDTURLPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			public WMQCCDTURLPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CCDTURL");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCDT");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CCDTURL);
			}
			public override bool Validate(object value, object parent)
			{
				ValidatorTraceEntry("validate(Object,Object)", new Object[] { value, parent });
				System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
				if (((value != null)
 && (value is String)))
				{
					if ((((String)value).StartsWith("ftp://", true, ci))
 || (((String)value).StartsWith("http://", true, ci))
 || (((String)value).StartsWith("file://", true, ci)))
					{
						ValidatorTraceExit("validate(Object,Object)", true, 1);
						return true;
					}
				}
				ValidatorTraceExit("validate(Object,Object)", false, 2);
				return false;
			}
			/// <summary>
			/// A CCDT URL that is set is accepted only in client mode with the channel left as
			/// exactly "SYSTEM.DEF.SVRCONN" (ordinal string equality). When the URL is unset, this
			/// check always passes.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				ValidatorTraceEntry("crossPropertyValidate(Object)", new Object[] { parent });
				if ((((XmsPropertyContext)parent).GetObjectProperty(XMSC.WMQ_CCDTURL) != null))
				{
					if (((((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == XMSC.WMQ_CM_CLIENT)
 && (((XmsPropertyContext)parent).GetStringProperty(XMSC.WMQ_CHANNEL) == "SYSTEM.DEF.SVRCONN")))
					{
						ValidatorTraceExit("crossPropertyValidate(Object)", true, 1);
						return true;
					}
					else
					{
						ValidatorTraceExit("crossPropertyValidate(Object)", false, 2);
						return false;
					}
				}
				else
				{
					ValidatorTraceExit("crossPropertyValidate(Object)", true, 3);
					return true;
				}
			}
		}
		/// <summary>
		/// Inherits value checking from WmqChannelNamePropertyValidator and adds only the name
		/// registration and the cross-check.
		/// </summary>
		internal class WMQChannelPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqChannelNamePropertyValidator
		{
			public WMQChannelPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CHANNEL");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CHAN");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CHANNEL);
			}
			/// <summary>
			/// This mirrors the CCDT URL check. A non-default channel needs client mode and no CCDT
			/// URL, so the two checks together reject a CCDT URL combined with a non-default
			/// channel. The channel property must be non-null here, since Equals is called on it.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				ValidatorTraceEntry("CrossPropertyValidate(Object)", new Object[] { parent });
				if (!(((XmsPropertyContext)parent).GetStringProperty(XMSC.WMQ_CHANNEL).Equals("SYSTEM.DEF.SVRCONN")))
				{
					if (((((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == XMSC.WMQ_CM_CLIENT)
 && (((XmsPropertyContext)parent).GetStringProperty(XMSC.WMQ_CCDTURL) == null)))
					{
						ValidatorTraceExit("CrossPropertyValidate(Object)", true, 1);
						return true;
					}
					else
					{
						ValidatorTraceExit("CrossPropertyValidate(Object)", false, 2);
						return false;
					}
				}
				else
				{
					ValidatorTraceExit("CrossPropertyValidate(Object)", true, 3);
					return true;
				}
			}
		}
		internal class WMQCleanupIntervalPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			public WMQCleanupIntervalPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLEANUPINT");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CLINT");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CLEANUP_INTERVAL);
			}
			/// <summary>
			/// Strings are parsed as long, and ints are widened to long, so string, int and long
			/// inputs all reach the same range check. Zero and any positive value pass, and a
			/// negative one throws.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				ValidatorTraceEntry("Validate(Object,Object)", new Object[] { value, parent });
				if ((value is string))
				{
					try
					{
						value = long.Parse((String)value);
					}
					catch (FormatException f)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, f);
						}
						ValidatorTraceExit("Validate(Object,Object)", false, 1);
						return false;
					}
				}
				if ((value is int))
				{
					value = (long)((int)value);
				}
				if ((value is long))
				{
					long interval = ((long)(value));
					if ((interval < 0))
					{
						XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]
						{
							XMSC.WMQ_CLEANUP_INTERVAL,
							interval
						}, null, null);
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, e);
						}
						ValidatorTraceExit("Validate(Object,Object)", false, 3);
						throw (e);
					}
					ValidatorTraceExit("Validate(Object,Object)", true, 4);
					return true;
				}
				ValidatorTraceExit("Validate(Object,Object)", false, 5);
				return false;
			}
			/// <summary>
			/// A cleanup interval other than 3600000 is rejected when the cleanup level is 0. For
			/// example, an interval of 60000 with level 0 returns false, and with level 1 it
			/// returns true. The interval is read as an int property.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				ValidatorTraceEntry("CrossPropertyValidate(Object)", new Object[] { parent });
				if ((((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CLEANUP_INTERVAL) != 3600000)
 && (((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CLEANUP_LEVEL) == 0))
				{
					ValidatorTraceExit("CrossPropertyValidate(Object)", false, 1);
					return false;
				}
				ValidatorTraceExit("CrossPropertyValidate(Object)", true, 2);
				return true;
			}
		}
		internal class WMQCleanupLevelPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Both admin domains share one table, so "STRONG" maps to 2 whether given as the long
			/// or the short property name. ReverseValueMappings runs after both tables are added.
			/// </summary>
			public WMQCleanupLevelPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLEANUP");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CL");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CLEANUP_LEVEL);
				Hashtable adminValues = new Hashtable();
				adminValues["SAFE"] = 1;
				adminValues["ASPROP"] = -1;
				adminValues["NONE"] = 0;
				adminValues["STRONG"] = 2;
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, adminValues);
				valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, adminValues);
				ReverseValueMappings();
			}
			/// <summary>
			/// Admin-domain strings must be one of the mapped words, and an unknown word returns
			/// false. In other domains a string is parsed instead, so "3" passes but "7" throws.
			/// Levels -1 through 4 are accepted; 3 and 4 have no admin word, so they can only be
			/// given numerically.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				ValidatorTraceEntry("validate(Object,Object)", new Object[] { value, parent });
				if ((value is string))
				{
					if (((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
 || (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)))
					{
						Hashtable mappings = (Hashtable)(valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN]);
						if (mappings.ContainsKey(value))
						{
							// The cast assumes the table holds ints, which the constructor
							// guarantees.
							value = (int)mappings[value];
						}
						else
						{
							ValidatorTraceExit("Validate(Object,Object)", false, 1);
							return false;
						}
					}
					else
					{
						try
						{
							value = int.Parse((String)value);
						}
						catch (FormatException f)
						{
							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, f);
							}
							ValidatorTraceExit("validate(Object,Object)", false, 2);
							return false;
						}
					}
				}
				if ((value is int))
				{
					int level = ((int)(value));
					switch (level)
					{
						case -1:
						case 0:
						case 1:
						case 2:
						case 3:
						case 4:
							{
								ValidatorTraceExit("validate(Object,Object)", true, 3);
								return true;
							}
						default:
							{
								XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]
								{
									XMSC.WMQ_CLEANUP_LEVEL,
									level
								}, null, null);
								if (tc.DebugEnabled)
								{
									Tr.Exception(tc, e);
								}
								ValidatorTraceExit("Validate(Object,Object)", false, 4);
								throw (e);
							}
					}
				}
				ValidatorTraceExit("validate(Object,Object)", false, 5);
				return false;
			}
		}
		internal class WMQClientIDPropertyValidator : IBM.XMS.Client.WMQ.WmqStandardValidators.WmqPropertyValidator
		{
			public WMQClientIDPropertyValidator(int domain)
				: base(domain)
			{
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLIENTID");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CID");
				domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.CLIENT_ID);
			}
			/// <summary>
			/// A client ID that is set is allowed only when the connection mode is client.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				ValidatorTraceEntry("CrossPropertyValidate(Object)", new Object[] { parent });
				if ((((XmsPropertyContext)parent).GetObjectProperty(XMSC.CLIENT_ID) != null)
 && (((XmsPropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) != XMSC.WMQ_CM_CLIENT))
				{
					ValidatorTraceExit("CrossPropertyValidate(Object)", false, 1);
					return false;
				}
				ValidatorTraceExit("CrossPropertyValidate(Object)", true, 2);
				return true;
			}
			/// <summary>
			/// Accepts any string, including an empty one, and accepts null. It rejects every other
			/// type, and it writes no trace.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				if (((!(value is string))
 && (!(value == null))))
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Shared by every nested validator. It records the boolean result and the numbered exit
		/// point, and builds the array only when entry tracing is on, so there is no allocation
		/// otherwise.
		/// </summary>
		private static void ValidatorTraceExit(String method, bool retBool, int retLoc)
		{
			if (tc.EntryEnabled)
			{
				Object[] traceData = new Object[2];
				traceData[0] = retBool;
				traceData[1] = retLoc;
				Tr.Exit(tc, method, traceData);
			}
		}
		/// <summary>
		/// Counterpart to ValidatorTraceExit. It forwards the method name and arguments only when
		/// entry tracing is enabled.
		/// </summary>
		private static void ValidatorTraceEntry(String method, Object[] traceData)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, method, traceData);
			}
		}
	}
}
