/*
 * Turns the command-line arguments into a queue manager name and a queue name, then opens that
 * queue through the MQ .NET classes and sets its get-inhibited attribute. ParseCommandLine must
 * run first and return true before GetDisableQueue is called, because GetDisableQueue reads the
 * qmName and queueName fields that parsing fills. Failures in either step are shown as messages
 * and recorded in the shared static applicationRC, which the entry point turns into the process
 * exit code. Only exceptions the methods do not map are passed on.
 */
using System;
using IBM.WMQ;

namespace endmqdnm
{
	/// <summary>
	/// Parses the command line and inhibits gets on the monitored queue.
	/// </summary>
	internal class EndDotNetMonitorApp : EndDotNetMonitorBaseObject
	{
		private const string sccsid = "@(#) cmd/endmqdnm/pc/winnt/EndDotNetMonitorApp.cs, dotnet, p701, p701-112-140304  1.9.3.2 10/08/23 11:57:24";

		/// <summary>
		/// Stays null unless a -q value is given, and ParseCommandLine rejects the run in that
		/// case.
		/// </summary>
		private string queueName;
		/// <summary>
		/// Empty unless -m supplies a value; a trailing -m with no value leaves it empty.
		/// </summary>
		private string qmName = "";
		private char[] VALID_OPT_INITIATORS = new char[] { '-', '/' };
		/// <summary>
		/// Options are matched by prefix in this order, so "-mq" is option m with the attached
		/// value "q".
		/// </summary>
		private string[] VALID_OPTS = new string[] { "m", "q", "?" };
		private string[] INVALID_OPTS = new string[0];

		public EndDotNetMonitorApp()
		{
		}

		/// <summary>
		/// Reads the -m (queue manager) and -q (queue) options.
		/// </summary>
		/// <returns>true when the arguments were accepted.</returns>
		public bool ParseCommandLine(string[] args)
		{
			bool parsed = false;
			TrEntry(oxtEDMPARSECOMMANDLINE);
			try
			{
				try
				{
					// Index into VALID_OPTS of an option still waiting for its value in the next
					// argument, or -1 when the next argument must be a new option. Because of
					// this, an argument such as "-x" after "-q" is taken as the queue name rather
					// than checked as an option.
					int pendingOpt = -1;
					foreach (string rawArg in args)
					{
						string arg = rawArg;
						if (pendingOpt == -1)
						{
							if (arg.Equals("?"))
							{
								throw new EndDotNetMonitorException(edmRC_USAGE);
							}

							// Starting at Length means no match, so an argument without a leading
							// '-' or '/' keeps this value and is rejected below.
							int optIndex = VALID_OPTS.Length;
							if (arg.IndexOfAny(VALID_OPT_INITIATORS, 0, 1) != -1)
							{
								arg = arg.Substring(1);
								for (optIndex = 0; optIndex < VALID_OPTS.Length; optIndex++)
								{
									if (arg.StartsWith(VALID_OPTS[optIndex]))
									{
										break;
									}
								}
							}
							if (optIndex == VALID_OPTS.Length)
							{
								throw new EndDotNetMonitorException(edmRC_UNEXPECTED_CMD_LINE_OPT, arg);
							}

							pendingOpt = optIndex;
							string opt = VALID_OPTS[optIndex];
							// The value can be attached to the option: "-qQ1" leaves arg as "Q1"
							// and falls through to the switch at once, while "-q" alone keeps the
							// option pending and moves on to the next argument.
							if (arg.Length > opt.Length)
							{
								arg = arg.Substring(opt.Length);
							}
							else
							{
								if (opt == "?")
								{
									throw new EndDotNetMonitorException(edmRC_USAGE);
								}
								continue;
							}
						}

						switch (VALID_OPTS[pendingOpt])
						{
							case "m":
								qmName = arg;
								TrText(oxtEDMPARSECOMMANDLINE, "Qmgr : '" + qmName + "'");
								break;
							case "q":
								queueName = arg;
								TrText(oxtEDMPARSECOMMANDLINE, "Queue : '" + queueName + "'");
								break;
							default:
								throw new EndDotNetMonitorException(edmRC_UNEXPECTED_CMD_LINE_OPT, "");
						}
						// Repeated options overwrite earlier ones: with "-q A -q B" the queue name
						// ends up "B".
						pendingOpt = -1;
					}

					// Also reached when the arguments end while an option still waits for its
					// value, as in "-m QM1 -q".
					if (queueName == null)
					{
						throw new EndDotNetMonitorException(edmRC_MISSING_CMD_LINE_OPT, "-q");
					}
					parsed = true;
				}
				catch (EndDotNetMonitorException ex)
				{
					// Option errors set the code and show their message plus the usage text. A
					// usage request shows usage only and leaves applicationRC unchanged. In both
					// cases parsed stays false, so the queue is never touched. Other types are
					// rethrown to the caller.
					switch (ex.exceptionType)
					{
						case edmRC_UNEXPECTED_CMD_LINE_OPT:
						case edmRC_MISSING_CMD_LINE_OPT:
						case edmRC_INVALID_CMD_LINE_OPT:
							applicationRC = 28708;
							ex.DisplayMessage();
							break;
						case edmRC_USAGE:
							ex.DisplayMessage();
							break;
						default:
							throw;
					}
				}
				catch (Exception ex)
				{
					// Any other failure is traced and passed on to Main, which reports it.
					TrException(oxtEDMPARSECOMMANDLINE, ex);
					throw;
				}
			}
			finally
			{
				TrExit(oxtEDMPARSECOMMANDLINE);
			}
			return parsed;
		}

		/// <summary>
		/// Connects to the queue manager and sets the queue to get-inhibited,
		/// which tells the monitor to end.
		/// </summary>
		public void GetDisableQueue()
		{
			MQQueueManager queueManager = null;
			MQQueue queue = null;
			TrEntry(oxtEDMGETDISABLEQUEUE);
			try
			{
				try
				{
					queueManager = new MQQueueManager(qmName);
					// The queue is opened only for setting attributes, and the open fails rather
					// than proceeds while the queue manager is quiescing.
					queue = queueManager.AccessQueue(queueName, MQC.MQOO_SET | MQC.MQOO_FAIL_IF_QUIESCING);
					// Selector and value arrays are paired by position: one integer attribute, get
					// inhibit, is set to inhibited, and no character attributes are passed.
					int[] selectors = new int[] { MQC.MQIA_INHIBIT_GET };
					int[] intAttrs = new int[] { MQC.MQQA_GET_INHIBITED };
					queue.Set(selectors, intAttrs, null);
					// Close and Disconnect run only when every earlier call succeeded.
					queue.Close();
					queueManager.Disconnect();
				}
				catch (MQException ex)
				{
					// Each recognized reason code gets its own return code and message, with the
					// failing name as the insert. For example, an unknown queue gives 28805, which
					// Main turns into exit code 133.
					CommonServices.SetValidInserts();
					switch (ex.ReasonCode)
					{
						case MQC.MQRC_Q_MGR_NAME_ERROR:
							applicationRC = 28744;
							CommonServices.CommentInsert1 = qmName;
							CommonServices.DisplayMessage(null, edmRC_Q_MGR_NAME_ERROR, 32u);
							break;
						case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
						case MQC.MQRC_Q_MGR_QUIESCING:
							applicationRC = 28712;
							CommonServices.CommentInsert1 = qmName;
							CommonServices.DisplayMessage(null, edmRC_Q_MGR_NOT_AVAILABLE, 32u);
							break;
						case MQC.MQRC_UNKNOWN_OBJECT_NAME:
							applicationRC = 28805;
							CommonServices.CommentInsert1 = queueName;
							CommonServices.DisplayMessage(qmName, edmRC_QUEUE_NAME_ERROR, 32u);
							break;
						default:
							// An unrecognized reason code is shown as a numeric insert, the
							// message is displayed twice with different final arguments, and the
							// exception is traced.
							applicationRC = 28743;
							CommonServices.ArithInsert1 = (uint)ex.ReasonCode;
							CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_ERROR, 32u);
							CommonServices.DisplayMessage(null, edmRC_UNEXPECTED_ERROR, 4026531856u);
							TrException(oxtEDMGETDISABLEQUEUE, ex);
							break;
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
					TrException(oxtEDMGETDISABLEQUEUE, ex);
				}
			}
			finally
			{
				TrExit(oxtEDMGETDISABLEQUEUE);
			}
		}
	}
}
