namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Which headers a packet carries: the primary header alone, with the conversation header, or
	/// as one part of a segmented transmission.
	/// </summary>
	enum TransmissionLayout
	{
		Unknown,
		PrimaryOnly,
		Conversation,
		SegmentStart,
		SegmentMiddle,
		SegmentEnd
	}
}
