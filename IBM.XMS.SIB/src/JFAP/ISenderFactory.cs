using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Makes the sender of a new JFAP connection.
	/// </summary>
	interface ISenderFactory
	{
		ISender Make(IConnection connection);
	}
}
