using System;
using System.Collections;
using System.IO;
using System.Text;

using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// The implementation class for Destination.
	/// This class provides the implementation of the Destination functionality.
	/// Uses the properties map to store the main state of the Destination.
	/// </summary>
	internal class Destination : PropertyContext, IDestination
	{
		// **********************************************************************
		// Class data.
		// **********************************************************************

		// The trace component name and the NLS class.

		private static readonly TraceComponent tc =
			Tr.Register(typeof(Destination), "XmsExternal",
						"IBM.XMS.NLS.CWSIAXMSMessages");

		// **********************************************************************
		// Static Constructors
		// **********************************************************************

		static Destination()
		{
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "@(#) 1.33.1.1 clients/dotnetclient/src/code/XmsImpl/Impl/DestinationImpl.cs, netClient, nn200, nn200-L140304 09/08/14 14:52:06");
			}
		}

		// Destination constants

		internal const String NAME_SEPARATOR = "://";

		// this is transformed to/from //host:port now

		public const String DEST_STEM   = "dest";
		public const String DEST_PREFIX = "dest://";

		// the hash table of properties
		// NOTE: java has this as "protected final" and instantiates in the declaration,
		// but C# can't instantiate a member outside of a method or constructor
        private Hashtable properties_;

		// Cached encoded version, so we don't bother doing repeated, inefficient
		// variable length string appends. Need to invalidate this if the dest name
		// or discriminator are altered.

		private String cachedEncodedString_ = null;

		// Cached byte array representation of the full form of the encoded destination.
		// Again, created on demand and invalidated as for cachedEncodedString_.

		private byte[] cachedEncodedBytes_ = null;

		// Cached encoded version, so we don't bother doing repeated, inefficient
		// variable length string appends. In this case it is just the discriminator
		// and the property values. The producer name, consumer name and library code
		// all go into the Mapless message itself.

		private String cachedPartialEncodedString_ = null;

		// Cached byte array representation of the partial form of the encoded destination.
		private byte[] cachedPartialEncodedBytes_ = null;

		// The cached native addresses built from the info in this Destination.
		// NOTE: producerDestinationAddress_ is for sending and receiving destinations
        // and provides the info in its Forward Routing Path (if any) in the cre6te,
		// connection type-specific JPA subclass
		// consumerDestinationAddress_ is for just for receiving destinations and
		// only has its big version set.

		private ISIDestinationAddress producerDestinationAddress_ = null;

        // FRP in the producer destination address

		private ISIDestinationAddress consumerDestinationAddress_ = null;

		// Info about the connection type is passed to us during construction.

		private ConnectionType connType_ = 0;		 // 0 means not yet set

		// The message encoder for this destination.
        // Created from the connection type given to the Destination in its constructor

		private IMessageDestEncodingUtils destEncoder_ = null;


		// 1.3.1 Add a set of property accessors to provide a quicker way to to Get
		// and Set object property, as well as discover, what Property Names are
		// already supplied.

		protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();


		// **********************************************************************
		// Constructors
		// **********************************************************************

		/// <summary>
		/// Construct the destination with the default constructors.
		/// </summary>
		internal Destination( ConnectionType connType )
		{
		 	try
		 	{
				// Trace "T1" entry
				if (tc.EntryEnabled)
				    Tr.Entry(tc, "Destination()");

                // The table is wrapped for thread-safe single operations. CopyOfProperties still
                // locks it so the snapshot is taken in one piece.
                properties_ = Hashtable.Synchronized( new Hashtable() );

		    // defect 117338 198472 Reviewed dynamic SDO value for deliveryMode this is a JMS
		    // only value ... it is not suitable for C#/XMS
			properties_["deliveryMode"] =  -2;

			if (connType == ConnectionType.WPM)
			{
				// default readAhead for P2P
	            properties_["XMSC_WPM_READ_AHEAD"] = -1;
			}

			connType_ = connType;

            // The encoder must be chosen from the connection type before any encoding, because
            // FullEncode and PartialEncode rely on its defaults and byte forms.
            destEncoder_ = MsgDestEncodingUtils.GetInstance(connType_);

			// STEP: Add the mappings.
			propAccessors.AddMapping(this, "deliveryMode",  "DeliveryMode",  typeof(int));
			propAccessors.AddMapping(this, "timeToLive",    "TimeToLive",    typeof(long));
			propAccessors.AddMapping(this, "priority",      "Priority",      typeof(int));

			if (connType_ == ConnectionType.WPM)
			{
				propAccessors.AddMapping(this, "busName", "BusName", typeof(String));
			}
			else if (connType_ == ConnectionType.WMQI)
			{
	            propAccessors.AddMapping(this, "multicast", "Multicast", typeof(int));
			}
		}
		catch (Exception exception)
		{
            FFDCFilter.ProcessException(exception, "IBM.XMS.Impl.Destination.Destination",
                                        "XMS_IMPL_1");
			throw exception;
		}
        finally
        {
		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "Destination()");
        }
		}// Destination

		// **********************************************************************
		// Methods
		// **********************************************************************

		// -----------------------------------------------------
		// JMSPropertyContext methods

		/// <summary>
		/// Return the value of the named property, as a general Java object.
		///
		/// com/ibm/mq/jms/Destination.getObjectProperty.
		///
		/// Javadoc from: com.ibm.mq.jms.Destination.getObjectProperty
		/// </summary>
        public override Object GetObjectProperty(String name)
		{
		    // Trace "T1" entry
		    try
		    {
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "GetObjectProperty()");

			// Comments:
			// Values need to be cast to the correct type by the
			// calling function.
			// Checks the propName has valid prefix and correct size.
			// throws a NotFoundException if the requested prop is not valid.
			// Usually this function would have a try/catch block to
			// explain the conversion, but as it's an encapsulated
			// part of the class, the caller has the try catch block.

			/* Javadoc:
			 * getObjectProperty in interface JMSPropertyContext
             * Return the value of the named property, as a general Java object.
             * This method can throw a NotFoundException if no property with the given name has been set.
             * This method should convert numeric properties to the appropriate primitive Java type.
             * For example, an integer property would be returned as a java.lang.Integer. An attempt to
             * read a non-existent property will result in a NotFoundException exception.
			 *
			 * Parameters:
			 * name - The name of the java object property
			 * Returns:
			 * The Java object value of the property, with conversion as necessary
			 */

			if (tc.DebugEnabled)
				Tr.Debug(tc, "GetObjectProperty(): name = " + name);

			// Check that teh requested name is valid, otherwise throw a NotFoundException.
			CheckPropName(name, "GetObjectProperty");

			// STEP: Get the required property. Default to null.
			Object value = null;
			// The accessor map is tried first. Only names it does not handle are read straight
			// from the table, which can return null for an absent key.
			bool ok = propAccessors.ExecuteGet(name, out value);

			// If the property hasn't already been retrieved via the accessor methods, retrieve
			// it in the old way.
			if (!ok)
			{
				value = properties_[name];
			}

			if (tc.DebugEnabled)
				Tr.Debug(tc, "GetObjectProperty(): value = " + value);


		    return value;
		    }
		    finally
		    {
		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "GetObjectProperty()");
		    }
		} // GetObjectProperty

		/// <summary>
		/// Set the value of the named property, as a general Java object.
		///
		/// com/ibm/mq/jms/Destination.setObjectProperty.
		///
		/// Javadoc from: com.ibm.mq.jms.Destination.setObjectProperty
		/// </summary>
        public override void SetObjectProperty(String name, Object value)
		{
		    // Trace "T1" entry
		    try
		    {
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetObjectProperty()");

			// Comments:
			// Values need to be cast to the correct type by the
			// calling function.
			// Checks the propName has valid prefix and correct size.
			// throws a NotFoundException if the requested prop is not valid.
			// Usually this function would have a try/catch block to
			// explain the conversion, but as it's an encapsulated
			// part of the class, the caller has the try catch block.

			/* Javadoc:
			 * setObjectProperty in interface JMSPropertyContext
             * Set the value of the named property, as a general Java object. This method can throw an IllegalStateException.
             * This method will check the type of the value object against the legal types for the property, performing
             * any necessary conversions. An attempt to write an unrecognized property, or an write with an illegal value
             * type, will generate an InvalidPropertyValueException.
             *
			 * Javadoc from: com.ibm.mq.jms.Destination.setObjectProperty
             *
			 * Parameters:
			 * name - The name of the java object property
			 * value - The Java object value of the property
			 * Throws:
			 * NotFoundException - if a write with an illegal name has been attempted.
			 * InvalidPropertyValueException - if the value was not appropriate for the property
			 */

			if (tc.DebugEnabled)
				Tr.Debug(tc, "SetObjectProperty(): name = " + name);

			if (tc.DebugEnabled)
				Tr.Debug(tc, "SetObjectProperty(): value = " + value);

			// Check that teh requested name is valid, otherwise throw a NotFoundException.
			CheckPropName(name, "SetObjectProperty");
			// defect 117338 198472 Ensure delivery mode is always in native format
			if (name.Equals("deliveryMode"))
			{
				// The enum is turned into its numeric form (Persistent to 2, NonPersistent to 1)
				// before reaching the accessor. The DeliveryMode setter accepts only the numeric
				// values.
				if (value is DeliveryMode)
				{
					if ((DeliveryMode)value == IBM.XMS.DeliveryMode.Persistent)
					{
						value = XMSC.DELIVERY_PERSISTENT;

					}
					else if ((DeliveryMode)value == IBM.XMS.DeliveryMode.NonPersistent)
					{
						value = XMSC.DELIVERY_NOT_PERSISTENT;
					}
				}
			}

			// STEP: Update the underlying implementation with the value
			// i.e. Put it into the hashtable.
			bool ok = propAccessors.ExecuteSet(name, value);

			// STEP: Only insert it directly into the property table if it hasn't
			// just been passed into the property aceesssor method.
			if (!ok)
			{
				InvalidateCache();
				properties_[name] = value;
			}
		    }
		    finally
		    {
		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "SetObjectProperty()");
		    }
		} // SetObjectProperty

        /// <summary>
        /// Package-private method used by the XMSProducer implementation.
        ///
        /// Produces a boolean value indicating whether we are making use of the
        /// forward routing path.
        /// 
        /// Note that there is a similarly-named method with different semantics on
        /// this class used by the XMSConsumer implementation below.
        ///
        /// Copied from JMS.
        /// </summary>
        ///
        protected internal bool IsProducerTypeCheck
        {
            get
            {
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsProducerTypeCheck.get_()");

		    // Return whether there is a forward routing path in place ...
		    bool result = true;

            // The result is true when there is no forward path or it is empty, and false when the
            // path has at least one entry.
            StringArrayWrapper wrapper = (StringArrayWrapper) properties_["forwardRP"];

            if (wrapper != null)
            {
                IList frp = wrapper.MsgForwardRoutingPath;
                if (frp != null && frp.Count > 0)
                    result = false;
            }

		    if (tc.DebugEnabled)
                Tr.Debug(tc, "IsProducerTypeCheck.get_(): returning : " + result);

		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
                Tr.Exit(tc, "IsProducerTypeCheck.get_()");

            return result;
            }
        }// IsProducerTypeCheck

		///<summary>
		/// Package-private method used by the XMSProducer implementation
		/// This returns the name of the destination that should be used
		/// in order that sent messages go to the producer destination.
		/// i.e. the first element in the FRP.
		/// 
		/// Copied from JMS. (Note that this was called getProducerSelfAddress()).
		///</summary>

        protected internal String ProducerDestName
        {
            get
            {
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ProducerDestName.get_()");

			String retName = null;

			StringArrayWrapper wrapper = (StringArrayWrapper) properties_["forwardRP"];

			// With no forward path, or one without a producer address, the plain destination name
			// is used.
			if( wrapper == null)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ProducerDestName.get_(): No forward routing path to examine.");

				retName = DestName;
			}
			else
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ProducerDestName.get_(): There is a forward routing path to examine.");

				ISIDestinationAddress destAddress = wrapper.ProducerSIDestAddress;
				if( destAddress != null )
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Using first element of FRP as producer dest name");

                    retName = destAddress.DestinationName;
				}
				else
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "ProducerDestName.get_(): FRP is empty = use original dest name.");

					retName = DestName;
				}
			}

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ProducerDestName.get_(): returning: " + retName);


		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
                Tr.Exit(tc, "ProducerDestName.get_()");

            return retName;
            }
        }// ProducerDestName

		/**
		 * Package-private method used by the XMSConsumer implementation
		 *	This returns the name of the destination that should be used
		 * in order that received messages go to the consumer destination.
		 * i.e. the name of the big destination.
		 *
		 * Copied from JMS.
		 * 
		 * Note for consumer we only ever set up the big destination.
		 */
        protected String ConsumerDestName
        {
            get
            {
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ConsumerDestName.get_()");

			String result = DestName;

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ConsumerDestName.get_(): Returning: " + result);

		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
                Tr.Exit(tc, "ConsumerDestName.get_()");

			return result;
            }
        }// ConsumerDestName

		/// <summary>
		/// Return the converted forward routing path held by the wrapper.
		/// </summary>
        protected internal IList ConvertedFRP
        {
            get
            {
                StringArrayWrapper wrapper = (StringArrayWrapper) properties_["forwardRP"];
                IList list = null;
                if( wrapper != null )
                {
                    list = wrapper.MsgForwardRoutingPath;
                }

                return list;
            }
        }//ConvertedFRP

		/// <summary>
		/// Return the converted reverse routing path held by the wrapper.
		/// </summary>
        protected internal IList ConvertedRRP
        {
            get
            {
                StringArrayWrapper wrapper = (StringArrayWrapper) properties_["reverseRP"];
                IList list = null;
                if( wrapper != null )
                {
                    list = wrapper.CorePath;
                }

                return list;
            }
        }//ConvertedRRP


        public virtual String Name
        {
            get
            {
                return DestName;
            }

            set
            {
                DestName = value;
            }
        }

		/// <summary>
		/// The destination name.
		/// </summary>
        internal String DestName
        {
            get
            {
                return (String) properties_["DEST_NAME"];
            }

            set
            {
			try
			{
                // Usually this function would have a try/catch
                // block to explain the set. but as it's only going to be
                // called internally there is no point.

                // Trace "T1" entry
				if (tc.EntryEnabled)
				    Tr.Entry(tc, "DestName.set()");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "DestName.set(): New dest name = " + value);

				// In C#, == on strings compares values, so both null and "" are rejected before
				// anything is stored.
				if (value==null || value=="")
				{
				    throw XMSErrUtil.NewException( typeof(InvalidDestinationException),
							                       "INVALID_VALUE_CWSIA0281",
							                       new Object[] { "Name", value },
												   null,
							                       this );
				}
				UpdateProperty("DEST_NAME", value);
			}
			finally
			{
				// Trace "T1" okey dokey
			    if (tc.EntryEnabled)
					Tr.Exit(tc, "DestName.set()");
			}
            }
        }


		/// <summary>
		/// The destination discriminator.
		/// </summary>
        public String DestDiscrim
        {
            get
            {
                return (String) properties_["DEST_DISCRIM"];
            }

            set
            {
			try
			{
                // Usually this function would have a try/catch
                // block to explain the set. but as it's only going to be
                // called internally there is no point.

                // Trace "T1" entry
				if (tc.EntryEnabled)
				    Tr.Entry(tc, "DestDiscrim.set()");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "DestDiscrim.set(): New dest. discrim. = " + value);

				UpdateProperty("DEST_DISCRIM", value);
			}
			finally
			{
				// Trace "T1" okey dokey
			    if (tc.EntryEnabled)
					Tr.Exit(tc, "DestDiscrim.set()");
			}
            }
        }

        internal static void CheckNativeInstance( IDestination destination)
        {
		    // Trace "T1" entry
		    try
		    {
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckNativeInstance(Destination)" );

		    if (destination == null)
			{
				throw XMSErrUtil.NewException( typeof(InvalidDestinationException),
							                   "INVALID_VALUE_CWSIA0281",
							                   new Object[] { "Destination", destination },
												null,
							                   typeof(Destination), tc, null );
			}

		    // Only this implementation can be used, since other IDestination types lack the
		    // property table and encoders.
		    if (!(destination is Destination))
			{
				throw XMSErrUtil.NewException( typeof(InvalidDestinationException),
							                   "INVALID_VALUE_CWSIA0281",
							                   new Object[] { "Destination", destination },
												null,
							                   typeof(Destination), tc, null );
			}
		    }
		    finally
		    {
		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "CheckNativeInstance(Destination)" );
		    }
	    } // CheckNativeInstance

		/// <summary>
		/// Get a COPY of the properties hash.
		/// Sort of get-only.
		/// This is needed in a number of places so is provided as a synchronised function.
		/// Create a new object with separate values so we don't alter
		/// class variables directly.
		/// </summary>
		internal IDictionary CopyOfProperties
		{
			get
			{
			    // Must be a reference rather than value that is returned by this method.
			    IDictionary returnValue;

			    lock( properties_ )
			    {
					// A copy is handed out so that the encoders can remove keys without touching
					// the live properties.
					returnValue  = new Hashtable(properties_);
    			}
			    return returnValue;
			} // getPropertiesSync
		}//CopyOfProperties

		/// <summary>
		/// Call this when you change a property which would change the
		/// value of a cached partial or full encoding of this destination.
		///
		/// com/ibm/mq/jms/MQDestination.invalidateCache.
		///
		/// Javadoc from: com.ibm.mq.jms.MQDestination.invalidateCache
		/// </summary>
		protected void InvalidateCache()
		{
		    // Invalidates the destination cache(s)
		    cachedEncodedString_ = null;
		    cachedPartialEncodedString_ = null;
		    cachedPartialEncodedBytes_ = null;
		    cachedEncodedBytes_ = null;

		    // The addresses depend on the name, bus and forward path, so they are cleared along
		    // with the encodings.
		    producerDestinationAddress_ = null;
		    consumerDestinationAddress_ = null;
		}//InvalidateCache

		/// <summary>
		/// Part of the destination encoding interface. Helper method for
		/// GetMessageRepresentationFromDest(). Cache is already invalid'd internally,
		/// for convenience when set property is called in the Destination implementation.
		///
		/// com/ibm/mq/jms/MQDestination.fullEncode.
		///
		/// Based upon: com.ibm.mq.jms.MQDestination.fullEncode
		/// </summary>
		internal String FullEncode()
		{
		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "FullEncode");

			// The string is cached until InvalidateCache runs, so ToString and repeated sends
			// reuse it.
			String encodedString = null;

			// See if we have a cached version first
			if (cachedEncodedString_ != null)
			{
				encodedString = cachedEncodedString_;
			}
			else
			{
			    IDictionary destProps = CopyOfProperties;
				encodedString = EncodeMap(destProps);
				cachedEncodedString_ = encodedString;
			}

			if (tc.DebugEnabled)
				Tr.Debug(tc, "FullEncode(): Returning: " + encodedString);


		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "FullEncode");

			return encodedString;
		} //FullEncode


		/// <summary>
		/// Part of the destination encoding interface. Helper method for
		/// GetMessageRepresentationFromDest().
		/// </summary>
		internal byte[] FullEncodeToBytes()
		{
		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "FullEncodeToBytes");

			if (cachedEncodedBytes_ == null)
			{
				// true asks for the full byte form and false for the partial one. Each form is
				// cached separately and rebuilt after InvalidateCache.
				cachedEncodedBytes_ = destEncoder_.GetMessageRepresentationFromDest(this, true);
			}

		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "FullEncodeToBytes");

		    return cachedEncodedBytes_;
		} // FullEncodeToBytes

		/// <summary>
		/// Encode destination property hash into our weird string format - used generally
		/// internally by the underlying Margarine HTTP-like communications.
		/// </summary>
		private String EncodeMap( IDictionary destProps )
		{
		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "EncodeMap()" );

		    // convert XMS properties name in the table to native values
		    destProps = PropertyMapper.XmsToNative(destProps, connType_, PropertyMapper.ObjectType.DestinationURI);

			StringBuilder encodedURI = new StringBuilder("");
			Hashtable destBuiltPropMap = new Hashtable();

			// Run through the values and remove any which match the defaults for this
			// destination type, unless we are doing the full version.
			IEnumerator keys = destProps.Keys.GetEnumerator();
			ArrayList removedKeys = new ArrayList();
			while(keys.MoveNext())
			{
				String key = (String)keys.Current;
				Object value = destProps[key];

				// Ensure strings are encoded correctly
				if (value is String) value = URIDestinationCreator.EscapeValueString((String)value);

				Object defaultValue = destEncoder_.GetDefaultPropertyValue(key);

				// A value equal to the encoder's default for its key is dropped from the URI. A
				// null default matches only a null value; any other default is compared with
				// Equals, so a boxed 4 matches a default boxed 4.
				if ((defaultValue == null && defaultValue==value || defaultValue != null && defaultValue.Equals(value)))
					removedKeys.Add(key);
				else if ( this is Queue && !key.Equals("DEST_NAME") )
					destBuiltPropMap[key] = value;
				else if ( this is Topic && key!="DEST_DISCRIM" && key!="DEST_NAME"
					      && !"Default.Topic.Space".Equals(value) && value!=null )
					destBuiltPropMap[key] = value;
			}

			// Actually do the remove
			int x;
			// Removal is deferred to this loop because the dictionary cannot be changed while its
			// keys are being enumerated.
			for(x = 0; x < removedKeys.Count; x++)
			{
				destProps.Remove(removedKeys[x]);
			}

			IEnumerator dbpKeys = destBuiltPropMap.Keys.GetEnumerator();

			String destinationName = "";
			String topicSpace = "";

			if( this is Queue )
			{
				encodedURI.Append("queue://");

                Object tmp = destProps["DEST_NAME"];
				destProps.Remove("DEST_NAME");
				destinationName = (String)tmp;
				if (destinationName == null) destinationName = "";
				// And we ought to escape the queue name...
				destinationName = URIDestinationCreator.EscapeDestName( destinationName);

				if( destBuiltPropMap.Count > 0)
				{
					encodedURI.Append(destinationName);
					encodedURI.Append("?");
              	}
                else
                {
                    encodedURI.Append(destinationName);
                }
			}
			else if( this is Topic )
			{
				encodedURI.Append("topic://");

				Object tmp = destProps["DEST_DISCRIM"];
				destProps.Remove("DEST_DISCRIM");
				destinationName = (String)tmp;

				Object tmp2 = destProps["DEST_NAME"];
				destProps.Remove("DEST_NAME");
				topicSpace = (String)tmp2;

				if (destinationName == null) destinationName = "";
				if (topicSpace == null) topicSpace = "";

				// And we ought to escape the strings
				destinationName = URIDestinationCreator.EscapeDestName( destinationName);
				topicSpace = URIDestinationCreator.EscapeValueString( topicSpace);

				encodedURI.Append(destinationName);

				if (!"Default.Topic.Space".Equals(topicSpace))
				{
					encodedURI.Append("?topicSpace=");
					encodedURI.Append(topicSpace);

					if(destBuiltPropMap.Count > 0)
					{
						encodedURI.Append("&");
					}
				}
				else if  (destBuiltPropMap.Count > 0)
				{
					encodedURI.Append("?");
				}
			}
			else
            {
			    if (tc.EntryEnabled)
                    Tr.Debug(tc, "Destination in question is neither a JmsQueue of JmsTopic");
            }

            int index = 0;
            while (dbpKeys.MoveNext())
            {
                String key = (String)dbpKeys.Current;
                Object value = destBuiltPropMap[key];

                encodedURI.Append(key);
                encodedURI.Append("=");
                encodedURI.Append(value);

				// Write an & unless we are the last one.
				if (++index < destBuiltPropMap.Count)
					encodedURI.Append("&");
            }

		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "EncodeMap()" );

			// since we know we're dealing with strings we should return these as strings
			// not byte arrays which are a pain to convert back to strings
			return encodedURI.ToString();
		} // EncodeMap

		/// <summary>
		/// Part of the destination encoding interface.
		/// calls encode, which does the real work of the class.
		/// </summary>
		internal String PartialEncode()
		{
		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "PartialEncode()");

			String encodedString = null;

			// See if we have a cached version first
			if ( cachedPartialEncodedString_ != null)
			{
				encodedString = cachedPartialEncodedString_;
			}
			else
			{
				// We need to create from scratch, then save the result.
			    IDictionary destProps = CopyOfProperties;
				// Remove the destination name and discriminator, which are already
				// in the message in the mapped util format.
				destProps.Remove("DEST_NAME");
				destProps.Remove("DEST_DISCRIM");

				// Remove the properties set by UpdateMessageRepresentation, later.
				destProps.Remove("priority");
				destProps.Remove("timeToLive");
				destProps.Remove("forwardRP");
				destProps.Remove("reverseRP");

				encodedString = EncodeMap(destProps);
				cachedPartialEncodedString_ = encodedString;
			}

			if (tc.DebugEnabled)
				Tr.Debug(tc, "PartialEncode(): Returning: " + encodedString);

		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "PartialEncode()");

			return encodedString;
		} // PartialEncode

		/// <summary>
		/// Part of the destination encoding interface. Helper method for
		/// partialEncodeToBytes.
		/// </summary>
		internal byte[] PartialEncodeToBytes()
		{
		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "PartialEncodeToBytes");

			if (cachedPartialEncodedBytes_ == null)
			{
				cachedPartialEncodedBytes_ = destEncoder_.GetMessageRepresentationFromDest(this, false);
			}

		    // Trace "T1" exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "PartialEncodeToBytes");

			return cachedPartialEncodedBytes_;
		} // PartialEncodeToBytes

		/// <summary>
		/// Two destinations are equal when they are of the same type and hold the same properties.
		/// </summary>
		public override bool Equals( Object obj)
		{
			if ( this == obj )
			    return true;

			if ( obj == null )
			    return false;

			// Exact runtime types must match, so a Queue never equals a Topic even with the same
			// properties.
			if( this.GetType() != obj.GetType() )
			    return false;

            Destination that = (Destination) obj;

			// Sharing one table means equality without any comparison of entries.
			if (properties_ == that.properties_)
			    return true;

			// Equal counts plus every key present with an Object.Equals-equal value means equal.
			// The loop stops at the first mismatch.
			if (properties_ != null && (properties_.Count == that.properties_.Count) )
			{
			    IDictionaryEnumerator e = properties_.GetEnumerator();
		        bool result = true;
				while ( e.MoveNext() && (result != false) )
				{
					if( !that.properties_.ContainsKey( e.Key ) ||
						!Object.Equals(that.properties_[e.Key], properties_[e.Key]) )
					{
						result = false;
					}
				}
				return result;
			}

			return false;
		}

		/// <summary>
		/// get Hash code for instances of this type.
		/// </summary>
		public override int GetHashCode()
		{
		    if ( properties_ != null )
		    {
				int hash = 0;
				foreach (DictionaryEntry entry in CopyOfProperties)
				{
					hash += entry.Key.GetHashCode() ^ (entry.Value == null ? 0 : entry.Value.GetHashCode());
				}
				return hash;
			}

			return 0;
		}

		// -----------------------------------------------------
		//JMS Delivery Mode

		/// <summary>
		/// .Net property DeliveryMode - delivery mode of this destination: can be one of DeliveryMode.PERSISTENT or DeliveryMode.NON_PERSISTENT.
		/// </summary>
		public int DeliveryMode
		{
			get
			{
				// Comments: deliveryMode is a JMS only property!
				// This property needed to be changed to work from 'get'.

				Object tmp =  properties_["deliveryMode"];

				if( tmp != null )
                    return (int)tmp;
                else
                    return -2;
			}

			set
			{
			try
			{
                // Trace "T1" entry
			    if (tc.EntryEnabled)
					Tr.Entry(tc, "DeliveryMode.set()");

			    if (tc.DebugEnabled)
					Tr.Debug(tc, "DeliveryMode.set(): value = " + value);

				// On WPM, -1 is taken as "use the default" and stored as -2, the same value the
				// getter reports when nothing is set.
				if (this.connType_ == ConnectionType.WPM && value == -1)
				{
					value = -2;
				}

			    // Only -2 (unset), 1 (non-persistent) and 2 (persistent) are stored. Any other
			    // value throws and leaves the old value in place.
			    if (value == -2 || value == XMSC.DELIVERY_NOT_PERSISTENT || value == XMSC.DELIVERY_PERSISTENT)
			    {
					UpdateProperty("deliveryMode",value);
			    }
			    else
			    {
					throw XMSErrUtil.NewException( typeof(XMSException),
												"INVALID_VALUE_CWSIA0281",
												new Object[] { "DeliveryMode", value },
												null,
												this, tc, null );
			    }
			} // try
			finally
			{
			    if (tc.EntryEnabled)
					Tr.Exit(tc, "DeliveryMode.set()" );
			}
			} // DeliveryMode.set
		} // DeliveryMode

		/// <summary>
		/// invalidates cache after property change
		/// called externally
		/// Note: this must be long, NOT uint - WMQ does not yet support unsigned longs.
		/// </summary>
		public long TimeToLive
		{

			get
			{
				Object tmp =  properties_["timeToLive"];

				if( tmp != null )
					return (long)tmp;
				else
					return -2;
			}

			set
			{
			try
			{
                // Trace "T1" entry
			    if (tc.EntryEnabled)
					Tr.Entry(tc, "TimeToLive.set()");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "TimeToLive.set(): value = " + value);

				// Comments: Always pass value to update property
				// Property update function handles 'never expire' value

				if (value == -2) //never expires value
				{
                    // Storing null rather than -2 makes the getter fall back to -2. A null value
                    // may also match the encoder's default, in which case the key is dropped from
                    // the URI.
                    UpdateProperty("timeToLive", null);
				}
				else if (value >=0 && value <= 9191815209357175807L)	//bounds checking
				{
					UpdateProperty("timeToLive", value);
				}
				else
				{
					throw XMSErrUtil.NewException( typeof(XMSException),
												"INVALID_VALUE_CWSIA0281",
												new Object[] { "TimeToLieve", value },
												null,
												this, tc, null );
				}
			}
			finally
			{
			    if (tc.EntryEnabled)
					Tr.Exit(tc, "TimeToLive.set()" );
			}
			}// TimeToLive.set
		}// TimeToLive

		/// <summary>
		/// The priority of this destination: 0 (the lowest) to 9 (the highest).
		/// </summary>
		public int Priority
		{
			get
			{
				Object tmp = properties_["priority"];

				if( tmp != null )
					return (int)tmp;
				else
					return -2;
			}

			set
			{
			try
			{
		       // Trace "T1" entry
		       if (tc.EntryEnabled)
					Tr.Entry(tc, "Priority.set()");

			   if (tc.DebugEnabled)
					Tr.Debug(tc, "Priority.set(): value = " + value);

			   if (value==-2 || value==-1)
			   {
					// Both -1 and -2 clear the priority, and the getter then reports -2.
					UpdateProperty("priority", null);
			   }
			   else if (value >=0 && value <=9)
			   {
			   		// COMMENTS: Javadoc clearly states 0-9
					UpdateProperty("priority", value);
			   }
			   else
			   {
					throw XMSErrUtil.NewException( typeof(XMSException),
												"INVALID_VALUE_CWSIA0281",
												new Object[] { "priority", value },
												null,
												this, tc, null );
			   }
			}
			finally
			{
			    // Trace "T1" exit
			    if (tc.EntryEnabled)
					Tr.Exit(tc, "Priority.set()" );
			}
			} // Priority.set
		} // Priority

		/// <summary>
		/// Gets the read ahead count
		/// </summary>
		public int ReadAhead
		{
			get
			{
                // Contains is used because the key is only present after the constructor or the
                // setter has stored it on WPM.
                if (properties_.Contains("XMSC_WPM_READ_AHEAD"))
                {
                    return (int)properties_["XMSC_WPM_READ_AHEAD"];
                }
                else
                {
                    return -1; // READ_AHEAD_DEFAULT
                }
			}

			set
			{
			try
			{

				// Comments: This method is only valid for Topics
				// but it's not enforced within the code.

		    // Trace "T1" entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadAhead.set()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ReadAhead.set(): value = " + value);

			// Valid values are 0, 1 or -1
			if ( -1 != value && 1 != value && 0 != value )
			{
               throw XMSErrUtil.NewException( typeof(XMSException),
                                           "INVALID_VALUE_CWSIA0281",
                                           new Object[] { "readAhead", value },
                                           null,
                                           this, tc, null );
			}
            // On other connection types the value is still checked but never stored, so the getter
            // keeps returning -1.
            if (connType_ == ConnectionType.WPM)
            {
				UpdateProperty("XMSC_WPM_READ_AHEAD", value);
		    }
		    }
		    finally
		    {
		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadAhead.set()");
		    }
			} // ReadAhead.set
		} // ReadAhead

		/// <summary>
		/// The forward routing path of this destination.
		/// </summary>
		public String [] ForwardRoutingPath
		{
			get
			{
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "ForwardRoutingPath.get_()");

			StringArrayWrapper wrapper = (StringArrayWrapper) properties_["forwardRP"];
			String [] array = null;

			if( wrapper != null )
			{
				array = wrapper.Array;
			}

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ForwardRoutingPath.get_(): Returning String[]: " + array);

				if (array != null)
				{
					Tr.Debug(tc, "ForwardRoutingPath.get_():     length: " + array.Length);
					for (int i=0; i<array.Length; i++)
					{
						Tr.Debug(tc, "ForwardRoutingPath.get_():     elt["+i+"]: " + array[i]);
					}
				}
			}


		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "ForwardRoutingPath.get_()");

			return array;
			}

			set
			{
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ForwardRoutingPath.set_()");

		    try
		    {
            if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ForwardRoutingPath.set_(): Param: " + value);

				if (value != null)
				{
					Tr.Debug(tc, "ForwardRoutingPath.set_(): size: " + value.Length);

					for (int i=0; i<value.Length; i++)
					{
						Tr.Debug(tc, "ForwardRoutingPath.set_(): elt["+i+"]: " + value[i]);
					}
				}
			}

			// Zero length arrays are ignored
			if (value != null && value.Length==0)
				value = null;

			// No element of the array may be null.

			if (value != null)
			{
				// The whole array is checked before anything is changed. A null element throws and
				// leaves the previous path in place.
				for (int i=0; i<value.Length; i++)
				{
					if (value[i] == null)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "ForwardRoutingPath.set_(): Element " + i + " of the array is null.");

					    throw XMSErrUtil.NewException( typeof(XMSException),
												"INVALID_VALUE_CWSIA0281",
												new Object[] { "value["+i+"]", value },
												null,
												this, tc, null );
					}
				}
			}

			// The caches are cleared before the new path is stored, so no cached encoding or
			// address built from the old path can outlive it.
			InvalidateCache();

			if (value!= null)
            {
				// The wrapper is built with the current DestName. Set the name before the routing
				// path if the wrapper should see it.
				properties_["forwardRP"] = StringArrayWrapper.Create( value, DestName );
			}
            else
            {
				properties_.Remove("forwardRP");
            }
            }
			finally
			{
		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "ForwardRoutingPath.set_()");
            }
			}// ForwardRoutingPath.set_
		}// ForwardRoutingPath

		/// <summary>
		/// Given a connection and an ArrayList containing a forward routing path in
		/// terms of SIDestinationAddress objects, construct an appropriate dest name
		/// and set or clear the forward routing path property as required.
		/// <p>
		/// Note that it may alter/replace the dest name and bus name from those
		/// passed in so that it can be used to create a consumer to the given FRP.
		/// <p>
		/// Used by createQueue and createTemporaryQueue after an FRP ending in
		/// dest='SYSTEM.DLQ.QUEUE'.
		/// </summary>
		public void ConfigureDestinationFromRoutingPath(IList fwdPath)
		{
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ConfigureDestinationFromRoutingPath(IList)");

		    try
		    {
			if (tc.DebugEnabled)
				Tr.Debug(tc, "param: " + fwdPath);

			// The caches are cleared first because both the name and the routing path may change
			// below.
			InvalidateCache();

			if (fwdPath != null && fwdPath.Count > 0)
			{
				// The last element of the path is the final destination. Its name and bus become
				// this destination's name and bus. DestName rejects a null or empty name, so a
				// final element without a name throws here.
				int index = fwdPath.Count - 1;
				ISIDestinationAddress finalDest = (ISIDestinationAddress)fwdPath[index];
				String destName = finalDest.DestinationName;
				DestName = destName;
				String busName = finalDest.BusName;
				BusName = busName;

				// The path is stored only when it has more than one hop. A single element just
				// retargets the name and bus.
				if (fwdPath.Count > 1)
                {
					properties_["forwardRP"] = new StringArrayWrapper(fwdPath);
				}
			}
			else
			{
				properties_.Remove("forwardRP");
			}
			}
			finally
			{
            // Trace "T1" Exit
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ConfigureDestinationFromRoutingPath(IList)");
			}
		}//confiureDestinationFromRoutingPath

		/// <summary>
		/// The reverse routing path of this destination.
		/// </summary>
		public String [] ReverseRoutingPath
		{
			get
			{
            // Trace "T1" Entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "ReverseRoutingPath.get_()");

			StringArrayWrapper wrapper = (StringArrayWrapper) properties_["reverseRP"];
			String [] array = null;

			if( wrapper != null )
			{
				array = wrapper.Array;
			}

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ReverseRoutingPath.get_(): Returning String[]: " + array);

				if( array != null)
				{
					Tr.Debug(tc, "ReverseRoutingPath.get_():     length: " + array.Length);
					for (int i=0; i<array.Length; i++)
					{
						Tr.Debug(tc, "ReverseRoutingPath.get_():     elt["+i+"]: " + array[i]);
					}
				}
			}

		    // Trace "T1" Exit
		    if (tc.EntryEnabled)
				Tr.Exit(tc, "ReverseRoutingPath.get_()");

			return array;
			}

			set
			{
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReverseRoutingPath.set_()");

		    try
		    {
            if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ReverseRoutingPath.set_(): Param: " + value);

				if( value != null)
				{
					Tr.Debug(tc, "ReverseRoutingPath.set_(): size: " + value.Length);

					for (int i=0; i<value.Length; i++)
					{
						Tr.Debug(tc, "ReverseRoutingPath.set_(): elt["+i+"]: " + value[i]);
					}
				}
			}

			// Zero length arrays are ignored
			if (value != null && value.Length==0)
				value = null;

			// No element of the array may be null.

			if (value != null)
			{
				for (int i=0; i<value.Length; i++)
				{
					if (value[i] == null)
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "ReverseRoutingPath.set_(): Element " + i + " of the array is null.");

                        throw XMSErrUtil.NewException( typeof(XMSException),
												"INVALID_VALUE_CWSIA0281",
												new Object[] { "value["+i+"]", value },
												null,
												this, tc, null );
					}
				}
			}

			InvalidateCache();

			if (value != null)
			{
				properties_["reverseRP"] = StringArrayWrapper.Create( value, DestName );
			}
			else
			{
				properties_.Remove("reverseRP");
			}
		    }
			finally
			{
            // Trace "T1" Exit
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReverseRoutingPath.set_()");
		    }
			} // ReverseRoutingPath.set_
		} // ReverseRoutingPath

		/// <summary>
		/// The non-standard inhibit flag of this destination.
		/// </summary>
		public bool _InhibitDestination
		{
			/**
			 * Returns <code>true</code> if this dest has had its inhibit flag set, false otherwise.
			 */
			get // _InhibitDestination.get_
			{
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "_InhibitDestination.get_()");

			bool state = false;

			// Any non-null value counts as inhibited. The setter stores "yes" for true and removes
			// the key for false.
			if( properties_[ "XMSC_WPM_INHIBIT_DESTINATION"] != null)
			{
				state = true;
			}

			if (tc.EntryEnabled)
				Tr.Debug(tc, "_InhibitDestination.get_(): Returning inhibit state: " + state);

			// Trace "T1" Exit
			if (tc.EntryEnabled)
                Tr.Exit(tc, "_InhibitDestination.get_()");

			return state;
			}

			/**
			 * Sets the non-standard property for inhibiting the destination.
			 *
			 * @param state if <code>true</code>, set the property.  If <code>false</code>, clear the property.
			 */
			set // _InhibitDestination.set_
			{
            // Trace "T1" Entry
            if (tc.EntryEnabled)
                Tr.Entry(tc, "_InhibitDestination.set_()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "_InhibitDestination.set_(): inhibit state: " + value);

			if (value)
			{
				// Setting value to true
				properties_["XMSC_WPM_INHIBIT_DESTINATION"] = "yes";
			}
			else
			{
				properties_.Remove("XMSC_WPM_INHIBIT_DESTINATION");
			}

            // Trace "T1" Exit
            if (tc.EntryEnabled)
                Tr.Exit(tc, "_InhibitDestination.set_()");
			} // _InhibitDestination.set_
		} // _InhibitDestination

        // ---------------------------------------------------------------------------
		// Multicast property mess for Destination etc.
		// ---------------------------------------------------------------------------

        // Get the Multicast property for this destination
        public int Multicast
        {
            get
            {
			Object val = properties_["multicast"];
			if (val == null)
			{
				val = -1;
			}

			return (int)val;
            }

            set
            {
			try
			{
		    // Trace "T1" Entry
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "Multicast.set()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Multicast.set(): value = " + value);

			// Validate the value
			if (value != -1 &&
				value != 0 &&
				value != 7 &&
				value != 3 &&
				value != 5)
			{
                throw XMSErrUtil.NewException( typeof(XMSException),
											"INVALID_VALUE_CWSIA0261",
											new Object[] { "Multicast", value },
											null,
											this, tc, null );
			}

			UpdateProperty("multicast", value);
			}
		    finally
		    {
                // Trace "T1" Exit
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Multicast.set()");
			}
		    }
        }// Multicast

		// Access the ProducerSIDestinationAddress, with lazy initialization

		internal virtual ISIDestinationAddress ProducerSIDestinationAddress
		{
			get
			{
		        if (tc.EntryEnabled)
		            Tr.Debug(tc, "ProducerSIDestinationAddress.get_(): Entry");

				// The address is built lazily. It comes from the forward path's producer address
				// when there is one, otherwise from the producer name and bus.
				if( producerDestinationAddress_ == null )
				{
		            if (tc.EntryEnabled)
		                Tr.Debug(tc, "No cached value.");

					StringArrayWrapper wrapper = (StringArrayWrapper) properties_["forwardRP"];
					if( wrapper != null )
					{
		                if (tc.DebugEnabled)
		                    Tr.Debug(tc, "Obtain from the frp data.");

						producerDestinationAddress_ = wrapper.ProducerSIDestAddress;
					}

					if( producerDestinationAddress_ == null )
					{
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Either FRP was empty, or no FRP at all - create from big dest info.");

						producerDestinationAddress_ = Message.DestinationAddressFactory.CreateSIDestinationAddress(
							this.ProducerDestName,
							this.BusName);
					}
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "ProducerSIDestinationAddress.get_()");

				return producerDestinationAddress_;
			}
		}// ProducerSIDestinationAddress

		// Access the ConsumerSIDestinationAddress, with lazy initialization

		internal virtual ISIDestinationAddress ConsumerSIDestinationAddress
		{
			get
			{
		        if (tc.EntryEnabled)
		            Tr.Debug(tc, "ConsumerSIDestinationAddress.get_(): Entry");

				if( consumerDestinationAddress_ == null )
				{
		            if (tc.EntryEnabled)
		                Tr.Debug(tc, "No cached value - create a new one.");

					// For a consumer we only need the BIG destination.
					consumerDestinationAddress_ = Message.DestinationAddressFactory.CreateSIDestinationAddress(
						this.ConsumerDestName,
						this.BusName);
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "ConsumerSIDestinationAddress.get_()");

				return consumerDestinationAddress_;
			}
		}// ConsumerSIDestinationAddress

		// ------------------------------------------------------------------------

        public virtual String BusName
		{
			get
			{
		        if (tc.EntryEnabled)
		            Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

				String val = (String) properties_["busName"];

		        if (tc.EntryEnabled)
		            Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

				return val;
			}

			// Run-time use of this function will invalidate cached encodings.
			set
			{
		        if (tc.EntryEnabled)
		            Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");

				// An empty bus name is stored as null, so "" and null read back the same.
				if ( value != null && value.Equals(""))
				{
					value = null;
				}
				UpdateProperty("busName", value);

		        if (tc.EntryEnabled)
		            Tr.Exit(tc, "ConsumerSIDestinationAddress.set_()");
			}
		}// BusName

		// ------------------------------------------------------------------------



		public virtual int BlockedDestinationCode
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "BlockedDestinationCode.get");
                Object tmp = properties_["blockedDestinationCode"];
                // A missing code reads as 0, which means not blocked.
                int val = (tmp==null)?0:(int)tmp;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "BlockedDestinationCode.get");
                return val;
			}

			set
			{
				if (tc.EntryEnabled)
					Tr.Debug(tc, "BlockedDestinationCode.set: Entry.");

				UpdateProperty("blockedDestinationCode", value);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "BlockedDestinationCode.set");
			}
		}// BlockedDestinationCode

		//
		// Copied from SendDestination - where it was called: checkNotBlocked()
		//
		// Static helper method to throw the appropriate exception if, from examination of the
		// SDO, the destination is blocked.
		// Throws an exception if the destination is blocked.
		//
		public static void CheckBlockedStatus( Destination dest)
		{
			if(tc.EntryEnabled)
				Tr.Debug(tc, "CheckBlockedStatus(): Entry.");

			int blockedVal = dest.BlockedDestinationCode;

			if(tc.DebugEnabled)
				Tr.Debug(tc, "blockedDestinationCode : " + blockedVal);

			//Possible values for the blocked property as defined in SIVIT->DestinationProperties interface
			//See BlockedDestinationInfo.java (route svt from source dependency).
			//Could import/depend on the interface to ste these values but we're the only isos otehr than SIVIT.

			//NOT_BLOCKED 						= 0;
			//INHIBIT_PUT_REASON_DEFAULT 		= 1;
			//INHIBIT_PUT_REASON_RECV_CONN_CLOSE = 2;
			//INHIBIT_PUT_REASON_DELETED	 	= 3;
			//INHIBIT_PUT_REASON_NO_TRM_LOCAL	= 4;
			//INHIBIT_PUT_REASON_QUEUE_IN_DOUBT = 5;

			// error? i.e.the variable is set and is not "NotBlocked".
			if(blockedVal != 0)
			{
				// Code 1 raises the reply-specific message naming the destination. Every other
				// non-zero code raises the generic message carrying the code itself.
				if (blockedVal.Equals(1))   // INHIBIT_PUT_REASON_DEFAULT
				{
					throw (XMSException) XMSErrUtil.NewException( typeof(XMSException),
												"DESTINATION_BLOCKED_PSBREPLY_CWSIA0284",
												new Object[] { dest.ToString() },
												null,
												null);
				}
				else
				{
					throw (XMSException) XMSErrUtil.NewException( typeof(XMSException),
												"DESTINATION_BLOCKED_CWSIA0283",
												new Object[] { blockedVal },
												null,
												null);
				}
			}
			else
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "CheckBlockedStatus()");
			}
		}//checkBlockedStatus

        // --------------------------------------------------
        //
		// IDestination.UpdateProperty
		// Package-private method used within this class and subclasses
        //
		// Update a property value (within the property map).
		// First clears the cached encoding of this destination.
		// --------------------------------------------------

		private void UpdateProperty( String key, Object value)
		{
		try
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "UpdateProperty");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "UpdateProperty ", new Object[] { key, value });

			// COMMENTS: This check may be too stringent. We ought to be per primitive type
			// not necessarily per object. However JmsPrimitive is updating but
			// not derived from object.
			if (properties_[key] != value)
			{
				// The check above compares references, not values. A freshly boxed number
				// therefore always counts as a change and clears every cache. Only the very same
				// string or object instance skips the invalidation.
				InvalidateCache();
				properties_[key] = value;
			}
		}
		finally
		{
			if (tc.EntryEnabled)
				Tr.Exit(tc, "UpdateProperty" );
		}
		}//UpdateProperty

        // --------------------------------------------------
        //
		// IDestination Implementation
        //
        // --------------------------------------------------

        //----------------------------------------------
		//
		// Destination.TypeId
		// Implements IDestination
		//
		// Base class always returns Undefined.
		//
		// ---------------------------------------------

        public virtual DestinationType TypeId
		{
			get
			{
			    // Subclasses override this to report their own type.
			    return DestinationType.Undefined;
			}
			// There is no set property for this read-only value.
		}

        //----------------------------------------------
		//
		// IDisposable.Dispose()
		//
		// Dispose of resources before object is reclaimed.
		//
		// ---------------------------------------------

		public void Dispose()
		{
			Dispose(disposing:true);
		}

		// Dispose() calls Dispose(true).
		/// <summary>
		/// This should be a no-op for a Destination
		/// </summary>
		protected virtual void Dispose( bool disposing)
		{
		// Nothing
		}

		/// <summary>
		/// Return a string representation of this object.
		///
		/// javax/jms/Destination.toString.
		///
		/// Javadoc from: javax.jms.Destination.toString
		/// </summary>
		public override String ToString()
		{
			// This returns the full encoding, so it shares FullEncode's cache and reflects every
			// non-default property.
			return FullEncode();
		}//ToString
	} // Destination

} // namespace
