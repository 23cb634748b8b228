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

    internal class TrmClientAttachRequestImpl : TrmFirstContactMessageImpl,
                                              ITrmClientAttachRequest
    {

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Request Message
        /// </summary>

        internal TrmClientAttachRequestImpl()
            : base()
        {
            // Fields 18 to 23 belong to this request form; they must not be mixed with the indices
            // used by other first contact types sharing the schema.
            SetMessageType(TrmFirstContactMessageType.ClientAttachRequest);
        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Attach Request Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmClientAttachRequestImpl(JsMsgObject inJmo)
            : base(inJmo)
        {

        } // ctor(JsMsgObject)


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Bus Name attribute of the message.
        /// </summary>

        public string BusName
        {
            get
            {
                // Each property maps one fixed schema field index; changing an index breaks
                // compatibility with peers using the same schema.
                return (string)jmo_.GetField(18);
            }
            set
            {
                jmo_.SetField(18, value);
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
                return (string)jmo_.GetField(19);
            }
            set
            {
                jmo_.SetField(19, value);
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
                return (string)jmo_.GetField(20);
            }
            set
            {
                jmo_.SetField(20, value);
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
                return (string)jmo_.GetField(21);
            }
            set
            {
                jmo_.SetField(21, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the ME Name attribute of the message.
        /// </summary>

        public string MeName
        {
            get
            {
                return (string)jmo_.GetField(22);
            }
            set
            {
                jmo_.SetField(22, value);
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
                return (string)jmo_.GetField(23);
            }
            set
            {
                jmo_.SetField(23, value);
            }
        }

    }
}
