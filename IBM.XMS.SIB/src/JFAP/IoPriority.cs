namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Send priority of a packet: the low 4 bits of the primary header flags and the index of the
	/// sender's queue (SendQueue(16)), so every value 0..15 is defined. The message values 2..12
	/// are the same numbers as MessagePriority (JFAPCommunicator casts one to the other).
	/// </summary>
	enum IoPriority
	{
		Lowest = 0,
		LowestPlusOne = 1,
		MsgLow = 2,
		MsgLowPlusOne = 3,
		MsgLowPlusTwo = 4,
		MsgMediumMinusTwo = 5,
		MsgMediumMinusOne = 6,
		MsgMedium = 7,
		MsgMediumPlusOne = 8,
		MsgHighMinusTwo = 9,
		MsgHighMinusOne = 10,
		MsgHigh = 11,
		MsgHighest = 12,
		HighestMinusTwo = 13,
		HighestMinusOne = 14,
		HeartBeat = 15
	}
}
