using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{

	using System;
	using System.Text;
	using System.Collections;
	using System.Diagnostics;

	internal abstract class WmqBrokerMsg
	{

	    internal const string MQPS_COMMAND = "MQPSCommand";
	    internal const string MQPS_COMP_CODE = "MQPSCompCode";
	    internal const string MQPS_DELETE_OPTIONS = "MQPSDelOpts";
	    internal const string MQPS_ERROR_ID = "MQPSErrorId";
	    internal const string MQPS_ERROR_POS = "MQPSErrorPos";
	    internal const string MQPS_INTEGER_DATA = "MQPSIntData";
	    internal const string MQPS_PARAMETER_ID = "MQPSParmId";
	    internal const string MQPS_PUBLICATION_OPTIONS = "MQPSPubOpts";
	    internal const string MQPS_PUBLISH_TIMESTAMP = "MQPSPubTime";
	    internal const string MQPS_Q_MGR_NAME = "MQPSQMgrName";
	    internal const string MQPS_Q_NAME = "MQPSQName";
	    internal const string MQPS_REASON = "MQPSReason";
	    internal const string MQPS_REASON_TEXT = "MQPSReasonText";
	    internal const string MQPS_REGISTRATION_OPTIONS = "MQPSRegOpts";
	    internal const string MQPS_SEQUENCE_NUMBER = "MQPSSeqNum";
	    internal const string MQPS_STREAM_NAME = "MQPSStreamName";
	    internal const string MQPS_STRING_DATA = "MQPSStringData";
	    internal const string MQPS_TOPIC = "MQPSTopic";
	    internal const string MQPS_USER_ID = "MQPSUserId";
	    internal const string MQPS_SUBSCRIPTION_IDENTITY = "MQPSSubIdentity";
	    internal const string MQPS_SUBSCRIPTION_NAME = "MQPSSubName";
	    internal const string MQPS_SUBSCRIPTION_USER_DATA = "MQPSSubUserData";
	    internal const string MQPS_CORREL_ID = "MQPSCorrelId";
	    internal const string MQPS_FILTER = "MQPSFilter";

		internal const string MQPS_DELETE_PUBLICATION = "DeletePub";
		internal const string MQPS_DEREGISTER_PUBLISHER = "DeregPub";
		internal const string MQPS_DEREGISTER_SUBSCRIBER = "DeregSub";
		internal const string MQPS_PUBLISH = "Publish";
		internal const string MQPS_REGISTER_PUBLISHER = "RegPub";
		internal const string MQPS_REGISTER_SUBSCRIBER = "RegSub";
		internal const string MQPS_REQUEST_UPDATE = "ReqUpdate";
		internal const string MQPS_ANONYMOUS = "Anon";
		internal const string MQPS_CORREL_ID_AS_IDENTITY = "CorrelAsId";
		internal const string MQPS_DEREGISTER_ALL = "DeregAll";
		internal const string MQPS_DIRECT_REQUESTS = "DirectReq";
		internal const string MQPS_INCLUDE_STREAM_NAME = "InclStreamName";
		internal const string MQPS_INFORM_IF_RETAINED = "InformIfRet";
		internal const string MQPS_IS_RETAINED_PUBLICATION = "IsRetainedPub";
		internal const string MQPS_LOCAL = "Local";
		internal const string MQPS_NEW_PUBLICATIONS_ONLY = "NewPubsOnly";
		internal const string MQPS_NO_REGISTRATION = "NoReg";
		internal const string MQPS_NONE = "None";
		internal const string MQPS_OTHER_SUBSCRIBERS_ONLY = "OtherSubsOnly";
		internal const string MQPS_PUBLISH_ON_REQUEST_ONLY = "PubOnReqOnly";
		internal const string MQPS_RETAIN_PUBLICATION = "RetainPub";
		internal const string MQPS_DUPLICATES_OK = "DupsOK";
		internal const string MQPS_NON_PERSISTENT = "NonPers";
		internal const string MQPS_PERSISTENT = "Pers";
		internal const string MQPS_PERSISTENT_AS_PUBLISH = "PersAsPub";
		internal const string MQPS_PERSISTENT_AS_Q = "PersAsQueue";
		internal const string MQPS_ADD_NAME = "AddName";
		internal const string MQPS_NO_ALTERATION = "NoAlter";
		internal const string MQPS_FULL_RESPONSE = "FullResp";
		internal const string MQPS_JOIN_SHARED = "JoinShared";
		internal const string MQPS_JOIN_EXCLUSIVE = "JoinExcl";
		internal const string MQPS_LEAVE_ONLY = "LeaveOnly";
		internal const string MQPS_VARIABLE_USER_ID = "VariableUserId";
		internal const string MQPS_LOCKED = "Locked";


		/// <summary>
		/// Message encoding that indicates native encoding, for both numeric
		/// and string data.
		/// </summary>
	    public const int MQENC_NATIVE = 273;

		private const uint MQRFH_ASCII_STRUCID_INT = 0x52464820; // "RFH "
		private const uint MQRFH_EBCDIC_STRUCID_INT = 0xd9c6c840; // "RFH " in EBCDIC

	    private static readonly TraceComponent tc = Tr.Register(
												typeof(WmqBrokerMsg),
												"WMQClient",
												"IBM.XMS.NLS.CWSMQMessages");

		// This hashtable maps the option (name) to an hashtable
		// that maps option values to their correct option (int) flag.
		//
		// For example:
		// { "Option Type":
		//			{"Option Value" => 1,
		//			 "Option Value 2" => 2
		//			}
		// }
		//
	    private static Hashtable optionFields = new Hashtable();

		/// <summary>
		/// Each option field has its own name-to-flag table. The same option name can belong to
		/// more than one field: Local is 0x4 for both delete and registration options, and
		/// CorrelAsId is 0x1 for both registration and publication options. Within a field every
		/// flag is a distinct power of two, so OR-ing flags together never mixes up one option with
		/// another.
		/// </summary>
		static WmqBrokerMsg()
		{
			Hashtable deleteOptions = new Hashtable();
			deleteOptions.Add(MQPS_LOCAL, 0x4);
			optionFields.Add(MQPS_DELETE_OPTIONS, deleteOptions);

			Hashtable registrationOptions = new Hashtable();
			registrationOptions.Add(MQPS_CORREL_ID_AS_IDENTITY, 0x1);
			registrationOptions.Add(MQPS_ANONYMOUS, 0x2);
			registrationOptions.Add(MQPS_LOCAL, 0x4);
			registrationOptions.Add(MQPS_DIRECT_REQUESTS, 0x8);
			registrationOptions.Add(MQPS_NEW_PUBLICATIONS_ONLY, 0x10);
			registrationOptions.Add(MQPS_PUBLISH_ON_REQUEST_ONLY, 0x20);
			registrationOptions.Add(MQPS_DEREGISTER_ALL, 0x40);
			registrationOptions.Add(MQPS_INCLUDE_STREAM_NAME, 0x80);
			registrationOptions.Add(MQPS_INFORM_IF_RETAINED, 0x100);
			registrationOptions.Add(MQPS_DUPLICATES_OK, 0x200);
			registrationOptions.Add(MQPS_NON_PERSISTENT, 0x400);
			registrationOptions.Add(MQPS_PERSISTENT, 0x800);
			registrationOptions.Add(MQPS_PERSISTENT_AS_PUBLISH, 0x1000);
			registrationOptions.Add(MQPS_PERSISTENT_AS_Q, 0x2000);
			registrationOptions.Add(MQPS_ADD_NAME, 0x4000);
			registrationOptions.Add(MQPS_NO_ALTERATION, 0x8000);
			registrationOptions.Add(MQPS_FULL_RESPONSE, 0x10000);
			registrationOptions.Add(MQPS_JOIN_SHARED, 0x20000);
			registrationOptions.Add(MQPS_JOIN_EXCLUSIVE, 0x40000);
			registrationOptions.Add(MQPS_LEAVE_ONLY, 0x80000);
			registrationOptions.Add(MQPS_VARIABLE_USER_ID, 0x100000);
			registrationOptions.Add(MQPS_LOCKED, 0x200000);
			optionFields.Add(MQPS_REGISTRATION_OPTIONS, registrationOptions);

			Hashtable publicationOptions = new Hashtable();
			publicationOptions.Add(MQPS_CORREL_ID_AS_IDENTITY, 0x1);
			publicationOptions.Add(MQPS_RETAIN_PUBLICATION, 0x2);
			publicationOptions.Add(MQPS_OTHER_SUBSCRIBERS_ONLY, 0x4);
			publicationOptions.Add(MQPS_NO_REGISTRATION, 0x8);
			publicationOptions.Add(MQPS_IS_RETAINED_PUBLICATION, 0x10);
			optionFields.Add(MQPS_PUBLICATION_OPTIONS, publicationOptions);
		}

		//----------------------------------------------------------------------
		// Helper methods for bitmask options
		//-----------------------------------------------------------------------

		/// <summary>
		/// Returns whether the field is a recognized option field.
		/// This will determine the semantics of setting the field
		/// since <b>set</b> will replace and <b>setOption</b> will OR the option
		/// with the existing option.
		/// </summary>
	    internal static bool IsOptionField(string fieldname) 
		{
			return optionFields.ContainsKey(fieldname);
		}
		
		/// <summary>
		/// Maps an option value to its numeric representation.
		/// For example, converts Local to WMQConstants.MQPS_REGISTRATION_LOCAL
		/// </summary>
		/// <returns> an integer representing the option value</returns>
		internal static int OptionToFlag(string field, string option) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "OptionToFlag");

		    int flag = 0;
			try 
			{
				bool reconvert = false;
				Hashtable options = (Hashtable) optionFields[field];
				if (options != null) 
				{
					object mapped = options[option];
					// A missing name maps to 0. Every stored flag is above 0, so a result of 0
					// always means the numeric fallback is used.
					int value = (mapped != null) ? (int) mapped : 0;
					if (value > 0) 
					{
						flag = value;
					} 
					else 
					{
						reconvert = true;
					}
				} 
				else 
				{
					reconvert = true;
				}
				if (reconvert) 
				{
					// may be passed as a valid number
					flag = int.Parse(option);
				}
				
				return flag;
			} 
			catch (Exception e) 
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw e;
			} 
			finally 
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "OptionToFlag");
			}
		}
		
		// --------------------------------------------------------------
		// Abstract methods
		// --------------------------------------------------------------
	    internal abstract void WriteToMessage(MQMessage msg);

	    internal abstract void InitialiseFromMessage(MQMessage msg);

		internal abstract string HeaderFormat {get; set;}

	    // -----------------------------------------------------------------------
	    // Implementation methods for generic WmqBrokerMsg
	    // -----------------------------------------------------------------------
	    
	    // The name value pairs
	    internal Hashtable nameValuePairs = new Hashtable();
	    
	    // The encodings associated with the message header
	    private int encoding = MQENC_NATIVE;
	    private int codedCharSetId = 819;
	    /// <summary>
	    /// Format names are fixed at 8 characters, so this value is padded with trailing spaces.
	    /// </summary>
	    private string format = "MQHRF2  ";
	    
	    public WmqBrokerMsg()
	    {
	
	    }

        // -----------------------------------------------------------------
        // Data manipulation methods
        // -----------------------------------------------------------------

	/// <summary>
	/// Set the value of a 'name' field to 'value'.
	/// 
	/// @param name the field name
	/// @param value the new value for the field
	/// @throws IllegalStateException if name is an option field
	/// </summary>
        internal void Set(string name, string setValue)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "set(String, String)");
		    try 
			{
			    // An option field cannot be replaced here. Options must go through SetOption or
			    // Update, which OR the new flag into the value already stored.
			    if (IsOptionField(name)) 
				{
					// You can't replace the an option value, since
					// there is no way to delete it !
				    Exception e = XMSErrUtil.NewException(
						typeof(IllegalStateException), 
						"INVALID_VALUE_CWSMQ0123",
						new object[] {name, setValue},
						null,
						this,
						tc,
						null);
				    if (tc.DebugEnabled) 
					{
					    Tr.Debug(tc, "Create and Throwing Exception");
					    Tr.Exception(tc, e);
				    }
				    throw e;
			    }
			    // Hashtable.Add throws when the name is already present. That exception, like the
			    // option-field exception above, is wrapped in an IllegalStateException by the
			    // catch below.
			    nameValuePairs.Add(name, setValue);
		    } catch (Exception exc) 
			{
			    Exception e = XMSErrUtil.NewException(
					typeof(IllegalStateException), 
					"EXCEPTION_RECEIVED_CWSMQ0006", 
					new object[] { exc, "WmqBrokerMsg.Set" },
					exc,
					this,
					tc,
					null);
				if (tc.DebugEnabled) 
				{
					Tr.Debug(tc, "Create and Throwing Exception");
					Tr.Exception(tc, exc);
				}
			    throw e;
		    } 
		    finally 
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "set(String, String)");
		    }	    
	    }
	    
        // -----------------------------------------------------------------------
        /**
         * Puts the name and value
         * 
         * @param name the field name.
         * @param value the new value for the field
         */
	    internal void Set(string name, int options)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "Set(String, int)");
						
		    // This overload does not check for option fields. A duplicate name makes Add throw
		    // directly, without wrapping.
		    nameValuePairs.Add(name, options);
						
		    if (tc.EntryEnabled) Tr.Exit(tc, "Set(String, int)");
	    }
	    
	    // -----------------------------------------------------------------------

	/**
	 * Sets the option add the value to any existing option value
	 *
	 * @param name the field name
	 * @param value the new value to OR with the existing value
	 * @throws IllegalStateException if an error occurs
	 */
	   internal void SetOption(string name, string option)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "SetOption(String, String");
		    try 
			{
			    // may throw an illegal state exception
			    int flag = OptionToFlag(name, option);
			    // convert to numeric, and update
			    setOption(name, flag);
		    } 
			catch (Exception exc) 
			{
			    if (tc.DebugEnabled) Tr.Exception(tc, exc);
			    throw exc;
		    } 
			finally 
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "SetOption(String, String");
		    }
	    }
	    
	    // -----------------------------------------------------------------------

	/**
	 * OR the new value into the option
	 *
	 * @param name the field name
	 * @param value the new value to OR with the existing value
	 * @throws IllegalStateException if an error occurs
	 */
		internal void setOption(string name, int option)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "setOption(String, int)");

		    try 
			{
				// Get the old value.
			    object value = nameValuePairs[name];
			    int newOption = 0;
			    
			    if (value != null) 
				{
				    if (!(value is int)) 
					{
				        // programming error really, option fields should not 
				        // be parsed into this framework
						Exception e = XMSErrUtil.NewException(
									typeof(IllegalStateException), 
									"INVALID_VALUE_CWSMQ0003",
									new object[] { name, value },
									null,
									null,
									tc,
									null);
					    if (tc.DebugEnabled) 
						{
						    Tr.Debug(tc, "Create and Throwing Exception");
						    Tr.Exception(tc, e);
						}
					    throw e;
				    }
				
				    newOption = (int) value;
			    }
			    
			    // Or in our new option.
			    newOption |= option;
			    if (nameValuePairs.Contains(name)) 
				{
				    nameValuePairs[name] = newOption;
			    } 
				else 
				{
				    nameValuePairs.Add(name, newOption);
			    }
		    }
		    catch (Exception exc) 
			{
			    if (tc.DebugEnabled) Tr.Exception(tc, exc);
			    throw exc;
		    }
		    finally 
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "setOption(String, int)");	    	
		    }
	    }
	    
	    // -----------------------------------------------------------------------

	    /// <summary>
		/// Add the new value to any existing value. For normal fields, the
		/// value is added to the value if there is an existing value,
		/// and options are OR'ed with any existing option value.
		/// </summary>
		internal void Update(string name, string updateValue)
	    {
		    if (tc.EntryEnabled) 
			{
			    Tr.Entry(tc, "Update(String, String)");
			    Tr.Debug(tc, "Updating " + "name = '" + name + "', value = '" + updateValue + "'");  
		    }
						
		    try 
			{
			    // Trimming happens before the lookup and conversion. A null value therefore throws
			    // at this point.
			    updateValue = updateValue.Trim();

			    object currentValue = nameValuePairs[name];

			    // check to see if the value is an option field type
			    bool isOption = IsOptionField(name);
			    if (isOption) 
				{
				    // Compute the new value
				    int newValue = OptionToFlag(name, updateValue);
				    int finalValue = 0;
				    if (currentValue != null) 
					{
				        if (!(currentValue is int)) 
						{
				            // convert to a numeric, so we can OR it
							currentValue = OptionToFlag(name, (string) currentValue);
					        // bulletproof against corruption
				            if (!(currentValue is int)) 
							{
						        // programming error really, option fields should not 
						        // be parsed into this framework
								Exception e = XMSErrUtil.NewException(
												typeof(IllegalStateException), 
												"INVALID_VALUE_CWSMQ0003",
												new object[] {name, currentValue},
												null,
												null,
												tc,
												null);
						        if (tc.DebugEnabled) 
								{
						            Tr.Debug(tc, "Create and Throwing Exception");
						            Tr.Exception(tc, e);
						        }
						        throw e;
				            }
				        }
				        finalValue = (int) currentValue;
				    }
				    finalValue |= newValue;
				    if (nameValuePairs.Contains(name)) 
					{
				        nameValuePairs[name] = finalValue;
				    } 
					else 
					{
				        nameValuePairs.Add(name, finalValue);
				    }
				} 
				else if (currentValue != null) 
				{
					// not an option, but previous value set, no can do
					// there is no way to distinguish between a string
					// addition and an illegal state that we must 
					// enforce.
					Exception e = XMSErrUtil.NewException(
									typeof(IllegalStateException), 
									"UPDATE_INVALID_CWSMQ0124",
									new object[] {name, currentValue},
									null,
									null,
									tc,
									null);
					throw e;
				} 
				else 
				{
				    // it is a string, and there is no current value,
				    // so replace the new value
				    nameValuePairs.Add(name, updateValue);
				}
		    } 
			catch (Exception e) 
			{
			    if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw e;
		    } 
			finally 
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "Update(String, String)");
			}

	    }
	    
	    // -----------------------------------------------------------------------
	    
	/**
	 * Add the new value to any existing value.
	 * The new value is added to the value if there is an existing value.
	 * @param name the field name
	 * @param value the new value to add
	 */
		internal void Update(string name, int updateValue)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "Update(String, int)");
		    try 
			{
			    // Get the old value.
			    object value = nameValuePairs[name];

			    if (value != null && ! (value is int)) 
				{
			        // a numeric cannot be added to a string field.
					Exception e = XMSErrUtil.NewException(
									typeof(IllegalStateException), 
									"INVALID_VALUE_CWSMQ0003",
									new object[] {name, value},
									null,
									null,
									tc,
									null);
			        throw e;
			    }
			    int newValue = 0;
			    if (value != null) 
				{
					newValue = int.Parse(value.ToString());
			    }

			    // Add our new value to the old value
			    newValue |= updateValue;
			    nameValuePairs[name] = newValue;
		    } 
			catch (Exception e) 
			{
			    if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw e;
		    }
		    finally 
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "update(String, int)");
			}
	    }

		// ------------------------------------------------------------------------
		
    	/// <summary>
		/// Clears out the WmqBrokerMsg
		/// </summary>
		internal virtual void Clear()
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "Clear");
            nameValuePairs.Clear();
		    if (tc.EntryEnabled) Tr.Exit(tc, "Clear");
		}
		
		// -----------------------------------------------------------------------
	/**
	 * Clears the value of a 'name' field
	 *
	 * @param name the field name.
	 */
		internal void Unset(string name)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "Unset");
		    nameValuePairs.Remove(name);
		    if (tc.EntryEnabled) Tr.Exit(tc, "Unset");
		}
	    
	    // -----------------------------------------------------------------------
	/**
	 * Unsets a field option specified in its String form (hence converted into
	 * its corresponding int form)
	 * 
	 * @param field The field name
	 * @param option The value to unset within this field, as a String 
	 */
		internal void UnsetOption(string field, string option)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "UnsetOption(String, String)");
		    try 
			{
		    	// may throw an illegal state exception
		    	int flag = OptionToFlag(field, option);
		    	UnsetOption(field, flag);
		    } 
			catch(Exception exc) 
			{
		        if (tc.DebugEnabled) Tr.Exception(tc, exc);
		        throw exc;
		    } 
			finally 
			{
		        if (tc.EntryEnabled) Tr.Exit(tc, "unsetOption(String, String)");
		    }
	    }
	    
	    // -----------------------------------------------------------------------

	   
	/// <summary>
	/// Unsets an option in a bit mask.
	/// 
	/// @param field The field name.
	/// @param unsetValue The value to unset (within this field)
	/// @throws IllegalStateException if the field is not set to a supported int value
	/// </summary>
	  internal void UnsetOption(string field, int unsetValue)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "UnsetOption(String, int)");
			
		    try 
			{
			    // Get the old value.
			    object value = nameValuePairs[field];
					
			    if (value != null && !(value is int)) 
				{
					// We cannot unset a numeric value from a field that
					// is not int.
					Exception e = XMSErrUtil.NewException(
								typeof(IllegalStateException), 
								"INVALID_VALUE_CWSMQ0003",
								new object[] {field, value},
								null,
								null,
								tc,
								null);
					throw e;
			    }
					
			    if (value != null) 
				{
					int newValue = 0;
					newValue = int.Parse(value.ToString());

					newValue &= ~unsetValue;
					nameValuePairs[field] = newValue;
			    }
		    } 
			catch (Exception exc) 
			{
				if (tc.DebugEnabled) Tr.Exception(tc, exc);
				throw exc;
		    } 
			finally 
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "UnsetOption(String, int)");
		    }
	    }

		// -----------------------------------------------------------------------
	/**
   	 * Gets the names of all the 'name' fields
   	 *
   	 * @return an RFH enumeration.
   	 */
		internal IEnumerator GetFields()
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "GetFields");
		    IEnumerator enumerator = nameValuePairs.Keys.GetEnumerator();
		    if (tc.EntryEnabled) Tr.Exit(tc, "GetFields");
		    return enumerator;
	    }

		// -----------------------------------------------------------------------
		/// <summary>
		/// Gets the 'value' of a field.
		/// 
		/// @param name the field name
		/// @return The field data value;
		///
		/// </summary>
		internal string Get(string name)
	    {
		    if (tc.EntryEnabled) Tr.Entry(tc, "Get");
		    object value = nameValuePairs[name];
		    if (value == null) 
			{
		        if (tc.EntryEnabled) Tr.Exit(tc, "Get");
		        return null;
		    }
		    if (tc.EntryEnabled) Tr.Exit(tc, "Get");
		    return value.ToString();
		}

	    
	    // -----------------------------------------------------------------------
	    
		/// <summary>
		/// gets the field options
		/// 
		/// @param name the field name
		/// @return the field options
		/// </summary>
		internal int GetOptions(string name)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "GetOptions");
			}
			
			object value = nameValuePairs[name];
			if (value == null)
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "GetOptions");
				}
				
				return 0;
			}
			
			if (value is int)
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "GetOptions");
				}
				
				return (int)value;
			}
			
			Exception e = null;
			e = XMSErrUtil.NewException(
					typeof(IllegalStateException), 
					"INVALID_VALUE_CWSMQ0003",
					new object[]{name, value},
					null,
					null,
					tc,
					null);
			if (tc.DebugEnabled)
			{
				Tr.Exception(tc, e);
			}
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "GetOptions");
			}
			throw e;
		}
		
		// -----------------------------------------------------------------------
		
		/// <summary>
		/// check to see If an option has been set in a bit mask.
		/// </summary>
		/// <param name="field">the field name</param>
		/// <param name="option">The option value.</param>
		/// <returns> whether the option is set
		/// @throws IllegalStateException if the field is not set to a supported int value </returns>
		internal bool IsOptionSet(string field, string option)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "IsOptionSet(String, String)");
			}

			// Short cut, by comparing the exact string, in case the
			// value has not been converted to a number yet.
			object value;
			try
			{
				value = nameValuePairs[field];
				if (value is string) 
				{
					// short cut;
					if (value.Equals(option)) 
					{
						return true;
					} 
					else 
					{
						return false;
					}
				}
			} 
			catch (System.Exception) 
			{
			}
			
			// otherwise, convert and delegate
			int opt = OptionToFlag(field, option);
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "IsOptionSet(String, String)");
			}
			return IsOptionSet(field, opt);
		}
		
		// -----------------------------------------------------------------------

		/// <summary>
		/// Checks to see If an option has been set in a bit mask.
		/// 
		/// @param field the field name
		/// @param option The option value.
		/// @return whether the option is set
		/// @throws IllegalStateException if the field is not set to a supported int bitmask
		///         value
		/// </summary>
		internal bool IsOptionSet(string field, int option)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "IsOptionSet(String, int)");
			}

			// Get the old value.
			object value = nameValuePairs[field];
			if (value == null)
			{
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "IsOptionSet(String, int)");
				}
				
				return false;
			}
			
			// convert to a number If my value is a String
			if (value is string)
			{
				// A text value counts as set only if its whole flag equals option. Its bits are
				// not tested individually.
				int newValue = OptionToFlag(field, (string)value);
				
				// short cut, if the option is unset, it will be asking 
				// If the option is 0
				if (newValue.Equals(option))
				{
					return true;
				}
				
				return false;
			}
			else if (value is int)
			{
				int currentValue = int.Parse(value.ToString());

				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "IsOptionSet(String, int)");
				}
				
				return ((currentValue & option) == option);
			}
			
			Exception e = null;
			e = XMSErrUtil.NewException(
					typeof(IllegalStateException), 
					"INVALID_VALUE_CWSMQ0003",
					new object[]{value, option},
					null,
					null,
					tc,
					null);
			if (tc.DebugEnabled)
			{
				Tr.Exception(tc, e);
			}
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "IsOptionSet(String, int)");
			}
			
			throw e;
		}

		// -----------------------------------------------------------------------
		// Message encodings

		internal int Encoding
		{
			get
			{
				return this.encoding;
			}
			set
			{
				this.encoding = value;
			}
		}

		internal int Ccsid
		{
			get
			{
				return this.codedCharSetId;
			}
			set
			{
				this.codedCharSetId = value;
			}
		}

		internal string Format
		{
			get
			{
				return this.format;
			}
			set
			{
				this.format = value;
			}
		}

		// -----------------------------------------------------------------------

	    /**
         * reads a broker message from the specified message.
         */
	    internal static WmqBrokerMsg FromMessage(MQMessage msg) 
		{
		    if (tc.EntryEnabled) Tr.Entry(tc, "FromMessage");
			
 		    try 
			{
				int structId = 0;
				int structVersion = 0;

				// Choose the wmqBrokerMsg based on the structId

				// Get the 'StructId';

				byte[] temp = null;
				try 
				{
	                msg.Seek(0);
 			        
					int fb1=0,fb2=0,fb3=0,fb4=0;
	                // Get the StructId (msg.readInt() does not reverse the bytes if they are encoded LittleEndian)
	                temp = msg.ReadBytes(4);
	                if (temp!=null && temp.Length == 4) 
					{
	                    fb1 = temp[0];
	                    fb2 = temp[1];
	                    fb3 = temp[2];
	                    fb4 = temp[3];
	                    if (fb1<0) fb1 += 0x100;
	                    if (fb2<0) fb2 += 0x100;
	                    if (fb3<0) fb3 += 0x100;
	                    if (fb4<0) fb4 += 0x100;
	                } else 
					{
	                    temp = new byte[4];
	                } 
	                // The StructId is put together by hand from its raw bytes, because the
	                // comparison below needs one fixed byte order whatever the message encoding
	                // says. For example, bytes 0x52 0x46 0x48 0x20 give 0x52464820 under the
	                // reversed or undefined branch, which matches MQRFH_ASCII_STRUCID_INT.
	                switch (msg.Encoding & MQConstants.MQENC_INTEGER_MASK)
					{
					    case MQConstants.MQENC_INTEGER_UNDEFINED:
						case MQConstants.MQENC_INTEGER_REVERSED:
							// Undefined and reversed encodings put the first byte in the
							// high-order position.
							structId = (fb1 << 24) + (fb2 << 16) + (fb3 << 8) + fb4;
							break;
						case MQConstants.MQENC_INTEGER_NORMAL:
							// The StructId is character data, so normal integer encoding also
							// puts the first byte in the high-order position.
							structId = (fb1 << 24) + (fb2 << 16) + (fb3 << 8) + fb4;
							break;
						default:
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "Invalid StructId on broker mesage");
							}
							// Any other integer encoding leaves structId at 0. That matches
							// neither StructId, so FromMessage returns null.
							structId = 0;
						break;
	                }
			        // ReadInt applies the message's own encoding. So the version, unlike the
			        // StructId, is read in whatever byte order the message declares.
			        structVersion = msg.ReadInt();
			        // Rewind the 4-byte StructId and 4-byte version just read, so that
			        // InitialiseFromMessage in the subclass starts reading at offset 0, where the
			        // header begins.
			        msg.SkipBytes(-8); // So that the XXBrokerMsg initialisation starts at the correct place
				}
				catch (Exception e) 
				{
					Exception e1 = XMSErrUtil.NewException(typeof(IllegalStateException),
															"MSG_CANNOT_BE_READ_CWSMQ0125",
															new object[0],
															e,
															null,
															tc,
															null);
					if (tc.DebugEnabled) Tr.Exception(tc, e1);
	                
					// restore the skipped back 4 bytes if the error was while reading the structVersion
					if (structId > 0 && structVersion > 0)
					{
			        	msg.SkipBytes(-4);
					}
				    throw e1;
				}

			    // Check - we are only supporting MQHRF and MQHRF2
				WmqBrokerMsg wmqBrkMsg;
				// Only the ASCII StructId is accepted here. A header whose StructId is in EBCDIC,
				// or whose version is not 1 or 2, makes FromMessage return null rather than throw.
				if (structId == MQRFH_ASCII_STRUCID_INT)
				{
				    if (structVersion == WmqMsg.MQRFH_VERSION_1)
					{
				        wmqBrkMsg = new WmqRFH1BrokerMsg();
				    }
				    else if (structVersion == WmqMsg.MQRFH_VERSION_2) 
					{
				        wmqBrkMsg = new WmqRFH2BrokerMsg();
				    }
					else
					{
				        wmqBrkMsg = null;
				    }
			    }
				else 
				{
			        wmqBrkMsg = null;
				}
			    
				if (wmqBrkMsg == null) 
				{
			        if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");
			        return null;
			    }


				// Now we have got the WmqBrokerMsg intialise it
				wmqBrkMsg.InitialiseFromMessage(msg);

			    if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");

			    return wmqBrkMsg;
			}
			catch (Exception re)
			{
			    if (tc.EntryEnabled) Tr.Exit(tc, "FromMessage");
				throw re;
			}
        }

}
}
