using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl 
{
    /// <summary> 
    /// Centralized storage of constants required by the client.
    /// 
    /// These are not constants that are exposed to the user, 
    /// instead, they are XMS Client IMPL constants.
    /// </summary>

    public struct XMSInternalConstants 
    {
            // Message types - internal string constants
        public const string MESSAGE_CLASS_NONE    = "XMS_MESSAGE_TYPE_BASE";
        /// <summary>
        /// These names tag each message type. MESSAGE_CLASS_NONE is the base message with no typed
        /// body.
        /// </summary>
        public const string MESSAGE_CLASS_TEXT    = "XMS_MESSAGE_TYPE_TEXT";
        public const string MESSAGE_CLASS_OBJECT  = "XMS_MESSAGE_TYPE_OBJECT";
        public const string MESSAGE_CLASS_MAP     = "XMS_MESSAGE_TYPE_MAP";
        public const string MESSAGE_CLASS_STREAM  = "XMS_MESSAGE_TYPE_STREAM";
        public const string MESSAGE_CLASS_BYTES   = "XMS_MESSAGE_TYPE_BYTES";
  
        // Bit-mapped PSB flags for collecting anomaly messages
        public const int PSB_REPLY_DATA_MISSING = 0x01;

        /// <summary>
        /// Key name, not a message code. It is stored as a plain string.
        /// </summary>
        public const string BLOCKED_DESTINATION = "blockedDestinationCode";

        // Bit masks for use with MapMessage and StreamMessage encoded types
        public const int ENC_INTEGER_MASK = 0x000f;
        /// <summary>
        /// The integer mask covers the low four bits and the float mask covers bits 8 to 11, so the
        /// two fields never overlap when decoding a type code.
        /// </summary>
        public const int ENC_FLOAT_MASK   = 0x0f00;

        /// <summary>
        /// Fully qualified type names, presumably resolved by name when the provider factory is
        /// loaded.
        /// </summary>
        public const string WPM_FACTORY_FACTORY =  
                                "IBM.XMS.Provider.WpmFactoryFactoryImpl";
        public const string WMQI_FACTORY_FACTORY =
                                "IBM.XMS.Provider.WmqiFactoryFactoryImpl";
        public const string WMQ_FACTORY_FACTORY =
                                "IBM.XMS.WMQ.WmqFactoryFactoryImpl";
        public const string XMS_IMPL_ASSEMBLY = "IBM.XMS.Impl.XmsFactoryFactoryImpl";
        public const string XMS_UTIL_ASSEMBLY = "IBM.XMS.Util";   
        public const string XMS_API_RESOURCE_BUNDLE = "IBM.XMS.NLS.XMSAPMessages";

        public const string WPM_PROVIDER = "IBM.XMS.Impl";
        /// <summary>
        /// Same value as WPM_PROVIDER, so providerNames contains that entry twice.
        /// </summary>
        public const string WMQI_PROVIDDER = "IBM.XMS.Impl";
        public const string WMQ_PROVIDER = "IBM.XMS.WMQ";
        public const string MQTT_PROVIDER = "IBM.XMS.MQTT";

        /// <summary>
        /// This list is static and mutable, so any change to it is seen by every user in the
        /// process.
        /// </summary>
        public static System.Collections.ArrayList providerNames = new System.Collections.ArrayList(
            new string[]{WPM_PROVIDER, WMQI_PROVIDDER, WMQ_PROVIDER, MQTT_PROVIDER});
    }
}
