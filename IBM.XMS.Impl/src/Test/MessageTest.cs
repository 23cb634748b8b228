/*
 * Element records for message round-trip tests: each record holds one expected value and, in
 * RetrieveAndCompare, reads the next element from an IMessageAdapter and reports whether it
 * matches. Every call consumes one element, so records must be checked in the order their elements
 * were written. With the access-as-object flag, a record reads through ReadObject and requires the
 * exact boxed type, but Util turns that flag off for the bytes, text and second object adapters.
 * Byte arrays get extra handling, including randomized partial reads for the stream adapter, while
 * ObjectElementRecord compares only the runtime type.
 */
using System;
using IBM.XMS;
using IBM.XMS.Impl;
using NUnit.Framework;

namespace IBM.XMS.Impl.Test
{
	/// <summary>
	/// Holds one static helper; the private constructor keeps it from being instantiated.
	/// </summary>
	internal class Util
	{
		private Util()
		{
		}
		
		/* Gets or sets the AccessAsObject flag for certain message types depending on the
		 * whether AutoConvert or AccessAsObject is supported or not.
		 * true is returned if the access as object flag will be used, false otherwise.
		 */
		internal static bool ToggleAccessAsObject(bool accessAsObject, IMessageAdapter msg)
		{
			// These three adapter types always get false, so the record falls back to its typed
			// read call; any other adapter keeps the flag the caller passed.
			if ((msg is BytesMsgAdapter) || (msg is TextMsgAdapter) ||
			    (msg is ObjectMsgAdapter2))
			{
				// No auto conversion here
				accessAsObject = false;
			}
			return accessAsObject;
		}
	}
	
	/// <summary>
	/// Expected boolean plus whether to read it back as an object; the other primitive records
	/// below follow the same pattern for their own types.
	/// </summary>
	internal class BoolElementRecord : IMessageElementRecord
	{
		private bool value_;
		private bool accessAsObject_;

		public BoolElementRecord(bool value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			bool result;
				
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				// On the object path, a boxed value of any other type counts as a mismatch and is
				// not converted.
				if (obj is bool)
				{
					result = (bool)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadBoolean();
			}

			
			// The other types are stored as a nice obvious type, so return result as to whether
			// the values are equal.
			
			return (result == value_);
		}
	}
	
	
	internal class CharElementRecord : IMessageElementRecord
	{
		private char value_;
		private bool accessAsObject_;

		public CharElementRecord(char value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			char result;

			// The flag is resolved again on every call, so one record can use object access with
			// one adapter and typed access with another.
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is char)
				{
					result = (char)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadChar();
			}

			
			// The other types are stored as a nice obvious type, so return result as to whether
			// the values are equal.
			
			return (result == value_);
		}
	}
	
	
	internal class ByteElementRecord : IMessageElementRecord
	{
		private byte value_;
		private bool accessAsObject_;
		
		public ByteElementRecord(byte value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			byte result;
					
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				// Requires a boxed byte exactly; a boxed sbyte or short holding the same number
				// fails the check.
				if (obj is byte)
				{
					result = (byte)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadByte();
			}
			return (result == value_);
		}
	}
	

	internal class SignedByteElementRecord : IMessageElementRecord
	{
		private sbyte value_;
		private bool accessAsObject_;

		public SignedByteElementRecord(sbyte value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			sbyte result;
					
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is sbyte)
				{
					result = (sbyte)obj;
					// Good. Its exactly what we expected.
				} else if (obj is byte) {
                                        // A boxed byte is also accepted and reinterpreted as
                                        // signed in the default unchecked context, so a stored 200
                                        // compares as -56.
                                        result = (sbyte)(byte)obj;
                                }
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadSignedByte();
			}
			return (result == value_);
		}
	}

	internal class IntElementRecord : IMessageElementRecord
	{
		private int value_;
		private bool accessAsObject_;

		public IntElementRecord(int value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			int result;
					
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				// An Int64 or Int16 holding the same number does not pass this type test.
				if (obj is int)
				{
					result = (int)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadInt();
			}
			
			return (result == value_);
		}
	}
	
	internal class LongElementRecord : IMessageElementRecord
	{
		private long value_;
		private bool accessAsObject_;

		public LongElementRecord(long value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			long result;

			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is long)
				{
					result = (long)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadLong();
			}
	
			return (result == value_);
		}
	}
	
	internal class ShortElementRecord : IMessageElementRecord
	{
		private short value_;
		private bool accessAsObject_;
		
		public ShortElementRecord(short value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			short result;
			
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is short)
				{
					result = (short)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadShort();
			}

	
			return (result == value_);
		}
	}	

	internal class UnsignedShortElementRecord : IMessageElementRecord
	{
		private ushort value_;
		private bool accessAsObject_;
		
		public UnsignedShortElementRecord(ushort value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			ushort result;
			
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				// Needs a boxed ushort exactly.
				if (obj is ushort)
				{
					result = (ushort)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				// For BytesMsgAdapter the flag is forced off and its ReadUnsignedShort throws
				// NotSupportedException, so the exception propagates out of this record instead of
				// a false result.
				result = msg.ReadUnsignedShort();
			}

	
			return (result == value_);
		}
	}
	
	
	internal class FloatElementRecord : IMessageElementRecord
	{
		private float value_;
		private bool accessAsObject_;
		
		public FloatElementRecord(float value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			float result;

			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is float)
				{
					result = (float)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadFloat();
			}

			// Exact equality is used, with no tolerance.
			return (result == value_);
		}
	}
	
	internal class DoubleElementRecord : IMessageElementRecord
	{
		private double value_;
		private bool accessAsObject_;
		
		public DoubleElementRecord(double value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			double result;
	
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is double)
				{
					result = (double)obj;
					// Good. Its exactly what we expected.
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadDouble();
			}
			
			// Exact equality is used, with no tolerance.
			return (result == value_);
		}
		
	}
	
	internal class ByteArrayElementRecord : IMessageElementRecord
	{
		private byte[] value_;
		private bool accessAsObject_;
		
		public ByteArrayElementRecord(byte[] value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		
		/// <summary>
		/// Checks a stream body by reading it back in one of three randomly chosen ways and
		/// compares every byte received with the expected array.
		/// </summary>
		public bool RetrieveAndCompareForStreamMsg(IMessageAdapter msg)
                {
                        byte[] result;
                        int resSize = value_.Length;
                        
                        // choose the test to execute
                        Random rand = new Random();
                        // Selects 0 for a run of fixed-size reads, 1 for one read into an exactly
                        // sized buffer, or 2 for one read into an oversized buffer. An empty array
                        // always takes style 2 because there is nothing to split.
                        int whichreadsize = rand.Next(resSize) % 3;
                        if (resSize == 0)
                                whichreadsize=2;
                        
                        switch(whichreadsize)
                        {
                                // case 0: read the data using an increasing buffer
                                case 0:
                                        // calculate the number of test reads
                                        int readsize = rand.Next(1, (resSize/2)+1); //for example for size 13 => from 1 to 7 => 7 maxTimes
                                        // Example: 13 bytes with readsize 4 gives maxTimes 3, so
                                        // three full reads cover bytes 0 to 11 and one byte is
                                        // left for the final read.
                                        int maxTimes = resSize / readsize;
                                        
                                        // allocate the memory
                                        result = new byte[readsize];
                                        
                                        // get some data and control it
                                        for (int i=0; i < maxTimes; i++)
                                        {
                                                // Every chunk read must fill the whole buffer; a
                                                // short count is a mismatch.
                                                int result_size = msg.ReadBytes(result);
                                                if (result_size != readsize)
                                                        return false;
                                        
                                                for (int j=0; j < readsize; j++)
                                                {
                                                        // Chunk i starts at i*readsize in the expected
                                                        // array.
                                                        byte val = value_[(i*readsize)+j];
                                                        
                                                        if (val != result[j])
                                                                return false;
                                                }
                                        }
                                        
                                        // get the rest of the data now if any
                                        if ((resSize % readsize) == 0)
                                        {
                                                // When the size divides evenly, for example 12 bytes
                                                // read as 4, 4 and 4, the next read must report end
                                                // of data as -1.
                                                int result_size = msg.ReadBytes(result);
                                                if (result_size != -1)
                                                        return false;
                                        }
                                        else
                                        {
                                                // Otherwise the leftover bytes must come back in one
                                                // read shorter than the buffer; 13 bytes read by 4
                                                // leaves 1.
                                                int result_size = msg.ReadBytes(result);
                                                if (result_size == -1)
                                                        return false;
                                                else if (result_size >= readsize)
                                                        return false;

                                                for (int j=0; j < result_size; j++)
                                                {
                                                        // The leftover starts right after the last full
                                                        // chunk, at maxTimes*readsize.
                                                        byte val = value_[(maxTimes*readsize)+j];
                                                        
                                                        if (val != result[j])
                                                                return false;
                                                }
                                        }
                                                
                                        return true;
                                        // end of case 0
                                        
                                        // case 1: read the data with the size exactly
                                case 1:
                                        result = new byte[resSize];
                                        
                                        // A single read must fill the exact-size buffer, and a
                                        // further read must then return -1.
                                        if (msg.ReadBytes(result) != resSize)
                                                return false;
                                        
                                        for (int i=0; i < resSize; i++)
                                        {
                                                if (value_[i] != result[i])
                                                        return false;
                                        }
                                        
                                        if (msg.ReadBytes(result) != -1)
                                                return false;
                                        
                                        // all is fine
                                        return true;
                                        // end of case 1
                                        
                                        // case 2: read the data with a bigger buffer than required
                                case 2:
                                        int howbiggerchoice = rand.Next(1, 100);
                                        // Five of the ten outcomes of rand.Next(0, 10) give a
                                        // multiplier of 1, which makes the buffer exactly one byte
                                        // longer than the data. Otherwise the upper bound grows by
                                        // up to 99 times. Example: 10 bytes with a multiplier of 3
                                        // gives a buffer of 11 to 32 bytes.
                                        int howbigger = (rand.Next(0, 10) < 5) ? 1 : howbiggerchoice;
                                        int resSize2 = rand.Next(resSize+1, ((resSize+1) * howbigger));

                                        result = new byte[resSize2];

                                        // The read must report exactly the data length even though
                                        // the buffer is larger; this case makes no end-of-data
                                        // read.
                                        if (msg.ReadBytes(result) != resSize)
                                                return false;
                                        for (int i=0; i < resSize; i++)
                                        {
                                                if (value_[i] != result[i])
                                                        return false;
                                        }
                                        
                                        // all is fine
                                        return true;
                                        // end of case 2
                                        
                                default:
                                        // A non-negative value taken modulo 3 only yields 0 to 2.
                                        return false;
                        }
                        
                        // end of method
                        
                }
		
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			byte[] result;

			// For most messages, this can be done as an object.
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				// On this path both the array length and the contents are compared.
				if (obj is byte[])
				{
					result = (byte[])obj;
					// Good. Its exactly what we expected
					if(result.Length != value_.Length) 
					{
						return false;
					}
					for(int i=0; i<value_.Length; i++)
					{
						if(value_[i] != result[i]) 
						{
							return false;
						}
					}
					return true;
				}
				else
				{
					return false;
				}
			}

			// Stream adapters go through the randomized read check above instead of a single read.
			if (msg is StreamMsgAdapter)
			{
				return RetrieveAndCompareForStreamMsg(msg);
			}
			if (msg is ObjectMsgAdapter2)
			{
				// ObjectMsgAdapter2 supplies a parameterless ReadBytes that returns an array,
				// which is then compared by length and content.
				result = ((ObjectMsgAdapter2)msg).ReadBytes();
				if(result.Length != value_.Length) 
				{
					return false;
				}
				for(int i=0; i<value_.Length; i++)
				{
					if(value_[i] != result[i]) 
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				result = new byte[value_.Length];
				// For the remaining adapters the buffer is sized to the expected length, so the
				// returned count must equal that length. MapMsgAdapter, for example, returns its
				// stored length even when that is longer than the buffer.
				int r = msg.ReadBytes(result);
				
				if(r != value_.Length) 
				{
					return false;
				}
			
				for(int i=0; i<value_.Length; i++)
				{
					if(value_[i] != result[i]) 
					{
						return false;
					}
				}
			}
			return true;
		}
	}
	
	internal class StringElementRecord : IMessageElementRecord
	{
		private String value_;
		private bool accessAsObject_;

		public StringElementRecord(string value, bool accessAsObject)
		{
			value_ = value;
			accessAsObject_ = accessAsObject;
		}
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			string result;
			
			if (Util.ToggleAccessAsObject(accessAsObject_, msg))
			{
				Object obj = msg.ReadObject();
				if (obj is string)
				{
					result = (string)obj;
				}
				else
				{
					return false;
				}
			}
			else
			{
				result = msg.ReadString();
			}

	
			// String == compares contents, so two null strings also count as a match.
			return (result == value_);
		}
	}
	
	internal class ObjectElementRecord : IMessageElementRecord
	{
		private Object value_;		
		private String type_;

		public ObjectElementRecord(Object value)
		{
			value_ = value;
			// Only the runtime type name is recorded for the comparison; the stored value itself
			// takes no part in it.
			type_ = value.GetType().ToString();
		}
				
		public bool RetrieveAndCompare(IMessageAdapter msg)
		{
			
			// ReadObject is called directly without the flag check, so with an adapter whose
			// ReadObject throws NotSupportedException, such as BytesMsgAdapter, this record
			// throws.
			Object result = msg.ReadObject();
		
			// Example: a written int 5 matches any Int32 read back, such as 7, because only
			// "System.Int32" is compared.
			if(result.GetType().ToString() == type_) 
			{
				return true;
			}
			else
			{
				return false;
			}
			
		}
	}
}
