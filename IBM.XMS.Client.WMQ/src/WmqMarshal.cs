using System;
using System.Collections;
using System.Text;
using IBM.WMQ;
using IBM.WMQ.Nmqi;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Base class for sub classes that unmarshal WebSphere MQ message descriptors and formatted data,
    /// and marshal it into Message objects; and vice versa.
    ///
    /// This is an abstract base class, and cannot be directly instantiated.
    /// </summary>
    public abstract class WmqMarshal
    {
        protected bool imported = false;

        protected MQMessageDescriptor mqmd = null;
        protected WmqMessage providerMessage = null;
        protected WmqDestination destination = null;
        protected WmqSession session = null;
        protected NmqiEnvironment env = null;

        /// <summary>
        /// These are eight-byte header and format identifiers in their ASCII and EBCDIC byte
        /// orders. The mask is meant for comparing only part of such a value.
        /// </summary>
        protected static readonly ulong MQHEADER_ASCII  = 5571313378871214080UL;
        protected static readonly ulong MQHEADER_EBCDIC = 15337228433335779328UL;
        protected static readonly ulong MQHEADER_MASK   = 18446742974197923840UL;

        protected static readonly ulong MQRFH2_ASCII  = 5571313732236222496UL;
        protected static readonly ulong MQRFH2_EBCDIC = 15337229368681447488UL;

        protected static readonly ulong MQSTR_ASCII  = 5571325835654209568UL;
        protected static readonly ulong MQSTR_EBCDIC = 15337257999240544320UL;

        /// <summary>
        /// 1208 is the CCSID paired with the UTF-8 character set name below.
        /// </summary>
        protected static readonly int CCSID_UTF8 = 1208;
        // ref to Encoding.UTF8 is: "Unicode (UTF-8)"
        protected static readonly string CHAR_SET_UTF8 = "UTF8";

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMarshal), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Asks the connection of the session whether the persistence should be
        /// taken from the MQMD.
        /// </summary>
        /// <returns>true if the persistence should be taken from the MQMD, false otherwise</returns>
        protected bool GetPersistenceFromMD()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetPersistenceFromMD()");

                // Writing the FFST records the missing session but does not stop execution, so the
                // next line still throws a NullReferenceException. The connection check below
                // behaves the same way.
                if (session == null)
                {
                    Hashtable data1 = new Hashtable();
                    data1.Add("Session", "<null>");
                    FFDCFilter.WriteFFST("GetPersistenceFromMD()", "XN00E001", null, 
                        new object[] { data1 });
                }

                WmqConnection connection = session.GetConnection();

                if (connection == null)
                {
                    Hashtable data2 = new Hashtable();
                    data2.Add("connection", "<null>");
                    FFDCFilter.WriteFFST("GetPersistenceFromMD()", "XN00E002", null, 
                        new object[] { data2 });
                }

                return connection.GetPersistenceFromMD();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetPersistenceFromMD()");
            }
        }

        /// <summary>
        /// Clears the state of the marshaller.
        /// </summary>
        protected void ResetState()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ResetState()");

                imported = false;
                mqmd = null;
                session = null;
                env = null;
                providerMessage = null;
                destination = null;

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ResetState()");
            }
        }

        /// <summary>
        /// Populates the given provider message with the data from the MQMD.
        /// </summary>
        protected virtual void UpdateProviderMessageFromMQMD()

        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "UpdateProviderMessageFromMQMD()");

                // Header-derived properties are set first. The fields below then overwrite any
                // overlapping values from the descriptor.
                WmqMarshalUtils.SetMQMDPropsFromHeader(destination,
                    providerMessage,
                    mqmd);

                // Set JMS priority

                int p = mqmd.Priority;
                // A negative priority is copied anyway. The branch exists only so the unexpected
                // value is traced.
                if (p >= 0)
                {
                    providerMessage.JMSPriority = p;
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", "Unexpected or AS_Q_DEF value for MQMD.Priority", p);
                    providerMessage.JMSPriority = p;
                }

                // Set JMS persistent

                bool persistentFromMD = this.GetPersistenceFromMD();

                // The descriptor's persistence is used when the delivery mode equals the combined
                // NonPersistent|Persistent value or when the connection asks for it. Otherwise the
                // message keeps its current delivery mode.
                if ((providerMessage.JMSDeliveryMode == (DeliveryMode.NonPersistent | DeliveryMode.Persistent)) || (persistentFromMD == true))
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 90017,7TD,000 - Persistence is correctly in WmqMessageHeader class");
                    if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 90017,7TD,000 - Persistence is now updated correctly.");

                    int perst = mqmd.Persistence;

                    if (perst == MQC.MQPER_NOT_PERSISTENT)
                    {
                        providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                    }
                    else if (perst == MQC.MQPER_PERSISTENT)
                    {
                        providerMessage.JMSDeliveryMode = DeliveryMode.Persistent;
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", perst);
                        // Any persistence value other than the two known constants is mapped to
                        // non-persistent.
                        providerMessage.JMSDeliveryMode = DeliveryMode.NonPersistent;
                    }
                }

                // Set JMSMessageID

                byte[] msgidBytes = mqmd.MsgId;
                if (msgidBytes != null)
                {
                    String messageId = WmqXmsUtils.IdToString(msgidBytes);

                    if (messageId != null)
                    {
                        providerMessage.JMSMessageID = messageId;
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", "String value for MQMD.MsgId is null", messageId);
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", "byte[] value for MQMD.MsgId is null", msgidBytes);
                }

                // Set JMSXUserID

                String userid = GetString(mqmd.UserID);

                if (userid != null)
                {
                    providerMessage.SetStringProperty("JMSXUserID", userid);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.UserIdentifier is null", userid);
                }

                // Set JMSXAppId

                String appId = GetString(mqmd.PutApplName);

                if (appId != null)
                {
                    providerMessage.SetStringProperty("JMSXAppID", appId);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutApplName is null", appId);
                }

                // Set JMSXGroupSeq and JMSXGroupID if grouping

                int msgFlags = mqmd.MsgFlags;

                // Sequence number and group id are copied only when a group flag is set. A group
                // id already set on the message is never replaced.
                if (msgFlags != MQC.MQMF_NONE)
                {
                    // In order to preserve grouping, need both to be set
                    if ((msgFlags & MQC.MQMF_MSG_IN_GROUP) != 0 ||
                        (msgFlags & MQC.MQMF_LAST_MSG_IN_GROUP) != 0)
                    {
                        int i = mqmd.MsgSequenceNumber;
                        providerMessage.SetIntProperty("JMSXGroupSeq", i);

                        byte[] groupId = mqmd.GroupID;

                        // Set JMSXGroupID only if it has not already been set by client
                        if (groupId != null && providerMessage.GetStringProperty("JMSXGroupID") == null)
                        {
                            String g = WmqXmsUtils.IdToString(groupId);

                            if (g != null)
                            {
                                providerMessage.SetStringProperty("JMSXGroupID", g);
                            }
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", "Numeric value for MQMD.MsgFlags is MQMF_NONE", msgFlags);
                }

                String putDate = GetString(mqmd.PutDate);

                if (putDate != null)
                {
                    providerMessage.SetStringProperty("JMS_IBM_PutDate", putDate);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "updateProviderMessageFromMQMD()", "String value for MQMD.PutDate is null", putDate);
                }

                String putTime = GetString(mqmd.PutTime);

                if (putTime != null)
                {
                    providerMessage.SetStringProperty("JMS_IBM_PutTime", putTime);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "String value for MQMD.PutTime is null", putTime);
                }

                int applType = mqmd.PutApplType;

                if (applType != MQC.MQAT_NO_CONTEXT)
                {
                    providerMessage.SetIntProperty("JMS_IBM_PutApplType", applType);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "UpdateProviderMessageFromMQMD()", "Numeric value for MQMD.PutApplType is MQAT_NO_CONTEXT", applType);
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw XMSErrUtils.NewException(typeof(XMSException), "XMSCMQ1000", null, e, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "UpdateProviderMessageFromMQMD()");
            }
        }

        /// <summary>
        /// Utility method to convert a byte[] to String
        /// </summary>
        /// <param name="value">The <code>byte[]</code> to be converted.</param>
        /// <returns>The converted String.</returns>

        internal static String GetString(byte[] value)
        {
            // A null array throws here. Decoding is plain ASCII, so bytes above 0x7F become '?'.
            String output_as_string = Encoding.ASCII.GetString(value, 0, value.Length);

            char[] removeBlanks = { '\0' };

            // Only trailing NUL padding is removed. Trailing spaces stay, so a space-padded field
            // keeps its blanks.
            return output_as_string.TrimEnd(removeBlanks);
        }

        // MQSeries C dll functions compare null terminated char arrays for
        // certain MQMD fields.  These fields must always be ascii encoded characters
        // because the platforms of the MQSeries manager and the API will vary.
        // Dotnet strings are unicode and have no null terminator. Thus the need for
        // the below methods to copy the Ascii encoded bytes of dotnet strings into the MQMD.
        // When getting these same fields the below methods must be able to convert
        // these same MQSeries fields into Dotnet strings, in a platform independant manner.
        internal static void GetBytes(String value, ref byte[] buffer)
        {
            // The value is padded with NULs to the full buffer length and then exactly that many
            // characters are encoded. A value longer than the buffer throws instead of being cut,
            // and a null value throws too.
            Encoding.ASCII.GetBytes(
                value.PadRight(buffer.Length, '\0'),
                0,
                buffer.Length,
                buffer,
                0);
        }
    }
}
