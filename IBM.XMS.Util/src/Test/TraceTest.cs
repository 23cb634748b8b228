using System;
using System.IO;
using System.Diagnostics;
using NUnit.Framework;
using IBM.XMS.Util;

namespace IBM.XMS.Util.Test
{
    /// <summary>
    /// Test programa for tracing levels
    /// </summary>
    [TestFixture]
    public class TraceTest
    {
        public TraceTest()
        {
        }

        /// <summary>
        /// Set up
        /// </summary>
        [TestFixtureSetUp]
        public void Setup()
        {
        }

        /// <summary>
        /// Tear down
        /// </summary>
        [TestFixtureTearDown]
        public void FixtureTearDown()
        {
        }

        /// <summary>
        /// Checks whether the tracing is enabled for the given specification. 
        /// If enabled, also checks whether the expected trace messages are written
        /// out or not.
        /// </summary>
        /// <param name="spec">Trace specification</param>
        /// <param name="enabled">Flag indicating whether the class' tracing is 
        /// enabled or not.</param>
        private void CheckTrace(String spec, bool enabled)
        {
            // The component is registered with the group name "TraceTestGroup", which is what the
            // group-level specifications in TestGroupTrace match against.
            TraceComponent component = Tr.Register(typeof(TraceTest), 
                "TraceTestGroup", null);
            // The specification has to be processed before the listener is attached and before
            // DebugEnabled is read, because every assertion below depends on the settings it
            // installs.
            TraceComponent.ProcessTraceSpecification(spec);
            TestTraceListener listener;
            const String msgPrefix = "Testing trace for class " + 
                "IBM.XMS.Util.Test.TraceTest";
            String expectedEntryMessage = msgPrefix + " #1";
            String expectedDebugMessage = msgPrefix + " #2";
            String expectedExitMessage = msgPrefix + " #3";
            // When tracing is enabled, the listener expects exactly the entry, debug and exit
            // messages in that order. When it is disabled, the listener expects none, so any
            // message that gets through makes Completed fail.
            if(enabled)
            {
                String[] expectedMessages = {expectedEntryMessage,
                                                    expectedDebugMessage,
                                                    expectedExitMessage};
                listener = new TestTraceListener(expectedMessages);
            }
            else
            {
                listener = new TestTraceListener(new String[]{});
            }
            Trace.Listeners.Add(listener);
            // Only DebugEnabled is asserted directly; entry/exit enablement is checked indirectly
            // through the messages the listener receives.
            Assert.AreEqual(enabled, component.DebugEnabled);
            Tr.Entry(component, expectedEntryMessage);
            Tr.Debug(component, expectedDebugMessage);
            Tr.Exit(component, expectedExitMessage);
            // Completed rethrows any mismatch recorded during Write, so a wrong or extra message
            // fails here rather than inside the trace call.
            Assert.IsTrue(listener.Completed);
            // The listener is removed after each check so that listeners from earlier
            // specifications never see messages from later ones.
            Trace.Listeners.Remove(listener);
        }

        /// <summary>
        /// Tests tracing for a few combinations of class level
        /// tracing specifications        
        /// </summary>
        [Test]
        public void TestClassLevelTrace()
        {
            // A class-level specification has the form class=type[=enabled|disabled]; a bare type
            // means enabled, and several types are separated by commas.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=enabled", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug,entryExit", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=enabled,"+
                "entryExit=enabled", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=disabled,"+
                "entryExit=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=" +
                "event=disabled,debug=enabled,entryExit=enabled", true);
            // Clauses separated by ':' are combined, so enabling debug in one clause and entryExit
            // in another still enables both.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=enabled:" +
                "IBM.XMS.Util.Test.TraceTest=entryExit=enabled", true);
        }

        /// <summary>
        /// Tests tracing for a few combinations of class level
        /// tracing specifications that involve class hierarchy        
        /// </summary>
        [Test]
        public void TestClassHierarchyTrace()
        {
            // Simple 'everything enabled' and 'everything disabled
            CheckTrace("IBM.XMS.Util.Test.*=all=enabled", true);
            CheckTrace("IBM.XMS.Util.Test.*=all=disabled", false);
            CheckTrace("IBM.*=all=enabled", true);
            CheckTrace("IBM.*=all=disabled", false);
            // Combining low level sub-trees with higher level trees
            CheckTrace("IBM.XMS.Util.Test.*=debug=disabled:"+
                "IBM.XMS.Util.Test.TraceTest=all=enabled", true);
            // The expected results hold whichever order the clauses come in: the class-specific
            // clause wins over the wildcard sub-tree.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=enabled:" +
                "IBM.XMS.Util.Test.*=debug=disabled", true);
            // In these cases the more specific entry wins over the broader "*" pattern regardless
            // of order.
            CheckTrace("IBM.XMS.Util.Test.*=all=enabled:" +
                "IBM.XMS.Util.Test.TraceTest=debug=disabled," + 
                "entryExit=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=" +
                "debug=disabled,entryExit=disabled:" +
                "IBM.XMS.Util.Test.*=all=enabled", false);
            CheckTrace("IBM.*=all=disabled:"+
                "IBM.XMS.Util.Test.TraceTest=all=enabled", true);
            CheckTrace("IBM.*=all=enabled:"+
                "IBM.XMS.Util.Test.TraceTest=all=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=enabled:"+
                "IBM.*=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=disabled:"+
                "IBM.*=all=enabled", false);
            // Combining sub-trees with higher level trees
            CheckTrace("IBM.XMS.Util.Test.*=all=enabled:"+
                "IBM.*=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.*=all=disabled:"+
                "IBM.*=all=enabled", false);
            CheckTrace("IBM.*=all=disabled:"+
                "IBM.XMS.Util.Test.*=all=enabled", true);
            CheckTrace("IBM.*=all=enabled:"+
                "IBM.XMS.Util.Test.*=all=disabled", false);
        }

        /// <summary>
        /// Tests group level tracing enablement
        /// </summary>
        [Test]
        public void TestGroupTrace()
        {
            CheckTrace("TraceTestGroup=all=enabled", true);
            CheckTrace("TraceTestGroup=all=disabled", false);
            // An explicit class or namespace setting wins over the group setting in either order.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=enabled:" +
                "TraceTestGroup=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=disabled," +
                "entryExit=disabled:" +
                "TraceTestGroup=all=enabled", false);
            CheckTrace("IBM.XMS.Util.Test.*=all=enabled:" +
                "TraceTestGroup=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.*=debug=disabled,"+
                "entryExit=disabled:" +
                "TraceTestGroup=all=enabled", false);
            CheckTrace("TraceTestGroup=all=disabled:" +
                "IBM.XMS.Util.Test.TraceTest=all=enabled", true);
            CheckTrace("TraceTestGroup=all=enabled:" +
                "IBM.XMS.Util.Test.TraceTest=debug=disabled," +
                "entryExit=disabled", false);
            CheckTrace("TraceTestGroup=all=disabled:" +
                "IBM.XMS.Util.Test.*=all=enabled", true);
            CheckTrace("TraceTestGroup=all=enabled:" +
                "IBM.XMS.Util.Test.*=debug=disabled," +
                "entryExit=disabled", false);
        }

        /// <summary>
        /// Tests top level tracing enablement
        /// </summary>
        [Test]
        public void TestTopLevelTrace()
        {
            CheckTrace("*=all=enabled", true);
            CheckTrace("*=all=disabled", false);
            // The top-level "*" pattern has the lowest precedence; any class or namespace clause
            // overrides it.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=all=enabled:"+
                "*=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=disabled,"+
                "entryExit=disabled:*=all=enabled", false);
            CheckTrace("IBM.XMS.Util.Test.*=all=enabled:*=all=disabled", true);
            CheckTrace("IBM.XMS.Util.Test.*=debug=disabled,"+
                "entryExit=disabled:*=all=enabled", false);
            CheckTrace("*=all=disabled:IBM.XMS.Util.Test.TraceTest=all=enabled", 
                true);
            CheckTrace("*=all=enabled:IBM.XMS.Util.Test.TraceTest="+
                "debug=disabled,entryExit=disabled", false);
            CheckTrace("*=all=disabled:IBM.XMS.Util.Test.*=all=enabled", true);
            CheckTrace("*=all=enabled:IBM.XMS.Util.Test.*=debug=disabled,"+
                "entryExit=disabled", false);
        }

        /// <summary>
        /// Tests tracing for combination of different trace types, which
        /// currently are debug, entryExit, warning, dump and event
        /// </summary>
        [Test]
        public void TestTraceType()
        {
            CheckTrace("*=all=enabled", true);
            CheckTrace("*=all=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=enabled,"+
                "entryExit=enabled", true);
            // Enabling only warning and dump leaves debug and entryExit off, so no trace messages
            // are expected.
            CheckTrace("IBM.XMS.Util.Test.TraceTest=warning=enabled,dump=enabled",
                false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=debug=disabled,"+
                "entryExit=disabled", false);
            CheckTrace("IBM.XMS.Util.Test.TraceTest=warning=disabled,dump=disabled,"
                +"debug=enabled,entryExit=enabled", true);
        }
       
        /// <summary>
        /// Test the various illegal specifications
        /// </summary>
        /// <remarks>
        /// Test the various illegal pairs of trace specifications. For such
        /// specifications, the trace would silently be turned off and an
        /// error message would be printed to the Console stderr
        /// </remarks>
        [Test]
        public void TestIllegalSpecification()
        {
            // Console.Error is redirected into an in-memory stream so the error message written
            // for each illegal specification can be read back and compared.
            Stream stream = new MemoryStream();
            TextWriter writer = new StreamWriter(stream);
            TextReader reader = new StreamReader(stream);
            // The real error console is kept so it can be restored at the end of the test.
            TextWriter errConsole = Console.Error;
            Console.SetError(writer);
            String[] illegalSpecifications = {"*=test=enabled",
			                                    "*=all=true",
			                                    "*",
                                                "*=all=true=true",
			                                    "IBM.XMS.Util.Test.TraceTest="+
                                                "debug=disabled,"+
			                                    "entryExit=disabled,test=true",
			                                    "IBM.XMS.Util.Test.TraceTest="+
                                                "warning=enabled,dump=enabled=true",
			                                    "IBM.XMS.Util.Test.TraceTest="+
                                                "debug=disabled,"+
                                                "entryExit=disabled:*"};
            long position = 0;
            // Each illegal specification is expected to turn tracing off, hence enabled = false,
            // and to write exactly one error line.
            for(int i=0; i<illegalSpecifications.Length; i++)
            {
                // The stream position is recorded before the check, so only the message produced
                // by this specification is read afterwards.
                position = stream.Position;
                CheckTrace(illegalSpecifications[i], false);
                String expectedMessage = "Illegal trace specification : " + 
                    illegalSpecifications[i];
                // The writer buffers output; without the flush the reader would find nothing at
                // the saved position.
                writer.Flush();
                stream.Seek(position, SeekOrigin.Begin);
                // A fresh reader is created after seeking, because the previous reader may have
                // buffered data from an earlier position.
                reader = new StreamReader(stream);
                String actualMessage = reader.ReadLine();
                Assert.AreEqual(expectedMessage, actualMessage, 
                    "The error message was not as expected for an illegal "+
                    "trace.");
            }
            // If an assertion above fails, this line is never reached and Console.Error stays
            // redirected for the rest of the test run.
            Console.SetError(errConsole);
        }
    }

    /// <summary>
    /// A trace listener used for testing the Tr class in the utils test
    /// </summary>
    /// <remarks>
    /// A trace listener used for testing the Tr class in the utils test.
    /// This consumes the process messages from an array of given 
    /// expected messages and checks them against the actually received
    /// message
    /// </remarks>
    internal class TestTraceListener : TraceListener
    {
        /// <summary>
        /// The expected array of trace messages
        /// </summary>
        private String[] expectedTraceMessages;

        /// <summary>
        /// The count of trace messages it has received so far
        /// </summary>
        private int traceCount = 0;

        /// <summary>
        /// Internal exception which is thrown if the trace message mismatches
        /// the expected ones.
        /// </summary>
        private Exception traceException;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expectedTraceMessages">Array of expected trace
        /// message</param>
        internal TestTraceListener(String[] expectedTraceMessages)
        {
            this.expectedTraceMessages = expectedTraceMessages;
        }
        
        /// <summary>
        /// Whether this trace listener completed successfully. Throws
        /// an exception if there is a mismatch between the received
        /// and the expected trace messages
        /// </summary>
        /// <returns>Whether the trace listener completed successfully</returns>
        internal bool Completed
        {
            get
            {
                if (traceException != null)
                {
                    throw traceException;
                }
                return (traceCount == expectedTraceMessages.Length);
            }
        }

        /// <summary>
        /// Trace writer callback
        /// </summary>
        public override void Write(String message)
        {
            // Receiving more messages than expected records an error, but execution falls through;
            // a non-empty message would then index past the expected array and throw
            // IndexOutOfRangeException.
            if (expectedTraceMessages.Length <= traceCount)
            {
                traceException = new Exception("Expected " + 
                    expectedTraceMessages.Length + " trace messages, " +
                    "got " + traceCount);
            }
            // Empty strings are written when WriteLine is used to
            // write logs.Hence we need to skip this
            if (message == null || message.Length == 0)
            {
                return;
            }
            else
            {
                String receivedMessage = String.Copy(message);
                // The check is a substring match, because received messages can carry extra text
                // around the expected content.
                if (receivedMessage.IndexOf(
                    expectedTraceMessages[traceCount])==-1)
                {
                    traceException = new Exception(
                        "Incorrect trace message received:" + 
                        "\nExpected:\n" +
                        expectedTraceMessages[traceCount] + "\nGot:\n" +
                        message);
                }
                // The count advances even on a mismatch, so later messages are still compared
                // against their own expected positions.
                ++traceCount;
            }
        }

        /// <summary>
        /// Trace writer callback
        /// </summary>
        public override void WriteLine(String message)
        {
            // WriteLine and Write are treated alike, so both count toward the expected message
            // sequence.
            Write(message);
        }
    }
}
