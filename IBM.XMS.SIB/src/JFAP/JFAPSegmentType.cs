namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// The segment type byte of a JFAP packet (last byte of the primary header). Only defined
	/// members are dispatched (SegmentHelpers.IsKnown), so every type either end sends is named
	/// here. Names used by callers for the same flow share one value.
	/// </summary>
	enum JFAPSegmentType : byte
	{
		Unknown = 0,

		// Link level (handled inside JFAPConnection)
		Handshake = 1,
		HeartBeatRequest = 2,
		HeartBeatResponse = 3,
		SegmentStart = 4,
		SegmentMiddle = 5,
		SegmentEnd = 6,
		LogicalClose = 7,
		Ping = 8,
		PingResponse = 9,

		// Connection set up
		Exception = 10,
		IdentificationRequest = 11,
		TopologyInformation = 12,
		MessageFormatInformation = 13,
		SchemaClassification = 14,
		RequestSchemaFormat = 15,
		RequestSchemaReply = 16,
		SendSchemaNoReply = 17,
		ConnectionInfo = 18,
		EventOccurred = 19,

		// Connection
		CloseConnectionRequest = 20,
		CloseConnectionReply = 21,
		CreateCloneConnectionRequest = 22,
		CreateCloneConnectionReply = 23,
		GetUniqueIdRequest = 24,
		GetUniqueIdReply = 25,
		GetDestinationConfigurationRequest = 26,
		GetDestinationConfigReply = 27,
		CreateTempDestinationRequest = 28,
		CreateTempDestinationResponse = 29,
		DeleteTempDestinationRequest = 30,
		DeleteTempDestinationResponse = 31,
		CreateOrderContext = 32,
		CreateOrderContextReply = 33,
		CloseOrderContext = 34,
		CloseOrderContextReply = 35,

		// Transactions
		CreateActivitySessionRequest = 36,
		CommitTransaction = 37,
		CommitTransactionReply = 38,
		RollbackTransaction = 39,
		RollbackTransactionReply = 40,

		// Producers and sends
		CreateProducerSessionRequest = 41,
		CreateProducerSessReply = 42,
		CloseProducerSess = 43,
		CloseProducerSessReply = 44,
		SendSessMsg = 45,
		SendSessMsgReply = 46,
		SendSessMsgNoReply = 47,
		Send = 48,
		ExchangeConnMessageRequest = 49,
		SendConnMessageResponse = 50,
		SendToExceptionDestinationRequest = 51,
		SendToExceptionDestinationReply = 52,

		// Consumers and receives
		CreateConsumerSessionRequest = 53,
		CreateConsumerSessReply = 54,
		CloseConsumerSessRequest = 55,
		CloseConsumerSess = CloseConsumerSessRequest,
		CloseConsumerSessReply = 56,
		StartSessionRequest = 57,
		StartSession = StartSessionRequest,
		StopSessionRequest = 58,
		StopSession = StopSessionRequest,
		StopSessionReply = 59,
		ReceiveSessMsg = 60,
		ReceiveSessMsgReply = 61,
		ReceiveConnMessageRequest = 62,
		ReceiveConnMessageReply = 63,
		RegisterAsyncConsumerRequest = 64,
		RegisterAsyncConsumerReply = 65,
		DeregisterAsyncConsumerRequest = 66,
		DeregisterAsyncConsumerReply = 67,
		AsyncMessage = 68,
		ProxyMessage = 69,
		RequestMessageFlowRequest = 70,

		// Browsers
		BrowseMessage = 71,
		CreateBrowserSessionRequest = 72,
		CreateBrowserSessionReply = 73,
		FlushSessionRequest = 74,
		FlushSessionReply = 75,
		ResetBrowseRequest = 76,
		ResetBrowseReply = 77,

		// Locked messages
		DeleteSetRequest = 78,
		DeleteSet = DeleteSetRequest,
		DeleteSetReply = 79,
		DeleteNoReplyRequest = 80,
		UnlockSetRequest = 81,
		UnlockSet = UnlockSetRequest,
		UnlockSetReply = 82,
		UnlockAllRequest = 83,
		UnlockAll = UnlockAllRequest,
		UnlockAllReply = 84,
		ReadSet = 85,
		ReadSetReply = 86,
		ReadAndDeleteSet = 87,
		ReadAndDeleteSetReply = 88,
		CreateBifurcatedSessionRequest = 89,
		CreateBifurcatedSessionReply = 90,

		// Durable subscriptions
		CreateDurableSubscriptionRequest = 91,
		CreateDurableSubResponse = 92,
		CreateConsumerForDurableSubscriptionRequest = 93,
		CreateConsumerForDurableSubReply = 94,
		DeleteDurableSubscriptionRequest = 95,
		DeleteDurableSubResponse = 96,

		MulticastMessage = 97,

		// Echoed by the ping-pong test server
		JMCI_PINGPONG_REQUEST = 98,

		// Sent to tell the peer of an orderly connection close (JFAPConnection.CONNECTION_CLOSED_SEGMENT)
		PhysicalClose = 255
	}
}
