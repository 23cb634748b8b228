/*
 * Wraps a JsMsgObject and exposes its header fields as typed properties. Most fields live in the
 * part at index 8, which is reached through the lazily cached Hdr2 accessor, and a few live
 * directly on the top-level object. Getters unbox or convert the stored values, for example byte
 * arrays into SIBUuid8 or SIBUuid12, and four parallel lists into a RoutingPathList. Setters
 * convert back and usually store null for a null argument. Two values, the message wait time and
 * the flags byte, are held on the instance and reach the part only when UpdateDataFields runs.
 * Many report and reply members return fixed values and ignore assignment.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.CompilerServices;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.JMF;

using TraceComponent = IBM.XMS.Util.TraceComponent;
using Tr = IBM.XMS.Util.Tr;
using FFDCFilter = IBM.XMS.Util.FFDCFilter;


namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// A class to encapsulate Onyx Jms Message headers
    /// </summary>

    class JsHdrsImpl : MessageImpl
    {
        // ------------------------------------------------------------------------

        #region TraceComponents

        // Trace (to obey dotnet programming conventions)
        private static readonly TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(JsHdrsImpl),
                                             "XmsFormats",
                                             "IBM.XMS.NLS.CWSIFMessages");
        #endregion

        // ------------------------------------------------------------------------

        #region Static Initializer

        // To make sure the Message schemas are initialized
        static JsHdrsImpl()
        {
            // The static constructor runs once, before the type is first used. So
            // SchemaManager.Init has already run when any constructor below builds a JsMsgObject
            // from the schema objects.
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Source info: @(#)" + "clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/JsHdrsImpl.cs, netClient, nn200, nn200-L140304 1.16.1.1");
            }

            SchemaManager.Init();
        }
        #endregion

        // ------------------------------------------------------------------------

        #region JsHdrs_DOT_NET private properties



        #endregion JsHdrs_DOT_NET private properties

        // ------------------------------------------------------------------------

        #region Flag values



        #endregion Flag values

        // ------------------------------------------------------------------------

        #region JsHdrs_DOT_NET private , internal member variables

        private object messageWaitTime;
        /// <summary>
        /// This flag is separate from timeToLiveChanged. Only clearWasRemainingTimeToLiveChanged
        /// and wasRemainingTimeToLiveChanged touch it, while the RemainingTimeToLive setter raises
        /// timeToLiveChanged instead.
        /// </summary>
        [NonSerialized]
        protected bool wasTimeToLiveChanged;

        /// <summary>
        /// Cached reference to the part at index 8. Null means it has not been fetched yet. The
        /// first Hdr2 read fills it, and ClearPartCaches sets it back to null.
        /// </summary>
        [NonSerialized]
        private JsMsgPart hdr2;

        /// <summary>
        /// Raised by every branch of the RemainingTimeToLive setter and lowered only by
        /// ClearRemainingTimeToLiveChanged. It is exposed through RemainingTimeToLiveChanged.
        /// </summary>
        [NonSerialized]
        protected internal bool timeToLiveChanged;

        #endregion // JsHdrs_DOT_NET private , internal member variables

        // ------------------------------------------------------------------------

        #region Flag fields 

        [NonSerialized]
        private bool gotFlags;                   // True if Flags property has the latest value
        /// <summary>
        /// Meaningful only while gotFlags is true. The Flags getter loads it from field 16 and
        /// SetFlagValue edits it in place. The edited byte reaches the part only when
        /// UpdateDataFields assigns Flags.
        /// </summary>
        [NonSerialized]
        private byte flags;                      // Cached value of Flags
        /// <summary>
        /// -1 means no length is known yet. ApproximateLength fills it from GuessApproxLength, and
        /// EncodedLength overwrites it with the exact encoded size, which ApproximateLength then
        /// returns.
        /// </summary>
        private int approxLength_ = -1;


        /// <summary>
        /// Bit mask within the flags byte, tested and set by Mediated. When this bit changes, the
        /// other bits of the byte keep the values that were read.
        /// </summary>
        private const byte MEDIATED_FLAG = 1;


        #endregion // Flag fields

        // ------------------------------------------------------------------------

        #region JsHdrs_DOT_NET private , internal member functions

		internal JsHdrsImpl()
		{

		}

        /// <summary>
        ///  Constructor used when header contents are being created on the 
        ///  local system using PRF ( and in  migration for earlier versions of MFP )
        /// </summary>
        /// <param name="flag"> unused </param>
        internal JsHdrsImpl(int flag)
		{
            // Builds a fresh object with both schemas, attaches a part at index 8, and then gives
            // each header field a starting value, so getters that unbox directly find a value.
            // SetPart must come before the first Hdr2 read, because Hdr2 caches whatever GetPart
            // returns.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "JsHdrsImpl", flag);
            Jmo = new JsMsgObject(JsHdrAccess.schema, JsPayloadAccess.schema);

            jmo_.SetPart(8, Schema.JsHdr2Access.schema);
            // Each listed choice field starts at 0. GuaranteedDelivery, GuaranteedValue,
            // GuaranteedRemoteBrowse and GuaranteedRemoteGet test fields 62, 64, 65 and 66 for the
            // value 1, so a new header reports false for all four. ExceptionMessage returns null
            // while field 67 is 0.
            Hdr2.SetChoiceField(56, 0);
            Hdr2.SetChoiceField(57, 0);
            Hdr2.SetChoiceField(58, 0);
            Hdr2.SetChoiceField(59, 0);
            Hdr2.SetChoiceField(60, 0);
            Hdr2.SetChoiceField(61, 0);
            Hdr2.SetChoiceField(62, 0);
            Hdr2.SetChoiceField(63, 0);
            Hdr2.SetChoiceField(64, 0);
            Hdr2.SetChoiceField(65, 0);
            Hdr2.SetChoiceField(66, 0);
            Hdr2.SetChoiceField(67, 0);
            Hdr2.SetChoiceField(69, 0);
            Hdr2.SetChoiceField(70, 0);
            Hdr2.SetChoiceField(71, 0);
            Hdr2.SetChoiceField(72, 0);
            Hdr2.SetChoiceField(73, 0);
            Hdr2.SetChoiceField(74, 0);

            // The top-level choice field and the payload part are reset too. Payload field 0 is
            // stored as null and payload choice field 2 is set to 0.
            jmo_.SetChoiceField(10, 0);
            jmo_.PayloadPart.SetField(0, null);
            jmo_.PayloadPart.SetChoiceField(2, 0);

            // Assigning null to each routing path goes through SetFRP and SetRRP. These store
            // EmptyList_ in the list fields and null in the local-only field, so both
            // RoutingPathEmpty properties report true afterwards.
            ForwardRoutingPath = null;
            ReverseRoutingPath = null;
            Discriminator = null;
            // Priority starts at -1 rather than 0. Reliability gets the enum default, and
            // TimeToLive and Timestamp start at 0.
            Hdr2.SetIntField(MfpConstants.MESG2_Priority, -1);
            Reliability = default(Reliability);
            TimeToLive = 0;
            Timestamp = 0;
            // Field 12 backs MessageWaitTime. Zeroing it lets that getter unbox a long on its
            // first read of a new header.
            Hdr2.SetLongField(12, 0);
            CurrentMEArrivalTimestamp = 0;
            RedeliveredCount = 0;
            SystemMessageSourceUuid = null;
            SystemMessageValue = 0;
            Bus = null;
            SecurityUserId = null;
            SecurityUserIdSentBySystem = false;
            // The flags byte starts with every bit clear, so Mediated reads false until it is set.
            Hdr2.SetField(16, (byte)0);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "JsHdrsImpl");
        }

        /// <summary>
        /// Construct a header from an inbound JmsMsgObject
        /// </summary>
        /// <param name="inJmo"></param>
        internal JsHdrsImpl(JsMsgObject inJmo)
		{
            // Adopts an existing object as it is. No field is reset, and the part at index 8 is
            // fetched only when Hdr2 is first read.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "JsHdrsImpl", "Inbound JMO");
            this.Jmo = inJmo;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "JsHdrsImpl");
        }

        #endregion JsHdrs_DOT_NET private , internal member functions

        // ------------------------------------------------------------------------

        #region Other member functions

        public bool GuaranteedDelivery
        {
            // True only when choice field 62 holds 1. The next three properties test fields 64, 65
            // and 66 the same way. ClearGuaranteedRemoteBrowse and ClearGuaranteedRemoteGet reset
            // 65 and 66 to 0, which turns those two getters false.
            get
            {
                return (Hdr2.GetChoiceField(62) == 1);
            }
        }


        public bool GuaranteedValue
        {
            get
            {
                return (Hdr2.GetChoiceField(64) == 1);
            }
        }


        public bool GuaranteedRemoteBrowse
        {
            get
            {
                return (Hdr2.GetChoiceField(65) == 1);
            }
        }


        public bool GuaranteedRemoteGet
        {
            get
            {
                return (Hdr2.GetChoiceField(66) == 1);
            }
        }

        public long Timestamp
        {
            get
            {
                // Unboxes the stored object straight to long, so field 11 must already hold a
                // value. The int constructor sets it to 0.
                return (long)Hdr2.GetField(11);
            }
            set
            {
                Hdr2.SetLongField(11, value);
            }
        }


        /// <summary>
        /// Backed by the messageWaitTime object field, which is null until first use. The getter
        /// loads field 12 once and keeps it, and the setter changes only this cached copy. The part
        /// sees a new value only when UpdateDataFields writes it, but RemainingTimeToLive uses the
        /// cached copy at once.
        /// </summary>
        public long MessageWaitTime
        {
            get
            {
                if (messageWaitTime == null)
                {
                    messageWaitTime = Hdr2.GetField(12);
                }
                return (long)messageWaitTime;
            }

            set
            {
                messageWaitTime = value;
            }
        }


        public long CurrentMEArrivalTimestamp
        {
            get
            {
                // Stored on the top-level object rather than on the part at index 8, as are the
                // other properties that use jmo_ directly.
                return (long)jmo_.GetField(1);
            }
            set
            {
                jmo_.SetLongField(1, value);
            }
        }


        public int RedeliveredCount
        {
            get
            {
                return (int)Hdr2.GetField(13);
            }
            set
            {
                Hdr2.SetIntField(13, value);
            }
        }


        public SIBUuid8 SystemMessageSourceUuid
        {
            get
            {
                // The source UUID is kept as raw bytes in top-level field 2. A null array reads
                // back as a null SIBUuid8, and a null value stores null. SystemMessageId and
                // MessageHandle read the same field.
                byte[] x = (byte[])jmo_.GetField(2);
                if (x != null)
                {
                    return new SIBUuid8(x);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                byte[] x;
                if (value != null)
                {
                    x = value.ToByteArray();
                }
                else
                {
                    x = null;
                }
                jmo_.SetField(2, x);
            }
        }


        public long SystemMessageValue
        {
            get
            {
                // Together with field 2, this top-level field forms the pair that MessageHandle
                // and SystemMessageId combine.
                return jmo_.GetLongField(3);
            }
            set
            {
                jmo_.SetLongField(3, value);
            }
        }


        public SIMessageHandle MessageHandle
        {
            get
            {
                // Builds a new handle on each call from fields 2 and 3. When field 2 is null, the
                // handle gets a null UUID but still carries field 3, which is unboxed as long and
                // so must be present.
                byte[] x = (byte[])(this.Jmo.GetField(2));
                if (x != null)
                {
                    return new JsMessageHandleImpl(new SIBUuid8(x),
                                                  (long)(this.Jmo.GetField(3)));
                }
                else
                {
                    return new JsMessageHandleImpl(null,
                                                  (long)(this.Jmo.GetField(3)));
                }
            }
        }



        public string Bus
        {
            get
            {
                return (string)Hdr2.GetField(14);
            }
            set
            {
                Hdr2.SetField(14, value);
            }
        }


        public string SecurityUserId
        {
            get
            {
                return (string)jmo_.GetField(4);
            }
            set
            {
                jmo_.SetField(4, value);
            }
        }


        public bool SecurityUserIdSentBySystem
        {
            get
            {
                return jmo_.GetBooleanField(5);
            }
            set
            {
                jmo_.SetBooleanField(5, value);
            }
        }

        public bool Mediated
        {
            get
            {
                // Reads through the Flags cache, so a value set here is visible at once, even
                // before UpdateDataFields writes the byte to field 16.
                return GetFlagValue(MEDIATED_FLAG);
            }
            set
            {
                SetFlagValue(MEDIATED_FLAG, value);
            }
        }


        public ProducerType ProducerType
        {
            get
            {
                return (ProducerType)Hdr2.GetField(15);
            }
            set
            {
                // The enum value is narrowed to a byte before it is stored in field 15.
                Hdr2.SetField(15, (byte)value);
            }
        }

        public MessageType JsMessageType
        {
            get
            {
                return (MessageType)jmo_.GetField(6);
            }
            set
            {
                jmo_.SetField(6, (byte)value);
            }
        }


        public SIBUuid8 GuaranteedTargetMessagingEngineUUID
        {
            get
            {
                // Null field bytes read back as null, and a null value is stored as null. The
                // source, destination-definition, stream and cross-bus UUID properties below
                // follow the same pattern, using SIBUuid12 for fields 29 and 30.
                byte[] x = (byte[])Hdr2.GetField(28);
                if (x != null)
                {
                    return new SIBUuid8(x);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                if (value != null)
                {
                    Hdr2.SetField(28, value.ToByteArray());
                }
                else
                {
                    Hdr2.SetField(28, null);
                }
            }
        }


        public byte GuaranteedProtocolVersion
        {
            get
            {
                return (byte)Hdr2.GetField(32);
            }
            set
            {
                Hdr2.SetField(32, value);
            }
        }


        public virtual string RMCorrelator
        {
            get
            {
                return (string)Hdr2.GetField(23);
            }
            set
            {
                Hdr2.SetField(23, value);
                if (Hdr2.GetField(22) == null)
                {

                    Hdr2.SetField(22, null);
                }
            }
        }


        public virtual string ARMCorrelator
        {
            get
            {
                return (string)Hdr2.GetField(22);
            }
            set
            {
                Hdr2.SetField(22, value);
                if (Hdr2.GetField(23) == null)
                {

                    Hdr2.SetField(23, null);
                }
            }
        }


        public IJsDestinationAddress RoutingDestination
        {
            get
            {
                // A null destination name means there is no routing destination, and the getter
                // returns null without reading the ME or bus fields. Otherwise it builds a new
                // address with false as the second argument and an SIBUuid8 only when ME bytes are
                // present.
                string routingDestName = (string)Hdr2.GetField(19);
                if (routingDestName == null)
                {
                    return null;
                }

                byte[] me = (byte[])Hdr2.GetField(20);
                string busName = (string)Hdr2.GetField(21);

                return (new JsDestinationAddressImpl(
                    routingDestName,
                    false,
                    (me == null) ? null : new SIBUuid8(me),
                    busName));
            }
            set
            {
                if (value != null)
                {
                    // Set the destination name...
                    Hdr2.SetField(19,
                                  value.DestinationName);
                    // Set the ME UUID..., may be null if BusName is non null
                    if (value.ME != null)
                    {
                        Hdr2.SetField(20,
                                      value.ME.ToByteArray());
                    }
                    else
                    {
                        Hdr2.SetField(20,
                                      null);
                    }
                    // Set the Destinations BusName
                    Hdr2.SetField(21,
                                  value.BusName);
                }
                else
                {
                    // Rather than nulling fields 19 to 21 one by one, a null address sets choice
                    // field 57 to 0, the same value the int constructor gives it.
                    Hdr2.SetChoiceField(57, 0);
                }
            }
        }


        public virtual byte ReportExpiry
        {
            get
            {
                // Unboxes field 24 directly, so callers should test IsReportExpiryPresent first,
                // which judges presence by field 24 being non-null. UnsetReportExpiry sets choice
                // field 59 to 0. ReportCOD and ReportCOA repeat this pattern with fields 25/60 and
                // 26/61.
                return (byte)Hdr2.GetField(24);
            }
            set
            {
                if (value != null)
                {
                    Hdr2.SetField(24, value);
                }
                else
                {
                    Hdr2.SetChoiceField(59, 0);
                }
            }
        }


        public virtual void UnsetReportExpiry()
        {
            Hdr2.SetChoiceField(59, 0);
        }


        public virtual bool IsReportExpiryPresent
        {
            get
            {
                return (Hdr2.GetField(24) != null);
            }
        }


        public virtual byte ReportCOD
        {
            get
            {
                return (byte)Hdr2.GetField(25);
            }
            set
            {
                if (value != null)
                {
                    Hdr2.SetField(25, value);
                }
                else
                {
                    Hdr2.SetChoiceField(60, 0);
                }
            }
        }


        public virtual void UnsetReportCOD()
        {
            Hdr2.SetChoiceField(60, 0);
        }


        public virtual bool IsReportCODPresent
        {
            get
            {
                return (Hdr2.GetField(25) != null);
            }
        }


        public virtual byte ReportCOA
        {
            get
            {
                return (byte)Hdr2.GetField(26);
            }
            set
            {
                if (value != null)
                {
                    Hdr2.SetField(26, value);
                }
                else
                {
                    Hdr2.SetChoiceField(61, 0);
                }
            }
        }


        public virtual void UnsetReportCOA()
        {
            Hdr2.SetChoiceField(61, 0);
        }


        public virtual bool IsReportCOAPresent
        {
            get
            {
                return (Hdr2.GetField(26) != null);
            }
        }


        public SIBUuid8 GuaranteedSourceMessagingEngineUUID
        {
            get
            {
                byte[] x = (byte[])Hdr2.GetField(27);
                if (x != null)
                {
                    return new SIBUuid8(x);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                byte[] x;
                if (value != null)
                {
                    x = value.ToByteArray();
                }
                else
                {
                    x = null;
                }
                Hdr2.SetField(27, x);
            }
        }


        public SIBUuid12 GuaranteedTargetDestinationDefinitionUUID
        {
            get
            {
                byte[] x = (byte[])Hdr2.GetField(29);
                if (x != null)
                {
                    return new SIBUuid12(x);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                byte[] x;
                if (value != null)
                {
                    x = value.ToByteArray();
                }
                else
                {
                    x = null;
                }
                Hdr2.SetField(29, x);
            }
        }


        public SIBUuid12 GuaranteedStreamUUID
        {
            get
            {
                byte[] x = (byte[])Hdr2.GetField(30);
                if (x != null)
                {
                    return new SIBUuid12(x);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                byte[] x;
                if (value != null)
                {
                    x = value.ToByteArray();
                }
                else
                {
                    x = null;
                }
                Hdr2.SetField(30, x);
            }
        }


        public ProtocolType GuaranteedProtocolType
        {
            get
            {
                return (ProtocolType)Hdr2.GetField(31);
            }
            set
            {
                Hdr2.SetField(31, (byte)value);
            }
        }

        public string GuaranteedCrossBusLinkName
        {
            get
            {
                return (string)Hdr2.GetField(33);
            }
            set
            {
                Hdr2.SetField(33, value);
            }
        }


        public SIBUuid8 GuaranteedCrossBusSourceBusUUID
        {
            get
            {
                byte[] x = (byte[])Hdr2.GetField(34);
                if (x != null)
                {
                    return new SIBUuid8(x);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                byte[] x;
                if (value != null)
                {
                    x = value.ToByteArray();
                }
                else
                {
                    x = null;
                }
                Hdr2.SetField(34, x);
            }
        }


        /// <summary>
        /// The value-tick and remote browse/get properties from here to field 45 use GetLongField
        /// and SetLongField. The exception is field 39, which uses GetBooleanField and
        /// SetBooleanField.
        /// </summary>
        public long GuaranteedValueStartTick
        {
            get
            {
                return Hdr2.GetLongField(35);
            }
            set
            {
                Hdr2.SetLongField(35, value);
            }
        }


        public long GuaranteedValueEndTick
        {
            get
            {
                return Hdr2.GetLongField(36);
            }
            set
            {
                Hdr2.SetLongField(36, value);
            }
        }


        public long GuaranteedValueValueTick
        {
            get
            {
                return Hdr2.GetLongField(37);
            }
            set
            {
                Hdr2.SetLongField(37, value);
            }
        }


        public long GuaranteedValueCompletedPrefix
        {
            get
            {
                return Hdr2.GetLongField(38);
            }
            set
            {
                Hdr2.SetLongField(38, value);
            }
        }


        public bool GuaranteedValueRequestedOnly
        {
            get
            {
                return Hdr2.GetBooleanField(39);
            }
            set
            {
                Hdr2.SetBooleanField(39, value);
            }
        }


        public long GuaranteedRemoteBrowseId
        {
            get
            {
                return Hdr2.GetLongField(40);
            }
            set
            {
                Hdr2.SetLongField(40, value);
            }
        }


        public long GuaranteedRemoteBrowseSequenceNumber
        {
            get
            {
                return Hdr2.GetLongField(41);
            }
            set
            {
                Hdr2.SetLongField(41, value);
            }
        }


        public long GuaranteedRemoteGetWaitTime
        {
            get
            {
                return Hdr2.GetLongField(42);
            }
            set
            {
                Hdr2.SetLongField(42, value);
            }
        }


        public long GuaranteedRemoteGetPrevTick
        {
            get
            {
                return Hdr2.GetLongField(43);
            }
            set
            {
                Hdr2.SetLongField(43, value);
            }
        }


        public long GuaranteedRemoteGetStartTick
        {
            get
            {
                return Hdr2.GetLongField(44);
            }
            set
            {
                Hdr2.SetLongField(44, value);
            }
        }


        public long GuaranteedRemoteGetValueTick
        {
            get
            {
                return Hdr2.GetLongField(45);
            }
            set
            {
                Hdr2.SetLongField(45, value);
            }
        }


        public int ExceptionReason
        {
            get
            {
                // ExceptionReason and ExceptionTimestamp unbox fields 46 and 47 directly, so each
                // field must hold a value before it is read.
                return (int)Hdr2.GetField(46);
            }
            set
            {
                Hdr2.SetIntField(46, value);
            }
        }


        public string[] ExceptionInserts
        {
            get
            {
                string[] stringArray = null;

                // Field 48 holds a list, and its items are copied into a new string array of the
                // same length, so changing the returned array does not alter the header. An absent
                // field yields null. Any exception during the copy is recorded through FFDCFilter
                // and traced, and also yields null.
                IList x = (IList)Hdr2.GetField(48);

                if (x != null)
                {
                    try
                    {
                        stringArray = new string[x.Count];
                        x.CopyTo(stringArray, 0);
                    }
                    catch (Exception e)
                    {

                        FFDCFilter.ProcessException(e,
                                                     "IBM.XMS.Formats.MFP.JsHdrsImpl.ExceptionInserts_get",
                                                     "XMS_MFP_9",
                                                     this);

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ExceptionInserts.get_() Caught Exception: " + e);
                        }

                        return null;
                    }

                }

                return stringArray;
            }
            set
            {
                // A null value is replaced by EmptyList_ before storing, so this setter never
                // stores null in field 48.
                Hdr2.SetField(
                       48,
                       (value != null) ? value : EmptyList_);
            }
        }


        public long ExceptionTimestamp
        {
            get
            {
                return (long)Hdr2.GetField(47);
            }
            set
            {
                Hdr2.SetLongField(47, value);
            }
        }


        public string ExceptionProblemDestination
        {
            get
            {
                return (string)Hdr2.GetField(49);
            }
            set
            {
                Hdr2.SetField(49, value);
            }
        }

        /// <summary>
        /// Remove the subtype field from message
        /// </summary>
        /// 
        public virtual void ClearGuaranteedRemoteBrowse()
        {
            Hdr2.SetChoiceField(65, 0);
        }

        /// <summary>
        /// Remove the subtype field from message
        /// </summary>
        /// 
        public virtual void ClearGuaranteedRemoteGet()
        {
            Hdr2.SetChoiceField(66, 0);
        }


        public string SystemMessageId
        {
            get
            {
                // Joins the source UUID text, MfpConstants.MESSAGE_HANDLE_SEPARATOR and the
                // decimal SystemMessageValue. With a value of 42, the result is the UUID text, the
                // separator, then "42". With no source UUID, the id is null even if field 3 holds
                // a value.
                SIBUuid8 x = this.SystemMessageSourceUuid;
                if (x != null)
                {
                    //If Source non null then MessageId is should be valid &  Return as a string
                    StringBuilder convertedId = new StringBuilder(x == null ? "null" : x.ToString());
                    convertedId.Append(MfpConstants.MESSAGE_HANDLE_SEPARATOR);

                    convertedId.Append(this.SystemMessageValue);
                    return convertedId.ToString();
                }
                else
                {
                    // Source is null then Id is null
                    return null;
                }
            }
        }

        public virtual IList Encode(Object connection)
        {
            return jmo_.Encode(connection);
        }

        public virtual int EncodedLength
        {
            get
            {
                // Asks the object for its exact encoded length and also stores it in
                // approxLength_, so later ApproximateLength reads return this figure instead of a
                // guess.
                approxLength_ = jmo_.EncodedLength;
                return approxLength_;
            }
        }

        public virtual byte[] Flatten()
        {
            // This header offers no flat byte form. Callers use Encode, which hands the connection
            // to the object's own Encode.
            throw new InvalidOperationException();
        }


        public virtual int ApproximateLength
        {
            get
            {
                // Guesses at most once. After the first read, or after EncodedLength has run, the
                // cached value is returned. The setter discards assignments.
                if (approxLength_ == -1)
                {
                    approxLength_ = GuessApproxLength;
                }
                return approxLength_;
            }
            set { }
        }


        public virtual String ApiUserId
        {
            // ApiUserId, ApiMessageIdAsBytes, CorrelationIdAsBytes and ConnectionUuid all return
            // null and ignore assignment. The two Clear methods after them do nothing.
            get
            {
                return null;
            }
            set { }
        }


        public virtual byte[] ApiMessageIdAsBytes
        {
            get
            {
                return null;
            }
            set { }
        }


        public virtual byte[] CorrelationIdAsBytes
        {
            get
            {
                return null;
            }
            set { }
        }


        public virtual SIBUuid12 ConnectionUuid
        {
            get
            {
                return null;
            }
            set { }
        }


        public virtual void ClearMessageProperties()
        {

        }

        public virtual void ClearMessagePayload()
        {

        }

        public virtual byte Subtype
        {
            get
            {
                // Subtype is stored as a byte in top-level field 7.
                return (byte)jmo_.GetField(7);
            }
            set
            {
                jmo_.SetField(7, value);
            }
        }

        public void clearWasRemainingTimeToLiveChanged()
        {
            wasTimeToLiveChanged = false;
        }

        public bool wasRemainingTimeToLiveChanged()
        {
            return wasTimeToLiveChanged;

        }

        /// <summary>
        /// Marshal the "line-item" fields onto the appropriate parts
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            // Marshals the base fields first, then the two values held on this instance. The
            // cached wait time goes to field 12 only if it was read or set. Assigning Flags writes
            // the cached byte to field 16 only if that cache was loaded. Without this call,
            // changes to MessageWaitTime and Mediated stay on the instance.
            base.UpdateDataFields();
            if (messageWaitTime != null)
            {
                Hdr2.SetField(12,
                              (long)messageWaitTime);
            }
            // Update the flags value to the underlying message
            Flags = flags;

        }


        /// <summary>
        /// Retrieve the JsHdr2 part from the PMO, or pick up a cached copy.
        /// </summary>
        internal JsMsgPart Hdr2
        {
            // Synchronized locks the instance, so concurrent first reads fetch part 8 only once,
            // and ClearPartCaches cannot reset the field in the middle of a read. The cached
            // reference is reused until ClearPartCaches nulls it.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (hdr2 == null)
                {
                    hdr2 = jmo_.GetPart(8, Schema.JsHdr2Access.schema);
                }
                return hdr2;
            }
        }

        /// <summary>
        /// Clear all caches within this message.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected internal override void ClearPartCaches()
        {
            // Clears the base caches, then drops the part reference so the next Hdr2 read calls
            // GetPart again. The flags and wait-time caches are left as they are.
            base.ClearPartCaches();
            hdr2 = null;
        }


        public virtual byte ReportException
        {
            get
            {
                // The report-exception and report-option members from here on are fixed. They
                // return 0 or false, report nothing as present, and ignore sets and unsets.
                return 0;
            }
            set { }
        }


        public virtual bool IsReportExceptionPresent
        {
            get
            {
                return false;
            }
        }


        public virtual void UnsetReportException()
        {
        }


        public virtual bool ReportNAN
        {
            get
            {
                return false;
            }
            set { }
        }


        public virtual bool ReportPAN
        {
            get
            {
                return false;
            }
            set { }
        }


        public virtual bool ReportPassMsgId
        {
            get
            {
                return false;
            }
            set { }
        }


        public virtual bool ReportPassCorrelId
        {
            get
            {
                return false;
            }
            set { }
        }


        public virtual bool ReportDiscardMsg
        {
            get
            {
                return false;
            }
            set { }
        }


        public virtual int ReportFeedback
        {
            get
            {
                return 0;
            }
            set { }
        }


        public virtual bool IsReportFeedbackPresent
        {
            get
            {
                return false;
            }
        }

        public virtual void UnsetReportFeedback()
        {
        }

        public virtual void ClearReplyFields() { }

        public virtual void ClearRemainingTimeToLiveChanged()
        {
            // Lowers the flag raised by the RemainingTimeToLive setter, which
            // RemainingTimeToLiveChanged returns.
            timeToLiveChanged = false;
        }

        public virtual bool RemainingTimeToLiveChanged
        {
            get { return timeToLiveChanged; }
        }

        public virtual String ReplyDiscriminator
        {
            get
            {
                // The reply members return fixed values (null, 0, the reliability cast from 255,
                // and 0) and discard assignment.
                return null;
            }
            set { }
        }


        public virtual int ReplyPriority
        {
            get
            {
                return 0;
            }
            set { }
        }


        public virtual Reliability ReplyReliability
        {
            get
            {
                return (Reliability)255;
            }
            set { }
        }


        public virtual long ReplyTimeToLive
        {
            get
            {
                return 0;
            }
            set { }
        }

        #endregion Other member functions

        // ------------------------------------------------------------------------

        #region JsHdrs_DOT_NET private functions

        private bool GetFlagValue(byte flagBit)
        {
            // Reads through Flags, which loads field 16 into the cache on first use. Any nonzero
            // result of the mask counts as set.
            return ((Flags & flagBit) == 0) ? false : true;
        }


        /// <summary>
        /// Set the value of a bit in the flag field
        /// </summary>
        /// 
        /// <param name="flagBit"> The bit to set (eg MEDIATED_FLAG). </param>
        /// <param name="val">     The new value for the bit. </param>
        private void SetFlagValue(byte flagBit, bool val)
        {
            if (val)
            {
                // Works on the cache only. With a cached byte of 4 and MEDIATED_FLAG of 1, setting
                // gives 4 | 1 = 5, and clearing 5 gives 5 & ~1 = 4. Reading Flags first makes sure
                // the cache is loaded before the edit.
                flags = (byte)(Flags | flagBit);
            }
            else
            {
                flags = (byte)(Flags & (~flagBit));
            }
        }


        /// <summary>
        /// Retrieve the Flags value from the part.
        /// </summary>
        private byte Flags
        {
            get
            {
                // gotFlags being false means the cached byte is not loaded, so the getter unboxes
                // field 16 and marks the cache as loaded.
                if (gotFlags == false)
                {
                    flags = (byte)Hdr2.GetField(16);
                    gotFlags = true;
                }
                return flags;
            }
            set
            {
                // The assigned value is not used; the setter writes the cached byte instead, and
                // only when that cache was loaded. A message whose flags were never read is
                // therefore left untouched. The setter then marks the cache unloaded, so the next
                // read reloads from the part.
                if (gotFlags)
                {
                    Hdr2.SetField(16, flags);
                    gotFlags = false;
                }
            }
        }
        #endregion JsHdrs_DOT_NET private functions

        // ------------------------------------------------------------------------

        #region internal functions

        /// <summary>
        ///  The inverse of JsHdrs!getFRP(), set the Forward Rounting Path value
        /// </summary>
        /// <param name="value"> The list value </param>
        /// 
        internal void SetFRP(IList value)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetFRP");
            // A forward path is kept as four parallel fields: names in 0, MEs in 1, bus names in 2
            // and local-only bytes in 3. A null list stores EmptyList_ in the three list fields
            // and null in field 3.
            if (value == null)
            {
                Hdr2.SetField(0, EmptyList_);
                Hdr2.SetField(1, EmptyList_);
                Hdr2.SetField(3, null);
                Hdr2.SetField(2, EmptyList_);
            }
            else
            {
                RoutingPathList rpList;
                // Any other IList is wrapped in a new RoutingPathList so that its entries can be
                // split across the four parallel fields.
                if (value is RoutingPathList) rpList = (RoutingPathList)value;
                else rpList = new RoutingPathList(value);
                Hdr2.SetField(0, rpList.Names);
                Hdr2.SetField(1, rpList.MEs);
                Hdr2.SetField(3, rpList.LocalOnlys);
                Hdr2.SetField(2, rpList.BusNames);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetFRP");
        }


        /// <summary>
        ///  The inverse of JsHdrs!getRRP(), set the Reverse Rounting Path value
        /// </summary>
        /// <param name="value"> The list value </param>
        /// 
        internal void SetRRP(IList value)
        {
            // Works like SetFRP but on fields 4 to 7: names in 4, MEs in 5, bus names in 6 and
            // local-only bytes in 7.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetRRP");
            if (value == null)
            {
                Hdr2.SetField(4, EmptyList_);
                Hdr2.SetField(5, EmptyList_);
                Hdr2.SetField(7, null);
                Hdr2.SetField(6, EmptyList_);
            }
            else
            {
                RoutingPathList rpList;
                if (value is RoutingPathList) rpList = (RoutingPathList)value;
                else rpList = new RoutingPathList(value);
                Hdr2.SetField(4, rpList.Names);
                Hdr2.SetField(5, rpList.MEs);
                Hdr2.SetField(7, rpList.LocalOnlys);
                Hdr2.SetField(6, rpList.BusNames);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "SetRRP");
        }

        #endregion internal functions

        // ------------------------------------------------------------------------

        #region public properties

        public bool ForwardRoutingPathEmpty
        {
            get
            {
                // Emptiness is judged only by the local-only byte array in field 3. Null or length
                // 0 means empty, whatever the other three fields hold. ReverseRoutingPathEmpty
                // does the same with field 7.
                if (Hdr2.GetField(3) == null)
                {
                    return true;
                }
                if (((byte[])Hdr2.GetField(3)).Length == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ReverseRoutingPathEmpty
        {
            get
            {
                if (Hdr2.GetField(7) == null)
                {
                    return true;
                }
                if (((byte[])Hdr2.GetField(7)).Length == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Get the Forward Rounting Path 'list' value
        /// </summary>
        /// 
        public virtual IList ForwardRoutingPath
        {
            get
            {
                // Reassembles the four parallel fields into a new RoutingPathList on each read. To
                // store a changed path, assign it through the setter, which splits it again in
                // SetFRP.
                IList names = (IList)Hdr2.GetField(0);
                IList mes = (IList)Hdr2.GetField(1);
                byte[] localOnlys = (byte[])Hdr2.GetField(3);
                IList buses = (IList)Hdr2.GetField(2);
                return new RoutingPathList(names, localOnlys, mes, buses);
            }
            set
            {
                SetFRP(value);
            }
        }


        /// <summary>
        /// Get the Reverse Rounting Path 'list' value
        /// </summary>
        /// 
        public virtual IList ReverseRoutingPath
        {
            get
            {
                IList names = (IList)Hdr2.GetField(4);
                IList mes = (IList)Hdr2.GetField(5);
                byte[] localOnlys = (byte[])Hdr2.GetField(7);
                IList buses = (IList)Hdr2.GetField(6);
                return new RoutingPathList(names, localOnlys, mes, buses);
            }
            set
            {
                SetRRP(value);
            }
        }


        public virtual String Discriminator
        {
            get
            {
                // The discriminator is stored as a string in top-level field 0.
                return (string)jmo_.GetField(0);
            }
            set
            {
                jmo_.SetField(0, value);
            }
        }


        public virtual int Priority
        {
            get
            {
                // The int constructor stores -1 at this index, and the getter unboxes the field
                // directly.
                return (int)Hdr2.GetField(MfpConstants.MESG2_Priority);
            }
            set
            {
                Hdr2.SetIntField(MfpConstants.MESG2_Priority, value);
            }
        }


        public virtual Reliability Reliability
        {
            get
            {
                // Stored as an int and cast to the enum on read. The int constructor stores the
                // enum's default.
                return ((Reliability)Hdr2.GetField(MfpConstants.MESG2_Reliability));
            }
            set
            {
                Hdr2.SetIntField(MfpConstants.MESG2_Reliability, (int)value);
            }
        }


        public virtual long TimeToLive
        {
            get
            {
                return (long)Hdr2.GetField(MfpConstants.MESG2_Lifetime);
            }
            set
            {
                Hdr2.SetLongField(MfpConstants.MESG2_Lifetime, value);
            }
        }


        public virtual long RemainingTimeToLive
        {
            get
            {
                // A lifetime of 0 or less reads as -1. Otherwise the result is the lifetime minus
                // MessageWaitTime, so a lifetime of 5000 with a wait time of 1200 gives 3800. The
                // wait time may be a cached value not yet written to field 12.
                long timeToLive = Hdr2.GetLongField(MfpConstants.MESG2_Lifetime);

                if (timeToLive > 0)
                {
                    return (timeToLive - this.MessageWaitTime);
                }
                else
                {
                    return -1;
                }
            }
            set
            {

                // A negative value stores a lifetime of 0, which the getter reports as -1. A
                // positive value adds the current wait time, so setting 3000 with a wait of 1200
                // stores 4200, and the getter then returns 3000 again.
                if (value < 0)
                {
                    Hdr2.SetLongField(MfpConstants.MESG2_Lifetime, 0);
                }
                else if (value == 0)
                {
                    //Set timeToLive to 1 ms to ensure immediate expiry of the message when it
                    // next gets checked by the MFP expirer runnable

                    Hdr2.SetLongField(MfpConstants.MESG2_Lifetime, 1);
                }
                else
                {
                    TimeToLive = this.MessageWaitTime + value;
                }
                this.timeToLiveChanged = true;

                //We dont include MFP expirer bool as we want API user to call JmsMessage.setJMSExpiration
                //to set new value in both API & MFP parts of message
            }
        }


        /// <summary>
        /// Get ExceptionMessage.
        /// </summary>
        /// <returns>The exception message</returns>
        public virtual String ExceptionMessage
        {
            get
            {
                // Builds text only when choice field 67 is nonzero. The text is formed from
                // ExceptionReason, with ExceptionInserts passed as the format arguments.
                if (Hdr2.GetChoiceField(67) != 0)
                {
                    return (String.Format("Failed to deliver message.DELIVERY_ERROR_SIRC_" + ExceptionReason, ExceptionInserts));
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion public properties



    } // End of class

}  // End of namespace
