using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Gives JMS numeric semantics: byte and short are widened to INT for arithmetic, while
    /// realType keeps the declared type for wrapper conversion.
    /// </summary>
    public sealed class NumericValue: IConvertible, IComparable
    {
        // Class for implementing correct JMS numeric semantics in .NET
         long longVal;
        double doubleVal;
        /// <summary>
        /// The order matters: comparisons such as type &lt; FLOAT and Promote rely on BYTE &lt;
        /// SHORT &lt; INT &lt; LONG &lt; FLOAT &lt; DOUBLE.
        /// </summary>
        enum NumericType { BYTE = -2, SHORT, INT, LONG , FLOAT, DOUBLE}
        NumericType realType;
        NumericType type;
        /// <summary>
        /// Create an integer type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        ///
        public NumericValue(byte val)
        {
            realType = NumericType.BYTE;
            type = NumericType.INT;
            // Casting through sbyte keeps the Java signed meaning. For example, byte 0xFF is
            // stored as -1.
            longVal = (sbyte)val; // always store as signed as this gets promoted to int.
        }
        ///
        /// <summary>
        /// Create an integer type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        ///
        public NumericValue(Int16 val)
        {
            realType = NumericType.SHORT;
            type = NumericType.INT;
            longVal = val;
        }
        ///
        /// <summary>
         /// Create an integer type with a specified value.
         /// </summary>
         /// <param name="val">Value.</param>
         ///
        public NumericValue(Int32 val)
        {
            realType = type = NumericType.INT;
            longVal = val;
        }

        ///<summary>
        ///Create a long type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        /// 
        public NumericValue(Int64 val)
        {
            realType = type = NumericType.LONG;
            longVal = val;
        }
        /// <summary>
        /// Create a long or an integer type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        /// <param name="mustBeLong">Must the number be a long?</param>
        ///
        public NumericValue(Int64 val, Boolean mustBeLong)
        {
            longVal = val;
            // Only values that fit in Int32 become INT when mustBeLong is false. For example,
            // 3000000000 stays LONG.
            type =  !mustBeLong && val >= Int32.MinValue && val <= Int32.MaxValue  ? NumericType.INT : NumericType.LONG;
            realType = type;
        }
        /// <summary>
        /// Create a float type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        ///
        public NumericValue(Single val)
        {
            realType = type = NumericType.FLOAT;
            doubleVal = val;
        }
        ///<summary>
        ///Create a double type with a specified value.
        /// </summary>
        /// <param name="val">Value.</param>
        /// 
        public NumericValue(Double val)
        {
            realType = type = NumericType.DOUBLE;
            doubleVal = val;
        }

        ///<summary>
        ///Create a numeric value from an otherwise unknown numeric type.
        /// </summary>
        /// <param name="val">The value.</param>
        /// 
        public NumericValue(IConvertible val)
        {
            if (val is int)
            {
                realType = type = NumericType.INT;
                longVal = val.ToInt32(null);
            }
            else if (val is long)
            {
                realType = type = NumericType.LONG;
                longVal = val.ToInt64(null);
            }
            else if (val is short)
            {
                realType = NumericType.SHORT;
                type = NumericType.INT;

                // This path stores a byte unsigned, so byte 255 becomes 255 here, while the byte
                // constructor stores -1.
                longVal = val.ToInt64(null);
            }
            else if (val is byte)
            {
                realType = NumericType.BYTE;
                type = NumericType.INT;
                longVal = val.ToInt64(null);
            }
            else if (val is double)
            {
                realType = type = NumericType.DOUBLE;
                doubleVal = val.ToDouble(null);              
            }
            else if (val is float)
            {
                realType = type = NumericType.FLOAT;
                doubleVal = val.ToDouble(null);
            }
            else
                throw new ArgumentException();
        }

        ///<summary>
        ///Returns a byte.
        /// </summary>
        public Byte ByteValue()
        {
            // Out-of-range values are truncated by the casts rather than checked. For example, 300
            // becomes 44.
            return (Byte)(type < NumericType.FLOAT ? (SByte)longVal : (SByte)doubleVal);
        }

        ///<summary>
        ///Returns a short.
        /// </summary>
        public Int16 ShortValue()
        {
            return type < NumericType.FLOAT ? (Int16)longVal : (Int16)doubleVal;
        }
        ///<summary>
        ///Returns a int.
        /// </summary>
        public Int32 IntValue()
        {
            return type < NumericType.FLOAT ? (Int32)longVal : (Int32)doubleVal;
        }
        ///<summary>
        ///Returns a long.
        /// </summary>
        public Int64 LongValue()
        {
            return type < NumericType.FLOAT ? longVal : (Int64)doubleVal;
        }
        ///<summary>
        ///Returns a float.
        /// </summary>
        public float FloatValue()
        {
            return type < NumericType.FLOAT ? (Single)longVal : (Single)doubleVal;
        }
        ///<summary>
        ///Returns a double.
        /// </summary>
        public double DoubleValue()
        {
            return type < NumericType.FLOAT ? (Double)longVal : doubleVal;
        }

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            return this.ToStandardWrapper().GetTypeCode();            
        }

        public sbyte ToSByte(IFormatProvider Provider)
        {
            if(Provider == null)
                return type < NumericType.FLOAT ? Convert.ToSByte(longVal) : Convert.ToSByte(doubleVal);
            else
                return type < NumericType.FLOAT ? ((IConvertible)longVal).ToSByte(Provider) : ((IConvertible)doubleVal).ToSByte(Provider);
        }

        public byte ToByte(IFormatProvider Provider)
        {
            if (Provider == null)
                return (byte)(type < NumericType.FLOAT ? Convert.ToSByte(longVal) : Convert.ToSByte(doubleVal));
            else
                return (byte)(type < NumericType.FLOAT ? ((IConvertible)longVal).ToSByte(Provider) : ((IConvertible)doubleVal).ToSByte(Provider));
        }

        public short ToInt16(IFormatProvider Provider)
        {
            if (Provider == null)
                return type < NumericType.FLOAT ? Convert.ToInt16(longVal) : Convert.ToInt16(doubleVal);
            else
                return type < NumericType.FLOAT ? ((IConvertible)longVal).ToInt16(Provider) : ((IConvertible)doubleVal).ToInt16(Provider);
        }

        public int ToInt32(IFormatProvider Provider)
        {
            if (Provider == null)
                return type < NumericType.FLOAT ? Convert.ToInt32(longVal) : Convert.ToInt32(doubleVal);
            else
                return type < NumericType.FLOAT ? ((IConvertible)longVal).ToInt32(Provider) : ((IConvertible)doubleVal).ToInt32(Provider);
        }
        

        public long ToInt64(IFormatProvider Provider)
        {
            if (Provider == null)
                return type < NumericType.FLOAT ? Convert.ToInt64(longVal) : Convert.ToInt64(doubleVal);
            else
                return type < NumericType.FLOAT ? ((IConvertible)longVal).ToInt64(Provider) : ((IConvertible)doubleVal).ToInt64(Provider);
        }
        
        public float ToSingle(IFormatProvider Provider)
        {
            if (Provider == null)
                return type < NumericType.FLOAT ? Convert.ToSingle(longVal) : Convert.ToSingle(doubleVal);
            else
                return type < NumericType.FLOAT ? ((IConvertible)longVal).ToSingle(Provider) : ((IConvertible)doubleVal).ToSingle(Provider);
        }

        public double ToDouble(IFormatProvider Provider)
        {
            // FLOAT values are held in doubleVal, so they come back widened and not rounded again.
            if(type >= NumericType.FLOAT)
                return doubleVal;
            else
                return (Provider == null) ? Convert.ToDouble(longVal) : ((IConvertible)longVal).ToDouble(Provider);
        }

        public Boolean ToBoolean(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }
        
        public char ToChar(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public decimal ToDecimal(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public string ToString(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public object ToType(Type ConversionType, IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public UInt16 ToUInt16(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public UInt32 ToUInt32(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        public UInt64 ToUInt64(IFormatProvider Provider)
        {
            throw new NotSupportedException();
        }

        #endregion

        public Type StandardWrapperClass()
        {
            switch (realType)
            {
                case NumericType.BYTE : return typeof(SByte);
                case NumericType.SHORT : return typeof(Int16);
                case NumericType.INT : return typeof(int);
                case NumericType.LONG : return typeof(long);
                case NumericType.FLOAT : return typeof(float);
                case NumericType.DOUBLE : return typeof(double);
                default:
                    throw new SystemException();
            }
        }

        public IConvertible ToStandardWrapper()
        {
            switch(realType)
            {
                // This is unchecked so that a stored negative byte maps back to its unsigned .NET
                // byte. For example, -1 becomes 255.
                case NumericType.BYTE : return unchecked((Byte)(SByte)longVal);
                case NumericType.SHORT : return (Int16)longVal;
                case NumericType.INT : return (Int32)longVal;
                case NumericType.LONG : return longVal;
                case NumericType.FLOAT : return (Single)doubleVal;
                case NumericType.DOUBLE : return doubleVal;
                default :
                    throw new SystemException();
            }
        }
        // Figure out the type we should promote both values to.

        private NumericType Promote(NumericValue other)
        {
            // The wider of the two operand types wins. BYTE and SHORT never appear in type, so the
            // smallest result is INT.
            return (type < other.type) ? other.type : type;
        }

        ///<summary>
        ///Return negation of this numeric value.
        /// </summary>
        public NumericValue Neg()
        {
            switch(type)
            {
                // Negating int.MinValue overflows back to itself unless the build uses checked
                // arithmetic.
                case NumericType.INT : return new NumericValue(-ToInt32(null));
                case NumericType.LONG : return new NumericValue(-ToInt64(null), true);
                case NumericType.FLOAT : return new NumericValue(-ToSingle(null));
                case NumericType.DOUBLE : return new NumericValue(-ToDouble(null));
                default : throw new SystemException();
            }
        }

        ///<summary>
        ///Return sum of this numeric value and given numeric value.
        /// </summary>
        public NumericValue Plus(NumericValue other) 
        {
            switch(Promote(other))
            {
                // This uses 32-bit arithmetic, so an overflow wraps as in Java unless the build
                // uses checked arithmetic. The result is always INT.
                case NumericType.INT : return new NumericValue(ToInt32(null) + other.ToInt32(null));
                // Passing true keeps LONG results LONG even when the value would fit in an int.
                case NumericType.LONG : return new NumericValue(ToInt64(null) + other.ToInt64(null), true);
                case NumericType.FLOAT : return new NumericValue(ToSingle(null) + other.ToSingle(null));
                case NumericType.DOUBLE : return new NumericValue(ToDouble(null) + other.ToDouble(null));
                default : throw new SystemException();
            }
        }

        ///<summary>
        ///Multiply this numeric value by the given value.
        /// </summary>
        public NumericValue Times(NumericValue other)
        {
            switch(Promote(other))
            {
                   case NumericType.INT : return new NumericValue(ToInt32(null) * other.ToInt32(null));
                   case NumericType.LONG : return new NumericValue(ToInt64(null) * other.ToInt64(null), true);
                   case NumericType.FLOAT : return new NumericValue(ToSingle(null) * other.ToSingle(null));
                   case NumericType.DOUBLE : return new NumericValue(ToDouble(null) * other.ToDouble(null));
                   default : throw new SystemException();
            }
        }

        ///<summary>
        ///Subtract the given value from this numeric value.
        /// </summary>
        public NumericValue Minus(NumericValue other)
        {
            switch(Promote(other))
            {
                case NumericType.INT : return new NumericValue(ToInt32(null) - other.ToInt32(null));
                case NumericType.LONG : return new NumericValue(ToInt64(null) - other.ToInt64(null), true);
                case NumericType.FLOAT : return new NumericValue(ToSingle(null) - other.ToSingle(null));
                case NumericType.DOUBLE : return new NumericValue(ToDouble(null) - other.ToDouble(null));
                default : throw new SystemException();
            }
        }

        ///<summary>
        ///Divide this numeric value by the given value.
        /// </summary>
        public NumericValue Div(NumericValue other)
        {
            switch(Promote(other))
            {
                // An integer divisor of zero throws DivideByZeroException. FLOAT and DOUBLE give
                // infinity or NaN instead.
                case NumericType.INT : return new NumericValue(ToInt32(null) / other.ToInt32(null));
                case NumericType.LONG : return new NumericValue(ToInt64(null) / other.ToInt64(null), true);
                case NumericType.FLOAT : return new NumericValue(ToSingle(null) / other.ToSingle(null));
                case NumericType.DOUBLE : return new NumericValue(ToDouble(null) / other.ToDouble(null));
                default : throw new SystemException();
            }
        }

       	///<summary>
        ///Compare the range of the value of this numeric value with a given numeric value. 
        /// </summary>
        ///<returns>
        ///-1 if this value is of range less than the given numeric value,
        ///0 if the values are of the same range,
        ///+1 if this value is of greater range than the given numeric value.
        /// </returns>
        public int CompareTo(object o)
        {
            // A non-NumericValue argument throws InvalidCastException. A null argument throws
            // NullReferenceException in Promote.
            NumericValue other = (NumericValue)o;
            switch(Promote(other))
            {
                case NumericType.INT :
                {
                    int i1 = ToInt32(null);
                    int i2 = other.ToInt32(null);
                    return i1 >= i2 ? (i1 == i2 ? 0 : 1) : -1;
                }
                case NumericType.LONG :
                {
                    long l1 = ToInt64(null);
                    long l2 = other.ToInt64(null);
                    return l1 >= l2 ? (l1 == l2 ? 0 : 1) : -1;
                }
                case NumericType.FLOAT :
                {
                    float f1 = ToSingle(null);
                    float f2 = other.ToSingle(null);
                    // When either value is NaN, the >= test is false, so the result is -1.
                    return f1 >= f2 ? (f1 == f2 ? 0 : 1) : -1;
                }
                case NumericType.DOUBLE :
                {
                    double d1 = ToDouble(null);
                    double d2 = other.ToDouble(null);
                    return d1 >= d2 ? (d1 == d2 ? 0 : 1) : -1;
                }
                default : throw new SystemException();
            }
        }

        ///<summary>
        ///Return true if the numeric equivalent values are equal.
        /// </summary>
        public override bool Equals(object o)
        {
            // Equality is by numeric value after promotion. For example, INT 1 equals LONG 1.
            return ( o is NumericValue && CompareTo(o) == 0);
        }

        ///<summary>
        ///Return a hash-code appropriate for real numeric values. 
        /// </summary>
        public override int GetHashCode()
        {
            // All types hash through the float value, since comparisons may round to float. From
            // 2^53 up a LONG can round differently by way of double, so those share one bucket.
            float f = (float)DoubleValue();
            return (f == 0 || Math.Abs(f) >= 9007199254740992f) ? 0 : f.GetHashCode();
        }

        ///<summary>
        ///Return a String representation of this numeric value.
        /// </summary>
        public override string ToString()
        {
            switch(type)
            {
                case NumericType.INT : return ((Int32)longVal).ToString();
                // The suffixes follow Java literal syntax: "L" for LONG and "f" for FLOAT.
                case NumericType.LONG : return longVal.ToString() + "L";
                case NumericType.FLOAT : return ((float)doubleVal).ToString() + 'f';
                case NumericType.DOUBLE : return doubleVal.ToString();
                default : throw new SystemException();
            }
        }
    }
}
