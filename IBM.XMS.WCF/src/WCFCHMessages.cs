/*
 * Gathers the message identifier strings that the WCF helper code passes to ExceptionHelper.Create
 * when it builds an exception, as the policy and WSDL importer does when it rejects a null
 * argument. Each constant's value is exactly its own name, so the identifier recorded with an
 * exception can be matched back to the constant. The numeric suffix groups them: 00xx for objects,
 * 01xx for bad values, 02xx for bad data, 03xx for URIs and transport, 04xx for metadata export
 * and import, 05xx for properties and 06xx for async results.
 */
namespace IBM.XMS.WCF
{
  /// <summary>
  /// This class holds NLS identifier strings for use by the WCF Common Helpers subsystems.
  /// The actual text is in the Debug assemblyname_NLS assembly.
  /// </summary>
  internal static class WCFCHMessages
  {
    // Object exceptions
    public const string CANNOT_OPEN_OBJ_WCFCH0001 = "CANNOT_OPEN_OBJ_WCFCH0001";
    /// <summary>
    /// Keep every value identical to its name; callers pass the string value, so a typo in the
    /// value changes the identifier handed to ExceptionHelper.Create even though the constant name
    /// still compiles.
    /// </summary>
    public const string CANNOT_CLOSE_OBJ_WCFCH0002 = "CANNOT_CLOSE_OBJ_WCFCH0002";
    public const string CANNOT_USE_OBJ_WCFCH0003 = "CANNOT_USE_OBJ_WCFCH0003";
    public const string INVALID_TIMEOUT_WCFCH0004 = "INVALID_TIMEOUT_WCFCH0004";
    public const string TIMEOUT_WCFCH0005 = "TIMEOUT_WCFCH0005";
    public const string INVALID_OBJECT_TYPE_WCFCH0006 = "INVALID_OBJECT_TYPE_WCFCH0006";
    public const string NULL_OBJECT_WCFCH0007 = "NULL_OBJECT_WCFCH0007";
    public const string COMMS_ERROR_WCFCH0008 = "COMMS_ERROR_WCFCH0008";

    // Invalid value detected exceptions

    public const string INVALID_START_STRING_WCFCH0101 = "INVALID_START_STRING_WCFCH0101";
    /// <summary>
    /// 0103 and 0104 share a name but are distinct identifiers, so a caller selects one purely by
    /// which constant it references.
    /// </summary>
    public const string NO_PARM_VALUE_WCFCH0102 = "NO_PARM_VALUE_WCFCH0102";
    public const string INVALID_PARM_VALUE_WCFCH0103 = "INVALID_PARM_VALUE_WCFCH0103";
    public const string INVALID_PARM_VALUE_WCFCH0104 = "INVALID_PARM_VALUE_WCFCH0104";
    public const string INVALID_NAME_WCFCH0105 = "INVALID_NAME_WCFCH0105";
    public const string BAD_FIRST_PARM_WCFCH0106 = "BAD_FIRST_PARM_WCFCH0106";
    /// <summary>
    /// The connection factory identifiers jump from 0107 to 0109; keep the gap rather than
    /// renumbering, since the suffix is part of the value.
    /// </summary>
    public const string INVALID_CONNFACT_BIND_COMBINATION_WCFCH0107 = "INVALID_CONNFACT_BIND_COMBINATION_WCFCH0107";
    public const string INVALID_CONNFACT_COMBINATION_WCFCH0109 = "INVALID_CONNFACT_COMBINATION_WCFCH0109";
    public const string INVALID_CONNFACT_PROP_WCFCH0110 = "INVALID_CONNFACT_PROP_WCFCH0110";
    public const string INVALID_CONNFACT_XA_WCFCH0111 = "INVALID_CONNFACT_XA_WCFCH0111";
    public const string BAD_URI_FORMAT_WCFCH0112 = "BAD_URI_FORMAT_WCFCH0112";

    // Invalid data value detectect

    public const string INVALID_SHAPE_WCFCH0201 = "INVALID_SHAPE_WCFCH0201";
    public const string INVALID_ELEM_COUNT_WCFCH0202 = "INVALID_ELEM_COUNT_WCFCH0202";
    public const string URI_NOT_EXPLICIT_WCFCH0203 = "URI_NOT_EXPLICIT_WCFCH0203";
    public const string MANAGED_SSL_NOT_SUPPORTED_WCFCH0204 = "MANAGED_SSL_NOT_SUPPORTED_WCFCH0204";

    // Invalid URI exceptions
    public const string INVALID_SCHEME_WCFCH0301 = "INVALID_SCHEME_WCFCH0301";
    /// <summary>
    /// The 03xx numbering resumes at 0306 with the transport identifiers below.
    /// </summary>
    public const string COMMS_ERROR_WCFCH0302 = "COMMS_ERROR_WCFCH0302";
    public const string NO_REPLY_DEST_WCFCH0303 = "NO_REPLY_DEST_WCFCH0303";

    // WCF Transport Exceptions
    public const string RECEIVE_ERROR_WCFCH0306 = "RECEIVE_ERROR_WCFCH0306";
    /// <summary>
    /// Receive, send, close and open each have an error identifier here and a matching timeout
    /// identifier in 0310 to 0313.
    /// </summary>
    public const string SEND_ERROR_WCFCH0307 = "SEND_ERROR_WCFCH0307";
    public const string CLOSE_ERROR_WCFCH0308 = "CLOSE_ERROR_WCFCH0308";
    public const string OPEN_ERROR_WCFCH0309 = "OPEN_ERROR_WCFCH0309";
    public const string RECEIVE_TIMEOUT_WCFCH0310 = "RECEIVE_TIMEOUT_WCFCH0310";
    public const string SEND_TIMEOUT_WCFCH0311 = "SEND_TIMEOUT_WCFCH0311";
    public const string CLOSE_TIMEOUT_WCFCH0312 = "CLOSE_TIMEOUT_WCFCH0312";
    public const string OPEN_TIMEOUT_WCFCH0313 = "OPEN_TIMEOUT_WCFCH0313";
    public const string BAD_MESSAGE_WCFCH0314 = "BAD_MESSAGE_WCFCH0314";
    /// <summary>
    /// Poison message identifiers come in request and reply forms, and the error ones also have a
    /// discard variant.
    /// </summary>
    public const string POISON_MSG_ERROR_DISCARD_WCFCH0315 = "POISON_MSG_ERROR_DISCARD_WCFCH0315";
    public const string POISON_MSG_ERROR_WCFCH0316 = "POISON_MSG_ERROR_WCFCH0316";
    public const string REPORT_MSG_RETURNED_WCFCH0317 = "REPORT_MSG_RETURNED_WCFCH0317";
    public const string BAD_REPLY_MSG_WCFCH0318 = "BAD_REPLY_MSG_WCFCH0318";
    public const string BAD_MSGID_WCFCH0319 = "BAD_MSGID_WCFCH0319";
    public const string POISON_MESSAGE_WCFCH0320 = "POISON_MESSAGE_WCFCH0320";
    public const string POISON_MESSAGE_REPLY_WCFCH0321 = "POISON_MESSAGE_REPLY_WCFCH0321";
    public const string POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322 = "POISON_REPLY_MSG_ERROR_DISCARD_WCFCH0322";
    public const string POISON_REPLY_MSG_ERROR_WCFCH0323 = "POISON_REPLY_MSG_ERROR_WCFCH0323";
    /// <summary>
    /// Connection errors come in automatic, server and client forms, each with a queue manager
    /// variant and a plain variant.
    /// </summary>
    public const string CONNECTION_ERROR_AUTO_QM_WCFCH0324 = "CONNECTION_ERROR_AUTO_QM_WCFCH0324";
    public const string CONNECTION_ERROR_AUTO_WCFCH0325 = "CONNECTION_ERROR_AUTO_WCFCH0325";
    public const string CONNECTION_ERROR_SVR_QM_WCFCH0326 = "CONNECTION_ERROR_SVR_QM_WCFCH0326";
    public const string CONNECTION_ERROR_SVR_WCFCH0327 = "CONNECTION_ERROR_SVR_WCFCH0327";
    public const string CONNECTION_ERROR_CLNT_QM_WCFCH0328 = "CONNECTION_ERROR_CLNT_QM_WCFCH0328";
    public const string CONNECTION_ERROR_CLNT_WCFCH03029 = "CONNECTION_ERROR_CLNT_WCFCH03029";
    public const string CHANNEL_ABORTED_WCFCH0330 = "CHANNEL_ABORTED_WCFCH0330";

    // IWsdlExporter exceptions
    public const string NO_CONTEXT_WCFCH0401 = "NO_CONTEXT_WCFCH0401";
    /// <summary>
    /// The importer raises NO_CONTEXT_WCFCH0401 from both ImportPolicy and ImportEndpoint when the
    /// context argument is null.
    /// </summary>
    public const string INVALID_CHANNEL_TYPE_WCFCH0402 = "INVALID_CHANNEL_TYPE_WCFCH0402";
    public const string NO_EXPORTER_WCFCH0403 = "NO_EXPORTER_WCFCH0403";
    public const string INVALID_ADDRESSING_WCFCH0404 = "INVALID_ADDRESSING_WCFCH0404";

    // IWsdlImporter exceptions
    public const string NO_IMPORTER_WCFCH0405 = "NO_IMPORTER_WCFCH0405";
    /// <summary>
    /// ImportPolicy uses 0405 for a null importer, and ImportEndpoint uses 0406 when the endpoint
    /// being imported has no binding.
    /// </summary>
    public const string NO_ENDPOINT_BINDING_WCFCH0406 = "NO_ENDPOINT_BINDING_WCFCH0406";

    // Props exceptions
    public const string INVALID_PROP_WCFCH0501 = "INVALID_PROP_WCFCH0501";
    public const string INVALID_ASYNC_RESULT_WCFCH0601 = "INVALID_ASYNC_RESULT_WCFCH0601";
  }
}
