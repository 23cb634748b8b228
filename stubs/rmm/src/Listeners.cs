// Stand-in for the outside reliable-multicast receiver library (com_ibm_rmm_receiver): the three
// interfaces its users implement.
using System;
using System.Net;

namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// Receives the messages of a topic or of the streams a stream set accepted, and the events of
    /// those streams.
    /// </summary>
    public interface MessageListener
    {
        void onMessage(byte[] msg);

        void onEvent(Event e);
    }

    /// <summary>
    /// Asked once for each new stream reaching a stream-set receiver; the streams it accepts are
    /// delivered to the stream set's listener.
    /// </summary>
    public interface StreamSelector
    {
        bool acceptStream(byte[] streamTag, int taglen, long streamId, IPAddress sourceAddr, int sourcePort);
    }

    /// <summary>
    /// Told what the receiver does (debug events) and what goes wrong (log events). The
    /// parameters are always strings.
    /// </summary>
    public interface LogEventListener
    {
        void onDebugEvent(int msgKey, object[] parms, object caller, string module);

        void onLogEvent(int msgKey, object[] parms, Exception ex, string module);
    }
}
