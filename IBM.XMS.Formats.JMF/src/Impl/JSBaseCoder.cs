using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using IBM.XMS.Util;
using IDictionary = System.Collections.IDictionary;
using Debug = System.Diagnostics.Debug;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary> <p>A class which contains static fields which provide access to coders for
	/// base JSchema types.  See <code>JSCoder</code>.</p>
	/// 
	/// <p>The coding methods of the coders contained within this class do not
	/// check the validity of the JMFMessage/coder combinations that they
	/// occur in, but is therefore much faster and can will work with all
	/// supported message types.</p>
	/// 
	/// <p>The encoding methods assume that the value is a non-null value which can be
	/// converted to the field's type.  If this is not the case an exception will be thrown.</p>
	/// 
	/// </summary>
	/// <seealso cref="JSFieldType">
	/// </seealso>
	/// <seealso cref="JSCoder">
	/// </seealso>
	/// <seealso cref="JSBaseSchema">
	/// </seealso>
	struct JSCoder_Fields
	{
		/// <summary> Singleton coder for <code>boolean</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder BOOLEAN = new BooleanJSCoder();
		
		/// <summary> Singleton coder for <code>byte</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder BYTE = new ByteJSCoder();
		
		/// <summary> Singleton coder for <code>short</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder SHORT = new ShortJSCoder();
		
		/// <summary> Singleton coder for <code>char</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder CHAR = new CharJSCoder();
		
		/// <summary> Singleton coder for <code>int</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder INT = new IntJSCoder();
		
		/// <summary> Singleton coder for <code>long</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder LONG = new LongJSCoder();
		
		/// <summary> Singleton coder for <code>float</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder FLOAT = new FloatJSCoder();
		
		/// <summary> Singleton coder for <code>double</code> fields in a <code>JMFSchema</code>.</summary>
		internal static JSCoder DOUBLE = new DoubleJSCoder();
	}
	
	/// <summary> Instances of this class encode/decode schema boolean fields.
	/// This class is required because <code>BooleanToken</code>s are encoded
	/// differently in local variants than all other <code>JSPrimitiveToken</code>
	/// types.</summary>
	sealed class BooleanJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// Every boolean occupies exactly one byte in the frame, whatever its value.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 1;
		}
		
		/// <summary>
		/// Returns the value unchanged when it is a boxed bool; null and every other type are
		/// rejected with a schema violation naming the problem.
		/// </summary>
		public override System.Object Validate(System.Object val, int indirect)
		{
			if (val is bool?)
				return val;
           	else if (val == null)
				throw new JMFSchemaViolationException("boolean==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// True is written as 1 and false as 0, so the byte is always one of these two values.
			frame[offset++] = (byte) (((bool?) value == true)?1:0);
			// The returned offset is the first byte after the field, so callers can chain encodes
			// without recomputing positions.
			return offset;
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			// Any nonzero byte decodes as true, so a frame holding 2 still reads as true even
			// though encoding only ever writes 1.
			return (frame[offset] == 0)?false:true;
		}
		
		/// <summary>
		/// Boxed primitives are immutable, so returning the same reference is enough for a copy.
		/// </summary>
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema byte fields.</summary>
	sealed class ByteJSCoder:AbstractJSCoder
	{
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 1;
		}
		
		/// <summary>
		/// Unlike the other coders, any value type is accepted here, not only a byte. The range is
		/// checked later when Encode converts it, so an int of 300 passes Validate and then fails
		/// at encode time.
		/// </summary>
		public override System.Object Validate(System.Object val, int indirect)
		{
			if (val == null)
				throw new JMFSchemaViolationException("byte==null");
            else if (val is byte || val.GetType().IsValueType)
				return val;
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// IConvertible.ToByte throws OverflowException for values outside 0 to 255. A value
			// type that does not implement IConvertible fails on the cast instead.
			frame[offset++] = ((System.IConvertible) value).ToByte(null);
			return offset;
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			// One raw byte is read with no sign extension, giving a value from 0 to 255.
			return frame[offset];
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema short fields.</summary>
	sealed class ShortJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// A short always takes two bytes; Encode and Decode go through ArrayUtil with this same
		/// width.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 2;
		}
		
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is short?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("short==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object value, int indirect, JMFMessage message)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// The conversion goes through IConvertible, so a value outside the short range throws
			// OverflowException rather than being truncated.
			ArrayUtil.WriteShort(frame, offset, ((System.IConvertible) value).ToInt16(null));
			return (offset + 2);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			return ArrayUtil.ReadShort(frame, offset);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema char fields.</summary>
	sealed class CharJSCoder:AbstractJSCoder
	{
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 2;
		}
		
		/// <summary>
		/// Only a boxed char is accepted. A numeric code point is rejected even though it would fit
		/// the two-byte encoding.
		/// </summary>
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is char?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("char==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
		{
			if (val == null)
				throw new System.NullReferenceException();
			ArrayUtil.WriteShort(frame, offset, (short) ((char) val));
			return (offset + 2);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			// Casting the signed short back to char restores the original code unit, including
			// values above 0x7FFF.
			return (char) ArrayUtil.ReadShort(frame, offset);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema int fields.</summary>
	sealed class IntJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// An int always takes four bytes on the frame.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 4;
		}
		
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is int?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("int==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
		{
			if (val == null)
				throw new System.NullReferenceException();
			// IConvertible lets a boxed value of any convertible type be written. A value outside
			// the int range throws OverflowException.
			ArrayUtil.WriteInt(frame, offset, ((System.IConvertible) val).ToInt32(null));
			return (offset + 4);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			return ArrayUtil.ReadInt(frame, offset);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema long fields.</summary>
	sealed class LongJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// A long always takes eight bytes on the frame.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 8;
		}
		
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is long?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("long==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
		{
			if (val == null)
				throw new System.NullReferenceException();
			// The value is converted through IConvertible; one that does not fit in 64 bits throws
			// OverflowException.
			ArrayUtil.WriteLong(frame, offset, ((System.IConvertible) val).ToInt64(null));
			return (offset + 8);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			return ArrayUtil.ReadLong(frame, offset);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema float fields.</summary>
	sealed class FloatJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// A float is stored as its four-byte IEEE 754 bit pattern.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 4;
		}
		
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is float?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("float==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
		{
			if (val == null)
				throw new System.NullReferenceException();
			// The float's bits are moved into an int through BitConverter, so NaN payloads and
			// negative zero are written exactly. The byte order of the frame is set by
			// ArrayUtil.WriteInt, not by the host.
			ArrayUtil.WriteInt(frame, offset, BitConverter.ToInt32(BitConverter.GetBytes(((System.IConvertible) val).ToSingle(null)), 0));
			return (offset + 4);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			// This reverses Encode: the int read by ArrayUtil is turned back into the same four
			// bytes in host order and reinterpreted as a float.
			return BitConverter.ToSingle(BitConverter.GetBytes(ArrayUtil.ReadInt(frame, offset)), 0);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
	
	/// <summary> Instances of this class encode schema double fields.</summary>
	sealed class DoubleJSCoder:AbstractJSCoder
	{
		/// <summary>
		/// A double is stored as its eight-byte IEEE 754 bit pattern.
		/// </summary>
		public override int GetEncodedLength(System.Object val, int indirect, JMFMessage message)
		{
			return 8;
		}
		
		public override System.Object Validate(System.Object val, int indirect)
		{
            if (val is double?)
				return val;
            else if (val == null)
				throw new JMFSchemaViolationException("double==null");
			else
				throw new JMFSchemaViolationException(val.GetType().FullName);
		}
		
		public override int Encode(byte[] frame, int offset, Object val, int indirect, JMFMessage message)
		{
			if (val == null)
				throw new ArgumentNullException();
			// The double's bits go through a long so that ArrayUtil.WriteLong sets the frame's
			// byte order. Both BitConverter calls use host order, so they cancel each other out.
			ArrayUtil.WriteLong(frame, offset, BitConverter.ToInt64(BitConverter.GetBytes(((System.IConvertible) val).ToDouble(null)), 0));
			return (offset + 8);
		}
		
		public override System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message)
		{
			// This mirrors Encode: the long from the frame is reinterpreted bit for bit as a
			// double.
			return BitConverter.ToDouble(BitConverter.GetBytes(ArrayUtil.ReadLong(frame, offset)), 0);
		}
		
		public override System.Object Copy(System.Object val, int indirect)
		{
			return val;
		}
	}
}
