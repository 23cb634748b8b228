using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The interface to manage decapsulation (and encapsulation)
	/// of model-specific classes.
	/// </summary>
	public interface JMFEncapsulationManager
	{
		/// <summary>  Encapsulate a native Java type into a JMFPart. </summary>
		JMFEncapsulation GetEncapsulation(JMFPart part, JMFMessage message);

		/// <summary>  Deencapsulate a Java type prior to sending. </summary>
		JMFEncapsulation Deencapsulate(byte[] frame, int offset, int length, JMFMessage message);
	}
}
