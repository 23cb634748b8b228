namespace IBM.XMS.SIB.Comms
{
	/// <summary>
	/// Events pushed by the messaging engine (EventOccurred), and the client's own event for a
	/// broken link, which never travels.
	/// </summary>
	enum EventId : short
	{
		JFAPInternalError = 0,
		MEQuiescing = CommsConstants.EVENTID_ME_QUIESCING,
		METerminated = CommsConstants.EVENTID_ME_TERMINATED,
		AsyncException = CommsConstants.EVENTID_ASYNC_EXCEPTION
	}
}
