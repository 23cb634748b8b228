namespace IBM.XMS.Formats.MFP
{
	/// <summary>
	/// This class contains constants used by the Formats.MFP component for natural language files
	/// </summary>
	
	internal class MFPTraceConstants
	{
	  /// <summary>
	  /// This constant contains the messge group for formats mfp 
	  /// </summary>	
	  internal const string MSG_GROUP = "XmsFormats";
	  
	  /// <summary>
	  /// This constant contains the messge bundle for formats mfp 
	  /// </summary>	
	  internal const string MSG_BUNDLE = "IBM.XMS.NLS.CWSIFMessages";
	  
	}

}
