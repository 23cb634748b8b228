using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// This class provides access to a Client Bootstrap Reply message
    /// </summary>

    internal sealed class TrmClientBootstrapReplyImpl : TrmFirstContactMessageImpl,
                                               ITrmClientBootstrapReply
    {

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Bootstrap Reply Message
        /// </summary>
        internal TrmClientBootstrapReplyImpl()
            : base()
        {
            // Type goes in before FailureReason so field 13 is written within the bootstrap reply
            // variant; the list must be non-null for encoding.
            SetMessageType(TrmFirstContactMessageType.ClientBootstrapReply);
            // Failure reason is required to be initialized to something - we'll
            // default it to an empty list
            FailureReason = new System.Collections.ArrayList();
        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Bootstrap Reply Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmClientBootstrapReplyImpl(JsMsgObject inJmo)
            : base(inJmo)
        {
        } // ctor(JsMsgObject)


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Return Code attribute of the message.
        /// </summary>

        public int ReturnCode
        {
            get
            {
                // Unboxes field 12 directly; a reply decoded without a return code would fail here
                // rather than return a default.
                return (int)jmo_.GetField(12);
            }
            set
            {
                jmo_.SetIntField(12, value);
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
                // A copy is returned so callers cannot change the message through the result.
                IList failureReason = (IList)jmo_.GetField(13);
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
                // Copies the caller's list; passing null throws from the ArrayList constructor.
                IList failureReason = new ArrayList(value);
                jmo_.SetField(13, failureReason);
            }
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get or set the Message Engine Name attribute of the message
        /// </summary>

        public string MessageEngineName
        {
            get
            {
                // Field 17 sits after 14 to 16 in index order although declared first here; the
                // index, not property order, fixes the wire layout.
                return (string)jmo_.GetField(17);
            }
            set
            {
                jmo_.SetField(17, value);
            }
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get or set the End Point Data
        /// </summary>

        public byte[] EndPointData
        {
            get
            {
                // Returns the stored array itself, not a copy, so changes by the caller may reach
                // the message.
                return (byte[])jmo_.GetField(14);
            }
            set
            {
                jmo_.SetField(14, value);
            }
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Bus Name attribute of the message.
        /// </summary>

        public string BusName
        {
            get
            {
                return (string)jmo_.GetField(15);
            }
            set
            {
                jmo_.SetField(15, value);
            }
        }


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Subnet Name attribute of the message.
        /// </summary>

        public string SubnetName
        {
            get
            {
                return (string)jmo_.GetField(16);
            }
            set
            {
                jmo_.SetField(16, value);
            }
        }

        /* ------------------------------------------------------------ */

    }
}
