/*
 * Holds the validators for several connection factory properties, each nested in
 * WmqConnectionFactory and built on a WmqStandardValidators base class. Each constructor registers
 * the property's names for the long and short admin domains in domainNames, and some add a
 * canonical name too. Where admin values are words, the constructor puts one shared
 * string-to-value Hashtable under both admin domains in valueToCanMappings and then calls
 * ReverseValueMappings. Validate turns a string into its canonical type, by table lookup in the
 * admin domains or by int.Parse elsewhere, and then checks the range. It returns false for values
 * it cannot read and throws XMSException for an int out of range. CrossPropertyValidate checks a
 * value against other properties read from the parent XmsPropertyContext, chiefly the connection
 * mode.
 */
using System;
using System.Collections;

using IBM.WMQ;

using IBM.XMS.Provider;
using IBM.XMS.Util;



namespace IBM.XMS.Client.WMQ
{

    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {




        #region validator classes

        /// <summary>
        /// Inner Class <code>WMQCloneSupportPropertyValidator</code>
        /// handles validation and conversion of the <code>cloneSupport</code> property.
        /// </summary>
        internal class WMQCloneSupportPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {

            /// <summary>
            /// Registers both admin names, then one Hashtable that maps DISABLED to 0 and ENABLED
            /// to 1, stored as the same instance under both admin domains. ReverseValueMappings is
            /// called last, once both domains hold the table.
            /// </summary>
            public WMQCloneSupportPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "CLONESUPP");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "CLS");
                Hashtable mappings = new Hashtable();
                // A default Hashtable compares keys with case, so "ENABLED" maps to 1, but
                // "enabled" is not found and Validate returns false for it.
                mappings["DISABLED"] = 0;
                mappings["ENABLED"] = 1;

                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        mappings);
                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        mappings);
                ReverseValueMappings();
            }


            /// <summary>
            /// Accepts a string or an int and reduces both to an int before the range check. It
            /// returns false for an unknown word, an unparsable number or any other type, including
            /// null, since null is not a string. An int other than 0 or 1 throws XMSException
            /// instead of returning false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                // Tracing is guarded by tc.EntryEnabled, so the argument array is built only when
                // entry tracing is on. Each return below logs its own exit with the result it
                // gives.
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { value, parent });
                }
                if (value is string)
                {
                    // In either admin domain the string must be a key of the table. The ADMIN
                    // entry is read even for SHORTADMIN, which gives the same result because the
                    // constructor stored one Hashtable instance under both domains.
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                            || (mapperDomain
                                    == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        Hashtable mappings = (Hashtable)
                                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (mappings.ContainsKey(value))
                        {
                            value = mappings[value];
                        }
                        else
                        {
                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 1 });
                            }
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // In any other domain the string must be a decimal integer. "1"
                            // becomes 1 and passes, "7" becomes 7 and reaches the throwing default
                            // branch, and "on" raises FormatException and yields false. A numeric
                            // string too large for an int raises OverflowException, which this
                            // catch does not handle.
                            value = int.Parse((string)value);
                        }
                        catch (FormatException nfe)
                        {
                            // The parse failure is traced only under debug. The caller learns of
                            // it through the false return, not through an exception.
                            if (WmqConnectionFactory.tc.DebugEnabled)
                            {
                                Tr.Exception(WmqConnectionFactory.tc, nfe);
                            }
                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 2 });
                            }
                            return false;
                        }
                    }
                }
                // all checks now done against integers
                if (value is int)
                {
                    // A mapped or parsed string arrives here as an int too, so passing 1 directly
                    // and passing "ENABLED" in an admin domain take the same path.
                    int intValue = (int)value;
                    // check in range
                    switch (intValue)
                    {
                        case 0:
                        case 1:
                            {
                                if (WmqConnectionFactory.tc.EntryEnabled)
                                {
                                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { true, 2 });
                                }

                                return true;
                            }
                        default:
                            {
                                // An out-of-range int is not a false return. An XMSException built
                                // from INVALID_VALUE_CWSMQ0003, with the property name and the bad
                                // value as inserts, is traced and thrown. Callers must therefore
                                // handle both a false result and an exception from this method.
                                XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003",
                      new object[] { "XMSC_WMQ_CLONE_SUPPORT",
                          intValue },
                        null, null);
                                if (WmqConnectionFactory.tc.DebugEnabled)
                                {
                                    Tr.Exception(WmqConnectionFactory.tc, xmse);
                                }

                                if (WmqConnectionFactory.tc.EntryEnabled)
                                {
                                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 3 });
                                }
                                throw xmse;
                            }
                    } //switch (intValue)

                } //if (value is int)
                // Reached only when the value is neither a string nor an int, for example a long
                // 1L or a bool. Both are rejected without an exception.
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 4 });
                }
                return false;
            }

        }




        /// <summary>
        /// Inner Class <code>WMQConnTagPropertyValidator</code>
        /// handles validation and conversion of the <code>connTag</code> property.
        /// Canonical representation for this property is array of sbytes
        /// </summary>
        internal class WMQConnTagPropertyValidator :
                WmqStandardValidators.WmqPropertyValidator
        {

            /// <summary>
            /// Registers only the two admin names and no value table. The value is kept as an
            /// sbyte[] rather than translated from words.
            /// </summary>
            public WMQConnTagPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "CONNTAG");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "CNTAG");
            }

            public override bool Validate(object value, object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { value, parent });
                }

                // Any sbyte[] passes, whatever its length and even if empty, because toCanonical
                // fixes the length later. Null and a byte[] both fail, since neither is an
                // sbyte[].
                if (value is sbyte[])
                {
                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { true, 1 });
                    }
                    return true;
                }

                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { false, 2 });
                }

                return false;
            }
            /// <summary>
            /// Always yields a 128-element tag, paired with the canonical-domain name read from
            /// domainNames. valueIn is cast without the Validate check, so a value that is not an
            /// sbyte[] fails at the cast instead of being reported as invalid.
            /// </summary>
            public virtual WmqPropertyValidatorDataType toCanonical(string keyIn, Object valueIn)
            {
                string key = (string)
                    this.domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL];
                sbyte[] returnSbyteArray = new sbyte[128];
                sbyte[] v = (sbyte[])valueIn;
                int len = v.Length;
                // With exactly 128 elements, the caller's array itself is used rather than a copy,
                // so later changes to that array show up in the canonical value.
                if (len == 128)
                { //correct length
                    returnSbyteArray = (sbyte[])valueIn; //simple case
                }
                else if (len < 128)

                {//padding case
                    // With shorter input, for example 100 elements, those 100 are copied to the
                    // front. The remaining 28 positions are filled from the start of
                    // MQC.MQCT_NONE.
                    returnSbyteArray = new sbyte[128];
                    Array.Copy(v, 0, returnSbyteArray, 0, len);
                    Array.Copy(IBM.WMQ.MQC.MQCT_NONE, 0, returnSbyteArray, len, 128 - len);
                }
                else
                {//truncate case
                    // With longer input, for example 200 elements, only the first 128 are kept and
                    // the last 72 are dropped without any error.
                    returnSbyteArray = new sbyte[128];
                    Array.Copy(v, 0, returnSbyteArray, 0, 128);
                }
                WmqPropertyValidatorDataType valOut =
                    new WmqPropertyValidatorDataType(key, returnSbyteArray);

                return valOut;
            }

        }




        /// <summary>
        /// Inner Class <code>WMQCFDescriptionPropertyValidator</code>
        /// handles validation and conversion of the <code>description</code> property.
        /// Canonical representation for this property is a string
        /// </summary>
        internal class WMQCFDescriptionPropertyValidator 
            : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Adds no domain names or mappings of its own. All validation and conversion come from
            /// WmqStringPropertyValidator.
            /// </summary>
            public WMQCFDescriptionPropertyValidator(int domain)
                : base(domain)
            {
               
            }
        }



        /// <summary>
        /// Inner Class <code>WMQDirectAuthPropertyValidator</code>
        /// handles validation and conversion of the <code>directAuth</code> property.
        /// </summary>
        internal class WMQDirectAuthPropertyValidator
                : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Built like the clone support validator: BASIC maps to 0 and CERTIFICATE to 1. One
            /// table is shared by both admin domains, and ReverseValueMappings runs once both are
            /// registered.
            /// </summary>
            public WMQDirectAuthPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "DIRECTAUTH");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "DAUTH");
                Hashtable mappings = new Hashtable();
                mappings["BASIC"] = 0;
                mappings["CERTIFICATE"] = 1;

                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        mappings);
                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        mappings);
                ReverseValueMappings();
            }


            /// <summary>
            /// Converts strings exactly as the clone support validator does, and accepts the same
            /// two ints. For example, "CERTIFICATE" in the short admin domain becomes 1 and passes.
            /// "2" in another domain becomes 2 and throws, while "certificate" in an admin domain
            /// is not a key and returns false.
            /// </summary>
            public override bool Validate(object value, object parent)
            {

                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
                }

                if (value is string)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                            || (mapperDomain
                                    == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        Hashtable mappings = (Hashtable)
                                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (mappings.ContainsKey(value))
                        {
                            value = mappings[value];
                        }
                        else
                        {
                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 1 });
                            }
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Outside the admin domains the words are not understood: "BASIC"
                            // there is not a number and gives false, while "0" is accepted.
                            value = int.Parse((string)value);
                        }
                        catch (FormatException nfe)
                        {
                            if (WmqConnectionFactory.tc.DebugEnabled)
                            {
                                Tr.Exception(WmqConnectionFactory.tc, nfe);
                            }

                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { false, 2 });
                            }

                            return false;
                        }
                    }
                }
                // all checks now done against integers
                if (value is int)
                {
                    // The range check uses an if instead of a switch, but only 0 and 1 pass, as in
                    // the other validators. The exception names the property "DirectAuth" as its
                    // insert.
                    int intValue = (int)value;
                    // check in range
                    if ((intValue != 0) && (intValue != 1))
                    {
                        // exception - out of range

                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003",
                         new object[] { "DirectAuth",
                          intValue },
                        null, null);
                        if (WmqConnectionFactory.tc.DebugEnabled)
                        {
                            Tr.Exception(WmqConnectionFactory.tc, xmse);
                        }

                        if (WmqConnectionFactory.tc.EntryEnabled)
                        {
                            Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 3 });
                        }

                        throw xmse;
                    } //out of range
                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { true, 4 });
                    }
                    return true;
                } // value is int

                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "validate(Object,Object)", new object[] { false, 5 });
                }
                return false;
            }


            /// <summary>
            /// Returns true without reading the parent, so direct auth never fails cross-property
            /// validation, whatever the other settings are.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { parent });
                }

                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { true, 2 });
                }
                return true;
            }
        }



        /// <summary>
        /// Inner Class <code>WMQFailIfQuiescePropertyValidator</code>
        /// handles validation and conversion of the <code>failIfQuiesce</code> property.
        /// </summary>
        internal class WMQFailIfQuiescePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Unlike the clone support and direct auth validators, this one also registers a
            /// canonical name. The table maps YES to 1 and NO to 0, and is shared by both admin
            /// domains.
            /// </summary>
            public WMQFailIfQuiescePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "FAILIFQUIESCE");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "FIQ");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL,
                        "failIfQuiesce");
                Hashtable mappings = new Hashtable();
                mappings["YES"] = 1;
                mappings["NO"] = 0;

                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        mappings);
                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        mappings);
                ReverseValueMappings();
            }


            /// <summary>
            /// Follows the same path as the other int validators. "YES" in an admin domain becomes
            /// 1 and passes, "yes" is not a key and returns false, and "0" in another domain
            /// passes. -1 throws an XMSException naming failIfQuiesce.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { value, parent });
                }
                //  <p>The value parameter takes one of the following values:
                //  A String, either in the Canonial domain or the admin Domains
                //   An int</p>
                if (value is string)
                {
                    if ((mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN)
                            || (mapperDomain
                                    == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN))
                    {
                        Hashtable mappings = (Hashtable)
                                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (mappings.ContainsKey(value))
                        {
                            value = mappings[value];
                        }
                        else
                        {
                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 1 });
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
                        catch (System.FormatException nfe)
                        {
                            if (WmqConnectionFactory.tc.DebugEnabled)
                            {
                                Tr.Exception(WmqConnectionFactory.tc, nfe);
                            }

                            if (WmqConnectionFactory.tc.EntryEnabled)
                            {
                                Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 2 });
                            }

                            return false;
                        }
                    }
                }


                // all checks now done against integers
                if (value is int)
                {
                    int intValue = (int)value;
                    // check in range
                    switch (intValue)
                    {
                        case 0:
                        case 1:
                            {
                                if (WmqConnectionFactory.tc.EntryEnabled)
                                {
                                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { true, 2 });
                                }

                                return true;
                            }
                        default:
                            {
                                XMSException xmse =
                                  (XMSException)
                                  XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003",
                                                              new object[] { "failIfQuiesce",
                                                       intValue },
                                                         null, null);

                                if (WmqConnectionFactory.tc.DebugEnabled)
                                {
                                    Tr.Exception(WmqConnectionFactory.tc, xmse);
                                }
                                if (WmqConnectionFactory.tc.EntryEnabled)
                                {
                                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 3 });
                                }

                                throw xmse;
                            }
                    } //switch (intValue)
                } //if (value is int)
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 4 });
                }
                return false;
            }
        }



        /// <summary>
        /// Inner Class <code>WMQHostnamePropertyValidator</code>
        /// handles validation and conversion of the <code>hostname</code> property.
        /// The canonical representation for <code>hostname</code> property is
        /// <code>XMSC_WMQ_HOST_NAME</code>.
        /// </summary>
        internal class WMQHostnamePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            /// <summary>
            /// Registers all three domain names. Checking that the value is a string is inherited
            /// from WmqStringPropertyValidator.
            /// </summary>
            public WMQHostnamePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "HOSTNAME");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "HOST");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL,
                        "XMSC_WMQ_HOST_NAME");
            }
            /// <summary>
            /// Only forwards to the virtual lower-case crossPropertyValidate, so a subclass that
            /// overrides that method changes this check as well.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                return crossPropertyValidate(parent);
            }

            /// <summary>
            /// parent must be an XmsPropertyContext, or the cast throws. The check fails only when
            /// the connection mode equals XMSC.WMQ_CM_BINDINGS and the host name is anything other
            /// than exactly "localhost". Equals compares with case, so "LOCALHOST" with bindings
            /// fails, while any host name passes with another connection mode.
            /// </summary>
            public virtual bool crossPropertyValidate(Object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { parent });
                }

                // localhost is the only valid hostname with bindings. Validates both properties at the same time
                // with hostname being the key since you can't fix both in the same time
                if (!((XmsPropertyContext)parent).GetStringProperty("XMSC_WMQ_HOST_NAME")
                               .Equals("localhost")
                    && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE")
                               == XMSC.WMQ_CM_BINDINGS)
                {

                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { false, 1 });
                    }

                    return false;
                }
                else
                {
                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { true, 2 });
                    }

                    return true;
                }
            }
        }



        /// <summary>
        /// Inner Class <code>WMQLocalAddressPropertyValidator</code>
        /// handles validation and conversion of the <code>XMSC_WMQ_LOCAL_ADDRESS</code>
        /// property.
        /// </summary>
        internal class WMQLocalAddressPropertyValidator
                : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Registers three names and no value table, so the address stays a plain string in
            /// every domain.
            /// </summary>
            public WMQLocalAddressPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "LOCALADDRESS");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "LA");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL,
                        "XMSC_WMQ_LOCAL_ADDRESS");
            }


            /// <summary>
            /// Returns true for any string, including an empty one, and for null, which is first
            /// turned into an empty string. Any other type, such as an int, returns false without
            /// an exception. The string's content is not examined.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { value, parent });
                }
                // both canonical and admin domains are represented by strings
                if (value == null)
                {
                    // Turning null into "" makes an unset address behave like an empty one, and
                    // crossPropertyValidate treats an empty address as no local address.
                    value = "";
                }

                if (value is string)
                {
                    string localAddress = (string)value;

                    try
                    {
                        if (WmqConnectionFactory.tc.EntryEnabled)
                        {
                            Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { true, 1 });
                        }
                        return true;


                    }
                    catch (Exception e)
                    {
                        if (WmqConnectionFactory.tc.DebugEnabled)
                        {
                            Tr.Exception(WmqConnectionFactory.tc, e);
                        }
                        if (WmqConnectionFactory.tc.DumpEnabled)
                        {
                            Tr.Dump(WmqConnectionFactory.tc,
                                    "FAILED validation of firewall property.", null);
                        }
                        XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003",
                                                          new Object[] { "XMSC_WMQ_LOCAL_ADDRESS",
                                                   localAddress},
                                                     null, null);
                        if (WmqConnectionFactory.tc.DebugEnabled)
                        {
                            Tr.Exception(WmqConnectionFactory.tc, xmse);
                        }
                        if (WmqConnectionFactory.tc.EntryEnabled)
                        {
                            Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 2 });
                        }
                        throw xmse;
                    }
                }
                else
                {
                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 3 });
                    }
                    return false;
                }
            }

            /// <summary>
            /// Only forwards to the virtual lower-case crossPropertyValidate, in the same way as
            /// the hostname validator.
            /// </summary>
            public override bool CrossPropertyValidate(object parent)
            {
                return crossPropertyValidate(parent);
            }

            /// <summary>
            /// Fails only when the stored local address is not empty and the connection mode is
            /// XMSC.WMQ_CM_BINDINGS. An empty address passes with any mode, and any address passes
            /// outside bindings. parent must be an XmsPropertyContext.
            /// </summary>
            public virtual bool crossPropertyValidate(Object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { parent });
                }

                // a local address cannot be used with bindings
                if (!((XmsPropertyContext)parent).GetStringProperty("XMSC_WMQ_LOCAL_ADDRESS")
                               .Equals("")
                          && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE")
                               == XMSC.WMQ_CM_BINDINGS)
                {

                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { false, 1 });
                    }

                    return false;
                }
                else
                {
                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "crossPropertyValidate(Object)", new object[] { true, 2 });
                    }

                    return true;
                }
            }
        }



        internal class WMQMapmsgNameStylePropertyValidator
                : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Here the canonical values are bools rather than ints: the table maps STANDARD to
            /// true and COMPATIBLE to false, shared by both admin domains before
            /// ReverseValueMappings runs.
            /// </summary>
            public WMQMapmsgNameStylePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "MAPNAMESTYLE");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "MNST");
                Hashtable mappings = new Hashtable();
                mappings["STANDARD"] = true;
                mappings["COMPATIBLE"] = false;

                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        mappings);
                valueToCanMappings.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        mappings);
                ReverseValueMappings();
            }


            /// <summary>
            /// Validate does not consult the table. It matches the words itself, ignoring case and
            /// whatever the domain, so "true" or "Standard" becomes true and "FALSE" or
            /// "compatible" becomes false. A bool is accepted as it is. Any other string, such as
            /// "yes", and an int such as 1 reach the false return.
            /// </summary>
            public override bool Validate(object value, object parent)
            {
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Entry(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { value, parent });
                }

                //  <p>The value parameter takes one of the following values:
                //  A bool, A String, either in the Canonial domain or the admin Domains
                //  </p>
                if (value is string)
                {
                    // Both sides are upper-cased with ToUpper before Equals, which is what makes
                    // the match ignore case.
                    if (((value != null) && (((String)value).ToUpper().Equals("true".ToUpper())))
                            || ((value != null)
                                     && (((string)value).ToUpper().Equals("standard".ToUpper()))))
                    {
                        value = true;
                    }
                    else if (((value != null)
                              && (((string)value).ToUpper().Equals("false".ToUpper()))) ||
                       ((value != null)
                        && (((string)value).ToUpper().Equals("compatible".ToUpper()))))
                    {
                        value = false;
                    }
                    // otherwise we fall through, and treat it as an unrecognized format, by sending
                    // the code down the path treating it as a bool
                }
                // Only a bool reaches true. A string that matched none of the four words above is
                // still a string here, so it is rejected.
                if (value is bool)
                {

                    if (WmqConnectionFactory.tc.EntryEnabled)
                    {
                        Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { true, 1 });
                    }

                    return true;
                }
                // if the object is an unexpected type, then we have to assume it is invalid
                if (WmqConnectionFactory.tc.EntryEnabled)
                {
                    Tr.Exit(WmqConnectionFactory.tc, "Validate(Object,Object)", new object[] { false, 2 });
                }

                return false;
            }
        }


        /// <summary>
        /// Inner Class <code>WMQMaxBufferSizePropertyValidator</code>
        /// handles validation and conversion of the maximum buffer size property.
        /// </summary>
        internal partial class WMQMaxBufferSizePropertyValidator
                : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Registers only the long and short admin names. This constructor adds no canonical
            /// name and no value table.
            /// </summary>
            public WMQMaxBufferSizePropertyValidator(int domain) :
                base(domain)
            {
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN,
                        "MAXBUFFSIZE");
                domainNames.Add(
                        WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN,
                        "MBSZ");
            }
        }  //End Class WMQMaxBufferSizePropertyValidator

        #endregion
    }
}
