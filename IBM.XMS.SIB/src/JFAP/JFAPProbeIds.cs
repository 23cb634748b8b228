namespace IBM.XMS.SIB.JFAP
{
    /// <summary>
    /// Identifiers passed as probe ids with failure reports, one per failure site; each value must
    /// stay unique so a report can be traced back to its site.
    /// </summary>
    class JFAPProbeIds
    {
        /// <summary>
        /// These three name the string encode and validate sites.
        /// </summary>
        public const string CommsString_SetString_1 = "XMS_JFAP_1";

        public const string CommsString_SetBytes_1 = "XMS_JFAP_2";

    	public const string CommsString_Validate_1 = "XMS_JFAP_3";

    	/// <summary>
    	/// Bootstrap Failed 
    	/// </summary>
    	public const string ConversationImpl_InitiateHandshaking_1 = "XMS_JFAP_10";

    	/// <summary>
    	/// Unrecognised enhanced status code received 
    	/// </summary>
    	public const string ConversationImpl_OnError_1 = "XMS_JFAP_11";

        /// <summary>
        /// Unrecognised Error Code Received On Initial Receive Request 
        /// </summary>
        public const string ConversationImpl_OnError_2 = "XMS_JFAP_12";

        /// <summary>
        /// Unrecognised Error Code Received 
        /// </summary>
        public const string ConversationImpl_OnNewData_1 = "XMS_JFAP_13";

        /// <summary>
        /// Unrecognised Error Code Received On Initial Send Request 
        /// </summary>
        public const string ConversationImpl_OnSendComplete_1 = "XMS_JFAP_14";

        /// <summary>
        /// Wakeup Guaranteed Sends 
        /// </summary>
        public const string ConversationImpl_WakeupAllWithException_1 = "XMS_JFAP_15";

        /// <summary>
        /// Wakeup Async Receive Request 
        /// </summary>
        public const string ConversationImpl_WakeupAllWithException_2 = "XMS_JFAP_16";

        /// <summary>
        /// Wakeup Sync Receive Request 
        /// </summary>
        public const string ConversationImpl_WakeupAllWithException_3 = "XMS_JFAP_17";

        /// <summary>
        /// While processing receiveRequests table reply 
        /// </summary>
        public const string JFAPConnection_DispatchConversationDataPacket_1 = "XMS_JFAP_18";

        /// <summary>
        /// Empty WakeUpAll failed 
        /// </summary>
        public const string JFAPConnection_Invalidate_1 = "XMS_JFAP_19";

        /// <summary>
        /// Conversation Creation timed out 
        /// </summary>
        public const string JFAPConnection_NewConversation_1 = "XMS_JFAP_20";

        /// <summary>
        /// Conversation Creation failed 
        /// </summary>
        public const string JFAPConnection_NewConversation_2 = "XMS_JFAP_21";

        /// <summary>
        /// Conversation Creation failed 
        /// </summary>
        public const string JFAPConnection_NewConversation_3 = "XMS_JFAP_22";

        /// <summary>
        /// Conversation Creation failed 
        /// </summary>
        public const string JFAPConnection_NewConversation_4 = "XMS_JFAP_23";

        /// <summary>
        /// Conversation Id truncated 
        /// </summary>
        public const string JFAPConnection_NewConversation_5 = "XMS_JFAP_24";

        /// <summary>
        /// Close on the channel failed 
        /// </summary>
        public const string JFAPConnection_PhysicalClose_1 = "XMS_JFAP_25";

        /// <summary>
        /// Closing on the channel failed 
        /// </summary>
        public const string JFAPConnection_PhysicalClose_2 = "XMS_JFAP_26";

        /// <summary>
        /// JFAPConnection: posting a receive on the channel failed 
        /// </summary>
        public const string JFAPConnection_PostReceive_1 = "XMS_JFAP_27";

        /// <summary>
        /// Heartbeat response not received within timeout 
        /// </summary>
        public const string JFAPConnection_ProcessHeartbeat_1 = "XMS_JFAP_28";

        /// <summary>
        /// Timeout pass for heartbeat response failed 
        /// </summary>
        public const string JFAPConnection_ProcessHeartbeat_2 = "XMS_JFAP_29";

        /// <summary>
        /// Trying to access a non-existent or closed conversation 
        /// </summary>
        public const string JFAPConnection_ProcessMultiSegmentData_1 = "XMS_JFAP_30";

        /// <summary>
        /// Trying to access a non-existent or closed conversation 
        /// </summary>
        public const string JFAPConnection_ProcessSegmentStart_1 = "XMS_JFAP_31";

        /// <summary>
        /// Error occurred receiving segment 
        /// </summary>
        public const string JFAPConnection_ProcessSegmentStart_2 = "XMS_JFAP_32";

        /// <summary>
        /// JFAPConnection: NetworkStream.Send failed with socket error 
        /// </summary>
        public const string JFAPConnection_SendIoCompletionCallback_1 = "XMS_JFAP_33";

        /// <summary>
        /// JFAPConnection: NetworkStream.Send failed 
        /// </summary>
        public const string JFAPConnection_SendIoCompletionCallback_2 = "XMS_JFAP_34";

        /// <summary>
        /// Channel.Receive failed 
        /// </summary>
        public const string JFAPConnection_StartReceive_1 = "XMS_JFAP_35";

        /// <summary>
        /// Request already present 
        /// </summary>
        public const string RequestTable_Add_1 = "XMS_JFAP_36";

        /// <summary>
        /// Request id invalid 
        /// </summary>
        public const string RequestTable_Add_2 = "XMS_JFAP_37";

        /// <summary>
        /// Heartbeat response not received within timeout 
        /// </summary>
        public const string JFAPConnection_SendHeartbeatRequest_1 = "XMS_JFAP_38";

        /// <summary>
        /// Channel not found/could not be made 
        /// </summary>
        public const string SocketChannelFactory_MakeSocket_1 = "XMS_JFAP_4";
 
        /// <summary>
        /// Could not get valid 'host' property value 
        /// </summary>
        public const string SocketChannelFactory_MakeSocket_2 = "XMS_JFAP_5";

        /// <summary>
        /// Could not create endpoint 
        /// </summary>
        public const string SocketChannelFactory_MakeSocket_3 = "XMS_JFAP_6";
        
        /// <summary>
        /// Channel not found/could not be made 
        /// </summary>
        public const string SecureSocketChannelFactory_MakeSecureSocket_1 = "XMS_JFAP_7";
        
        /// <summary>
        /// Could not get valid 'host' property value 
        /// </summary>
        public const string SecureSocketChannelFactory_MakeSecureSocket_2 = "XMS_JFAP_8";
        
        /// <summary>
        /// Could not create endpoint 
        /// </summary>
        public const string SecureSocketChannelFactory_MakeSecureSocket_3 = "XMS_JFAP_9";

        /// <summary>
        /// Sender was flushing the backlog on a dropped connection 
        /// </summary>
        public const string Sender_Interlocked_DriveQueuedSends_1 = "XMS_JFAP_39";
    }
}
