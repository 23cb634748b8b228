/*
 * Names, as compile-time string constants, the message properties that carry header, report and
 * exception data. The SI_ names are grouped by the API header they mirror, and the JMS, JMSX and
 * JMS_IBM names cover WMQI headers. Each value spells its own identifier, so a property name read
 * from a message maps back to its constant by text.
 */
namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// This class contains strings that are used to set properties on the XMS.NET
    /// messages, as each bit of API data requires a representation in the message itself.
    /// </summary>
    internal sealed class SIProperties
    {
        /// <summary>
        /// Callers refer to the constant, not the literal, so renaming a constant is a
        /// compile-checked change. Editing a value, however, silently changes the property name
        /// written into messages.
        /// </summary>
        internal const string SI_NextDestination = "SI_NextDestination";

        //
        // APIBaseHdrs
        //
        internal const string SI_Reliability = "SI_Reliability";

        internal const string SI_Priority = "SI_Priority";

        internal const string SI_TimeToLive = "SI_TimeToLive";

        internal const string SI_Discriminator = "SI_Discriminator";

        internal const string SI_ReplyReliability = "SI_ReplyReliability";

        internal const string SI_ReplyPriority = "SI_ReplyPriority";

        internal const string SI_ReplyTimeToLive = "SI_ReplyTimeToLive";

        internal const string SI_ReplyDiscriminator = "SI_ReplyDiscriminator";

        internal const string SI_RedeliveredCount = "SI_RedeliveredCount";

        //
        // APIBaseMsgHdrs
        //

        internal const string SI_MessageID = "SI_MessageID";

        /// <summary>
        /// This string differs from JMSCorrelationID further down, so a value stored under one name
        /// is not found under the other.
        /// </summary>
        internal const string SI_CorrelationID = "SI_CorrelationID";

        internal const string SI_UserID = "SI_UserID";

        internal const string SI_Format = "SI_Format";

        internal const string SI_SystemMessageID = "SI_SystemMessageID";

        //
        // APIReportHdrs
        //

        internal const string SI_ReportException = "SI_ReportException";
        /// <summary>
        /// Each SI_Report entry here has a similarly named JMS_IBM_Report entry in the WMQI group,
        /// except SI_ReportFeedback, whose match is spelled JMS_IBM_Feedback.
        /// </summary>
        internal const string SI_ReportExpiration = "SI_ReportExpiration";
        internal const string SI_ReportCOA = "SI_ReportCOA";
        internal const string SI_ReportCOD = "SI_ReportCOD";
        internal const string SI_ReportPAN = "SI_ReportPAN";
        internal const string SI_ReportNAN = "SI_ReportNAN";
        /// <summary>
        /// Word breaks differ between the two forms: SI_ReportPassMsgID here and
        /// JMS_IBM_Report_Pass_Msg_ID below. The text of one cannot be produced from the other by
        /// swapping the prefix.
        /// </summary>
        internal const string SI_ReportPassMsgID = "SI_ReportPassMsgID";
        internal const string SI_ReportPassCorrelID = "SI_ReportPassCorrelID";
        internal const string SI_ReportDiscardMsg = "SI_ReportDiscardMsg";
        internal const string SI_ReportFeedback = "SI_ReportFeedback";

        //
        // APIExceptionHdrs
        //

        internal const string SI_ExceptionReason = "SI_ExceptionReason";
        /// <summary>
        /// These line up with JMS_IBM_ExceptionReason, JMS_IBM_ExceptionTimestamp and
        /// JMS_IBM_ExceptionProblemDestination. SI_ExceptionInserts has no JMS_IBM_ name with the
        /// same ending, and JMS_IBM_ExceptionMessage has no SI_ one.
        /// </summary>
        internal const string SI_ExceptionInserts = "SI_ExceptionInserts";
        internal const string SI_ExceptionTimestamp = "SI_ExceptionTimestamp";
        internal const string SI_ExceptionProblemDestination = "SI_ExceptionProblemDestination";

        //
        // WMQI headers
        //

        internal const string JMSDestination = "JMSDestination";
        /// <summary>
        /// JMSDestination through JMSType are the standard JMS message header field names. The JMSX
        /// entries that follow use the prefix the JMS convention reserves for JMS-defined
        /// properties.
        /// </summary>
        internal const string JMSDeliveryMode = "JMSDeliveryMode";
        internal const string JMSMessageID = "JMSMessageID";
        internal const string JMSTimestamp = "JMSTimestamp";
        internal const string JMSExpiration = "JMSExpiration";
        internal const string JMSRedelivered = "JMSRedelivered";
        internal const string JMSPriority = "JMSPriority";
        internal const string JMSReplyTo = "JMSReplyTo";
        internal const string JMSCorrelationID = "JMSCorrelationID";
        internal const string JMSType = "JMSType";
        internal const string JMSXAppID = "JMSXAppID";
        internal const string JMSXDeliveryCount = "JMSXDeliveryCount";
        internal const string JMSXUserID = "JMSXUserID";
        internal const string JMSXGroupID = "JMSXGroupID";
        internal const string JMSXGroupSeq = "JMSXGroupSeq";
        internal const string JMSXProducerTXID = "JMSXProducerTXID";
        internal const string JMSXConsumerTXID = "JMSXConsumerTXID";
        internal const string JMSXRcvTimestamp = "JMSXRcvTimestamp";
        internal const string JMSXState = "JMSXState";
        /// <summary>
        /// JMS_ followed by a vendor name is the JMS convention for provider-specific properties,
        /// and every remaining entry follows it.
        /// </summary>
        internal const string JMS_IBM_Report_Exception = "JMS_IBM_Report_Exception";
        internal const string JMS_IBM_Report_Expiration = "JMS_IBM_Report_Expiration";
        internal const string JMS_IBM_Report_COA = "JMS_IBM_Report_COA";
        internal const string JMS_IBM_Report_COD = "JMS_IBM_Report_COD";
        internal const string JMS_IBM_Report_PAN = "JMS_IBM_Report_PAN";
        internal const string JMS_IBM_Report_NAN = "JMS_IBM_Report_NAN";
        internal const string JMS_IBM_Report_Pass_Msg_ID = "JMS_IBM_Report_Pass_Msg_ID";
        internal const string JMS_IBM_Report_Pass_Correl_ID = "JMS_IBM_Report_Pass_Correl_ID";
        internal const string JMS_IBM_Report_Discard_Msg = "JMS_IBM_Report_Discard_Msg";
        internal const string JMS_IBM_Feedback = "JMS_IBM_Feedback";
        internal const string JMS_IBM_ExceptionMessage = "JMS_IBM_ExceptionMessage";
        internal const string JMS_IBM_ExceptionTimestamp = "JMS_IBM_ExceptionTimestamp";
        internal const string JMS_IBM_ExceptionReason = "JMS_IBM_ExceptionReason";
        internal const string JMS_IBM_ExceptionProblemDestination = "JMS_IBM_ExceptionProblemDestination";
        internal const string JMS_IBM_Format = "JMS_IBM_Format";
        internal const string JMS_IBM_MsgType = "JMS_IBM_MsgType";
        internal const string JMS_IBM_PutApplType = "JMS_IBM_PutApplType";
        internal const string JMS_IBM_Last_Msg_In_Group = "JMS_IBM_Last_Msg_In_Group";
        internal const string JMS_IBM_PutDate = "JMS_IBM_PutDate";
        internal const string JMS_IBM_PutTime = "JMS_IBM_PutTime";
        internal const string JMS_IBM_Encoding = "JMS_IBM_Encoding";
        internal const string JMS_IBM_Character_Set = "JMS_IBM_Character_Set";
        /// <summary>
        /// JMSMessageID and this name are separate properties, matching the split between
        /// SI_MessageID and SI_SystemMessageID in the SI_ group.
        /// </summary>
        internal const string JMS_IBM_System_MessageID = "JMS_IBM_System_MessageID";
    }
}
