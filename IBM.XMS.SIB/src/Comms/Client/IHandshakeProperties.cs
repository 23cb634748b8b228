namespace IBM.XMS.SIB.Comms.Client
{
	/// <remarks>The values agreed in the JFAP handshake of a link.</remarks>
	interface IHandshakeProperties
	{
		short MajorVersion { get; set; }
		short MinorVersion { get; set; }
		short FAPLevel { get; set; }
		long MaxMessageSize { get; set; }
		int MaxTransmissionSize { get; set; }
		short HeartbeatInterval { get; set; }
		short Capabilities { get; set; }
		ProductId ProductId { get; set; }
		string SourceMEName { get; set; }
	}
}
