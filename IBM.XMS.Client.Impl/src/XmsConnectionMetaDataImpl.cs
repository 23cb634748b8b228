/*
 * Holds read-only metadata about a connection: the XMS API version, fixed at 1.1, and the
 * provider's name and version numbers. The constructor fills everything once, copying the provider
 * values from the provider factory's metadata into the property context. The getters read those
 * stored properties back. Once isInitialized_ is set, ValidateProperty makes every later property
 * change throw. JMSXPropertyNames is the exception: it asks the provider metadata on each call.
 */
using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
	/// <summary>
	/// Implementation of IConnectionMetaData
	/// </summary>
	internal class XmsConnectionMetaDataImpl : XmsPropertyContextImpl, IConnectionMetaData
	{
		/// <summary>
		/// Shared by all instances; each Tr call is guarded by an enabled check.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(
			typeof(XmsConnectionMetaDataImpl),
			"XmsClientImpl",
			"IBM.XMS.NLS.CWSMQMessages");

		private const int MY_XMS_MAJOR_VERSION = 1;
		private const int MY_XMS_MINOR_VERSION = 1;
		
		/// <summary>
		/// Concatenating with "" turns the integers into text, giving "1" + "." + "1" = "1.1".
		/// </summary>
		private static readonly String MY_XMS_VERSION =
			"" + MY_XMS_MAJOR_VERSION + "." + MY_XMS_MINOR_VERSION;
		
		/// <summary>
		/// Kept after construction only so that JMSXPropertyNames can ask it on each read.
		/// </summary>
		private ProviderMetaData providerMetaData_;

		/// <summary>
		/// Stays false while the constructor stores its properties, so ValidateProperty lets those
		/// sets through.
		/// </summary>
		private bool isInitialized_ = false;

		/// <summary>
		/// Constructor
		/// </summary>
		protected internal XmsConnectionMetaDataImpl(ProviderFactoryFactory providerFactory)
		{
		    if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionMetaData_ctor()");
            try
            {
                if (!isInitialized_)
                {
                    providerMetaData_ = providerFactory.MetaData;

                    // The XMS version is stored under the XMSC_JMS_* names, which the XMS getters
                    // below read back.
                    SetStringProperty("XMSC_JMS_VERSION", MY_XMS_VERSION);
                    SetIntProperty("XMSC_JMS_MAJOR_VERSION", MY_XMS_MAJOR_VERSION);
                    SetIntProperty("XMSC_JMS_MINOR_VERSION", MY_XMS_MINOR_VERSION);
                    // The provider name and version numbers are copied at construction, so later
                    // changes in the provider metadata are not seen by the getters that read these
                    // properties.
                    SetStringProperty("XMSC_PROVIDER_NAME",
                        providerMetaData_.ProviderName);
                    SetStringProperty("XMSC_VERSION",
                        providerMetaData_.ProviderVersion);
                    SetIntProperty("XMSC_MAJOR_VERSION",
                        providerMetaData_.ProviderMajorVersion);
                    SetIntProperty("XMSC_MINOR_VERSION",
                        providerMetaData_.ProviderMinorVersion);
                    // Must follow the last set: from here on, every property change throws.
                    isInitialized_ = true;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionMetaData_ctor()");
            }
        }
        
        /// <summary>
        /// Validates if the specified property is valid
        /// </summary>
        /// <param name="name">name of the property</param>
        /// <param name="value">value of the property</param>
        /// <returns>true, if the new value is successfully set
        /// </returns>
        public override bool ValidateProperty(String name, Object value)
        {
            bool validationResult = false;

            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");
            try
            {
                // After construction a change is refused by throwing an XMSException, never by
                // returning false.
                if (isInitialized_)
                {
                    throw XMSErrUtils.NewException(typeof(XMSException),
                        "XmsConnectionMetaData is read-only, cannot modify properties.",
                        new Object[] { name, value }, null, null);
                }
                // Reached only while the constructor is still storing its own properties.
                validationResult = true;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
            }
            return validationResult;
        }

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual String XMSVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "XMSVersion.get()");
				// Returns the "1.1" stored by the constructor.
				String value = GetStringProperty("XMSC_JMS_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_JMS_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "XMSVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual int XMSMajorVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "XMSMajorVersion.get()");
				// Returns 1, the major version stored by the constructor.
				int value = GetIntProperty("XMSC_JMS_MAJOR_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_JMS_MAJOR_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "XMSMajorVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual int XMSMinorVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "XMSMinorVersion.get()");
				int value = GetIntProperty("XMSC_JMS_MINOR_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_JMS_MINOR_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "XMSMinorVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual String XMSProviderName
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "XMSProviderName.get()");
				// Returns the provider name copied at construction, not a fresh value from the
				// provider.
				String value = GetStringProperty("XMSC_PROVIDER_NAME");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_PROVIDER_NAME", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "XMSProviderName.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual String ProviderVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProviderVersion.get()");
				String value = GetStringProperty("XMSC_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "ProviderVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual int ProviderMajorVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMajorVersion.get()");
				// Returns the provider major version copied into XMSC_MAJOR_VERSION at
				// construction.
				int value = GetIntProperty("XMSC_MAJOR_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_MAJOR_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMajorVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual int ProviderMinorVersion
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMinorVersion.get()");
				int value = GetIntProperty("XMSC_MINOR_VERSION");
                if (tc.EntryEnabled) Tr.Debug(tc, "XMSC_MINOR_VERSION", value);
				if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMinorVersion.get()");
				return value;
			}
		}

		/// <summary>
		/// @see IConnectionMetaData
		/// </summary>
		public virtual System.Collections.IEnumerator JMSXPropertyNames
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "JMSXPropertyNames.get()");
				// Not cached: each read asks the provider metadata and returns its enumerator
				// directly.
				System.Collections.IEnumerator names = providerMetaData_.JMSXPropertyNames;
                if (tc.EntryEnabled) Tr.Debug(tc, "JMSXPropertyNames", names);
				if (tc.EntryEnabled) Tr.Exit(tc, "JMSXPropertyNames.get()");
				return names;
			}
		}
	}
}
