namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The envelope schema every broker (WMQI) message is encoded with. The message classes use its
    /// accessor numbers as literals (WmqiHdrsImpl, WmqiMessageFactoryImpl, the *Impl classes) or
    /// through WIRE and WAIMT.
    /// </summary>
    internal sealed class WmqiEnvelopAccess
    {
        public static WmqiEnvelopSchema schema = new WmqiEnvelopSchema();
    }
}
