namespace IBM.XMS.Util
{
	/// <summary>
	/// Probe Ids for IBM.XMS.Util namespace and IBM.XMS.NLS namespace classes.
	/// </summary>
	internal class UtilProbeIds
	{
		// IBM.XMS.NLS classes probe Ids:

		//IBM.XMS.NLS.ExceptionHelper class
		internal const string ExceptionHelper_Create_1 = "XMS_UTIL_1";
		internal const string ExceptionHelper_Create_2 = "XMS_UTIL_2";

		// The other classes shared by both .Net and J2EE have no probe ids reserved.
		// This is because they are shared classes and ffdc calls are expected to be 
		// found in the calling code.
	}
}
