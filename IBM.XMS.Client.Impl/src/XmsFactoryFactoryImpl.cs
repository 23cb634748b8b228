using System;
using IBM.XMS.Util;
using IBM.XMS.Client;
using System.Collections;
using System.Reflection;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl{
    ///<summary>
    ///<p>factory class for the XMSFactoryFactory methods.
    /// Its used to return instances of the implementation for a connection type
    ///</p>
    ///</summary>
	internal class XmsFactoryFactoryImpl:XMSFactoryFactory
	{
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsFactoryFactoryImpl), "XmsClientImpl","IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// One factory per connection type, keyed by the integer type; both GetClientFactory
		/// overloads share it, so a factory made by either is returned by the other.
		/// </summary>
		private static readonly Hashtable factories_ = Hashtable.Synchronized(new Hashtable());
        private static readonly Object synchronizer = new Object();


		protected internal int connectionType_;
		protected internal String connectionTypeName_;

		private ProviderFactoryFactory providerFactory_;

		private IBM.XMS.Provider.ProviderXmsFactory providerXmsFactory_;

		///<summary>
        /// method returns an instance of the factory
		///</summary>

        public static XMSFactoryFactory GetClientFactory(int connectionType)
        {
            XmsFactoryFactoryImpl factory = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetClientFactory(int)");

            try
            {
                // The outer lock makes the look-up-then-add a single step, so two threads cannot
                // both create and add a factory for the same type; the synchronised table alone
                // would not prevent that.
                lock (synchronizer)
                {
                        factory = (XmsFactoryFactoryImpl)factories_[connectionType];
                        if (factory == null)
                        {

                            factory = new XmsFactoryFactoryImpl();
                            factory.connectionType_ = connectionType;
                            factory.connectionTypeName_ = XMSClasses.GetAssemblyName(connectionType);

                            Assembly providerAssembly = Assembly.Load(XMSClasses.GetAssemblyFullName(factory.connectionTypeName_));

                            Type providerType = providerAssembly.GetType(XMSClasses.GetTypeName(factory.ConnectionTypeName), true);
                            MethodInfo m = providerType.GetMethod("GetInstance");
                            factory.providerFactory_ = (ProviderFactoryFactory)m.Invoke(null, null);

                            // The factory goes into the cache only once providerXmsFactory_ is set,
                            // so if reading XmsFactory throws, nothing is cached and the next call
                            // tries again.
                            factory.providerXmsFactory_ = factory.providerFactory_.XmsFactory;

                            factories_.Add(connectionType, factory);
                        }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including load and reflection errors, comes back as an XMSException
                // carrying the connection type.
                throw XMSErrUtils.NewException(typeof(XMSException), "XMSCC0091", new object[] { connectionType }, ex, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetClientFactory(int)");
            }
            return factory;
        }

        /// <summary>
		/// method returns an instance of the factory
		///</summary>
        public static XMSFactoryFactory GetClientFactory(string connectionTypeName)
		{
			int connectionType = -1;
			XmsFactoryFactoryImpl factory = null;
			if (tc.EntryEnabled) Tr.Entry(tc, "GetClientFactory(String)");
			try 
			{
				lock (synchronizer)
				{
					// An unknown name fails here and is wrapped in the XMSException below.
					connectionType = XMSClasses.GetConnectionType(connectionTypeName);
					factory = (XmsFactoryFactoryImpl)factories_[connectionType];
					if (factory == null)
					{
							factory = new XmsFactoryFactoryImpl();
							factory.connectionType_ = connectionType;
							factory.connectionTypeName_ = connectionTypeName;
							Type t = XMSClasses.GetType(factory.connectionTypeName_);
							// The provider type must have a public static parameterless
							// GetInstance method; Invoke is given null as target for that reason.
							MethodInfo m = t.GetMethod("GetInstance");
							factory.providerFactory_ = (ProviderFactoryFactory) m.Invoke(null, null);

							//Get the ProviderXMSFactory instance for this connectionType and store it
							//in an instance variable for efficiency in the createXXXX methods
							factory.providerXmsFactory_ = factory.providerFactory_.XmsFactory;
							factories_.Add(connectionType, factory);
					}

				}
			}
			catch (Exception ex)
			{
				throw XMSErrUtils.NewException(typeof(XMSException), "XMSCC0091", new object[] { connectionTypeName }, ex, null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetClientFactory(String)");
			}
			return factory;
		}

		///<summary>
		///creates a connection factory through the provider
		///</summary>
		public override IConnectionFactory CreateConnectionFactory()
		{
			IConnectionFactory connectionFactory = null;
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnectionFactory()");
			try
			{
				connectionFactory = providerXmsFactory_.CreateConnectionFactory();
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnectionFactory()");
			}
			return connectionFactory;
		}

		///<summary>
		///creates a queue through the provider
		///</summary>
		public override IDestination CreateQueue(String name)
		{
			IDestination queue = null;
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueue(String)");
			try
			{
				// The admin type is set again after creation, with 33 for a queue, the same value
				// a destination sets for itself.
				queue = providerXmsFactory_.CreateQueue(name);
				queue.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
					(short)33);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueue(String)");
			}
		return queue;
		}

		///<summary>
		///creates a topic through the provider
		///</summary>
		public override IDestination CreateTopic(String name)
		{
			IDestination topic = null;
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopic(String)");
			try
			{
				// 34 marks a topic, matching the value set in SetDefaultProperties.
				topic = providerXmsFactory_.CreateTopic(name);
				topic.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
					(short)34);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopic(String)");
			}
			return topic;
		}

		///<summary>
		/// method to return the provider factory factory
		///</summary>
		public virtual ProviderFactoryFactory ProviderFactoryFactory
		{
			get 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ProviderFactoryFactory.get()");
					
					if (tc.DebugEnabled) Tr.Debug(tc, "ProviderFactoryFactory.get()", new object[]{providerFactory_});
					return providerFactory_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ProviderFactoryFactory.get()");
				} 
			} // provider
		}

		///<summary>
		///Method to return the message factory
		///</summary>
		protected internal virtual ProviderMessageFactory ProviderMessageFactory
		{
			get 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMessageFactory.get()");
					ProviderMessageFactory messageFactory = providerFactory_.MessageFactory;
					if (tc.DebugEnabled) Tr.Debug(tc, "ProviderMessageFactory.get()" , new object[]{providerFactory_.MessageFactory});
					return messageFactory;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMessageFactory.get()");
				} 

			} 
		}

		///<summary>
		///Method to return the meta data factory
		///</summary>
		protected internal virtual ProviderMetaData ProviderMetaData
		{
			get	
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMetaData.get()");
					ProviderMetaData metaData = providerFactory_.MetaData;
					if (tc.DebugEnabled) Tr.Debug(tc, "ProviderMessageFactory.get()" , new object[]{providerFactory_.MetaData});
					return metaData;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMetaData.get()");
				} 
			}
		}

		///<summary>
		///method to return the connection type
		///</summary>
		public int ConnectionType
		{
			get 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionType.get()");
					if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionType.get()", new object[] {connectionType_});
					return connectionType_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionType.get()");
				}
			}
		}
		
		///<summary>
		///method to return the connection type name
		///</summary>
		public string ConnectionTypeName
		{
			get 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionTypeName.get()");
					if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionTypeName.get()", new object[] {connectionTypeName_});
					return connectionTypeName_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionTypeName.get()");
				} 
			}
		}

		///<summary>
		/// method to return the meta data
		///</summary>
		public override IConnectionMetaData MetaData
		{
			get 
			{
				try 
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "MetaData.get()");
					if (tc.DebugEnabled) Tr.Debug(tc, "MetaData.get()", new object[]{ProviderMetaData});
					// The provider metadata object is cast straight to the client interface, so
					// the provider's metadata type must implement IConnectionMetaData or this
					// throws.
					return (IConnectionMetaData)(object)ProviderMetaData;	
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "MetaData.get()");
				}
			}
		}
	}
}
