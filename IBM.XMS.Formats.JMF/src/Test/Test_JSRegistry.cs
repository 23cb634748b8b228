/*
 * Checks how a JMF registry handles bad or incomplete encodings: each test builds a schema from
 * DDL text, fills a message, encodes it to bytes and decodes it again, expecting a specific
 * exception. All tests share one registry, which Setup fetches once from
 * JMFRegistryFactory.Instance. Setup also calls FFDCFilter.SetState(false) and sends Console.Error
 * to an in-memory writer. TearDown reverses both changes after the last test, so the saved error
 * writer must survive until then.
 */
using System;
using System.IO;
using NUnit.Framework;
using IBM.XMS.Formats;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Test {

    /// <summary> 
    /// JSRegistry unit tests.
    /// </summary>
    [TestFixture]
    public class Test_JSRegistry {
        /// <summary>
        /// Shared by every test in the fixture; it is assigned once in Setup and set back to null
        /// in TearDown.
        /// </summary>
        JMFRegistry registry_;
        /// <summary>
        /// Holds the original error writer so that TearDown can put it back. Without it, output
        /// after this fixture would go into a stream nobody reads.
        /// </summary>
        TextWriter standardErrorStream;

        public Test_JSRegistry() {
        }

        /// <summary>
        /// TestFixtureSetUp runs once before all tests of the fixture, not before each test, so the
        /// registry and redirection are shared.
        /// </summary>
        [TestFixtureSetUp]
        public void Setup() {
            registry_ = JMFRegistryFactory.Instance;

            FFDCFilter.SetState(false);

            standardErrorStream = Console.Error;
            // Error output written during the tests goes to a memory stream that is never read,
            // which keeps expected failures off the console.
            Console.SetError(new StreamWriter(new MemoryStream()));
        }

        //===================================================================

        [TestFixtureTearDown]
        public void TearDown() {
            // Restores the state that Setup switched off, so later fixtures run with it enabled
            // again.
            FFDCFilter.SetState(true);

            Console.SetError(standardErrorStream);

            registry_ = null;
        }

        //===================================================================

        public void _TestRemoveSchema() {
            string schemaDDL = "test1: [ d1: Dynamic ]";
            string schema2DDL = "test2: [ i1: int ]";
            string schema3DDL = "test3: [ s1: string ]";

            JMFSchema js = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schemaDDL)));
            JMFSchema js2 = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schema2DDL)));
            JMFSchema js3 = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schema3DDL)));
            ((JSRegistry)registry_).Clear();

            registry_.Register(js);
            registry_.Register(js2);
            registry_.Register(js3);

            JMFSchema[] schemas = registry_.RetrieveAll();
            Assert.IsTrue(schemas.Length == 3);

            HashSet hs = new HashSet();
            for (int i = 0; i < schemas.Length; i++) {
                hs.Add(schemas[i].LongID);
            }
            Assert.IsTrue(hs.Contains(js.LongID));
            Assert.IsTrue(hs.Contains(js2.LongID));
            Assert.IsTrue(hs.Contains(js3.LongID));

            ((JSRegistry)registry_).Remove(js2.ID);

            schemas = registry_.RetrieveAll();
            Assert.IsTrue(schemas.Length == 2);

            hs = new HashSet();
            for (int i = 0; i < schemas.Length; i++) {
                hs.Add(schemas[i].LongID);
            }
            Assert.IsTrue(hs.Contains(js.LongID));
            Assert.IsTrue(hs.Contains(js3.LongID));
        }


        [Test]
        [ExpectedException(typeof(JMFMessageCorruptionException))]
        public void TestDecodeCorruptedMessage() {
            // Three string fields give the encoding several variable-length parts for the decoder
            // to check.
            string schemaDDL = "test: [ v1:string, v2: string, v3: string ]";
            JMFSchema js = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schemaDDL)));
            int a1 = js.GetAccessor("v1");
            int a2 = js.GetAccessor("v2");
            int a3 = js.GetAccessor("v3");
            // The asserts treat -1 as the accessor for a name that is missing from the schema.
            Assert.IsTrue(a1 != -1);
            Assert.IsTrue(a2 != -1);
            Assert.IsTrue(a3 != -1);

            JMFMessage m = registry_.NewMessage(js);
            m.SetValue(a1, "aaaaa");
            m.SetValue(a2, "bbbbbbbbb");
            m.SetValue(a3, "cccccccccccccc");
            // EncodedLength sizes the buffer exactly, so ToByteArray fills it from offset 0 to the
            // end.
            int encodedLength = m.EncodedLength;
            byte[] encodedMessage = new byte[encodedLength];
            m.ToByteArray(encodedMessage, 0, encodedLength);
            byte[] corruptedMessage = new byte[encodedLength];

            int i;
            // XOR with 255 flips every bit, for example 0x05 becomes 0xFA, so no byte of the
            // original encoding survives unchanged.
            for (i = 0; i < corruptedMessage.Length; i++) {
                corruptedMessage[i] = (byte)(encodedMessage[i] ^ 255);
            }
            byte[] truncatedMessage = new byte[10];

            for (i = 0; i < truncatedMessage.Length; i++) {
                truncatedMessage[i] = encodedMessage[i];
            }

            // Decode is expected to throw JMFMessageCorruptionException here. Reaching Assert.Fail
            // means the inverted bytes were accepted as a message.
            m = registry_.Decode(js, corruptedMessage, 0, corruptedMessage.Length);

            Assert.Fail("Managed to decode a corrupted message");
        }


        
        [Test]
        [ExpectedException(typeof(JMFMessageCorruptionException))]
        public void TestDecodeTruncatedMessage() {
            string schemaDDL = "test: [ v1:string, v2: string, v3: string ]";
            JMFSchema js = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schemaDDL)));
            int a1 = js.GetAccessor("v1");
            int a2 = js.GetAccessor("v2");
            int a3 = js.GetAccessor("v3");
            Assert.IsTrue(a1 != -1);
            Assert.IsTrue(a2 != -1);
            Assert.IsTrue(a3 != -1);

            JMFMessage m = registry_.NewMessage(js);
            m.SetValue(a1, "aaaaa");
            m.SetValue(a2, "bbbbbbbbb");
            m.SetValue(a3, "cccccccccccccc");
            int encodedLength = m.EncodedLength;
            byte[] encodedMessage = new byte[encodedLength];
            m.ToByteArray(encodedMessage, 0, encodedLength);
            byte[] corruptedMessage = new byte[encodedLength];

            int i;
            for (i = 0; i < corruptedMessage.Length; i++) {
                corruptedMessage[i] = (byte)(encodedMessage[i] ^ 255);
            }
            byte[] truncatedMessage = new byte[10];

            // Copies only the first 10 bytes; the loop relies on the encoding being longer than
            // that, or encodedMessage would be indexed past its end.
            for (i = 0; i < truncatedMessage.Length; i++) {
                truncatedMessage[i] = encodedMessage[i];
            }

            // Only the 10-byte prefix is passed as the whole message, so decoding should run out
            // of data and throw JMFMessageCorruptionException.
            m = registry_.Decode(js, truncatedMessage, 0, truncatedMessage.Length);

            Assert.Fail("Managed to decode a truncated message");
        }




        /// <summary> 
        /// Check that a message can be constructed in the case where the schema for one
        /// of its dynamic values isn't yet known to the local registry. In the case
        /// where an encoded message carries a schema definition in its serialized form,
        /// we shouldn't have to worry about resolving dynamic schemes at decode time.
        /// Therefore we expect that the schema violation will be thrown lazily at message
        /// access time.
        /// </summary>
        [Test]
        [ExpectedException(typeof(JMFSchemaViolationException))]
        public void TestMissingSchema() {
            string schemaDDL = "test1: [ d1: Dynamic ]";
            string schema2DDL = "test2: [ i1: int ]";

            // Neither schema is passed to Register in this test, so test2 is treated as not known
            // to the registry when the nested value is read.
            JMFSchema js = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schemaDDL)));

            JMFSchema js2 = registry_.CreateJMFSchema(JSParser.Parse(new StringReader(schema2DDL)));

            int dynoSlot = js.GetAccessor("d1");
            int someSlot = js2.GetAccessor("i1");
            Assert.IsTrue(dynoSlot != -1);
            Assert.IsTrue(someSlot != -1);

            // someMsg, built on js2 with i1 set to 1, becomes the dynamic value stored in d1 of
            // dynoMsg.
            JMFMessage dynoMsg = registry_.NewMessage(js);
            JMFMessage someMsg = registry_.NewMessage(js2);

            someMsg.SetInt(someSlot, 1);
            // Note: use the version of SetValue() intentionally so that no schema is defined
            dynoMsg.SetValue(dynoSlot, someMsg);

            // The length is taken after the nested message is set, so the buffer covers the outer
            // message together with its embedded value.
            int encodedLength = dynoMsg.EncodedLength;
            byte[] encodedMessage = new byte[encodedLength];

            dynoMsg.ToByteArray(encodedMessage, 0, encodedLength);

            // The outer message decodes with js, which the test holds directly; only the nested
            // test2 value is left unresolved until it is accessed.
            JMFMessage decodedMsg = registry_.Decode(js, encodedMessage, 0, encodedLength);

            // The JMFSchemaViolationException is expected to be thrown at this point.
            decodedMsg.GetValue(dynoSlot);
        }

    }
}
