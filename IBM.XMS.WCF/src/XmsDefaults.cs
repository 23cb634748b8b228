/*
 * Gives the default values for the buffer pool size, the received message size, the client
 * connection mode and the concurrency limit, named like the matching XmsConfigurationStrings
 * entries.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace IBM.XMS.WCF
{
    static class XmsDefaults
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsDefaults));


        // constants
        internal const long MaxBufferPoolSize = 0x10000;
        internal const int MaxReceivedMessageSize = 0x500000;
        internal const int ClientConnectionMode = 0;
        internal const int MaxConcurrentCalls = 16;
    }
}
