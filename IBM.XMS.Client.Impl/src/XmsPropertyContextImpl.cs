using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// This class supports XMS Property contexts.
	/// </summary>
	[Serializable]
	public class XmsPropertyContextImpl : XmsReadablePropertyContextImpl, XmsPropertyContext, IBM.XMS.Provider.ProviderPropertyContextCallback
	{
		/// <summary>
		/// Construct Us
		/// </summary>
		public XmsPropertyContextImpl() : base()
		{
		}

		/// <summary>
		/// Construct Us
		/// </summary>
		/// <param name="propsTable">propsTable</param>
		/// <param name="doCopy">doCopy</param>
		public XmsPropertyContextImpl(Hashtable propsTable, bool doCopy) : base(propsTable, doCopy)
		{
		}

		// trace component for this class
		private static readonly TraceComponent tc = Tr.Register(typeof(XmsPropertyContextImpl), "XmsClientImpl", "IBM.XMS.NLS.CWSMQMessages");

		//our provider Context
		private XmsPropertyContext providerPropertyContext_ = null;

		//Flag indicating if the provider cache is syched with us
		private bool providerCacheSynched_ = false;

		/// <summary>
		/// ProviderPropertyContext
		/// </summary>
		public virtual XmsPropertyContext ProviderPropertyContext
		{
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProviderPropertyContext.set()");

				this.providerPropertyContext_ = value;

				if (ProviderCachingEnabled)
					InitCache();

				if (tc.EntryEnabled) Tr.Exit(tc, "ProviderPropertyContext.set()");

			}
		}


		/// <summary>
		/// Sets a table of properties
		/// </summary>
		/// <param name="value">A Hashtable of property values</param>
		public virtual Hashtable BatchProperties
		{
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "BatchProperties.set()");

				try
				{

					// All the current properties will be copied to this if we need to throw an exception to 
					// rollback to the last known good set of properties
					Hashtable rollback = Hashtable.Synchronized(new Hashtable());

					//Copy in the current values to the rollback
					lock(value)
					{
						// Each key is applied without validation and its prior value saved first,
						// so the whole batch is in place before any check runs and can be restored
						// if one fails.
						IEnumerator i = value.Keys.GetEnumerator();
						while (i.MoveNext())
						{
							object key = i.Current;

							// The prior value comes through GetObjectProperty, so for destinations
							// and connection factories it reflects the provider cache and
							// canonical mapping rather than only the local table.
							object previousValue = GetObjectProperty((string) key);

							//We have to use the indexer or Collections will throw a duplicate entry exception!
							rollback[key] = previousValue;

							// Validation is skipped here on purpose; the second pass checks every
							// key and collects all failures instead of stopping at the first.
							SetObjectPropertyInternal((string) key, value[key], false);
						}
					}

					bool validationPassed = true;

					//Collect validation errors
					ArrayList validationErrors = ArrayList.Synchronized(new ArrayList(10));

					String validationFailure = null;

					lock (value) 
					{
						IEnumerator i = value.Keys.GetEnumerator();
						while (i.MoveNext())
						{
							object key = i.Current;

							// Destinations and connection factories are checked through the
							// provider context directly; a false result or an XMSException both
							// count as a failure, and null values are skipped rather than
							// rejected.
							if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination ||
								this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory)
							{
								bool result = true;
								try
								{
									if(value[key] != null)
									{
										result = providerPropertyContext_.ValidateProperty((string)key, value[key]);
									}
									else
									{
										if (tc.DebugEnabled)
										{
											Tr.Debug(tc, "Ignoring key " + key.ToString() + " since value[" + key.ToString() + "] is NULL");
										}
									}
								}
								catch(XMSException)
								{
									result = false;
								}
								if (!result)
								{
									validationPassed = false;

									validationErrors.Add((string) key + " (" + value[key] + ")");
								}
							}
							else
							{
								// Other contexts go through ValidateProperty, which passes
								// everything when no provider context is set. A false return or an
								// XMSException both count as a failure here.
								try
								{
									if (!ValidateProperty((string) key, value[key]))
									{
										validationPassed = false;

										validationErrors.Add((string) key + " (" + value[key] + ")");
									}
								}
								catch(XMSException)
								{
									validationPassed = false;

									validationErrors.Add((string) key + " (" + value[key] + ")");
								}
							}
						}

						// Cross-property checks run once, after all values are in place, because
						// they compare values against each other. A non-null result names what
						// failed.
						if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination ||
							this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory)
						{
							validationFailure = ((IValidationInterface)providerPropertyContext_).CrossPropertyValidate();
						}
					}

					// On failure every key in the batch is restored to its value before the batch.
					// Restoring bypasses validation, so a prior value the checks would now reject
					// is still written back.
					if (!validationPassed)
					{
						//Rollback all the changes
						IEnumerator i = rollback.Keys.GetEnumerator();
						while (i.MoveNext())
						{
							object key = i.Current;
							Object prevValue = rollback[key];
							SetObjectPropertyInternal((string) key, prevValue, false);
						}

						// The message lists each rejected key with its value, separated by commas,
						// for example "Validation failed for A (1), B (x)".
						if (validationErrors.Count > 0)
						{
							String validationFailures = "Validation failed for ";

							for(int j = 0; j < validationErrors.Count; j++)
							{
								validationFailures = validationFailures + validationErrors[j];
								if (j + 1 < validationErrors.Count)
									validationFailures = validationFailures + ", ";
							}

							throw new XMSException(validationFailures);
						}
					}

					// Cross-property failure rolls back the same way, but only when the per-key
					// checks passed, since otherwise the earlier branch has already thrown.
					if (validationFailure != null)
					{
						//Rollback all the changes
						IEnumerator i = rollback.Keys.GetEnumerator();
						while (i.MoveNext())
						{
							object key = i.Current;
							Object prevValue = rollback[key];
							SetObjectPropertyInternal((string) key, prevValue, false);
						}

						String validationFailures = "Cross-property validation failed for " + validationFailure;

						Hashtable messageParams = new Hashtable();
						messageParams.Add("XMSC_INSERT_PROPERTY", validationFailures);
						throw XMSErrUtils.NewException(typeof(XMSException), "", new object[] { messageParams }, null, null);
					}
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "BatchProperties.set_()");

				}
			}
		}


		/// <summary>
		/// Accesses the <see cref="Hashtable"/> associated with this collection.
		/// </summary>
		/// <value>
		/// <see cref="Hashtable"/> object associated with this collection property
		///  value.
		/// </value>
		protected internal override Hashtable Properties
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Properties.get()");

				// Reading the table first pulls current values from the provider cache, so callers
				// never see stale local entries after cached writes.
				if (this.ProviderCachingEnabled)
					FlushCache();

				if (tc.EntryEnabled) Tr.Exit(tc, "Properties.get()");

				return base.Properties;
			}
		}

		/// <summary>
		/// getter for the property
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal virtual object this[string name]
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "this.get()");

				if (tc.EntryEnabled) Tr.Exit(tc, "this.get()");

				return this.GetObjectProperty(name);
			}
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "this.set()");

				this.SetObjectProperty(name, value);

				if (tc.EntryEnabled) Tr.Exit(tc, "this.set()");

			}
		}

		private bool ProviderCachingEnabled
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProviderCachingEnabled.get()");

				if (tc.EntryEnabled) Tr.Exit(tc, "ProviderCachingEnabled.get()");

				// Caching needs both a destination or connection factory and an IPropertyCache
				// implementation; all three conditions are required.
				if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination ||
					this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory)
					if (this.providerPropertyContext_ is IPropertyCache)
						return true;
				return false;
			}
		}

		/// <summary>
		/// Does a property allready exist
		/// </summary>
		/// <param name="name">Name of the property to test</param>
		/// <returns>True if the specified property exists, otherwise false</returns>
		public override bool PropertyExists(string name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExits(String)");

			bool result = false;

			// The provider cache is consulted first; the local table is checked only when the
			// cache does not report the name.
			if (this.providerPropertyContext_ is IPropertyCache)
			{
				result = ((IPropertyCache)providerPropertyContext_).ContainsCachedValue(name);
			}

			if (!result)
			{
				result = base.PropertyExists(name);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExits(String)");

			return result;
		}

		/// <summary>
		/// SetBytesProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetBytesProperty(string name, byte[] value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetBytesProperty(String,byte[])");

			SetObjectProperty(name, value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetBytesProperty(String,byte[])");

		}

		/// <summary>
		/// SetBooleanProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetBooleanProperty(string name, bool value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetBooleanProperty(String,bool)");

			SetObjectProperty(name, value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetBooleanProperty(String,bool)");

		}

		/// <summary>
		/// SetByteProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetByteProperty(string name, byte value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetByteProperty(String,byte)");

			SetObjectProperty(name, value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetByteProperty(String,byte)");

		}

		/// <summary>
		/// SetSignedByteProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetSignedByteProperty(string name, Int16 value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetSignedByteProperty(String,Int16)");

			// The value must fit a signed byte, -128 to 127. A negative value is then stored as
			// its two's complement byte, so -1 becomes 255.
			if (value < SByte.MinValue || value > SByte.MaxValue)
			{
				Hashtable messageParams = new Hashtable();
				messageParams["XMSC_INSERT_VALUE"] = value;
				messageParams["XMSC_INSERT_TYPE"] = name;
				XMSException ex = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new Object[] { messageParams }, null, this, tc, null);
				if (tc.DebugEnabled) Tr.Exception(tc, ex);
				throw ex;
			}
			SetByteProperty(name, (byte)value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetSignedByteProperty(String,Int16)");

		}

		/// <summary>
		/// SetCharProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetCharProperty(string name, Char value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetCharProperty(String,Char)");

			SetObjectProperty(name, value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetCharProperty(String,Chat)");

		}

		/// <summary>
		/// SetShortProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetShortProperty(string name, Int16 value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetShortProperty(String,byte[])");

			SetObjectProperty(name, value);

			if (tc.EntryEnabled) Tr.Exit(tc, "SetShortProperty(String,byte[])");

		}

		/// <summary>
		/// SetIntProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetIntProperty(string name, Int32 value)
		{
			SetObjectProperty(name, value);
		}

		/// <summary>
		/// SetLongProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetLongProperty(string name, Int64 value)
		{
			SetObjectProperty(name, value);
		}

		/// <summary>
		/// SetFloatProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetFloatProperty(string name, float value)
		{
			SetObjectProperty(name, value);
		}

		/// <summary>
		/// SetDoubleProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetDoubleProperty(string name, double value)
		{
			SetObjectProperty(name, value);
		}

		/// <summary>
		/// SetStringProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetStringProperty(string name, String value)
		{
			SetObjectProperty(name, value);
		}

		/// <summary>
		/// SetObjectProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void SetObjectProperty(string name, object value)
		{
			SetObjectPropertyInternal(name, value, /*validationEnabled*/ true);
		}

		/// <summary>
		/// SetObjectPropertyInternal
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="validationEnabled"></param>
		private void SetObjectPropertyInternal(string name, object value, bool validationEnabled)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectPropertyInternal(name, value,validationEnabled)");

			try
			{
				//Raise an exception if a Read Only property has been modified
				if (IsReadOnlyProperty(name))
				{
					XMSException readOnlyException = new XMSException("XMSCC0045: trying to set value on read only property: " + name);

					if (tc.DebugEnabled) Tr.Exception(tc, readOnlyException);

					throw readOnlyException;
				}
				if (validationEnabled)
				{
					bool valid = ValidateProperty(name, value);

					if (!valid)
					{
						XMSException validationException = new XMSException(
							"Value " + (value == null ? "<null>" : value.ToString()) +
							" not valid for property: " + name
							);
						throw validationException;
					}
				}

				// For destinations and connection factories the name and value are first mapped to
				// canonical form and written to the provider cache. The local table is used only
				// when the cache refuses the value.
				if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination ||
					this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory)
				{
					string lname = name;//local name
					object lvalue = value;//local value

					ArrayList transformationData = ((IValidationInterface)providerPropertyContext_).MapToCanonical(name, value);

					// A non-null mapping result holds the canonical name at index 0 and the
					// canonical value at index 1.
					if (transformationData != null)
					{
						lname = (string)transformationData[0];
						lvalue = transformationData[1];
					}

					bool setCachedValueSucceed = false;
					lock (providerPropertyContext_)
					{
						setCachedValueSucceed = ((IPropertyCache)providerPropertyContext_).SetCachedValue(lname, lvalue);
					}

					if (!setCachedValueSucceed)
						lock (this.Properties)
						{
							if (this.Properties.Contains(lname))
								this.Properties[lname] = lvalue;
							else
								this.Properties.Add(lname, lvalue);
						}
					else
						providerCacheSynched_ = false;
				}
				else
				{
					lock (this.Properties)
						this.Properties[name] = value;
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectPropertyInternal(name, value,validationEnabled)");

			}
		}

		private bool IsReadOnlyProperty(string property)
		{
			bool isReadOnly = false;
			string methodPrototype = "IsReadOnlyProperty(property)";

			if (tc.EntryEnabled) Tr.Entry(tc, methodPrototype);
			// Each provider kind has its own list of fixed names. The checks are independent ifs,
			// so a context matching several kinds is checked against each list.
			if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnection)
				foreach (string connectionProperty in readOnlyConnectionProperties)
					if (connectionProperty.Equals(property) && PropertyExists(property))
					{
						isReadOnly = true;
						break;
					}
			if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderMessageConsumer)
				foreach (string consumerProperty in readOnlyConsumerProperties)
					if (consumerProperty.Equals(property) && PropertyExists(property))
					{
						isReadOnly = true;
						break;
					}
			if (this.providerPropertyContext_ is IBM.XMS.Provider.ProviderSession)
				foreach (string sessionProperty in readOnlySessionProperies)
					if (sessionProperty.Equals(property) && PropertyExists(property))
					{
						isReadOnly = true;
						break;
					}
			if (tc.EntryEnabled) Tr.Exit(tc, methodPrototype);

			return isReadOnly;
		}

		/// <summary>
		/// GetObjectProperty
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override object GetObjectProperty(string name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty(name)");

			try
			{
				// Contexts other than destinations and connection factories read only the local
				// table.
				if (!(this.providerPropertyContext_ is IBM.XMS.Provider.ProviderDestination) &&
					!(this.providerPropertyContext_ is IBM.XMS.Provider.ProviderConnectionFactory))
					return base.GetObjectProperty(name);
				if (this.providerPropertyContext_ != null)
				{
					//Try to get the value from the cache

					object result = ((IPropertyCache)providerPropertyContext_).GetCachedValue(name);

					// A null from the cache means "not cached", so a property whose value really
					// is null falls through to the canonical lookup.
					if (result != null)
						return result;

					//Try to get the value from our catch if none found on provider

					string canKey = ((IValidationInterface)providerPropertyContext_).GetCanonicalKey(name);

					// The canonical key is tried in the cache and then in the local table, and the
					// result is mapped back to the form expected for the requested name.
					result = ((IPropertyCache)providerPropertyContext_).GetCachedValue(canKey);

					if (result == null)
						result = base.Properties[canKey];

					return ((IValidationInterface)providerPropertyContext_).MapFromCanonical(name, result);
				}
				return base.GetObjectProperty(name);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty(name)");

			}
		}

		/// <summary>
		/// ValidateProperty
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public virtual bool ValidateProperty(string name, object value)
		{
			// With no provider context every value is accepted.
			return providerPropertyContext_ == null || providerPropertyContext_.ValidateProperty(name, value);
		}

		/// <summary>
		/// initialise the provider cache
		/// </summary>
		protected internal virtual void InitCache()
		{
			//we know all the properties we have exist in the cache
			//because it is synced with our props
			Hashtable pcache = base.Properties;

			IEnumerator i = pcache.Keys.GetEnumerator();
			while (i.MoveNext())
			{
				object key = i.Current;
				object val = pcache[key];

				((IPropertyCache)providerPropertyContext_).SetCachedValue((string)key, val);
			}
		}

		/// <summary>
		/// flush the cache
		/// </summary>
		protected internal virtual void FlushCache()
		{
			// The copy from the cache into the local table happens only when a cached write has
			// marked it stale, and the flag is then set to avoid repeated copies.
			if (this.ProviderCachingEnabled)
				if (!this.providerCacheSynched_)
				{
					Hashtable ourProps = base.Properties;

					((IPropertyCache)providerPropertyContext_).GetCachedValueAll(ourProps);

					this.providerCacheSynched_ = true;
				}
		}

		/// <summary>
		/// Clear the collection of all properties
		/// </summary>
		public virtual void Clear()
		{
			// Both stores are cleared, because a value left in the provider cache would still be
			// returned by GetObjectProperty and PropertyExists.
			if (this.providerPropertyContext_ is IPropertyCache)
			{
				((IPropertyCache)providerPropertyContext_).ClearCachedValueAll();
			}

			Properties.Clear();
		}

		/// <summary>
		/// Check if the collection contains the specific key
		/// </summary>
		/// <param name="key">Object which will be used as a key</param>
		/// <returns></returns>
		public virtual bool Contains(object key)
		{
			// This goes through Properties, so the cache is flushed first; GetEnumerator, Keys and
			// CopyTo read base.Properties and skip that flush.
			bool contains = Properties.Contains(key);

			return contains;
		}

		/// <summary>
		/// Check if the collection contains the specific value
		/// </summary>
		/// <param name="value">Value to check</param>
		/// <returns></returns>
		public virtual bool ContainsValue(object value)
		{
			bool containsValue = Properties.ContainsValue(value);

			return containsValue;
		}

		/// <summary>
		/// Is the collection empty
		/// </summary>
		/// <returns></returns>
		public virtual bool IsEmpty()
		{
			bool isEmpty = (Properties.Count == 0);

			return isEmpty;
		}

		/// <summary>
		/// Add an object to the collection
		/// </summary>
		/// <param name="key">Key for the object</param>
		/// <param name="value"></param>
		public void Add(object key, object value)
		{
			// Add goes through full validation and the read-only check, and it overwrites an
			// existing key rather than throwing on a duplicate.
			SetObjectProperty(key.ToString(), value);
		}

		/// <summary>
		/// Returns a generic enumerator
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			return base.Properties.Keys.GetEnumerator();
		}

		/// <summary>
		/// Remove an object from the collection
		/// </summary>
		/// <param name="key">key to use to remove the object</param>
		/// <returns>object which has been removed if found</returns>
		public object Remove(object key)
		{
			object foundObject = null;

			// Removal affects the local table; when caching is enabled the provider cache is
			// then reloaded from the local table so the removed value is not copied back.
			if (Properties.ContainsKey(key))
			{
				foundObject = Properties[key];
				Properties.Remove(key);
				if (this.ProviderCachingEnabled)
				{
					((IPropertyCache)providerPropertyContext_).ClearCachedValueAll();
					InitCache();
				}
			}

			return foundObject;
		}

		/// <summary>
		/// Get all the keys in the collection
		/// </summary>
		public IEnumerator Keys
		{
			get
			{
				return base.Properties.Keys.GetEnumerator();
			}
		}

		/// <summary>
		/// Determine if write access is allowed
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return base.Properties.IsReadOnly;
			}
		}

		/// <summary>
		/// Determine if collection is of fixed size
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return base.Properties.IsFixedSize;
			}
		}

		/// <summary>
		/// Copy the properties to the passed array starting at the specified position
		/// </summary>
		/// <param name="array">Array of objects to copy to starting at index</param>
		/// <param name="index">Position to start copying to</param>
		public void CopyTo(Array array, int index)
		{
			base.Properties.CopyTo(array, index);
		}

		/// <summary>
		/// Object used for sync. purposes
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return base.Properties.SyncRoot;
			}
		}

		/// <summary>
		/// Is the collection synched
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return base.Properties.IsSynchronized;
			}
		}

		/// <summary>
		/// Number of entries in the Collection
		/// </summary>
		public virtual int Count
		{
			get
			{
				return Properties.Count;
			}
		}

		/// <summary>
		/// Get all the values
		/// </summary>
		public virtual ICollection Values
		{
			get
			{
				return Properties.Values;
			}
		}

		// names of read only properties
		// read only connection properties
		private static readonly String[] readOnlyConnectionProperties = {
			"XMSC_JMS_MAJOR_VERSION",
			"XMSC_JMS_MINOR_VERSION",
			"XMSC_MAJOR_VERSION",
			"XMSC_MINOR_VERSION",
			"XMSC_JMS_VERSION",
			"XMSC_VERSION",
			"XMSC_PROVIDER_NAME"
		};
		// read only consumer properties
		private static readonly String[] readOnlyConsumerProperties = {
			"XMSC_NOLOCAL"
		};
		// read only session properties
		private static readonly String[] readOnlySessionProperies = {
			"XMSC_TRANSACTED",
			"XMSC_ACKNOWLEDGE_MODE"
		};

		/// <summary>
		/// PropertyContextEntry
		/// </summary>
		public virtual System.Collections.IList EntrySet
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "EntrySet.get_()");

				// Don't need result, but we need to call this method to make sure the
				// properties are synchronized with the provider properties
				Hashtable properties = this.Properties;

				// The list holds DictionaryEntry items, one per key, after the flush done by the
				// line above.
				IEnumerator setEnum = Properties.GetEnumerator();
				ArrayList list = new ArrayList();
				try
				{
					while (setEnum.MoveNext())
					{
						list.Add(setEnum.Current);
					}
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "EntrySet.get_()");

				}
				return list;
			}
		}

	} // End-class XmsPropertyContextImpl
} // End-namespace
