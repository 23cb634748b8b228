using System;
using System.Text;

namespace IBM.XMS.Util
{
	/// <summary>
	///  Class defines any decimal that can be defined by an SMDF message.
	/// </summary>
	/// <remarks>
	///  C# does not have any type to hold decimals with an arbitrary scale.
	/// </remarks>
	public sealed class BigDecimalHolder
	{
        // The unscaled decimal byte array.
        private byte[]  unscaled_;
        
        // The scale of the decimal.
        private int     scale_;

        // decimal which cached fromunscaled and scale.
        private decimal decimal_;

        // The state of the decimal cache.
        private DecimalRepState state_ = DecimalRepState.Unknown;

        /// <summary>
        /// Internal use constructor.
        /// </summary>
        /// <param name="unscaled">
        /// Unscaled value.
        /// </param>
        /// <param name="scale">
        /// Scale of the value.
        /// </param>
        internal BigDecimalHolder(byte[] unscaled, int scale)
        {
            if (unscaled == null)
            {
                throw new ArgumentNullException("unscaled");
            }
            // The bytes are cloned so later changes by the caller cannot alter this value or its
            // hash code.
            unscaled_ = (byte[]) unscaled.Clone();
            scale_    = scale;
        }


        /// <summary>
        /// Constructs a Big Decimal Holder from an array of bytes representing
        /// an encoded big decimal.
        /// </summary>
        /// <remarks>
        /// Layout must be the fixed size encoding used by XMS.NET. Do not use
        /// this constructor to convert from a Java BigInteger.
        /// </remarks>
        /// <param name="frame">Byte array containing decimal.</param>
        /// <param name="offset">Offset within array decimal begins at.</param>
        /// <param name="length">Length of array from offset.</param>
        public BigDecimalHolder(byte[] frame, int offset, int length)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("Frame");
            }
            
            // The encoded layout is a 4-byte big-endian scale followed by length-4 magnitude
            // bytes. Example: length 6 gives 2 unscaled bytes.
            scale_ = ArrayUtil.ReadInt(frame, offset);

            // Copy the magnitude bytes from the frame.
            unscaled_ = new byte[length - 4];
            Array.Copy(frame, offset + 4, unscaled_, 0, (length - 4)); 
        }


        /// <summary>
        /// Constructs a BigDecimalHolder from a decimal, encoding it for byte
        /// transmission across the network.
        /// </summary>
        public BigDecimalHolder(decimal toHold)
        {
            decimal_ = toHold;
            state_   = DecimalRepState.Cached;
            // The decimal is cached at construction, so ToDecimal never needs to convert values
            // that were built from a decimal.
            DecimalConversion.PackageDecimal(toHold, out unscaled_, out scale_);
        }


        #region Public Methods

        
        /// <summary>
        /// Retrieves a C# decimal representing the decimal held by this
        /// BigDecimalHolder.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown if the decimal cannot be represented by a C# decimal.
        /// </exception>
        /// <returns>
        /// A C# decimal which represents the unscaled_ and scale_.
        /// </returns>
        public decimal ToDecimal()
        {
            // Both Unknown and NotConvertible retry the conversion, so a value that cannot be
            // converted throws ArgumentOutOfRangeException on every call.
            if (state_ != DecimalRepState.Cached)
            {
                TryToCacheDecimal();
            }

            return decimal_;
        }


        /// <summary>
        /// Returns a string representation of the decimal value represented
        /// by the BigDecimalHolder.
        /// </summary>
        /// <returns>
        /// A string representation of the decimal value represented
        /// by this instance.
        /// </returns>
        public override string ToString()
        {
            // Try to cache the decimal representation. We're not going to
            // worry about the exception.
            if ((state_ != DecimalRepState.Cached) &&
                (state_ != DecimalRepState.NotConvertible))
            {
                try
                {
                    TryToCacheDecimal();
                }
                catch (ArgumentOutOfRangeException)
                { }
            }

            if (state_ == DecimalRepState.Cached)
            {
                return decimal_.ToString();
            }
            else
            {    
                StringBuilder builder = new StringBuilder();
                builder.AppendFormat("BigDecimalHolder: Scale = {0}, " +
                    "Bytes[] = {1}", this.Scale, Hex.ToString(unscaled_));

                return builder.ToString();
            }
        }

        #endregion

        #region Public Members

      
        /// <summary>
        /// Immutable accessor for scale_.
        /// </summary>
        public int Scale
        {
            get { return scale_; }
        }


        /// <summary>
        /// Immutable copy of unscaled_ in previously encoded format.
        /// </summary>
        public byte[] UnscaledBytes
        {
            // A copy is returned so callers cannot change the internal bytes.
            get { return (byte[]) unscaled_.Clone(); }
        }
 
  
        /// <summary>
        /// Gets the length of this decimal when it is encoded.
        /// </summary>
        /// <value>
        /// Length of encoded decimal (including the scale 4 bytes and the
        /// unscaled bytes. 4 + unscaled.length.
        /// </value>
        public int Length
        {
            get
            {
                return (4+unscaled_.Length);
            }
        }

        #endregion

        #region Public Overrides

            
        /// <summary>
        /// Provides equality tests, BigDecimalHolder objects are considered
        /// equal if their scale and unscaled parts are equal.
        /// </summary>
        /// <param name="obj">
        /// Another object to test against this BigDecimalHolder
        /// </param>
        /// <returns>
        /// True if objects are equal. False otherwise.
        /// </returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // This == is the overloaded operator, which calls Equals(obj) again and recurses
            // without end. Only the null checks in the operator are reached safely.
            if (this == obj)
            {
                return true;
            }
            BigDecimalHolder bdh = obj as BigDecimalHolder;
            if (bdh == null)
            {
                return false;
            }
            // Equality is by encoding, not by numeric value: 1.0 with scale 1 and 1 with scale 0
            // are not equal.
            if (scale_ != bdh.scale_)
            {
                return false;
            }
            if (unscaled_.Length != bdh.unscaled_.Length)
            {
                return false;
            }
    
            for (int i = 0; i < unscaled_.Length; i ++)
            {
                if (unscaled_[i] != bdh.unscaled_[i])
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Returns the hash code for the BigDecimalHolder
        /// </summary>
        /// <returns>A hash code built from the scale and unscaled parts.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same fields as Equals, so equal holders have equal hashes. The
                // unchecked block lets the multiplication wrap.
                int hash = scale_;
                foreach (byte value in unscaled_)
                {
                    hash = hash * 31 + value;
                }
                return hash;
            }
        }
        #endregion

        #region Public Operators
        public static bool operator == (BigDecimalHolder lhs, 
            BigDecimalHolder rhs)
        {
            // The casts to object avoid calling this operator recursively when testing for null.
            if ((object)lhs == null)
            {
                if ((object)rhs == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return lhs.Equals(rhs);
        }
        
        
        public static bool operator != (BigDecimalHolder lhs, 
            BigDecimalHolder rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        #region Internal Methods

        public int Encode(byte[] frame, int offset)
        {
            // The frame must hold 4 + unscaled length bytes from offset. The return value is the
            // offset just past the written data, ready for the next field.
            ArrayUtil.WriteInt(frame, offset, scale_);
            Array.Copy(unscaled_, 0, frame, (offset + 4), unscaled_.Length);
            return (offset + 4 + unscaled_.Length); 
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Tries to resolve the unscaled_ and scale_ parts of the BigDecimal
        /// Holder in to a decimal.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown if the decimal cannot be represented by a C# decimal.
        /// </exception>
        private void TryToCacheDecimal()
        {
            try
            {
                decimal_ = DecimalConversion.UnpackageDecimal(unscaled_, 
                    scale_);
                state_   = DecimalRepState.Cached;
            }
            catch (ArgumentOutOfRangeException e)
            {
                state_ = DecimalRepState.NotConvertible;
                // The state is set to NotConvertible before the exception is rethrown. "throw e"
                // resets the exception's stack trace.
                throw e;
            }
        }   
        #endregion

 
        /// <summary>
        /// Internally used enumeration to track the cache of the unscaled_
        /// and
        /// scale_ parts to the decimal_ represented.
        /// </summary>
        private enum DecimalRepState
        {
            // The decimal_ value has not been resolved, so we do not know
            // if it is in cache or not.
            Unknown         = 0,
            
            // The decimal_ value has been resolved and is a valid representation
            // of unscaled_ and scale_.
            Cached          = 1,

            // The decimal_ value has been resolved and it IS NOT a valid
            // representation of unscaled_ and scale_.
            NotConvertible  = 2
        };
    }
}
