/*
 * Provides the single WMQ factory-factory and rebuilds WMQ administered objects from Reference
 * entries. Static setup creates instance_, whose constructor fills the inherited encoder, URI
 * creator and metadata for WMQ, and then fills typeMappings_, which maps JMS-style class names to
 * WMQ type names. GetObject uses that table to create the mapped type by reflection and copy the
 * reference's translated properties onto it.
 */
using System;
using System.Reflection;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Admin;

namespace IBM.XMS.Impl
{

	class WmqFactoryFactoryImpl : XMSFactoryFactoryImpl
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqFactoryFactoryImpl),
														"XmsExternal",
														"IBM.XMS.NLS.CWSIAXMSMessages");

		protected static WmqFactoryFactoryImpl instance_ = new WmqFactoryFactoryImpl();

		private static Hashtable typeMappings_ = new Hashtable();

		/// <summary>
		/// Static field initializers run before this body, so instance_ is built before the
		/// mappings are filled; its constructor does not read them.
		/// </summary>
		static WmqFactoryFactoryImpl()
		{
			if (tc.DebugEnabled)
				Tr.Debug(tc,
                    "@(#) 1.6.1.1 clients/dotnetclient/src/code/XmsImpl/Impl/WmqFactoryFactoryImpl.cs, netClient, nn200, nn200-L140304 09/08/14 17:23:18");

            InitializeTypeMappings();
		}

		private WmqFactoryFactoryImpl()
		{
			try
			{
				destUtils_ = MsgDestEncodingUtils.GetInstance(ConnectionType.WMQ);
				destCreator_ = new URIDestinationCreator(ConnectionType.WMQ);
				connMetaData_ = new ConnectionMetaData (ConnectionType.WMQ);
				connType_ = ConnectionType.WMQ;
			}
			catch (XMSException xe)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "ERROR: failed to initialise destEncodingUtils: " + xe);
                // Thrown while instance_ is being initialised, so it surfaces as a
                // TypeInitializationException on first use of the class.
                throw new Exception("Failed to initialize MsgDestEncodingUtils", xe);
			}
		}


		public static XMSFactoryFactoryImpl Instance
		{
			get { return instance_; }
		}

        /// <summary>
        /// All six connection-factory variants, XA included, map to the one WmqConnectionFactory
        /// type.
        /// </summary>
        private static void InitializeTypeMappings()
        {
            typeMappings_["com.ibm.mq.jms.MQConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXAConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";

            typeMappings_["com.ibm.mq.jms.MQTopicConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXATopicConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";

            typeMappings_["com.ibm.mq.jms.MQQueueConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";
            typeMappings_["com.ibm.mq.jms.MQXAQueueConnectionFactory"] = "IBM.XMS.WMQ.WmqConnectionFactory";

            typeMappings_["com.ibm.mq.jms.MQQueue"] = "IBM.XMS.WMQ.WmqQueue";
            typeMappings_["com.ibm.mq.jms.MQTopic"] = "IBM.XMS.WMQ.WmqTopic";
        }


		/// <summary>
		/// Returns null when the reference's class name is not in the table, or when the mapped
		/// type cannot be loaded or does not implement IPropertyContext. The object is made through
		/// its parameterless constructor, public or not, and then receives the reference's
		/// properties translated by PropertyMapper.NativeToXms.
		/// </summary>
		public static object GetObject(IBM.XMS.Admin.Reference refObj)
		{
            object obj = null;
            string className = refObj.ClassName;
                        
            if (!typeMappings_.ContainsKey(className))
            {
                return null;
            }

            if (typeMappings_[refObj.ClassName] != null)
            {
                className = (string)typeMappings_[refObj.ClassName];
            }

            //First try loading it from the internal assembly
            System.Type t = IBM.XMS.Util.XMSClasses.GetType("IBM.XMS.Client.WMQ", className);
            if (t != null && t.GetInterface("IBM.XMS.IPropertyContext") != null)
            {
                ConstructorInfo ci = t.GetConstructor(System.Reflection.BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, new ParameterModifier[0]);
                IPropertyContext propObject = (IPropertyContext)ci.Invoke(new object[0]);

                if (propObject != null)
                {
                    ConnectionType ctype = ConnectionType.WMQ;

                    // For connection factories, TRAN is read from a string or an int, and defaults
                    // to 2 for any other type. A value of 2 makes the result null. For example,
                    // TRAN="1" on an MQXAQueueConnectionFactory reference yields a configured
                    // WmqConnectionFactory, while TRAN="2" yields null. A non-numeric string makes
                    // Convert.ToInt32 throw FormatException.
                    if (propObject is IConnectionFactory && refObj.Properties.ContainsKey("TRAN"))
                    {
                        object ob = refObj.Properties["TRAN"];
                        int transType = 2;
                        if (ob is string)
                        {
                            transType = Convert.ToInt32((string)ob);
                        }
                        else if (ob is int)
                        {
                            transType = (int)ob;
                        }
						if (transType == 2)
						{
							propObject = null;
						}
                    }   

                    if (propObject != null)
                    {
                        Hashtable ourProps = PropertyMapper.NativeToXms(refObj.Properties, ctype, PropertyMapper.ObjectType.AdminObject, true);
                        foreach (DictionaryEntry de in ourProps)
                            propObject.SetObjectProperty((string)de.Key, de.Value);
                    }
                }
                obj = propObject;
            }

            return obj;
        }
    }
}
