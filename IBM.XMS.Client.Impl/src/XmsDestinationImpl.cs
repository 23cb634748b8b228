using System;
using System.Reflection;
using System.Threading;
using IBM.XMS.Client;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
	///<summary>
	/// <p>The <code>XMSDestinationImpl</code> class encapsulates a Destination reference.
    /// It is used as the base class for queue and topic destinations.</p>
	///</summary>
    public class XmsDestinationImpl : XmsPropertyContextImpl, IDestination, IDisposable
	{
		#region private_data

		private static readonly TraceComponent tc = Tr.Register(typeof(XmsDestinationImpl), "XmsClientImpl", "IBM.XMS.NLS.CWSMQMessages");

		private string connectionTypeName_ = null;
		internal ProviderDestination providerDestination_ = null;

		private int useCount_ = 0;
		private readonly object useCountLock_ = new object();

		#endregion private_data

		///<summary>
		/// Constructor for Sub Classing this Class
		///</summary>
		public XmsDestinationImpl()
			: base()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "XmsDestinationImpl()_ctor()");
			try
			{
				Initialise(null, null);
			}
			catch (XMSException ex)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "XmsDestinationImpl()_ctor()");
			}
		}

		///<summary>
		/// Constructor for sub classing this Class
		///</summary>
		public XmsDestinationImpl(string connectionTypeName)
			: base()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "XmsDestinationImpl()_ctor(String)");
			try
			{
				Initialise(connectionTypeName, null);
			}
			catch (XMSException ex)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				throw;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "XmsDestinationImpl()_ctor(String)");
			}
		}

		///<summary>
        /// Constructor for sub classing for this class
		///</summary>
		public XmsDestinationImpl(string connectionTypeName, string name)
			: base()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "XmsDestinationImpl()_ctor(String,String)");
			try
			{
				if (!(this is XmsTemporaryQueueImpl || this is XmsTemporaryTopicImpl))
				{
					if (name == null || name.Length == 0 || name.Equals("queue://") || name.Equals("topic://"))
					{
						// This exception is thrown before Initialise runs, so no default
						// properties or provider destination are set on a rejected object.
						XMSException xex = new XMSException("UNEXPECTED ERROR");
						throw xex;
					}
				}
				Initialise(connectionTypeName, name);

			} // end of try
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "XmsDestinationImpl()_ctor(String,String)");
			}
		}

        /// <summary>
        /// <p>Sets the connection type name.</p>
        /// <remarks>
        /// This method sets the type name of the connection that is being used for XMS to the specified
        /// value.
        /// </remarks>
        /// </summary>
        /// 
		public virtual string ConnectionTypeName
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionTypeName.get()");
				if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionTypeName.get(),value = " + connectionTypeName_);
				if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionTypeName.get()");
				return connectionTypeName_;
			}
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionTypeName.set()");

				try
				{
					connectionTypeName_ = value;
					if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionTypeName.get(),value = " + value);
					// The name is stored in the field before the property is written, so a failing
					// property write still leaves connectionTypeName_ changed.
					try
					{
						SetStringProperty("XMSC_CONNECTION_TYPE_NAME", value);
					}
					catch (XMSException ex)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, ex);
						throw ex;
					}

					// cfound can only stay false if GetConnectionType returns without throwing and
					// SetIntProperty then fails without an XMSException, in which case that
					// exception leaves the setter anyway; the check below only rejects a name when
					// no exception was raised.
					bool cfound = false;
					try
					{
						SetIntProperty("XMSC_CONNECTION_TYPE", XMSClasses.GetConnectionType(connectionTypeName_));
						cfound = true;
					}
					catch (XMSException ex)
					{
						if (tc.DebugEnabled) Tr.Exception(tc, ex);
						throw ex;
					}


					if (!cfound)
					{
						throw XMSErrUtils.NewException(typeof(XMSException), "Unknown connection type name", new object[] { value }, null, null);
					}

				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionTypeName.set()");
				} // end of try
			}
		}


        /// <summary>
        /// <p>Gets the name of the destination.</p>
        /// <remarks>
        /// This method retrieves the name of the destination as a URI,
        /// as reported by the provider destination.
        /// </remarks>
        /// </summary>

		public virtual string DestinationName
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "DestinationName.get()");
				// The name comes from the provider destination, so this is null until one has been
				// created.
				string value = ToURI();
				if (tc.DebugEnabled) Tr.Debug(tc, "DestinationName.get(), value = " + value);
				if(tc.EntryEnabled) Tr.Exit(tc, "DestinationName.get()");
				return value;
			}
		}

		
		public virtual int UseCount
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "UseCount.get()");
				if (tc.EntryEnabled) Tr.Exit(tc, "UseCount.get()");
				// Read without the lock or Interlocked, so a caller may see a value that is about
				// to change.
				return useCount_;
			}
		}

        /// <summary>
        /// <p>Gets the name of the destination.</p>
        /// <remarks>
        /// This method retrieves the name of the destination.If the message
        /// is to be sent to a queue called TestMessage , the destination should be
        /// returned as "TestMessage".
        /// </remarks>
        /// </summary>
        /// 
		public virtual string Name
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Name.get()");
				try
				{
					// Once a provider destination exists its name wins over the
					// XMSC_DESTINATION_NAME property.
					if (providerDestination_ != null)
					{
						string value = providerDestination_.Name;
						if (tc.DebugEnabled) Tr.Debug(tc, "Name.get(), value = " + value);
						return value;
					}
					else
					{
						try
						{
							string value = GetStringProperty("XMSC_DESTINATION_NAME");
							if (tc.DebugEnabled) Tr.Debug(tc, "Name.get(), value = " + value);
							return value;
						}
						catch (XMSException ex)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, ex);
							// A failed property lookup gives null rather than an exception.
							return null;
						} //end of try
					}
				} // end of try
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Name.get()");
				} // end of try


			} // end of get 


			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Name.set()");
				try
				{
					try
					{
						// Only the property is set; an existing provider destination keeps its own
						// name, and the getter prefers that one.
						SetStringProperty("XMSC_DESTINATION_NAME", value);
					}
					catch (XMSException ex)
					{
						// A failed write is traced and swallowed, so the caller gets no sign that
						// the name was not stored.
						if (tc.DebugEnabled) Tr.Exception(tc, ex);
					}
				} // end of try
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Name.set()");
				} // end of try


			} // end of set
		} // end of Name

        /// <summary>
        /// <p>Gets the type of lthe destination.</p>
        /// <remarks>
        /// This method gets the type of the destination.
        /// </remarks>
        /// </summary>
        /// 
		public virtual DestinationType TypeId
		{
			get
			{
				// Within the Provider we need the details of whether someting is a
				// topic or a queue, so it has to be reported here.  You can't cast to
				// this object to the IDestination interface and check the type described
				// here in the spec because this class implements ALL of the interfaces

				if (tc.EntryEnabled) Tr.Entry(tc, "TypeId.get()");
				if (tc.EntryEnabled) Tr.Exit(tc, "TypeId.get()");


				// The actual instance type is used to distinguish this.

				if ((this is XmsTopic) || (this is XmsTemporaryTopicImpl))
				{
					return DestinationType.TOPIC;
				}
				else
				{
					return DestinationType.QUEUE;
				}

			}
		}

        /// <summary>
        /// <p>Initializes the destination Class.</p>
        /// </summary>
        /// 
		virtual public void Initialise(string connectionTypeName, string name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Initialise(String, String)", new object[] { connectionTypeName, name });
			try
			{
				bool isTemporary = false;
				// Defaults are written first so they exist even when no connection type is given
				// and no provider destination is made.
				SetDefaultProperties();
				// With a null connection type name nothing else is set up; the provider
				// destination is then made lazily through GetProviderDestination.
				if (connectionTypeName != null)
				{
					// Remember the connection type name, as it is required later.

					connectionTypeName_ = connectionTypeName;

					// Now we need to convert this to the destination type expected
					// by the later on Provider code.

					int type = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
					// A queue class gets the queue type and a topic class the topic type; any other class
					// keeps the unknown type.
					if (this is XmsQueue || this is XmsTemporaryQueueImpl)
					{
						type = ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE; // queue
					}
					else
					{
						if (this is XmsTopic || this is XmsTemporaryTopicImpl)
						{
							type = ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC; // topic
						} // if lse If XmsTopic or XmsTemporaryTopicImpl
					} // endif

					if (this is XmsTemporaryQueueImpl || this is XmsTemporaryTopicImpl)
					{
						isTemporary = true;
					}

					// If we have a WMQ client, then create a WMQ specific ProviderDestination subclass
					// of this object.  The connection type name is set on this object BEFORE
					// the ProviderDestination is made.

					if (connectionTypeName == "IBM.XMS.WMQ")
					{
						Assembly a = Assembly.Load(XMSClasses.GetAssemblyFullName("IBM.XMS.WMQ"));
						if (a == null)
						{
							Exception e = new Exception("FATAL ERROR : Could not load the NMQI Assembly -->IBM.XMS.WMQ");
							throw e;
						}

						// The arguments must match the provider constructor in order: temporary
						// flag, destination type, name, owner.
						providerDestination_ = (ProviderDestination)a.CreateInstance("IBM.XMS.WMQ.WmqDestination", true,
							BindingFlags.CreateInstance, null,
							new object[] { isTemporary, type, name, this }, System.Globalization.CultureInfo.CurrentCulture, null);
						SetProviderDestination(providerDestination_);
					}
					else
					{
						// Just take the default case - create a destination provider and then create an instance of
						// the Destination Provider.

						if (name == null)
						{
							SetProviderDestination();
						}
						else
						{
							SetProviderDestination(name);
						}
					} // else
				} // if we have a connection type name.

			} //Enmd of try

			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Initialise(String, String)");

			} // End of try

		}


		//---------------------------------------------------------------------
		// SetProviderDestination        
		//---------------------------------------------------------------------
        /// <summary>
        /// <p>Sets the provider for the destination.</p>
        /// </summary>
        /// 
		virtual public void SetProviderDestination()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination()");
			try
			{
				SetProviderDestination((string)null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination()");
			}

		}//-- end ProviderDestinationImpl.SetProviderDestination() ---------------


		//---------------------------------------------------------------------
		// SetProviderDestination        
		//---------------------------------------------------------------------
        /// <summary>
        /// <p>Sets the queue,topic or temporary provider for the destination.</p>
        /// </summary>
        /// 
		virtual public void SetProviderDestination(string name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination(String)");
			try
			{
				// A destination already present is never replaced here, so repeated calls create
				// at most one provider destination.
				if (providerDestination_ == null)
				{

					// Only create the provider destination if it has not already been
					// created elsewhere.  For example, by Initialise for WMQ.

					ProviderFactoryFactory pff = ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName_)).ProviderFactoryFactory;
					int theProviderDestType = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
					// Same type mapping as in Initialise: queue, topic, otherwise unknown.
					if (this is XmsQueue || this is XmsTemporaryQueueImpl)
					{
						theProviderDestType = ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE; // queue
					}
					else
					{
						if (this is XmsTopic || this is XmsTemporaryTopicImpl)
						{
							theProviderDestType = ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC; // topic
						} // if lse If XmsTopic or XmsTemporaryTopicImpl
					} // endif
					SetProviderDestination(pff.CreateProviderDestination(theProviderDestType, name, this));
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination(String)");
			}
		}//-- end ProviderDestinationImpl.SetProviderDestination(string) ---------

        /// <summary>
        /// <p>Sets the provider for the destination.</p>
        /// </summary>
        /// 
		virtual public void SetProviderDestination(ProviderDestination providerDest)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetProviderDestination(ProviderDestination)");
			providerDestination_ = providerDest;
			if (tc.EntryEnabled) Tr.Exit(tc, "SetProviderDestination(ProviderDestination)");

		}//-- end ProviderDestinationImpl.SetProviderDestination(ProviderDestination) ---------

        /// <summary>
        /// <p>gets the provider for the destination.</p>
        /// </summary>
        ///
		virtual public ProviderDestination GetProviderDestination()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetProviderDestination()");
			try
			{
				// Makes sure a provider destination exists before returning it; an existing one is
				// kept as it is.
				SetProviderDestination();
				return providerDestination_;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetProviderDestination()");
			}

		}//-- end ProviderDestinationImpl.GetProviderDestination() ---------

        /// <summary>
        /// <p> this method is used to obtian the exact string which is used as the queue / topic following a Lookup
		/// or equivalent operation in an administration domain. </p>
        /// </summary>
        ///
		override public String ToString()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");
			try
			{
				String uri = ToURI();
				// Before a provider destination exists the URI is null, so the default object text
				// is used instead.
				uri = uri == null ? base.ToString() : uri;
				return uri;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
			} // End of try
		}
		protected internal virtual string ToURI()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ToURI()");
			string value = null;
			try
			{
				if (providerDestination_ != null)
				{
					value = providerDestination_.ToURI();
				}
			}
			catch (XMSException ex)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				throw ex;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ToURI()");
			} // End of try

			return value;

		}


		public virtual void IncrementUseCount()
		{

			if (tc.EntryEnabled) Tr.Entry(tc, "IncrementUseCount()");
			// Interlocked keeps concurrent increments and decrements from losing counts.
			Interlocked.Increment(ref this.useCount_);
			if (tc.EntryEnabled) Tr.Exit(tc, "IncrementUseCount()");
		}


		public virtual void DecrementUseCount()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DecrementUseCount()");
			// The check below reads the field again instead of the value Interlocked returned, so
			// another thread may have changed it in between.
			Interlocked.Decrement(ref this.useCount_);

			// A count below zero means more decrements than increments; the count is left negative
			// when the exception is thrown.
			if (useCount_ < 0)
			{
				Exception e = XMSErrUtils.NewException(typeof(XMSException), "XJ005001 - UseCount on Destination is invalid", new object[] { useCount_ }, null, null);
				throw e;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "DecrementUseCount()");

		}

		protected internal virtual void SetDefaultProperties()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetDefaultProperties()");
			try
			{


				// 33 marks a queue, 34 a topic and 36 any other destination, matching the values
				// CreateQueue and CreateTopic write.
				if (this is XmsQueue)
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
						33);

				}
				else if (this is XmsTopic)
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
						34);
				}
				else
				{
					SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
						36);
				}

				// -2 in these three properties marks the value as not set for this destination.
				SetIntProperty("deliveryMode",
					-2);                 	// unknown by default

				SetLongProperty("timeToLive",
					-2L);    // unknown by default

				SetIntProperty("priority",
					-2);                             // unknown by default

			} // EMD OF TRY

			catch (XMSException ex)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				throw XMSErrUtils.NewException
					(typeof(XMSException), "XJ005008", new Object[] { "Exception Received", ex }, ex, null);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetDefaultProperties()");
			} // end of try
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only temporary destinations are deleted on dispose; named queues and topics are left
			// untouched.
			if (disposing && this is TemporaryDestinationInternal)
				((TemporaryDestinationInternal)this).Delete();
		}
	}
}
