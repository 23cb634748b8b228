/*
 * Carries the settings used to create a consumer. The destination, selector, subscription name,
 * client id and durable subscription home are kept in plain fields, and the remaining options go
 * into a private hashtable reached through GetObjectProperty and SetObjectProperty. The
 * constructor stores noLocal and supportMultiple there directly as booleans, then sets the
 * destination type, reliability, read-ahead and recoverable-express options through property
 * setters, the last three as ints via SetIntProperty. Getters read values back with the matching
 * typed getter, and Debug renders every setting as a multi-line string.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Security.Permissions;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	internal class ConsumerProperties : PropertyContext
	{
	    #region Private members

	    private IDestination dest_;
	    /// <summary>
	    /// Starts as -1 cast unchecked to CoreDestinationType until the constructor's
	    /// DestinationType assignment replaces it.
	    /// </summary>
	    private CoreDestinationType destType_ = unchecked((CoreDestinationType)(-1));
	    private String selector_;
	    private String subName_;
	    private String clientId_;
	    private String durableSubscriptionHome_;
	    /// <summary>
	    /// property key to value map.
	    /// </summary>
	    private Hashtable properties_ = new Hashtable();
	    #endregion private members

	    #region Constructor(s)

	    internal ConsumerProperties(
	        IDestination dest,
	        CoreDestinationType destType,
	        string sel,
	        Reliability rel,
	        bool readAhead,
	        bool recovExpress,
	        bool noLocal,
	        string subName,
	        String clientId,
	        bool supportMultiple,
	        String durSubHome)
	    {
	        dest_ = dest;
	        selector_ = sel;
	        subName_ = subName;
	        clientId_ = clientId;

	        // Stored as boxed bools so that NoLocal and SupportsMultipleConsumers can read them
	        // with GetBooleanProperty; no property setter exists for either key.
	        properties_["noLocal"] = noLocal;
	        properties_["supportsMultipleConsumers"] = supportMultiple;

	        DestinationType = destType;
	        // The Reliability setter throws ArgumentException for a value not defined in the enum.
	        // Because noLocal, supportMultiple and the destination type are already stored by
	        // then, a bad value aborts construction partway.
	        Reliability = rel;
	        // Stored as 1 or 0 under XMSC_WPM_READ_AHEAD.
	        ReadAhead = readAhead;
	        // RecovExpress has no getter; its effect can only be read back through
	        // UnrecoverableReliability.
	        RecovExpress = recovExpress;

	        // Stored as given, including null, with no check.
	        DurableSubscriptionHome = durSubHome;
	    } // ConsumerProperties


	    #endregion Constructor(s)

	    #region Public methods and properties
	    /// <summary>
	    /// Returns null for any key never set, because the Hashtable indexer does not throw on a
	    /// missing key.
	    /// </summary>
	    public override Object GetObjectProperty(string name)
	    {
	        return properties_[name];
	    } // GetObjectProperty

	    /// <summary>
	    /// Overwrites any earlier value under the same key without validation, so a value written
	    /// here under reliability bypasses the Enum.IsDefined check in the Reliability setter.
	    /// </summary>
	    public override void SetObjectProperty(string name, Object value)
	    {
	        properties_[name] = value;
	    } // SetObjectProperty

	    public String ClientId
	    {
	        get
	        {
	            return clientId_;
	        }
	    } // ClientId

	    public IDestination Destination
	    {
	        get
	        {
	            return dest_;
	        }
	    } // Destination

	    public CoreDestinationType DestinationType
	    {
	        get
	        {
	            return destType_;
	        }
	        set
	        {
	            destType_ = value;
	        }
	    } // DestinationType

	    public bool NoLocal
	    {
	        get
	        {
	            return GetBooleanProperty("noLocal");
	        }
	    } // NoLocal

	    public bool ReadAhead
	    {
	        get
	        {
	            int access = GetIntProperty("XMSC_WPM_READ_AHEAD");
	            // Only exactly 1 reads as true. For example, the 0 the setter writes for false
	            // reads as false, and so would 2 written through SetObjectProperty.
	            return (access == 1);
	        }
	        set
	        {
	            SetIntProperty("XMSC_WPM_READ_AHEAD", value ? 1 : 0);
	        }
	    } // ReadAhead

	    public bool RecovExpress
	    {
	        set
	        {
	            // true stores Reliability.None and false stores Reliability.AssuredPersistent
	            // under unrecoverableReliability.
	            if (value)
	            {
	                SetIntProperty("unrecoverableReliability", (int)Reliability.None);
	            }
	            else
	            {
	                SetIntProperty("unrecoverableReliability", (int)Reliability.AssuredPersistent);
	            }
	        }
	    } // RecovExpress

	    public Reliability Reliability
	    {
	        get
	        {
	            // The stored int is narrowed to Byte before the enum cast, so in an unchecked
	            // context only its low eight bits reach the result.
	            return (Reliability)(Byte)(GetIntProperty("reliability"));
	        }
	        set
	        {
	            // Rejects any value not named in Reliability, such as an arbitrary integer cast to
	            // the enum, before anything is stored.
	            if (!System.Enum.IsDefined(typeof(Reliability), value))
	            {
	                throw XMSErrUtil.NewException(
	                    typeof(ArgumentException),
	                    "INVALID_VALUE_CWSIA0003", new Object[] { "Reliability", value }, null, this);
	            }
	            SetIntProperty("reliability", (int)value);
	        }
	    } // Reliability

	    public Reliability UnrecoverableReliability
	    {
	        get
	        {
	            // Narrows through Byte the same way as the Reliability getter.
	            return (Reliability)(Byte)(GetIntProperty("unrecoverableReliability"));
	        }
	    } // UnrecoverableReliability

	    public String Selector
	    {
	        get
	        {
	            return selector_;
	        }
	    } // Selector

	    public String SubName
	    {
	        get
	        {
	            return subName_;
	        }
	    } // SubName

	    public bool SupportsMultipleConsumers
	    {
	        get
	        {
	            return GetBooleanProperty("supportsMultipleConsumers");
	        }
	    } // SupportsMultipleConsumers

	    public String DurableSubscriptionHome
	    {
	        get
	        {
	            return durableSubscriptionHome_;
	        }
	        set
	        {
	            durableSubscriptionHome_ = value;
	        }
	    } // DurableSubscriptionHome
	    
	    /// <summary>
	    /// Reads each value through its public property, so ReadAhead, Reliability and
	    /// UnrecoverableReliability show decoded values rather than the stored ints. Null strings
	    /// append as nothing.
	    /// </summary>
	    public String Debug()
	    {
	        StringBuilder builder = new StringBuilder();
	        builder.Append("ConsumerProperties");
	        builder.Append("\n");
	        builder.Append("------------------");
	        builder.Append("\n");
	        builder.Append("Destination: ");
	        builder.Append(this.Destination);
	        builder.Append("\n");
	        builder.Append("DestType: ");
	        builder.Append(this.DestinationType);
	        builder.Append("\n");
	        builder.Append("Selector: ");
	        builder.Append(Selector);
	        builder.Append("\n");
	        builder.Append("NoLocal: ");
	        builder.Append(NoLocal);
	        builder.Append("\n");
	        builder.Append("Reliablity: ");
	        builder.Append(Reliability);
	        builder.Append("\n");
	        builder.Append("ClientId: ");
	        builder.Append(ClientId);
	        builder.Append("\n");
	        builder.Append("SubName: ");
	        builder.Append(SubName);
	        builder.Append("\n");
	        builder.Append("DurableSubHome: ");
	        builder.Append(DurableSubscriptionHome);
	        builder.Append("\n");
	        builder.Append("ReadAhead: ");
	        builder.Append(ReadAhead);
	        builder.Append("\n");
	        builder.Append("UnrecoverableReliability: ");
	        // Unlike the other lines, this value is wrapped in parentheses after a leading space.
	        builder.Append(" (" + UnrecoverableReliability + ")");
	        builder.Append("\n");
	        builder.Append("Supports Multiple: ");
	        builder.Append(SupportsMultipleConsumers);
	        builder.Append("\n");
	        return builder.ToString();
	    } // Debug

	    #endregion Public methods and properties

	} // ConsumerProperties class
} // namespace IBM.XMS.Impl
