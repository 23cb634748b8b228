using System;
using IBM.WMQ;

namespace endmqdnm
{
	/// <summary>
	/// Entry point of the end-monitor command.
	/// </summary>
	public class endmqdnm : EndDotNetMonitorBaseObject
	{
		private const string sccsid = "@(#) cmd/endmqdnm/pc/winnt/endmqdnm.cs, dotnet, p701, p701-112-140304  1.7.3.1 09/08/15 13:54:51";

		public endmqdnm()
		{
		}

		[STAThread]
		private static int Main(string[] args)
		{
			TrEntry(oxtEDMMAIN);
			CommonServices.DisplayCopyright();
			EndDotNetMonitorApp app = null;
			try
			{
				try
				{
					app = new EndDotNetMonitorApp();
					if (app.ParseCommandLine(args))
					{
						app.GetDisableQueue();
					}
				}
				catch (Exception ex)
				{
					applicationRC = 28743;
					CommonServices.SetValidInserts();
					CommonServices.CommentInsert1 = ex.Message;
					CommonServices.CommentInsert2 = ex.ToString();
					CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_EXCEPTION, 32u);
					CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_EXCEPTION, 4026531856u);
					TrException(oxtEDMMAIN, ex);
				}
			}
			finally
			{
				TrExit(oxtEDMMAIN);
			}

			// Nonzero codes are lowered by 28672 before being returned: 28708 for a bad option
			// gives exit code 36 and 28743 gives 71. Success or a usage request returns 0.
			if (applicationRC != 0)
			{
				applicationRC -= 28672;
			}
			return applicationRC;
		}
	}
}
