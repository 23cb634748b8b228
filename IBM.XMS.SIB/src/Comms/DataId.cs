namespace IBM.XMS.SIB.Comms
{
	/// <summary>
	/// Ids of the data items of an exception sent by the peer.
	/// </summary>
	enum DataId : short
	{
		ProbeId = CommsConstants.DATAID_EXCEPTION_PROBEID,
		Message = CommsConstants.DATAID_EXCEPTION_MESSAGE,
		Reason = CommsConstants.DATAID_EXCEPTION_REASON
	}
}
