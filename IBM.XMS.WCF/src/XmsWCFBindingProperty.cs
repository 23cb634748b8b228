namespace IBM.XMS.WCF
{
    /// <summary>
    /// Class which holds the valid values which can be used on the binding element UsageMode property
    /// </summary>
    public static class XmsWCFBindingProperty
    {
        /// <summary>
        /// Indicates that the client should always use Client Mode-Unmanaged rather than the
        /// value specified in the destination URI.
        /// </summary>
        public const int CLIENT_UNMANAGED = 1;
        /// <summary>
        /// Indicates that the client should use the value specified in the destination URI rather
        /// than the CLIENT_UNMANAGED.
        /// </summary>
        public const int AS_URI = 0;

        /// <summary>
        /// This field is never read by the code in this class.
        /// </summary>
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsWCFBindingProperty));
    }
}
