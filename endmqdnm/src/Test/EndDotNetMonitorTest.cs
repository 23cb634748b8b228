/*
 * Each test gets a fresh data folder holding QM1 with local queue Q1, and points XMS_QM_DATA at
 * it. The tests run endmqdnm.exe under mono as a child process and check its exit code and output.
 * One test then opens Q1 from this process to see that a get fails with reason 2016.
 */
using System;
using System.Diagnostics;
using System.IO;
using IBM.WMQ;
using NUnit.Framework;

namespace endmqdnm.Test
{
	/// <summary>
	/// Runs the command as a user would, as its own process, against a queue manager QM1 that defines
	/// Q1, kept in a data directory of its own (environment variable XMS_QM_DATA).
	/// </summary>
	[TestFixture]
	public class EndDotNetMonitorTest
	{
		private string dataDir;
		private string previousDataDir;

		[SetUp]
		public void SetUp()
		{
			dataDir = Path.Combine(Path.GetTempPath(), "endmqdnm-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dataDir, "QM1"));
			File.WriteAllText(Path.Combine(Path.Combine(dataDir, "QM1"), "definitions"), "local Q1\n");
			// The old value is kept so TearDown can restore it. If it was unset, restoring null
			// removes the variable again.
			previousDataDir = Environment.GetEnvironmentVariable("XMS_QM_DATA");
			Environment.SetEnvironmentVariable("XMS_QM_DATA", dataDir);
		}

		[TearDown]
		public void TearDown()
		{
			Environment.SetEnvironmentVariable("XMS_QM_DATA", previousDataDir);
			Directory.Delete(dataDir, true);
		}

		private int Run(string arguments, out string output)
		{
			string folder = Path.GetDirectoryName(new Uri(typeof(EndDotNetMonitorTest).Assembly.CodeBase).LocalPath);
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "endmqdnm.exe") + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			// Set on the start info as well, so the child is given the test's folder explicitly.
			start.EnvironmentVariables["XMS_QM_DATA"] = dataDir;
			using (Process p = Process.Start(start))
			{
				// Standard output and standard error are joined into one string, so the assertions
				// can find text in either.
				output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				// Waiting for the process to exit makes ExitCode readable on the next line.
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Test]
		public void EndMarksTheQueueGetInhibitedForAnotherProcess()
		{
			string output;
			// The command's output is the assertion message, so a failure shows what it printed.
			Assert.AreEqual(0, Run("-m QM1 -q Q1", out output), output);

			// Opens QM1 from this process through the same XMS_QM_DATA folder, to check that the
			// command's change is seen outside the child.
			MQQueueManager qm = new MQQueueManager("QM1");
			MQQueue queue = qm.AccessQueue("Q1", MQC.MQOO_INPUT_AS_Q_DEF);
			try
			{
				queue.Get(new MQMessage());
				Assert.Fail("the get should fail");
			}
			catch (MQException e)
			{
				// The get must fail with exactly this reason code; a successful get or any other
				// reason fails the test.
				Assert.AreEqual(2016, e.ReasonCode);
			}
			finally
			{
				queue.Close();
				qm.Disconnect();
			}
		}

		[Test]
		public void ErrorsGiveTheirMessageAndExitCode()
		{
			string output;
			// The expected codes are 0 for help, 36 for a missing or unknown option, 72 for an
			// unknown queue manager and 133 for an unknown queue. In each case the output must
			// name the item at fault.
			Assert.AreEqual(0, Run("-?", out output));
			StringAssert.Contains("Usage", output);
			Assert.AreEqual(36, Run("-m QM1 -q", out output));
			StringAssert.Contains("-q", output);
			Assert.AreEqual(36, Run("-x", out output));
			StringAssert.Contains("'x'", output);
			Assert.AreEqual(72, Run("-m QM9 -q Q1", out output));
			StringAssert.Contains("QM9", output);
			Assert.AreEqual(133, Run("-m QM1 -q NOSUCH", out output));
			StringAssert.Contains("NOSUCH", output);
		}
	}
}
