/*
 * Holds the configuration attribute names for the binding settings; the received message size
 * setting is spelled maxMessageSize, not maxReceivedMessageSize.
 */
using System;


namespace IBM.XMS.WCF
{
    static class XmsConfigurationStrings
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConfigurationStrings));


        public const String MaxBufferPoolSize = "maxBufferPoolSize";
        public const String MaxReceivedMessageSize = "maxMessageSize";
        public const String ClientConnectionMode = "clientConnectionMode";
        public const String MaxConcurrentCalls = "maxConcurrentCalls";
    }
}
