namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// State of a JFAP connection; sends are only accepted while Open.
	/// </summary>
	enum ConnectionState
	{
		Open,
		Invalidating,
		Closed
	}
}
