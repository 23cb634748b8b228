using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary>  All fields of JMF messages implement this interface.  Methods are defined
	/// to enumerate those fields.  It is a base interface used by <c>JMFNativePart</c>
	/// and <c>JMFEncapsulation</c>.
	/// </summary>
	public interface JMFPart
	{
		JMFSchema JMFSchema
		{
			get;
		}

		/// <summary>  
		/// Returns an <code>int</code> that identifies the model one of:
		/// <code>JMFPart_Fields.MODEL_ID_JMF</code>
		/// or <code>JMFPart_Fields.MODEL_ID_GENERIC_SDO</code>.
		/// </summary>
		int ModelID
		{
			get;
		}
	}
	/// <summary>  
	/// Valid model ID values for types implementing <code>JMFPart</code>.
	/// </summary>
	public struct JMFPart_Fields
	{
		/// <summary>  JMF model.
		/// </summary>
		public const int MODEL_ID_JMF = 0;

		/// <summary>  Generic SDO model.
		/// </summary>
		public const int MODEL_ID_GENERIC_SDO = 1;
	}
}
