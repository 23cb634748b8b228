// Stand-in for the outside reliable-multicast receiver library (com_ibm_rmm_receiver): the event a
// receiver reports to its message listener.
using System;

namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// Something that happened to a stream: its end, lost packets, a new producer. The stand-in
    /// raises END_OF_STREAM (the receiver stopped) and NEW_PRODUCER (a stream was accepted).
    /// </summary>
    public class Event
    {
        public const int END_OF_STREAM = 1;
        public const int UNRECOVERED_LOSS_DETECTED = 2;
        public const int LOSS_DETECTED = 3;
        public const int UANACK_DETECTED = 4;
        public const int NEW_PRODUCER = 5;
        public const int APP_NACK_DETECTED = 6;
        public const int UNRECOVERED_PREFIX_LOSS_DETECTED = 7;
        public const int NEW_RSTREAM_DETECTED = 8;
        public const int CACHE_INITIALIZATION_STATE = 9;

        private int type;
        private string description;
        private object sourceAddress;
        private int sourcePort;
        private int intField;
        private object streamTag;

        public Event(int type, string description, object sourceAddress, int sourcePort, int intField, object streamTag)
        {
            this.type = type;
            this.description = description;
            this.sourceAddress = sourceAddress;
            this.sourcePort = sourcePort;
            this.intField = intField;
            this.streamTag = streamTag;
        }

        public int getType() { return type; }

        public string getDescription() { return description; }

        public object getSourceAddress() { return sourceAddress; }

        public int getSourcePort() { return sourcePort; }

        public int getIntField() { return intField; }

        public object getStreamTag() { return streamTag; }

        public override string ToString()
        {
            return "Event " + type + " (" + description + ") from " + sourceAddress + ":" + sourcePort;
        }
    }
}
