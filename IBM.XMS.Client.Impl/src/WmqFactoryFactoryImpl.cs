using System;
using System.Collections;
using System.Resources;
using IBM.XMS.Util;

using IBM.XMS.Admin;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Maps administered-object class names from the Java side onto .NET admin object types and
    /// builds those objects from a Reference; it returns null for any class name it does not know.
    /// </summary>
    class WmqFactoryFactoryImpl : XmsFactoryFactoryImpl
    {

        /// <summary>
        /// XMS trace component for this class
        /// </summary>
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqFactoryFactoryImpl),
                            "XmsExternal",
                            "IBM.XMS.NLS.CWSMQMessages");


        // Collection to store the java class names and vs .Net class name mapping
        private static Hashtable typeMappings_ = new Hashtable();

        /// <summary>
        /// Static initializer
        /// </summary>
        static WmqFactoryFactoryImpl()
        {
            // The mapping table is filled once here, before any GetObject call can read it.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqFactoryFactoryImpl()_ctor(static)");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "@(#) 1.5.1.3 clients/dotnetclient/src/code/ClientImpl/Admin/WmqFactoryFactoryImpl.cs, netClient, nn200, nn200-L140304 13/08/19 09:01:28");

            // Initialize mappings between .NET and Java coonfiguration
            // interface class names for both source and target types
            InitializeTypeMappings();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqFactoryFactoryImpl()_ctor(static)");
        }

        /// <summary>
        /// This is the default (only) constructor.
        /// 
        /// Because an app using WMQ will more commonly be using XMS
        /// then this class extends XmsFactoryFactoryImpl so that same
        /// switching of client impl objects to internal base imple objects can
        /// be done.
        /// </summary>
        public WmqFactoryFactoryImpl()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqFactoryFactoryImpl()");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqFactoryFactoryImpl()");
        }

        // Sets up the mapping between the type names as they are on the sending
        // side and what we need to it be mapped to.
        // For java the sending side is java software
        private static void InitializeTypeMappings()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InitializeTypeMappings()");

            // Java object name mapping
            typeMappings_["com.ibm.mq.jms.MQConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            // The XA, queue and topic variants all map to the one MQConnectionFactory type, so the
            // domain distinction is not carried through to the built object.
            typeMappings_["com.ibm.mq.jms.MQXAConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQTopicConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXATopicConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQQueueConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXAQueueConnectionFactory"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQQueue"] = "IBM.XMS.Admin.Objects.MQQueue";
            typeMappings_["com.ibm.mq.jms.MQTopic"] = "IBM.XMS.Admin.Objects.MQTopic";
            // Connection factory handle class names are mapped to the same connection factory type
            // as the MQ factories above.
            typeMappings_["com.ibm.ejs.jms.JMSConnectionFactoryHandle"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.ejs.jms.JMSQueueConnectionFactoryHandle"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";
            typeMappings_["com.ibm.ejs.jms.JMSTopicConnectionFactoryHandle"] = "IBM.XMS.Admin.Objects.MQConnectionFactory";

            if (tc.EntryEnabled)
                Tr.Exit(tc, "InitializeTypeMappings()");
        }


        /// <summary>
        /// Returns null when the class name is not in the table, when the mapped type is missing or
        /// does not implement XmsPropertyContext, or when a connection factory's TRAN property
        /// equals 2.
        /// </summary>
        public static Object GetObject(Reference refObj)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetObject(IBM.XMS.Admin.Reference)");

            Object anObj = null;
            XmsPropertyContext aCfPropCtx;

            try
            {
                // Reading ClassName here throws NullReferenceException when refObj is null; the
                // finally block still writes the exit trace.
                String classname = refObj.ClassName;

                if (!typeMappings_.ContainsKey(classname))
                    return null;
                else
                {
                    // A key that is present but mapped to null keeps the original Java class name
                    // as the type to look up.
                    if (typeMappings_[refObj.ClassName] != null)
                        classname = (String)typeMappings_[refObj.ClassName];

                    // For the given classname, get its application side representation and populate
                    // it with the attribute name-value pairs (properties) based on the type of the 
                    // app side class.
                    // assume for the moment that the requested class is an extension and
                    // and extract the properties.
                    Type cfClass = XMSClasses.GetType("IBM.XMS.Admin.Objects", classname);

                    if (cfClass != null && cfClass.GetInterface("IBM.XMS.XmsPropertyContext") != null)
                    {
                        // Non-public instance constructors are accepted as well, so admin types
                        // can keep their no-arg constructor internal; a type without one makes
                        // aConst null and the Invoke throws.
                        System.Reflection.ConstructorInfo aConst = cfClass.GetConstructor(
                                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                                                null,
                                                new Type[] { },
                                                null);
                        aCfPropCtx = (XmsPropertyContext)aConst.Invoke(new Object[] { });

                        if (aCfPropCtx != null)
                        {
                            // Check the value of the 'Connection type' and make sure 
                            // the TRAN class is supported against the connection type
                            if (aCfPropCtx is IConnectionFactory)
                            {
                                // The check only runs when TRAN is present; an absent property
                                // never rejects the factory.
                                if (refObj.Properties.ContainsKey("TRAN"))
                                {
                                    Object tran = refObj.Properties["TRAN"];
                                    // Any value that is neither a string nor an int keeps this 2
                                    // and so rejects the factory; a non-numeric string makes
                                    // Convert.ToInt32 throw FormatException.
                                    int tranType = 2; // default value if prop not found
                                    if (tran is String)
                                        tranType = Convert.ToInt32((String)tran);
                                    else if (tran is System.Int32)
                                        tranType = (int)tran;

                                    // A connection type value of 2 is refused by discarding the
                                    // object, which makes GetObject return null instead of
                                    // throwing.
                                    if (tranType == 2)
                                        aCfPropCtx = null;
                                }
                            }

                            if (aCfPropCtx != null)
                            {
                                // Property names are translated from their native form into XMS
                                // names before they are applied.
                                Hashtable ht = IBM.XMS.Impl.PropertyMapper.NativeToXms(refObj.Properties, IBM.XMS.Core.ConnectionType.WMQ, IBM.XMS.Impl.PropertyMapper.ObjectType.AdminObject, true);

                                foreach (DictionaryEntry entry in ht)
                                {
                                    try
                                    {
                                        // Each property is set on its own, so one rejected value
                                        // does not stop the rest from being applied. The table names
                                        // a queue DEST_NAME and a topic DEST_DISCRIM; the destinations
                                        // take the name as XMSC_DESTINATION_NAME.
                                        String key = (String)entry.Key;
                                        if (key == "DEST_NAME" || key == "DEST_DISCRIM") key = "XMSC_DESTINATION_NAME";
                                        aCfPropCtx.SetObjectProperty(key, entry.Value);
                                    }
                                    catch (XMSException)
                                    {
                                        // Rejected properties are skipped silently, and the
                                        // message is only written when entry tracing is on.
                                        if (tc.EntryEnabled)
                                            Tr.Debug(tc, "Ignoring property " + (String)entry.Key + " whose value is " + entry.Value);
                                    }
                                }
                            }
                        }
                        anObj = aCfPropCtx;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetObject(IBM.XMS.Admin.Reference)");
            }

            return anObj;
        }

    } //end of class
} //end of namespace
