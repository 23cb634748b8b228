/*
 * Adapts an IMapMessage to the IMessageAdapter interface, so tests can drive a map message through
 * the same sequential write-then-read calls as a stream-style message. Each call takes a fresh
 * entry name from a running counter: the n-th write goes into "Property" followed by n, and after
 * Reset the n-th read looks up that same entry. Reads therefore have to follow the same order and
 * types as the writes for the names to line up. Unlike the bytes adapter, this one supports
 * ReadObject and WriteObject, and only the unsigned short calls throw.
 */
using System;
using IBM.XMS;
using IBM.XMS.Impl;

using NUnit.Framework;

namespace IBM.XMS.Impl.Test
{	
	/// <summary>
	/// Helper class for testing MapMessage
	/// </summary>
	public class MapMsgAdapter : IMessageAdapter
	{
		// String we use for the property
		private const String BASE_PROPERTY_NAME = "Property";
		
		// The message we are going to operate on
		private IMapMessage msg_;
		
		// Number of properties so far - this is used to generate the property names. If we want to read this 
		// message we reset this counter to the start again.
		private int propertyCount_;

		
		#region Private Methods
		/// <summary>
		/// The counter is incremented before the name is built, so the first name after
		/// construction or Reset is "Property1", then "Property2", and so on.
		/// </summary>
		private string NextPropertyName()
		{
			return BASE_PROPERTY_NAME + ++propertyCount_;
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Create a MapMsgAdapter for testing messages
		/// </summary>
		/// <param name="msg">The MapMessage to adapt</param>
		public MapMsgAdapter(IMapMessage msg)
		{
			msg_ = msg;
		}
		#endregion

		#region IMessageAdapter Members
		public string MessageType
		{
			get
			{
				return "IMapMessage";
			}
		}

		public IMessage Message
		{
			get
			{
				return msg_;
			}
		}

		public MsgElements CanReadMessageElements
		{
			get
			{
				// Includes PrimitiveObject because ReadObject and WriteObject are passed through
				// to the map message.
				return MsgElements.Bool | MsgElements.Char |MsgElements.Byte 
				       | MsgElements.Short | MsgElements.Int | MsgElements.Long
				       | MsgElements.Float | MsgElements.Double | MsgElements.ByteArray
				       | MsgElements.String | MsgElements.SignedByte | MsgElements.PrimitiveObject;
			}
		}

		public MsgElements CanWriteMessageElements
		{
			get
			{
				// Defined as the read set, so the two sets always stay equal.
				return this.CanReadMessageElements;
			}
		}
		#endregion
		
		#region IMessageAdapter Members

		public bool ReadBoolean()
		{
			return msg_.GetBoolean(NextPropertyName());
		}

		public byte ReadByte()
		{
			return msg_.GetByte(NextPropertyName());
		}

		public short ReadShort()
		{
			return msg_.GetShort(NextPropertyName());
		}

		public char ReadChar()
		{
			return msg_.GetChar(NextPropertyName());
		}

		public int ReadInt()
		{
			return msg_.GetInt(NextPropertyName());
		}

		public long ReadLong()
		{
			return msg_.GetLong(NextPropertyName());
		}

		public float ReadFloat()
		{
			return msg_.GetFloat(NextPropertyName());
		}

		public double ReadDouble()
		{
			return msg_.GetDouble(NextPropertyName());
		}

		public string ReadString()
		{
			return msg_.GetString(NextPropertyName());
		}

		public int ReadBytes(byte[] value)
		{
			// The stored array is fetched whole and copied into the caller's buffer up to the
			// shorter of the two lengths, but the full stored length is returned. Example: a
			// stored 10-byte array read into a 4-byte buffer copies 4 bytes and returns 10.
			byte[] result = msg_.GetBytes(NextPropertyName());
			Array.Copy(result, 0, value, 0, Math.Min(value.Length, result.Length));
			return result.Length;
		}

		public Object ReadObject()
		{
			return msg_.GetObject(NextPropertyName());
		}

		public sbyte ReadSignedByte()
		{
			return (sbyte) msg_.GetSignedByte(NextPropertyName());
		}

		public ushort ReadUnsignedShort()
		{
			throw new NotSupportedException();
		}

		public void WriteBoolean(bool value)
		{
			msg_.SetBoolean(NextPropertyName(), value);
		}

		public void WriteByte(byte value)
		{
			msg_.SetByte(NextPropertyName(), value);
		}

		public void WriteShort(short value)
		{
			msg_.SetShort(NextPropertyName(), value);
		}

		public void WriteChar(char value)
		{
			msg_.SetChar(NextPropertyName(), value);
		}

		public void WriteInt(int value)
		{
			msg_.SetInt(NextPropertyName(), value);
		}

		public void WriteLong(long value)
		{
			msg_.SetLong(NextPropertyName(), value);
		}

		public void WriteFloat(float value)
		{
			msg_.SetFloat(NextPropertyName(), value);
		}

		public void WriteDouble(double value)
		{
			msg_.SetDouble(NextPropertyName(), value);
		}

		public void WriteString(string value)
		{
			msg_.SetString(NextPropertyName(), value);
		}

		public void WriteBytes(byte[] value)
		{
			msg_.SetBytes(NextPropertyName(), value);
		}

		public void WriteBytes(byte[] value, int offset, int length)
		{
			// Only the given slice of the array is stored under the new name.
			msg_.SetBytes(NextPropertyName(), value, offset, length);
		}

		public void WriteObject(Object value)
		{
			msg_.SetObject(NextPropertyName(), value);
		}

		public void WriteSignedByte(sbyte value)
		{
			// The signed byte is widened to Int16 before it is stored.
			msg_.SetSignedByte(NextPropertyName(), (System.Int16) value);
		}

		public void WriteUnsignedShort(ushort value)
		{
			throw new NotSupportedException();
		}

		public void Reset()
		{
			// Only the name counter is rewound and the map's entries stay as written, so the next
			// read starts again at "Property1".
			propertyCount_ = 0;
		}



		/// <summary>
		/// The name counter is left as it is, so Reset is still needed before reading again from
		/// the first entry.
		/// </summary>
		public void ClearBody()
		{
			((IMessage)msg_).ClearBody();
		}

		#endregion
	}
}
