/*
 * Provides the singleton factory for the WMQI connection type and turns administered-object
 * references that name Java classes into configured .NET objects. The static constructor first
 * builds the singleton, whose constructor wires destination encoding, URI destination creation and
 * metadata for WMQI, and then fills a map from Java class names to .NET type names. GetObject maps
 * the reference's class name through that map and creates the type by reflection with the WMQI
 * connection type. It then drops connection factories whose TRAN property is not 2 and copies the
 * reference's converted properties onto whatever object remains.
 */
using System;
using System.Collections;
using System.Reflection;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Admin;

namespace IBM.XMS.Impl
{
   /// <summary>
   /// factory for use in WMQI mode
   /// </summary>
   internal class WmqiFactoryFactoryImpl : XMSFactoryFactoryImpl {

      // ----------------------------------------------------------------------
      // API to access the instance
      // ----------------------------------------------------------------------

      public static XMSFactoryFactoryImpl Instance
      {
         // Set before any caller can read it, because the static constructor assigns it first,
         // unless that construction threw.
         get { return instance_; }
      }


      // ----------------------------------------------------------------------
      // Private members
      // ----------------------------------------------------------------------

      protected static WmqiFactoryFactoryImpl instance_;
      private static Hashtable typeMappings_;     


      // ----------------------------------------------------------------------
      // Trace
      // ----------------------------------------------------------------------
      private static readonly TraceComponent tc =
         Tr.Register(typeof(WmqiFactoryFactoryImpl),
                     "XmsExternal",
                     "IBM.XMS.NLS.CWSIAXMSMessages");
   

      // ----------------------------------------------------------------------
      // cctors, dtor and ctor
      // ----------------------------------------------------------------------
      static WmqiFactoryFactoryImpl() {
          // If the instance constructor throws, the static constructor fails and the runtime
          // raises TypeInitializationException. The class then stays unusable for the rest of the
          // application domain.
          instance_ = new WmqiFactoryFactoryImpl();

          typeMappings_ = new Hashtable();
          
          if (tc.DebugEnabled) {
              Tr.Debug(tc, "@(#) 1.17.1.1 clients/dotnetclient/src/code/XmsImpl/Impl/WmqiFactoryFactoryImpl.cs, netClient, nn200, nn200-L140304 09/08/14 17:46:32");
          }

          // Must follow the assignment of typeMappings_ above, since this method writes into it
          // and would otherwise hit a null reference.
          InitializeTypeMappings();
      }

      /// <summary>
      /// Private so instance_ is the only instance. Any XMSException while building the WMQI
      /// helpers is wrapped in a plain System.Exception that keeps it as InnerException.
      /// </summary>
      private WmqiFactoryFactoryImpl() {
          try {
               destUtils_ = 
                  MsgDestEncodingUtils.GetInstance(
                                          Core.ConnectionType.CT_WMQI );

              destCreator_ = 
                  new URIDestinationCreator( 
                                          Core.ConnectionType.CT_WMQI );

              connMetaData_ = 
                  new ConnectionMetaData(
                                          Core.ConnectionType.CT_WMQI );

              connType_ = 
                  Core.ConnectionType.CT_WMQI;
          } 
          catch (XMSException xe) {
              if (tc.DebugEnabled) {
                  Tr.Debug(tc, "ERROR: failed to initialise destEncodingUtils: " + xe);
              }

              throw new System.Exception("Failed to initialize MsgDestEncodingUtils", xe);
          }
      }


      // ----------------------------------------------------------------------
      // private methods
      // ----------------------------------------------------------------------
      private static void InitializeTypeMappings() {
         typeMappings_["com.ibm.mq.jms.MQConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.mq.jms.MQXAConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.mq.jms.MQTopicConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.mq.jms.MQXATopicConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.mq.jms.MQQueueConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.mq.jms.MQXAQueueConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";
   
         // All six connection-factory class names, XA or not, map to the same .NET
         // ConnectionFactory type. The topic is the only destination class mapped.
         typeMappings_["com.ibm.mq.jms.MQTopic"] = "IBM.XMS.Impl.TopicMQRTTSyncImpl";
      }

 
      // ----------------------------------------------------------------------
      // Static GetObject method with References
      // ----------------------------------------------------------------------
      public static Object GetObject(Reference refObj)
      {
         Object returnObject = null;

         // convert the class name with Java package into a class name
         string csharpClassName = refObj.ClassName;
         // A missing key yields null from the Hashtable indexer, so unmapped names fall through
         // unchanged. They are then resolved directly by Type.GetType, which returns null if
         // nothing matches.
         if (typeMappings_[refObj.ClassName] != null) {
            csharpClassName = (string)typeMappings_[refObj.ClassName];
         }


         // Look for the type class with the NET class name
         Type type = Type.GetType(csharpClassName);

         // Proceed if the type is actually a NET supported class type
         if ((type != null) && type.IsSubclassOf(typeof(PropertyContext))) {

            // Construct the object, which must be a PropertyContext type
            // with the Factory method created constructor
            ConstructorInfo constructor =
                        type.GetConstructor(BindingFlags.NonPublic  |
                                            BindingFlags.Public     |
                                            BindingFlags.Instance,                    
                                            null,
                                            new Type[] { typeof(ConnectionType) },
                                            new ParameterModifier[0]);
            // Uses the instance constructor taking exactly one ConnectionType, public or not, and
            // calls it with WMQI.
            PropertyContext propertyContext =
                        (PropertyContext) constructor.Invoke(new Object[] {IBM.XMS.Core.ConnectionType.CT_WMQI});
     
            if (propertyContext != null) {

               ConnectionType connType  = Core.ConnectionType.CT_WMQI;
               if (propertyContext is ConnectionFactory)
               {
                    // Reject connection factories configured for another transport
                    if ( refObj.Properties.ContainsKey("TRAN")) {

                        // Convert into C# from possible Java value
                        object tmpVal = refObj.Properties["TRAN"];

                        // 2 is the default, so a TRAN value that is neither a string nor an int
                        // leaves the factory accepted. For example, "2" or 2 keeps it, while "1"
                        // becomes 1, sets propertyContext to null and makes GetObject return null.
                        int tran = 2;
                        // Convert from stringified number to real numberif necessary
                        if ( tmpVal is string )
                            tran = Convert.ToInt32((string)tmpVal);
                        else if ( tmpVal is int )
                            tran = (int)tmpVal;

                        if ( tran != 2 )
                            propertyContext = null;
                   }
               }

               if (propertyContext != null) {
                    // Utilize the point-in-time setting of the properties
                    Hashtable hashtable = 
                        PropertyMapper.NativeToXms(
                               refObj.Properties, 
                               connType,
                               PropertyMapper.ObjectType.AdminObject, 
                               true);

                    // Each converted entry is applied through SetObjectProperty. Keys are cast to
                    // string, so the mapper's result must use string keys.
                    foreach (DictionaryEntry entry in hashtable)
                    {
                       propertyContext.SetObjectProperty((string)entry.Key, entry.Value);
                    }
               }

            }

            returnObject = propertyContext;
         }

         // Null when the type is not found, is not a PropertyContext subclass, or is a connection
         // factory rejected by TRAN.
         return returnObject;
      }

   } //eof: public class WmqiFactoryFactoryImpl 
}
