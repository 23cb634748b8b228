namespace IBM.XMS.SIB.Comms.Client.ProxyQueue
{
    using IBM.XMS.Formats.MFP;

    /// <summary>
    /// The proxy queue of a browser session.
    /// </summary>
    interface IBrowserProxyQueue : IProxyQueue
    {
        BrowserSessionProxy IBrowserSession { set; }
        IJsMessage Next();
        void Reset();
        void Close();
    }
}
