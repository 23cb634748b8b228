/*
 * Group and bundle names the tool classes pass to Tr.Register.
 */
namespace IBM.XMS.Formats.JMF.Tools
{
	internal struct TraceConstants
	{
		internal const string MSG_GROUP = "XmsFormats";
		internal const string MSG_BUNDLE = "IBM.XMS.NLS.CWSIFMessages";
	}
}
