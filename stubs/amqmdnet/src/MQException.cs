// Stand-in for the outside queue-manager client library (amqmdnet): the exceptions its calls throw.
using System;

namespace IBM.WMQ
{
    /// <summary>A failed queue-manager call: completion code and reason code.</summary>
    public class MQException : Exception
    {
        public const int MQCC_FAILED = MQC.MQCC_FAILED;
        public const int MQRC_NONE = MQC.MQRC_NONE;
        public const int MQRC_SELECTOR_NOT_FOR_TYPE = MQC.MQRC_SELECTOR_NOT_FOR_TYPE;

        private readonly int completionCode;
        private readonly int reasonCode;

        public MQException(int completionCode, int reasonCode)
            : this(completionCode, reasonCode, null)
        {
        }

        public MQException(int completionCode, int reasonCode, object source)
            : base("CompCode: " + completionCode + ", Reason: " + reasonCode, source as Exception)
        {
            this.completionCode = completionCode;
            this.reasonCode = reasonCode;
        }

        public int CompCode { get { return completionCode; } }
        public int CompletionCode { get { return completionCode; } }
        public int Reason { get { return reasonCode; } }
        public int ReasonCode { get { return reasonCode; } }
    }
}

namespace IBM.WMQ.Nmqi
{
    /// <summary>A failure inside the NMQI layer, with its completion and reason codes.</summary>
    public class NmqiException : Exception
    {
        private readonly int compCode;
        private readonly int reason;

        public NmqiException(int compCode, int reason)
            : base("CompCode: " + compCode + ", Reason: " + reason)
        {
            this.compCode = compCode;
            this.reason = reason;
        }

        public int CompCode { get { return compCode; } }
        public int Reason { get { return reason; } }
    }
}
