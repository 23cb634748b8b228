/*
 * Translates property tables between XMS names and values and the names and values of three native
 * connection layers, keyed as Sib, WmqiRtt and WmqRrc, each with one table for admin objects and
 * one for destination URIs. A static constructor fills six PropertyMapping tables once; each entry
 * pairs an XMS name with a native name, their types and an optional ValueMapping that swaps
 * individual values. The static conversion methods pick a table through GetMapping and rename each
 * entry, passing unknown names and untranslatable values through unchanged; the bulk XMS-to-native
 * path then renames some native keys again per connection type. Separately,
 * XmsToSIConnectionFactoryProperties wraps a raw XMS Hashtable in a PropertyMapper instance, whose
 * GetObjectProperty and SetObjectProperty act on that table, and queries it to fill an
 * SICoreConnectionProperties.
 */
using System.Collections;
using System;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS;
using IBM.XMS.Comms;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// The class converts XMS properties to native properties and vice versa.
    ///	This is intended to be an internal utility class within this assembly.
    /// </summary>
    /// <nodoc/>
    internal class PropertyMapper : PropertyContext
    {
        /// <summary>
        /// Selects which of the two tables for a connection type GetMapping returns; any value
        /// other than AdminObject gets the destination URI table.
        /// </summary>
        public enum ObjectType
        {
            AdminObject,
            DestinationURI
        }
        
        #region Class Mapping Models
        /// <summary>
        /// The class contains one property-to-property mapping
        /// </summary>
        internal class PropertyMapping 
        {
            /// <summary>
            /// Appends one mapping by adding to all five parallel lists at once, so one index
            /// describes one property in every list. Returns false and adds nothing if either name
            /// or either type is null; a null valueMap is allowed and means values are copied as
            /// they are. Names are not checked for duplicates, and since lookups use IndexOf, the
            /// first entry registered under a name decides its partner name, value map and type.
            /// </summary>
            internal bool AddMap(string xmsName, string nativeName, ValueMapping valueMap, Type xmsType, Type nativeType)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "AddMap");

                if (tc.DebugEnabled) Tr.Debug(tc, "AddMap(): xmsName = " + xmsName);
                if (tc.DebugEnabled) Tr.Debug(tc, "AddMap(): nativeName = " + nativeName);
                if (tc.DebugEnabled) Tr.Debug(tc, "AddMap(): valueMap = " + (valueMap == null ? "null" : "provided"));
                if (tc.DebugEnabled) Tr.Debug(tc, "AddMap(): xmsType = " + xmsType);
                if (tc.DebugEnabled) Tr.Debug(tc, "AddMap(): nativeType = " + nativeType);

                bool ok = false;
                // All four are checked together so the lists always stay the same length; adding
                // only some of them would shift every later index out of step.
                if (xmsName != null && nativeName != null && xmsType != null && nativeType != null)
                {
                    xmsNames.Add(xmsName);
                    nativeNames.Add(nativeName);
                    valueMaps.Add(valueMap);
                    xmsTypes.Add(xmsType);
                    nativeTypes.Add(nativeType);
                    ok = true;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "AddMap");
                return ok;
            }

            /// <summary>
            /// Renames one native entry to its XMS form. A key not in nativeNames comes back
            /// unchanged with its value; a known key takes the XMS name at the same index, and its
            /// value is translated only when it is non-null and a value map exists. Example with
            /// the Sib admin table: ("readAhead", "AlwaysOn") becomes ("XMSC_WPM_READ_AHEAD", 1).
            /// </summary>
            internal DictionaryEntry NativeToXms(DictionaryEntry nativeEntry)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");

                // Start from the entry itself so an unmapped name and its value pass through
                // untouched.
                object xmsName = nativeEntry.Key;
                object xmsValue = nativeEntry.Value;

                // IndexOf compares by Equals and returns the first match, so a native name
                // registered twice resolves to its first registration.
                int index = nativeNames.IndexOf(nativeEntry.Key);
                if (index != -1)
                {
                    xmsName = xmsNames[index];

                    // The null check matters because ValueMapping calls ToString on the value and
                    // would throw on null.
                    if (xmsValue != null && valueMaps != null && valueMaps[index] != null)
                    {
                        PropertyMapper.ValueMapping valMap = (PropertyMapper.ValueMapping)valueMaps[index];
                        object xmsNewValue = valMap.NativeToXms(nativeEntry.Value);
                        // A null result means the value has no entry in the table; the original
                        // value is kept rather than replaced with null, so an unlisted read-ahead
                        // string, for example, stays a string.
                        if (xmsNewValue != null)
                        {
                            xmsValue = xmsNewValue;
                        }
                        else if (tc.DebugEnabled) Tr.Debug(tc, "Value was not found in value mapping: " + nativeEntry.Value);
                    }
                }

                DictionaryEntry xmsEntry = new DictionaryEntry(xmsName, xmsValue);
                if (tc.DebugEnabled) Tr.Debug(tc, "Native Entry: " + nativeEntry.Key + " = " + nativeEntry.Value);
                if (tc.DebugEnabled) Tr.Debug(tc, "Xms Entry: " + xmsEntry.Key + " = " + xmsEntry.Value);

                if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");
                return xmsEntry;
            }

            /// <summary>
            /// Mirror of NativeToXms, looking the key up among the XMS names. Example with the
            /// WmqiRtt admin table: ("XMSC_RTT_CONNECTION_PROTOCOL", 1) becomes ("TRAN", 2), while
            /// a value of 0 has no entry, giving ("TRAN", 0).
            /// </summary>
            internal DictionaryEntry XmsToNative(DictionaryEntry xmsEntry)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");

                object native_name = xmsEntry.Key;
                object native_value = xmsEntry.Value;

                int index = xmsNames.IndexOf(xmsEntry.Key);
                if (index != -1)
                {
                    native_name = nativeNames[index];

                    // Same null guard as the other direction: a null value would reach ToString
                    // inside the value map.
                    if (native_value != null && valueMaps != null && valueMaps[index] != null)
                    {
                        PropertyMapper.ValueMapping valMap = (PropertyMapper.ValueMapping)valueMaps[index];
                        object native_new_value = valMap.XmsToNative(xmsEntry.Value);
                        // Values missing from the value map are kept as given rather than dropped.
                        if (native_new_value != null)
                        {
                            native_value = native_new_value;
                        }
                        else if (tc.DebugEnabled) Tr.Debug(tc, "Value was not found in value mapping: " + xmsEntry.Value);
                    }
                }

                // A new entry is built; the caller's entry is not changed.
                DictionaryEntry nativeEntry = new DictionaryEntry(native_name, native_value);
                if (tc.DebugEnabled) Tr.Debug(tc, "Xms Entry: " + xmsEntry.Key + " = " + xmsEntry.Value);
                if (tc.DebugEnabled) Tr.Debug(tc, "Native Entry: " + nativeEntry.Key + " = " + nativeEntry.Value);

                if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");
                return nativeEntry;
            }

            /// <summary>
            /// Returns the native type of the first mapping registered under this native name, or
            /// null when the name is unknown; the bulk NativeToXms below calls it only after
            /// IsNativeProperty has succeeded.
            /// </summary>
            internal Type GetNativeType(string nativePropName)
            {
                int index = nativeNames.IndexOf(nativePropName);
                if (index == -1) 
                {
                    return null;
                }
                return (Type)nativeTypes[index];
            }

            /// <summary>
            /// Same lookup over the XMS names: null for an unknown name, otherwise the type given
            /// at the first registration.
            /// </summary>
            internal Type GetXmsType(string xmsPropName)
            {
                int index = xmsNames.IndexOf(xmsPropName);
                if (index == -1) 
                {
                    return null;
                }
                return (Type)xmsTypes[index];
            }

            internal bool IsXmsProperty(string name)
            {
                return xmsNames.Contains(name);
            }

            /// <summary>
            /// Used by the bulk NativeToXms to decide whether an entry is recognised when
            /// unrecognised entries are to be dropped; a linear search by Equals.
            /// </summary>
            internal bool IsNativeProperty(string name)
            {
                return nativeNames.Contains(name);
            }

            /// <summary>
            /// Five parallel lists: position i in each holds the XMS name, native name, value map
            /// (possibly null), XMS type and native type of one mapping, so they must only grow
            /// together through AddMap.
            /// </summary>
            ArrayList xmsNames = new ArrayList();
            ArrayList nativeNames = new ArrayList();
            ArrayList valueMaps = new ArrayList();
            ArrayList xmsTypes = new ArrayList();
            ArrayList nativeTypes = new ArrayList();
        }

        /// <summary>
        /// The class contains a mapping of values of a specific property, e.g. provider vs. producer
        /// </summary>
        internal class ValueMapping 
        {
            /// <summary>
            /// Registers one value pair in both directions, each table keyed by the ToString text
            /// of its own side's value, so the int 1 and the string "1" look up alike. Returns
            /// false and stores nothing if either value is null. Hashtable.Add throws
            /// ArgumentException on a repeated key, so a value may appear only once per side within
            /// one ValueMapping.
            /// </summary>
            internal bool AddMap(object XmsValue, object NativeValue)
            {
                bool ok = false;
                if (XmsValue != null && NativeValue != null)
                {
                    // Example: AddMap(1, SubscriptionProtocol.Multicast) stores "1" to the enum
                    // value here, and the next line stores the enum's name text "Multicast" to the
                    // boxed int 1.
                    xmsValueNames.Add(XmsValue.ToString(), NativeValue);
                    nativeValueNames.Add(NativeValue.ToString(), XmsValue);
                    ok = true;
                }
                return ok;
            }

            /// <summary>
            /// Returns null when the value has no entry, since the Hashtable indexer yields null
            /// for a missing key; PropertyMapping treats that null as keep the original. A null
            /// argument throws on ToString, so callers must check first.
            /// </summary>
            internal object XmsToNative(object XmsValue)
            {
                return xmsValueNames[XmsValue.ToString()];
            }

            /// <summary>
            /// Same lookup in the native-keyed table: null for an unlisted value, and a null
            /// argument throws.
            /// </summary>
            internal object NativeToXms(object NativeValue)
            {
                return nativeValueNames[NativeValue.ToString()];
            }

            /// <summary>
            /// xmsValueNames maps XMS value text to the native value object; nativeValueNames maps
            /// native value text back to the XMS value object.
            /// </summary>
            Hashtable xmsValueNames = new Hashtable();
            Hashtable nativeValueNames = new Hashtable();
        }
        #endregion

        #region Class Mapping Instances
        /// <summary>
        /// One table per connection type and object type, shared by all callers; within this class
        /// they are filled only by the static constructor and only read afterwards.
        /// </summary>
        private static readonly PropertyMapping sibXmsAdminObjectMapping = new PropertyMapping();
        private static readonly PropertyMapping sibXmsDestinationURIMapping = new PropertyMapping();
        private static readonly PropertyMapping wmqiXmsAdminObjectMapping = new PropertyMapping();
        private static readonly PropertyMapping wmqiXmsDestinationURIMapping = new PropertyMapping();
        private static readonly PropertyMapping wmqXmsAdminObjectMapping = new PropertyMapping();
        private static readonly PropertyMapping wmqXmsDestinationURIMapping = new PropertyMapping();
        #endregion

        /// <summary>
        /// Trace component used by every method here; each trace call is guarded by EntryEnabled or
        /// DebugEnabled so message strings are built only when tracing is on. As a static field
        /// initializer it is set before the static constructor body runs, which matters because
        /// AddMap traces through it while the tables are filled.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(PropertyMapper), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");
        
        #region Static constructor
        /// <summary>
        /// Static constructor responsible for populating the property mappings 
        /// from the global xms properties to the native layer properties
        /// </summary>
        static PropertyMapper()
		{
            // Each call fills one of the six static tables; the runtime runs this once before the
            // class is first used, so every conversion sees fully populated tables.
            MakeSibToXmsMapForAdminObject();
            MakeSibToXmsMapForDestinationURI();
            MakeWmqiToXmsMapForAdminObject();
            MakeWmqiToXmsMapForDestinationURI();
            MakeWmqToXmsMapForAdminObject();
            MakeWmqToXmsMapForDestinationURI();
		}
        #endregion

        /// <summary>
        /// Private, so instances exist only as the wrapper built in
        /// XmsToSIConnectionFactoryProperties. The table is stored by reference, so reads and
        /// writes through the instance act on the caller's Hashtable.
        /// </summary>
        private PropertyMapper(Hashtable propertiesToMap)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PropertyMapper");

            this.propertiesToMap = propertiesToMap;

            if (tc.EntryEnabled) Tr.Exit(tc, "PropertyMapper");
        }

        #region Interface Implement Methods
        /// <summary>
        /// Implements getObjectProperty() as defined in PropertyContext
        /// This is used by the XMS-level accessor methods in ConnectionFactoryImpl
        /// and such like. Accessor methods directly fetch the value of a
        /// property, so we need to carry out strict property conversion when
        /// these get/set methods are called. Conversion is done 'just in time'.
        /// </summary>
        public override object GetObjectProperty(string name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty");
            // Plain Hashtable lookup with no name or value translation; a missing name returns
            // null rather than throwing.
            object xmsValue = propertiesToMap[name];

            if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = " + xmsValue);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty");
            return xmsValue;
        }

        /// <summary>
        /// Implements SetObjectProperty() as defined in PropertyContext
        /// This is used by the XMS-level accessor methods in ConnectionFactoryImpl
        /// and such like. Accessor methods directly set the value of a
        /// property, so we need to carry out strict property conversion when
        /// these get/set methods are called. Conversion is done 'just in time'.
        /// </summary>
        public override void SetObjectProperty(string name, object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty");
            if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): " + name + " " + value);

            // Overwrites or adds the entry in the wrapped table, which is the caller's own
            // Hashtable.
            propertiesToMap[name] = value;
            if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty");
        }
        #endregion Interface Implement Methods

        #region Java/XMS to .NET/XMS Conversion Methods

        #region Connection Mappings
        /// <summary>
        /// This method is called by the native layer to translate/convert
        /// an XMS Connection's properties to native properties
        /// </summary>
        ///
        /// <param name="xmsProps">The properties as set in the xms connection factory</param>
        ///
        /// <returns>The core connection properties built from the XMS properties</returns>
        internal static SICoreConnectionProperties XmsToSIConnectionFactoryProperties(Hashtable xmsProps)
        {
            // The branch is chosen by XMSC_CONNECTION_TYPE: 3 fills bus, multicast, SSL and
            // bootstrap fields, 2 fills RTT host, port, local address and ping settings, and any
            // other value or an absent property returns the object with whatever its constructor
            // set.
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToSIConnectionFactoryProperties");
            // Wrap the table in an instance so PropertyExists and the typed getters below can be
            // called on it.
            PropertyMapper me = new PropertyMapper(xmsProps);

                SICoreConnectionProperties cf = new SICoreConnectionProperties();

                #region Copy SIB spesific properties over
                if (me.PropertyExists("XMSC_CONNECTION_TYPE"))
                {
                    int con_type = me.GetIntProperty("XMSC_CONNECTION_TYPE");

                    if (con_type == 3)
                    {
                        cf.BusName = me.GetStringProperty("busName");

                        cf.Transport = TransportChain.InboundBasicMessaging;

                        cf.MulticastInterface = me.GetStringProperty("XMSC_WPM_MULTICAST_INTERFACE");

                        // The subnet is set to an empty string in this branch, whatever the XMS
                        // table holds.
                        cf.Subnet = "";
                        
                        // Only the two SSL settings are forwarded, read straight from the raw
                        // table; a missing key yields null, and assigning null through the indexer
                        // still adds the key, so both keys are present in the new table.
                        Hashtable xmsCommsProperties = new Hashtable();
                        
                        xmsCommsProperties["XMSC_WPM_SSL_CIPHER_SUITE"] = xmsProps["XMSC_WPM_SSL_CIPHER_SUITE"];
                        xmsCommsProperties["XMSC_WPM_SSL_KEYRING_LABEL"] = xmsProps["XMSC_WPM_SSL_KEYRING_LABEL"];
                        cf.XmsCommsProperties = xmsCommsProperties;


                        // LocalAddress is copied as read here, without the blank or "null" check
                        // applied in the RTT branch.
                        cf.LocalAddress = me.GetStringProperty("XMSC_WPM_LOCAL_ADDRESS");

                        // Default is TCP; the multicast property overrides it only for 0, 1 or 2,
                        // and any other number hits the default case and leaves TCP. The same
                        // codes appear in the value table registered for "multicast" in the Sib
                        // admin mapping.
                        SubscriptionProtocol protocol = SubscriptionProtocol.TCP;
                        if (me.PropertyExists("multicast"))
                        {
                            int multicast = me.GetIntProperty("multicast");
                            switch (multicast)
                            {
                                case 0:
                                    protocol = SubscriptionProtocol.TCP;
                                    break;
                                case 1:
                                    protocol = SubscriptionProtocol.Multicast;
                                    break;
                                case 2:
                                    protocol = SubscriptionProtocol.ReliableMulticast;
                                    break;
                                default:
                                    break;
                            }
                        }
                        cf.SubscriptionProtocol = protocol;

                        // Bootstrap parameters are created only when provider endpoints are given;
                        // otherwise BootstrapParameters and the two persistence maps below are
                        // left unset.
                        if (me.PropertyExists("XMSC_WPM_PROVIDER_ENDPOINTS"))
                        {
                            cf.BootstrapParameters = new BootstrapParameters();
                            cf.BootstrapParameters.ProviderEndpoints = me.GetStringProperty("XMSC_WPM_PROVIDER_ENDPOINTS");
                            cf.BootstrapParameters.TargetTransportChain = me.GetStringProperty("XMSC_WPM_TARGET_TRANSPORT_CHAIN");
                            cf.BootstrapParameters.TargetSignificance = me.GetStringProperty("XMSC_WPM_TARGET_SIGNIFICANCE");
                            cf.BootstrapParameters.TargetGroupType = me.GetStringProperty("XMSC_WPM_TARGET_TYPE");
                            cf.BootstrapParameters.TargetGroupName = me.GetStringProperty("XMSC_WPM_TARGET_GROUP");
                            cf.BootstrapParameters.ConnectionProximity = me.GetStringProperty("XMSC_WPM_CONNECTION_PROXIMITY");

                            // Empty or missing targeting values fall back to defaults: transport
                            // chain InboundBasicMessaging, significance Preferred, group type
                            // BusMember and proximity Bus. The target group name gets no default.
                            if (cf.BootstrapParameters.TargetTransportChain == null || cf.BootstrapParameters.TargetTransportChain == "")
                                cf.BootstrapParameters.TargetTransportChain = "InboundBasicMessaging";

                            if (cf.BootstrapParameters.TargetSignificance == null || cf.BootstrapParameters.TargetSignificance == "")
                                cf.BootstrapParameters.TargetSignificance = "Preferred";

                            if (cf.BootstrapParameters.TargetGroupType == null || cf.BootstrapParameters.TargetGroupType == "")
                                cf.BootstrapParameters.TargetGroupType = "BusMember";


                            if (cf.BootstrapParameters.ConnectionProximity == null || cf.BootstrapParameters.ConnectionProximity == "")
                                cf.BootstrapParameters.ConnectionProximity = "Bus";

                            // Read as ints; the XMS values use the numeric codes listed in the Sib
                            // admin value table, for example 25 for ReliableNonPersistent.
                            cf.NonPersistentMap = me.GetIntProperty("XMSC_WPM_NON_PERSISTENT_MAP");
                            cf.PersistentMap = me.GetIntProperty("XMSC_WPM_PERSISTENT_MAP");
                        }

                    }
                    else if (con_type == 2)
                    {
                        // Protocol 1 selects BasicMessaging; every other value, including 0, keeps
                        // InboundBasicMessaging. TransportChainToXMSConnectionProtocol maps
                        // BasicMessaging back to 1.
                        TransportChain chain = TransportChain.InboundBasicMessaging;
                        int ptl = me.GetIntProperty("XMSC_RTT_CONNECTION_PROTOCOL");
                        if (ptl == 1)
                        {
                            chain = TransportChain.BasicMessaging;
                        }

                        cf.HostName = me.GetStringProperty("XMSC_RTT_HOST_NAME");
                        cf.Port = me.GetIntProperty("XMSC_RTT_PORT");
                        cf.Transport = chain;

                        // RTT connections subscribe over TCP regardless of the multicast property.
                        cf.SubscriptionProtocol =
                            SubscriptionProtocol.TCP;
                        string local_addr = me.GetStringProperty("XMSC_RTT_LOCAL_ADDRESS");
                        // Blank text and the literal string "null" are treated like a missing
                        // address, so LocalAddress becomes null in all three cases.
                        if ((local_addr != null) &&
                            (local_addr.Trim().Length != 0) &&
                            (!local_addr.Equals("null")))
                        {
                            cf.LocalAddress = local_addr;
                        }
                        else
                        {
                            cf.LocalAddress = null;
                        }

                        // Any exception while reading the ping interval sets ClientPingInterval to
                        // 0 instead of failing the whole conversion.
                        try
                        {
                            cf.ClientPingInterval = me.GetIntProperty("XMSC_RTT_BROKER_PING_INTERVAL");
                        }
                        catch (Exception) {
                            cf.ClientPingInterval = 0;
                        }
                    }
                }
                #endregion

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToSIConnectionFactoryProperties");
            return cf;
        }

        /// <summary>
        /// Reverse of the protocol selection above: BasicMessaging gives 1, SSLBasicMessaging 2,
        /// OutboundBasicMessaging 3, SSLOutboundBasicMessaging 4, and any other chain,
        /// InboundBasicMessaging included, gives 0. The Enum argument is unboxed to TransportChain,
        /// so an enum of another type throws InvalidCastException.
        /// </summary>
        internal static int TransportChainToXMSConnectionProtocol(Enum Transport)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "TransportChainToXMSConnectionProtocol");
            int ptl = 0;
            TransportChain chain = (TransportChain)Transport;
            if (chain == TransportChain.BasicMessaging)
            {
                ptl = 1;
            }
            else if (chain == TransportChain.SSLBasicMessaging)
            {
                ptl = 2;
            }
            else if (chain == TransportChain.OutboundBasicMessaging)
            {
                ptl = 3;
            }
            else if (chain == TransportChain.SSLOutboundBasicMessaging)
            {
                ptl = 4;
            }

            if (tc.DebugEnabled) Tr.Debug(tc, "TransportChainToXMSConnectionProtocol(): value = " + ptl);
            if (tc.EntryEnabled) Tr.Exit(tc, "TransportChainToXMSConnectionProtocol");
            return ptl;
        }
        #endregion
        #endregion

        #region Mapping Selection Method
        /// <summary>
        /// Return the propertyMapping the specified object type and connection type
        /// </summary>
        private static PropertyMapping GetMapping(ConnectionType connType, ObjectType obType)
        {
            // The try/finally makes the exit trace run on each return inside the switch and also
            // when NotSupportedException is thrown.
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetMapping");

                switch (connType)
                {
                    case ConnectionType.Sib:
                        // Any ObjectType other than AdminObject picks the destination URI table;
                        // the same rule holds in the two cases below.
                        return (obType == ObjectType.AdminObject) ? sibXmsAdminObjectMapping : sibXmsDestinationURIMapping;
                    case ConnectionType.WmqiRtt:
                        return (obType == ObjectType.AdminObject) ? wmqiXmsAdminObjectMapping : wmqiXmsDestinationURIMapping;
                    case ConnectionType.WmqRrc:
                        return (obType == ObjectType.AdminObject) ? wmqXmsAdminObjectMapping : wmqXmsDestinationURIMapping;
                    default:
                        // Connection types without a table are rejected here, so every conversion
                        // method below throws NotSupportedException for them before touching any
                        // entry.
                        throw new NotSupportedException("Connection type : " + connType);
                }                
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetMapping");
            }
        }
        #endregion

        #region Conversion Methods        
        /// <summary>
        /// Converts a whole XMS table into a new native Hashtable without modifying the input. Each
        /// entry goes through PropertyMapping.XmsToNative, so unknown names pass through as they
        /// are, then some native keys are renamed per connection type. Example for WmqRrc:
        /// DEST_NAME first maps to QU, and the switch below turns QU back into DEST_NAME.
        /// </summary>
        internal static Hashtable XmsToNative(IDictionary xmsProps, ConnectionType connType, ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");

            Hashtable nativeProps = new Hashtable();
            PropertyMapping propMap = GetMapping(connType, obType);
            
            foreach (DictionaryEntry xmsEntry in xmsProps)
            {
                DictionaryEntry nativeEntry = propMap.XmsToNative(xmsEntry);
                // Hashtable.Add throws ArgumentException if two input entries end up with the same
                // native name, for example Sib XMSC_USERID and a raw userName entry both becoming
                // userName.
                nativeProps.Add(nativeEntry.Key, nativeEntry.Value);
            }

            // These renames apply only to this bulk path; the single-entry XmsToNative further
            // down returns QU or TOP as they are.
            switch (connType)
            {
                // For Sib, topicSpace maps to itself and is then dropped from the native output;
                // Sib keeps topicName and queueName as its native names.
                case ConnectionType.Sib:
                    // Remove xms specific properties
                    nativeProps.Remove("topicSpace");
                break;

                // The indexer assignment below adds DEST_DISCRIM even when no TOP entry exists,
                // giving it a null value, and Remove of a missing key does nothing, so the result
                // always contains DEST_DISCRIM.
                case ConnectionType.WmqiRtt:
                    // Rename to native destination properties
                    nativeProps["DEST_DISCRIM"] = nativeProps["TOP"];
                    nativeProps.Remove("TOP");

                break;

                // Same pattern for queue and topic: DEST_NAME and DEST_DISCRIM are always present
                // afterwards, null when QU or TOP was missing.
                case ConnectionType.WmqRrc:
                    // Rename to native destination properties
                    nativeProps["DEST_NAME"] = nativeProps["QU"];
                    nativeProps.Remove("QU");
                    nativeProps["DEST_DISCRIM"] = nativeProps["TOP"];
                    nativeProps.Remove("TOP");

                break;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");
            return nativeProps;
        }

        /// <summary>
        /// Converts a whole native table into a new XMS Hashtable. With removeUnrecognised false
        /// every entry is kept and unknown names pass through unchanged; with it true an entry is
        /// dropped when its name is not a registered native name, or when its value is null and the
        /// registered native type is primitive. Example on the WmqiRtt admin table: ("PRI", null)
        /// is dropped because int is primitive, while ("CID", null) survives as ("XMSC_CLIENT_ID",
        /// null) because String is not.
        /// </summary>
        internal static Hashtable NativeToXms(IDictionary nativeProps, ConnectionType connType, ObjectType obType, Boolean removeUnrecognised)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");

            Hashtable xmsProps = new Hashtable();
            PropertyMapping propMap = GetMapping(connType, obType);
            
            foreach (DictionaryEntry nativeEntry in nativeProps)
            {
                Boolean isValidEntry = true;
                // Keys are cast to String, so a non-string key throws InvalidCastException when
                // filtering is on. The || short-circuits, so GetNativeType is only called for a
                // recognised name and never returns null here.
                if (removeUnrecognised)
                {
                    // Don't include unrecognised properties in the output hashtable
                    if (!propMap.IsNativeProperty((String)nativeEntry.Key) || 
                        (nativeEntry.Value == null && propMap.GetNativeType((String)nativeEntry.Key).IsPrimitive))  // Mapping for prop not found
                    {
                        isValidEntry = false;
                    }
                }

                if (isValidEntry)
                {
                    DictionaryEntry xmsEntry = propMap.NativeToXms(nativeEntry);
                    // Add throws ArgumentException if two native entries produce the same XMS
                    // name, for example an unmapped native key that equals a mapped XMS name.
                    xmsProps.Add(xmsEntry.Key, xmsEntry.Value);
                }
                else if (tc.DebugEnabled) Tr.Debug(tc, "Prop removed (unrecognised or primitive type being set to null): " + (String)nativeEntry.Key);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");
            return xmsProps;
        }

        /// <summary>
        /// Converts one name/value pair without the per-connection renames of the bulk method, so
        /// for WmqRrc the name DEST_NAME comes back as QU here.
        /// </summary>
        internal static DictionaryEntry XmsToNative(string xmsPropName, Object xmsPropValue, ConnectionType connType, ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsToNative");
            PropertyMapping propMap = GetMapping(connType, obType);

            DictionaryEntry xmsEntry = new DictionaryEntry(xmsPropName, xmsPropValue);
            DictionaryEntry nativeEntry = propMap.XmsToNative(xmsEntry);

            if (tc.EntryEnabled) Tr.Exit(tc, "XmsToNative");
            return nativeEntry;
        }

        /// <summary>
        /// Single-pair reverse conversion; no filtering of unknown names or null primitives is
        /// applied, unlike the bulk method with removeUnrecognised set.
        /// </summary>
        internal static DictionaryEntry NativeToXms(string nativePropName, Object nativePropValue, ConnectionType connType, ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "NativeToXms");
            PropertyMapping propMap = GetMapping(connType, obType);

            DictionaryEntry nativeEntry = new DictionaryEntry(nativePropName, nativePropValue);
            DictionaryEntry xmsEntry = propMap.NativeToXms(nativeEntry);

            if (tc.EntryEnabled) Tr.Exit(tc, "NativeToXms");
            return xmsEntry;
        }

        /// <summary>
        /// Returns null when the name is not registered in the chosen table; for a name registered
        /// more than once, the first registration's type is returned.
        /// </summary>
        internal static Type GetNativeType(string nativePropName, ConnectionType connType, ObjectType obType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetNativeType");
            PropertyMapping propMap = GetMapping(connType, obType);

            Type nativePropType = propMap.GetNativeType(nativePropName);

            if (tc.EntryEnabled) Tr.Exit(tc, "GetNativeType");
            return nativePropType;
        }
        #endregion

        #region Mapping definition methods
        /// <summary>
        /// Populate the xms to native map <B>sibXmsAdminObjectMapping</B>.
        /// </summary>
        private static void MakeSibToXmsMapForAdminObject()
        {
            // String Properties           
            sibXmsAdminObjectMapping.AddMap("XMSC_PASSWORD", "password", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_USERID", "userName", null, typeof(String), typeof(String));
            // Names that are the same on both sides still need an entry so IsNativeProperty
            // recognises them and their types are known to the filtering NativeToXms.
            sibXmsAdminObjectMapping.AddMap("busName", "busName", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "clientID", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("durableSubscriptionHome", "durableSubscriptionHome", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TEMP_Q_PREFIX", "temporaryQueueNamePrefix", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TEMP_TOPIC_PREFIX", "temporaryTopicNamePrefix", null, typeof(String), typeof(String));

            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_PROVIDER_ENDPOINTS", "providerEndpoints", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_GROUP", "target", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_TRANSPORT_CHAIN", "targetTransportChain", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_MULTICAST_INTERFACE", "multicastInterface", null, typeof(String), typeof(String));

            // Int Properties (mapped)
            ValueMapping vm = new ValueMapping();
            // Maps the XMS multicast codes 0, 1 and 2 to SubscriptionProtocol values; the native
            // lookup key is the enum's name text, so native "ReliableMulticast" converts back to
            // 2.
            vm.AddMap(0, SubscriptionProtocol.TCP);
            vm.AddMap(1, SubscriptionProtocol.Multicast);
            vm.AddMap(2, SubscriptionProtocol.ReliableMulticast);
            // Registered with XMS type int and native type String, so GetNativeType reports String
            // for subscriptionProtocol and a null value is kept by the filtering NativeToXms.
            sibXmsAdminObjectMapping.AddMap("multicast", "subscriptionProtocol", vm, typeof(int), typeof(String));

            vm = new ValueMapping();
            // Identity table: listed values map to themselves, and values not listed are also kept
            // as they are by the PropertyMapping fallback.
            vm.AddMap("Preferred", "Preferred");
            vm.AddMap("Required", "Required");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_SIGNIFICANCE", "targetSignificance", vm, typeof(String), typeof(String));

            vm = new ValueMapping();
            vm.AddMap("BusMember", "BusMember");
            vm.AddMap("Custom", "Custom");
            vm.AddMap("ME", "ME");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_TARGET_TYPE", "targetType", vm, typeof(String), typeof(String));

            vm = new ValueMapping();
            vm.AddMap("Bus", "Bus");
            vm.AddMap("Host", "Host");
            vm.AddMap("Cluster", "Cluster");
            vm.AddMap("Server", "Server");
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_CONNECTION_PROXIMITY", "connectionProximity", vm, typeof(String), typeof(String));

            vm = new ValueMapping();
            // Read-ahead codes: XMS -1 becomes "AsConnection", and native "AlwaysOff" comes back
            // as 0.
            vm.AddMap(1, "AlwaysOn");
            vm.AddMap(0, "AlwaysOff");
            vm.AddMap(-2, "Default");
            vm.AddMap(-1, "AsConnection");

            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_READ_AHEAD", "readAhead", vm, typeof(int), typeof(String));


            vm = new ValueMapping();
            // Quality-of-service codes, for example 25 to and from "ReliableNonPersistent" and 0
            // to and from "None".
            vm.AddMap(45, "AssuredPersistent");
            vm.AddMap(5, "BestEffortNonPersistent");
            vm.AddMap(15, "ExpressNonPersistent");
            vm.AddMap(25, "ReliableNonPersistent");
            vm.AddMap(35, "ReliablePersistent");
            vm.AddMap(0, "None");

            // Both XMS names share this one ValueMapping object, so an entry added to it later
            // would change both properties.
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_NON_PERSISTENT_MAP", "nonPersistentMapping", vm, typeof(int), typeof(String));
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_PERSISTENT_MAP", "persistentMapping", vm, typeof(int), typeof(String));

            // Long Properties
            sibXmsAdminObjectMapping.AddMap("timeToLive", "timeToLive", null, typeof(long), typeof(long));

            // Int Properties
            sibXmsAdminObjectMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));

            // Boolean Properties
            sibXmsAdminObjectMapping.AddMap("XMSC_WPM_INHIBIT_DESTINATION", "inhibitJMSDest", null, typeof(bool), typeof(bool));

            //DestinationURI Properties
            sibXmsAdminObjectMapping.AddMap("topicSpace", "topicSpace", null, typeof(String), typeof(String));
            // Sib native names for destinations are topicName and queueName; the bulk XmsToNative
            // does not rename these afterwards, unlike the TOP and QU names of the WMQ tables.
            sibXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "topicName", null, typeof(String), typeof(String));
            sibXmsAdminObjectMapping.AddMap("DEST_NAME", "queueName", null, typeof(String), typeof(String));

            vm = new ValueMapping();
            // Delivery mode codes -2, 1 and 2 map to Application, NonPersistent and Persistent;
            // any other number has no entry and passes through unchanged.
            vm.AddMap(-2, "Application");
            vm.AddMap(1, "NonPersistent");
            vm.AddMap(2, "Persistent");
            sibXmsAdminObjectMapping.AddMap("deliveryMode", "deliveryMode", vm, typeof(int), typeof(String));
        }

        /// <summary>
        /// Populate the native to xms map <B>sibXmsDestinationURIMapping</B>.
        /// </summary>
        private static void MakeSibToXmsMapForDestinationURI()
        {
            // Long Properties
            sibXmsDestinationURIMapping.AddMap("timeToLive", "timeToLive", null, typeof(long), typeof(long));

            // Int Properties
            sibXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));

            // String Properties
            sibXmsDestinationURIMapping.AddMap("busName", "busName", null, typeof(String), typeof(String));

            // A new ValueMapping per table, with the same delivery-mode and read-ahead codes as
            // the Sib admin table. This table holds only these few properties, so the filtering
            // NativeToXms drops any other native name for Sib destination URIs.
            ValueMapping vm = new ValueMapping();
            vm.AddMap(-2, "Application");
            vm.AddMap(1, "NonPersistent");
            vm.AddMap(2, "Persistent");
            sibXmsDestinationURIMapping.AddMap("deliveryMode", "deliveryMode", vm, typeof(int), typeof(String));

            vm = new ValueMapping();
            vm.AddMap(1, "AlwaysOn");
            vm.AddMap(0, "AlwaysOff");
            vm.AddMap(-2, "Default");
            vm.AddMap(-1, "AsConnection");

            sibXmsDestinationURIMapping.AddMap("XMSC_WPM_READ_AHEAD", "readAhead", vm, typeof(int), typeof(String));
        }


        /// <summary>
        /// Populate the xms to native map <B>wmqiXmsAdminObjectMapping</B>.
        /// </summary>
        private static void MakeWmqiToXmsMapForAdminObject()
        {
            // String Properties
            wmqiXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "CID", null, typeof(String), typeof(String));
            // XMSC_RTT_PORT is an int on both sides, which lets the filtering NativeToXms drop a
            // null PORT as a null primitive.
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_HOST_NAME", "HOST", null, typeof(String), typeof(String));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_PORT", "PORT", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_LOCAL_ADDRESS", "LA", null, typeof(String), typeof(String));
            // Only protocol 1 is translated, to native 2, and native 2 back to 1; any other value
            // passes through unchanged in either direction.
            ValueMapping vm = new ValueMapping();
            vm.AddMap(1, 2);
            wmqiXmsAdminObjectMapping.AddMap("XMSC_RTT_CONNECTION_PROTOCOL", "TRAN", vm, typeof(int), typeof(int));

            // TOP is the native name only inside the mapping; the bulk XmsToNative renames TOP to
            // DEST_DISCRIM afterwards.
            wmqiXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(String), typeof(String));

            // Int Properties
            wmqiXmsAdminObjectMapping.AddMap("priority", "PRI", null, typeof(int), typeof(int));

            // Long Properties
            wmqiXmsAdminObjectMapping.AddMap("timeToLive", "EXP", null, typeof(long), typeof(long));

            // Int Properties
            wmqiXmsAdminObjectMapping.AddMap("multicast", "MCAST", null, typeof(int), typeof(int));

            // String Properties
            wmqiXmsAdminObjectMapping.AddMap("targetClient", "TC", null, typeof(String), typeof(String));
            wmqiXmsAdminObjectMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(String), typeof(String));

            wmqiXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ_QMGR", "BPQM", null, typeof(String), typeof(String));

            // ISimpleClient properties
            wmqiXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqiXmsAdminObjectMapping.AddMap("encoding", "ENC", null, typeof(String), typeof(String));
            wmqiXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));

            // Int Properties - mapped
            vm = new ValueMapping();
            // Identity table for delivery modes -2, -1, 1 and 2; values outside it are kept as
            // they are.
            vm.AddMap(-2, -2);
            vm.AddMap(-1, -1);
            vm.AddMap(1, 1);
            vm.AddMap(2, 2);
            wmqiXmsAdminObjectMapping.AddMap("deliveryMode", "PER", vm, typeof(int), typeof(int));
        }

        /// <summary>
        /// Populate the xms to native map <B>wmqiXmsDestinationURIMapping</B>.
        /// </summary>
        private static void MakeWmqiToXmsMapForDestinationURI()
        {
            // Long Properties
            wmqiXmsDestinationURIMapping.AddMap("timeToLive", "expiry", null, typeof(long), typeof(long));

            // Int Properties
            wmqiXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));

            // Int Properties
            wmqiXmsDestinationURIMapping.AddMap("multicast", "multicast", null, typeof(int), typeof(int));

            // String Properties
            wmqiXmsDestinationURIMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(String), typeof(String));

            // Int Properties - mapped
            ValueMapping vm = new ValueMapping();
            // Same delivery-mode identity table, but here it maps to the native name persistence,
            // whereas the admin table uses PER; timeToLive likewise becomes expiry instead of EXP.
            vm.AddMap(-2, -2);
            vm.AddMap(-1, -1);
            vm.AddMap(1, 1);
            vm.AddMap(2, 2);
            wmqiXmsDestinationURIMapping.AddMap("deliveryMode", "persistence", vm, typeof(int), typeof(int));
        }

        /// <summary>
        /// Populate the xms to native map <B>wmqXmsAdminObjectMapping</B>.
        /// </summary>
        private static void MakeWmqToXmsMapForAdminObject()
        {
            // Connection mode values 0 and 1 map to themselves; other values pass through by the
            // PropertyMapping fallback.
            ValueMapping shareConvMapper = new ValueMapping();
            shareConvMapper.AddMap(0, 0);
            shareConvMapper.AddMap(1, 1);

            // Delivery-mode identity table, used for deliveryMode at the end of this method.
            ValueMapping XmsNativeMapper = new ValueMapping();
            XmsNativeMapper.AddMap(-2, -2);
            XmsNativeMapper.AddMap(-1, -1);
            XmsNativeMapper.AddMap(1, 1);
            XmsNativeMapper.AddMap(2, 2);


            // Int properties
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CONNECTION_MODE", "TRAN", shareConvMapper, typeof(int), typeof(int));

            // String Properties
            wmqXmsAdminObjectMapping.AddMap("XMSC_CLIENT_ID", "CID", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_QUEUE_MANAGER", "QMGR", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_HOST_NAME", "HOST", null, typeof(String), typeof(String));
            // PORT is registered as String here, unlike the int PORT of the RTT table, so a null
            // PORT is not filtered out as a null primitive.
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PORT", "PORT", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CHANNEL", "CHAN", null, typeof(String), typeof(String));
            // CCSID, failIfQuiesce and brokerVersion are registered again further down with int
            // types; IndexOf stops at the first entry, so these String registrations decide what
            // GetNativeType and GetXmsType return for them.
            wmqXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT", "RCX", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RECEIVE_EXIT_INIT", "RCXI", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT", "SCX", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SECURITY_EXIT_INIT", "SCXI", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT", "SDX", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SEND_EXIT_INIT", "SDXI", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SYNCPOINT_ALL_GETS", "SPAG", null, typeof(String), typeof(String));


            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_USE_CONNECTION_POOLING", "UCP", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_POLLING_INTERVAL", "PINT", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_RESCAN_INTERVAL", "RINT", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MSG_BATCH_SIZE", "MBS", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_LOCAL_ADDRESS", "LA", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_CONTROLQ", "BCON", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ", "BPUB", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_SUBQ", "BSUB", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_QMGR", "BQM", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_MESSAGE_SELECTION", "MSEL", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_PUB_ACK_INTERVAL", "PAI", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_STATUS_REFRESH_INTERVAL", "SRI", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SUBSCRIPTION_STORE", "SUBST", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_LEVEL", "CL", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_CLEANUP_INTERVAL", "CLINT", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SPARSE_SUBSCRIPTIONS", "SSUBS", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMPORARY_MODEL", "TM", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_TEMP_Q_PREFIX", "TQPFX", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CERT_STORES", "SCRL", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_CIPHER_SUITE", "SCPHS", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_FIPS_REQUIRED", "SFIPS", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_PEER_NAME", "SPEER", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_SSL_KEY_RESETCOUNT", "SRC", null, typeof(String), typeof(String));

            // QU and TOP are the mapped native names; the bulk XmsToNative renames them to
            // DEST_NAME and DEST_DISCRIM afterwards.
            wmqXmsAdminObjectMapping.AddMap("DEST_NAME", "QU", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(String), typeof(String));


            // Int Properties
            wmqXmsAdminObjectMapping.AddMap("priority", "PRI", null, typeof(int), typeof(int));

            // Long Properties
            wmqXmsAdminObjectMapping.AddMap("timeToLive", "EXP", null, typeof(long), typeof(long));

            // Int Properties
            wmqXmsAdminObjectMapping.AddMap("multicast", "MCAST", null, typeof(int), typeof(int));

            // String Properties
            wmqXmsAdminObjectMapping.AddMap("targetClient", "TC", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(String), typeof(String));

            wmqXmsAdminObjectMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("XMSC_WMQ_BROKER_PUBQ_QMGR", "BPQM", null, typeof(String), typeof(String));

            // ISimpleClient properties            
            wmqXmsAdminObjectMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqXmsAdminObjectMapping.AddMap("encoding", "ENC", null, typeof(String), typeof(String));
            wmqXmsAdminObjectMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));

            // Int Properties - mapped
            wmqXmsAdminObjectMapping.AddMap("deliveryMode", "PER", XmsNativeMapper, typeof(int), typeof(int));
        }

        /// <summary>
        /// Populate the xms to native map <B>wmqXmsDestinationURIMapping</B>.
        /// </summary>
        private static void MakeWmqToXmsMapForDestinationURI()
        {
            // This method's own delivery-mode identity table, used for the persistence property at
            // its end.
            ValueMapping XmsNativeMapper = new ValueMapping();
            XmsNativeMapper.AddMap(-2, -2);
            XmsNativeMapper.AddMap(-1, -1);
            XmsNativeMapper.AddMap(1, 1);
            XmsNativeMapper.AddMap(2, 2);

            // String Properties
            wmqXmsDestinationURIMapping.AddMap("DEST_NAME", "QU", null, typeof(String), typeof(String));
            // DEST_NAME above and DEST_DISCRIM here use the same QU and TOP names as the admin
            // table, so the bulk renaming applies to destination URIs too.
            wmqXmsDestinationURIMapping.AddMap("DEST_DISCRIM", "TOP", null, typeof(String), typeof(String));

            // Int Properties
            wmqXmsDestinationURIMapping.AddMap("priority", "priority", null, typeof(int), typeof(int));

            // Long Properties
            wmqXmsDestinationURIMapping.AddMap("timeToLive", "expiry", null, typeof(long), typeof(long));

            // Int Properties
            wmqXmsDestinationURIMapping.AddMap("multicast", "multicast", null, typeof(int), typeof(int));

            // String Properties
            wmqXmsDestinationURIMapping.AddMap("targetClient", "TC", null, typeof(String), typeof(String));
            wmqXmsDestinationURIMapping.AddMap("brokerDurSubQueue", "BDSUB", null, typeof(String), typeof(String));

            wmqXmsDestinationURIMapping.AddMap("brokerVersion", "BVER", null, typeof(int), typeof(int));

            // ISimpleClient properties
            wmqXmsDestinationURIMapping.AddMap("CCSID", "CCS", null, typeof(int), typeof(int));
            wmqXmsDestinationURIMapping.AddMap("encoding", "ENC", null, typeof(String), typeof(String));
            wmqXmsDestinationURIMapping.AddMap("failIfQuiesce", "FIQ", null, typeof(int), typeof(int));

            // Int Properties - mapped
            wmqXmsDestinationURIMapping.AddMap("deliveryMode", "persistence", XmsNativeMapper, typeof(int), typeof(int));
        }

        #endregion
        
        /// <summary>
        /// The XMS table passed to the constructor, held by reference; GetObjectProperty and
        /// SetObjectProperty work directly on it.
        /// </summary>
        private Hashtable propertiesToMap;
    }
}
