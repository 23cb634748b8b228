namespace IBM.XMS.SIB.Trm
{
	/// <summary>
	/// Return code of a TRM bootstrap or attach reply: stay on this messaging engine, or attach to
	/// the one named in the reply. Any other value is a failure whose reasons the reply carries.
	/// </summary>
	enum TrmReturnCode
	{
		Ok = 0,
		Redirect = 1
	}
}
