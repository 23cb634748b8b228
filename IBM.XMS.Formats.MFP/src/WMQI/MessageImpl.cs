using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
	/// <summary>
	/// This is the base class for all WMQ messages. This class defines
    /// a minimal set of methods that will be called when the message
    /// is encoded.
	/// </summary>
	
	internal abstract class MessageImpl
	{
        /* --------------------------------------------------------------- */
        
        protected WmqiMsgObject jmo_;

        /* --------------------------------------------------------------- */
        /// <summary>
        /// Sets the JMO object to use. Also gives the JMO a pointer back to this object so that it
        /// can call the methods of this object that might need to be called.
        /// </summary>
        protected WmqiMsgObject Jmo
        {
            // The setter also links the JMO back to this message, so it must be used instead of
            // writing jmo_ directly, or encode-time callbacks cannot reach the message.
            get
            {
                return jmo_;
            }
            set
            {
                jmo_ = value;
                // A null value throws here, after jmo_ has already been set to null.
                jmo_.Message = this;
            }
        }
        
        /* --------------------------------------------------------------- */
        /// <summary>
        /// This method is called by the encode method of the JMO before the message is encoded. The
        /// method by default does nothing.  Any concrete classes that contain data fields will
        /// override the method as appropriate. The implementation must ensure that the right fields
        /// can be accessed in the inMessage object.
        /// </summary>
        
		protected internal virtual void UpdateDataFields()
		{
		}

        /* --------------------------------------------------------------- */
        /// <summary>
        /// This method is called by the encode method of the JMO on the completion of the UpdateFieldData method.
        /// The method by default does nothing.
        /// </summary>

        protected internal virtual void ClearPartCaches()
        {
        }

        /* --------------------------------------------------------------- */

        protected virtual int GuessApproxLength
        {
            get
            {
                // The default of 0 gives no length estimate; subclasses may override it.
                return 0;
            }
        }

        /* --------------------------------------------------------------- */
        
		internal static IList EmptyList_ = new ArrayList();
		
		/* --------------------------------------------------------------- */
		
		protected MessageImpl()
		{			
		}
    }
}
