using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.Util;
using NUnit.Framework;

namespace IBM.XMS.Formats.MFP.SIB.Test
{
  /// <summary>
  /// A SIB (messaging engine) JMS message built by the JMS factory, encoded as the comms layer
  /// sends it and decoded by the message factory as the receiving side does.
  /// </summary>
  [TestFixture]
  public class SibMessageTest
  {
    /// <summary>
    /// The wire form is the encoded buffers one after the other: the header buffer, then the
    /// payload buffer.
    /// </summary>
    private static byte[] Join(IList buffers)
    {
      int length = 0;
      foreach (byte[] buffer in buffers)
        length += buffer.Length;
      byte[] wire = new byte[length];
      int offset = 0;
      foreach (byte[] buffer in buffers)
      {
        Array.Copy(buffer, 0, wire, offset, buffer.Length);
        offset += buffer.Length;
      }
      return wire;
    }

    [Test]
    public void TestTextMessage()
    {
      IJsJmsTextMessage message = JsJmsMessageFactory.GetInstance(ConnectionType.SIB).CreateJmsTextMessage();
      message.Text = "Hello World";
      message.Discriminator = "prices/today";
      message.Priority = 7;
      message.JmsType = "quote";
      message.CorrelationId = "order 42";
      message.SetObjectProperty("StringProperty", "test string property");
      message.SetObjectProperty("IntegerProperty", 0x1234);
      message.SetObjectProperty("BooleanProperty", true);

      byte[] wire = Join(message.Encode(null));
      IJsMessage decoded = JsMessageFactory.Instance.CreateInboundJsMessage(wire, 0, wire.Length);

      Assert.IsInstanceOf(typeof(IJsJmsTextMessage), decoded);
      IJsJmsTextMessage text = (IJsJmsTextMessage)decoded;
      Assert.AreEqual(JmsBodyType.Text, text.BodyType);
      Assert.AreEqual("Hello World", text.Text);
      Assert.AreEqual("prices/today", text.Discriminator);
      Assert.AreEqual(7, text.Priority);
      Assert.AreEqual("quote", text.JmsType);
      Assert.AreEqual("order 42", text.CorrelationId);
      Assert.AreEqual(PersistenceType.Persistent, text.JmsDeliveryMode);
      Assert.AreEqual("test string property", text.GetObjectProperty("StringProperty"));
      Assert.AreEqual(0x1234, text.GetObjectProperty("IntegerProperty"));
      Assert.AreEqual(true, text.GetObjectProperty("BooleanProperty"));

      // Left unchanged, the decoded message encodes to the same bytes.
      Assert.AreEqual(wire, Join(text.Encode(null)));
    }

    [Test]
    public void TestMessageHandleSerialization()
    {
      IJsJmsTextMessage message = JsJmsMessageFactory.GetInstance(ConnectionType.SIB).CreateJmsTextMessage();
      message.SystemMessageSourceUuid = new SIBUuid8("0123456789ABCDEF");
      message.SystemMessageValue = 100;
      // The handle's class is internal; it is reached through the message's public property.
      object handle = message.GetType().GetProperty("MessageHandle").GetValue(message, null);

      MemoryStream stream = new MemoryStream();
      new BinaryFormatter().Serialize(stream, handle);
      stream.Position = 0;
      JsMessageHandle copy = (JsMessageHandle)new BinaryFormatter().Deserialize(stream);

      Assert.AreEqual(new SIBUuid8("0123456789ABCDEF"), copy.SystemMessageSourceUuid);
      Assert.AreEqual("0123456789ABCDEF_100", copy.ToString());
      Assert.AreEqual(handle, copy);
    }
  }
}
