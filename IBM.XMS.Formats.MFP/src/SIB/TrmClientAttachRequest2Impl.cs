using System;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// This class provides access to a Client Attach Request message
    /// </summary>

    internal sealed class TrmClientAttachRequest2Impl : TrmFirstContactMessageImpl,
                                              ITrmClientAttachRequest2
    {

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Request Message
        /// </summary>

        internal TrmClientAttachRequest2Impl()
            : base()
        {
            // Field 0 identifies this as the second attach request form; fields 24 to 28 hold its
            // own attributes, separate from 18 to 23 used by the first form.
            SetMessageType(TrmFirstContactMessageType.ClientAttachRequest2);
        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Request Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmClientAttachRequest2Impl(JsMsgObject inJmo)
            : base(inJmo)
        {

        } // ctor(JsMsgObject)


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Required Bus Name attribute of the message.
        /// </summary>

        public string RequiredBusName
        {
            get
            {
                // Fields 24 to 27 are read back as strings; a field never set or decoded returns
                // null.
                return (string)jmo_.GetField(24);
            }
            set
            {
                jmo_.SetField(24, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Credential Type attribute of the message.
        /// </summary>

        public string CredentialType
        {
            get
            {
                return (string)jmo_.GetField(25);
            }
            set
            {
                jmo_.SetField(25, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the UserId attribute of the message.
        /// </summary>

        public string UserId
        {
            get
            {
                return (string)jmo_.GetField(26);
            }
            set
            {
                jmo_.SetField(26, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Password attribute of the message.
        /// </summary>

        public string Password
        {
            get
            {
                return (string)jmo_.GetField(27);
            }
            set
            {
                jmo_.SetField(27, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the UUID of the ME attribute of the message.
        /// </summary>

        public SIBUuid8 MeUUID
        {
            get
            {
                // Stored as raw bytes in field 28; a missing field yields null instead of an empty
                // UUID.
                byte[] data = (byte[])jmo_.GetField(28);
                if (null != data)
                {
                    return new SIBUuid8(data);
                }
                return null;
            }

            set
            {
                // Stores the byte form of the UUID; setting null is not guarded
                // here.
                jmo_.SetField(28, value.ToByteArray());
            }
        }

    }
}
