/*
 * Defines the exception ParseCommandLine throws to stop parsing; it carries a message number and
 * up to two string inserts. The constructors chain so that each form first records the type. The
 * catch in ParseCommandLine then calls DisplayMessage, which copies strValue1 and strValue2 into
 * the CommonServices inserts before showing any text.
 */
using System;
using IBM.WMQ;

namespace endmqdnm
{
	/// <summary>
	/// Command-line error carrying a message number and its inserts.
	/// </summary>
	internal class EndDotNetMonitorException : Exception
	{
		private const string sccsid = "@(#) cmd/endmqdnm/pc/winnt/EndDotNetMonitorException.cs, dotnet, p701, p701-112-140304  1.3.3.1 09/08/15 16:03:19";

		/// <summary>
		/// Holds one of the edmRC_ message numbers from EndDotNetMonitorBaseObject.
		/// </summary>
		internal uint exceptionType;
		public int intValue;
		public string strValue1;
		public string strValue2;
		public string strValue3;

		internal EndDotNetMonitorException(uint type)
		{
			exceptionType = type;
		}

		internal EndDotNetMonitorException(uint type, int valuehint) : this(type)
		{
			intValue = valuehint;
		}

		internal EndDotNetMonitorException(uint type, string valuehint) : this(type)
		{
			strValue1 = valuehint;
		}

		internal EndDotNetMonitorException(uint type, string valuehint1, string valuehint2) : this(type, valuehint1)
		{
			strValue2 = valuehint2;
		}

		/// <summary>
		/// Shows the error message, if any, followed by the usage text.
		/// </summary>
		internal void DisplayMessage()
		{
			bool showUsage = false;
			// Inserts are reset and refilled even for a usage request, so a null strValue is
			// passed on as a null insert.
			CommonServices.SetValidInserts();
			CommonServices.CommentInsert1 = strValue1;
			CommonServices.CommentInsert2 = strValue2;
			// Usage prints only the usage text; the three option errors print their own message
			// first and then the usage text; any other type prints nothing.
			switch (exceptionType)
			{
				case EndDotNetMonitorBaseObject.edmRC_USAGE:
					showUsage = true;
					break;
				case EndDotNetMonitorBaseObject.edmRC_UNEXPECTED_CMD_LINE_OPT:
				case EndDotNetMonitorBaseObject.edmRC_MISSING_CMD_LINE_OPT:
				case EndDotNetMonitorBaseObject.edmRC_INVALID_CMD_LINE_OPT:
					CommonServices.DisplayMessage(null, exceptionType, 32u);
					showUsage = true;
					break;
			}
			if (showUsage)
			{
				CommonServices.DisplayMessage(null, EndDotNetMonitorBaseObject.edmRC_USAGE, 32u);
			}
		}
	}
}
