using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
    /// <summary>
    /// A channel factory is a singleton that creates new ISocketChannel
    /// objects. Doing it this way allows a layered approach to channel
    /// implementation within the same connection or call.
    /// For example: create a TCP ISocketChannel; wrap it in an SSL
    /// ISocketChannel; wrap that with an HTTP ISocketChannel; wrap that in an
    /// HTTP tunnel-aware ISocketChannel that may make socket or HTTP channel
    /// calls inside.
    /// </summary>
    public abstract class InboundChannelFactory
    {
        public static IChannel CreateInboundHTTPChannel(IChannel chan1, IChannel chan2)
        {
            return new InboundHttpChannel(chan1, chan2);
        }
        public static IChannel CreateInboundHTTPTunnelChannel(IChannel httpChan)
        {
            // The cast throws InvalidCastException unless httpChan is an InboundHttpChannel, for
            // example one made by CreateInboundHTTPChannel.
            return new InboundHttpTunnelChannel((InboundHttpChannel)httpChan);
        }

    }
}
