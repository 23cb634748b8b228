/*
 * Base factory-factory that hands out the per-connection-type singletons and creates connection
 * factories, queues and topics. Subclasses fill connMetaData_, destUtils_, destCreator_ and
 * connType_ when they are constructed, and the methods here only read those fields. Queue and
 * topic names are checked, trimmed and then parsed by destCreator_ with a queue or topic hint.
 */
using System;
using System.Collections;
using System.Reflection;
using IBM.XMS.Util;
using IBM.XMS.Core;


namespace IBM.XMS.Impl
{
	class XMSFactoryFactoryImpl : XMSFactoryFactory
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(XMSFactoryFactoryImpl),
														"XmsExternal",
														"IBM.XMS.NLS.CWSIAXMSMessages");

		protected IConnectionMetaData connMetaData_;
        protected IMessageDestEncodingUtils destUtils_ = null;
		protected URIDestinationCreator destCreator_;
		protected ConnectionType connType_;

		/// <summary>
		/// Returns the shared instance for WPM, WMQI or WMQ; any other value raises
		/// NotSupportedException.
		/// </summary>
		public static XMSFactoryFactory GetInstance(IBM.XMS.Core.ConnectionType connType)
		{
			switch(connType)
			{
				case ConnectionType.WPM :
					return WpmFactoryFactoryImpl.Instance;
				case ConnectionType.WMQI :
					return WmqiFactoryFactoryImpl.Instance;
				case ConnectionType.WMQ :
					return WmqFactoryFactoryImpl.Instance;
				default :
					throw new NotSupportedException(
						"Connection type " + connType + " not supported.");
			}
		}

		/// <summary>
		/// The same MsgFactory instance is returned whatever the connection type.
		/// </summary>
		public IMessageFactory CreateMessageFactory()
		{
			return MsgFactory.Instance;
		}

		internal virtual IMessageDestEncodingUtils DestEncodingUtils
		{
			get {	return destUtils_; }
		}

		public override IConnectionMetaData MetaData 
		{
			get {	return connMetaData_; }
		}

		/// <summary>
		/// For WMQ, the factory is WmqConnectionFactory, loaded by reflection and built with its
		/// parameterless constructor, public or not. The result is null if that type is missing or
		/// does not implement IConnectionFactory. Other connection types get a ConnectionFactory
		/// for connType_.
		/// </summary>
		public override IConnectionFactory CreateConnectionFactory()
		{
				 if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnectionFactory");

				 IConnectionFactory cf = null;

				 if(connType_ == ConnectionType.WMQ)
				{
					//First try loading it from the internal assembly
                    System.Type t = IBM.XMS.Util.XMSClasses.GetType("IBM.XMS.Client.WMQ", "IBM.XMS.WMQ.WmqConnectionFactory");
                    if (t != null && t.GetInterface("IBM.XMS.IConnectionFactory") != null )
                    {
                        ConstructorInfo ci = t.GetConstructor(System.Reflection.BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, new ParameterModifier[0]);
                        cf = (IConnectionFactory) ci.Invoke(new object[0]);
                    }
				}
				else
					cf = new ConnectionFactory(connType_);

				 if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnectionFactory");

				 return cf;
		}

		public override IDestination CreateQueue(string name)
		{
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "CreateQueue()");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateQueue(): name = " + name);

				if (name == null || name == "" || name == "queue://")
				{
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"INVALID_VALUE_CWSIA0003",
						new Object[]{"Queue name", name},
						null, this, tc, null);
				}

				if ( name.StartsWith ("topic://"))
				{
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"MALFORMED_DESCRIPTOR_CWSIA0047",
						new Object[]{"Queue", name},
						null, this, tc, null); 
				}

				name = name.Trim();
				IDestination dest = destCreator_.CreateDestinationFromString(name, URIDestinationCreator.DEST_TYPE_QUEUE);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateQueue(): Returns Queue: " + dest);

				return dest;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateQueue()");
			}
		}

		public override IDestination CreateTopic(string name)
		{
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "CreateTopic()");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateTopic(): name = " + name);

				if (name == null || name == "" || name == "topic://")
				{
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"INVALID_VALUE_CWSIA0003",
						new Object[]{"Topic name", name},
						null, this, tc, null);
				}

				if ( name.StartsWith("queue://"))
				{
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"MALFORMED_DESCRIPTOR_CWSIA0047",
						new Object[]{"Topic", name},
						null, this, tc, null);
				}

				name = name.Trim();

				IDestination dest = destCreator_.CreateDestinationFromString(name, URIDestinationCreator.DEST_TYPE_TOPIC);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateTopic(): Returns Topic: " + dest);

				return dest;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateTopic()");
			}
		}

	}
}
