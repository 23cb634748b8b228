/*
 * NUnit test that decodes a fixed WMQI encoding held as spaced hex text and checks that it comes
 * back as a JMS text message with the expected topic, text, timestamp and four properties. It also
 * re-encodes the message to confirm the bytes match the input one for one.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using NUnit.Framework;

namespace IBM.XMS.Formats.MFP.WMQI.Test
{
  [TestFixture]
  public class WmqiTest
  {
    private static WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

    /// <summary>
    /// Round-trip helper; TestMessage does not call it.
    /// </summary>
    private IJsMessage EncodeDecode(IJsMessage message, Type messageType)
    {
      Assert.IsTrue(messageType.IsInstanceOfType(message));

      IJsMessage result;

      System.Collections.IList encoded = message.Encode(null);
      Assert.IsNotNull(encoded);
      byte[] encodedBytes = (byte[])encoded[0];
      Assert.IsNotNull(encodedBytes);
      result = messageFactory.CreateInboundWmqiMessage(encodedBytes, 0, encodedBytes.Length);
      Assert.IsTrue(messageType.IsInstanceOfType(result));
      return result;
    }

    private static string messageEncoding = "cab10000 01400100 016ac6de d55c4b33 28000000 00000000 001af900 00000400 00001400 00004500 00010c00 00000000 04000000 00095465 7374546f 70696300 00000000 00000000 00000000 00000000 00000000 00000000 00000000 00000012 34567800 0000094a 4d533a2f 74657874 00000000 00000000 00000000 00b90000 00000000 00090000 00120000 002a0000 000e5374 72696e67 50726f70 65727479 00000014 74657374 20737472 696e6720 70726f70 65727479 0000007b 00000000 00000005 00000013 0000000f 496e7465 67657250 726f7065 72747900 00123400 00005400 00000000 00000600 00001000 00000c4c 6f6e6750 726f7065 72747900 00000087 65432100 00002c00 00000000 00000200 00001300 00000f42 6f6f6c65 616e5072 6f706572 74790100 00000800 00000000 00000000 00000b48 656c6c6f 20576f72 6c64";
    /// <summary>
    /// Expected byte count: parsing must fill exactly this many bytes, and the re-encoding must
    /// have the same length.
    /// </summary>
    private static int messageEncodingLen = 326;
    [Test]
    public void TestMessage()
    {
      byte[] encodedBytes = new byte[messageEncodingLen];
      // The text is split on single spaces, and each group is read two characters at a time as one
      // base-16 byte; for example "0a1f" yields 10, then 31.
      string[] hexStrings = messageEncoding.Split(new char[] { ' ' });
      int bytesCopied = 0;
      for (int i = 0; i < hexStrings.Length; i++)
      {
        string hexString = hexStrings[i].Trim();
        // The loop runs only while two characters remain, so a lone trailing character in a group
        // is skipped.
        for (int j = 0; hexString.Length >= (j + 2); j += 2)
        {
          encodedBytes[bytesCopied++] = Convert.ToByte(hexString.Substring(j, 2), 16);
        }
      }
      Assert.AreEqual(messageEncodingLen, bytesCopied);

      IJsMessage msg = messageFactory.CreateInboundWmqiMessage(encodedBytes, 0, encodedBytes.Length);
      Assert.IsTrue(typeof(IJsJmsTextMessage).IsInstanceOfType(msg));

      // Re-encoding the decoded message and comparing byte for byte checks that the encoder
      // reproduces the input exactly, including parts not asserted below.
      System.Collections.IList encoded = msg.Encode(null);
      Assert.IsNotNull(encoded);
      byte[] encodedBytes2 = (byte[])encoded[0];
      Assert.AreEqual(messageEncodingLen, encodedBytes2.Length);
      for (int i = 0; i < messageEncodingLen; i++)
      {
        Assert.AreEqual(encodedBytes[i], encodedBytes2[i]);
      }

      IJsJmsTextMessage jms = (IJsJmsTextMessage)msg;
      Assert.AreEqual("TestTopic", jms.Discriminator);
      Assert.AreEqual("Hello World", jms.Text);
      Assert.AreEqual(305419896, jms.Timestamp);
      // Exactly four property names are expected, matching the four properties read below.
      Assert.AreEqual(4, jms.PropertyNameSet.Count);
      Assert.AreEqual(true, jms.GetObjectProperty("BooleanProperty"));
      Assert.AreEqual(4660, jms.GetObjectProperty("IntegerProperty"));
      Assert.AreEqual((long)0x87654321, jms.GetObjectProperty("LongProperty"));
      Assert.AreEqual("test string property", jms.GetObjectProperty("StringProperty"));
    }
  }
}
