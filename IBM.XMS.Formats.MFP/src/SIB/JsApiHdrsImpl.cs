/*
 * Wraps a message's API-level headers in typed properties that check their input and then read or
 * write fields in three places: the API schema part (Api), the second header part (Hdr2) and the
 * payload part of jmo_. Many optional fields are choice fields. Setting a choice to CHOICE_NOT_SET
 * marks it absent, and getters turn an absent field into a fallback value (null, -1, NotSpecified
 * or false) or throw InvalidOperationException, with an Is...Present check to call first. Message
 * and correlation ids exist both as byte arrays and as "ID:" plus hex text, and the accessors
 * convert between the two forms. JMS-style getters return the stored header value when its choice
 * is set, and otherwise derive it from Reliability, Timestamp plus TimeToLive, or Format. The int
 * constructor prepares a new message by installing the API schema and resetting the optional
 * fields, while the JsMsgObject constructor only passes the existing object to the base class.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Implementation of a Message object
    /// </summary>
    internal abstract class JsApiHdrsImpl : JsMessageImpl
    {
        #region Constants

        /// <summary>
        /// The three-character prefix that marks an id written as hex text. Its length is why the
        /// hex conversions below start at offset 3 and why the string builders reserve three extra
        /// characters.
        /// </summary>
        private const String ID_STRING = "ID:";

        #endregion Constants

        #region Private Data

        // Cached encoder used to work out if we can represent a message ID
        // as a string or a byte array.
        static UTF8Encoding utf8Encoder_ = new UTF8Encoding(false, true);


        #endregion Private Data

        // Trace related variables
        private new static readonly TraceComponent tc = Tr.Register(
                                                typeof(JsApiHdrsImpl),
                                            "XmsFormats",
                                            "IBM.XMS.NLS.CWSIFMessages");

        /// <summary>
        /// Gives access to translated message text; the CorrelationId setter uses it to build the
        /// error for a malformed hex id.
        /// </summary>
        private static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// Runs once, before the type is first used, and writes its source-identification line only
        /// when debug tracing is enabled.
        /// </summary>
        static JsApiHdrsImpl()
        {
            if (tc.DebugEnabled) Tr.Debug(tc,
                          "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsApiHdrsImpl.cs, netClient, nn200, nn200-L140304 1.19.1.1");

        }
        #region Methods

        /// <summary>
        /// Clear the message payload
        /// </summary>
        public abstract override void ClearMessagePayload();

        #region Setters and Getters

        /// <summary>
        /// Initializes a new instance of the JsApiHdrsImpl class
        /// </summary>
        internal JsApiHdrsImpl() : base() { }

        /// <summary>
        /// Prepares a newly created message. After the base constructor runs, it installs the API
        /// schema as part 9 of jmo_, records the producer and message type, and gives each optional
        /// API field listed below a starting value: choices not set, list fields empty.
        /// </summary>
        internal JsApiHdrsImpl(int flag) : base(flag)
        {
            // Initialise the Jmeta for this type of message

            jmo_.SetPart(9,
                         IBM.XMS.Formats.MFP.Schema.JsApiAccess.schema);

            // Producer type and message type are both fixed to API before any of the API fields
            // are given their defaults.
            ProducerType = IBM.XMS.Formats.MFP.ProducerType.API;

            JsMessageType = MessageType.API;

            // Set the defaults if required
            ApiMessageIdAsBytes = null;

            // The correlation id starts with neither its string nor its byte form chosen;
            // CorrelationId and CorrelationIdAsBytes both return null in that state.
            Api.SetChoiceField(MfpConstants.API_choiceCorrelationId, MfpConstants.CHOICE_NOT_SET);

            // Goes through the UserId property, so the API user id field is written as null;
            // ApiUserId reads the same field.
            UserId = null;

            Api.SetChoiceField(46, MfpConstants.CHOICE_NOT_SET);

            // The four reply choices reset from here on are the same four that ClearReplyFields
            // resets later.
            Api.SetChoiceField(MfpConstants.API_choiceReplyDiscriminator, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyPriority, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyReliability, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyDeliveryTime, MfpConstants.CHOICE_NOT_SET);

            // Each report option starts unset. The Unset methods further down restore this same
            // state for one option at a time.
            Api.SetChoiceField(MfpConstants.API_choiceReportException, MfpConstants.CHOICE_NOT_SET);

            // Choice 52 is the same one that UnsetReportPAN resets.
            Api.SetChoiceField(52, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReportNAN, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReportPassMsgId, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReportPassCorrelId, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReportDiscardMsg, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReportFeedback, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(58, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(59, MfpConstants.CHOICE_NOT_SET);


            // Initialise the list fields to empty lists

            Api.SetField(36, MessageImpl.EmptyList_);

            // List fields 36 through 43 are all given the same EmptyList_ reference rather than
            // separate new lists.
            Api.SetField(37, MessageImpl.EmptyList_);

            Api.SetField(38, MessageImpl.EmptyList_);

            Api.SetField(39, MessageImpl.EmptyList_);

            Api.SetField(40, MessageImpl.EmptyList_);

            Api.SetField(41, MessageImpl.EmptyList_);

            Api.SetField(42, MessageImpl.EmptyList_);

            Api.SetField(43, MessageImpl.EmptyList_);

            Api.SetChoiceField(60, MfpConstants.CHOICE_NOT_SET);

        }

        /// <summary>
        /// <para>Initializes a new instance of the JsApiHdrsImpl class
        /// with a byte array (reconstituted message)</para>
        /// </summary>
        /// <param name="inJmo">A JsMsgObject</param>
        internal JsApiHdrsImpl(JsMsgObject inJmo) : base(inJmo)
        {
            // Trace the class constructor
            if (tc.DebugEnabled)
                Tr.Debug(tc, "<init>, inbound jmo_ ");
        }


        /// <summary>
        /// The Forward Routing Path
        /// </summary>
        public sealed override IList ForwardRoutingPath
        {
            // The Synchronized attribute on this accessor makes each read take the lock on this
            // instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return base.ForwardRoutingPath;
            }
            // Checks every element before anything is stored. A null element raises
            // NullReferenceException, and an element that is not an ISIDestinationAddress raises
            // ArgumentException carrying that element's text. Either way SetFRP is not reached, so
            // the stored path keeps its old value. A null list skips the checks and goes to SetFRP
            // unchanged.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ForwardRoutingPath.set_()");

                if (value != null)
                {
                    foreach (Object address in value)
                    {
                        if (address == null)
                            throw new NullReferenceException();

                        if (!(address is ISIDestinationAddress))
                            throw new ArgumentException(address.ToString());
                    }
                }

                // Reached only after every element has passed the checks above.
                SetFRP(value);

                if (tc.EntryEnabled) Tr.Exit(tc, "ForwardRoutingPath.set_()");
            }
        }

        /// <summary>
        /// The Reverse Routing Path
        /// </summary>
        public sealed override IList ReverseRoutingPath
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return base.ReverseRoutingPath;
            }
            // Applies the same per-element checks as ForwardRoutingPath, with a null list again
            // passed through, before anything reaches SetRRP.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReverseRoutingPath.set_()");

                if (value != null)
                {
                    foreach (Object address in value)
                    {
                        if (address == null)
                            throw new NullReferenceException();

                        if (!(address is ISIDestinationAddress))
                            throw new ArgumentException(address.ToString());
                    }
                }

                // As with SetFRP, this call happens only when no element was rejected.
                SetRRP(value);

                if (tc.EntryEnabled) Tr.Exit(tc, "ReverseRoutingPath.set_()");
            }
        }


        /// <summary>
        /// The Discriminator
        /// </summary>
        public override String Discriminator
        {
            get
            {
                return base.Discriminator;
            }
            // A null value skips validation and is written into field 0 of jmo_ as null. Any other
            // value must pass IsValidDiscriminator, or ArgumentException is thrown with the value
            // as its message and nothing is written.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Discriminator.set_()");

                // The try/finally keeps the entry and exit trace paired even when validation
                // throws.
                try
                {
                    if (value == null || IsValidDiscriminator(value))
                    {
                        jmo_.SetField(0,
                                      value);

                    }
                    else throw new ArgumentException(value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Discriminator.set_()");
                }
            }
        }


        /// <summary>
        /// The Priority
        /// </summary>
        public sealed override int Priority
        {
            get
            {
                return base.Priority;
            }
            // Accepts 0 through 9 inclusive. For example, 10 or -1 throws ArgumentException and
            // leaves the header field as it was.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set_()");

                try
                {

                    if (value >= 0 && value <= 9)
                    {

                        Hdr2.SetField(MfpConstants.MESG2_Priority,
                                            value);

                    }
                    else throw new ArgumentException(value.ToString());
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set_()");
                }
            }
        }

        /// <summary>
        /// The Reliability
        /// </summary>
        public sealed override IBM.XMS.Core.Reliability Reliability
        {
            get
            {
                return base.Reliability;
            }
            // The enum is stored as its byte value in the second header part; this setter performs
            // no range check.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Reliability.set_()");
                try
                {
                    Hdr2.SetField(MfpConstants.MESG2_Reliability,
                                  (byte)value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Reliability.set_()");
                }
            }
        }


        /// <summary>
        /// The Time to Live (Lifetime)
        /// </summary>
        public sealed override long TimeToLive
        {
            get
            {
                return base.TimeToLive;
            }
            // Accepts values from 0 up to the fixed upper bound, inclusive; a negative value
            // throws ArgumentException. Zero is accepted, and DerivedJmsExpiration treats a
            // TimeToLive of 0 as never expiring.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set_()");

                
                // The value is logged before it is checked, so rejected values still appear in the
                // debug trace.
                if (tc.DebugEnabled) Tr.Debug(tc,"TimeToLive.set_(): value = " + value);

                try
                {
                    if (value >= 0 && value <= 9191815209357175807L)
                    {
                        Hdr2.SetLongField(MfpConstants.MESG2_Lifetime, value);
                    }
                    else throw new ArgumentException(value.ToString());
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set_()");
                }
            }
        }


        // getter/setters for String ReplyDiscriminator
        public override String ReplyDiscriminator
        {
            // Returns the API field as stored, with no presence check and no fallback value.
            get
            {
                return (String)Api.GetField(
                                MfpConstants.API_REPLY_DISCRIMINATOR
                            );
            }
            // A null value is ignored: the current reply discriminator stays in place and no
            // exception is raised, so ClearReplyFields is the way to remove it.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyDiscriminator.set_()");

                if (value != null)
                {

                    // Non-null values follow the same rules as Discriminator, enforced by
                    // IsValidDiscriminator.
                    if (IsValidDiscriminator(value))
                    {
                        Api.SetField(MfpConstants.API_REPLY_DISCRIMINATOR,
                                     value);
                    }
                    else throw new ArgumentException(value);
                }
            }
        }

        // getter/setters for Integer ReplyPriority
        public override int ReplyPriority
        {
            // An absent reply priority reads as -1, a value this setter never stores because it
            // accepts only 0 through 9.
            get
            {
                Object o = Api.GetField(
                                        MfpConstants.API_REPLY_PRIORITY
                                        );

                if (o != null)
                    return (int)o;
                else
                    return -1;
            }
            set
            {

                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyPriority.set_()");

                try
                {
                    if (tc.DebugEnabled) Tr.Debug(tc,
                                  "ReplyPriority.set_(): value = " + value);

                    // Same 0-to-9 range as Priority, but a value outside it raises
                    // ArgumentOutOfRangeException instead of ArgumentException.
                    if (value >= 0 && value <= 9)
                    {
                        Api.SetIntField(MfpConstants.API_REPLY_PRIORITY,
                                        value);
                    }
                    else
                        throw new ArgumentOutOfRangeException(value.ToString());

                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyPriority.set_()");
                }
            }
        }

        // getter/setters for Reliability ReplyReliability
        public override IBM.XMS.Core.Reliability ReplyReliability
        {
            // The field holds a byte, which is cast back to the Reliability enum; an absent field
            // reads as NotSpecified.
            get
            {
                Object o = Api.GetField(
                                        MfpConstants.API_REPLY_RELIABILITY
                                        );

                if (o != null)
                    return (Reliability)((byte)o);
                else
                    return Reliability.NotSpecified;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyReliability.set_()");

                try
                {
                    if (tc.DebugEnabled) Tr.Debug(tc,
                                      "ReplyReliability.set_(): value = " + value);

                    // NotSpecified is what the getter reports for an absent field, so it is
                    // refused here with ArgumentOutOfRangeException rather than stored.
                    if (value != Reliability.NotSpecified)
                        Api.SetField(MfpConstants.API_REPLY_RELIABILITY,
                                     (byte)value);
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(
                                        tc,
                                        "ReplyReliability.set_()" 
                                        + ": Cannot set reliability to NotSpecified!"
                                           );

                        throw new ArgumentOutOfRangeException(value.ToString());


                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyPriority.set_()");
                }
            }
        }
        // getter/setters for Long ReplyTimeToLive
        public override long ReplyTimeToLive
        {
            // An absent value reads as -1, which lies outside the range this setter stores, so
            // callers can tell it apart from any value written here.
            get
            {
                Object o = Api.GetField(
                                        MfpConstants.API_REPLY_TIME_TO_LIVE
                                        );

                if (o != null)
                    return (long)o;
                else
                    return -1;

            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReplyTimeToLive.set_()");
                try
                {
                    // Uses the same inclusive bounds as TimeToLive, but a value outside them
                    // raises ArgumentOutOfRangeException.
                    if (value >= 0 && value <= 9191815209357175807L)
                    {
                        Api.SetLongField(MfpConstants.API_REPLY_TIME_TO_LIVE,
                                         value);
                    }
                    else throw new ArgumentOutOfRangeException(value.ToString());
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ReplyTimeToLive.set_()");
                }
            }
        }

        // getter/setters for byte ReportException
        public override bool IsReportExceptionPresent
        {
            // Presence test for ReportException. Call it before the getter, which throws when the
            // field is absent.
            get
            {
                if (Api.GetField(MfpConstants.API_REPORT_EXCEPTION) == null)
                    return false;
                else
                    return true;

            }
        }
        public override byte ReportException
        {
            get
            {
                Object o = Api.GetField(
                                        MfpConstants.API_REPORT_EXCEPTION
                                        );

                // The stored byte is returned as it is. When the field is absent, the getter
                // writes a debug trace and then throws InvalidOperationException.
                if (o != null)
                    return (byte)o;


                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "ReportException.get_(): ReportException not present. Call IsReportExceptionPresent first.");


                throw new InvalidOperationException(
                                                    "ReportException not present.");
            }
            // Any byte value may be stored; UnsetReportException puts the option back to the state
            // the constructor gives it.
            set
            {
                Api.SetField(MfpConstants.API_REPORT_EXCEPTION,
                             value);
            }
        }

        // unset for ReportException
        public override void UnsetReportException()
        {
            // Resets the report-exception choice to CHOICE_NOT_SET, the same state the constructor
            // leaves it in.
            Api.SetChoiceField(
                               MfpConstants.API_choiceReportException,
                               MfpConstants.CHOICE_NOT_SET
                              );
        }

        // getter and setter for Boolean reportPAN
        public override bool ReportPAN
        {
            get
            {
                Object o = Api.GetField(MfpConstants.API_REPORT_PAN);
                // An absent option reads as false, so a read cannot tell an explicit false from an
                // unset option; UnsetReportPAN clears the option explicitly.
                return (o != null) && (bool)o;
            }
            set
            {
                Api.SetField(MfpConstants.API_REPORT_PAN,
                             value);
            }
        }

        /// <summary>
        /// Unset the ReportPAN option
        /// </summary>
        public void UnsetReportPAN()
        {
            // Resets choice 52 directly by number; the constructor resets the same choice.
            Api.SetChoiceField(52, MfpConstants.CHOICE_NOT_SET);
        }

        // getter and setter for Boolean reportNAN
        public override bool ReportNAN
        {
            get
            {
                Object o = Api.GetField(MfpConstants.API_REPORT_NAN);
                // Uses the same rule as ReportPAN: an absent option reads as false.
                return (o != null) && (bool)o;
            }
            set
            {
                Api.SetField(MfpConstants.API_REPORT_NAN,
                              value);
            }
        }

        /// <summary>
        /// Unset the ReportNAN option.
        /// </summary>
        public void UnsetReportNAN()
        {
            // Puts the NAN report choice back to CHOICE_NOT_SET, matching its state after the
            // constructor.
            Api.SetChoiceField(
                                MfpConstants.API_choiceReportNAN,
                                MfpConstants.CHOICE_NOT_SET);
        }

        // getter and setter for Boolean reportPassMsgId
        public override bool ReportPassMsgId
        {
            get
            {
                // Backed by the API_PASS_PUBMSGNUM field; an absent value reads as false.
                Object o = Api.GetField(MfpConstants.API_PASS_PUBMSGNUM);
                return (o != null) && (bool)o;
            }
            set
            {
                Api.SetField(MfpConstants.API_PASS_PUBMSGNUM,
                             value);
            }
        }

        /// <summary>
        /// <para>Unset the reportPassMsgId option.</para>
        /// </summary>
        public void UnsetReportPassMsgId()
        {
            // Resets the pass-message-id report choice to CHOICE_NOT_SET.
            Api.SetChoiceField(
                               MfpConstants.API_choiceReportPassMsgId,
                               MfpConstants.CHOICE_NOT_SET
                              );
        }

        // getter and setter for Boolean reportPassCorrelId
        public override bool ReportPassCorrelId
        {
            get
            {
                Object o = Api.GetField(MfpConstants.API_PASS_CORRELID);
                // An absent option reads as false, the same as for the other boolean report
                // options.
                return (o != null) && (bool)o;
            }
            set
            {
                Api.SetField(MfpConstants.API_PASS_CORRELID, value);
            }
        }

        /// <summary>
        /// <para>Unset the ReportPassCorrelId option</para>
        /// </summary>
        public void UnsetReportPassCorrelId()
        {
            // Resets the pass-correlation-id report choice to CHOICE_NOT_SET.
            Api.SetChoiceField(
                               MfpConstants.API_choiceReportPassCorrelId,
                               MfpConstants.CHOICE_NOT_SET
                              );
        }



        // getter/setters for ReportFeedback
        public override bool IsReportFeedbackPresent
        {
            get
            {
                // Presence test to call before reading ReportFeedback, whose getter throws when
                // the field is absent.
                if (Api.GetField(MfpConstants.API_REPORT_FEEDBACK) == null)
                    return false;
                else
                    return true;

            }
        }

        public override int ReportFeedback
        {
            get
            {
                Object o = Api.GetField(MfpConstants.API_REPORT_FEEDBACK);
                // The stored value is a byte widened to int, so results fall between 0 and 255. An
                // absent field leads to a debug trace and then InvalidOperationException.
                if (o != null)
                    return (byte)o;


                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "ReportFeedback.get_(): ReportFeedback not present. Call IsReportFeedbackPresent first.");

                throw new InvalidOperationException(
                                                    "ReportFeedback not present.");

            }
            set
            {
                // The int is cast to a byte before storing, matching the byte that the getter
                // widens back to int.
                Api.SetField(MfpConstants.API_REPORT_FEEDBACK,
                             (byte)value);
            }
        }

        /// <summary>
        /// <para>Unset the ReportFeedback option.</para>
        /// </summary>
        public override void UnsetReportFeedback()
        {
            // Resets the feedback choice to CHOICE_NOT_SET; use IsReportFeedbackPresent before
            // reading the value again.
            Api.SetChoiceField(
                               MfpConstants.API_choiceReportFeedback,
                               MfpConstants.CHOICE_NOT_SET);
        }

        // getter/setters for reportDiscardMsg
        public override bool ReportDiscardMsg
        {
            get
            {
                Object o = Api.GetField(MfpConstants.API_DISCARD_MSG);
                // An absent option reads as false, so false may mean either unset or explicitly
                // set to false.
                return (o != null) && (bool)o;
            }
            set
            {
                Api.SetField(MfpConstants.API_DISCARD_MSG,
                             value);
            }
        }
        /// <summary>
        /// <para>Unset the ReportDiscardMsg option.</para>
        /// </summary>
        public void UnsetReportDiscardMsg()
        {
            // Resets the discard-message report choice to CHOICE_NOT_SET.
            Api.SetChoiceField(
                               MfpConstants.API_choiceReportDiscardMsg,
                               MfpConstants.CHOICE_NOT_SET);
        }


        /// <summary>
        /// <para>Gets the API message ID in String form</para>
        /// </summary>
        /// <returns>The string form of the API message ID or
        /// null if not yet set.</returns>
        /// <remarks>Only one or other of string form or byte array form of
        /// the API message ID can be used at any one time - this is
        /// determined by accessing the message with the appropriate
        /// accessor. If it is
        /// known that the application is intending to use only one or other
        /// accessor style, it should use the byte array version for
        /// performance.</remarks>
        public String ApiMessageId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.get_()");

                // Remains null when no message id is stored, and null is then returned.
                String str = null;

                // Get the Id as a byte array
                byte[] b = (byte[])Api.GetField(MfpConstants.API_MESSAGE_ID);

                // See if the ID is set and convert it to a string
                if (b != null)
                {
                    // Builds "ID:" followed by two hex digits per byte, so the capacity matches
                    // the exact result length. For example, a two-byte id gives a string of 3 + 4
                    // = 7 characters.
                    StringBuilder sb = new StringBuilder(b.Length * 2 + 3);
                    sb.Append(ID_STRING);
                    HexString.BinToHex(b, 0, b.Length, sb);
                    str = sb.ToString();
                }

                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "ApiMessageId.get_(): Returns: " + str);

                if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.get_()");

                // Return the ID in string form
                return str;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.set_()");

                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "ApiMessageId.set_(): value = " + value);

                try
                {
                    // A null value is written straight into the field, removing the id.
                    if (value == null)
                        Api.SetField(MfpConstants.API_MESSAGE_ID, value);


                    // Check that the string is valid by checking that it
                    // it starts with the correct 3 characters
                    else if (value.StartsWith(ID_STRING))
                    {
                        // Convert to a byte array
                        byte[] b = HexString.HexToBin(value, 3);
                        // HexToBin starts at offset 3 to skip the "ID:" prefix. The bytes go into
                        // the same API_MESSAGE_ID field that ApiMessageIdAsBytes uses, so each
                        // accessor sees a value set through the other. A string without the prefix
                        // raises a parameterless ArgumentException.
                        Api.SetField(MfpConstants.API_MESSAGE_ID,
                                             b);
                    }
                    else throw new ArgumentException();
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.set_()");
                }
            }
        }

        /// <summary>
        /// <para>Gets the API message ID in byte array form</para>
        /// </summary>
        /// <returns>The byte array form of the API message ID or null if not
        /// yet set.</returns>
        public override byte[] ApiMessageIdAsBytes
        {
            get
            {
                byte[] bytes = (byte[])Api.GetField(
                                                    MfpConstants.API_MESSAGE_ID);


                if (bytes != null)
                {
                    // Returns a fresh copy, so a caller who changes the returned array cannot
                    // alter the stored id.
                    byte[] retVal = new byte[bytes.Length];
                    Array.Copy(bytes, 0, retVal, 0, bytes.Length);
                    return retVal;
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    // Copies the caller's array before storing it, so later changes to that array
                    // do not reach the message. A null value writes null into the field.
                    byte[] copy = new byte[value.Length];
                    Array.Copy(value, 0, copy, 0, value.Length);
                    Api.SetField(MfpConstants.API_MESSAGE_ID, copy);
                }
                else
                {
                    Api.SetField(MfpConstants.API_MESSAGE_ID, null);

                }

            }
        }


        // Only one of bytes or string should be sent on the wire!!

        /// <summary>
        /// <para>Gets the correlation ID in String form</para>
        /// </summary>
        /// <returns>Returns the correlation ID in string form, or null.</returns>
        public String CorrelationId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.get_()");

                String str = null;

                // Need to look at what form the correlation id is currently set as.
                // The form that is available ie. the one that is not NOT_SPECIFIED
                // is the one to return
                int j = Api.GetChoiceField(MfpConstants.API_choiceCorrelationId);


                // The correlation choice decides which form to read. The string form is returned
                // exactly as stored, the byte form is rendered as "ID:" plus hex, and when neither
                // form is chosen str stays null.
                if (j == MfpConstants.API_CHOICE_CorrelationString)
                    str = (String)Api.GetField(MfpConstants.API_CORRELATION_ID);

                else if (j == MfpConstants.API_CHOICE_CorrelationBytes)
                {
                    byte[] b = (byte[])Api.GetField(
                                        MfpConstants.API_CORRELATION_ID_BYTES);

                    // Guards against the byte field being empty even though the byte form is the
                    // chosen one.
                    if (b != null)
                    {
                        StringBuilder sb = new StringBuilder(b.Length * 2 + 3);
                        sb.Append(ID_STRING);
                        HexString.BinToHex(b, 0, b.Length, sb);
                        str = sb.ToString();
                    }
                }

                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "CorrelationId.get_(): Returning: " + str);

                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.get_()");

                return str;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.set_()");

                if (tc.DebugEnabled) Tr.Debug(tc,
                                              "CorrelationId.set_(): value = " + value);

                try
                {
                    // Only strings that start with "ID:" are checked as hex; any other non-null
                    // string is stored unchanged as plain text.
                    if (value != null && value.StartsWith(ID_STRING))
                    {
                        // ID starting with 'ID:' can indicate two things, the
                        // correlation ID is a sequence of bytes encoded by
                        // Hex or is a normal string.

                        // A valid hex string containing any upper case
                        // characters is normalised to lower case hex.
                        
                        bool hasUppercase = false;
                        // "ID:" is three characters and each byte needs two hex digits, so a
                        // well-formed value has an odd total length. An even length, such as
                        // "ID:abc" with 6 characters, means an odd number of hex digits and is
                        // rejected. "ID:" alone, with 3 characters, passes.
                        int len = value.Length;

                        // Check that all the rest of the string contains valid hex
                        // NB. We've already checked that the string starts with ID:
                        if (len % 2 == 0)
                        {
                            
                            String msg = nls.FormatResString("BAD_HEX_STRING_CWSIF0191",
                                                             new String[]{value});

                            if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_() : " + msg);
                                                                    
                            throw new ArgumentException(msg);
                        }

                        // Starts after the prefix and parses each character on its own as a
                        // base-16 digit. Any parse failure becomes the same ArgumentException with
                        // the translated BAD_HEX_STRING text.
                        for (int i = 3; i < len; i++)
                        {
                            char ch = value[i];

                            try
                            {
                                Convert.ToInt32(ch.ToString(), 16);
                            }
                            catch (Exception)
                            {
                                String msg = nls.FormatResString("BAD_HEX_STRING_CWSIF0191",
                                                                 new String[]{value});

                                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): " + msg);

                                throw new ArgumentException(msg);
                            }

                            // Check for upper case hex characters
                            if (Char.IsUpper(ch))
                                hasUppercase = true;
                        }

                        // For example, "ID:AB12" is stored as "ID:ab12", while a value already in
                        // lower case is stored unchanged.
                        if (hasUppercase)
                        {
                            // Use hex string with lower case (as per other XMS client languages).
                            value = ID_STRING + value.Substring(3).ToLower();
                        }
                    }

                    if (value != null)
                    {
                        // A hex-prefixed value is still stored in the string correlation field,
                        // not in the byte field; CorrelationIdAsBytes decodes it when asked.
                        Api.SetField(
                                     MfpConstants.API_CORRELATION_ID,
                                     value);
                    }
                    else Api.SetChoiceField(
                                      MfpConstants.API_choiceCorrelationId,
                                      MfpConstants.CHOICE_NOT_SET);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.set_()");
                }
            }
        }

        /// <summary>
        /// <para>Gets the correlation ID in byte array form</para>
        /// </summary>
        /// <returns>Returns the correlation ID as a byte array, or null.</returns>
        public override byte[] CorrelationIdAsBytes
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc,
                                              "CorrelationIdAsBytes.get_()");


                byte[] b = null;

                // Need to look at what form the correlation id is currently set as.
                // The form that is available ie. the one that is not NOT_SPECIFIED
                // is the one to return
                int j = Api.GetChoiceField(MfpConstants.API_choiceCorrelationId);

                // When the byte form is chosen, the stored bytes are copied so the caller cannot
                // change them.
                if (j == MfpConstants.API_CHOICE_CorrelationBytes)
                {
                    byte[] temp = (byte[])Api.GetField(
                                       MfpConstants.API_CORRELATION_ID_BYTES);


                    b = new byte[temp.Length];
                    Array.Copy(temp, 0, b, 0, temp.Length);

                }
                else if (j == MfpConstants.API_CHOICE_CorrelationString)
                {
                    // str will contain UTF-8 encoded text, or it will be
                    // 'ID:' + hex encoded bytes
                    String str = (String)Api.GetField(
                                        MfpConstants.API_CORRELATION_ID);

                    // A string with the "ID:" prefix is decoded as hex from offset 3; for example,
                    // "ID:ab12" gives the two bytes 0xAB and 0x12.
                    if (str.StartsWith(ID_STRING))
                    {
                        b = HexString.HexToBin(str, 3);
                    }
                    else
                    {
                        try
                        {
                            // utf8Encoder_ was created with throwOnInvalidBytes set to true, so
                            // text it cannot encode, such as a lone surrogate, raises
                            // EncoderFallbackException instead of being silently replaced. That
                            // exception derives from ArgumentException and is therefore caught
                            // here.
                            b = utf8Encoder_.GetBytes(str);
                        }
                        catch (ArgumentException)
                        {
                            // Convert the string, which can't be encoded in a C 'char',
                            // but which can by represented in a Java 'char' into a byte array.
                            b = new byte[str.Length * 2];
                            // The fallback writes each UTF-16 code unit as two bytes, low byte
                            // first. For example, 'A' (0x0041) becomes 0x41, 0x00, and a lone
                            // 0xD800 becomes 0x00, 0xD8, so the output is always twice the string
                            // length.
                            for (int i = 0; i < str.Length; i++)
                            {
                                char c = str[i];
                                // Converting a char to UInt16 gives its UTF-16 code unit value,
                                // which the next two lines split into its low and high bytes.
                                UInt16 val = Convert.ToUInt16(c);

                                b[2 * i] = (byte)( val & 0xFF);
                                b[2 * i + 1] = (byte)((val & 0xFF00) >> 8);
                            }
                        }
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc,
                                              "CorrelationIdAsBytes.get_()");
                // Stays null when the correlation choice is unset, and null is then returned.
                return b;
            }
            set
            {
                // A copy of the caller's array goes into the byte field. A null value instead
                // unsets the correlation choice, so both getters then return null.
                if (value != null)
                {
                    byte[] copy = new byte[value.Length];
                    Array.Copy(value, 0, copy, 0, value.Length);
                    Api.SetField(
                                 MfpConstants.API_CORRELATION_ID_BYTES,
                                 copy);
                }
                else Api.SetChoiceField(
                                  MfpConstants.API_choiceCorrelationId,
                                  MfpConstants.CHOICE_NOT_SET);
            }
        }

        // getter/setters for User Id
        public String UserId
        {
            get
            {
                // UserId and ApiUserId read and write the same API_USER_ID field.
                return (String)Api.GetField(MfpConstants.API_USER_ID);
            }
            set
            {
                Api.SetField(MfpConstants.API_USER_ID, value);
            }
        }

        // getter/setters for the Format
        public String Format
        {
            get
            {
                // Format is kept in the payload part, not the API part; JmsType falls back to it
                // when no type is stored.
                String s = (String)jmo_.PayloadPart.GetField(
                                                    MfpConstants.PAYLOAD_Format);

                return s;
            }
            set
            {

                jmo_.PayloadPart.SetField(
                                           MfpConstants.PAYLOAD_Format, value);
            }
        }



        // getter/setters for Connection Uuid
        public override IBM.XMS.Util.SIBUuid12 ConnectionUuid
        {
            get
            {

                byte[] b = (byte[])Api.GetField(
                                                MfpConstants.API_CONNECTION_UUID);

                // The UUID is stored as raw bytes, and each read builds a new SIBUuid12 from them;
                // null is returned when the field is absent.
                if (b != null)
                    return new SIBUuid12(b);
                else
                    return null;
            }
            set
            {
                // Stores the result of the value's ToByteArray; a null value writes null into the
                // field.
                if (value != null)
                {
                    Api.SetField(MfpConstants.API_CONNECTION_UUID,
                                             value.ToByteArray());
                }
                else Api.SetField(MfpConstants.API_CONNECTION_UUID,
                                             null);
            }
        }

        // setter/getter for ApiUserId field
        public override String ApiUserId
        {
            get
            {
                // Delegates to UserId in both directions, so the two properties always agree.
                return this.UserId;
            }
            set
            {
                this.UserId = value;
            }
        }

        #endregion Setters and Getters

        #region IApiMessage Interface Getters/Setters
        public virtual PersistenceType JmsDeliveryMode
        {
            get
            {
                // When header choice 69 is unset, the delivery mode is derived from Reliability
                // through PersistenceTypeMapping. Otherwise the stored header value is cast to
                // PersistenceType.
                if (Hdr2.GetChoiceField(69) ==
                                            MfpConstants.CHOICE_NOT_SET)
                    return DerivedJmsDeliveryMode;

                else
                {
                    PersistenceType priority = (PersistenceType)
                                   Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader1_JmsDeliveryMode);

                    return priority;

                }
            }
            set
            {

            }
        }

        // set JmsExpiration
        public virtual long JmsExpiration
        {
            get
            {
                // Follows the same pattern with choice 70: unset uses DerivedJmsExpiration, which
                // adds TimeToLive to Timestamp; set uses the stored long.
                if (Hdr2.GetChoiceField(70) ==
                                            MfpConstants.CHOICE_NOT_SET)
                    return DerivedJmsExpiration;
                else
                {
                    return (long)Hdr2.GetField(
                                   MfpConstants.MESG2_APIMessageHeader2_JmsExpiration);

                }
            }
            set
            {

            }
        }

        // ==============Setters/Getters for Jms defined Payload Fields====================

        // set JmsDestination in its OFFICIAL MFP form
        public virtual byte[] JmsDestination
        {
            get
            {
                // Returns whatever array the header field holds, without making a copy here.
                return (byte[])Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsDestination);
            }
            set
            {

            }
        }

        // set/getter for JmsReplyTo in MFP internal form
        public virtual byte[] JmsReplyTo
        {
            get
            {
                return (byte[])Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsReplyTo);
            }
            set
            {

            }
        }

        /// <summary>
        /// Get the JMS Type. Null, if the Jms Type has been cleared.
        /// </summary>
        public virtual String JmsType
        {
            get
            {
                // When header choice 73 is unset, the JMS type falls back to Format from the
                // payload part.
                if (Hdr2.GetChoiceField(73) ==
                                            MfpConstants.CHOICE_NOT_SET)

                    return this.DerivedJmsType;

                else
                    return (String)Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader2_JmsType);

            }
            set
            {
                // Writes the header type field directly, with no validation and no null check.
                Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader2_JmsType,
                                          value);

            }
        }

        // set redelivered field
        public virtual bool JmsRedelivered
        {
            get
            {
                // Any redelivery count above zero is treated as a redelivery.
                if (RedeliveredCount > 0)
                    return true;
                else
                    return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// <para>Get the JMSXDeliveryCount.</para>
        /// <para>
        /// Setting the JMSXDeliveryCount has no effect.
        /// </para>
        /// </summary>
        public virtual int JmsXDeliveryCount
        {
            get
            {
                // Once the message has arrived, the delivery count is one
                // more than the redelivery count; otherwise it is zero.

                if (CurrentMEArrivalTimestamp != 0)
                    return this.RedeliveredCount + 1;
                else
                    return 0;
            }
            set
            {
            }
        }


        // getter/setters for JmsXAppId
        public virtual string JmsXAppId
        {
            get
            {
                // Choice 56 selects the form. Unset gives null, 1 means a byte index into
                // MfpConstants.JMSXAPPIDS, and any other value means the app id is held as a
                // string field.
                int value = Hdr2.GetChoiceField(56);

                if (value == MfpConstants.CHOICE_NOT_SET)
                    return null;
                else if (value == 1)
                {
                    int v;
                    try
                    {
                        // The byte cast limits v to 0 through 255. An index beyond the end of the
                        // table is passed to FFDCFilter.ProcessException and reported as null
                        // rather than thrown.
                        v = (byte)Hdr2.GetField(17);
                        return MfpConstants.JMSXAPPIDS[v];
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.MFP.JsApiHdrsImpl.JmsXAppId_get", "XMS_MFP_8", this);

                        return null;
                    }

                }
                else
                    return (String)Hdr2.GetField(MfpConstants.MESG2_APIMessageHeader3_JmsXAppID);

            }
            set
            {
                // The setter writes only the string form of the app id field.
                Hdr2.SetField(MfpConstants.MESG2_APIMessageHeader3_JmsXAppID,
                              value);
            }
        }

        #endregion IApiMessage Interface Getters/Setters

        /// <summary>
        /// The JMS Delivery Mode (Derived)
        /// </summary>
        internal PersistenceType DerivedJmsDeliveryMode
        {
            // Use generated form of Reliability
            get
            {
                // Maps Reliability through PersistenceTypeMapping; used when no delivery mode is
                // stored in the header.
                return PersistenceTypeMapping.ReliabilityToPersistence(this.Reliability);
            }
        }

        /// <summary>
        /// The JMS Expiration (Derived)
        /// </summary>
        internal long DerivedJmsExpiration
        {
            get
            {
                long totalTime;
                long curTime = this.Timestamp;
                // A message with no timestamp, or one that never expires (TimeToLive 0), has
                // expiration 0. Otherwise expiration = Timestamp + TimeToLive, so 1000 + 500 gives 1500.
                if (curTime == 0 || TimeToLive == 0)
                    totalTime = 0;
                else
                {
                    totalTime = curTime + TimeToLive;
                }

                return totalTime;
            }
        }

        /// <summary>
        /// The JMS Type (Derived)
        /// </summary>
        internal String DerivedJmsType
        {
            // Use generated form of Format
            get
            {
                // Used by JmsType when no type is stored in the header.
                return this.Format;
            }
        }

        protected override int GuessApproxLength
        {
            get
            {
                int len = base.GuessApproxLength;
                // Adds a fixed 100 to the base estimate; for example, a base of 400 gives 500.
                len += 100;
                return len;
            }
        }

        #region Public IApiMessage Methods
        // Clear the reply fields
        public override void ClearReplyFields()
        {
            // Resets only the reply discriminator, priority, reliability and delivery-time
            // choices, matching what the constructor does to them, and leaves all other API fields
            // as they are.
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearReplyFields");

            Api.SetChoiceField(MfpConstants.API_choiceReplyDiscriminator, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyPriority, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyReliability, MfpConstants.CHOICE_NOT_SET);

            Api.SetChoiceField(MfpConstants.API_choiceReplyDeliveryTime, MfpConstants.CHOICE_NOT_SET);

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearReplyFields");
        }

        #endregion Public IApiMessage Methods

        #region Private Utility Methods
        /// <summary>
        /// <para>Check whether a discriminator is valid</para>
        /// </summary>
        /// <param name="s">The discriminator string</param>
        /// <returns>true, if valid</returns>

        private bool IsValidDiscriminator(String s)
        {
            // A valid discriminator contains no ':' or '*', does not start with '/' or '.', and
            // has every '/' followed by a character that is neither '/' nor '.'. So "a/b" passes,
            // while "a//b", "a/.b", "/a" and "a/" all fail. Callers check for null before calling.
            if (s.IndexOf(':') != -1 || s.IndexOf('*') != -1)
                return false;

            int len = s.Length;

            // Examine the first character
            if (len > 0)
            {
                char c = s[0];
                if (c == '/' || c == '.')
                    return false;
            }

            // Examine occurrences of '/'
            int f = s.IndexOf('/');
            // f++ compares the old index with -1 and then moves f to the character after the
            // slash, so f == len means the slash was the last character.
            while (f++ != -1)
            {
                if (f == len || s[f] == '/' || s[f] == '.')
                    return false;
        
                // Searching from f, just past the slash already checked, finds the next slash or
                // returns -1, which ends the loop.
                f = s.IndexOf('/', f);
            }

            return true;
        }

        #endregion Private Utility Methods

        #endregion Methods
    }
}
