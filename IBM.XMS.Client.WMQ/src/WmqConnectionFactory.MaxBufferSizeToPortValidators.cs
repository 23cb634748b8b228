/*
 * Checks values for several connection factory properties before they are accepted. Each nested
 * validator overrides Validate to turn a string or int or bool into a canonical form, then checks
 * its range. Constructors register the property's names per domain (admin, short admin,
 * canonical). For enumerated properties they also register a table from admin words to canonical
 * values and call ReverseValueMappings. Validate returns false for a value of the wrong type or
 * unparseable text, and throws an XMSException built from INVALID_VALUE_CWSMQ0003 when a value of
 * the right type is out of range. The domain a validator was built for (mapperDomain) decides
 * whether a string is looked up as an admin word or parsed as a number.
 */
using System;
using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;

namespace IBM.XMS.Client.WMQ
{
    public partial class WmqConnectionFactory : WmqPropertyContext, IBM.XMS.Provider.ProviderConnectionFactory
    {

        //****** Validators which will be used with new FNgen mechanism
        // getters/setters for the properties will be in WmqConnectionFactory
        // base class is WmqPropertyValidator from WmqStandardValidators
        // Any "static" validators like "WMQPersistencePropertyValidator"
        // only have one domain/name and these getters/setters can be a bit
        // simpler. Validators with more domains/names have getters/setters
        // that are still using "old" style c.validateProperty() code.
      #region properties
        //Will just have a getter as this is a read/ only property
        internal partial class WMQMaxBufferSizePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Accepts an int or numeric string that is zero or greater. For example, "4096" parses
            /// to 4096 and returns true, "-1" parses and then throws, and "abc" returns false. Null
            /// or a long also returns false, since neither the string nor the int test matches.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)", value, parent);
                // The parsed int replaces only the local parameter, so the caller learns just the
                // bool result, not the converted value.
                if (value is String)
                {
                    // Only FormatException is handled, so text that is not a number makes the
                    // validator return false rather than throw.
                    try
                    {
                        //Will throw exception for non-integer
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        //ignore
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)",false,1);
                        return false;
                    }
                }

                if (value is int)
                {
                    int intValue = (int)value;
                    // Zero passes; a negative size is reported by exception rather than by a false
                    // return.
                    if (intValue < 0)
                    {
                        // The exception inserts are the canonical property name and the offending
                        // value.
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_MAX_BUFFER_SIZE", intValue});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)",false,2);
                        throw e;
                    }
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)",true,3);
                    return true;
				}
				// Reached for any other type, including null, long or double.
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQMaxBufferSizePropertyValidator.Validate(Object,Object)",false,4);
                return false;
            }

        } //end WMQMaxBufferSizePropertyValidator

        //Has getters/setters (WMQMessageSelectionPropertyValidator), int only
        internal class WMQMessageSelectionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// The same Hashtable object is stored under both admin domains, which lets Validate
            /// read the ADMIN entry whichever admin domain is in use.
            /// </summary>
            public WMQMessageSelectionPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGSELECTION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MSEL");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_MESSAGE_SELECTION");

                //set up map between admin values to canonical values
                //note CLIENT=0, BROKER=1
                Hashtable msgselMaps = new Hashtable();
                // CLIENT maps to 0 and BROKER to 1; these are the only ints Validate accepts.
                msgselMaps["CLIENT"] = 0;
                msgselMaps["BROKER"] = 1;
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, msgselMaps);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, msgselMaps);

                //Set up map between canonical values and admin values - used to display props
                ReverseValueMappings();
            }


            /// <summary>
            /// Converts a string to an int by domain, then accepts only 0 or 1. In an admin domain
            /// "BROKER" becomes 1 and returns true, while "NONE" returns false. In the canonical
            /// domain "1" parses and returns true, while "5" parses and then throws.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", value, parent);
				Hashtable valueMap;
                
                if (value is String)
                {
                    // Only the admin and short admin domains take words; every other domain takes
                    // numeric text.
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
						// Reads the ADMIN table even in the short admin domain, which works
						// because the constructor stored one table under both keys. Hashtable
						// lookup uses case-sensitive string equality, so "client" is not found.
						valueMap = (Hashtable) valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
						if (valueMap.ContainsKey(value))
                        {
							value = valueMap[value];
						} else {
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)",false,1);
							return false;
						}
                    }
                    else
                    {
                        try
                        {
                            //Will throw exception for non-integer
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            //ignore
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)",false,2);
                            return false;
                        }
                    }
                }
                // An int passed directly skips the table in every domain.
                if (value is int)
                {
                    int intValue = (int) value ;
                    // Any int other than 0 or 1 throws, so numbers are checked strictly while
                    // unmapped words only return false.
                    switch (intValue)
	                {
                        //CLIENT, BROKER
                        case 0:
                        case 1:

				            if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)",true,3);
			                return true;
                        default:
                        {
                            XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_MESSAGE_SELECTION", intValue});
	                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)",false,4);
                    		    throw e;
                            }
                    } //end switch
				} //end is int

				// Reached for types other than string and int, such as null or a bool.
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)",false,4);
                return false;
            } //End WMQMessageSelectionPropertyValidator.Validate()

        } //End WMQMessageSelectionPropertyValidator


        //Has getters/setters (WMQConnectionOptionsPropertyValidator), int only
        internal class WMQConnectionOptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Unlike most validators here, no canonical name is registered, only the two admin
            /// names.
            /// </summary>
            public WMQConnectionOptionsPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CONNOPT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CNOPT");

                //set up map between admin values to canonical values
                Hashtable conmaps = new Hashtable();
                //connection - not listed as a valid option for the factory, but supply anyway
                conmaps["STANDARD"]                =
                    0;
                // Each word maps to a single bit, and STANDARD maps to 0. A word therefore always
                // yields one option, so combinations can be given only as an int or numeric text.
                // Bits 1, 256 and 512 are connect options and 2, 4, 8 and 16 are batching options,
                // and Validate's checks rely on exactly these values.
                conmaps["SHARED"]             =
                    256;
                conmaps["ISOLATED"]           =
                    512;
                conmaps["FASTPATH"]               =
                    1;
                //messagebatching
                conmaps["SERIALQM"]           =
                    2;
                conmaps["SERIALQSG"]          =
                    4;
                conmaps["RESTRICTQM"]         =
                    8;
                conmaps["RESTRICTQSG"]        =
                    16;

                // The same table is stored for both admin domains, since Validate reads only the
                // ADMIN entry.
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, conmaps);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, conmaps);

                //Set up map between canonical values and admin values - used to display props
                ReverseValueMappings();
            }



            /// <summary>
            /// Turns the input into an int, then runs three bit checks in order, each failing by
            /// exception. For example, 258 (SHARED 256 + SERIALQM 2) passes, 10 (2 + 8) fails the
            /// batching check, 257 (256 + 1) fails the connect check, and 32 fails the mask check.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                int intValue;
                // i serves first as a counter of set bits and later as the masked leftover value.
                int i = 0;

                if (tc.EntryEnabled) Tr.Entry(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)", value, parent);

                // Any other type, null included, falls through to the final false return.
                if (value is int ||
                    value is string)
                {
                    // An int is taken as is in every domain.
                    if(value is int)
                    {
                      intValue = (int)value;
                    }
                    else if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                             mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
						// Reads the ADMIN table for both admin domains, relying on the constructor
						// storing one Hashtable under both keys; the match is exact-case.
						Hashtable valueMap = (Hashtable) valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
						if (valueMap.ContainsKey(value))
                        {
							// The cast holds because every value the constructor stores in this
							// table is an int.
							intValue = (int) valueMap[value];
						}
						else
                        {
							if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,1);
							return false;
						}
                    }
                    else
                    {
                        // Outside the admin domains the string must be a decimal number;
                        // non-numeric text returns false instead of throwing.
                        try
                        {
                            //Will throw exception for non-integer
                            intValue = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            //ignore
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,2);
                            return false;
                        }
                    }
                 
                    //-Check for mutual exclusivity
                    //--Is the message batching option set?
                    i = 0;
                    // Counts how many batching bits are set: SERIALQM 2, SERIALQSG 4, RESTRICTQM 8
                    // and RESTRICTQSG 16. More than one is rejected; for example, 6 (2 + 4) gives
                    // a count of 2.
                    if ((intValue & 8) != 0) i++;
                    if ((intValue & 16) != 0) i++;
                    if ((intValue & 2) != 0) i++;
                    if ((intValue & 4) != 0) i++;
                    if (i > 1)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"ProviderConnection options", intValue});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,3);
                        throw e;
                    }

                    //--Is the connect options set more than once?
                    i = 0;
                    // The same at-most-one rule applies to the connect options FASTPATH 1,
                    // ISOLATED 512 and SHARED 256. STANDARD is 0, so it sets no bit and never
                    // counts.
                    if ((intValue & 1) != 0) i++;
                    if ((intValue & 512) != 0) i++;
                    if ((intValue & 256) != 0) i++;
                    if (i > 1)
                    {
                        // This exception passes its inserts as a named Hashtable, whereas the
                        // other two checks pass a positional array of name and value.
                        Hashtable Inserts = new Hashtable();
                        Inserts["XMSC_INSERT_VALUE"]   = Convert.ToString(intValue);
                        Inserts["XMSC_INSERT_NAME"]    = "ProviderConnection options";
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new object[]{Inserts});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,4);
                        throw e;
                    }

                    // Do we have an invalid options value?
                    i = intValue;
                    // 799 is the OR of every known bit (512+256+16+8+4+2+1), so anything left
                    // after masking is an unknown bit. For example, 1056 (1024 + 32) stays 1056
                    // and throws, while 514 (512 + 2) masks to 0 and passes.
                    i = i & ~799;

                    if (i > 0)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"ProviderConnection options", intValue});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,5);
                        throw e;
                    }

                    // Reached only when all three checks pass; 0 (STANDARD) passes them all.
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",true,6);
                    return true;

				}

				// Reached when the value is neither an int nor a string.
				if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionOptionsPropertyValidator.Validate(Object,Object)",false,7);
                return false;
            }// End WMQConnectionOptionsPropertyValidator.Validate()

        }//End WMQConnectionOptionsPropertyValidator


        // Has getters/setters (WMQMsgBatchSizePropertyValidator)
        internal class WMQMsgBatchSizePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Only names are registered, so with no value table every string, in any domain, goes
            /// through numeric parsing.
            /// </summary>
            public WMQMsgBatchSizePropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGBATCHSZ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MBS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_MSG_BATCH_SIZE");
            }

            /// <summary>
            /// Follows the same rules as the maximum buffer size check: an int or numeric text of
            /// zero or more. "0" returns true, "-5" throws and "ten" returns false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", value, parent);

                if (value is String)
                {
                    try
                    {
                        //Will throw exception for non-integer
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        //ignore
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)",false,1);
                        return false;
                    }
                }

                if (value is int)
                {
                    int intValue = (int)value;
                    // Zero is allowed and only negatives are rejected. The exception names
                    // "MsgBatchSize" rather than the canonical name.
                    if (intValue < 0)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"MsgBatchSize", intValue});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)",false,2);
                        throw e;
                    }
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)",true,3);
                    return true;
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)",false,4);
                return false;
            } //end WMQMsgBatchSizePropertyValidator.Validate()

        } // End WMQMsgBatchSizePropertyValidator


        // Has getters/setters (WMQPollingIntervalPropertyValidator)
        internal class WMQPollingIntervalPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// No value table is registered, so strings are only ever parsed as numbers.
            /// </summary>
            public WMQPollingIntervalPropertyValidator(int domain) : base(domain)
            {
                //The same as ConsumerFactory no-inbound-poll (different values 0 vs 1)
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "POLLINGINT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PINT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_POLLING_INTERVAL");
			}

            /// <summary>
            /// Accepts any non-negative int or numeric string. For example, "5000" returns true and
            /// "-1" throws, while "" fails parsing and returns false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", value, parent);
                if (value is String)
                {
                    try
                    {
                        //Will throw exception for non-integer
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        //ignore
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)",false,1);
                        return false;
                    }
                }

                if (value is int)
                {
                    int intValue = (int)value;
                    // A negative interval throws, while zero is accepted.
                    if (intValue < 0)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{"XMSC_WMQ_POLLING_INTERVAL", intValue});
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)",false,2);
                        throw e;
                    }
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)",true,3);
                    return true;
				}

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)",false,4);
                return false;
            } //end WMQPollingIntervalPropertyValidator.Validate()

        } //End WMQPollingIntervalPropertyValidator


        //Has getters/setters (WMQOptPubPropertyValidator)
        internal class WMQOptPubPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Maps YES and NO to true and false for both admin domains using one shared table,
            /// then builds the reverse table.
            /// </summary>
            public WMQOptPubPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "OPTIMISTICPUBLICATION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "OPTPUB");

                //set up map between admin values to canonical values
                Hashtable optpubMaps = new Hashtable();
                optpubMaps["YES"] = true;
                optpubMaps["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, optpubMaps);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, optpubMaps);

                //Set up map between canonical values and admin values - used to display props
                ReverseValueMappings();

            }

            /// <summary>
            /// Recognizes true, yes, false and no in any letter case, and accepts any bool. For
            /// example, "Yes" becomes true and returns true, while "maybe" stays a string and
            /// returns false. The constructor's table is not consulted here.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)", value, parent);
                if (value is String)
                {
                    // Both sides are upper-cased, so the comparison ignores case.
                    if (((String)value).ToUpper().Equals("true".ToUpper()) ||
                        ((String)value).ToUpper().Equals("yes".ToUpper()))
                    {
                        value = true;
                    }
                    else if (((String)value).ToUpper().Equals("false".ToUpper()) ||
                        ((String)value).ToUpper().Equals("no".ToUpper()))
                    {
                        value = false;
                    }
                }

                // Only a bool passes; unrecognized strings, ints such as 1, and null all return
                // false. This validator never throws.
                if (value is bool)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)",true,1);
                    return true;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQOptPubPropertyValidator.Validate(Object,Object)",false,2);
                return false;
            }

        } // End WMQOptPubPropertyValidator


        // Has Getters/Setters (WMQOutNotifyPropertyValidator)
        internal class WMQOutNotifyPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Uses the same arrangement as the optimistic publication validator: YES and NO map to
            /// true and false, with one table under both admin domains.
            /// </summary>
            public WMQOutNotifyPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "OUTCOMENOTIFICATION");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "NOTIFY");

                //set up map between admin values to canonical values
                Hashtable notifyMaps = new Hashtable();
                notifyMaps["YES"] = true;
                notifyMaps["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, notifyMaps);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, notifyMaps);

                //Set up map between canonical values and admin values - used to display props
                ReverseValueMappings();
            }


            /// <summary>
            /// Follows the same rules: true, yes, false or no in any case, or any bool, returns
            /// true. Everything else returns false, and nothing is thrown.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)", value, parent);
                if (value is String)
                {
                    if (((String)value).ToUpper().Equals("true".ToUpper()) ||
                        ((String)value).ToUpper().Equals("yes".ToUpper()))
                    {
                        value = true;
                    }
                    else if (((String)value).ToUpper().Equals("false".ToUpper()) ||
                        ((String)value).ToUpper().Equals("no".ToUpper()))
                    {
                        value = false;
                    }
                }

                if (value is bool)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)",true,1);
                    return true;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQOutNotifyPropertyValidator.Validate(Object,Object)",false,2);
                return false;
            }

        } // End WMQOutNotifyPropertyValidator


        //Has getters/setters (WMQPortNumberPropertyValidator)
        internal partial class WMQPortPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Only names are registered, using the same word for both admin domains and no value
            /// table.
            /// </summary>
            public WMQPortPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PORT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PORT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_PORT");
            }
        } // End WMQPortPropertyValidator  (another simple one)

      #endregion public properties

    } //End package WmqConnectionFactory
} //end namespace IBM.XMS.Client.WMQ
