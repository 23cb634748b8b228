/*
 * Holds the two WS-Addressing namespace URIs, one for WS-Addressing 1.0 and one for the August
 * 2004 submission, as internal string constants for the assembly.
 */
using System;


namespace IBM.XMS.WCF
{
    static class AddressingVersionConstants
    {
        // static fields
        static readonly TraceHelper trace_ = new TraceHelper(typeof(AddressingVersionConstants));
        
        
        // constants
        internal const String WSAddressing10NameSpace = "http://www.w3.org/2005/08/addressing";
        internal const String WSAddressingAugust2004NameSpace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
    }
}
