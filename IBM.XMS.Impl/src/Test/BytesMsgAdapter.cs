/*
 * Adapts an IBytesMessage to the IMessageAdapter interface used by the message tests, so a test
 * can write a sequence of typed elements and read them back through one common set of calls. Every
 * Write and Read call passes straight to the bytes message's matching method, so values come back
 * only in the order they were written. The read and write capability sets are the same. ReadObject
 * and the two unsigned short calls throw NotSupportedException instead of reaching the message.
 */
using System;
using IBM.XMS;

using NUnit.Framework;

namespace IBM.XMS.Impl.Test
{	
	/// <summary>
	/// Helper class for testing BytesMessage
	/// </summary>
	public class BytesMsgAdapter : IMessageAdapter
	{
		/// <summary>
		/// The wrapped message that every call below uses; the adapter keeps no other state.
		/// </summary>
		private IBytesMessage msg_;
		
		#region Constructors
		public BytesMsgAdapter(IBytesMessage msg)
		{
			msg_ = msg;
		}
		#endregion

		#region IMessageAdapter Members
		public string MessageType
		{
			get
			{
				return "IBytesMessage";
			}
		}

		public IMessage Message
		{
			get
			{
				return msg_;
			}
		}

		// Return the combined flags
		public MsgElements CanWriteMessageElements
		{
			get
			{
				// PrimitiveObject is absent from this set, which matches ReadObject throwing
				// NotSupportedException.
				return MsgElements.Bool | MsgElements.Char |MsgElements.Byte | 
				       MsgElements.Short | MsgElements.Int | MsgElements.Long |
				       MsgElements.Float | MsgElements.Double | MsgElements.ByteArray |
				       MsgElements.String | MsgElements.SignedByte;
			}
		}
		
		// Return the combined flags
		public MsgElements CanReadMessageElements
		{
			get
			{
				// Defined as the write set, so the two sets always stay equal.
				return this.CanWriteMessageElements;
			}
		}
		#endregion

		#region IMessageAdapter Members

		public bool ReadBoolean()
		{
			return msg_.ReadBoolean();
		}

		public byte ReadByte()
		{
			return msg_.ReadByte();
		}

		public short ReadShort()
		{
			return msg_.ReadShort();
		}

		public char ReadChar()
		{
			return msg_.ReadChar();
		}

		public int ReadInt()
		{
			return msg_.ReadInt();
		}

		public long ReadLong()
		{
			return msg_.ReadLong();
		}

		public float ReadFloat()
		{
			return msg_.ReadFloat();
		}

		public double ReadDouble()
		{
			return msg_.ReadDouble();
		}

		public string ReadString()
		{
			// Strings travel through the message's UTF read and write calls, so WriteString and
			// ReadString must be used as a pair.
			return msg_.ReadUTF();
		}

		public int ReadBytes(byte[] value)
		{
			// The whole buffer length is offered as the read size, and the count returned by the
			// message is passed back unchanged.
			return msg_.ReadBytes(value, value.Length);
		}

		public Object ReadObject() 
		{
			throw new NotSupportedException();
		}

		public sbyte ReadSignedByte()
		{
			return (sbyte) msg_.ReadSignedByte();
		}

		public ushort ReadUnsignedShort() 
		{
			throw new NotSupportedException();
		}

		public void WriteBoolean(bool value)
		{
			msg_.WriteBoolean(value);
		}

		public void WriteByte(System.Byte value)
		{
			msg_.WriteByte(value);
		}

		public void WriteShort(short value)
		{
			msg_.WriteShort(value);
		}

		public void WriteChar(char value)
		{
			msg_.WriteChar(value);
		}

		public void WriteInt(int value)
		{
			msg_.WriteInt(value);
		}

		public void WriteLong(long value)
		{
			msg_.WriteLong(value);
		}

		public void WriteFloat(float value)
		{
			msg_.WriteFloat(value);
		}

		public void WriteDouble(double value)
		{
			msg_.WriteDouble(value);
		}

		public void WriteString(string value)
		{
			msg_.WriteUTF(value);
		}

		public void WriteBytes(byte[] value)
		{
			msg_.WriteBytes(value);
		}

		public void WriteBytes(byte[] value, int offset, int length)
		{
			msg_.WriteBytes(value, offset, length);
		}

		public void WriteObject(Object value)
		{
			msg_.WriteObject(value);
		}

		public void WriteSignedByte(sbyte value)
		{
			// The signed byte is widened to Int16 before it is passed to the message.
			msg_.WriteSignedByte((System.Int16) value);
		}

		public void WriteUnsignedShort(ushort value)
		{
			throw new NotSupportedException();
		}


		public void Reset()
		{
			// Passes to the message's own Reset, which returns the body to its start so the
			// written elements can be read back.
			msg_.Reset();
		}



		/// <summary>
		/// The cast to IMessage reaches the base ClearBody.
		/// </summary>
		public void ClearBody()
		{
			((IMessage)msg_).ClearBody();
		}

		#endregion
	}
}
