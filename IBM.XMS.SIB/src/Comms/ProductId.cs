namespace IBM.XMS.SIB.Comms
{
	/// <summary>
	/// The product that speaks at either end of a link, exchanged in the handshake.
	/// </summary>
	enum ProductId : ushort
	{
		DotNet = 1
	}
}
