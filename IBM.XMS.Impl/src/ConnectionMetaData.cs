/*
 * Holds fixed, read-only version and provider information for a connection. The constructor fills
 * a synchronized hashtable with seven constant values and registers each key in propAccessors
 * against a property name of this class and a type. It also chooses the list of JMSX property
 * names from the connection type. Lookups by key go through GetObjectProperty, which tries the
 * accessor map first and falls back to the hashtable, while the typed properties read the
 * hashtable directly. Any attempt to set a property throws.
 */
using System;
using System.Collections;

using IBM.XMS.Core;

using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	internal class ConnectionMetaData : PropertyContext, IConnectionMetaData
	{
	    #region Private members

	    /// <summary>
	    /// Only read in the constructor, to decide which JMSX names are advertised.
	    /// </summary>
	    private ConnectionType connType_;
	    /// <summary>
	    /// property key to value map.
	    /// </summary>
	    private Hashtable properties_ = Hashtable.Synchronized(new Hashtable());
	    /// <summary>
	    /// Starts as an empty array, so a non-WPM connection enumerates no names instead of
	    /// returning null.
	    /// </summary>
	    private string[] supportedJMSXProps_ = new string[0];

	    #endregion // Private members
	    // RRC: Property accessors

	    // RC: Structured property accessors
	    protected PropertyContextAccessorMap propAccessors =
	        new PropertyContextAccessorMap();

	    #region Constructors

	    public ConnectionMetaData(ConnectionType connType)
	    {
	        connType_ = connType;
	        // RRC: add properties
	        properties_.Add("XMSC_JMS_MAJOR_VERSION", 1);
	        // Numbers are stored as boxed ints and the typed getters unbox them with an (int)
	        // cast, so a value of any other numeric type under these keys would make that getter
	        // throw InvalidCastException.
	        properties_.Add("XMSC_JMS_MINOR_VERSION", 1);
	        // Hashtable.Add throws ArgumentException on a repeated key, so each key may be added
	        // only once here.
	        properties_.Add("XMSC_JMS_VERSION", "1.1");
	        properties_.Add("XMSC_PROVIDER_NAME", "IBM");
	        properties_.Add("XMSC_MAJOR_VERSION", 1);
	        properties_.Add("XMSC_MINOR_VERSION", 1);
	        properties_.Add("XMSC_VERSION", "1.1");

	        // RC:  Add mappings for structured (ie virtual) properties
	        propAccessors.AddMapping(this, "XMSC_JMS_MAJOR_VERSION", "MajorVersion", typeof(int));
	        // Each mapping pairs a property key with a property name of this class and its type;
	        // GetObjectProperty consults these through ExecuteGet before looking in the hashtable.
	        propAccessors.AddMapping(this, "XMSC_JMS_MINOR_VERSION", "MinorVersion", typeof(int));
	        propAccessors.AddMapping(this, "XMSC_JMS_VERSION", "ProviderVersion", typeof(String));
	        propAccessors.AddMapping(this, "XMSC_PROVIDER_NAME", "ProviderName", typeof(String));
	        propAccessors.AddMapping(this, "XMSC_MAJOR_VERSION", "ProviderMajorVersion", typeof(int));
	        propAccessors.AddMapping(this, "XMSC_MINOR_VERSION", "ProviderMinorVersion", typeof(int));
	        propAccessors.AddMapping(this, "XMSC_VERSION", "Version", typeof(String)); ;

	        // Only a WPM connection advertises JMSX properties; every other type keeps the empty
	        // array.
	        if (connType_ == ConnectionType.WPM)
	        {
	            supportedJMSXProps_ = new String[] {
	            "JMSXUserID",
	            "JMSXDeliveryCount",
	            "JMSXAppID",
	            "JMSXGroupID",
	            "JMSXGroupSeq"
	            };
	        }

	    }

	    #endregion Constructors

	    #region Interface methods and properties

	    #region Methods and properties from PropertyContext

	    /// <summary>
	    /// For example, for XMSC_PROVIDER_NAME, if ExecuteGet reports the name as structured, its
	    /// out value is returned. Otherwise properties_ is indexed and yields the stored string. A
	    /// name found in neither place gives null, because the Hashtable indexer returns null for a
	    /// missing key.
	    /// </summary>
	    public override Object GetObjectProperty(string name)
	    {

	        CheckPropName(name, "GetObjectProperty");

	        //RC
	        Object value = null;
	        bool structured = propAccessors.ExecuteGet(name, out value);
	        if (!structured)
	        {
	            value = properties_[name];
	        }
	        return value;
	    } // GetObjectProperty

	    /// <summary>
	    /// The metadata is read-only: every name, known or unknown, throws NotSupportedException
	    /// with the name in the message.
	    /// </summary>
	    public override void SetObjectProperty(string name, Object value)
	    {
	        throw new NotSupportedException("ConnectionMetaData.SetObjectProperty():" + name);
	    } // SetObjectProperty


	    #endregion Methods from PropertyContext

	    #region Methods and properties from the IConnectionMetaData interface

	    /// <summary>
	    /// The typed accessors bypass propAccessors and read the hashtable with a direct cast.
	    /// </summary>
	    public String Version
	    {
	        get
	        {
	            return (String)properties_["XMSC_JMS_VERSION"];
	        }
	    } // Version

	    public int MajorVersion
	    {
	        get
	        {
	            return (int)properties_["XMSC_JMS_MAJOR_VERSION"];
	        }
	    } // MajorVersion

	    public int MinorVersion
	    {
	        get
	        {
	            return (int)properties_["XMSC_JMS_MINOR_VERSION"];
	        }
	    } // MinorVersion

	    public String ProviderName
	    {
	        get
	        {
	            return (String)properties_["XMSC_PROVIDER_NAME"];
	        }
	    } // ProviderName

	    public String ProviderVersion
	    {
	        get
	        {
	            return (String)properties_["XMSC_VERSION"];
	        }
	    } // ProviderVersion

	    public int ProviderMajorVersion
	    {
	        get
	        {
	            return (int)properties_["XMSC_MAJOR_VERSION"];
	        }
	    } // ProviderMajorVersion

	    public int ProviderMinorVersion
	    {
	        get
	        {
	            return (int)properties_["XMSC_MINOR_VERSION"];
	        }
	    } // ProviderMinorVersion

	    public IEnumerator JMSXPropertyNames
	    {
	        get
	        {
	            if (supportedJMSXProps_ == null)
	                return null;
	            // A fresh enumerator is created on each read. For a non-WPM connection it walks
	            // the empty array and yields nothing.
	            return supportedJMSXProps_.GetEnumerator();
	        }
	    } // JMSXPropertyNames

	    #endregion Methods and properties from the IConnectionMetaData interface

	    #endregion Interface methods and properties

	} // ConnectionMetaData class
} // namespace IBM.XMS.Impl
