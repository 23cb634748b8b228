/*
 * Declares hooks that adjust or read HTTP requests and responses, and report whether transmission
 * should continue.
 */
namespace IBM.XMS.Comms.Channels
{
	/// <summary>
	/// Summary description for HttpWatcher.
	/// </summary>
	internal interface HttpWatcher
	{
		void AdjustResponse (HttpResponse response);
		void AdjustRequest (HttpRequest request);
		void DigestResponse (HttpResponse response, IChannel channel);
		void DigestRequest (HttpRequest request);
		bool ContinueWithTransmission { get; }
	}
}
