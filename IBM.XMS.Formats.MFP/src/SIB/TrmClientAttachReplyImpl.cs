using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// This class provides access to a Client Attach Reply message
    /// </summary>

    internal class TrmClientAttachReplyImpl : TrmFirstContactMessageImpl, ITrmClientAttachReply
    {

        /* ------------------------------------------------------------ */
        /*
        // trace comp
        */
        private static readonly TraceComponent tc = Tr.Register(typeof(TrmClientAttachReplyImpl),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Reply Message
        /// </summary>
        internal TrmClientAttachReplyImpl()
            : base()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ctor() ");
            }

            // The type must be set before FailureReason so the JMO is in the reply variant when
            // field 30 is written.
            SetMessageType(TrmFirstContactMessageType.ClientAttachReply);
            // Failure reason is required to be initialized to something - we'll
            // default it to an empty list
            FailureReason = new System.Collections.ArrayList();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor() ");
            }

        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Reply Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmClientAttachReplyImpl(JsMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ctor(JsMsgObject) ");
            }
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ctor(JsMsgObject) ");
            }

        } // ctor(JsMsgObject)


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Return Code attribute of the message.
        /// </summary>

        public int ReturnCode
        {
            get
            {
                // Unboxes the stored value as int; reading before a value is set or decoded would
                // fail on a null unbox.
                return (int)jmo_.GetField(29);
            }
            set
            {
                jmo_.SetIntField(29, value);
            }
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Failure Reason attribute of the message.
        /// </summary>

        public IList FailureReason
        {
            get
            {
                // Returns a copy, so changes to the returned list do not alter the message; set
                // the property to change it.
                IList failureReason = (IList)jmo_.GetField(30);
                if (failureReason != null)
                {
                    return new ArrayList(failureReason);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // The value is copied on set, so later edits to the caller's list are not seen; a
                // null value makes the ArrayList constructor throw.
                IList failureReason = new ArrayList(value);
                jmo_.SetField(30, failureReason);
            }
        }

    }
}
