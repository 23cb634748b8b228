/*
 * Declares the contract for coding one value in a byte frame, in JMF or DMF form: measure its
 * length, encode it at an offset, decode it from an offset, and validate or copy it, each call
 * with an indirection count.
 */
using System;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Impl
{
	internal interface JSCoder
	{
		int GetEncodedLength(System.Object val, int indirect, JMFMessage message);
		int Encode(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message);
		System.Object Decode(byte[] frame, int offset, int indirect, JMFMessage message);
		System.Object Validate(System.Object val, int indirect);
		System.Object Copy(System.Object val, int indirect);
		int GetDMFEncodedLength(System.Object val, int indirect, JMFMessage message);
		int EncodeDMF(byte[] frame, int offset, System.Object val, int indirect, JMFMessage message);
		System.Object DecodeDMF(byte[] frame, int offset, int indirect, JMFMessage message);
	}
}
