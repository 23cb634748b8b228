namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Priority of a JFAP flow. A SIBus message priority of 2..11 is cast to it directly, and it
	/// is cast directly to IoPriority, so the values are those numbers.
	/// </summary>
	enum MessagePriority
	{
		Low = 2,
		Medium = 7,
		High = 11,
		Highest = 12
	}
}
