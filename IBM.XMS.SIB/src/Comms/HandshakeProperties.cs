namespace IBM.XMS.SIB.Comms
{
	/// <summary>
	/// Field ids of the JFAP handshake (FIELDID_* of CommsConstants); ProductId is the one field
	/// with no constant there.
	/// </summary>
	enum HandshakeProperties : short
	{
		ProductVersion = CommsConstants.FIELDID_PRODUCT_VERSION,
		FAPLevel = CommsConstants.FIELDID_FAP_LEVEL,
		MaxMessageSize = CommsConstants.FIELDID_MAX_MESSAGE_SIZE,
		MaxTransmissionSize = CommsConstants.FIELDID_MAX_TRANSMISSION_SIZE,
		HeartbeatInterval = CommsConstants.FIELDID_HEARTBEAT_INTERVAL,
		SourceMEName = CommsConstants.FIELDID_SOURCE_ME_NAME,
		Capabilities = CommsConstants.FIELDID_CAPABILITIES,
		ProductId = 11
	}
}
