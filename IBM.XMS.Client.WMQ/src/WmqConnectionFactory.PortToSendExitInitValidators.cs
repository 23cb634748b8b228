/*
 * Checks values for message queue connection factory properties. Each validator class registers
 * its admin name, short admin name and, for most, a canonical XMSC_ name under domain keys in the
 * inherited domainNames table. Validators that override Validate take a boxed int or a string, and
 * turn strings into ints with int.Parse or a keyword table. A value of the wrong type or that
 * cannot be parsed returns false. A value that parses but is out of range throws an XMSException
 * built from INVALID_VALUE_CWSMQ0003 with the property name and value. Classes that only set names
 * leave validation to their base class.
 */
using IBM.XMS.Client.Impl;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using System;
using System.Collections;

namespace IBM.XMS.Client.WMQ
{
	public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory, XmsPropertyContext, XmsReadablePropertyContext
	{
		internal partial class WMQPortPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Port check: it returns false for a value it cannot read as an int and throws for a
			/// negative one. Each exit path passes a distinct exit-point number (1 to 4) to
			/// Tr.Exit, so a trace shows which branch was taken.
			/// </summary>
			public override bool Validate(object value, object parent)
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "WMQPortPropertyValidator.Validate(Object,Object)", value, parent);
				}
				// A null value or any type other than int or string, such as a long, skips this
				// block and returns false at exit point 4.
				if (value is int || value is string)
				{
					int n;
					if (value is int)
					{
						n = (int)value;
					}
					else
					{
						try
						{
							// int.Parse's default style allows surrounding whitespace and a
							// leading sign, so " 1414 " gives 1414 and "-1" gives -1, which then
							// throws below. Only FormatException is caught, so "99999999999"
							// raises OverflowException out of Validate.
							n = int.Parse((string)value);
						}
						catch (System.FormatException ex)
						{
							if (tc.DebugEnabled)
							{
								Tr.Exception(tc, ex);
							}
							if (tc.EntryEnabled)
							{
								Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", false, 1);
							}
							// A string that is not a number returns false, while a number that is
							// out of range throws. Callers can therefore tell "not a port" apart
							// from "bad port".
							return false;
						}
					}
					// Zero passes. No upper bound is checked here, so 70000 returns true.
					if (n < 0)
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]
						{
							"XMSC_WMQ_PORT",
							n
						});
						if (tc.EntryEnabled)
						{
							Tr.Exception(tc, invalidValueException);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", false, 2);
						}
						throw invalidValueException;
					}
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", true, 3);
					}
					return true;
				}
				else
				{
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", false, 4);
					}
					return false;
				}
			}
			/// <summary>
			/// Runs against the whole property context instead of a single value. It reads both the
			/// port and the connection mode from the parent, so parent must implement
			/// XmsReadablePropertyContext or the cast throws.
			/// </summary>
			public override bool CrossPropertyValidate(object parent)
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", parent);
				}
				// Fails only when the port is neither 1414 nor 1506 and the mode is bindings. For
				// example, port 1415 in bindings mode returns false, port 1415 in any other mode
				// returns true, and port 1414 in bindings mode returns true.
				if (((XmsReadablePropertyContext)parent).GetIntProperty("XMSC_WMQ_PORT") != 1414 && ((XmsReadablePropertyContext)parent).GetIntProperty("XMSC_WMQ_PORT") != 1506 && ((XmsReadablePropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
				{
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", false, 1);
					}
					return false;
				}
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", true, 2);
				}
				return true;
			}
		}
		/// <summary>
		/// Accepts a process duration as the int 0 or 1. In the admin and short-admin domains it
		/// also accepts the keywords UNKNOWN, DEFAULT and SHORT.
		/// </summary>
		internal class WMQProcessDurationPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			public WMQProcessDurationPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PROCESSDURATION");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PROCDUR");
				// Keyword-to-int table. UNKNOWN and DEFAULT both map to 0 and SHORT maps to 1.
				// Hashtable's default comparer is case-sensitive, so "short" is not found and
				// Validate returns false.
				Hashtable valueToCanMapping = new Hashtable
				{

					{
						"UNKNOWN",
						0
					},

					{
						"SHORT",
						1
					},

					{
						"DEFAULT",
						0
					}
				};
				this.valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				// The same Hashtable instance is stored under both domains, so a change to one
				// domain's table shows in the other.
				this.valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				// Called last, after both value mappings are registered, so it runs on the
				// complete tables.
				this.ReverseValueMappings();
			}
			public override bool Validate(object value, object parent)
			{
				if (WmqConnectionFactory.tc.EntryEnabled)
				{
					Tr.Entry(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", value, parent);
				}
				if (value is string)
				{
					// In the admin domains a string must be a keyword: "1" is not a key there and
					// returns false at exit point 1. In every other domain the string is parsed as
					// digits instead, so "1" becomes 1.
					if (this.mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN || this.mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
					{
						// Always reads the ADMIN entry, even when the domain is SHORTADMIN. This
						// works only because the constructor stored the same table under both
						// keys.
						Hashtable valueToCanMapping = (Hashtable)this.valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
						if (valueToCanMapping.ContainsKey(value))
						{
							// The table values are boxed ints, so the cast succeeds and value then
							// goes through the same int range check as a direct int.
							value = (int)valueToCanMapping[value];
						}
						else
						{
							if (WmqConnectionFactory.tc.EntryEnabled)
							{
								Tr.Exit(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", false, 1);
							}
							return false;
						}
					}
					else
					{
						try
						{
							value = int.Parse((string)value);
						}
						catch (System.FormatException ex)
						{
							if (WmqConnectionFactory.tc.DebugEnabled)
							{
								Tr.Exception(WmqConnectionFactory.tc, ex);
							}
							if (WmqConnectionFactory.tc.EntryEnabled)
							{
								Tr.Exit(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", false, 2);
							}
							return false;
						}
					}
				}
				// Reached for a direct int in any domain, or for a string that was converted
				// above. Anything else, including null, returns false at exit point 5.
				if (value is int)
				{
					int duration = (int)value;
					switch (duration)
					{
					// Only 0 and 1 are valid. Both keywords and numeric strings end up as one of
					// these two.
					case 0:
					case 1:
						if (WmqConnectionFactory.tc.EntryEnabled)
						{
							Tr.Exit(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", true, 3);
						}
						return true;
					// Any other int, for example 2 or -1, is dumped to the trace and then raises
					// INVALID_VALUE_CWSMQ0003 with the rejected number.
					default:
					{
						if (WmqConnectionFactory.tc.DumpEnabled)
						{
							Tr.Dump(WmqConnectionFactory.tc, "invalid parameter specified. Not setting", value);
						}
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]
						{
							"XMSC_WMQ_PROCESS_DURATION",
							duration
						});
						if (WmqConnectionFactory.tc.DebugEnabled)
						{
							Tr.Exception(WmqConnectionFactory.tc, invalidValueException);
						}
						if (WmqConnectionFactory.tc.EntryEnabled)
						{
							Tr.Exit(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", false, 4);
						}
						throw invalidValueException;
					}
					}
				}
				else
				{
					if (WmqConnectionFactory.tc.EntryEnabled)
					{
						Tr.Exit(WmqConnectionFactory.tc, "WMQProcessDurationPropertyValidator.Validate(Object,Object)", false, 5);
					}
					return false;
				}
			}
		}
		/// <summary>
		/// Checks the publish acknowledgement interval. A string is parsed to an int first, then
		/// zero and positive values pass.
		/// </summary>
		internal class WMQPubAckIntervalPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			public WMQPubAckIntervalPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PUBACKINT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PAI");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_PUB_ACK_INTERVAL");
			}
			public override bool Validate(object value, object parent)
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", value, parent);
				}
				if (value is string)
				{
					try
					{
						// Only FormatException is caught. An out-of-range numeric string such as
						// "3000000000" throws OverflowException to the caller.
						value = int.Parse((string)value);
					}
					catch (System.FormatException ex)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, ex);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", false, 1);
						}
						return false;
					}
				}
				if (value is int)
				{
					// Example: 0 and 50 return true, while -1 and -7 both throw.
					int interval = (int)value;
					// The -1 test is redundant with interval < 0 for the range it guards; the effect is
					// that every negative number, -1 included, throws.
					if (interval != -1 && interval < 0)
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]
						{
							"XMSC_WMQ_PUB_ACK_INTERVAL",
							interval
						});
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, invalidValueException);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", false, 2);
						}
						throw invalidValueException;
					}
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", true, 3);
					}
					return true;
				}
				else
				{
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", false, 4);
					}
					return false;
				}
			}
		}
		/// <summary>
		/// Sets only the three queue manager names. Validation of the value comes from
		/// WmqQueueNamePropertyValidator because nothing is overridden here.
		/// </summary>
		internal class WMQQueueManagerPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
		{
			public WMQQueueManagerPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "QMANAGER");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "QMGR");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_QUEUE_MANAGER");
			}
		}
		/// <summary>
		/// Sets the receive exit names only. The value is checked by the inherited string
		/// validator.
		/// </summary>
		internal class WMQReceiveExitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQReceiveExitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCX");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RECEIVE_EXIT");
			}
		}
		/// <summary>
		/// Sets the receive exit init names only. The value is checked by the inherited string
		/// validator.
		/// </summary>
		internal class WMQReceiveExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQReceiveExitInitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXITINIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCXI");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RECEIVE_EXIT_INIT");
			}
		}
		/// <summary>
		/// Checks a rescan interval in the same way as the other non-negative integer validators.
		/// Validate is overridden, so the inherited queue-name Validate is not used for this
		/// property.
		/// </summary>
		internal class WMQRescanIntervalPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
		{
			public WMQRescanIntervalPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RESCANINT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RINT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_RESCAN_INTERVAL");
			}
			public override bool Validate(object value, object parent)
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", value, parent);
				}
				if (value is string)
				{
					try
					{
						// " 30 " parses to 30 and is accepted, "abc" returns false at exit point
						// 1, and an out-of-range number escapes as OverflowException.
						value = int.Parse((string)value);
					}
					catch (System.FormatException ex)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, ex);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", false, 1);
						}
						return false;
					}
				}
				if (value is int)
				{
					int interval = (int)value;
					// Zero is allowed and there is no upper bound. For example, "-30" parses to
					// -30 and throws with XMSC_WMQ_RESCAN_INTERVAL.
					if (interval < 0)
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]
						{
							"XMSC_WMQ_RESCAN_INTERVAL",
							interval
						});
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, invalidValueException);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", false, 2);
						}
						throw invalidValueException;
					}
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", true, 3);
					}
					return true;
				}
				else
				{
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", false, 4);
					}
					return false;
				}
			}
		}
		/// <summary>
		/// Sets the security exit names only. The value is checked by the inherited string
		/// validator.
		/// </summary>
		internal class WMQSecurityExitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQSecurityExitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCX");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SECURITY_EXIT");
			}
		}
		/// <summary>
		/// Sets the security exit init names only. The value is checked by the inherited string
		/// validator.
		/// </summary>
		internal class WMQSecurityExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQSecurityExitInitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXITINIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCXI");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SECURITY_EXIT_INIT");
			}
		}
		/// <summary>
		/// Checks the send check count as a non-negative int. The constructor registers an admin
		/// and a short admin name but no canonical name.
		/// </summary>
		internal class WMQSendCheckCountPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			public WMQSendCheckCountPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDCHECKCOUNT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCC");
			}
			public override bool Validate(object value, object parent)
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", value, parent);
				}
				if (value is string)
				{
					try
					{
						value = int.Parse((string)value);
					}
					catch (System.FormatException ex)
					{
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, ex);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", false, 1);
						}
						return false;
					}
				}
				if (value is int)
				{
					int count = (int)value;
					// Example: 0 and 20 return true, while -1 throws with
					// XMSC_WMQ_SEND_CHECK_COUNT and the rejected count.
					if (count < 0)
					{
						XMSException invalidValueException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]
						{
							"XMSC_WMQ_SEND_CHECK_COUNT",
							count
						});
						if (tc.DebugEnabled)
						{
							Tr.Exception(tc, invalidValueException);
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", false, 2);
						}
						throw invalidValueException;
					}
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", true, 3);
					}
					return true;
				}
				else
				{
					if (tc.EntryEnabled)
					{
						Tr.Exit(tc, "WMQSendCheckCountPropertyValidator.Validate(Object,Object)", false, 4);
					}
					return false;
				}
			}
		}
		/// <summary>
		/// Sets the send exit names only. The value is checked by the inherited string validator.
		/// </summary>
		internal class WMQSendExitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQSendExitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDX");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SEND_EXIT");
			}
		}
		/// <summary>
		/// Sets the send exit init names only. The value is checked by the inherited string
		/// validator.
		/// </summary>
		internal class WMQSendExitInitPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
		{
			public WMQSendExitInitPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXITINIT");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDXI");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SEND_EXIT_INIT");
			}
		}
		internal partial class WMQShareConvAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
		{
			/// <summary>
			/// Registers the admin and short admin names for the shared-conversation setting.
			/// </summary>
			public WMQShareConvAllowedPropertyValidator(int domain) : base(domain)
			{
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SHARECONVALLOWED");
				this.domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCALD");
				// The keyword table starts empty and one instance is shared by both domains, so
				// any keyword added later applies to both.
				Hashtable valueToCanMapping = new Hashtable();
				this.valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
				this.valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);
				// As in the process duration validator, this is called only after both domains'
				// tables are in place.
				this.ReverseValueMappings();
			}
		}
	}
}
