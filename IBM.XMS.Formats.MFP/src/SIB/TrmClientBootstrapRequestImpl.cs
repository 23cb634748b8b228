using System;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// This class provides access to a Client Bootstrap Request message
    /// </summary>

    internal class TrmClientBootstrapRequestImpl : TrmFirstContactMessageImpl,
                                              ITrmClientBootstrapRequest
    {

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Bootstrap Request Message
        /// </summary>

        internal TrmClientBootstrapRequestImpl()
            : base()
        {
            // Bootstrap requests use fields 1 to 11; the type in field 0 is what lets the receiver
            // pick this view.
            SetMessageType(TrmFirstContactMessageType.ClientBootstrapRequest);
        } // ctor()


        /* ------------------------------------------------------------ */
        /// <summary>
        /// Construct a T1 Client Bootstrap Request Message
        /// </summary>
        /// <param name="inJmo">the JMO to use.</param>

        internal TrmClientBootstrapRequestImpl(JsMsgObject inJmo)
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
                // All fields are plain strings by index; unset ones read back as null.
                return (string)jmo_.GetField(1);
            }
            set
            {
                // Set values are passed through unchanged; no length or null check is done here.
                jmo_.SetField(1, value);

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
                return (string)jmo_.GetField(2);
            }
            set
            {
                jmo_.SetField(2, value);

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
                return (string)jmo_.GetField(3);
            }
            set
            {
                jmo_.SetField(3, value);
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
                return (string)jmo_.GetField(4);
            }
            set
            {
                jmo_.SetField(4, value);
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Target Group Name attribute of the message.
        /// </summary>

        public string TargetGroupName
        {
            get
            {
                return (string)jmo_.GetField(5);
            }
            // Target group, significance, proximity and transport chain fields 5 to 10 are
            // independent strings; nothing here checks they are consistent with each other.
            set
            {
                jmo_.SetField(5, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Target Group Type attribute of the message.
        /// </summary>

        public string TargetGroupType
        {
            get
            {
                return (string)jmo_.GetField(6);
            }
            set
            {
                jmo_.SetField(6, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Target Significance attribute of the message.
        /// </summary>

        public string TargetSignificance
        {
            get
            {
                return (string)jmo_.GetField(7);
            }
            set
            {
                jmo_.SetField(7, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Connection Proximity attribute of the message.
        /// </summary>

        public string ConnectionProximity
        {
            get
            {
                return (string)jmo_.GetField(8);
            }
            set
            {
                jmo_.SetField(8, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Target Transport Chain attribute of the message.
        /// </summary>

        public string TargetTransportChain
        {
            get
            {
                return (string)jmo_.GetField(9);
            }
            set
            {
                jmo_.SetField(9, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the Bootstrap Transport Chain attribute of the message.
        /// </summary>

        public string BootstrapTransportChain
        {
            get
            {
                return (string)jmo_.GetField(10);
            }
            set
            {
                jmo_.SetField(10, value);

            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Get and set the ConnectionMode attribute of the message.
        /// </summary>

        public string ConnectionMode
        {
            get
            {
                // Field 11 is the last bootstrap request field; the bootstrap reply fields start
                // at 12.
                return (string)jmo_.GetField(11);
            }
            set
            {
                jmo_.SetField(11, value);
            }
        }
    }
}
