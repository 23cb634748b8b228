using System;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> The registry for storing and retrieving schemata, and also for creating
	/// new message, native part, schema, etc.
	/// 
	/// </summary>
	public interface JMFRegistry
	{
		/// <summary> encoding version
		/// 
		/// </summary>
		/// <returns> encoding version
		/// </returns>
		int JMFEncodingVersion
		{
			get;
		}

		/// <summary> Associates a model ID with an implementation of a JMFEncapsulationManager</summary>
		void Register(JMFEncapsulationManager mgr, int id);

		/// <summary> Retrieves an implementation of a JMFEncapsulationManager for a given model ID</summary>
		JMFEncapsulationManager Retrieve(int id);

		/// <summary>  Register a new schema
		/// * 
		/// </summary>
		/// <param name="schema">the schema to register (if it is not already registered)
		/// </param>
		void Register(JMFSchema schema);

		/// <summary> Same as register, but among generated schemas, more specific ones take
		/// precedence. A schema is more specific than another schema, if a type
		/// code (OBJECT or DYNAMIC) in the first have a more specific type code in
		/// the other.
		/// 
		/// </summary>
		/// <param name="schema">the schema to register (if it is not already registered)
		/// </param>
		/// <seealso cref="Register(JMFSchema)">
		/// </seealso>
		void RegisterAll(JMFSchema schema);

		/// <summary> Retrieves the registered schema associated with an ID
		/// * 
		/// </summary>
		/// <param name="id">the ID of the registered schema to be retrieved
		/// </param>
		/// <returns> the registered schema with the given schema ID
		/// </returns>
		JMFSchema Retrieve(long id);

		/// <summary> Retrieves the registered schema associated with an ID
		/// * 
		/// </summary>
		/// <param name="association">the association of the schema ID of the registered
		/// schema to be retrieved
		/// </param>
		/// <returns> the registered schema with the given schema ID
		/// </returns>
		JMFSchema Retrieve(System.Object association);

		/// <summary> Retrieves all schemata</summary>
		JMFSchema[] RetrieveAll();

		/// <summary>  Instantiate a new <code>Message</code> with no data and the
		/// supplied schema.
		/// * 
		/// </summary>
		/// <param name="schema">the schema for the new message returned
		/// </param>
		/// <returns> a new message instance
		/// </returns>
		JMFMessage NewMessage(JMFSchema schema);

		/// <summary> Instantiate a new <code>NativePart</code></summary>
		JMFNativePart NewNativePart(JMFSchema schema);

		/// <summary>   Decode a message in the supplied byte array.
		/// * 
		/// </summary>
		/// <param name="contents">the byte array containing the encoded message (with an
		/// indicated schema)
		/// </param>
		/// <returns> the decoded message
		/// </returns>
		JMFMessage Decode(JMFSchema schema, byte[] contents, int offset, int length);

		/// <summary>  Decode a message in the supplied byte array into a generic JMF message.
		/// 
		/// </summary>
		/// <param name="contents">the byte array containing the encoded message
		/// </param>
		/// <returns> the decoded JMF message
		/// </returns>
		JMFMessage Decode(JMFSchema access, short version, long encoding, byte[] contents, int offset, int length);

		/// <summary>  Check if this messages schemata were encoded. If any message in the byte
		/// array is unencoded, return a list of schema IDs indicating the corresponding 
		/// schema references.
		/// Since the schemata are guaranteed to be the first part of the byte array, there
		/// is no need for offset and length parameters.
		/// 
		/// </summary>
		/// <param name="contents">byte array containing encoded message
		/// </param>
		/// <param name="offset">the offset to the start of the message
		/// </param>
		/// <returns> array of schemata or <code>null</code> if there were no
		/// unknown schemata.
		/// </returns>
		long[] CheckSchemata(short version, byte[] contents, int offset);

		JMFPrimitiveType CreateJMFPrimitiveType();

		JMFEnumType CreateJMFEnumType();

		JMFDynamicType CreateJMFDynamicType();

		JMFVariantType CreateJMFVariantType();

		JMFRepeatedType CreateJMFRepeatedType();

		JMFTupleType CreateJMFTupleType();

		JMFSchema CreateJMFSchema(JMFType typeTree);

		JMFSchema CreateDMFSchema(JMFType typeTree);

		JMFSchema CreateJMFSchema(byte[] frame);

		JMFSchema CreateJMFSchema(byte[] frame, int offset, int length);

		/// <summary>  
		/// Given a class this returns the JMF type code for that class.
		/// If there is no suitable mapping then 0x00 is returned.
		/// </summary>
		int GetTypeCode(System.Type type);

		void Copy(JMFNativePart source, JMFNativePart target, bool deep);
	}
}
