/*
 * Provides the singleton factory for the WPM connection type and turns references that name Java
 * messaging classes into configured .NET objects. The static constructor creates the singleton,
 * whose constructor sets up WPM destination encoding, URI destination creation and metadata, and
 * then fills the Java-to-.NET type name map. GetObject looks the class name up in that map, builds
 * the type by reflection with the WPM connection type, and copies the reference's converted
 * properties onto it. Unlike the WMQI factory, it applies no transport check, so every object it
 * constructs is returned.
 */
using System;
using System.Collections;
using System.Reflection;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Admin;

namespace IBM.XMS.Impl
{
   /// <summary>
   /// factory for use in WPM mode
   /// </summary>
   internal class WpmFactoryFactoryImpl : XMSFactoryFactoryImpl {

      // ----------------------------------------------------------------------
      // API to access the instance
      // ----------------------------------------------------------------------

      public static XMSFactoryFactoryImpl Instance
      {
         // Assigned first in the static constructor, so it is set before any caller can read it,
         // unless that construction threw.
         get { return instance_; }
      }


      // ----------------------------------------------------------------------
      // Private members
      // ----------------------------------------------------------------------

      protected static WpmFactoryFactoryImpl instance_;
      private static Hashtable typeMappings_;     


      // ----------------------------------------------------------------------
      // Trace
      // ----------------------------------------------------------------------
      private static readonly TraceComponent tc =
         Tr.Register(typeof(WpmFactoryFactoryImpl),
                     "XmsExternal",
                     "IBM.XMS.NLS.CWSIAXMSMessages");

      static WpmFactoryFactoryImpl() {
          // An XMSException from the instance constructor reaches here wrapped and fails the
          // static constructor. Callers then see TypeInitializationException, and the class cannot
          // be used again in this application domain.
          instance_ = new WpmFactoryFactoryImpl();

          typeMappings_ = new Hashtable();
          
          if (tc.DebugEnabled) {
              Tr.Debug(tc, "@(#) 1.10.1.1 clients/dotnetclient/src/code/XmsImpl/Impl/WpmFactoryFactoryImpl.cs, netClient, nn200, nn200-L140304 09/08/14 17:46:39");
          }

          // Runs after typeMappings_ is created; calling it earlier would throw
          // NullReferenceException on the first write.
          InitializeTypeMappings();
      }

      private WpmFactoryFactoryImpl() {
          try {
              destUtils_ = 
                  MsgDestEncodingUtils.GetInstance(Core.ConnectionType.CT_WPM);

              destCreator_ = 
                  new URIDestinationCreator(Core.ConnectionType.CT_WPM);

              connMetaData_ = 
                  new ConnectionMetaData(Core.ConnectionType.CT_WPM);
            
              connType_ = 
                  Core.ConnectionType.CT_WPM;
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
         typeMappings_["javax.jms.ConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";  // NET default subclass
         typeMappings_["javax.jms.QueueConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";  // NET default subclass
         typeMappings_["javax.jms.TopicConnectionFactory"] =
            "IBM.XMS.Impl.ConnectionFactory";  // NET default subclass
         // The generic destination interface maps to Queue, not Destination, while the
         // implementation class name further down maps to Destination. Keep the two apart when
         // editing.
         typeMappings_["javax.jms.Destination"] =
            "IBM.XMS.Impl.Queue";  // NET default subclass
         typeMappings_["javax.jms.Queue"] = "IBM.XMS.Impl.Queue";
         typeMappings_["javax.jms.Topic"] = "IBM.XMS.Impl.Topic";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedTopicConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedQueueConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsManagedConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsQueueConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsTopicConnectionFactoryImpl"] =
            "IBM.XMS.Impl.ConnectionFactory";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsQueueImpl"] =
            "IBM.XMS.Impl.Queue";
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsTopicImpl"] =
            "IBM.XMS.Impl.Topic";
         // Both the interface names and the provider implementation names are covered, with every
         // connection-factory variant collapsing to the single ConnectionFactory type.
         typeMappings_["com.ibm.ws.sib.api.jms.impl.JmsDestinationImpl"] =
            "IBM.XMS.Impl.Destination";
      }

 
      // ----------------------------------------------------------------------
      // Static GetObject method with References
      // ----------------------------------------------------------------------
      public static Object GetObject(Reference refObj)
      {
         Object returnObject = null;

         // convert the class name with Java package into a class name
         string csharpClassName = refObj.ClassName;
         // Unmapped names stay as given, because the Hashtable indexer returns null for a missing
         // key. They are then resolved directly by Type.GetType, which returns null if nothing
         // matches.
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
            // Uses the instance constructor taking a single ConnectionType, public or not, and
            // invokes it with WPM.
            PropertyContext propertyContext =
                        (PropertyContext) constructor.Invoke(new Object[] {IBM.XMS.Core.ConnectionType.CT_WPM});

            // Set before properties are applied. If SetObjectProperty throws, the exception
            // propagates and this value is never returned.
            returnObject = propertyContext;
            if (propertyContext != null) {

               // Utilize the point-in-time setting of the properties
               Hashtable hashtable = 
                   PropertyMapper.NativeToXms(
                               refObj.Properties, 
                               ConnectionType.CT_WPM,
                               PropertyMapper.ObjectType.AdminObject, 
                               true);

               // Properties are converted from their native names for WPM admin objects, then
               // applied one by one with their keys cast to string.
               foreach (DictionaryEntry entry in hashtable)
               {
                  propertyContext.SetObjectProperty((string)entry.Key, entry.Value);
               }
            }
         }

         // Null only when no type matches or the type does not derive from PropertyContext.
         // PropertyContext itself also gives null, because IsSubclassOf excludes the type itself.
         return returnObject;
      }

   } //eof: public class WpmFactoryFactoryImpl 
}
