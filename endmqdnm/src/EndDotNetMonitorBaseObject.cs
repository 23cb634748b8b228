/*
 * Holds what the command's classes share: trace-point ids for each traced method, the message
 * numbers passed to CommonServices, and the static applicationRC that every class writes and Main
 * returns. The trace helpers are static wrappers that add the component id xcsCOMP_OX before
 * forwarding to CommonServices, while the overloads without a method id forward the text alone.
 */
using System;
using IBM.WMQ;

namespace endmqdnm
{
	/// <summary>
	/// Shared constants, return codes and trace helpers for the end-monitor command.
	/// </summary>
	public abstract class EndDotNetMonitorBaseObject
	{
		private const string sccsid = "@(#) cmd/endmqdnm/pc/winnt/EndDotNetMonitorBaseObject.cs, dotnet, p701, p701-112-140304  1.5.3.1 09/08/15 16:03:10";
		private const string clsName = "EndDotNetMonitorBaseObject";

		protected const uint xcsCOMP_OX = 48u;

		private const uint oxtEDM_BASE = 17u;
		/// <summary>
		/// Each id belongs to one method (Main, ParseCommandLine, GetDisableQueue), and that
		/// method's TrEntry and TrExit calls use the same id.
		/// </summary>
		protected const uint oxtEDMMAIN = 17u;
		protected const uint oxtEDMPARSECOMMANDLINE = 18u;
		protected const uint oxtEDMGETDISABLEQUEUE = 19u;

		public const uint edmRC_USAGE = 33680u;
		public const uint edmRC_UNEXPECTED_CMD_LINE_OPT = 1073775505u;
		public const uint edmRC_MISSING_CMD_LINE_OPT = 1073775506u;
		public const uint edmRC_INVALID_CMD_LINE_OPT = 1073775507u;
		public const uint edmRC_Q_MGR_NAME_ERROR = 1073775508u;
		public const uint edmRC_Q_MGR_NOT_AVAILABLE = 1073775509u;
		public const uint edmRC_QUEUE_NAME_ERROR = 1073775510u;
		public const uint edmRC_UNEXPECTED_ERROR = 1073775511u;
		public const uint edmRC_UNEXPECTED_EXCEPTION = 1073775512u;

		/// <summary>
		/// Static, so all instances and Main share one value. Zero means success, and any nonzero
		/// value set here is lowered by 28672 in Main before it becomes the exit code.
		/// </summary>
		public static int applicationRC;

		protected EndDotNetMonitorBaseObject()
		{
		}

		public static void TrEntry(uint method)
		{
			CommonServices.TraceEntry(xcsCOMP_OX, method);
		}

		public static void TrExit(uint method, int retCode)
		{
			CommonServices.TraceExit(xcsCOMP_OX, method, retCode);
		}

		/// <summary>
		/// Reports a return code of zero.
		/// </summary>
		public static void TrExit(uint method)
		{
			CommonServices.TraceExit(xcsCOMP_OX, method, 0);
		}

		public static void TrText(uint method, string traceText)
		{
			CommonServices.TraceText(xcsCOMP_OX, method, traceText);
		}

		public static void TrText(string traceText)
		{
			CommonServices.TraceText(traceText);
		}

		public static void TrDetail(uint method, ushort level, string traceText)
		{
			CommonServices.TraceDetail(xcsCOMP_OX, method, level, traceText);
		}

		public static void TrDetail(ushort level, string traceText)
		{
			CommonServices.TraceDetail(level, traceText);
		}

		/// <summary>
		/// Records the exception's full ToString output, stack trace included, as trace text.
		/// </summary>
		public static void TrException(uint method, Exception ex)
		{
			CommonServices.TraceText(xcsCOMP_OX, method, ex.ToString());
		}

		public static void TrException(Exception ex)
		{
			CommonServices.TraceText(ex.ToString());
		}
	}
}
