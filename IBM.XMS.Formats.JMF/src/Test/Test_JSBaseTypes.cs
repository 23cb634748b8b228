using System.IO;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
    /// <summary> A JUnit test case to ensure that simple base types can be used as fields in
    /// schemas.
    /// 
    /// </summary>

    [TestFixture]
    public class Test_JSBaseTypes
    {
        /// <summary>
        /// Set in Setup before Run; Run assumes it is not null.
        /// </summary>
        private JMFRegistry registry_;

        [Test]
        public void Run()
        {
            // optional field test
            string descriptor = "test: [ f1: anySimpleType ]";
            JMFSchema schema = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(descriptor)));

            // First verify that we can create, set, and get the value
            int fieldAcc = schema.GetAccessor("f1");
            JMFMessage msg = registry_.NewMessage(schema);
            // Setting null must store null and not throw.
            msg.SetValue(fieldAcc, null);
            Assert.IsNull(msg.GetValue(fieldAcc));

            // Second verify that we can encode an unencode the message.
            int mLen = msg.EncodedLength;
            byte[] array = new byte[mLen];
            msg.ToByteArray(array, 0, mLen);

            // A null value must survive a round trip through encoding as null.
            JMFMessage msg2 = registry_.Decode(schema, array, 0, mLen);
            Assert.IsNull(msg2.GetValue(fieldAcc));
        }

        /// <summary>
        /// A type code one past the last table row is rejected as out of range.
        /// </summary>
        [Test]
        [ExpectedException(typeof(System.ArgumentOutOfRangeException))]
        public void SetCoderRejectsTheCodePastTheTable()
        {
            JSBaseTypes.SetCoder((TypeCodeType)JSBaseTypes.baseTypes.Length, JSCoder_Fields.INT);
        }

        [TestFixtureSetUp]
        public void Setup()
        {
            registry_ = JMFRegistryFactory.Instance;
        }
        
        [TestFixtureTearDown]
        public void TearDown()
        {
            registry_ = null;
        }

        public string Name
        {
            get
            {
                return "Test_JSBaseTypes";
            }
        }
    }
}
