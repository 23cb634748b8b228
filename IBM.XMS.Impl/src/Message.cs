using System;
using System.Text;
using System.Resources;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Comms;
using IBM.XMS.Admin;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Impl;
using ISet = IBM.XMS.Util.ISet; // need explicit pointer to IBM.XMS.Util.ISet or the C# compiler gets confused by the same iname in the CLR.

namespace IBM.XMS.Impl {
    /// <summary><p>The base message implementation.</p>
    /// <p>IBM extensions to the JMS message class are supported. A few properties
    /// are set locally when they are set or retrieved by end-user code, not 
    /// sent across the MFP infrastructure with the message body. See the
    /// list in the static block below.</p></summary>
    class Message : PropertyContext, IMessage {
        static Message() {
            if( tc.EntryEnabled ) Tr.Entry( tc, "static ctor()" );
            
            // Load the valid IBM properties into the ibmProperties_ hashtable. These are
            // are a specific list of property names with allowed value types.      
            ibmProperties_ = new Hashtable( 21 );

            ibmProperties_[ "JMS_IBM_Format" ]                      = typeof( String );
            ibmProperties_[ "JMS_IBM_MsgType" ]                     = typeof( int );
            ibmProperties_[ "JMS_IBM_Feedback" ]                    = typeof( int );
            ibmProperties_[ "JMS_IBM_PutApplType" ]                 = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_Exception" ]            = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_Expiration" ]           = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_COA" ]                  = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_COD" ]                  = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_PAN" ]                  = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_NAN" ]                  = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_Pass_Msg_ID" ]          = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_Pass_Correl_ID" ]       = typeof( int );
            ibmProperties_[ "JMS_IBM_Report_Discard_Msg" ]          = typeof( int );
            ibmProperties_[ "JMS_IBM_Encoding" ]                    = typeof( int );
            ibmProperties_[ "JMS_IBM_Character_Set" ]               = typeof( String );
            ibmProperties_[ "JMS_IBM_Last_Msg_In_Group" ]           = typeof( bool );
            ibmProperties_[ "JMS_IBM_PutDate" ]                     = typeof( String );
            ibmProperties_[ "JMS_IBM_PutTime" ]                     = typeof( String );
            ibmProperties_[ "JMS_IBM_ExceptionReason" ]             = typeof( int );
            ibmProperties_[ "JMS_IBM_ExceptionTimestamp" ]          = typeof( long );
            ibmProperties_[ "JMS_IBM_ExceptionMessage" ]            = typeof( String );
            ibmProperties_[ "JMS_IBM_ExceptionProblemDestination" ] = typeof( String );
            ibmProperties_[ "JMS_IBM_System_MessageID" ]            = typeof( String );

            // Create a list of property names for properties that will be handled entirely
            // locally (i.e. stored in the XMS layer, not passed through as part of the message)
            localStorePropertyNames_ = new HashSet();
            localStorePropertyNames_.Add( "JMS_IBM_ExceptionReason" );
            localStorePropertyNames_.Add( "JMS_IBM_ExceptionTimestamp" );
            localStorePropertyNames_.Add( "JMS_IBM_ExceptionMessage" );
            localStorePropertyNames_.Add( "JMS_IBM_ExceptionProblemDestination" );
            localStorePropertyNames_.Add( "JMSXDeliveryCount" );
            localStorePropertyNames_.Add( "JMS_IBM_System_MessageID" );

            // Try to obtain the destination address factory, so it's cached
            try { ObtainMFPFactory( ConnectionType.RTT ); } catch(Exception ) {;} // Ignore any exceptions as the XMSException will be thrown later on

            if( tc.EntryEnabled ) Tr.Exit( tc, "static ctor()" );
        } // end static ctor() // 187434.2 - SSW performance improvements

        /// <summary><p>Internal method to obtain a message factory for the required connection 
        /// type</p>
        /// <p>Also obtains destination encoding utility for the right type of Connection
        /// for performance reasons.</p>
        /// </summary>
	    /// <param name="connectionType">The connection type Direct, Queue manager, or Wpm</param>
        private static void ObtainMFPFactory( ConnectionType connectionType ) {
            try {
                switch( connectionType ) { // Instantiation errors will cause constructor to throw           
                    case ConnectionType.WPM :
                        if( wpmJmsMsgFactory_ == null ) {
                            if( tc.DebugEnabled ) Tr.Debug( tc, "ObtainMFPFactory: Retrieving reference to WPM MFP factory." );
                            wpmJmsMsgFactory_ = JsJmsMessageFactory.GetInstance( ConnectionType.WPM );
                        }
                        if( wpmEncodingUtils_ == null ) {
                            wpmEncodingUtils_ = ((XMSFactoryFactoryImpl)XMSFactoryFactoryImpl.GetInstance( ConnectionType.WPM )).DestEncodingUtils;
                        }
                        break;
                    case ConnectionType.WMQI   :
                        if( wmqiJmsMsgFactory_ == null ) {
                            if( tc.DebugEnabled ) Tr.Debug( tc, "ObtainMFPFactory: Retrieving reference to WMQI MFP factory." );
                            wmqiJmsMsgFactory_ = JsJmsMessageFactory.GetInstance( ConnectionType.WMQI );
                        }
                        if( wmqiEncodingUtils_ == null ) {
                            wmqiEncodingUtils_ = ((XMSFactoryFactoryImpl)XMSFactoryFactoryImpl.GetInstance( ConnectionType.WMQI )).DestEncodingUtils;
                        }
                        break;
                }
                if( destAddressFactory_ == null ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "ObtainMFPFactory: Retrieving reference to DestinationAddress factory." );
                    destAddressFactory_ = SIDestinationAddressFactory.Instance; 
                }
            } catch( Exception e ) {
                throw XMSErrUtil.NewException( 
                    typeof( XMSException ),
                    "INITIALIZATION_ERROR_CWSIA0002",
                    new Object[]{ e },
                    e, // inner
                    null, // context
                    tc,
					"XMS_IMPL_34" );
            }
        } // end ObtainMFPFactory() // 187434.2 SSW - Improve performance of message creation
        
        /// <summary>internal method to return the right JmsMessageFactory instance for the
        /// given connection type.</summary>
        /// <seealso cref="IBM.XMS.ConnectionType"/>
        /// <seealso cref="IBM.XMS.Formats.MFP.JsJmsMessageFactory"/>
        /// <param name="connType">The connection type Direct, Queue manager, or Wpm</param>
        /// <returns>The right type of JmsMessageFactory for the connection type
        ///     or null if there isn't one.</returns>  
        protected static JsJmsMessageFactory GetJmsMessageFactory( ConnectionType connType ) {
            ObtainMFPFactory( connType );

            // Connection types other than WPM and MQ get null, and InstantiateMessage would then
            // fail on the null factory.
            if( connType == ConnectionType.WPM ) return wpmJmsMsgFactory_;
            else if( connType == ConnectionType.WMQI ) return wmqiJmsMsgFactory_;
            else return null;
        } // end GetJmsMessageFactory()

        internal static SIDestinationAddressFactory DestinationAddressFactory {        
            get { return destAddressFactory_; } 
        } // end SIDestinationAddressFactory

        /// <summary>Constructor. Instantiate but have to set the body afterwards.</summary>
        /// <param name="connType">The connection type Direct, Queue manager, or Wpm</param>
        public Message( ConnectionType connType ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "ctor() " );
            
            // 187434.2 - Obtain the Factory outside the try..catch so errors can be thrown early
            ObtainMFPFactory( connType );
            connectionType_ = connType;

            // Instantiate the message. Name it newMsg to avoid confusion in the following code
            IJsJmsMessage newMsg = null;
            try {
                newMsg = InstantiateMessage( connType );
            } catch( Exception e ) {
                if( tc.DebugEnabled )
                    Tr.Debug( tc, "ctor(): Exception caught instantiating new message object " + e.ToString() );

                throw XMSErrUtil.NewException( 
                    typeof( XMSException ),
                    "MSG_CREATE_FAILED_CWSIA0111",
                    null,
                    e, // inner
                    this, // context
                    tc,
					"XMS_IMPL_35" );
            }

            MsgReference = newMsg;
                        
            if( tc.EntryEnabled ) Tr.Exit( tc, "ctor() " );            
        } // end ctor() 

        /// <summary>Constructor for wrapping inbound JS messages. Can only be called
        /// by subclasses as an initial call from beneath</summary>
        /// <param name="newMsg">The message to handle.</param>
        /// <param name="newSess">The session that is consuming the inbound message</param>
        internal Message( IJsJmsMessage newMsg, Session newSess ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "ctor(JsJmsMessage,Session)" );
            
            MsgReference = newMsg;
            session_     = newSess;

            messageClass_ = "XMS_MESSAGE_TYPE_BASE";

            if( newSess != null ) {
                // sessionSyncLock_ is only set when a session is given; Acknowledge reaches it
                // only after checking session_ is non-null.
                sessionSyncLock_ = newSess.SessionSyncLock;
                connectionType_ = ((Connection)newSess.Connection).ConnType;
            } else {
                // Without a session the connection type is inferred from the wrapped message's
                // namespace: SIB types mean WPM, anything else MQ.
                connectionType_ = newMsg.GetType().FullName.StartsWith( "IBM.XMS.Formats.MFP.SIB" ) ? ConnectionType.WPM : ConnectionType.WMQI;
            }

            ObtainMFPFactory( connectionType_ );
        
            if( tc.EntryEnabled ) Tr.Exit( tc, "ctor(JsJmsMessage,Session)" );
        } // end Message() ctor

        /// <summary>Constructor for wrapping user-generated IMessages </summary>
        /// <param name="msg">The message to handle.</param>
        internal Message( IMessage msg ) : this( ((Message)msg).ConnectionType ) { // chain construct to plain instantiate to set up message type
            if( tc.EntryEnabled ) Tr.Entry( tc, "ctor(IMessage)" );
 
            try {
                // For the JMS headers, copy to to this.
                JMSCorrelationID = msg.JMSCorrelationID;
                JMSReplyTo       = msg.JMSReplyTo;
                JMSType          = msg.JMSType;

                // Get the properties from the message and set in this
                // Note: may end up throwing some exceptions part through but not going back the changes
                IEnumerator propNames = msg.PropertyNames;
                while( propNames.MoveNext() ) {
                    string name = (string)propNames.Current;
                    object val  = msg.GetObjectProperty( name );
                    try {
                        // Properties that fail validation on copy, such as read-only JMS_IBM
                        // names, are skipped silently, so the copy can be partial.
                        SetObjectProperty( name, val );
                    } catch( Exception ) {;} // ignore exceptions
				} // end while  
            } finally {
                if( tc.EntryEnabled ) Tr.Exit( tc, "ctor(IMessage)" );
            } // end finally
        } // end ctor()

        ////////////////////////////////////////////////////////////////////////////
        // Internal / protected methods
        ////////////////////////////////////////////////////////////////////////////
        protected void SetDestReference( IDestination d ) /* setter for internal use only... dest_ is public as per JMS, but JMS doesn't require a set method */ {
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetDestReference()" );
            dest_ = d;
            if( tc.EntryEnabled ) Tr.Exit( tc, "SetDestReference()" );
        } // end SetDestReference()

        internal override bool IsMessageProperty {
            get { return true; }
        }

        internal ConnectionType ConnectionType {
            get { return connectionType_; }
        }

        /// <summary>Builds a readable summary of the headers and properties of the message.
        /// The result is cached until the message is changed.</summary>
        public override String ToString() {
            if( cachedToString_ == null ) {
                try {
                    // Mark as in progress so that re-entrant calls return straight away
                    cachedToString_ = "TO_STRING_IN_PROGRESS";
                    StringBuilder sb = new StringBuilder();
                    sb.Append( "\n  Message class: " + messageClass_ );
                    sb.Append( "\n  Type:          " + JMSType );
                    sb.Append( "\n  DeliveryMode:  " + JMSDeliveryMode );
                    sb.Append( "\n  Expiration:    " + JMSExpiration );
                    sb.Append( "\n  Priority:      " + JMSPriority );
                    sb.Append( "\n  MessageID:     " + JMSMessageID );
                    sb.Append( "\n  Timestamp:     " + JMSTimestamp );
                    sb.Append( "\n  CorrelationID: " + JMSCorrelationID );

                    sb.Append( "\n  Destination:   " );
                    try {
                        sb.Append( JMSDestination );
                    } catch( Exception e ) {
                        if( tc.EntryEnabled ) Tr.Debug( tc, "Caught exception: " + e );
                        sb.Append( "<ERROR>" );
                    }

                    sb.Append( "\n  ReplyTo:       " );
                    try {
                        sb.Append( JMSReplyTo );
                    } catch( Exception e ) {
                        if( tc.EntryEnabled ) Tr.Debug( tc, "Caught exception: " + e );
                        sb.Append( "<ERROR>" );
                    }

                    sb.Append( "\n  Redelivered:   " + JMSRedelivered );

                    // JMSX properties first, then JMS_IBM properties, then all others
                    IEnumerator propNames = PropertyNames;
                    while( propNames.MoveNext() ) {
                        String jmsxName = (String)propNames.Current;
                        if( jmsxName.StartsWith( "JMSX" ) )
                            sb.Append( "\n  " + jmsxName + ": " + GetObjectProperty( jmsxName ) );
                    }
                    // The enumerator is rewound twice so the output lists JMSX names, then JMS_IBM
                    // names, then the rest.
                    propNames.Reset();
                    while( propNames.MoveNext() ) {
                        String ibmName = (String)propNames.Current;
                        if( ibmName.StartsWith( "JMS_IBM" ) )
                            sb.Append( "\n  " + ibmName + ": " + GetObjectProperty( ibmName ) );
                    }
                    propNames.Reset();
                    while( propNames.MoveNext() ) {
                        String userName = (String)propNames.Current;
                        if( !userName.StartsWith( "JMSX" ) && !userName.StartsWith( "JMS_IBM" ) )
                            sb.Append( "\n  " + userName + ": " + GetObjectProperty( userName ) );
                    }

                    cachedToString_ = sb.ToString();
                } catch( XMSException ) {
                } // end catch
            } // end if not cached
            return cachedToString_;
        } // end ToString()

        ////////////////////////////////////////////////////////////////////////////
        // IMessage methods
        ////////////////////////////////////////////////////////////////////////////

        /// <summary>Attempts to retreive the given property value and 
        /// returns it as a byte.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetByteProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a byte.</returns>
        public override byte GetByteProperty( String name ) {
            if( tc.EntryEnabled )	Tr.Entry( tc, "GetByteProperty()" );
            if( tc.DebugEnabled )   Tr.Debug( tc, "GetByteProperty(): Name = " + name );

            try {
	            // Get/parse object as byte
    	        byte ret = ParseByte( GetObjByName( name ), name );
	        
	            if( tc.DebugEnabled ) Tr.Debug( tc, "GetByteProperty(): Returning byte : " + ret );
                return ret;
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetByteProperty()"  ); }
        } // end GetByteProperty()

        /// <summary>Sets the given named value as a byte.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetByteProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetByteProperty( String name, byte value ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "SetByteProperty()" );
            if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetByteProperty(): name = " + name );
		        Tr.Debug( tc, "SetByteProperty(): value = " + value );
		    } // end if debug

            try {
                CheckPropertiesWriteable( "SetByteProperty" );
                CheckPropName( name, "SetByteProperty" );

                msg_.SetNonNullProperty( name, value );
                cachedToString_ = null;

    	    } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetByteProperty()" );	} // end finally
        } // end SetByteProperty()

        /// <summary>Attempts to retreive the given named property
        /// as a char value.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetCharProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a char.</returns>
        public override char GetCharProperty( String name ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "GetCharProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetCharProperty(): Name = " + name );
	        
            if( tc.EntryEnabled )	Tr.Exit( tc, "GetCharProperty()" );

            // XMS char is unsigned 2-byte value. MFP doesn't support this. Throw exception
            throw XMSErrUtil.NewException( 
                typeof( MessageFormatException ),
                "INVALID_OBJECT_TYPE_CWSIA0102",
                new Object[] { "Char", name },
                null, // inner
                this, // context
                tc,
				null );                                
        } // end GetCharProperty()

        /// <summary>Sets the given named value as a char.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetCharProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetCharProperty( String name, char value ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "SetCharProperty()" );

		    if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetCharProperty(): name = " + name );
		        Tr.Debug( tc, "SetCharProperty(): value = " + value );
		    } // end if debug

            // XMS char is unsigned 2-byte value. MFP doesn't support this. Throw exception
            try {
                throw XMSErrUtil.NewException( 
                    typeof( MessageFormatException ),
                    "INVALID_OBJECT_TYPE_CWSIA0102",
                    new Object[] { "Char", name },
                    null, // inner
                    this, // context
                    tc,
				    null );
            } finally {
                if( tc.EntryEnabled )	Tr.Exit( tc, "SetCharProperty()" );
            } // end if finally
        } // end SetCharProperty()   

        /// <summary>Attempts to retreive the given named property
        /// as a double value.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetDoubleProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a double.</returns>
        public override double GetDoubleProperty( String name ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "GetDoubleProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetDoubleProperty(): Name = " + name );

            try {
                // Get the object from the map and cast to be a double
                double ret = 0;
                ret = ParseDouble( GetObjByName( name ), name );

                return ret;
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetDoubleProperty()" ); }
        } // end GetDoubleProperty()

        /// <summary>Sets the given named value as a double.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetDoubleProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetDoubleProperty( string name, double value ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "SetDoubleProperty()" );
		    if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetDoubleProperty(): name = " + name );
		        Tr.Debug( tc, "SetDoubleProperty(): value = " + value );
            } // end if debug
		    try {
                CheckPropertiesWriteable( "SetDoubleProperty" );
                CheckPropName( name, "SetDoubleProperty" );

                msg_.SetNonNullProperty( name, value );
                cachedToString_ = null;
                
    	    } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetDoubleProperty()" ); } // end finally
        } // end SetDoubleProperty()

        /// <summary>Attempts to retreive the given named property
        /// as an int value.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetIntProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as an int.</returns>
        public override int GetIntProperty( String name ) {
            try {
                if( tc.EntryEnabled ) Tr.Entry( tc, "GetIntProperty()" );
                if( tc.DebugEnabled ) Tr.Debug( tc, "GetIntProperty(): Name = " + name );

                // Get/parse object as integer
                return ParseInt32( GetObjByName( name ), name );
            } finally { if( tc.EntryEnabled )   Tr.Exit( tc, "GetIntProperty()" ); }
        } // end GetIntProperty()

        /// <summary>Sets the given named value as an int.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetIntProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetIntProperty( String name, int value ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetIntProperty()" );
		    if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetIntProperty(): name = " + name );
		        Tr.Debug( tc, "SetIntProperty(): value = " + value );
		    } // end if debug

            try {
                CheckPropertiesWriteable( "SetIntProperty" );
                CheckPropName( name, "SetIntProperty" );

                // Special case for charset. If encoding is set, set it as a string
                if( name != null && name.Equals( "JMS_IBM_Character_Set" ) ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "SetIntProperty(): Special case for charset, setting as string." );
                    // This goes through SetStringProperty, which runs its own writeable and name
                    // checks before storing.
                    SetStringProperty( name, Convert.ToString( value ) );
                } else if( localStorePropertyNames_.Contains( name ) ) {
                    if( locallyStoredPropertyValues_ == null )
                        locallyStoredPropertyValues_ = new Hashtable();
                    locallyStoredPropertyValues_[ name ] = value;
                } else {
                    if( name.StartsWith( "JMS_IBM" ) ) {
                        // Report and feedback options are written twice: once translated into the
                        // report fields, and once as the raw int so it can be read back unchanged.
                        if( name.StartsWith( "JMS_IBM_Report" ) || name.StartsWith( "JMS_IBM_Feedback" ) ) {
                            ReportMessageConverter.SetIntegerReportOption( name, value, msg_ );
                            msg_.SetNonNullProperty( name, value ); // in addition set the actual property value to the enum value
                        } else {
                            msg_.SetNonNullProperty( name, value );
                        }
                    } else  {
                        msg_.SetNonNullProperty( name, value );
                    }
                }
                cachedToString_ = null;

            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetIntProperty()"   ); }
        } // end SetIntProperty()

        /// <summary>Attempts to retreive the given named property
        /// as a boolean value.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetBooleanProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a boolean.</returns>
        public override bool GetBooleanProperty( String name ) {

            if( tc.EntryEnabled ) Tr.Entry( tc, "GetBooleanProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetBooleanProperty(): Name = " + name );

            // Get object from map & cast to be a Boolean
		    Object obj = GetObjByName( name );
            
            try {
                return ParseBoolean( obj, name );
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetBooleanProperty()" ); }
        } // end GetBooleanProperty()

        /// <summary>Sets the given named value as a boolean.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetBooleanProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetBooleanProperty( string name, bool value ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "SetBooleanProperty()" );
            if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetBooleanProperty(): name = " + name );
		        Tr.Debug( tc, "SetBooleanProperty(): value = " + value );
	        }

		    try {
                CheckPropertiesWriteable( "SetBooleanProperty" );
                CheckPropName( name, "SetBooleanProperty" );
                
                msg_.SetNonNullProperty( name, value );
                cachedToString_ = null;
             } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetBooleanProperty()" );  }
        } // end SetBooleanProperty()

        /// <summary>Retrieves the given named property and returns the object value
        /// that it currently holds.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetObjectProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The property that is currently set. Returns null if the property is 
        /// currently not set.</returns>
        public override Object GetObjectProperty( string name ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "GetObjectProperty()"  );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetObjectProperty(): Name = " + name );

            Object ret = GetObjByName( name );

            if( tc.DebugEnabled ) Tr.Debug( tc, "GetObjectProperty(): Obj = " + ret );
            if( tc.EntryEnabled ) Tr.Exit( tc, "GetObjectProperty()" ); 
		    return ret;
        } // end GetObjectProperty()

        /// <summary>Sets the given named value as an JavaObject.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetObjectProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetObjectProperty( string name, object value ) { 
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetObjectProperty()"   );
		    if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetObjectProperty(): name = " + name );
		        Tr.Debug( tc, "SetObjectProperty(): value = " + value );
		    } // end if debug

            try {
            	CheckPropertiesWriteable( "SetObjectProperty" );
                CheckPropName( name, value, "SetObjectProperty" );
            
                // Call down to message. Allowable parameters are defined in spec
                bool throwException = true;
                if( value != null ) {
                    TypeCode code = Type.GetTypeCode( value.GetType() );
                    switch( code ) {
                        case TypeCode.Boolean :
                        case TypeCode.Byte    : 
                        case TypeCode.Int16   : 
                        case TypeCode.Int32   :
                        case TypeCode.Int64   :
                        case TypeCode.Single  :
                        case TypeCode.Double  : 
                        case TypeCode.String  : 
                            // Primitive and string values pass to msg_ or the local store,
                            // bypassing the report handling of the typed setters.
                            if( name == "JMSXAppID" ) {
                                msg_.JmsXAppId = value.ToString();
                            } else if( "JMSXUserID" == name ) {
                                msg_.ApiUserId = value.ToString();
                            } else {
                                SetObjByName( name, value );
                            }
                            cachedToString_ = null;
                            throwException = false;
                            break;
                        // Any other object type, including a boxed char, decimal or DateTime,
                        // leaves throwException set and is rejected below.
                        case TypeCode.Object  :
                            // Arbitrary-precision numeric types are also accepted
                            if( value is BigInteger || value is BigDecimalHolder ) {
                                // These arbitrary-precision values also go through SetObjByName,
                                // so they can land in the local store.
                                SetObjByName( name, value );
                                throwException = false;
                            }
                            break;
                    } // end switch
                } // end if

                // A null value always ends here and raises MessageFormatException with a null type
                // name.
                if( throwException ) {
                    String type = null;
                    if( value != null ) type = value.GetType().FullName;
                    throw XMSErrUtil.NewException(
                        typeof( MessageFormatException ),
                        "INVALID_OBJECT_TYPE_CWSIA0102",
                        new Object[] { type, name },
                        null, // inner
                        this, // context
                        tc,
					    null );
                }

	        } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetObjectProperty()" );  }
        } // end SetObjectProperty()

        /// <summary>Attempts to retrieve the given named property value as
        /// a byte array.</summary>
        /// <param name="name">Name of the property to retrieve</param>
        /// <returns>The retrieved value</returns>
        public override byte[] GetBytesProperty( String name ) { 
            if( tc.EntryEnabled ) Tr.Entry( tc, "GetBytesProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetBytesProperty(): Name = " + name );

            if( tc.EntryEnabled ) Tr.Exit( tc, "GetBytesProperty()" );
            
            // XMS byte[] is not a currently defined JMS property type. Throw exception
            throw XMSErrUtil.NewException( 
                typeof( MessageFormatException ),
                "INVALID_OBJECT_TYPE_CWSIA0102",
                new Object[] { "byte[]", name },
                null, // inner
                this, // context
                tc,
                null );
        } // end GetBytesProperty()
        
        /// <summary>Stores the given byte array with the given name.</summary>
        /// <param name="name">Name of the property to set</param>
        /// <param name="value">Value to set</param>
        public override void SetBytesProperty( String name, byte[] value ) {  
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetBytesProperty()" );
            if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetBytesProperty(): name = " + name );
		        Tr.Debug( tc, "SetBytesProperty(): value = " + value );
	        } // end if debug

            try {
                // XMS byte[] is not a currently defined JMS property type. Throw exception
                throw XMSErrUtil.NewException( 
                    typeof( MessageFormatException ),
                    "INVALID_OBJECT_TYPE_CWSIA0102",
                    new Object[] { "byte[]", name },
                    null, // inner
                    this, // context
                    tc,
                    null );
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetBytesProperty()" );  }
        } // end SetBytesProperty()

        /// <summary>Attempts to retrieve the given named property as
        /// a string.</summary>
        /// <param name="name">Name of the property to retrieve</param>
        /// <returns>The retrieved value</returns>
        public override String GetStringProperty( String name ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "GetStringProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetStringProperty(): Name = " + name );
            
            // Get the object from the message and cast to a String
            try {
                String val = ParseString( GetObjByName( name ), name );
                if( tc.DebugEnabled ) Tr.Debug( tc, "GetStringProperty(): val = " + val );
                return val;
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetStringProperty()"  );   }
        } // end GetStringProperty()

        /// <summary>Stores the given String with the given name.</summary>
        /// <param name="name">Name of the property to set</param>
        /// <param name="value">Value to set</param>
        public override void SetStringProperty( String name, String value ) {   
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetStringProperty()" );
            if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetStringProperty(): name = " + name );
		        Tr.Debug( tc, "SetStringProperty(): value = " + value );
	        } // end if debug

            try {
                CheckPropertiesWriteable( "SetStringProperty" );
                CheckPropName( name, value, "SetStringProperty" );
                // JMSXAppID and JMSXUserID map onto dedicated header fields, not into the general
                // property map.
                if( name == "JMSXAppID" ) {
                    msg_.JmsXAppId = value;
                } else if( "JMSXUserID" == name ) {      
                    // 187434.2 - replaced the set of JmsXUserId w/setApiUserId
                    msg_.ApiUserId = value;
                } else if( localStorePropertyNames_.Contains( name ) ) {
                    if( locallyStoredPropertyValues_ == null )
                        locallyStoredPropertyValues_ = new Hashtable();
                    locallyStoredPropertyValues_[ name ] = value;
                } else {
                    // Finally, set the property in the message
                    msg_.SetObjectProperty( name, value );
                }             
                cachedToString_ = null;
	        } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetStringProperty()" );  }
        } // end SetStringProperty()

        /// <summary>Attempts to retreive the given named property
        /// as a short value.</summary>
        public override short GetShortProperty( String name ) {

            if( tc.EntryEnabled ) Tr.Entry( tc, "GetShortProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetShortProperty(): Name = " + name );
            
            try {            
                Object obj = GetObjByName( name );

                try {
                    
                    short val = ParseInt16( obj, name );
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetShortProperty(): Returns short : " + val );
                    return val;

                } catch( XMSException jmse ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetShortProperty(): Exception while parsing object: " + jmse.ToString() );
                    throw jmse;
                }

            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetShortProperty()" ); }
        } // end GetShortProperty()

        /// <summary>Sets the given named value as an short.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetShortProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetShortProperty( string name, short value ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetShortProperty()" );
    		if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetShortProperty(): name = " + name );
		        Tr.Debug( tc, "SetShortProperty(): value = " + value );
		    } // end if debug

		    try {
                CheckPropertiesWriteable( "SetShortProperty" );
                CheckPropName( name, "SetShortProperty" );

                msg_.SetNonNullProperty( name, value );
                cachedToString_ = null;
           } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetShortProperty()" ); }
        } // end SetShortProperty()

        /// <summary>Attempts to retreive the given named property
        /// as a float value.</summary>
        //
        /// <seealso cref="IBM.XMS.IPropertyContext#GetFloatProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a float.</returns>
        public override float GetFloatProperty( string name ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "GetFloatProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetFloatProperty(): Name = " + name );

            try {
                Object obj = GetObjByName( name );

                try {
                    float val = ParseSingle( obj, name );
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetFloatProperty(): Returns float : " + val );
                    return val;

                } catch( XMSException jmse ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetFloatProperty(): Exception while parsing object: " + jmse.ToString() );
                    throw jmse;
                }
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetFloatProperty()" ); }
        } // end GetFloatProperty()

        /// <summary>Sets the given named value as an float.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetFloatProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetFloatProperty( string name, float value ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetFloatProperty()" );
    		if( tc.DebugEnabled ) {
                Tr.Debug( tc, "SetFloatProperty(): name = " + name );
		        Tr.Debug( tc, "SetFloatProperty(): value = " + value );
		    } // end if debug

		    try {
                CheckPropertiesWriteable( "SetFloatProperty" );
                CheckPropName( name, "SetFloatProperty" );

                msg_.SetNonNullProperty( name, value );
                cachedToString_ = null;
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetFloatProperty()" );   }
        } // end SetFloatProperty()

        /// <summary>Attempts to retreive the given named property
        /// as a long value.</summary>
        ///
        /// <seealso cref="IBM.XMS.IPropertyContext#GetLongProperty"/>
        /// <param name="name">Name of the property to obtain the value of.</param>
        /// <returns>The retrieved property value as a long.</returns>
        public override long GetLongProperty( string name ) {

            if( tc.EntryEnabled ) Tr.Entry( tc, "GetLongProperty()" );
            if( tc.DebugEnabled ) Tr.Debug( tc, "GetLongProperty(): Name = " + name );

            try {
                Object obj = GetObjByName( name );

                try {
                    long val = ParseInt64( obj, name );
                    
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetLongProperty(): Returns long : " + val );
                    return val;

                } catch( XMSException jmse ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "GetLongProperty(): Exception while parsing object: " + jmse.ToString() );
                    throw jmse;
                }
            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "GetLongProperty()" ); }
        } // end GetLongProperty()

        /// <summary>Sets the given named value as an long.</summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#SetLongProperty"/>
        /// <param name="name">Name of the property to set.</param>
        /// <param name="value">Value to set.</param>
        public override void SetLongProperty( string name, long value ) {
            if( tc.EntryEnabled )   Tr.Entry( tc, "SetLongProperty()" );
            if( tc.DebugEnabled )   {
                Tr.Debug( tc, "SetLongProperty(): name = " + name );
		        Tr.Debug( tc, "SetLongProperty(): value = " + value );
		    } // end if debug

            try {
                CheckPropertiesWriteable( "SetLongProperty" );
                CheckPropName( name, "SetLongProperty" );

                // JMS_IBM_ExceptionTimestamp is declared as long, so this is the only typed setter
                // that can store it locally.
                if( localStorePropertyNames_.Contains( name ) ) {
                    if( locallyStoredPropertyValues_ == null )
                        locallyStoredPropertyValues_ = new Hashtable();
                    locallyStoredPropertyValues_[ name ] = value;
                } else {
                    msg_.SetNonNullProperty( name, value );
                }
                cachedToString_ = null;

            } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "SetLongProperty()" );  }
        } // end SetLongProperty()

        /// <summary> This method acknowledges a message which <em>has</em> been
        /// received from a <tt>MessageConsumer</tt> on behalf of its session.</summary>
        /// <remarks>This method does not apply to messages which are sent or
        /// received by a producer or consumer object on a <tt>Session.AUTO_ACKNOWLEDGE</tt>
        /// session - in such cases this method has no effect. 
        /// It does not apply to messages received from a Browser.</remarks>
        /// 
        /// <seealso cref="IBM.XMS.IMessage#Acknowledge"/>
        public void Acknowledge() {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "Acknowledge()" );
		    
		    try {
                // Check that the message was consumed, and therefore belongs to a session
                if( session_ == null ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "Acknowledge(): Invalid for unconsumed message." );

			        throw XMSErrUtil.NewException( 
                        typeof( IllegalStateException ),
                        "INVALID_FOR_UNCONSUMED_MSG_CWSIA0110",
                        new Object[] { "Acknowledge" },
                        null, // inner
                        this, // context
                        tc,
					    null );
		        } // end if

                // Check session is valid for use
                session_.CheckNotClosed();
                session_.CheckSynchronousUsage( "Acknowledge" );
                
                // Only do the work if the acknowledge mode is CLIENT_ACKNOWLEDGE or DUPS_OK_ACKNOWLEDGE
                AcknowledgeMode ackMode = session_.AcknowledgeMode;
			    // AUTO_ACKNOWLEDGE and transacted sessions skip this, so Acknowledge has no effect
			    // for them.
			    if( ackMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE || ackMode == AcknowledgeMode.DUPS_OK_ACKNOWLEDGE ) {
                    // Syncronize to session performed, but not transactions etc. in the
                    // knowledge that the pool won't handle app. and transaction level interleaving.
                    lock( sessionSyncLock_ ) {
                        // Acknowledging commits the session's whole unit of work, not just this
                        // message.
                        session_.CommitTransaction();						
					} // end lock
				} // end if
			} finally { if( tc.EntryEnabled ) Tr.Exit( tc, "Acknowledge()" ); }
	    } // end Acknowledge() 

        /// <summary> Clears out the message body. Clearing a message's body does
        /// not clear its header values or property entries.</summary>
        /// <remarks><p>If this message body was read-only, this call leaves
        /// it in write-only mode.</p>
        /// <p>If this message body was un-readable, this call leaves it
        /// in write-only mode.</p>
        /// <p>If this message body was write-only, this call leaves it
        /// in write-only mode.</p></remarks>
        public virtual void ClearBody() {
            if( tc.EntryEnabled ) Tr.Entry( tc, "ClearBody()" );
            msg_.ClearBody();
            // Clearing the body always leaves it writeable, whatever state it was in.
            bodyReadOnly_ = false;
            cachedToString_ = null; 
            if( tc.EntryEnabled ) Tr.Exit( tc, "ClearBody()" );
	    } // end ClearBody()

        /// <summary><p> This method indicates whether a property value exists.</p>
        /// <p>It can be used to check the existance of both system and local property values.</p></summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#PropertyExists"/>
        /// <param name="name">Name of the property to check the existance of.</param>
        /// <returns>True if there is a value with that name; False otherwise.</returns>
        public override bool PropertyExists( string name ) {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "PropertyExists()" );
		    
		    // Check our List for the given name and return the result
            bool jmsExists = msg_.PropertyExists( name );

            // return true if PropertyExists in local properties map or system properties map
            bool exists = jmsExists || ( locallyStoredPropertyValues_ != null && locallyStoredPropertyValues_.ContainsKey( name ) );

            // Allow JMSXUserID as a possible property name, although Gets always return null, unless set
            if( name.Equals( "JMSXUserID" ) && msg_.ApiUserId != null )
                exists = true;

            if( tc.DebugEnabled ) Tr.Debug( tc, "PropertyExists(): Property " + name + "exists = " + exists);
            if( tc.EntryEnabled ) Tr.Exit( tc, "PropertyExists()" );
            return exists;
	    } // end PropertyExists

        /// <summary><p>This method returns an IEnumerator
        /// the names of all the properties.</p> 
        /// <p>This includes the Property* and JMS* API properties as well as the
        /// standard MFP system properties.</p></summary>
        /// 
        /// <seealso cref="IBM.XMS.IPropertyContext#Properties"/>
        public IEnumerator PropertyNames {
            get { 
    		    if( tc.EntryEnabled ) Tr.Entry( tc, "PropertyNames.get()" );
                ISet coll = msg_.PropertyNameSet;
                // Local property names are merged in so callers see the ones never sent with the
                // message; a name in both sets appears once.
                if( locallyStoredPropertyValues_ != null ) 
                    coll.AddAll( locallyStoredPropertyValues_.Keys ); // at this point the Set should have been already re-instantiated by the msg_.PropertyName() call above
                if( tc.EntryEnabled ) Tr.Exit( tc, "PropertyNames.get()" );
		        return coll.GetEnumerator();
            }
        } // end PropertyNames()

        /// <summary> This method clears all API properties of the message.</summary>
        public void ClearProperties() {
            if( tc.EntryEnabled ) Tr.Entry( tc, "ClearProperties()" );

            msg_.ClearProperties();
            propertiesReadOnly_ = false;
            cachedToString_ = null;
            // The cached message ID override is kept here; ClearLocalProperties clears it as well.
            if( locallyStoredPropertyValues_ != null ) locallyStoredPropertyValues_.Clear();

            if( tc.EntryEnabled ) Tr.Exit( tc, "ClearProperties()" );
        } // end ClearProperties()

        /// <summary> Obtains the timestamp value of the message.</summary>
        public long JMSTimestamp {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSTimestamp.get()"  );
                long time = 0;
                try { 
                    // Timestamp getter swallows NullReferenceException and returns 0, unlike
                    // priority and expiration, which throw PROPERTY_NOT_SET.
                    time = msg_.Timestamp;
                } catch( System.NullReferenceException e ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSTimestamp.get(): Caught exception: " + e.ToString() );
                }
		
 		        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSTimestamp.get(): timestamp = " + time );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSTimestamp.get()" );
			    return time; // don't throw sys prop not set here, as always set...
            } // end get
            set {
		        if( tc.EntryEnabled ) Tr.Entry( tc, "JMSTimestamp.set()" );
		        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSTimestamp.set(): New Timestamp = " + value );
                msg_.Timestamp = value;   
                cachedToString_ = null;
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSTimestamp.set()" );
	        } // end set
        } // end JMSTimestamp

        /// <summary>
        /// Obtains the priority of the message.
        /// </summary>
        public int JMSPriority {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSPriority.get()"  );
                try {
                    int pri  = msg_.Priority;
                    // A raw priority of -1 means unset in the underlying message, and is reported
                    // as 4, the default that SetMessageDefaults writes.
                    if( pri == -1 ) pri = MessageDefaults.DefaultPriority;
                    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSPriority.get(): Priorty = " + pri);
                    return pri;
                } catch( System.NullReferenceException e ) {
					throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "PROPERTY_NOT_SET_CWSIA0101",
                        new Object[] { "JMSPriority" },
                        e, // inner
                        this, // context
                        tc,
					    null );
                } finally {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "JMSPriority.get()" );
                } // end try.. catch... finally
            } // end get
            set {
		        if( tc.EntryEnabled ) Tr.Entry( tc, "JMSPriority.set()" );
		        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSPriority.set(): value = " + value );

                try {
                    // Out-of-range priorities are rejected by msg_ with ArgumentException, which
                    // is rethrown as XMSException.
                    msg_.Priority = value;   
                } catch( ArgumentException e ) {
                    throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "INVALID_VALUE_CWSIA0116",
                        new Object[] { "JMSPriority", "" + value },
                        e, // inner
                        this, // context
                        tc,
					    null );
                }
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSPriority.set()" );
	        } // end set
        } // end JMSPriority

        /// <summary>If a reply to destination has not yet been
        /// parsed from the byte array in the reply header then
        /// we attempt to do so here and cache the result in repalyTo_.</summary>
        public IDestination JMSReplyTo {
            get {
                if( tc.DebugEnabled ) Tr.Entry( tc, "JMSReplyTo.get()" );
                try {
                    // The reply destination is decoded once and cached; later header changes in
                    // msg_ are not seen until the setter replaces replyTo_.
                    if( replyTo_ == null ) {
                        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSReplyTo.get(): No cached replyTo_ dest." );

                        // Retrieve the reply destination from the message. The JS code will return null
                        // if none has been set
                        byte[] repToBytes = msg_.JmsReplyTo;
                        Destination tempReplyTo = null; // get as much data as possible out to this as a temporary.
                        if( repToBytes != null ) {
                            if( tc.DebugEnabled ) Tr.Debug( tc, "JMSReplyTo.get(): Retrieved bytes from JmsReplyTo." );
                            // The encoded reply field is tried first; the reverse routing path is
                            // only used when it is absent or decodes to null.
                            tempReplyTo = (Destination)EncodingUtils.GetDestinationFromMsgRepresentation( repToBytes ); // 187434.2 - as above
                        } else if( tc.DebugEnabled ) 
                            Tr.Debug( tc, "JMSReplyTo.get(): Null was returned by msg_.JmsReplyTo." );

                        if( tempReplyTo == null ) {
                            // Fall back on the reverse routing path of the message
                            IList routingPath = msg_.ReverseRoutingPath;

                            // 187434.2 - Get destination type from core or perform an educated guess
                            ISIDestinationAddress lastdest = null;
                            if( routingPath!=null && routingPath.Count > 0 ) {       
                                int routingPathLength = routingPath.Count; 
                                // The last entry of the reverse routing path is taken as the reply
                                // destination.
                                lastdest = (ISIDestinationAddress)routingPath[routingPathLength-1];
                                // Without a session there is no core connection, so the
                                // queue-or-topic choice falls through to the discriminator guess
                                // below.
                                if( session_ != null ) {
                                    try {
                            	        ISICoreConnection sic = session_.CoreConnection;
                                        IDestinationConfiguration config = sic.GetDestinationConfiguration(lastdest);
                                        CoreDestinationType type = config.DestinationType;                                    
                                        if( type == CoreDestinationType.QUEUE ) tempReplyTo = new Queue( connectionType_ );
                                        else                                    tempReplyTo = new Topic( connectionType_ );                                                               
                                    } catch( SIException e ) {
                                        if( tc.DebugEnabled ) {
                                            Tr.Debug( tc, "failed to look up dest type because of " + e );
                                            Tr.Debug( tc, "detail ", e );
                                        }
                                   }
                                } // end if de-referencing destination address and session is non-null... 

                                // If couldn't lookup the actual destination, guess by checking the ReplyDiscriminator for a topic
                                if( tempReplyTo == null ) {
                                    if( tc.DebugEnabled ) Tr.Debug( tc, "Guess reply dest type using reply discriminator" );                            
                                    String replyDiscrim = msg_.ReplyDiscriminator;
                                    // An empty or missing reply discriminator is taken to mean a
                                    // queue; any discriminator text means a topic.
                                    if( replyDiscrim == null || replyDiscrim == "" ) tempReplyTo = new Queue( connectionType_ ); 
                                    else                                             tempReplyTo = new Topic( connectionType_ );                                                                           
                                }                                                    
                            } // end if routingPath != null
                        } // end if tempReplyTo is null...

                        if( tempReplyTo != null ) {                            
                            // Configures any Topic that's in the list with the right discriminator and selector data 
                            PopulateReplyToFromHeader( tempReplyTo ); //187434.2 - if no temp, don't popup                                
                        }
                        // replyTo_ is assigned only after population, so a failure above leaves it
                        // null and the next get retries the decode.
                        replyTo_ = tempReplyTo; // cache only at the end, when know the dest is populated

                        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSReplyTo.get(): Returning " + replyTo_ );
                    } // end if replyTo_ == null

				    return replyTo_;
			    } finally {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "JMSReplyTo.get()" );
                } // end finally        
            } // end get
            set {
                try {
                    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSReplyTo.set()" );
		            if( tc.DebugEnabled ) Tr.Debug( tc, "JMSReplyTo.set(): value = " + value );

                    // replyTo_ is not a JMS_IBM message property. However, the MFP 
                    // provides specific fields for the reply destination.
		            // cast input object to an XMS destination and send the encoded 
                    // byte array as received from the destination itself to the JMS_DEST_REPLY field
                    replyTo_ = value;
                    // Only a Destination can be encoded into the header; any other IDestination is
                    // still cached in replyTo_ but clears the wire reply fields.
                    Destination libdest = replyTo_ as Destination;
                    if( libdest != null ) {
                        // ReplyHeader must be set before JmsReplyTo, because the null branch of
                        // ReplyHeader clears reply fields that JmsReplyTo then writes.
                        ReplyHeader = (Destination)replyTo_;
                        // The reply uses the partial encoding while JMSDestination uses the full
                        // one.
                        msg_.JmsReplyTo = libdest.PartialEncodeToBytes();
                    } else {
                        ReplyHeader = null;
                        msg_.JmsReplyTo = null;
                    }
                    cachedToString_ = null;
		        } catch( XMSException jmse ) {
                    if( tc.DebugEnabled ) {
                        Tr.Debug( tc, "passing on exception ", jmse );  
                    } // end if debug   
                    throw jmse;
                } finally {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "JMSReplyTo.set()" );
                } // end finally      
            } //end set
        }

        /// <summary> Obtains the destination of the message.</summary>
	    /// <remarks>Currently returns an <code>XMSDestination</code>.</remarks>
	    
        public IDestination JMSDestination {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSDestination.get()"  );
                // May have to generate dest_ if not previously loaded
                if( dest_ == null ) { 
                    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDestination.get(): No cached destination.");
                    // We have to find out what type of destination this is, so read in the field from
                    // the MFP layer, and construct the appropriate destination
                    byte[] destBytes = msg_.JmsDestination; // necessary as message constructor sets dest and this getter instantiates if msg_ field is non-null
					
                    if( destBytes != null ) {
                        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDestination.get(): byte[] was retrieved from JmsDestination." );
                        dest_ = EncodingUtils.GetDestinationFromMsgRepresentation( destBytes ); // This populates the name, domain, and type  
                    } else {
                        if( tc.EntryEnabled ) Tr.Debug( tc, "JMSDestination.get(): null was returned by JmsDestination.");
                        dest_ = null;
                    }
                } // end if dest_ == null
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDestination.get(): Destination = " + dest_ );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSDestination.get()" );
                return dest_;
            } // end get

            set {
		        if( tc.EntryEnabled ) Tr.Entry( tc, "JMSDestination.set()" );
		        if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDestination.set(): value = " + value );

                SetDestReference( value );
                Destination libdest = value as Destination;
                if( libdest != null ) {                    
                    msg_.JmsDestination = libdest.FullEncodeToBytes();
                } else {
                    // Clearing the destination also resets the forward routing path, so no stale
                    // routing is sent.
                    msg_.UncheckedForwardRoutingPath = null; // must be null to indicate not checked...
                    msg_.JmsDestination = null;
                }
                cachedToString_ = null;
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSDestination.set()" );
	        } // end set
        } // end JMSDestination

        /// <summary>
        /// Obtains if the message has been previously delivered.
        /// </summary>
        public bool JMSRedelivered {
            get {
                bool returnResult=false;
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSRedelivered.get()" );
                try {
                    returnResult= msg_.JmsRedelivered;
                    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSRedelivered.get(): Returning " + returnResult   );
                    return returnResult;
                } catch( System.NullReferenceException e ) {
					throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "PROPERTY_NOT_SET_SIA0101",
                        new Object[] { "JMSRedelivered" },
                        e, // inner
                        this, // context
                        tc,
					    null );
                } finally {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "JMSRedelivered.get()" );
                } // end finally
            } // end get
            set {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSRedelivered.set()"  );
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSRedelivered.set(): value = " + value );
                // Setting true records a redelivery count of exactly 1; setting false resets it to
                // 0.
                msg_.RedeliveredCount = value? 1 : 0;
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSRedelivered.set()" );
                cachedToString_ = null;
            } // end set
        } // end JMSRedelivered

        /// <summary>Obtains the delivery mode of the message.</summary>
        public DeliveryMode JMSDeliveryMode {
            get {  
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSDeliveryMode.get()"  );
                
                DeliveryMode retVal;       
                

                // Retrieve the delivery mode from the JMS layer and convert into XMS type
                PersistenceType MFPDel = msg_.JmsDeliveryMode;
                if( MFPDel == PersistenceType.PERSISTENT ) retVal = DeliveryMode.PERSISTENT;
                else if( MFPDel == PersistenceType.NON_PERSISTENT ) retVal = DeliveryMode.NON_PERSISTENT;
                else if( MFPDel == PersistenceType.DEFAULT_NON_PERSISTENT ) retVal = DeliveryMode.NON_PERSISTENT;            
                else {    
					throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "INTERNAL_ERROR_CWSIA0499",
                        new Object[] { "JMSDeliveryMode", MFPDel },
                        null, // inner
                        this, // context
                        tc,
					    "XMS_IMPL_36" );    
                } // end if
		
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDeliveryMode.get(): Delivery mode = " + retVal );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSDeliveryMode.get()" );
                return retVal;
	        } // end get

            set {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSDeliveryMode.set()" ); 
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSDeliveryMode.get(): New mode = " + value );

                // REPLICATED is refused on MQ connections here; on other connection types it is
                // refused by the switch default below, so only PERSISTENT and NON_PERSISTENT are
                // ever stored.
                if( connectionType_ == ConnectionType.WMQI && value == DeliveryMode.REPLICATED ) {
                    throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "INVALID_VALUE_CWSIA0116",
                        new Object[] { "JMSDeliveryMode", value.ToString("X") },                        
                        null, // inner
                        this, // context
                        tc,
					    null );
                }
                switch( value ) {
                    case DeliveryMode.NON_PERSISTENT: msg_.JmsDeliveryMode = PersistenceType.NON_PERSISTENT;           break;
                    case DeliveryMode.PERSISTENT:     msg_.JmsDeliveryMode = PersistenceType.PERSISTENT;               break;                        
                    default:                          
                        throw XMSErrUtil.NewException( 
                            typeof( XMSException ),
                            "INVALID_VALUE_CWSIA0116",
                            new Object[] { "JMSDeliveryMode", value.ToString("X") },
                            null, // inner
                            this, // context
                            tc,
					        null );
                } // end switch
                cachedToString_ = null;
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSDeliveryMode.set()" ); 
            } // end set
        } // end JMSDeliveryMode

        /// <summary>Obtains the correlation id of the message.</summary>
        public string JMSCorrelationID {
            get { 
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSCorrelationID.get()" );
                // Read the property from the message. Section 3.3.3 says it is a general or application specific value so there's no real support for this JMS standard header
                String jmsCorrId = msg_.CorrelationId;
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSCorrelationID.get(): Correlation Id = " + jmsCorrId );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSCorrelationID.get()" );
                return jmsCorrId;
            } // end get

            set {
			    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSCorrelationID.set()" );
			    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSCorrelationID.set(): value = " + value );
                
                try {
                    msg_.CorrelationId = value;
                    cachedToString_ = null;
                } catch( ArgumentException e ) {
                    // Thrown for invalid value - change to XMS exception
					throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "INVALID_VALUE_CWSIA0116",
                        new Object[] { "JMSCorrelationID", value },
                        e, // inner
                        this, // context
                        tc,
					    null );
                } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "JMSCorrelationID.set()" ); }
                                
	        } // end set()
        } // end JMSCorrelationID

        /// <summary>
        /// Obtains the JMS message Id.
        /// </summary>
        public string JMSMessageID {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSMessageID.get()" );
                String msgId = null;
                // A JMSMessageID set by the user overrides the one in the message, and is kept
                // only in this object, never written to msg_.
                if( localJMSMessageID_ == null ) {
                    msgId = msg_.ApiMessageId; //Defect 237016
                }
                else {
                    msgId = localJMSMessageID_; //Defect 237016
                }
                
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSMessageID.get(): MessageID: " + msgId );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSMessageID.get()" );
                return msgId; 
            } // end get

            set {
            
			    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSMessageID.set()" );
			    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSMessageID.set(): value = " + value );

                localJMSMessageID_ = value;
                cachedToString_ = null;
                
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSMessageID.set()" );
	        } // end set
        } // end JMSMessageID

		    /// <summary>Obtains the correlation id (expressed as a byte array).</summary>
        /// <returns>The value from the message. When sending a message, 
        /// always make a copy of the parameter provided. When retrieving
        /// a message, always return a copy of its internal data.</returns>
        public byte[] JMSCorrelationIDAsBytes {
            get { 
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSCorrelationIDAsBytes.get()" );
                
                try {
                    return msg_.CorrelationIdAsBytes;
                } catch( ArgumentException e ) {
                    throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "EXCEPTION_RECEIVED_CWSIA0115",
                        new Object[]{ e, "Message.JMSCorrelationIDAsBytes.get_" },
                        e, // inner
                        this, // context
                        tc,
					    "XMS_IMPL_37" );
                } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "JMSCorrelationIDAsBytes.get()" ); }
            } // end get()

					set {
					    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSCorrelationIDAsBytes.set()" ); 
				
					    try {
                msg_.CorrelationIdAsBytes = value;
                cachedToString_ = null;
                
                } catch( ArgumentException e ) {
                    throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "EXCEPTION_RECEIVED_CWSIA0115",
                        new Object[]{ e, "Message.JMSCorrelationIDAsBytes.set_" },
                        e, // inner
                        this, // context
                        tc,
					    null );
                } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "JMSCorrelationIDAsBytes.set()" ); }
                
	        } // end set()
        } // end JMSCorrelationIDAsBytes

 		    /// <summary>Obtains the the message type identifier supplied by the 
        /// client when the message was sent.</summary>
        public string JMSType {
            get { 
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSType.get()" );
                String type = msg_.JmsType;
                if( tc.DebugEnabled ) Tr.Debug( tc, "JMSType.get(): Type = " + type );
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSType.get()" );
                return type;
            } // end get
            set {
			    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSType.set()" );
			    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSType.set(): value = " + value );

                msg_.JmsType = value;
                cachedToString_ = null;
                
                if( tc.EntryEnabled ) Tr.Debug( tc, "JMSType.set(): Exir." );
	        } // end set()
        } // end JMSType() 

        /// <summary>Obtains the message expiration as pulished by the
        /// underlying message component.</summary>
        /// <returns><p> The expiration in milliseconds from time message was sent
        /// to the MOM.</p> 
        /// <p>It defaults to 0 if no explicit expiration was set as a send parameter.</p></returns>
        public long JMSExpiration {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "JMSExpiration.get()" );
                
	            try {
                    long expiry = msg_.JmsExpiration;          
                    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSExpiration.get(): Expiration = " + expiry );
                    return expiry;
                } catch( System.NullReferenceException e ) {
					throw XMSErrUtil.NewException( 
                        typeof( XMSException ),
                        "PROPERTY_NOT_SET_CWSIA0101",
                        new Object[] { "JMSExpiration" },
                        e, // inner
                        this, // context
                        tc,
					    null );
                } finally {
                    if( tc.EntryEnabled ) Tr.Exit( tc, "JMSExpiration.get()" );
                } // end finally
            } // end get
            
            set {
			    if( tc.EntryEnabled ) Tr.Entry( tc, "JMSExpiration.set()" );
			    if( tc.DebugEnabled ) Tr.Debug( tc, "JMSExpiration.set(): value = " + value ); 

                msg_.JmsExpiration = value;           
                cachedToString_ = null;
                
                if( tc.EntryEnabled ) Tr.Exit( tc, "JMSExpiration.set()" );
	        } // end set()
        } // end JMSExpiration()

        protected virtual IJsJmsMessage InstantiateMessage( ConnectionType connType ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "InstantiateMessage()" );          
                
            // Create a JMS message to wrap
            IJsJmsMessage newMsg = null;          
            try {
                newMsg = GetJmsMessageFactory( connType ).CreateJmsMessage();
                messageClass_	= "XMS_MESSAGE_TYPE_BASE";
            } catch( MessageCreateFailedException mcfe ) { 
                if( tc.DebugEnabled ) Tr.Debug( tc, "InstantiateMessage: Caught exception " + mcfe.ToString() );
                throw mcfe;
            } // end catch
                
            if( tc.EntryEnabled ) Tr.Exit( tc, "InstantiateMessage()" );
            return newMsg;            
        } // end InstantiateMessage()

        /// <summary>This is protected so that subclasses can get hold of it as well</summary>
        protected internal virtual IJsJmsMessage MsgReference {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "MsgReference.get()" );
                if( tc.EntryEnabled ) Tr.Exit( tc, "MsgReference.get()" );
                return msg_;
            } // end get
            set {
                if( tc.EntryEnabled ) Tr.Entry( tc, "MsgReference.set()" );
                msg_ = value;
                if( tc.EntryEnabled ) Tr.Exit( tc, "MsgReference.set()" );
            } // end set
        } // end MsgReference

        internal void SetMessageDefaults() {
            if( tc.EntryEnabled ) Tr.Entry( tc, "SetMessageDefaults()"  );
            if( msg_ != null ) { // Defect 191160, don't cause unchecked null exception, although not sure this is how it got called...
                // Then set special defaults that JMS requires
                try {
                    // JMS defaults: persistent, priority 4, no expiry, not redelivered. A failure
                    // is logged and the remaining defaults are skipped.
                    JMSDeliveryMode = DeliveryMode.PERSISTENT;  
                    JMSPriority = MessageDefaults.DefaultPriority;                    
                    JMSExpiration = 0L;
                    JMSRedelivered = false;
                } catch( IBM.XMS.XMSException jmsx ) {
                    if( tc.DebugEnabled ) Tr.Debug( tc, "SetMessageDefaults(): Caught exception "+ jmsx.ToString() );
                }
            } else {
                if( tc.DebugEnabled ) Tr.Debug( tc, "SetMessageDefaults(): msg_ has not been set!" );
            } // end if msg_ == null else...
            if( tc.EntryEnabled ) Tr.Exit( tc, "SetMessageDefaults()"   );
        } // end SetMessageDefaults()

        /// <summary> Check if the body is in write mode.
        /// Used by messages.</summary>
        /// <param name="callingMethodName">Gets passed in appropriately from children classes, 
        /// to report the non-JMS method calling.. since they aren't supposed to change XMS flags
        /// to readonly after a call to getProperty etc.</param>
        protected void CheckBodyWriteable( String callingMethodName ) {
            // A writeable body is the state where bodyReadOnly_ is false; CheckBodyReadable below
            // uses the opposite test.
            if( bodyReadOnly_ ) {
                throw XMSErrUtil.NewException(
                    typeof( MessageNotWriteableException ),
                    "READ_ONLY_MESSAGE_BODY_CWSIA0107",
                    new Object[] { callingMethodName },
                    null, // inner
                    this, // context
                    tc,
					null );
            } // end if
        } // end CheckBodyWriteable()

        /// <summary>Check if the body is in readable mode.
        /// Used by messages.</summary>
        /// <param name="callingMethodName">Gets passed in appropriately from children classes, 
        /// to report the non-JMS method calling.. since they aren't supposed to change XMS flags
        /// to readonly after a call to getProperty etc.</param>
        /// <exception cref="MessageNotReadableException"/> 
        protected void CheckBodyReadable( String callingMethodName ) {
            if( !bodyReadOnly_ ) {
                throw XMSErrUtil.NewException(
                    typeof( MessageNotReadableException ),
                    "WRITE_ONLY_MESSAGE_BODY_CWSIA0109",
                    new Object[] { callingMethodName },
                    null, // inner
                    this, // context
                    tc,
					null );
            } // end if
        } // end CheckBodyReadable()   

        /// <summary>Checks if the message properties are in write mode</summary>  
        /// <param name="callingMethodName">The method calling the check, to report exception if failed</param>
        protected void CheckPropertiesWriteable( String callingMethodName ) {
            if( propertiesReadOnly_ ) {
                throw XMSErrUtil.NewException(
                    typeof( MessageNotWriteableException ),
                    "READ_ONLY_MESSAGE_PROPERTY_CWSIA0108",
                    new Object[] { callingMethodName },
                    null, // inner
                    this, // context
                    tc,
					null );
            } // end if
        } // end CheckPropertiesWriteable()       

        /// <summary>Setter to modify the internal reference to the message.</summary>
        protected internal IDestination DestReference { set { dest_ = value; } }  // defect 191160, changed from SIBDestination to Destination, as correct reference is passed.

        /// <summary>Getter for an enum when processed by the WPMServices.. we always use move/pass by reference!
        /// i.e. default is "sticky" reliability per destination, not per message put</summary>
        public Reliability Reliability {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "Reliability.get()" );
                Reliability reliability = msg_.Reliability;
                if( tc.DebugEnabled ) Tr.Debug( tc, "Reliability.get(): " + reliability);
                if( tc.EntryEnabled ) Tr.Exit( tc, "Reliability.get()" );
                return reliability; 
            } // end get
        } // end Reliability

        /// <summary>Getter for the reliability requested for the reply.</summary>
        public Reliability ReplyReliability {
            get {
                if( tc.EntryEnabled ) Tr.Entry( tc, "ReplyReliability.get()" );
                Reliability reliability = msg_.ReplyReliability;
                if( tc.DebugEnabled ) Tr.Debug( tc, "ReplyReliability.get(): " + reliability);
                if( tc.EntryEnabled ) Tr.Exit( tc, "ReplyReliability.get()" );
                return reliability; 
            } // end get
        } // end ReplyReliability

        internal static IMessage InboundXMSInstance( IJsJmsMessage newMsg, Session newSess ) {
            // Need the message type code to make the cast. MFP provides this
            if( tc.EntryEnabled ) Tr.Entry( tc, "InboundXMSInstance()"  );
            
            // Create the message for returning
            Message retVal = null;
            
            // The body type reported by the underlying message picks the wrapper class; unknown
            // types get the base Message so the headers are still usable.
            JmsBodyType msgType = newMsg.BodyType;
            switch( msgType ) {
                // Create the right instance and pass it to the XMSMessage constructor
                case JmsBodyType.BYTES  : retVal = new BytesMessage( (IJsJmsBytesMessage)newMsg, newSess ); break; 
                case JmsBodyType.MAP    : retVal = new MapMessage( (IJsJmsMapMessage)newMsg, newSess ); break; 
                case JmsBodyType.EMPTY  : retVal = new Message( newMsg, newSess ); break; 
                case JmsBodyType.OBJECT : retVal = new ObjectMessage( (IJsJmsObjectMessage)newMsg, newSess ); break; 
                case JmsBodyType.STREAM : retVal = new StreamMessage( (IJsJmsStreamMessage)newMsg, newSess ); break; 
                case JmsBodyType.TEXT   : retVal = new TextMessage( (IJsJmsTextMessage)newMsg, newSess ); break;
                default                 : 
                    if( tc.DebugEnabled ) Tr.Debug( tc, "InboundXMSInstance(): Unknown message type " + msgType + " = " + msgType.ToString("d") );
                    retVal = new Message( newMsg, newSess );
                    break; 
            } // end switch

            // this is an inbound message... ensure body/properties are "read only"
            retVal.bodyReadOnly_ = true;
            retVal.propertiesReadOnly_ = true;

            if( tc.DebugEnabled ) Tr.Debug( tc, "InboundXMSInstance(): Body type = " + msgType );
            if( tc.EntryEnabled ) Tr.Exit( tc, "InboundXMSInstance()" );
            return retVal;
        }
        // Convert the give JMS Message to an XMS Message
        // Used in Producers and Connections.
        // For some reason C# doesn't like the name CreateXMSMessage so just call it IMessageToXMSMessage
        internal static Message IMessageToXMSMessage( IMessage message ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "IMessageToXMSMessage()"  );
            if( tc.DebugEnabled ) Tr.Debug( tc, "IMessageToXMSMessage(): message = " + message );

            try {
                Message newMessage = null;
                // Determine what type of XMS message the input is, and exatra the data
                // from the other interface...
                IBytesMessage xmsBytesMessage = message as IBytesMessage;
                if( xmsBytesMessage != null ) {
                    newMessage = new BytesMessage( xmsBytesMessage );
                } else {
                    IMapMessage xmsMapMessage = message as IMapMessage;
                    if( xmsMapMessage != null ) {
                        newMessage = new MapMessage( xmsMapMessage );
                    } else {
                        IObjectMessage xmsObjectMessage = message as IObjectMessage;
                        if( xmsObjectMessage != null ) {
                            newMessage = new ObjectMessage( xmsObjectMessage );
                        } else {
                            IStreamMessage xmsStreamMessage = message as IStreamMessage;
                            if( xmsStreamMessage != null ) {
                                newMessage = new StreamMessage( xmsStreamMessage );
                            } else {
                                ITextMessage xmsTextMessage = message as ITextMessage;
                                if( xmsTextMessage != null ) {
                                    newMessage = new TextMessage( xmsTextMessage );
                                } else {
                                    newMessage = new Message( message );
                                } // end if text message
                            } // end if stream message
                        } // end if object message
                    } // end if map message
                } // end if bytes message

                if( tc.DebugEnabled ) Tr.Debug( tc, "IMessageToXMSMessage(): Returns : " + newMessage );
                return newMessage;
            } finally { 
                if( tc.EntryEnabled ) Tr.Exit( tc, "IMessageToXMSMessage()" ); 
            } // end finally
        } // end IMessageToXMSMessage()
		
        ////////////////////////////////////////////////////////////////////////////
        // Protected  methods
        ////////////////////////////////////////////////////////////////////////////
        protected bool BodyReadOnly {
            get {
                return bodyReadOnly_;
            } 
            set {
                if( tc.EntryEnabled ) Tr.Entry( tc, "BodyReadOnly.set()" );
                if( tc.DebugEnabled ) Tr.Debug( tc, "BodyReadOnly.set(): Changing bodyReadOnly_ to " + value );
                bodyReadOnly_ = value;
                if( tc.EntryEnabled ) Tr.Exit( tc, "BodyReadOnly.set()" );
            } // end BodyReadOnly.set()
        }

        ////////////////////////////////////////////////////////////////////////////
        // Private methods
        ////////////////////////////////////////////////////////////////////////////
        
        private Object GetObjByName( string name ) {
            Object ret = null;

            #pragma warning disable 168
            // Include this check as a protection for where else this code is referenced to throw an FNE.
            CheckPropName( name, "GetObjByName" );
            #pragma warning restore 168

            // Locally stored values win over everything in msg_, so a local property set by the
            // user hides the value carried in the message header.
            if( locallyStoredPropertyValues_ != null && locallyStoredPropertyValues_.ContainsKey( name ) ) {
                ret = locallyStoredPropertyValues_[ name ];
            } 
            else if( name.StartsWith( "JMSX" ) ) { 
                // A delivery count of 0 is reported as null, meaning "not set", not as the number
                // zero.
                if( name == "JMSXDeliveryCount" ) {
                    int delCnt = msg_.JmsXDeliveryCount;
                    if( delCnt == 0 ) // if no dels, return null 
                        ret = null;
                    else              // else box the value for return types
                        ret = delCnt;
                } else if( name == "JMSXAppID" ) {
                    ret = msg_.JmsXAppId;
                } else if( "JMSXUserID" == name ) {
                    ret = msg_.ApiUserId;
                } else {
                    // JMSX names other than the three handled above are read straight from the
                    // message's property map.
                    ret = msg_.GetObjectProperty( name );
                }
            } else if( name.StartsWith( "JMS_IBM" ) ) {                
                // Get JMS_IBM property from non-null message property
                if( name.StartsWith( "JMS_IBM_Report" ) || name.StartsWith( "JMS_IBM_Feedback" ) ) {
                    ret = ReportMessageConverter.GetReportOption( name, msg_ );
                } else if( name == "JMS_IBM_ExceptionReason" ) {
                    ret = msg_.ExceptionReason;
                } else if( name == "JMS_IBM_ExceptionTimestamp" ) {
                    ret = msg_.ExceptionTimestamp;
                } else if( name == "JMS_IBM_ExceptionMessage" ) {
                    ret = msg_.ExceptionMessage;
                } else if( name == "JMS_IBM_ExceptionProblemDestination" ) {
                    ret = msg_.ExceptionProblemDestination;
                } else if( name == "JMS_IBM_System_MessageID" ) {
                    ret = msg_.SystemMessageId;
                } else {
                    ret = msg_.GetObjectProperty( name );
                    // JMS_IBM_MsgType falls back to the report fields only when no explicit
                    // property value is present.
                    if( ret == null && name == "JMS_IBM_MsgType" ) { // retrieve the value from report field if msgType not set
                        ret = ReportMessageConverter.GetReportOption( name, msg_ );
                    } // end if msgtype special case
                } // end if report/feedback else if exception

                // For JMS_IBM names whose specific accessor returned null, the plain API property
                // map is tried as a last resort.
                if( ret == null ) { // if nothing so far, try the API properties..                
                    ret = msg_.GetObjectProperty( name ); // fall back on API properties if nothing there!
                } // end if still nothing, try checking the API properties then!
            } else {
                // just get the property from the non-null message and return the parsed getter;
                ret = msg_.GetObjectProperty( name );
            }

            return ret;
        } // end if GetObjByName

       private void SetObjByName( string name, Object value ) {
            // Names in localStorePropertyNames_ stay in this object and are never written to msg_.
            if( localStorePropertyNames_.Contains( name ) ) {
                if( locallyStoredPropertyValues_ == null )
                    locallyStoredPropertyValues_ = new Hashtable();
                locallyStoredPropertyValues_[ name ] = value;
            } else {
                msg_.SetObjectProperty( name, value );
            }
            cachedToString_ = null;
        } // end SetObjByName

        // Performs checks on property names, used by both Map and Property parts of the
        // implementatation. See JMS 1.1 API spec for more information.
        protected void CheckPropName( String name, Object value, String callingMethodName ) {
            if( name == null || name.Equals( "" ) ) {
                if( tc.DebugEnabled ) 
                    Tr.Debug( tc, "CheckPropName(): Invalid field name: " + name + " as parameter to " + callingMethodName );

                throw XMSErrUtil.NewException( 
                    name == null ? typeof( ArgumentNullException ) : typeof( ArgumentException ),
                    "INVALID_PROPNAME_CWSIA0112",
                    new Object[] { name == null ? "null" : "\"\"" },                        
                    null,
                    this,
				    tc,
				    null );
            } // end if invalid can't set... 
            // A null value is checked as typeof(object), so setting any JMS_IBM property named in
            // ibmProperties_ to null through SetObjectProperty or SetStringProperty fails the type
            // match below.
            CheckSettablePropertyName( name, value == null ? typeof( object ) : value.GetType() );
        }

        private void CheckSettablePropertyName( string propertyName, Type propType ) {
			if( tc.EntryEnabled ) Tr.Entry( tc, "CheckSettablePropertyName()" );

            if( tc.DebugEnabled ) Tr.Debug( tc, "CheckSettablePropertyName(): Params: " + propertyName + " " + propType.Name );

            try {
                // These are ported from version 1 code            
                // Various methods cause checking of the property name against Java identifers. This basically performs the checking
                // that's in section 3.8.1 of the JMS specification to determine what property names are valid.
                if( !xmsPropertyNames_.ContainsKey( propertyName ) ) { // 187434.2 MOD
                    // propertyName[0] is only reached for a non-empty name; CheckPropName has
                    // already thrown for null and "", so this relies on being called through it.
                    if( propertyName == null || !IsJavaIdentifierStart( propertyName[0] ) ) {
                        throw XMSErrUtil.NewException(
                            typeof( MessageFormatException ),
                            "INVALID_PROPNAME_CWSIA0112",
                            new Object[] { propertyName },
                            null, // inner
                            this, // context
                            tc,
					        null );    
                    } // end if
                    // Check all chars are valid for a property name
                    for( int i = 0, numChars = propertyName.Length; i < numChars; i++ ) {
                        if( !IsJavaIdentifierPart( propertyName[i] ) ) {
                            throw XMSErrUtil.NewException(
                                typeof( MessageFormatException ),
                                "INVALID_PROPNAME_CWSIA0112",
                                new Object[] { propertyName },
                                null, // inner
                                this, // context
                                tc,
					            null );                    
                        } // end if            
                    } // end for all chars
                }
                // Any name starting with "JMS" must be a listed JMS_IBM property or a JMSX name
                // reported by the connection metadata; everything else in that prefix is reserved
                // and rejected.
                if( propertyName.StartsWith( "JMS" ) ) {  
                    // Performs checking for JMS system fields and values
                    if( ibmProperties_.ContainsKey( propertyName ) ) {
                        // Checks if allowed value
                        Type propTypeExp = (Type)( ibmProperties_[ propertyName ] );
                        // The declared type must match exactly, with no widening: a JMS_IBM int
                        // property set through SetLongProperty, or with a boxed short, fails here
                        // even though the value would fit.
                        if( propTypeExp != propType ) {
                            throw XMSErrUtil.NewException(
                                typeof( MessageFormatException ),
                                "JMS_IBM_INVALID_TYPE_CWSIA0114",
                                new Object[] { propertyName, propTypeExp.FullName, propType.FullName },
                                null, // inner
                                this, // context
                                tc,
					            null );                           
                        } // end if Types are not the same

                        // Checks if allowed to be set
                        XmsReadOnlyProps xPropChk = new XmsReadOnlyProps();
                        // A known JMS_IBM property with the right type can still be read-only, and
                        // that raises XMSException rather than MessageFormatException.
                        if( xPropChk.isPropertyReadOnly( propertyName ) ) {
                            throw XMSErrUtil.NewException(
                                typeof( XMSException ),
                                "READ_ONLY_PROPNAME_CWSIA0117",
                                new Object[] { propertyName },
                                null, // inner
                                this, // context
                                tc,
					            null );                            
                        } // end if exp type = user type

                    } else if( propertyName.StartsWith( "JMSX" ) ) {
                        // Restricts to the predefined list for api non-forwardable fields
                        IConnectionMetaData meta = XMSFactoryFactoryImpl.GetInstance( connectionType_ ).MetaData;
                        IEnumerator propNames = meta.JMSXPropertyNames;
                        bool propNameFound=false;
                        while( propNames.MoveNext() ) {
                            string propertyNameChk = (string)(propNames.Current);
                            if( propertyNameChk == propertyName ) {
                                propNameFound = true;
                                break;
                            } // end if
                        }
                        if( !propNameFound ) {
                            throw XMSErrUtil.NewException(
                                typeof( MessageFormatException ),
                                "RESERVED_PROPNAME_CWSIA0113",
                                new Object[] { propertyName },
                                null, // inner
                                this, // context
                                tc,
					            null );
                        }
                    } else {
                        // Not a valid JMS or supported api property that can be written to!
                        throw XMSErrUtil.NewException(
                            typeof( MessageFormatException ),
                            "RESERVED_PROPNAME_CWSIA0113",
                            new Object[] { propertyName },
                            null, // inner
                            this, // context
                            tc,
					        null );
                    }
                } // end if prefix is system reserved
		    } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "CheckSettablePropertyName()" ); } // end finally
        } // end CheckSettablePropertyName()

        private Destination ReplyHeader {
            set {
                if( tc.EntryEnabled ) Tr.Entry( tc, "ReplyHeader.set()" );
                if( tc.DebugEnabled ) Tr.Debug( tc, "ReplyHeader.set(): value = " + value );   
                try {
                    if( value != null ) {
                        // Configure the WMQ required dest discriminator, JS required reverse routing path...
                        msg_.ReplyDiscriminator = value.DestDiscrim;

                        // Configure the WPM required SIDestinationAddress list for the reply destination
                        IList fixedList = new ArrayList(1); //187434.2 - pre-grow the appropriate size
                        fixedList.Add( value.ConsumerSIDestinationAddress );
                        msg_.UncheckedReverseRoutingPath = fixedList;

                        // Defect 219372
                        // Receive the reply to the destination's msgpriority, not the actual message
                        int repMsgPri = value.Priority;
                        msg_.UncheckedReplyPriority = repMsgPri;
                        
                        // Configure the TimeToLive from the Destination
                        msg_.UncheckedReplyTimeToLive = value.TimeToLive;
                    } else {
                        msg_.ClearReplyFields();
                        msg_.UncheckedReverseRoutingPath = null; // tells JS to unset...                            
                    } // end if replyTo != null else...               
                } finally { if( tc.EntryEnabled ) Tr.Exit( tc, "ReplyHeader.set()" ); }                
            } // end Set
        } // end ReplyHeader()

        /// <summary>internal function for message classes. Sets the reliability requested
        /// for the reply according to the delivery mode of the reply destination.</summary>
        /// <remarks>Nothing is set if no reply destination has been set, or if the reply
        /// destination's delivery mode is as-destination.</remarks>
        internal void UpdateReplyReliability( Reliability nonPerReliability, Reliability perReliability ) {
            if( replyTo_ != null ) {
                Destination dest = replyTo_ as Destination;
                if( dest != null ) {
                    int drVal = dest.DeliveryMode;
                    if( drVal == (int)DeliveryMode.PERSISTENT ) {
                        msg_.UncheckedReplyReliability = perReliability;
                    } else if( drVal == (int)DeliveryMode.NON_PERSISTENT ) {
                        msg_.UncheckedReplyReliability = nonPerReliability;
                    } else if( drVal == (int)DeliveryMode.MatchProducer ) {
                        msg_.UncheckedReplyReliability = Reliability.Unknown;
                    } // else implies as-destination, do nothing
                } // end if dest non-null.. can't be because type is correct
            } // end if replyTo_ has been set
        } // end UpdateReplyReliability

        ////////////////////////////////////////////////////////////////////////////
        // XMS Private methods
        ////////////////////////////////////////////////////////////////////////////
        private void PopulateReplyToFromHeader( Destination tempReplyTo ) {
            if( tc.EntryEnabled ) Tr.Entry( tc, "PopulateReplyToFromHeader()" );
            try {
                IList routingPath = msg_.ReverseRoutingPath;
                tempReplyTo.ConfigureDestinationFromRoutingPath( routingPath );

                // Fill in any optional members based on native headers in the message
                String replyDiscrim = msg_.ReplyDiscriminator;
                if( replyDiscrim != null ) tempReplyTo.DestDiscrim = replyDiscrim;

                int replyPriority = msg_.ReplyPriority;
                // -1 marks an unset reply priority or time-to-live in the header, so the
                // destination keeps its own value.
                if( replyPriority != -1 ) tempReplyTo.Priority = replyPriority;

                long replyTTL = msg_.ReplyTimeToLive;
                if( replyTTL != -1 ) tempReplyTo.TimeToLive = replyTTL;

            } finally { 
                
                if( tc.EntryEnabled ) Tr.Exit( tc, "PopulateReplyToFromHeader()" ); }
            
        } // end PopulateReplyToFromHeader()

        internal void ClearLocalProperties() {
		    if( tc.EntryEnabled ) Tr.Entry( tc, "ClearLocalProperties()" );

            if( locallyStoredPropertyValues_ != null )
                locallyStoredPropertyValues_.Clear();
            localJMSMessageID_ = null;
            cachedToString_ = null;

            if( tc.EntryEnabled ) Tr.Exit( tc, "ClearLocalProperties()" );
        } // end ClearLocalProperties()
            
        ////////////////////////////////////////////////////////////////////////////
        // Non-public Constants and Variables
        ////////////////////////////////////////////////////////////////////////////
        protected String    messageClass_;          // Type string

        // Region: Properties
        bool        bodyReadOnly_       = false;
        bool        propertiesReadOnly_ = false;

        static Hashtable    ibmProperties_;     // Set of JMS IBM message properties with implicit types
        static ISet         localStorePropertyNames_ = null; // The set of IBM properties which will be handled completely at the XMS layer
        // End Region: Properties

        // Region: Internal variables
        private IDestination            dest_;

        // To cache the ReplyTo destination specified in the MFP header (Target ServiceName,
        // Functions and topicSpace)
        private IDestination            replyTo_        = null;

        // To cover user setting a specific JMSMessageID
        private String         localJMSMessageID_  = null;
        private Hashtable                 locallyStoredPropertyValues_ = null;

        private IJsJmsMessage    msg_;          
        
        private ConnectionType   connectionType_;

        private Session                       session_;
        private object                        sessionSyncLock_;

        private String                        cachedToString_;

        private static JsJmsMessageFactory wpmJmsMsgFactory_ = null;
        private static JsJmsMessageFactory wmqiJmsMsgFactory_ = null;
        private static SIDestinationAddressFactory destAddressFactory_ = null;

        private static IMessageDestEncodingUtils wpmEncodingUtils_;
        private static IMessageDestEncodingUtils wmqiEncodingUtils_;

        /// <summary>The destination encoding utils of this message's connection type, the ones
        /// its destinations were encoded with.</summary>
        private IMessageDestEncodingUtils EncodingUtils {
            get { return connectionType_ == ConnectionType.WPM ? wpmEncodingUtils_ : wmqiEncodingUtils_; }
        }

        /// <summary>Message traceComponent. Static across all instances of this
        /// class since we will re-use the same object in the recieve path.</summary>
        private readonly static TraceComponent tc =
               Tr.Register(typeof(Message),
                            "XmsExternal",
                            "IBM.XMS.NLS.CWSIAXMSMessages"
                          );
        ////////////////////////////////////////////////////////////////////////////
        // Non-public Constants and Variables
        ////////////////////////////////////////////////////////////////////////////
        public const String EXCEPTION_ERROR_CODE_PREFIX = "DELIVERY_ERROR_SIRC_";
    } // end Message
}
