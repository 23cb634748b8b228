/*
 * Gives coders a base class in which the DMF entry points, GetDMFEncodedLength, EncodeDMF and
 * DecodeDMF, pass their arguments straight to the abstract GetEncodedLength, Encode and Decode, so
 * a subclass writes one layout for both forms unless it overrides them.
 */
using System;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary> This is a default implementation of JSCoder. It delegates DMF operations
    /// to the normal implementations.
    /// </summary>

    public abstract class AbstractJSCoder : JSCoder
    {
        public abstract int GetEncodedLength(System.Object val, int indirect, JMFMessage message);
        public abstract int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message);
        public abstract System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message);
        public abstract System.Object Validate(System.Object val, int indirect);
        public abstract System.Object Copy(System.Object val, int indirect);
        /// <summary>
        /// A subclass that overrides any DMF method should keep all three in step, because length,
        /// encode and decode must agree on one layout.
        /// </summary>
        public virtual int GetDMFEncodedLength(System.Object val, int indirect, JMFMessage message)
        {
            return GetEncodedLength(val, indirect, message);
        }
        public virtual int EncodeDMF(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message)
        {
            return Encode(frame, offset, val, indirect, message);
        }
        public virtual System.Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message)
        {
            return Decode(frame, offset, indirect, message);
        }
    }
}
