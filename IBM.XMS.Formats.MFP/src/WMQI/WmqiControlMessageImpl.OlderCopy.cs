namespace IBM.XMS.Formats.MFP.WMQI
{
	using IBM.XMS;
    using IBM.XMS.Util;

	// ************************************************************
	// Class WmqiControlMessageImpl
	// ************************************************************
	/// <summary>
	/// Parent interface for Publish, Command and Status Control
	/// Messages. There may be more control messages in the future
	/// which are not derived from this interface.
	/// </summary>
	internal class WmqiControlMessageImpl : WmqiMessageImpl, IWmqiControlMessage
	{

        /// <summary>
        /// Constructor.
        /// </summary>
        internal WmqiControlMessageImpl()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal WmqiControlMessageImpl(int flag)
            : base(flag)
        {
        }

    #region Internal methods

        /// <summary>
        /// Constructor.
        /// Create a WmqiControlMessageImpl from an existing 
        /// jetstream message object. 
        /// </summary>
        internal WmqiControlMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    }

}
