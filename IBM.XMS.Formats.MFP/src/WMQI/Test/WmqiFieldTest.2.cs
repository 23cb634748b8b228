using System;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using NUnit.Framework;

namespace IBM.XMS.Formats.MFP.WMQI.Test
{
  /// <summary>
  /// Round-trip tests for the WMQI message formats: each message is encoded, decoded by the shared
  /// factory and checked field by field against the original.
  /// </summary>
  [TestFixture]
  public class WmqiFieldTest
  {
    /// <summary>
    /// Shared by every test; the factory is looked up once when the fixture type is first used.
    /// </summary>
    private static WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

    /// <summary>
    /// Encodes the message, decodes the first encoded buffer, and asserts that both input and
    /// result implement messageType, so a decode into the wrong message kind fails here.
    /// </summary>
    private IJsMessage EncodeDecode(IJsMessage message, Type messageType)
    {
      Assert.IsTrue(messageType.IsInstanceOfType(message));

      IJsMessage result;

      System.Collections.IList encoded = message.Encode(null);
      Assert.IsNotNull(encoded);
      // Only the first buffer of the encoded list is decoded, so this helper assumes the whole
      // message fits in that one buffer.
      byte[] encodedBytes = (byte[])encoded[0];
      Assert.IsNotNull(encodedBytes);
      result = messageFactory.CreateInboundWmqiMessage(encodedBytes, 0, encodedBytes.Length);
      Assert.IsTrue(messageType.IsInstanceOfType(result));

      return result;
    }

    [Test]
    public void TestMessageProperties()
    {
      JsJmsMessageFactory jmsFactory = JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
      Assert.IsNotNull(jmsFactory);

      IJsJmsTextMessage textMessage = jmsFactory.CreateJmsTextMessage();
      textMessage.Text = "test message";
      System.Collections.Hashtable properties = new System.Collections.Hashtable();
      properties.Add("StringProperty", "test property");
      properties.Add("IntProperty", 0x1234);
      properties.Add("FloatProperty", 1234.56);
      properties.Add("BooleanProperty", true);
      // The cast keeps the value a long; 0x87654321 is above int.MaxValue, so it checks that a
      // value needing 64 bits survives the round trip.
      properties.Add("LongProperty", (long)0x87654321);
      textMessage.Discriminator = "test topic";

      // Each property is read back straight after it is set, so a setter that changes the type or
      // value fails before any encoding happens.
      foreach (string propName in properties.Keys)
      {
        textMessage.SetObjectProperty(propName, properties[propName]);
        Assert.AreEqual(properties[propName], textMessage.GetObjectProperty(propName));
      }

      {
        // Decoding must keep the text, every property with its boxed type, and the discriminator.
        IJsJmsTextMessage decoded = (IJsJmsTextMessage)EncodeDecode(textMessage, typeof(IJsJmsTextMessage));
        Assert.AreEqual(textMessage.Text, decoded.Text);
        foreach (string propName in properties.Keys)
        {
          Assert.AreEqual(properties[propName], decoded.GetObjectProperty(propName));
        }
        Assert.AreEqual(textMessage.Discriminator, decoded.Discriminator);
      }
    }

    [Test]
    public void TestJmsMessage()
    {
      JsJmsMessageFactory jmsFactory = JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
      Assert.IsNotNull(jmsFactory);

      IJsJmsTextMessage textMessage = jmsFactory.CreateJmsTextMessage();
      textMessage.Text = "test message";
      IJsJmsTextMessage decodedTextMessage = (IJsJmsTextMessage)EncodeDecode(textMessage, typeof(IJsJmsTextMessage));
      Assert.AreEqual("test message", textMessage.Text);
      Assert.AreEqual(textMessage.Text, decodedTextMessage.Text);

      IJsJmsBytesMessage bytesMessage = jmsFactory.CreateJmsBytesMessage();
      bytesMessage.Bytes = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
      IJsJmsBytesMessage decodedBytesMessage = (IJsJmsBytesMessage)EncodeDecode(bytesMessage, typeof(IJsJmsBytesMessage));
      Assert.AreEqual(10, bytesMessage.Bytes.Length);
      Assert.AreEqual(10, decodedBytesMessage.Bytes.Length);
      for (int i = 0; i < 10; i++)
      {
        Assert.AreEqual(i, bytesMessage.Bytes[i]);
        Assert.AreEqual(i, decodedBytesMessage.Bytes[i]);
      }

      IJsJmsStreamMessage streamMessage = jmsFactory.CreateJmsStreamMessage();
      streamMessage.WriteByte((byte)1);
      streamMessage.WriteChar('a');
      streamMessage.WriteInt(0x1234);
      streamMessage.WriteFloat(987.345f);
      streamMessage.WriteDouble(1234546.34);
      streamMessage.WriteLong(0x12345678L);
      streamMessage.WriteString("test stream");
      streamMessage.WriteBytes(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
      IJsJmsStreamMessage decodedStreamMessage = (IJsJmsStreamMessage)EncodeDecode(streamMessage, typeof(IJsJmsStreamMessage));
      // Both messages are reset before reading; the original was written to and the decoded one
      // may not start at its first item.
      streamMessage.Reset();
      decodedStreamMessage.Reset();
      // Items are read back in write order, and each decoded item must equal the original's boxed
      // value with the same type.
      object o = streamMessage.ReadObject();
      Assert.AreEqual((byte)1, o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual('a', o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual(0x1234, o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual(987.345f, o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual(1234546.34, o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual(0x12345678L, o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      Assert.AreEqual("test stream", o);
      Assert.AreEqual(o, decodedStreamMessage.ReadObject());
      o = streamMessage.ReadObject();
      // Only the length of the byte array is compared, because AreEqual on two different array
      // references is not used here.
      Assert.AreEqual(10, ((byte[])o).Length);
      Assert.AreEqual(10, ((byte[])decodedStreamMessage.ReadObject()).Length);

      IJsJmsMapMessage mapMessage = jmsFactory.CreateJmsMapMessage();
      mapMessage.SetByte("byte", (byte)1);
      mapMessage.SetChar("char", 'a');
      mapMessage.SetInt("int", 0x1234);
      mapMessage.SetFloat("float", 987.345f);
      mapMessage.SetDouble("double", 1234546.34);
      mapMessage.SetLong("long", 0x12345678L);
      mapMessage.SetString("string", "test stream");
      IJsJmsMapMessage decodedMapMessage = (IJsJmsMapMessage)EncodeDecode(mapMessage, typeof(IJsJmsMapMessage));
      // The names are taken from the original map, so keys that only the decoded map holds are not
      // checked.
      System.Collections.IEnumerator names = mapMessage.MapNames;
      while (names.MoveNext())
        Assert.AreEqual(mapMessage.GetObject((string)names.Current), decodedMapMessage.GetObject((string)names.Current));

      String expectedObject = "object message body";
      IJsJmsObjectMessage objectMessage = jmsFactory.CreateJmsObjectMessage();
      objectMessage.SerializedObject = Encoding.UTF8.GetBytes(expectedObject);
      IJsJmsObjectMessage decodedObjectMessage = (IJsJmsObjectMessage)EncodeDecode(objectMessage, typeof(IJsJmsObjectMessage));
      // The serialized object is treated as opaque bytes; UTF-8 is used only to build and compare
      // a known payload.
      object actualObject = Encoding.UTF8.GetString(decodedObjectMessage.SerializedObject);
      Assert.AreEqual(expectedObject, actualObject);
    }

    [Test]
    public void TestTables()
    {
      // A new feature-exchange message starts with an empty features table.
      IWmqiFeatureExchangeMessage msg = messageFactory.CreateFeatureExchangeMessage();
      IWmqiTable table = msg.Features;
      Assert.IsNotNull(table);
      Assert.AreEqual(0, table.Count);

      table.AddRow(new object[] { "featureName1", "paramName1", "paramValue1" });
      table.AddRow(new object[] { "featureName2", "paramName2", "paramValue2" });
      // The table is fetched again so the test checks that rows added to the first reference are
      // seen through the message.
      table = msg.Features;
      Assert.AreEqual(2, table.Count);

      IWmqiFeatureExchangeMessage decodedMsg = (IWmqiFeatureExchangeMessage)EncodeDecode(msg, typeof(IWmqiFeatureExchangeMessage));
      IWmqiTable decodedTable = decodedMsg.Features;
      Assert.AreEqual(2, decodedTable.Count);

      // Each row holds three columns, feature name, parameter name and parameter value, and row
      // order must survive decoding.
      for (int i = 0; i < table.Count; i++)
      {
        Assert.AreEqual("featureName" + (i + 1), table[i, 0]);
        Assert.AreEqual("paramName" + (i + 1), table[i, 1]);
        Assert.AreEqual("paramValue" + (i + 1), table[i, 2]);

        Assert.AreEqual(table[i, 0], decodedTable[i, 0]);
        Assert.AreEqual(table[i, 1], decodedTable[i, 1]);
        Assert.AreEqual(table[i, 2], decodedTable[i, 2]);
      }
    }
  }
}
