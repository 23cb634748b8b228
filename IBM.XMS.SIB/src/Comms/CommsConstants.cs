/*
 * Holds the numeric codes used by the comms layer: handshake sender kinds, handshake field ids,
 * event ids, consumer flags, exception codes and exception data field ids, plus sentinel values
 * meaning none. All are compile-time constants, so callers have their values built in and a change
 * needs callers rebuilt. The exception codes are positional and must keep their order.
 */
using System;

namespace IBM.XMS.SIB.Comms
{
	class CommsConstants
	{
		/// <summary>
		/// Trace group and message file of the SIB comms classes.
		/// </summary>
		public const string MSG_GROUP = "XmsSibComms";
		public const string MSG_BUNDLE = "IBM.XMS.NLS.CWSICMessages";

		/// <summary>
		/// Kind of party sending a handshake.
		/// </summary>
		public const Byte HANDSHAKE_CLIENT =                            0x01;
		public const Byte HANDSHAKE_ME =                                0x02;

		/// <summary>
		/// Field ids used in the handshake; the trailing comment on each gives the type of its
		/// value.
		/// </summary>
		public const Int16 FIELDID_PRODUCT_VERSION =                    1;    // String
		public const Int16 FIELDID_FAP_LEVEL =                          2;    // Int32 (DEBUG)
		public const Int16 FIELDID_MAX_MESSAGE_SIZE =                   3;    // Int32
		public const Int16 FIELDID_MAX_TRANSMISSION_SIZE =              4;    // Int32
		public const Int16 FIELDID_HEARTBEAT_INTERVAL =                 5;    // Int32
		public const Int16 FIELDID_SOURCE_ME_NAME =                     6;    // String
		public const Int16 FIELDID_CAPABILITIES =                       7;    // Int32
		public const Int16 FIELDID_CONNECTION_OBJECT_ID =               8;    // Byte[8]
		public const Int16 FIELDID_USERID =                             9;    // String
		public const Int16 FIELDID_PASSWORD =                           10;   // String

		/// <summary>
		/// Event ids sent between the two sides.
		/// </summary>
		public const Int16 EVENTID_CONNECTION_QUIESCING =               1; 
		public const Int16 EVENTID_ME_QUIESCING =                       2; 
		public const Int16 EVENTID_ME_TERMINATED =                      3; 
		public const Int16 EVENTID_ASYNC_EXCEPTION =                    4; 

		//A number of bits can be set at once, so these need to be powers of two.
		public const Int16 CF_READAHEAD =                               1;
		/// <summary>
		/// Flags combine by OR and are tested with AND; for example read ahead plus no local is 1 |
		/// 2 = 3.
		/// </summary>
		public const Int16 CF_NO_LOCAL =                                2;
		public const Int16 CF_MULTI_CONSUMER =                          4;
		public const Int16 CF_UNICAST =                                 8;     //SIB1005
		public const Int16 CF_MULTICAST =                              16;    //SIB1005 
		public const Int16 CF_RELIABLE_MULTICAST =                     32;    //SIB1005
		public const Int16 CF_MAX_VALID =                              47;    //SIB1005


		// The order of these constants must be the same as given in the 
		// FAP got definitions
		public const Int16 SI_NO_EXCEPTION =                            0;
		/// <summary>
		/// Numbered 0 to 29 with no gaps, so each code is its position in the list.
		/// </summary>
		public const Int16 SI_EXCEPTION =                               1;
		public const Int16 SI_INCORRECT_CALL_EXCEPTION =                2;
		public const Int16 SI_INVALID_DESTINATION_PREFIX_EXCEPTION =    3;
		public const Int16 SI_DISCRIMINATOR_SYNTAX_EXCEPTION =          4;
		public const Int16 SI_SELECTOR_SYNTAX_EXCEPTION =               5;
		public const Int16 SI_INSUFFICIENT_DATA_FOR_FACT_EXCEPTION =    6;
		public const Int16 SI_AUTHENTICATION_EXCEPTION =                7;
		public const Int16 SI_NOT_POSSIBLE_IN_CUR_CONFIG_EXCEPTION =    8;
		public const Int16 SI_NOT_AUTHORISED_EXCEPTION =                9;
		public const Int16 SI_SESSION_UNAVAILABLE_EXCEPTION =           10;
		public const Int16 SI_SESSION_DROPPED_EXCEPTION =               11;
		public const Int16 SI_DURSUB_ALREADY_EXISTS_EXCEPTION =         12;
		public const Int16 SI_DURSUB_MISMATCH_EXCEPTION =               13;
		public const Int16 SI_DURSUB_NOT_FOUND_EXCEPTION =              14;
    	public const Int16 SI_CONNECTION_UNAVAILABLE_EXCEPTION =        15;
		public const Int16 SI_CONNECTION_DROPPED_EXCEPTION =            16;
		public const Int16 SI_DATAGRAPH_FORMAT_MISMATCH_EXCEPTION =     17;
		public const Int16 SI_DATAGRAPH_SCHEMA_NOT_FOUND_EXCEPTION =    18;
		public const Int16 SI_DESTINATION_LOCKED_EXCEPTION =            19;
		public const Int16 SI_TEMPORARY_DEST_NOT_FOUND_EXCEPTION =      20;
		public const Int16 SI_MESSAGE_EXCEPTION =                       21;
		public const Int16 SI_RESOURCE_EXCEPTION =                      22;
		public const Int16 SI_LIMIT_EXCEEDED_EXCEPTION =                23;
		public const Int16 SI_CONNECTION_LOST_EXCEPTION =               24;
		public const Int16 SI_ROLLBACK_EXCEPTION =                      25;
		public const Int16 SI_NOT_SUPPORTED_EXCEPTION =                 26;
		public const Int16 SI_MSG_DOMAIN_NOT_SUPPORTED_EXCEPTION =      27;
		public const Int16 SI_DATAGRAPH_EXCEPTION =                     28;
		public const Int16 SI_ERROR_EXCEPTION =                         29;

		// Exceptions from other peers.
		public const Int16 EXCEPTION_INTERNAL_ERROR =                   256;
		/// <summary>
		/// These start at 256, above every SI code, so the two ranges cannot clash.
		/// </summary>
		public const Int16 EXCEPTION_XAEXCEPTION =                      257;   // XAE and XAD deprecated 2/3/04 in favour of remote getCause fields.

		// Native exception field IDs
		public const Int16 DATAID_EXCEPTION_PROBEID =                   1;     // String - probe id registered with FFDC
		/// <summary>
		/// Field ids for the parts of a serialized exception.
		/// </summary>
		public const Int16 DATAID_EXCEPTION_MESSAGE =                   2;     // String - exception message
		public const Int16 DATAID_EXCEPTION_REASON =                    3;

		/// <summary>
		/// Zero or -1 used as markers for no transaction, no order context or no destination type.
		/// </summary>
		public const Int32 NO_TRANSACTION =                0;
		public const Int16 NO_ORDER_CONTEXT =                   0;
		public const Int16 NO_DEST_TYPE = -1;
	}
}
