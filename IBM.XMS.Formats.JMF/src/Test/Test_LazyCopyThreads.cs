/*
 * NUnit test that replaces the INT coder in JSBaseTypes with SlowIntCoder, whose Copy waits a
 * second. It checks that reading one field of a copied message does not block while another thread
 * writes a different field of it. The fixture setup installs the slow coder and keeps the one it
 * replaced so teardown can put it back. Every test in this fixture therefore runs with the slow
 * coder in place.
 */
using System.Threading;

using NUnit.Framework;

using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.JMF.Test
{
    [TestFixture]
    public class Test_LazyCopyThreads
    {
        private JMFRegistry registry_;
        private JSCoder intCoder_;

        public Test_LazyCopyThreads()
        {
        }


        /* Setup and TearDown ----------------------------- -*/
        [TestFixtureSetUp]
        public void Setup()
        {
            registry_ = JMFRegistryFactory.Instance;
            // SetCoder's return value is the coder kept here and passed back in TearDown, so the
            // slow coder does not stay installed after this fixture.
            intCoder_ = JSBaseTypes.SetCoder(TypeCodeType.INT, new SlowIntCoder());
        }

        [TestFixtureTearDown]
        public void TearDown()
        {
            registry_ = null;
            JSBaseTypes.SetCoder(TypeCodeType.INT, intCoder_);
        }
        public string Name
        {
            get {
                return "Test_LazyCopyThread";
            }
        }

        [Test]
        public void TestCacheCopy()
        {
            JSPrimitive i = (JSPrimitive)registry_.CreateJMFPrimitiveType();
            i.TypeCode = TypeCodeType.INT;
            // Checks that the slow coder is in effect: one Copy on an INT primitive must take more
            // than 900 ms, against the coder's 1000 ms sleep.
            long time = (long)System.DateTime.Now.TimeOfDay.TotalMilliseconds;
            i.Copy(new object(), 0);
            Assert.IsTrue((long)System.DateTime.Now.TimeOfDay.TotalMilliseconds > time + 900);
                  
            string schemaString = "test: [ i1: int, i2: int, i3: int ]";
            JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(new System.IO.StringReader(schemaString)));
            int i1 = schema.GetAccessor("i1");
            int i2 = schema.GetAccessor("i2");
            int i3 = schema.GetAccessor("i3");
            // A value of -1 would mean a name was not found in the parsed schema.
            Assert.IsTrue(i1 != -1 && i2 != -1 && i3 != -1);

            // create a JMFMessage
            JMFMessage m1 = registry_.NewMessage(schema);
            m1.SetInt(i1, 1);
            m1.SetInt(i2, 2);
            m1.SetInt(i3, 3);
            Assert.IsTrue(m1.GetInt(i1)==1);
            Assert.IsTrue(m1.GetInt(i2)==2);
            Assert.IsTrue(m1.GetInt(i3)==3);

            // The copy must read back the same three values as its source before the source is
            // changed.
            JMFMessage m2 = m1.Copy();
            Assert.IsTrue(m2.GetInt(i1)==1);
            Assert.IsTrue(m2.GetInt(i2)==2);
            Assert.IsTrue(m2.GetInt(i3)==3);
            // The updater writes 100 to i1 of m1 on a separate thread while this thread reads a
            // different field, i3, of the same message. The 250 ms sleep is shorter than the
            // coder's 1000 ms Copy delay, so if that write runs a Copy, the read below happens
            // while the Copy is still waiting.
            MsgUpdater updater = new MsgUpdater(m1, i1);
            Thread thread = new Thread(new ThreadStart(updater.ThreadProc));

            thread.Start();  // this starts a thread that will start setting i1 in m1
            Thread.Sleep(250); // wait for the copy to start and record thread
            Assert.IsTrue(m1.GetInt(i3) == 3); // this should not hang

        }
        /// <summary>
        /// Runs one SetInt on a worker thread and turns any JMFException there into Assert.Fail.
        /// </summary>
        private class MsgUpdater
        {
            private JMFMessage message_;
            private int accessor_;
    

            public MsgUpdater(JMFMessage message, int accessor)
            {
                message_ = message; 
                accessor_ = accessor;

            }
            public void ThreadProc()
            {
                try
                {
                    message_.SetInt(accessor_, 100);
                }
                catch (JMFException e)
                {
                    Assert.Fail(e.ToString());
                }

            }
        }
        // we don't need the default Copy function, don't want it to have anything
        // to do with the internal coders
         internal sealed class SlowIntCoder : JSCoder {

            /// <summary>
            /// Every int takes a fixed 4 bytes in both the plain and the DMF encoding.
            /// </summary>
            public int GetEncodedLength(object val, int indirect,
                                        JMFMessage message) {
                return 4;
            }

            public int GetDMFEncodedLength(object val, int indirect,
                                           JMFMessage message) {
                return 4;
            }

            /// <summary>
            /// Accepts only a boxed int and returns it unchanged; null or any other type throws
            /// JMFSchemaViolationException naming the problem.
            /// </summary>
            public object Validate(object val, int indirect)  {
                if (val is int)
                    return val;
                else if (val == null) {
                    throw new JMFSchemaViolationException("int==null");
                }
                else {
                    throw new JMFSchemaViolationException(val.GetType().FullName);
                }
            }

            /// <summary>
            /// Writes the value as a 4-byte int and returns the offset just past it, where the next
            /// value starts; for example, offset 10 returns 14.
            /// </summary>
            public int Encode(byte[] frame, int offset, object val, int indirect,
                              JMFMessage message) {
                if (val == null)
                    throw new System.NullReferenceException(); // just something
                IBM.XMS.Util.ArrayUtil.WriteInt(frame, offset, ((System.IConvertible) val).ToInt32(null));
                return offset + 4;
            }

            public object Decode(byte[] frame, int offset, int indirect,
                                 JMFMessage message) {
                return IBM.XMS.Util.ArrayUtil.ReadInt(frame, offset);
            }

            public int EncodeDMF(byte[] frame, int offset, object val, int indirect,
                                  JMFMessage message) {
                if (val == null)
                    throw new System.NullReferenceException(); // just something
                IBM.XMS.Util.ArrayUtil.WriteInt(frame, offset, ((System.IConvertible) val).ToInt32(null));
                return offset + 4;
            }

            public object DecodeDMF(byte[] frame, int offset, int indirect,
                                    JMFMessage message) {
                return IBM.XMS.Util.ArrayUtil.ReadInt(frame, offset);
            }

            /// <summary>
            /// Sleeps one second and then returns the same object rather than a copy; an interrupt
            /// ends the wait early without an error.
            /// </summary>
            public object Copy(object value, int indirection) {
                try
                {
                    Thread.Sleep(1000);
                }
                catch (ThreadInterruptedException)
                {
                }
                return value;
            }
        }

    }

}
