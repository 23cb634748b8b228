/*
 * Turns the messaging settings held on a connection factory or connection into a hashtable of MQ
 * connection properties keyed by short names such as "transport", "hostname" and "port". A
 * constructor captures the property context and, for a connection, a user name and password.
 * GetMqProperties then reads the connection mode and runs one of three transport branches, calling
 * SetSSLProperties in the two client modes, and finally adds the fixed settings that all three
 * modes share. The Read*Property helpers pull and convert values from the context, and every
 * result goes through SetProperty into the single mqProperties_ table, which is returned by
 * reference. A cert stores string is parsed into authentication-information records, and a cipher
 * suite name can be mapped to a cipher spec when no spec is given.
 */
using System;
using System.Collections;

using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    //
    // Internal class to read XMS properties off of the connection factory or connection
    // and convert them to a hashtable of MQ properties. This hashtable would be passed
    // down to the native agent.
    //
    internal sealed class WmqEnvironment
    {
        /// <summary>
        /// Trace component
        /// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqEnvironment), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Internal XA group representation break off one time.
        /// </summary>
		internal static readonly object XAGROUP = new object();
        
        /// <summary>
        /// Internal AS group representation break off one time.
        /// </summary>
        internal static readonly object NON_XAGROUP = new object();

        /// <summary>
        /// Root property context; could be connection or connection factory.
        /// </summary>
        private readonly WmqPropertyContext root_ = null;
        
        /// <summary>
        /// Only the connection constructor fills these; the factory constructor leaves both null,
        /// so a factory-built table never gets the userID or password entries, and bindings mode
        /// never asks for authentication.
        /// </summary>
        private readonly string userName_ = null;
        private readonly string password_ = null;

        /// <summary>
        /// The set of properties we would return.
        /// </summary>
        private readonly Hashtable mqProperties_ = new Hashtable(10 /* initial count */);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cf">The connection factory providing XMS properties</param>
        internal WmqEnvironment(WmqConnectionFactory cf)
        {
			if (tc.EntryEnabled) 
                Tr.Entry(tc, "ctor(cf)");
            
            // A null factory is reported through the error utility as a NullReferenceException
            // with its own message key, so no environment is built without a context.
            if (null == cf)
                throw (NullReferenceException)XMSErrUtil.NewException(typeof(NullReferenceException),
                                                                      "CONNFACT_NULL_OBJECT_CWSMQ0220",
                                                                      null,
                                                                      null,
                                                                      null,
                                                                      tc,
                                                                      null);
            // Explicit cast to the property context, which throws InvalidCastException if the
            // runtime object is not one; every Read*Property helper queries the context through
            // this field.
            root_ = (WmqPropertyContext)cf;
            userName_ = null;
            password_ = null;
            
            // Exit tracing is gated on EntryEnabled, like the entry call, so entry and exit
            // records appear as a pair.
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor(cf)");
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conn">The connection providing XMS properties</param>
        internal WmqEnvironment(WmqConnection conn, string userName, string password)
        {
			if (tc.EntryEnabled) 
                Tr.Entry(tc, "ctor(conn, user, pass)");
            
            // Same guard as the factory constructor, with the connection's message key.
            if (null == conn)
                throw (NullReferenceException)XMSErrUtil.NewException(typeof(NullReferenceException),
                                                                      "CONNECTION_NULL_OBJECT_CWSMQ0221",
                                                                      null,
                                                                      null,
                                                                      null,
                                                                      tc,
                                                                      null);
            root_ = (WmqPropertyContext)conn;
            // Stored as given. GetMqProperties tests only for null, so an empty user name still
            // produces a userID entry and, in bindings mode, the authentication flag.
            userName_ = userName;
            password_ = password;    

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor(conn, user, pass)");
            }
        }

        //
        // This method reads the XMS properties off the property context and constructs
        // a hashtable of the appropriate MQ properties which we should pass to the native agent.
        //
        internal Hashtable GetMqProperties(bool isCCDTSet)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetMqProperties()");
            
            if (null == root_)
            {
                // We are coming in methods who are called from the methods which do not
                // have "throws" on the signature. So, we cannot throw managed exceptions.

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetMqProperties() : root_ is null. Returning null.");
                
                // Callers get null, not an empty table, when there is no context, so they must
                // check for it.
                return null;
            }
            
            int connectionMode = 0;
            // The boolean result is ignored: when the property is absent, unreadable or null,
            // connectionMode keeps its start value 0 and the switch below dispatches on that
            // value.
            ReadIntProperty("XMSC_WMQ_CONNECTION_MODE", ref connectionMode);

            // Check for local address property
            string localAddress = null;
            // ReadStringProperty turns a missing, unreadable or blank value into null, so only a
            // non-blank address reaches the two client branches that use it; bindings mode reads
            // it but never stores it.
            ReadStringProperty("XMSC_WMQ_LOCAL_ADDRESS", ref localAddress);

            // Read MQ Properties from WmqConnectionFactory Object. client, bindings and managed client transport properties
            int qmgrccsid = 0;
            // These locals start at 0 or null. Each optional read below copies its value into the
            // table only when the matching Read call returns true, so the starting values are
            // never written.
            string hostName = null;
            int port = 0;
            string channel = null;
            XMSException xe = null;
            string productIdentifier = null;
            
            // Each case writes the transport name first. SetProperty uses its second argument as
            // the hashtable key; the first, the MQC-style name, appears only in trace output.
            switch (connectionMode)
            {
                case XMSC.WMQ_CM_CLIENT:
                    SetProperty("MQC.TRANSPORT_PROPERTY",
                                "transport",
                                "MQSeries Managed Client");
                    
                    // The CCSID entry is added only when the property exists and converts to an
                    // int; a value that cannot convert, such as "abc", makes ReadIntProperty throw
                    // an XMSException out of this method.
                    if (ReadIntProperty("XMSC_WMQ_QMGR_CCSID", ref qmgrccsid))
                    {
                        SetProperty("MQC.CCSID_PROPERTY",
                                    "CCSID",
                                    qmgrccsid);
                    }
                    // When a client channel definition table is in use, host, port and channel are
                    // all left out, so none of these three keys comes from the property context.
                    if (isCCDTSet == false)
                    {
                        if (ReadStringProperty("XMSC_WMQ_HOST_NAME", ref hostName))
                        {
                            SetProperty("MQC.HOST_NAME_PROPERTY",
                                        "hostname",
                                        hostName);
                        }
                        if (ReadIntProperty("XMSC_WMQ_PORT", ref port))
                        {
                            SetProperty("MQC.PORT_PROPERTY",
                                        "port",
                                        port);
                        }
                        if (ReadStringProperty("XMSC_WMQ_CHANNEL", ref channel))
                        {
                            SetProperty("MQC.CHANNEL_PROPERTY",
                                        "channel",
                                        channel);
                        }
                    }
                    
                    // Added only for a non-blank address; otherwise no "Local Address Property"
                    // key is written.
                    if (localAddress != null && localAddress.Length > 0)
                    {
                        SetProperty("MQC.LOCAL_ADDRESS_PROPERTY",
                                    "Local Address Property",
                                    localAddress);
                    }
           
                    // SSL settings are read and added only in the two client modes; the bindings
                    // case never calls it.
                    SetSSLProperties();

                    // The identifier is "MQXN" followed by whatever XMSClasses.GetVersionInfo
                    // returns. Together with the transport name, this prefix is the only
                    // difference between the managed and unmanaged branches.
                    productIdentifier = "MQXN" + XMSClasses.GetVersionInfo();
                    SetProperty("productIdentifier", "productIdentifier", productIdentifier);
                    break;
                
                // Same steps as the managed client case, with only the transport string and the
                // "MQXV" identifier prefix changed; an edit to one branch usually needs the same
                // edit in the other.
                case XMSC.WMQ_CM_CLIENT_UNMANAGED:
                    SetProperty("MQC.TRANSPORT_PROPERTY",
                                "transport",
                                "MQSeries Client");
                    
                    if (ReadIntProperty("XMSC_WMQ_QMGR_CCSID", ref qmgrccsid))
                    {
                        SetProperty("MQC.CCSID_PROPERTY",
                                    "CCSID",
                                    qmgrccsid);
                    }
                    if (isCCDTSet == false)
                    {
                        if (ReadStringProperty("XMSC_WMQ_HOST_NAME", ref hostName))
                        {
                            SetProperty("MQC.HOST_NAME_PROPERTY",
                                        "hostname",
                                        hostName);
                        }
                        if (ReadIntProperty("XMSC_WMQ_PORT", ref port))
                        {
                            SetProperty("MQC.PORT_PROPERTY",
                                        "port",
                                        port);
                        }
                        if (ReadStringProperty("XMSC_WMQ_CHANNEL", ref channel))
                        {
                            SetProperty("MQC.CHANNEL_PROPERTY",
                                        "channel",
                                        channel);
                        }
                    }

                    if (localAddress != null && localAddress.Length > 0)
                    {
                        SetProperty("MQC.LOCAL_ADDRESS_PROPERTY",
                                    "Local Address Property",
                                    localAddress);
                    }

                    SetSSLProperties();

                    productIdentifier = "MQXV" + XMSClasses.GetVersionInfo();
                    SetProperty("productIdentifier", "productIdentifier", productIdentifier);
                    break;
                    
                // No CCSID, host, port, channel, local address, SSL entry or product identifier is
                // added here; only the transport name and, when a user name was supplied, the
                // authentication flag.
                case XMSC.WMQ_CM_BINDINGS:
                    SetProperty("MQC.TRANSPORT_PROPERTY",
                                "transport",
                                "MQSeries Bindings");
                    // Authentication required
                    if (userName_ != null)
                    {
                        // Depends only on userName_ being non-null; the password is not consulted
                        // here, and the user ID itself is added after the switch.
                        SetProperty("MQC.BINDINGS_AUTHENTICATE",
                                    "Bindings Authentication",
                                    true);
                    }
                    
                    break;
                
                // Any mode value outside the three cases is rejected with an XMSException naming
                // the property and the value; nothing is added to the table on this path.
                default:
                    xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                               "INVALID_VALUE_CWSMQ0007",
                                                               new Object[]
                                                               { 
                                                                "XMSC_WMQ_CONNECTION_MODE",
                                                                connectionMode
                                                               },
                                                               null,
                                                               null,
                                                               null,
                                                               null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "GetMqProperties(): Invalid WMQ connection mode. Invalid value = " + connectionMode);
                        Tr.Exception(tc, xe);
                    }
                    // Thrown whether or not debug tracing is on; tracing only logs the bad value
                    // and the exception first.
                    throw xe;
            }

            //
            // Set the standard connected properties
            //
            if (userName_ != null)
            {
                 // Added for all three modes whenever the connection constructor got a non-null
                 // user name.
                 SetProperty("MQC.USER_ID_PROPERTY",
                             "userID",
                             userName_);
            }

            if (password_ != null)
            {
                // The trailing true masks the value in trace output, so SetProperty logs
                // "<non-null>" instead of the password.
                SetProperty("MQC.PASSWORD_PROPERTY",
                            "password",
                            password_,
                            true);
            }   
            
            //
            // Always XMS is non-XA
            //
            SetProperty("MQC.XA_REQ_PROPERTY",
                        "XAReq",
                        false);
            // NON_XAGROUP is a single static object, so every environment stores the same instance
            // under "Group"; its identity, not any content, is what the table holds.
            SetProperty("MQC.GROUP_PROPERTY",
                        "Group",
                        NON_XAGROUP);

            //
            // Thread affinity
            //
            SetProperty("MQC.THREAD_AFFINITY",
                        "Thread affinity",
                        false);

            //
            // SPI is enabled
            //
            SetProperty("MQC.SPI_PROPERTY",
                        "SPI",
                        "SPI_ENABLE");

            // 
            // Use QM CCSID property
            //
            SetProperty("MQC.USE_QM_CCSID_PROPERTY",
                        "Use QM CCSID",
                        true);

            // 
            // Disable Streaming
            //
            SetProperty("MQC.SHARING_CONVERSATIONS_PROPERTY",
                        "sharingConversations",
                        0);
            
            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetMqProperties() : return hashtable count = " + mqProperties_.Count);
            
            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetMqProperties()");
            
            // The same mqProperties_ instance is returned on each call: a second call adds to and
            // overwrites entries in it rather than starting empty, and a caller that changes the
            // returned table changes this object's state.
            return mqProperties_;
        }

        //
        // Set SSL properties
        //
        private void SetSSLProperties()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetSSLProperties()");

            // XMSC SSL properties
            string cert_stores = null;
            string cipherspec = null;
            string ciphersuite = null;
            string cryptoHW = null;
            string keyRepository = null;
            string peerName = null;
            int resetCount = 0;
            // fipsRequired stays false when the FIPS property is missing, because
            // ReadBooleanProperty leaves result untouched when it returns false; ComputeCipherSpec
            // receives that value.
            bool fipsRequired = false;
            
            // Legitimate SSL properties
            bool sslCertStorePropertyExists = false;
            bool sslCipherSpecPropertyExists = false;
            bool sslCipherSuitePropertyExists = false;
            bool sslCryptoHWPropertyExists = false;
            bool sslKeyRepositoryPropertyExists = false;
            bool sslPeerNamePropertyExists = false;
            bool sslKeyResetCountPropertyExists = false;
            bool sslFipsRequiredPropertyExists = false;

            // All eight properties are read before anything is written. Each flag records whether
            // the value existed and was non-blank for strings, or converted for the int and bool.
            // A failed conversion throws XMSException here, before any SSL entry is added.
            sslCertStorePropertyExists = ReadStringProperty("XMSC_WMQ_SSL_CERT_STORES", ref cert_stores);
            sslCipherSpecPropertyExists = ReadStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC", ref cipherspec);
            sslCipherSuitePropertyExists = ReadStringProperty("XMSC_WMQ_SSL_CIPHER_SUITE", ref ciphersuite);
            sslCryptoHWPropertyExists = ReadStringProperty("XMSC_WMQ_SSL_CRYPTO_HW", ref cryptoHW);
            sslKeyRepositoryPropertyExists = ReadStringProperty("XMSC_WMQ_SSL_KEY_REPOSITORY", ref keyRepository);
            sslPeerNamePropertyExists = ReadStringProperty("XMSC_WMQ_SSL_PEER_NAME", ref peerName);
            sslKeyResetCountPropertyExists = ReadIntProperty("XMSC_WMQ_SSL_KEY_RESETCOUNT", ref resetCount);
            sslFipsRequiredPropertyExists = ReadBooleanProperty("XMSC_WMQ_SSL_FIPS_REQUIRED", ref fipsRequired);

            // With none of the eight present, no SSL key at all is added to the table.
            if (!sslCertStorePropertyExists && 
                !sslCipherSpecPropertyExists &&
                !sslCipherSuitePropertyExists &&
                !sslCryptoHWPropertyExists &&
                !sslKeyRepositoryPropertyExists &&
                !sslPeerNamePropertyExists &&
                !sslKeyResetCountPropertyExists &&
                !sslFipsRequiredPropertyExists)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSSLProperties() : No SSL properties set. Early return.");
                
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetSSLProperties()");

                return;
            }

            // Check length limitations
            TrimPropertyValue("WMQ_SSL_CIPHER_SPEC", ref cipherspec, 32);
            // Too-long values are cut, not rejected: cipher spec to 32 characters, crypto hardware
            // and key repository to 256, peer name to 1024. A 300-character key repository keeps
            // its first 256 characters. A spec computed from a suite below is produced after this
            // step and is not cut.
            TrimPropertyValue("WMQ_SSL_CRYPTO_HW", ref cryptoHW, 256);
            TrimPropertyValue("WMQ_SSL_KEY_REPOSITORY", ref keyRepository, 256);
            TrimPropertyValue("WMQ_SSL_PEER_NAME", ref peerName, 1024);

            //
            // If ciphersuite is specified and cipherspec is not specified, convert ciphersuite into 
            // cipherspec and send it to the native agent.
            //
            bool cipherSpecComputed = false;
            // Runs only when no spec was given and a suite was, so an explicit spec always wins.
            // For example, a suite of "SSL_RSA_WITH_AES_128_CBC_SHA" alone yields
            // "TLS_RSA_WITH_AES_128_CBC_SHA".
            if (!sslCipherSpecPropertyExists && sslCipherSuitePropertyExists)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSSLProperties() : CipherSpec not specified. Computing from CipherSuite. Suite = " + ciphersuite);
                    
                // An unknown suite returns null and leaves cipherSpecComputed false, so no spec
                // entry is written below.
                cipherspec = ComputeCipherSpec(ciphersuite, fipsRequired, out cipherSpecComputed);
            }

            //
            // Compute MQAIR array
            //
            ArrayList mqairArr = null;
            if (sslCertStorePropertyExists)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSSLProperties() : Computing MQAIR from specified string.");
                
                // Either returns one record per LDAP entry or throws an XMSException, which leaves
                // this method before any SSL key is written.
                mqairArr = ParseCRLFromString(cert_stores);
            }

            // Only traced: a missing spec or key repository does not stop the other SSL entries
            // from being written.
            if (cipherspec == null || keyRepository == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetSSLProperties() : Warning : CipherSpec or Key repository is null.");
            }
            
            //
            // Finally set the properties in the hashtable
            //
            if (sslKeyRepositoryPropertyExists)
            {
                // The key repository value is stored under the key "SSL CertStores"; the cert
                // stores string itself travels separately as the MQAIR record list below.
                SetProperty("MQC.SSL_CERT_STORE_PROPERTY",
                            "SSL CertStores",
                            keyRepository);
            }

            // Written when the spec was given or successfully computed; a given spec has already
            // been cut to 32 characters.
            if (sslCipherSpecPropertyExists || cipherSpecComputed)
            {
                SetProperty("MQC.SSL_CIPHER_SPEC_PROPERTY",
                            "SSL Cipher Spec",
                            cipherspec);
            }

            if (sslCryptoHWPropertyExists)
            {
                SetProperty("MQC.SSL_CRYPTO_HARDWARE_PROPERTY",
                                "SSL CryptoHardware",
                                cryptoHW);
            }
            // Non-null only when cert stores were given, since the parse either returns a list or
            // throws.
            if (mqairArr != null)
            {
                SetProperty("MQC.MQAIR_ARRAY",
                            "mqairArray",
                            mqairArr);
            }
            if (sslPeerNamePropertyExists)
            {
                SetProperty("MQC.SSL_PEER_NAME_PROPERTY",
                            "SSL Peer Name",
                            peerName);
            }
            if (sslKeyResetCountPropertyExists)
            {
                SetProperty("MQC.KEY_RESET_COUNT",
                            "keyResetCount",
                            resetCount);
            }

            // Written only when the property was present, and as the string "1" or "0" rather than
            // a bool; an absent FIPS property adds no entry.
            if (sslFipsRequiredPropertyExists)
            {
                if (fipsRequired)
                    SetProperty("MQC.FIPS_REQUIRED",
                                "fipsRequired",
                                System.Convert.ToString(1));
                else
                    SetProperty("MQC.FIPS_REQUIRED",
                            "fipsRequired",
                            System.Convert.ToString(0));
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetSSLProperties()");
        }

        /// <summary>
        /// Cuts val in place to its first maxLength characters: with maxLength 32, a 40-character
        /// value keeps characters 0 to 31. A null value or one within the limit is left as is.
        /// </summary>
        private void TrimPropertyValue(string propName, ref string val, int maxLength)
        {
            if ((val != null) && (val.Length > maxLength))
            {
                val = val.Substring(0, maxLength);
                
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "TrimPropertyValue() : " + propName + " value trimmed to be = " + val);
            }
        }

        //
        // Compute cipher spec from cipher suites.
        //
        private string ComputeCipherSpec(string suite , bool fips, out bool specComputed)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ComputeCipherSpec()");

            string retval = null;
            // specComputed starts true and only the default case clears it, so each listed suite
            // reports success.
            specComputed = true;

            // The suite is trimmed before matching, so surrounding blanks still match, but the
            // comparison is exact and case-sensitive. The caller passes it only after
            // ReadStringProperty returned true, so it is non-null and non-blank.
            switch (suite.Trim())
            {
                case "SSL_RSA_EXPORT1024_WITH_DES_CBC_SHA":
                    retval = "DES_SHA_EXPORT1024";
                    break;

                case "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA":
                    retval = "FIPS_WITH_3DES_EDE_CBC_SHA";
                    break;

                case "SSL_RSA_FIPS_WITH_DES_CBC_SHA":
                    retval = "FIPS_WITH_DES_CBC_SHA";
                    break;


                // One of two suites that depend on fips: true gives "TLS_RSA_WITH_DES_CBC_SHA",
                // false gives "DES_SHA_EXPORT". fips is false whenever the FIPS property was not
                // set.
                case "SSL_RSA_WITH_DES_CBC_SHA":
                    if(fips)
                        retval = "TLS_RSA_WITH_DES_CBC_SHA";
                    else
                        retval = "DES_SHA_EXPORT";
                    break;

                case "SSL_RSA_WITH_NULL_MD5":
                    retval = "NULL_MD5";
                    break;

                case "SSL_RSA_WITH_NULL_SHA":
                    retval = "NULL_SHA";
                    break;

                case "SSL_RSA_EXPORT_WITH_RC2_CBC_40_MD5":
                    retval = "RC2_MD5_EXPORT";
                    break;

                case "SSL_RSA_EXPORT1024_WITH_RC4_56_SHA":
                    retval = "RC4_56_SHA_EXPORT1024";
                    break;

                case "SSL_RSA_EXPORT_WITH_RC4_40_MD5":
                    retval = "RC4_MD5_EXPORT";
                    break;

                case "SSL_RSA_WITH_RC4_128_MD5":
                    retval = "RC4_MD5_US";
                    break;

                case "SSL_RSA_WITH_RC4_128_SHA":
                    retval = "RC4_SHA_US";
                    break;

                case "SSL_RSA_WITH_AES_128_CBC_SHA":
                    retval = "TLS_RSA_WITH_AES_128_CBC_SHA";
                    break;

                case "SSL_RSA_WITH_AES_256_CBC_SHA":
                    retval = "TLS_RSA_WITH_AES_256_CBC_SHA";
                    break;

                // With fips true this yields "TLS_RSA_WITH_3DES_EDE_CBC_SHA"; otherwise it yields
                // "TRIPLE_DES_SHA_US".
                case "SSL_RSA_WITH_3DES_EDE_CBC_SHA":
                    if (fips) 
                        retval = "TLS_RSA_WITH_3DES_EDE_CBC_SHA";
                    else 
                        retval = "TRIPLE_DES_SHA_US";
                    break;
                
                // Unrecognized suites leave retval null and clear specComputed, which tells the
                // caller not to store a spec.
                default:
                    specComputed = false;
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ComputeCipherSpec() : CipherSuite not understood. Suite = " + suite);
                    break;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ComputeCipherSpec() : Computed CipherSpec = " + retval);
            
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ComputeCipherSpec()");
            
            return retval;
        }

        /// <summary>
        /// This method will parse a String-ULOP list to produce a ArrayList 
        /// containing a series of MQAI MQAuthenticationInformationRecord objects
        /// </summary>
        /// <param name="stores">
        ///    The string to parse , is expected to be of the form
        ///    [user[/pass]@]ldap://host[:port] [,[user[/pass]@]ldap://host[:port]]etc
        /// </param>
        /// <return>ArrayList of MQAI MQAuthenticationInformationRecord objects </return>
        private ArrayList ParseCRLFromString(String stores)
        {
            MQAuthenticationInformationRecord mqar;
            ArrayList mqairarr;
            String[] servers;
            String username = null;
            String password = null;
            String host = null;
            String port = null;
            String spaceRemoved;
            String[] atSignRemoved;
            String slashRemoved;
            int i;

            // The whole parse runs inside one try, so the exit trace in finally is written both on
            // success and on every throw.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ParseCRLFromString()");

                // The string has to have ldap in it.
                if (stores.ToLower().IndexOf("ldap://") == -1)
                {
                    ThrowInvalidCRL(stores, "Must have ldap:// in the value");
                }

                stores = stores.Trim();
                
                // Remove the multiple spaces (if there) and replace them with single space.
                while (stores.IndexOf("  ") != -1)
                {
                    // A single Replace pass turns four spaces into two, so the loop repeats until
                    // no double space is left.
                    stores = stores.Replace("  ", " ");
                }
                
                // Once runs are single, each space becomes a comma, so spaces and commas both work
                // as separators; a ", " pair becomes ",," and is collapsed next.
                if (stores.IndexOf(" ") != -1)  // space is being used to separate URLs
                    stores = stores.Replace(' ', ',');

                while (stores.IndexOf(",,") != -1)
                    stores = stores.Replace(",,", ",");

                mqairarr = new ArrayList();

                // For each ldap server
                // acquire the user_name, password if present and 
                // prepare a record in the format used by MQ. Added to arraylist.
                servers = stores.Split(',');
                for (i = 0; i < servers.Length; i++)
                {
                    // Per-entry values are reset on each pass, so a user name, password or port
                    // from the previous server never carries over.
                    username = null;
                    password = null;
                    host = null;
                    port = null;
                    spaceRemoved = null;
                    atSignRemoved = null;
                    slashRemoved = null;
                    spaceRemoved = servers[i].Trim();
                    if (spaceRemoved.IndexOf('@') != -1)
                    {
                        //atsign removed left part : username/password
                        //						   right part : ldap://[host][:port]
                        atSignRemoved = spaceRemoved.Split('@');
                        slashRemoved = atSignRemoved[0];
                        spaceRemoved = atSignRemoved[1];

                        //Check to see if atSignRemoved has the expected number of tokens
                        if (atSignRemoved.Length == 2)
                        {
                            if (slashRemoved.IndexOf('/') != -1)
                            {
                                //it contains user name password
                                String[] temp = slashRemoved.Split('/');

                                // Exactly one slash is allowed: "u/p" gives user u and password p,
                                // while "u/p/q" splits into three parts and throws.
                                if (temp.Length == 2)
                                {
                                    username = temp[0];
                                    password = temp[1];
                                }
                                else
                                {
                                    //It used username, password but for some reason
                                    //it didn't follow the right format
                                    ThrowInvalidCRL(spaceRemoved, "Unexpected number of tokens in string. Tokenized using /.");
                                }
                            }
                            else
                            {
                                //it has only user name
                                username = slashRemoved;
                            }
                        }
                        else
                        {
                            // The error reports the last '@' token, which is the URL part of the
                            // entry.
                            ThrowInvalidCRL(atSignRemoved[atSignRemoved.Length - 1], "Unexpected number of tokens in string. Tokenized using @.");
                        }
                    }
                    else
                    {
                        // left hand part was not there
                        //ldap://[host[:port]]
                        spaceRemoved = spaceRemoved;
                    }

                    //Get rid of ldap:// bit.
                    spaceRemoved = spaceRemoved.Substring(7);

                    //Split it at ':'
                    atSignRemoved = spaceRemoved.Split(':');
                    if (atSignRemoved.Length == 1)
                        host = atSignRemoved[0];
                    else if (atSignRemoved.Length == 2)
                    {
                        host = atSignRemoved[0];
                        port = atSignRemoved[1];
                    }
                    else
                    {
                        ThrowInvalidCRL(spaceRemoved, "Unexpected number of tokens in string. Tokenized using :.");
                    }

                    mqar = new MQAuthenticationInformationRecord();

                    if (host != null && host != String.Empty)
                    {
                        // With a host, the connection name is host(port), for example "h1(389)",
                        // or the bare host when no port was given.
                        mqar.AuthInfoConnName = (port != null) ? (host + "(" + port + ")") : host;
                    }
                    else
                    {
                        mqar.AuthInfoConnName = (port != null) ? "localhost(" + port + ")" : "localhost";
                    }

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + i + ": AuthInfoConnName set to be = " + mqar.AuthInfoConnName);

                    // User name and password are assigned only when the entry carried them;
                    // otherwise these record fields are not assigned.
                    if (username != null)
                    {
                        mqar.LDAPUserName = username;

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + i + ": LDAPUserName set to be = " + mqar.LDAPUserName);
                    }
                    else if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + i + ": LDAPUserName not required to be set.");

                    if (password != null)
                    {
                        mqar.LDAPPassword = password;

                        // Only the fact that a password was set is traced, never its value.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + i + ": LDAPPassword set. Password is non-null.");
                    }
                    else if (tc.DebugEnabled)
                        Tr.Debug(tc, "ParseCRLFromString() : LDAP server " + i + ": LDAPPassword not required to be set.");

                    // Records are added in the order the entries appear in the string.
                    mqairarr.Add(mqar);
                }

                return mqairarr;
            }
            catch (XMSException xe)
            {
                // Do not convert XMS exceptions to something else.
                throw xe;
            }
            catch (Exception ex)
            {
                // Any other exception, such as one from Substring on an entry of an unexpected
                // shape, is traced and rethrown as is rather than wrapped in an XMSException.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ParseCRLFromString() : Unexpected exception.");
                    Tr.Exception(tc, ex);
                }
                throw ex;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ParseCRLFromString()");
            }
        }

        /// <summary>
        /// Always throws. It builds the same INVALID_VALUE message used elsewhere, naming the cert
        /// stores property and the offending token, and traces the hint when debug is on. Callers
        /// rely on this: no code after a call is reached.
        /// </summary>
        private void ThrowInvalidCRL(String token, String hint)
        {
            XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                    "INVALID_VALUE_CWSMQ0007",
                                                                    new Object[]
                                                                    { 
                                                                        "XMSC_WMQ_SSL_CERT_STORES",
                                                                        token
                                                                    },
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    null);
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ThrowInvalidCRL(): Invalid value for XMSC.WMQ_SSL_CERT_STORES. Invalid value = " + token);
                // The hint only explains the rejection in trace output; it is not part of the
                // exception.
                if (hint != null)
                    Tr.Debug(tc, "ThrowInvalidCRL(): Reason = " + hint);
                Tr.Exception(tc, xe);
            }
            throw xe;
        }

        //
        // Convenience method
        //
        private void SetProperty(string k, object key, object value)
        {
            // Unmasked form; of the calls shown, only the password call passes true to the
            // four-argument overload.
            SetProperty(k, key, value, false);
        }
        
        //
        // Set the produced property into a hashtable
        //
        private void SetProperty(string k, object key, object value, bool maskValue)
        {
            if (tc.DebugEnabled)
            {
                // Masking replaces the value with "<null>" or "<non-null>" in the trace; the real
                // value still goes into the table.
                if (maskValue)
                {
                    // mask the value
                    if (null == value)
                        Tr.Debug(tc, "SetProperty() : MQC key = " + k + ", key = " + key + ", value = <null>");
                    else
                        Tr.Debug(tc, "SetProperty() : MQC key = " + k + ", key = " + key + ", value = <non-null>");
                }
                else
                {
                    Tr.Debug(tc, "SetProperty() : MQC key = " + k + ", key = " + key + ", value = " + value);
                }
            }
            
            // Both branches assign through the indexer, which adds a missing key or replaces an
            // existing one. The check only adds a trace note, so the latest write wins, including
            // on a second GetMqProperties call.
            if (mqProperties_.ContainsKey(key))
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SetProperty() : Key already defined. Overwriting existing value with the new one.");
                
                mqProperties_[key] = value;
            }
            else
            {
                mqProperties_[key] = value;
            }
        }
        
        //
        // Utility function to read a string property off the property context.
        // Returns true  if the property was read and returned a non-null value.
        // Returns false if the property was not defined in the property context.
        //
        private bool ReadStringProperty(string propName, ref string result)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadStringProperty()");
            
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReadStringProperty() : propName = " + propName);
            
            bool rc = false;
            // PropertyExists is checked first, so an absent property returns false with result
            // null without calling GetObjectProperty.
            if (root_.PropertyExists(propName))
            {
                object val = null;

                try
                {
                    // An exception from the getter is swallowed: val stays null, and the null
                    // branch below returns false, so a failing read looks the same as an absent
                    // property.
                    val = root_.GetObjectProperty(propName);
                }
                catch
                {
                    result = null;
                    rc = false;
                }
                
                if (val == null)
                {
                    result = null;
                    rc = false;
                }
                else
                {
                    try
                    {
                        string resultStr = Convert.ToString(val);
                        // Whitespace-only text counts as unset: " " returns false and null, while
                        // " x " returns true with the untrimmed " x ".
                        if (resultStr.Trim() == String.Empty)
                        {
                            result = null;
                            rc = false;
                        }
                        else
                        {
                            result = resultStr;
                            rc = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Wraps the conversion failure in an XMSException naming the property and
                        // value, with the original exception linked, so the caller sees one
                        // exception type.
                        XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                "INVALID_VALUE_CWSMQ0007",
                                                                                new Object[]
                                                                                { 
                                                                                    propName,
                                                                                    val
                                                                                },
                                                                                null,
                                                                                null,
                                                                                null,
                                                                                null);
                        xe.LinkedException = e;
                        throw xe;
                    }
                }
            }
            else
            {
                result = null;
                rc = false;
            }
            
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadStringProperty()");
            
            return rc;
        }
        
        //
        // Utility function to read an int property off the property context object.
        // Returns true  if the property was read and returned a non-null value.
        // Returns false if the property was not defined in the property context.
        //
        private bool ReadIntProperty(string propName, ref int result)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadIntProperty()");
            
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReadIntProperty() : propName = " + propName);
            
            // Unlike ReadStringProperty, this method leaves result untouched whenever it returns
            // false, so the caller's starting value survives.
            bool rc = false;
            if (root_.PropertyExists(propName))
            {
                object val = null;

                try
                {
                    val = root_.GetObjectProperty(propName);
                }
                catch
                {
                    // As in ReadStringProperty, a getter failure leaves val null and is reported
                    // as false, not as an error.
                    rc = false;
                }

                if (val == null)
                {
                    rc = false;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 accepts numbers and numeric strings, so "1414" gives
                        // 1414. "abc", or a value outside the int range, throws, and the failure
                        // is wrapped below.
                        int resultInt = Convert.ToInt32(val);
                        result = resultInt;
                        rc = true;
                    }
                    catch (Exception e)
                    {
                        XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                "INVALID_VALUE_CWSMQ0007",
                                                                                new Object[]
                                                                                { 
                                                                                    propName,
                                                                                    val
                                                                                },
                                                                                null,
                                                                                null,
                                                                                null,
                                                                                null);
                        // The original conversion exception stays reachable through
                        // LinkedException.
                        xe.LinkedException = e;
                        throw xe;
                    }
                }
            }
            else
            {
                rc = false;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReadIntProperty()");

            return rc;
        }

        //
        // Utility function to read an boolean property off the property context.
        // Returns true  if the property was read and returned a non-null value.
        // Returns false if the property was not defined in the property context.
        //
        private bool ReadBooleanProperty(string propName, ref bool result)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReadBooleanProperty()");
            
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ReadBooleanProperty() : propName = " + propName);
            
            bool rc = false;
            // Same flow as ReadIntProperty: an absent, unreadable or null value returns false and
            // leaves result as the caller set it.
            if (root_.PropertyExists(propName))
            {
                object val = null;

                try
                {
                    val = root_.GetObjectProperty(propName);
                }
                catch
                {
                    rc = false;
                }
                
                if (val == null)
                {
                    rc = false;
                }
                else
                {
                    try
                    {
                        // Convert.ToBoolean accepts bool values, numbers (nonzero is true) and the
                        // strings "True" or "False" in any case. Text such as "yes" throws, and
                        // the failure is wrapped below.
                        bool resultBool = Convert.ToBoolean(val);
                        result = resultBool;
                        rc = true;
                    }
                    catch (Exception e)
                    {
                        XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                "INVALID_VALUE_CWSMQ0007",
                                                                                new Object[]
                                                                                { 
                                                                                    propName,
                                                                                    val
                                                                                },
                                                                                null,
                                                                                null,
                                                                                null,
                                                                                null);
                        // The caller gets an XMSException carrying the property name, the raw
                        // value and the linked conversion error.
                        xe.LinkedException = e;
                        throw xe;
                    }
                }
            }
            else
            {
                rc = false;
            }

            if(tc.EntryEnabled)
                Tr.Exit(tc, "ReadBooleanProperty()");
            
            return rc;
        }
    }
}
