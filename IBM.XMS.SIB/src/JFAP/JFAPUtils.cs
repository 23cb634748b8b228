namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// The trace group and message file of the JFAP classes.
	/// </summary>
	sealed class JFAPUtils
	{
		public const string sTrace_GroupJFAP = "XmsSibJFAP";
		public const string sTrace_MessageFile = "IBM.XMS.NLS.CWSIJMessages";

		private JFAPUtils()
		{
		}
	}
}
