/*
 * Property validators for a WebSphere MQ connection factory each handle one setting. The
 * constructors register the setting's name for the admin, short admin and canonical domains, and
 * some also register a table that maps admin words to canonical values. Validate checks one
 * candidate value: it first turns strings into Booleans or ints, then range-checks ints, returning
 * false for values it cannot read and throwing XMSException for readable values out of range.
 * CrossPropertyValidate checks one setting against others on the parent property context, such as
 * the connection mode or whether a cipher suite is set.
 */
using System;
using System.Collections;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS;

namespace IBM.XMS.Client.WMQ
{
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {
        internal partial class WMQShareConvAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Validate turns a string into an int before testing it, so "1", an admin word and a
            /// boxed 1 all meet the same check. Only 0 and 1 are accepted. Null and any object that
            /// is neither a string nor an int fall through to the final false.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                // The trace calls sit inside the enabled checks, so the argument arrays are only
                // allocated when tracing is on.
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQShareConvAllowedPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // mapperDomain decides how a string is read. Admin and short admin values go
                    // through the lookup table, while every other domain must supply a decimal
                    // number.
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        // Both admin domains read the table stored under the admin key. A string
                        // missing from that table ends validation with false rather than an
                        // exception.
                        Hashtable valueToCanMapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (valueToCanMapping.ContainsKey(value))
                            value = (int)valueToCanMapping[value];
                        else
                        {
                            // Each exit trace records the result together with a distinct number,
                            // so a trace shows which return path ended the call.
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Text such as "abc" raises FormatException, which is caught below.
                            // Digits beyond the int range raise OverflowException, which is not
                            // caught here and reaches the caller.
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, e);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 2 });
                            return false;
                        }
                    }
                }

                if (value is int)
                {
                    int v = (int)value;

                    // A parsed or passed value of 2 or -1 builds an XMSException naming the
                    // property and the value, traces it and throws it. Unreadable text only
                    // returns false, but a readable number out of range throws.
                    if (v < 0 || v > 1)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException),"INVALID_VALUE_CWSMQ0003",new Object[]{ "XMSC_WMQ_SHARE_CONV_ALLOWED", v });
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { false, 3 });
                        throw e;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.validate(Object,Object)", new Object[] { true, 4 });
                    return true;
                }
                // This line is reached for null and for any type other than string or int, for
                // example a Boolean.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
                return false;
            }
            /// <summary>
            /// This method ties the property to no other setting: it traces and returns true
            /// whatever the parent holds.
            /// </summary>
            public virtual Boolean crossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQShareConvAllowedPropertyValidator.crossPropertyValidate(Object)", new Object[] { parent });

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQShareConvAllowedPropertyValidator.crossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }
        }
        /// <summary>
        /// Validates a yes/no setting. The constructor registers its three names and the admin word
        /// table, and Validate accepts only Boolean results.
        /// </summary>
        internal class WMQSparseSubscriptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQSparseSubscriptionsPropertyValidator(int domain)
                : base(domain)
            {
                // Each domain constant is paired with the spelling of the property name used in
                // that domain.
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SPARSESUBS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SSUBS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SPARSE_SUBSCRIPTIONS");

                // One table instance maps YES and NO to Booleans and is registered under both
                // admin keys. A change made through either key therefore shows through the other.
                Hashtable valueToCanMapping = new Hashtable();
                valueToCanMapping["YES"] = true;
                valueToCanMapping["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);

                // This is called only after both tables are registered, so it runs against the
                // finished mappings.
                ReverseValueMappings();
            }

            /// <summary>
            /// Strings are converted first, then the value passes only if it is a Boolean. A string
            /// other than the four recognised words stays a string and returns false, and null also
            /// returns false. This method never throws for a bad value.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // Both sides are upper-cased before comparing, so "true", "True" and "YES" all
                    // become true, and "no" becomes false.
                    if ((((String)value != null) && ((String)value).ToUpper().Equals("true".ToUpper())) ||
                        (((String)value != null) && ((String)value).ToUpper().Equals("YES".ToUpper()))) {
                        value = true;
                    }
                    else if ((((String)value != null) && ((String)value).ToUpper().Equals("false".ToUpper()))
                        || (((String)value != null) && ((String)value).ToUpper().Equals("NO".ToUpper()))) {
                        value = false;
                    }
                }

                if (value is Boolean)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
                }
                else
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSparseSubscriptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                    return false;
                }
            }
        }
        /// <summary>
        /// Gets its per-value checks from the string validator base and adds only a check against
        /// the connection mode.
        /// </summary>
        internal class WMQSSLCipherSuitePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            public WMQSSLCipherSuitePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLCIPHERSUITE");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCPHS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CIPHER_SUITE");
            }

            /// <summary>
            /// Returns false when a cipher suite is set on the parent while the connection mode is
            /// any value other than client. When no cipher suite is set, every mode passes. The
            /// parent must be a WmqPropertyContext, or the casts throw InvalidCastException.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });
                // if user has set a cipher suite but provider mode is not client
                if (((WmqPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") != null &&
                    ((WmqPropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) != XMSC.WMQ_CM_CLIENT)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }
        }
        /// <summary>
        /// Validates the FIPS-required flag. It uses the same YES/NO table layout as the sparse
        /// subscriptions validator and adds a dependency on the cipher suite.
        /// </summary>
        internal class WMQSSLFipsRequiredPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQSSLFipsRequiredPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLFIPSREQUIRED");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SFIPS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_FIPS_REQUIRED");

                Hashtable valueToCanMapping = new Hashtable();
                valueToCanMapping["YES"] = true;
                valueToCanMapping["NO"] = false;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);

                ReverseValueMappings();
            }

            /// <summary>
            /// String conversion matches the sparse subscriptions validator: true, yes, false and
            /// no in any case become Booleans. Unlike that validator, null passes here, while any
            /// other type or unrecognised string returns false.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });
                if (value is String)
                {
                    if ((((String)value != null) && ((String)value).ToUpper().Equals("true".ToUpper())) ||
                        (((String)value != null) && ((String)value).ToUpper().Equals("YES".ToUpper())))
                    {
                        value = true;
                    }
                    else if ((((String)value != null) && ((String)value).ToUpper().Equals("false".ToUpper())) ||
                             (((String)value != null) && ((String)value).ToUpper().Equals("NO".ToUpper())))
                    {
                        value = false;
                    }
                }
                if (value is Boolean)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
                }
                else if (value == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                    return true;
                }
                else
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                    return false;
                }
            }
            /// <summary>
            /// A flag of true needs a cipher suite on the same parent. A flag of false passes on
            /// its own, and true passes when any cipher suite object is present.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });
                if (((WmqPropertyContext)parent).GetBooleanProperty("XMSC_WMQ_SSL_FIPS_REQUIRED") == true &&
                    ((WmqPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }
        }
        /// <summary>
        /// Validates the reset count, which must be an int from 0 to 999999999. Its cross check
        /// depends on the cipher suite.
        /// </summary>
        internal class WMQSSLResetCountPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQSSLResetCountPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLRESETCOUNT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SRC");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_KEY_RESETCOUNT");
            }

            /// <summary>
            /// Strings are parsed to int, ints are range-checked, null is accepted, and any other
            /// type returns false. Unparsable text returns false, while a readable out-of-range
            /// number throws.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    try
                    {
                        // As in the share conversation validator, only FormatException is caught.
                        // Text beyond the int range raises OverflowException to the caller.
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int)
                {
                    int v = (int)value;

                    // For example, 0 and 999999999 pass, while 1000000000 or -1 throws an
                    // XMSException carrying the property name and the value.
                    if (v < 0 || v > 999999999)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException),"INVALID_VALUE_CWSMQ0003", new Object[]{ "XMSC_WMQ_SSL_KEY_RESETCOUNT", v });
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }
                else if (value == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { true, 4 });
                    return true;
                }
                else
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
                    return false;
                }
            }
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // A nonzero count requires a cipher suite to be set. A count of 0 passes whether
                // or not one is present.
                if (((WmqPropertyContext)parent).GetIntProperty("XMSC_WMQ_SSL_KEY_RESETCOUNT") != 0 &&
                    ((WmqPropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CIPHER_SUITE") == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }
        }
        /// <summary>
        /// Validates the refresh interval, which must be -1 or a non-negative int.
        /// </summary>
        internal class WMQStatusRefreshIntervalPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQStatusRefreshIntervalPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "STATREFRESHINT");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SRI");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_STATUS_REFRESH_INTERVAL");
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    try
                    {
                        // Only FormatException is handled. Text beyond the int range raises
                        // OverflowException to the caller.
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int)
                {                    
                    int v = (int)value;

                    // Every negative value except -1 is rejected. For example, -1 and 0 pass and
                    // -2 throws. Positive values are limited only by the int range.
                    if(v != -1 && v < 0)
                    {
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException),"INVALID_VALUE_CWSMQ0003",new Object[]{ "XMSC_WMQ_STATUS_REFRESH_INTERVAL", v });
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                        throw e;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });                    
                    return true;
                }
              
                // Null and any type other than string or int end here with false. Unparsable
                // strings have already returned false above.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQStatusRefreshIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                return false;
            }
        }
        /// <summary>
        /// Validates the subscription store choice. It maps the admin words to the codes 0, 1 and
        /// 2, and Validate accepts only those codes.
        /// </summary>
        internal class WMQSubscriptionStorePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WMQSubscriptionStorePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SUBSTORE");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SS");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SUBSCRIPTION_STORE");

                // QUEUE maps to 0, BROKER to 1 and MIGRATE to 2. The same table serves both admin
                // domains once it is registered under both keys below.
                Hashtable valueToCanMapping = new Hashtable();
                valueToCanMapping["MIGRATE"] = 2;
                valueToCanMapping["QUEUE"] = 0;
                valueToCanMapping["BROKER"] = 1;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, valueToCanMapping);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, valueToCanMapping);

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is String)
                {
                    // In the admin domains a word such as BROKER becomes 1 through the table.
                    // Hashtable keys compare case-sensitively here, so "broker" is not found and
                    // the method returns false. Other domains must give digits, such as "2".
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable valueToCanMapping = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (valueToCanMapping.ContainsKey(value))
                            value = (int)valueToCanMapping[value];
                        else
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Digits beyond the int range raise OverflowException, which is not
                            // caught and reaches the caller.
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, e);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                            return false;
                        }
                    }
                }

                if (value is int)
                {
                    int v = (int)value;

                    // Codes 0 to 2 pass. Any other int throws XMSException, whether it was parsed
                    // from text such as "3" or passed in directly.
                    switch (v)
                    {
                    case 0:
                    case 1:
                    case 2:
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                        return true;
                    default:
                        XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[]{ "XMSC_WMQ_SUBSCRIPTION_STORE", v });
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                        throw e;
                    }
                }

                // Null and any type other than string or int reach this line and return false.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSubscriptionStorePropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                return false;

            }
        }
    }
}
