/*
 * Holds the namespace URI, prefix and assertion name strings for the transport; the prefix and the
 * assertion name share one value.
 */
using System;


namespace IBM.XMS.WCF
{
    static class XmsPolicyStrings
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsPolicyStrings));


        public const String XmsNamespace = "http://www.xmsvendor.example/xmlns/prod/wmq/xms/wcf/soapjms";
        public const String Prefix = "ibmxms";

        public const String TransportAssertion = "ibmxms";
    }
}
