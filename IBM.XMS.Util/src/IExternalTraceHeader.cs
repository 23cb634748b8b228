/*
 * Declares a callback that prints a custom header to a trace stream.
 */
using System.IO;
namespace IBM.XMS.Util
{
	public interface IExternalTraceHeader
	{
		void PrintHeader(StreamWriter sw);
	}
}
