using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary>  This interface encapsulates all the operations used to access data
	/// elements of a generic message that can be produced and consumed in an implementation
	/// independent manner.   
	/// </summary>
	public interface JMFMessageData
	{
		/// <summary>  Return the value stored in the message (associated with the accessor).
		/// Typically, this is an object, but could be a Java Primitive.
		/// </summary>
		/// <param name="accessor">the index to an element of the message.
		/// 
		/// </param>
		/// <returns> the value stored in the message. Typically,
		/// this is an object, but could be a Java Primitive.
		/// 
		/// </returns>
		object GetValue(int accessor);

		/// <summary> Returns a boolean that is stored in the message.</summary>
		bool GetBoolean(int accessor);

		byte GetByte(int accessor);

		short GetShort(int accessor);

		char GetChar(int accessor);

		int GetInt(int accessor);

		long GetLong(int accessor);

		float GetFloat(int accessor);

		double GetDouble(int accessor);

		bool IsPresent(int accessor);

		void SetValue(int accessor, object val);

		void SetBoolean(int accessor, bool val);

		void SetByte(int accessor, byte val);

		void SetShort(int accessor, short val);

		void SetChar(int accessor, char val);

		void SetInt(int accessor, int val);

		void SetLong(int accessor, long val);

		void SetFloat(int accessor, float val);

		void SetDouble(int accessor, double val);

		JMFNativePart GetNativePart(int accessor, JMFSchema schema);

		JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema);

		int GetModelID(int accessor);

		void Unassemble();
	}}
