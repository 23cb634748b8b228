namespace IBM.XMS.Formats.MFP.SIB {
    using System;
    using System.Collections;
	using IBM.XMS.Formats.JMF;
	using IBM.XMS.Formats.MFP.Schema;
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	/// <summary>
	/// JMF message schema management object.
	/// </summary>
	/// 
	/// <remarks>
	/// <para>SchemaManager handles schema registration and enforces JMF share nothing
	/// architectural principle. SchemaManager is a singleton holding static methods
	/// along with instance methods.
	/// </para>
	/// 
	/// <para> Valid message schemas must be registered with JMFRegistryFactory as the 
	/// JMF protocol does not provide sufficient information to construct instances 
	/// of arbitrary message schemas.
	/// </para>
	/// 
	/// <para>Outbound schema identifiers are transparently sent to the WebSphere Messaging
	/// Server as a simple handshake before establishing a communications session.
	/// The Messaging Engine makes a similar transmission on its side of the connection which 
	/// informs the client which schemas the server is able to decode.
	/// </para>
	/// <para>Schemas (message definitions) are also sent transparently to establish a 
	/// suitable encoding/decoding environment between WebSphere Messaging Clients 
	/// and WebSphere Messaging Server (as defined by the agreement during handshake.).
	/// </para>
	/// </remarks>
	/// 
	/// <see>com.ibm.ws.sib.mfp.jmf.JMFRegistryFactory</see>
	/// <see>com.ibm.ws.sib.mfp.jmf.JMFSchemaIdentifier</see>
	internal sealed class SchemaManager : AbstractSchemaManager {

		/// ***********************************************************
		/// Static methods
		/// ***********************************************************

		private static readonly TraceComponent tc = 
			Tr.Register(typeof(SchemaManager), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
		
		/// <summary>
		/// The single instance is created during static initialisation, alongside the schema
		/// registration done in the static constructor.
		/// </summary>
		private static SchemaManager instance_ = new SchemaManager();


		/// <summary>
		/// Maps instances of ConnectionProxies to sets of message schema identifiers
		/// Or in low level terms, Maps destination identifers to sets of schema identifers
		/// </summary> 
		private static IDictionary destinations_ = Hashtable.Synchronized(new Hashtable());

		private SchemaManager() {}

        public static SchemaManager Instance
        {
		    get
		    {
				return instance_;
			}
		}
		
		/// <summary>
		/// Initialize JMFRegistry with locally defined message schemas.
		/// </summary>
		static SchemaManager() {
			// Registers the local schemas before any instance method can run.
			Init();
		}

		/// <summary>
		/// Initialize JMFRegistry with locally defined message schemas.
		/// </summary>
		internal static void Init() {

			// If one registration fails, the remaining schemas are not registered. The exception
			// is reported through FFDC and is not rethrown.
			try {
				JMFRegistryFactory.Instance.Register(JsHdrAccess.schema);
				JMFRegistryFactory.Instance.Register(JsHdr2Access.schema);
				JMFRegistryFactory.Instance.Register(JsApiAccess.schema);
				JMFRegistryFactory.Instance.Register(JsPayloadAccess.schema);
				JMFRegistryFactory.Instance.Register(JmsBytesBodyAccess.schema);
				JMFRegistryFactory.Instance.Register(JmsMapBodyAccess.schema);
				JMFRegistryFactory.Instance.Register(JmsObjectBodyAccess.schema);
				JMFRegistryFactory.Instance.Register(JmsStreamBodyAccess.schema);
				JMFRegistryFactory.Instance.Register(JmsTextBodyAccess.schema);
				JMFRegistryFactory.Instance.Register(TrmAccess.schema);
				JMFRegistryFactory.Instance.Register(TrmFirstContactAccess.schema);
				JMFRegistryFactory.Instance.Register(WmqiEnvelopAccess.schema);
			} catch (JMFSchemaIdException e) {
				FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.SchemaManager.Init", "XMS_MFP_36");
			}
		}

		/// ***********************************************************
		/// Instance methods
		/// ***********************************************************

		/// <summary>
		/// Handshake with the WebSphere MQ messaging server received from the 
		/// Proxy level of the client runtime.
		/// </summary>
		internal override void OpenLink(ICommsConnection connection) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "OpenLink()");
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "OpenLink(): unique link = " + connection.UniqueLinkObject);
		    }
			// Sends the ids of every registered schema and records the peer's reply as the set of
			// schema ids that this link can decode.
			JMFSchema[] schemas = JMFRegistryFactory.Instance.RetrieveAll();
			byte[] data = connection.MfpHandshakeExchange(MakeSchemaIdList(schemas));
			Coder coder = new Coder(data);  
			// This replaces any set already stored for the same link object.
			destinations_[connection.UniqueLinkObject] = MakeSchemaIdSet(coder);
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "OpenLink()");
		    }
		}
		
		internal override void CloseLink(ICommsConnection connection) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "CloseLink()");
		       
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "CloseLink(): unique link object = " + connection.UniqueLinkObject);
		    }
			// After this, SendSchemas and ReceiveSchemas on the same link throw until a new
			// handshake is done.
			destinations_.Remove(connection.UniqueLinkObject);
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "CloseLink()");
		    }
		}

		/// <summary>
		/// Handshake with the WebSphere MQ messaging server received from the 
		/// CommsManager layer of the connection layer in the client runtime.
		/// </summary>
		/// <returns>Array of bytes to send in schema negotiation response.</returns>
		/// <param name="connection">The CommsConnection on which the data was received.</param>
		/// <param name="data">The handshake data.</param>
		internal override byte[] ReceiveHandshake(ICommsConnection connection, byte[] data) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "ReceiveHandshake()");
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "ReceiveHandshake(): Unique link object = " + connection.UniqueLinkObject);
		    }
		
			Coder coder = new Coder(data);
			// The peer's ids are stored before the reply is built, so later schema traffic on this
			// link finds its set.
			destinations_[connection.UniqueLinkObject] = MakeSchemaIdSet(coder);
			byte[] replyData = MakeSchemaIdList(JMFRegistryFactory.Instance.RetrieveAll());
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "ReceiveHandshake()");
		    }
			return replyData;
		}
		
		/// <summary>
		/// Parse received data to add any indicated message schemas and update the ids
		/// known by the specific connection layer.
		/// </summary>
		/// <param name="connection">The CommsConnection on which the data was received.</param>
		/// <param name="data">The data received.</param>
		internal override void ReceiveSchemas(ICommsConnection connection, byte[] data) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "ReceiveSchemas()");
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "ReceiveSchemas(): Unique link object = " + connection.UniqueLinkObject);
		    }
		
			// A handshake must already have been done on this link, otherwise the call throws.
			SchemaSet ids = (SchemaSet) destinations_[connection.UniqueLinkObject];
			if (ids == null) {
			    if (tc.DebugEnabled)
			    {
				    Tr.Debug(tc, "ReceiveSchemas(): Invalid UniqueLinkObject from ICommsConnection");
				}

				throw new InvalidOperationException("UniqueLinkObject not seen on handshake.");
			}

			Coder coder = new Coder(data);
			AddSchemaDefinitions(ids, coder);
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "ReceiveSchemas()");
		    }		
		}
		
		/// <summary>
		/// Query to determine whether a connection layer has an identified schema 
		/// ID decode and transmit a new message schema as necessary.
		/// </summary>
		/// <param name="connection">The CommsConnection to send data on.</param>
		/// <param name="schemas">The message schemas for which to send definitions, if necessary.</param>
		internal override void SendSchemas(ICommsConnection connection, JMFSchema[] schemas) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "SendSchemas()");
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "SendSchemas(): UniqueLinkObject  = " + connection);
		    }
		
			// A handshake must already have been done on this link, otherwise the call throws.
			SchemaSet ids = (SchemaSet) destinations_[connection.UniqueLinkObject];

			if (ids == null) {
			    if (tc.DebugEnabled)
			    {
				    Tr.Debug(tc, "SendSchemas(): Invalid UniqueLinkObject from ICommsConnection");
				}
				throw new InvalidOperationException("UniqueLinkObject no seen on handshake.");
			}
		
			// now build new array with schemas then send through
			JMFSchema[] newSchemas = new JMFSchema[schemas.Length];
	 
			int count = 0;
			// discover whether schema connection knows about
			for (int i = 0; i < schemas.Length; i++) {
				if (!ids.Contains(schemas[i].LongID)) 
				{
					newSchemas[count++] = schemas[i];
				}
			}
			// if there are some that link doesn't know about do schema send
			// and add those ids just sent to set
			if (count > 0) 
			{
				// Ids are added only after the send returns. If the send throws, the set is
				// unchanged and those schemas are offered again on the next call.
				connection.SendMFPSchema(MakeSchemaDefinitionList(newSchemas, count));
				for (int i = 0; i < count; i++) 
				{
					ids.Add(newSchemas[i].LongID);
				}
			}
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "SendSchemas()");
		    }
		}
		
		/// <summary>
		/// Retrieves one or more schemata from the registry based on the IDs of the schemata.
		/// </summary>
		/// <param name="encodedSchemaIDs">the IDs of the schemata to be retrieved, packaged as an array of bytes.</param>
		/// <returns>the schemas packaged as an array of bytes</returns>
		internal override byte[] GetEncodedSchemataByEncodedIDs(byte[] encodedSchemaIDs) {
			// Input shorter than 8 bytes yields an empty array with no header. Trailing bytes past
			// a multiple of 8 are ignored, so 20 bytes give 2 ids.
			if ((encodedSchemaIDs != null) && (encodedSchemaIDs.Length >= 8)) {			
				int count = encodedSchemaIDs.Length / 8;
				long[] ids = new long[count];

				int offset = 0;
				for (int i = 0; i < count; i++) {
					ids[i] = Util.ArrayUtil.ReadLong(encodedSchemaIDs, offset);
					offset += 8;
					}
				return GetEncodedSchemataBySchemaIDs(ids);
				}
			return new byte[0];
			}

		/// <summary>
		/// Retrieves one or more schemata from the registry based on the IDs of the schemata.
		/// </summary>
		/// <param name="schemaIDs">the IDs of the schemata to be retrieved.</param>
		/// <returns>the schemas packaged as an array of bytes</returns>
		private byte[] GetEncodedSchemataBySchemaIDs(long[] schemaIDs) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "GetEncodedSchemataBySchemaIDs",new Object[] {schemaIDs});
		    }
		
			JMFSchema[] holder = new JMFSchema[schemaIDs.Length];
			int index = 0;
			for (int i = 0; i < schemaIDs.Length; i++) {
				JMFSchema schema = JMFRegistryFactory.Instance.Retrieve(schemaIDs[i]);
		
				// if the schema is not registered locally, trace that the requested identifier was bad
				if (schema == null) {
					if (tc.DebugEnabled) 
						{
						Tr.Debug(tc, "Unable to retrieve message schema " + schemaIDs[i]);
						}
					
					MessageDecodeFailedException e = new MessageDecodeFailedException("No schema registered for schema id " + schemaIDs[i]);
					FFDCFilter.ProcessException(e,"IBM.XMS.Formats.MFP.SchemaManager.GetEncodedSchemasBySchemaIDs","XMS_MFP=54");
				}
				else 
				{
					holder[index++] = schema;
				}
			}
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "GetEncodedSchemataBySchemaIDs");
		    }
			// Trims the result to the schemas actually found.
			JMFSchema[] schemas = new JMFSchema[index]; 
			System.Array.Copy(holder, 0, schemas, 0, index);
			return MakeSchemaDefinitionList(schemas, index);
		}

		
		/// <summary>
		///  Produces an encoded list of the specified schemas.
		/// </summary>
		/// <param name="schemas">The schemas to encode</param>
		/// <returns>The encoded list of schema ids</returns>
		internal static byte[] MakeSchemaIdList(JMFSchema[] schemas) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "MakeSchemaIdList()");
		    }
			
			// Each id takes 8 bytes, so 3 schemas need 24 bytes of data after the header.
			Coder coder = new Coder(8 * schemas.Length, schemas.Length);
			
		    for (int i = 0; i < coder.Count; i++) {
			    if (tc.DebugEnabled) 
			    {
				    Tr.Debug(tc, "MakeSchemaIdList(): Encoding schema: " + schemas[i].Name +" : "+schemas[i].ID);
				}
				
			    ArrayUtil.WriteLong(coder.Buffer, coder.Offset, schemas[i].ID);
		        coder.Offset += 8;
		    }
		
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "MakeSchemaIdList(): Encoding " + coder.Count + " schema ids for handshake.");
		    }
		
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "MakeSchemaIdList()");
		    }
		    return coder.Buffer;
		}
		
	    /// <summary>
	    /// Extracts an SchemaSet from the specified encoded data.
	    /// </summary>
	    /// <param name="coder">The data used to generate the list.</param>
	    /// <returns>The list.</returns>
		internal static SchemaSet MakeSchemaIdSet(Coder coder) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "MakeSchemaIdSet()");
		    }
		
		    if (tc.DebugEnabled) {
				Tr.Debug(tc, "MakeSchemaIdSet(): Decoding " + coder.Count + "schema ids from handshake.");
				Tr.Bytes(tc, coder.Buffer, Coder.HDR_LENGTH);
			}
			
			SchemaSet ids = new SchemaSet();
		    for (int i = 0; i < coder.Count; i++) {
		        // Stops with an error when the declared count asks for more ids than the buffer
		        // holds.
		        if (coder.Offset > coder.Buffer.Length - 8) {
		            throw new ArgumentException("Schema id list is shorter than its declared count.");
		        }
		        long id = ArrayUtil.ReadLong(coder.Buffer, coder.Offset);
		        coder.Offset += 8;
		        ids.Add(id);
		    }
		
		    if (tc.EntryEnabled)
		    {
		        Tr.Exit(tc, "MakeSchemaIdSet()");
		    }
		    return ids;
		}

		/// <summary>
		/// Creates schema definition list
		/// </summary>
		private static byte[] MakeSchemaDefinitionList(JMFSchema[] schemas, int count) {
			// calc size required
			int size = 0;
			for (int i = 0; i < count; i++) {
			    // Each definition takes a 4-byte length prefix plus its bytes, so definitions of
			    // 100 and 50 bytes need 158.
			    size += 4 + schemas[i].ToByteArray().Length;
			}
			// create coder
			Coder coder = new Coder(size, count);
			// encode
			for (int i = 0; i < coder.Count; i++) {
                // The same serialisation is used here as in the size pass above, so the written
                // bytes fit the buffer.
                byte[] data = schemas[i].ToByteArray();
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "   Encoded Schema " + DebugSchema(schemas[i]) + " for transmission");
                }
                ArrayUtil.WriteInt(coder.Buffer, coder.Offset, data.Length);
		   	    coder.Offset += 4;
			    Array.Copy(data, 0, coder.Buffer, coder.Offset, data.Length);
			    coder.Offset += data.Length;
			}
			
			if (tc.DebugEnabled) {
				Tr.Debug(tc, "MakeSchemaDefinitionList(): Encoding " + coder.Count + " new schema definitions.");
			}
			
			if (tc.EntryEnabled) {
				Tr.Exit(tc, "MakeSchemaDefinitionList()");
			}
			return coder.Buffer;
		}

		/// <summary>
		/// Build list of sent schema definitions and register unknown definitions.
		/// </summary>
		private static void AddSchemaDefinitions(SchemaSet ids, Coder coder) {
		    if (tc.EntryEnabled)
		    {
		        Tr.Entry(tc, "AddSchemaDefinitions()");
		    }
		    if (tc.DebugEnabled)
		    {
		        Tr.Debug(tc, "AddSchemaDefinitions(): Decoding " + coder.Count + " new schema definitions.");
		    }
		
		    for (int i = 0; i < coder.Count; i++) {
		        // Every definition needs at least its 4-byte length prefix inside the buffer.
		        if (coder.Offset > coder.Buffer.Length - 4) {
		            throw new ArgumentException("Schema definition list is shorter than its declared count.");
		        }
		        int length = ArrayUtil.ReadInt(coder.Buffer, coder.Offset);
		        coder.Offset += 4;
		        // A negative length, or one that runs past the received bytes, is rejected before
		        // any schema is built.
		        if (length < 0 || length > coder.Buffer.Length - coder.Offset) {
		            throw new ArgumentException("Schema definition length " + length + " exceeds the received data.");
		        }
		        JMFSchema schema = JMFRegistryFactory.Instance.CreateJMFSchema(coder.Buffer, coder.Offset, length);
		        // The schema is registered and marked as known for this link before the cursor
		        // moves on.
		        JMFRegistryFactory.Instance.Register(schema);
		        ids.Add(schema.LongID);
		        if (tc.DebugEnabled) 
		        {
				    Tr.Debug(tc, "   Added Schema " + DebugSchema(schema));
		        }
		        // Moves to the next length prefix.
		        coder.Offset += length;
		    }
		}

        private static String DebugSchema(JMFSchema schema)
        {
            if (schema != null)
            {
                String name = schema.Name;
                long   id = schema.ID;
                // The id is shown in hexadecimal.
                return name + "(" + Convert.ToString(id, 16) + ")";
            }
            else
            {
                return "<null>";
            }
        }
  
      
		/// ***********************************************************
		/// Private classes
		/// ***********************************************************

		/// <summary>
		/// Coder is a utility class used to hold the encoded data used
		/// during schema encoding and decoding.
		/// </summary>
		/// 
		/// <remarks>
		/// Note: This type alters the byte streams in this manner:
		/// <code>   +---------------------+-------------------+--------------------+</code>
		/// <code>   | encodingVersion(32) | messageLength(32) | schemataCount(32)  |</code>
		/// <code>   +---------------------+-------------------+--------------------+</code>
		/// <code>   |                      schemaData(n)                          |</code>
		/// <code>   +---------------------+-------------------+--------------------+</code>
		/// </remarks>
		internal sealed class Coder {
		
			internal const int HDR_LENGTH 	= 13;
			
			private int length_;
			private int count_;
			private byte[] buffer_;
			private int offset_;
			
		    /// <summary>
		    /// Creates a wrapper around an incomming raw data stream.
		    /// </summary>
		    /// <param name="data">The raw data received.</param>
			internal Coder(byte[] data) { 
				// The three 32-bit header fields need at least 12 bytes.
				if (data == null || data.Length < 12) {
					throw new ArgumentException("Schema data is too short to hold its header.");
				}
				buffer_ = data;
				// The version field is skipped without being checked.
				offset_ = 0;					// FIRST 4 = JMF Version
				offset_ += 4;
				length_ = ArrayUtil.ReadInt(buffer_, offset_);
				offset_ += 4;
				count_ = ArrayUtil.ReadInt(buffer_, offset_);
				offset_ += 4;
				}

		    /// <summary>
		    /// Creates a wrapper around a raw data stream with an expected length.
		    /// </summary>
		    /// <param name="length"></param>
		    /// <param name="count"></param>
			internal Coder(int length, int count) {
				length_ = length;
				count_ = count;
				// The header fields are written first, and the offset is left after them so
				// callers append data behind the header.
				buffer_ = new byte[length_ + HDR_LENGTH];
				offset_ = 0;
				ArrayUtil.WriteInt(buffer_, offset_, JMFRegistryFactory.JMFEncodingVersion);
   	   		  	offset_ += 4;
				ArrayUtil.WriteInt(buffer_, offset_, length);
   	   		  	offset_ += 4;
				ArrayUtil.WriteInt(buffer_, offset_, count);
   	   		  	offset_ += 4;
				}

			/// <summary>
			/// This is a shared read and write cursor. Callers advance it by the size of each field
			/// they handle.
			/// </summary>
			internal int Offset {
				set {
					offset_ = value;
		            }
		            
		        get {
					return offset_;
		            }
			}
		
			internal byte[] Buffer {
			    get {
					return buffer_;
		            }
		    }
			
			internal int Count {
			    get {
					return count_;
		            }
			}
			
			internal int Length {
			    get {
					return length_;
		            }
			}
		}
	}
}
