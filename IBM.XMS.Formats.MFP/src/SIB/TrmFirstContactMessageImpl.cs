using System;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Base class for T1 first contact messages, not useful on its own, but 
    /// a useful base class for the more details first contact messages.
    /// </summary>

    internal class TrmFirstContactMessageImpl : MessageImpl, ITrmFirstContactMessage
    {
        /* ------------------------------------------------------------ */
        /*
        // trace comp
        */
        private static readonly TraceComponent tc = Tr.Register(typeof(TrmFirstContactMessageImpl),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");

        /// <summary>
        /// Runs once per process before first use; the schema must be registered with the JMF
        /// registry before any message built on TrmFirstContactAccess.schema is encoded or decoded.
        /// </summary>
        static TrmFirstContactMessageImpl()
        {
            try
            {
                // Initialise the schema manager first so its own registrations are in place before
                // this schema is added.
                SchemaManager.Init();
                JMFRegistryFactory.Instance.Register(TrmFirstContactAccess.schema);
            }
            catch (Exception ex)
            {
                // A failure here is only traced, never rethrown, so the type still loads; a later
                // encode or decode is where a missing schema would show up.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "static ctor(): Eating exception caught registering schema : "
                             + ex.ToString());
                }
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a new T1 First Contact Message
        /// </summary>

        internal TrmFirstContactMessageImpl()
            : base()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ctor() ");
            }

            // Create a new JMO using the schema we have.
            Jmo = new JsMsgObject(TrmFirstContactAccess.schema);

            // Sets choice field 83 to its first variant so a freshly built message has a defined
            // choice before any field is set.
            jmo_.SetChoiceField(83, 0);


            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor() ");
            }

        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 First Contact Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmFirstContactMessageImpl(JsMsgObject inJmo)
            : base()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ctor() ");
            }

            // Uses the decoded JMO as given; the message type comes from what was decoded, not
            // from a subclass constructor.
            this.Jmo = inJmo;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor() ");
            }

        } // ctor()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Set the message type of this message.
        /// </summary>

        protected void SetMessageType(TrmFirstContactMessageType msgType)
        {
            // Field 0 carries the message type on the wire; every outbound subclass constructor
            // must call this before encoding.
            jmo_.SetIntField(0, (int)msgType);
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get the type of this message. Although the Java API defines constants
        /// for this, the C# API always uses an enumeration.
        /// </summary>

        public TrmFirstContactMessageType MessageType
        {
            // Casts the raw int from field 0 straight to the enum, so an unknown value decoded
            // from the wire comes back as an unnamed enum value rather than an error.
            get { return (TrmFirstContactMessageType)jmo_.GetIntField(0); }
        }


        /* ------------------------------------------------------------ */

        public ITrmClientBootstrapRequest MakeInboundTrmClientBootstrapRequest()
        {
            // The Make*Inbound methods wrap the same JMO without copying, so the new view and this
            // message share state; callers should pick the method matching MessageType.
            return new TrmClientBootstrapRequestImpl(jmo_);
        }
    
        /* ------------------------------------------------------------ */

        public ITrmClientBootstrapReply MakeInboundTrmClientBootstrapReply()
        {
            return new TrmClientBootstrapReplyImpl(jmo_);
        }
    
        /* ------------------------------------------------------------ */

        public ITrmClientAttachRequest MakeInboundTrmClientAttachRequest()
        {
            return new TrmClientAttachRequestImpl(jmo_);
        }
    
        /* ------------------------------------------------------------ */

        public ITrmClientAttachRequest2 MakeInboundTrmClientAttachRequest2()
        {
            return new TrmClientAttachRequest2Impl(jmo_);
        }
    
        /* ------------------------------------------------------------ */

        public ITrmClientAttachReply MakeInboundTrmClientAttachReply()
        {
            return new TrmClientAttachReplyImpl(jmo_);
        }

        /* ------------------------------------------------------------ */

        public byte[] Encode(object connection)
        {
            // Encode returns an array of slices; only the first is returned, so this message is
            // expected to encode into a single buffer.
            return (byte[])jmo_.Encode(connection)[0];
        }

        /* ------------------------------------------------------------ */

    }
}
