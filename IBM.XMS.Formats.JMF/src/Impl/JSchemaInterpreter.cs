/*
 * Declares how a schema turns encoded bytes into messages, creates empty messages and re-encodes
 * existing ones.
 */
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Impl
{
	internal interface JSchemaInterpreter
	{
		JMFMessage Decode(JSchema schema, byte[] contents, int offset, int length);
		long[] CheckSchemata(byte[] contents, int offset);
		JMFMessage NewMessage(JSchema schema);
		JMFMessage ReEncode(JMFMessage currMessage);
	}
}
