/*
 * Holds the message codes used as keys into the CWSMQMessages resource bundle, plus one helper
 * that turns a code and its inserts into text. Callers pass a constant, such as INBOUND_MSG_ERROR,
 * either straight to GetMessage or to XMSErrUtils.NewException, which the browser enumerator uses
 * to build a MessageConversionFailed. GetMessage holds no state of its own and keeps no call
 * order. It depends only on the static trace component, which is registered under the
 * XmsMessageImpl type and supplies the NLS helper that formats the text.
 */
using System;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Manages the constants for the XMS messages
    /// </summary>
    public class XmsErrorMessages
    {
        /// <summary>
        /// Prefix shared by every code below. Each code is this prefix followed by a four-digit
        /// number.
        /// </summary>
        public const string NAMESPACE = "XMSCC";
        /// <summary>
        /// Each value is written out in full rather than built from NAMESPACE, so changing
        /// NAMESPACE leaves every code as it is. Because these are const fields, C# copies their
        /// values into any assembly that uses them, so a changed value only reaches callers after
        /// they are rebuilt.
        /// </summary>
        public const string INITIALIZATION_ERROR = "XMSCC0001";
        public const string INVALID_CLIENTID = "XMSCC0002";
        public const string INVALID_DESTINATION_VALUE = "XMSCC0003";
        public const string RECEIVE_ON_A_STOPPED_CONNECTION = "XMSCC0004";
        public const string INVALID_VALUE = "XMSCC0005";
        /// <summary>
        /// The numbers are not contiguous (0005 is followed by 0007), so a code cannot be worked
        /// out from its place in this list. Each string must match a key in the resource bundle
        /// exactly.
        /// </summary>
        public const string EXCEPTION_RECEIVED = "XMSCC0007";
        public const string CONNECTION_CLOSED = "XMSCC0008";
        public const string MGD_ENV = "XMSCC0011";
        public const string INVALID_OP_FOR_NONTRANS_SESSION = "XMSCC0014";
        public const string SESSION_CLOSED = "XMSCC0020";
        public const string INVALID_OP_FOR_TRANS_SESSION = "XMSCC0021";
        public const string PRODUCER_CLOSED = "XMSCC0026";
        public const string NO_DEST_SPECIFIED_ON_SEND = "XMSCC0029";
        public const string DEST_SPECIFIED_ON_SEND = "XMSCC0030";
        public const string CONSUMER_CLOSED = "XMSCC0032";
        public const string ASYNC_IN_PROGRESS = "XMSCC0033";
        /// <summary>
        /// Kept as it stands; the name is used as written wherever it is referenced.
        /// </summary>
        public const string ML_THREW_EXCPTN = "XMSCC0037";
        public const string INVALID_OBJECT_TYPE = "XMSCC0039";
        /// <summary>
        /// Used by the browser enumerator when a provider message cannot be converted. The message
        /// itself is passed as the insert.
        /// </summary>
        public const string INBOUND_MSG_ERROR = "XMSCC0040";
        public const string INVALID_TYPE_CONVERSION = "XMSCC0041";
        public const string FIELD_NOT_SET = "XMSCC0042";
        public const string INVALID_FIELD_NAME = "XMSCC0043";
        public const string READ_ONLY_MESSAGE_BODY = "XMSCC0044";
        public const string READ_ONLY_MESSAGE_PROPERTY = "XMSCC0045";
        public const string WRITE_ONLY_MESSAGE_BODY = "XMSCC0046";
        public const string MSG_CREATE_FAILED = "XMSCC0048";
        public const string INVALID_PROPNAME = "XMSCC0049";
        public const string RESERVED_PROPNAME = "XMSCC0050";
        public const string XMS_IBM_INVALID_TYPE = "XMSCC0051";
        public const string SERIALIZATION_EXCEPTION = "XMSCC0052";
        public const string DESERIALIZATION_EXCEPTION = "XMSCC0053";
        public const string NO_MESSAGE_AVAILABLE = "XMSCC0054";
        /// <summary>
        /// A different code from CONN_BROWSER_CLOSED below (0055 against 0094), so the two
        /// closed-browser cases produce different text.
        /// </summary>
        public const string BROWSER_CLOSED = "XMSCC0055";
        public const string NULL_BUFFER = "XMSCC0059";
        public const string END_STREAM = "XMSCC0060";
        public const string INCOMPLETE_BYTE_ARRAY = "XMSCC0061";
        public const string NULL_CHAR = "XMSCC0062";
        public const string BAD_ENCODING = "XMSCC0063";
        public const string DATA_STREAM_PROBLEM = "XMSCC0064";
        public const string END_BYTESMESSAGE = "XMSCC0065";
        public const string UTF8_CONV = "XMSCC0066";
        public const string WRITE_PROBLEM = "XMSCC0067";
        public const string BAD_OBJECT = "XMSCC0083";
        public const string PROPERTY_NOT_SET = "XMSCC0084";
        public const string DESTINATION_NOT_SPECIFIED = "XMSCC0085";
        public const string INVALID_BATCH_SIZE = "XMSCC0086";
        public const string SESSIONPOOL_NOT_SPECIFIED = "XMSCC0087";
        public const string NO_SESSION_AVAILABLE = "XMSCC0088";
        public const string INVALID_SESSION = "XMSCC0089";
        public const string UNABLE_TO_LOAD_PROVIDER_FACTORY = "XMSCC0091";
        public const string INVALID_CONNECTION_TYPE = "XMSCC0092";
        public const string INVALID_DEST_FOR_DURABLE = "XMSCC0093";
        /// <summary>
        /// Another closed-browser code, separate from BROWSER_CLOSED above.
        /// </summary>
        public const string CONN_BROWSER_CLOSED = "XMSCC0094";
        public const string INVALID_DEST_NAME = "XMSCC0095";
        public const string BAD_ACKMODE = "XMSCC0097";
        public const string NULL_MESSAGE = "XMSCC0098";
        public const string BAD_DESTINATION = "XMSCC0099";
        public const string NULL_SUBSCRIPTION_NAME = "XMSCC0100";
        public const string NULL_CLIENTID = "XMSCC0101";
        public const string INVALID_MESSAGE_PROPNAME = "XMSCC0102";
        public const string NULL_OBJECT = "XMSCC0103";
        public const string INVALID_MESSAGE_TYPE_CONVERSION = "XMSCC0105";
        public const string NO_XA_RESOURCE = "XMSCC0106";
        public const string BAD_TIMEOUT = "XMSCC0107";
        public const string NO_ASF_MESSAGE = "XMSCC0108";
        public const string MDB_THREW_EXCEPTION = "XMSCC0109";
        public const string EXCEPTION_DELIVERING_TO_MDB = "XMSCC0110";
        /// <summary>
        /// Codes from 1000 upward sit in separate ranges from the low-numbered general codes.
        /// </summary>
        public const string EXCEPTION_LISTENER_EXCEPTION_THROWN = "XMSCC1026";
        /// <summary>
        /// Sits next to EXCEPTION_LISTENER_EXCEPTION_THROWN (1026 and 1027), and the two are
        /// separate keys with their own text.
        /// </summary>
        public const string EXCEPTION_LISTENER_FAILED = "XMSCC1027";
        public const string MQXMS_E_NOT_ALLOWED_WITH_XA = "XMSCC1069";
        public const string BATCH_SIZE = "XMSCC1083";
        public const string NULL_POOL = "XMSCC1084";
        public const string NULL_PARAMETER = "XMSCC1093";
        public const string INVALID_QUANTITY_HINT = "XMSCC1094";
        public const string INVALID_MESSAGE_REFERENCE = "XMSCC1096";
        public const string INVALID_DOMAIN_SPECIFIC_OPERATION = "XMSCC1112";
        /// <summary>
        /// Codes from 3000 upward cover temporary destinations, client IDs and exception listeners.
        /// </summary>
        public const string TEMP_QUEUE_DEST_INUSE = "XMSCC3002";
        /// <summary>
        /// Every value in the 3000 range is unique across the whole list, so each code maps to
        /// exactly one bundle entry.
        /// </summary>
        public const string INVALID_USE_OF_TEMP_DEST = "XMSCC3003";
        public const string TEMP_DEST_DELETED = "XMSCC3019";
        public const string TEMP_TOPIC_DEST_INUSE = "XMSCC3025";
        public const string CLIENTID_FIXED = "XMSCC3031";
        public const string CLIENTID_NO_RESET = "XMSCC3032";
        public const string CLOSE_IN_MSG_LISTENER = "XMSCC3033";
        public const string IGNORE_EX_NO_EXPT_LSTNR = "XMSCC3034";
        public const string EX_TYPE_NOT_REQUIRED_FOR_EXPT_LSTNR = "XMSCC3035";
        public const string EXPT_LSTNR_FIRED = "XMSCC3036";
        public const string MQXMS_PS_NULL_NAME = "XMSCC3039";

        // Use ResourceBundle for NLS strings.
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageImpl),
                                                                "XmsClientImpl",
                                                                "IBM.XMS.NLS.CWSMQMessages");
        
        /// <summary>
        /// Looks up the text for a code from the resource bundle registered on the trace component
        /// and fills in the inserts in order. The key should be one of the constants above.
        /// </summary>
        public static string GetMessage(string key, object[] inserts)
        {
            // Passes the key and inserts straight to the formatter, with no check here that the
            // key exists. The key is the constant's value, not its name. For example,
            // GetMessage(INBOUND_MSG_ERROR, new object[] { pm }) looks up "XMSCC0040" and places
            // pm in the first insert position.
            return tc.NLSHelper.FormatResString(key, inserts);
        }
    }
}
