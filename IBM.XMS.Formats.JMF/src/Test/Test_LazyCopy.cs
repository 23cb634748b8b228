/*
 * NUnit fixture that checks JMF message copies stay independent of their source. Setup parses five
 * schemas from text, registers them and caches field accessors in fields that every test shares.
 * Each test builds a message, sometimes encodes it with EncodedLength and ToByteArray so it holds
 * a frame ("assembled"), calls Copy, then changes one side and asserts the other is unchanged.
 * Unassembled tests compare values with == to show the copy hands back the very same instances.
 * Assembled tests expect the copy to return values decoded from the frame, equal but not
 * identical, and expect OriginalFrame to become -1 once a message is changed.
 */
using System;
using System.IO;
using System.Collections;
using NUnit.Framework;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Test
{
  /// <summary>
  /// Fixture state is built once per fixture, not per test, so every test shares the same registry,
  /// schemas and accessor indices and must not rely on a reset between tests.
  /// </summary>
  public class Test_LazyCopy {
    private JMFRegistry registry_;
    /// <summary>
    /// Schemas covering the shapes under test: flat fields, a Dynamic field, a repeated group, a
    /// variant, and a repeated group of variants.
    /// </summary>
    private JMFSchema head_, body_, list_, vari_, boxv_;
    /// <summary>
    /// Accessor indices resolved once from the schemas; a path such as "v1/i1" addresses one case
    /// of the variant v1.
    /// </summary>
    private int HEAD_I1, HEAD_D1, BODY_I1, BODY_S1, LIST_I1, VARI_V1, VARI_I1, VARI_S1, BOXV_I1, BOXV_S1;

    public Test_LazyCopy() {}

    /// <summary>
    /// Runs once before any test; accessors can only be looked up after each schema has been
    /// created from its parsed text.
    /// </summary>
    [TestFixtureSetUp]
    public void Setup() {
      registry_ = JMFRegistryFactory.Instance;
      // The Dynamic field d1 is what later tests fill with either a native body part or a custom
      // encapsulation.
      head_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("head: [ i1: int, d1: Dynamic ]")));
      body_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("body: [ i1: int, s1: string ]")));
      // The *( … )* group makes l1 repeat, so values for LIST_I1 are set as arrays and read back
      // as an IList.
      list_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("list: [ l1: *( i1:int )* ]")));
      // Braces with | declare a variant holding either i1 or s1; GetCaseIndex later maps each case
      // name to the int stored in v1.
      vari_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("vari: [ v1: { i1: int | s1: string } ]")));
      // A repeated group whose element is the same variant, so each list element carries one case.
      boxv_ = registry_.CreateJMFSchema(JSParser.Parse(new StringReader("boxv: [ l1: *( v1: { i1: int | s1: string } )* ]")));
      registry_.Register(head_);
      registry_.Register(body_);
      registry_.Register(list_);
      registry_.Register(vari_);
      registry_.Register(boxv_);
      HEAD_I1 = head_.GetAccessor("i1");
      HEAD_D1 = head_.GetAccessor("d1");
      BODY_I1 = body_.GetAccessor("i1");
      BODY_S1 = body_.GetAccessor("s1");
      LIST_I1 = list_.GetAccessor("i1");
      VARI_V1 = vari_.GetAccessor("v1");
      VARI_I1 = vari_.GetAccessor("v1/i1");
      VARI_S1 = vari_.GetAccessor("v1/s1");
      BOXV_I1 = boxv_.GetAccessor("v1/i1");
      BOXV_S1 = boxv_.GetAccessor("v1/s1");
    }

    /// <summary>
    /// Drops the shared references after all tests; the accessor ints are left as they are.
    /// </summary>
    [TestFixtureTearDown]
    public void TearDown() {
      registry_ = null;
      head_ = null;
      body_ = null;
      list_ = null;
      vari_ = null;
      boxv_ = null;
    }

    public string Name {
      get { return "Test_LazyCopy"; }
    }

    [Test]
    public void TestUninitialized() {
      JMFMessage msg0A = registry_.NewMessage(body_);
      msg0A.Copy();
    }

    [Test]
    public void TestBasicUnassembled() {
      // Values are boxed into object and compared with ==, which on object operands tests
      // identity, so the asserts prove the same instance is returned rather than an equal one.
      object msg0i0 = 1;
      object msg0i1 = 2;
      object msg0i2 = 3;
      string msg0s0 = "a";
      string msg0s1 = "b";
      string msg0s2 = "c";

      JMFMessage msg0A = registry_.NewMessage(body_);
      msg0A.SetValue(BODY_I1, msg0i0);
      msg0A.SetValue(BODY_S1, msg0s0);
      // Copy is taken before any encoding, so both messages are expected to hand back the original
      // instances.
      JMFMessage msg0B = msg0A.Copy();

      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s0);
      Assert.IsTrue(msg0B.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0B.GetValue(BODY_S1) == msg0s0);
      // Writing to the source after the copy must not show through the copy, and the later write
      // to the copy must not show through the source.
      msg0A.SetValue(BODY_I1, msg0i1);
      msg0A.SetValue(BODY_S1, msg0s1);
      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0B.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0B.GetValue(BODY_S1) == msg0s0);
      msg0B.SetValue(BODY_I1, msg0i2);
      msg0B.SetValue(BODY_S1, msg0s2);
      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0B.GetValue(BODY_I1) == msg0i2);
      Assert.IsTrue(msg0B.GetValue(BODY_S1) == msg0s2);
    }

    [Test]
    public void TestBasicAssembled() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      object msg0i2 = 3;
      string msg0s0 = "a";
      string msg0s1 = "b";
      string msg0s2 = "c";

      JMFMessage msg0A = registry_.NewMessage(body_);
      msg0A.SetValue(BODY_I1, msg0i0);
      msg0A.SetValue(BODY_S1, msg0s0);
      // The buffer is sized from EncodedLength so it fits exactly; it is thrown away, the call is
      // made only so the message holds an encoded frame before the copy.
      int length = msg0A.EncodedLength;
      msg0A.ToByteArray(new byte[length], 0,length);
      JMFMessage msg0B = msg0A.Copy();

      Assert.IsTrue(msg0A.OriginalFrame != -1);
      Assert.IsTrue(msg0B.OriginalFrame != -1);
      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s0);
      // The copy's values are decoded from the frame, so they are new boxes and strings: not
      // identical to the originals but Equal to them.
      Assert.IsTrue(msg0B.GetValue(BODY_I1) != msg0i0);
      Assert.IsTrue(msg0B.GetValue(BODY_S1) != msg0s0);
      Assert.IsTrue(msg0B.GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(msg0B.GetValue(BODY_S1).Equals(msg0s0));
      msg0A.SetValue(BODY_I1, msg0i1);
      msg0A.SetValue(BODY_S1, msg0s1);
      // Changing the source discards its frame (-1) while the copy keeps its own frame until it is
      // changed too.
      Assert.IsTrue(msg0A.OriginalFrame == -1);
      Assert.IsTrue(msg0B.OriginalFrame != -1);
      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0B.GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(msg0B.GetValue(BODY_S1).Equals(msg0s0));
      msg0B.SetValue(BODY_I1, msg0i2);
      msg0B.SetValue(BODY_S1, msg0s2);
      Assert.IsTrue(msg0A.OriginalFrame == -1);
      Assert.IsTrue(msg0B.OriginalFrame == -1);
      Assert.IsTrue(msg0A.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0A.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0B.GetValue(BODY_I1) == msg0i2);
      Assert.IsTrue(msg0B.GetValue(BODY_S1) == msg0s2);
    }

    [Test]
    public void TestBodyUnassembled() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      string msg0s0 = "a";
      string msg0s1 = "b";

      JMFMessage msg0B = registry_.NewMessage(head_);
      // The body part is created through the head message and then stored in the Dynamic field d1.
      JMFNativePart msg0D = msg0B.NewNativePart(body_);
      msg0D.SetValue(BODY_I1, msg0i0);
      msg0D.SetValue(BODY_S1, msg0s0);
      msg0B.SetValue(HEAD_I1, msg0i0);
      msg0B.SetValue(HEAD_D1, msg0D);
      JMFMessage msg0E = msg0B.Copy();

      msg0B.SetValue(HEAD_I1, msg0i1);
      Assert.IsTrue(msg0B.GetValue(HEAD_I1) == msg0i1);
      Assert.IsTrue(msg0E.GetValue(HEAD_I1) == msg0i0);
      JMFNativePart msg0D2 = msg0B.GetNativePart(HEAD_D1, body_);
      JMFNativePart msg0E2 = msg0E.GetNativePart(HEAD_D1, body_);
      // Each message must expose its own nested part object, so the Dynamic field is not shared
      // between source and copy.
      Assert.IsTrue(msg0D2 != msg0E2);
      Assert.IsTrue(msg0D2.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0D2.GetValue(BODY_S1) == msg0s0);
      Assert.IsTrue(msg0E2.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0E2.GetValue(BODY_S1) == msg0s0);
      // Writing into the source's nested part must leave the copy's nested part at the old values.
      msg0D2.SetValue(BODY_I1, msg0i1);
      msg0D2.SetValue(BODY_S1, msg0s1);
      Assert.IsTrue(msg0D2.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0D2.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0E2.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0E2.GetValue(BODY_S1) == msg0s0);
    }

    [Test]
    public void TestBodyAssembled() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      string msg0s0 = "a";
      string msg0s1 = "b";

      JMFMessage msg0B = registry_.NewMessage(head_);
      JMFNativePart msg0D = msg0B.NewNativePart(body_);
      msg0D.SetValue(BODY_I1, msg0i0);
      msg0D.SetValue(BODY_S1, msg0s0);
      msg0B.SetValue(HEAD_I1, msg0i0);
      msg0B.SetValue(HEAD_D1, msg0D);
      int length = msg0B.EncodedLength;
      msg0B.ToByteArray(new byte[length], 0,length);
      JMFMessage msg0E = msg0B.Copy();

      msg0B.SetValue(HEAD_I1, msg0i1);
      Assert.IsTrue(msg0B.GetValue(HEAD_I1) == msg0i1);
      Assert.IsTrue(msg0E.GetValue(HEAD_I1).Equals(msg0i0));
      JMFNativePart msg0D2 = msg0B.GetNativePart(HEAD_D1, body_);
      JMFNativePart msg0E2 = msg0E.GetNativePart(HEAD_D1, body_);
      Assert.IsTrue(msg0D2 != msg0E2);
      Assert.IsTrue(msg0D2.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0D2.GetValue(BODY_S1) == msg0s0);
      // Because the head was encoded first, the copy's nested values are decoded from the frame
      // and are equal to, not identical with, the originals.
      Assert.IsTrue(msg0E2.GetValue(BODY_I1) != msg0i0);
      Assert.IsTrue(msg0E2.GetValue(BODY_S1) != msg0s0);
      Assert.IsTrue(msg0E2.GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(msg0E2.GetValue(BODY_S1).Equals(msg0s0));
      msg0D2.SetValue(BODY_I1, msg0i1);
      msg0D2.SetValue(BODY_S1, msg0s1);
      Assert.IsTrue(msg0D2.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0D2.GetValue(BODY_S1) == msg0s1);
      Assert.IsTrue(msg0E2.GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(msg0E2.GetValue(BODY_S1).Equals(msg0s0));
    }

    [Test]
    public void TestUpdateOrdering() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      string msg0s0 = "a";
      string msg0s1 = "b";

      JMFMessage msg0B = registry_.NewMessage(head_);
      JMFNativePart msg1B = msg0B.NewNativePart(body_);
      msg1B.SetValue(BODY_I1, msg0i0);
      msg1B.SetValue(BODY_S1, msg0s0);
      msg0B.SetValue(HEAD_I1, msg0i0);
      msg0B.SetValue(HEAD_D1, msg1B);
      JMFMessage msg0E = msg0B.Copy();

      // ensure instance in msg0B is updated and instance in msg0E not updated at all
      ((JMFNativePart)msg0B.GetValue(HEAD_D1)).SetValue(BODY_I1, msg0i1);
      ((JMFNativePart)msg0B.GetValue(HEAD_D1)).SetValue(BODY_S1, msg0s1);
      // Equals is used here, so these asserts check values only, not instance identity.
      Assert.IsTrue(((JMFNativePart)msg0B.GetValue(HEAD_D1)).GetValue(BODY_I1).Equals(msg0i1));
      Assert.IsTrue(((JMFNativePart)msg0B.GetValue(HEAD_D1)).GetValue(BODY_S1).Equals(msg0s1));
      Assert.IsTrue(((JMFNativePart)msg0E.GetValue(HEAD_D1)).GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(((JMFNativePart)msg0E.GetValue(HEAD_D1)).GetValue(BODY_S1).Equals(msg0s0));

      // start with fresh message
      msg0B = registry_.NewMessage(head_);
      // A fresh source is built so the second round does not start from the values the first round
      // changed.
      msg1B = msg0B.NewNativePart(body_);
      msg1B.SetValue(BODY_I1, msg0i0);
      msg1B.SetValue(BODY_S1, msg0s0);
      msg0B.SetValue(HEAD_I1, msg0i0);
      msg0B.SetValue(HEAD_D1, msg1B);
      msg0E = msg0B.Copy();

      // ensure instance in msg0E is updated and instance in msg0B not updated at all
      ((JMFNativePart)msg0E.GetValue(HEAD_D1)).SetValue(BODY_I1, msg0i1);
      ((JMFNativePart)msg0E.GetValue(HEAD_D1)).SetValue(BODY_S1, msg0s1);
      Assert.IsTrue(((JMFNativePart)msg0B.GetValue(HEAD_D1)).GetValue(BODY_I1).Equals(msg0i0));
      Assert.IsTrue(((JMFNativePart)msg0B.GetValue(HEAD_D1)).GetValue(BODY_S1).Equals(msg0s0));
      Assert.IsTrue(((JMFNativePart)msg0E.GetValue(HEAD_D1)).GetValue(BODY_I1).Equals(msg0i1));
      Assert.IsTrue(((JMFNativePart)msg0E.GetValue(HEAD_D1)).GetValue(BODY_S1).Equals(msg0s1));
    }

    [Test]
    public void TestListUnassembled() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      object msg0i2 = 3;
      // One array per list value; each entry becomes one element of the repeated group, so msg0x
      // yields a list of one and msg0y a list of two.
      object[] msg0x = new object[1] { msg0i0 };
      object[] msg0y = new object[2] { msg0i1, msg0i2 };

      JMFMessage msg0A = registry_.NewMessage(list_);
      msg0A.SetValue(LIST_I1, msg0x);
      JMFMessage msg0B = msg0A.Copy();

      IList msg0l = (IList)msg0A.GetValue(LIST_I1);
      IList msg0m = (IList)msg0B.GetValue(LIST_I1);
      // Even without encoding, each message returns its own IList, while the elements inside are
      // the same instances.
      Assert.IsTrue(msg0l != msg0m);
      Assert.IsTrue(msg0l.Count == msg0x.Length);
      Assert.IsTrue(msg0l[0] == msg0x[0]);
      Assert.IsTrue(msg0m.Count == msg0x.Length);
      Assert.IsTrue(msg0m[0] == msg0x[0]);
      // Replacing the whole list on the source leaves the copy with its one-element list.
      msg0A.SetValue(LIST_I1, msg0y);
      msg0l = (IList)msg0A.GetValue(LIST_I1);
      msg0m = (IList)msg0B.GetValue(LIST_I1);
      Assert.IsTrue(msg0l != msg0m);
      Assert.IsTrue(msg0l.Count == msg0y.Length);
      Assert.IsTrue(msg0l[0] == msg0y[0]);
      Assert.IsTrue(msg0l[1] == msg0y[1]);
      Assert.IsTrue(msg0m.Count == msg0x.Length);
      Assert.IsTrue(msg0m[0] == msg0x[0]);
    }

    [Test]
    public void TestListAssembled() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      object msg0i2 = 3;
      object[] msg0x = new object[1] { msg0i0 };
      object[] msg0y = new object[2] { msg0i1, msg0i2 };

      JMFMessage msg0A = registry_.NewMessage(list_);
      msg0A.SetValue(LIST_I1, msg0x);
      int length = msg0A.EncodedLength;
      msg0A.ToByteArray(new byte[length], 0,length);
      JMFMessage msg0B = msg0A.Copy();

      IList msg0l = (IList)msg0A.GetValue(LIST_I1);
      IList msg0m = (IList)msg0B.GetValue(LIST_I1);
      Assert.IsTrue(msg0A.OriginalFrame != -1);
      Assert.IsTrue(msg0B.OriginalFrame != -1);
      Assert.IsTrue(msg0l != msg0m);
      Assert.IsTrue(msg0l.Count == msg0x.Length);
      Assert.IsTrue(msg0l[0] == msg0x[0]);
      Assert.IsTrue(msg0m.Count == msg0x.Length);
      // The copy's element is decoded from the frame, so for the value 1 it is a new box that is
      // Equal but not identical.
      Assert.IsTrue(msg0m[0] != msg0x[0]);
      Assert.IsTrue(msg0m[0].Equals(msg0x[0]));
      msg0A.SetValue(LIST_I1, msg0y);
      msg0l = (IList)msg0A.GetValue(LIST_I1);
      msg0m = (IList)msg0B.GetValue(LIST_I1);
      Assert.IsTrue(msg0l != msg0m);
      Assert.IsTrue(msg0l.Count == msg0y.Length);
      Assert.IsTrue(msg0l[0] == msg0y[0]);
      Assert.IsTrue(msg0l[1] == msg0y[1]);
      Assert.IsTrue(msg0m.Count == msg0x.Length);
      Assert.IsTrue(msg0m[0].Equals(msg0x[0]));
    }

    [Test]
    public void TestVariantUnassembled() {
      // Case indices come from the schema rather than literals, so the asserts do not depend on
      // the order cases are numbered in.
      int msg0i0 = vari_.GetCaseIndex(VARI_V1, "i1");
      int msg0i1 = vari_.GetCaseIndex(VARI_V1, "s1");
      object msg0sh0 = 1;
      string msg0t0 = "a";

      JMFMessage msg0C = registry_.NewMessage(vari_);
      msg0C.SetValue(VARI_I1, msg0sh0);
      JMFMessage msg0D = msg0C.Copy();

      // Setting the i1 case through VARI_I1 is expected to select that case, which GetInt on v1
      // reports as its index.
      Assert.IsTrue(msg0C.GetInt(VARI_V1) == msg0i0);
      Assert.IsTrue(msg0C.GetValue(VARI_I1) == msg0sh0);
      Assert.IsTrue(msg0D.GetInt(VARI_V1) == msg0i0);
      Assert.IsTrue(msg0D.GetValue(VARI_I1) == msg0sh0);
      // Setting s1 switches the source's variant to the other case; the copy must stay on case i1
      // with its old value.
      msg0C.SetValue(VARI_S1, msg0t0);
      Assert.IsTrue(msg0C.GetInt(VARI_V1) == msg0i1);
      Assert.IsTrue(msg0C.GetValue(VARI_S1) == msg0t0);
      Assert.IsTrue(msg0D.GetInt(VARI_V1) == msg0i0);
      Assert.IsTrue(msg0D.GetValue(VARI_I1) == msg0sh0);
    }

    [Test]
    public void TestVariantAssembled() {
      int msg0i0 = vari_.GetCaseIndex(VARI_V1, "i1");
      int msg0i1 = vari_.GetCaseIndex(VARI_V1, "s1");
      object msg0sh0 = 1;
      string msg0t0 = "a";

      JMFMessage msg0C = registry_.NewMessage(vari_);
      msg0C.SetValue(VARI_I1, msg0sh0);
      int length = msg0C.EncodedLength;
      msg0C.ToByteArray(new byte[length], 0,length);
      JMFMessage msg0D = msg0C.Copy();

      Assert.IsTrue(msg0C.OriginalFrame != -1);
      Assert.IsTrue(msg0D.OriginalFrame != -1);
      Assert.IsTrue(msg0C.GetInt(VARI_V1) == msg0i0);
      Assert.IsTrue(msg0C.GetValue(VARI_I1) == msg0sh0);
      Assert.IsTrue(msg0D.GetInt(VARI_V1) == msg0i0);
      // The copy's i1 value is decoded from the frame, so it is not the same box as msg0sh0 but is
      // Equal to it.
      Assert.IsTrue(msg0D.GetValue(VARI_I1) != msg0sh0);
      Assert.IsTrue(msg0D.GetValue(VARI_I1).Equals(msg0sh0));
      msg0C.SetValue(VARI_S1, msg0t0);
      Assert.IsTrue(msg0C.OriginalFrame == -1);
      // The cast to JSMessageData reaches IsUnassembled, which is asserted true once the change
      // has dropped the frame.
      Assert.IsTrue(((JSMessageData)msg0C).IsUnassembled);
      Assert.IsTrue(msg0D.OriginalFrame != -1);
      Assert.IsTrue(msg0C.GetInt(VARI_V1) == msg0i1);
      Assert.IsTrue(msg0C.GetValue(VARI_S1) == msg0t0);
      Assert.IsTrue(msg0D.GetInt(VARI_V1) == msg0i0);
      Assert.IsTrue(msg0D.GetValue(VARI_I1).Equals(msg0sh0));
    }

    [Test]
    public void TestBoxedVariantUnassembled() {
      object msg0i0 = 1;
      string msg0s0 = "a";
      object msg0i1 = 2;
      string msg0s1 = "b";
      // Arrays are parallel per list element and MISSING marks where a case is not set: with msg0x
      // = {1, MISSING} and msg0y = {MISSING, "a"}, element 0 takes case i1 with 1 and element 1
      // takes case s1 with "a".
      object[] msg0x = new object[2] { msg0i0, JMFList_Fields.MISSING };
      object[] msg0y = new object[2] { JMFList_Fields.MISSING, msg0s0 };
      object[] msg0z = new object[2] { JMFList_Fields.MISSING, msg0i1 };
      object[] msg0w = new object[2] { msg0s1, JMFList_Fields.MISSING };

      JMFMessage msg0J = registry_.NewMessage(boxv_);
      msg0J.SetValue(BOXV_I1, msg0x);
      msg0J.SetValue(BOXV_S1, msg0y);
      JMFMessage msg0K = msg0J.Copy();

      IList msg0E = (IList)msg0J.GetValue(BOXV_I1);
      IList msg0G = (IList)msg0J.GetValue(BOXV_S1);
      Assert.IsTrue(msg0E.Count == msg0x.Length);
      Assert.IsTrue(msg0G.Count == msg0y.Length);
      // A MISSING entry is expected back as null, so the i1 list reads [1, null] and the s1 list
      // reads [null, "a"].
      Assert.IsTrue(msg0E[0] == (msg0x[0] == JMFList_Fields.MISSING ? null : msg0x[0]));
      Assert.IsTrue(msg0E[1] == (msg0x[1] == JMFList_Fields.MISSING ? null : msg0x[1]));
      Assert.IsTrue(msg0G[0] == (msg0y[0] == JMFList_Fields.MISSING ? null : msg0y[0]));
      Assert.IsTrue(msg0G[1] == (msg0y[1] == JMFList_Fields.MISSING ? null : msg0y[1]));
      IList msg0H = (IList)msg0K.GetValue(BOXV_I1);
      IList msg0I = (IList)msg0K.GetValue(BOXV_S1);
      Assert.IsTrue(msg0H.Count == msg0x.Length);
      Assert.IsTrue(msg0I.Count == msg0y.Length);
      Assert.IsTrue(msg0H[0] == (msg0x[0] == JMFList_Fields.MISSING ? null : msg0x[0]));
      Assert.IsTrue(msg0H[1] == (msg0x[1] == JMFList_Fields.MISSING ? null : msg0x[1]));
      Assert.IsTrue(msg0I[0] == (msg0y[0] == JMFList_Fields.MISSING ? null : msg0y[0]));
      Assert.IsTrue(msg0I[1] == (msg0y[1] == JMFList_Fields.MISSING ? null : msg0y[1]));
      // The new arrays swap the cases, with element 0 becoming s1 "b" and element 1 becoming i1 2,
      // which the copy must not see.
      msg0J.SetValue(BOXV_I1, msg0z);
      msg0J.SetValue(BOXV_S1, msg0w);
      msg0E = (IList)msg0J.GetValue(BOXV_I1);
      msg0G = (IList)msg0J.GetValue(BOXV_S1);
      Assert.IsTrue(msg0E.Count == msg0z.Length);
      Assert.IsTrue(msg0G.Count == msg0w.Length);
      Assert.IsTrue(msg0E[0] == (msg0z[0] == JMFList_Fields.MISSING ? null : msg0z[0]));
      Assert.IsTrue(msg0E[1] == (msg0z[1] == JMFList_Fields.MISSING ? null : msg0z[1]));
      Assert.IsTrue(msg0G[0] == (msg0w[0] == JMFList_Fields.MISSING ? null : msg0w[0]));
      Assert.IsTrue(msg0G[1] == (msg0w[1] == JMFList_Fields.MISSING ? null : msg0w[1]));
      msg0H = (IList)msg0K.GetValue(BOXV_I1);
      msg0I = (IList)msg0K.GetValue(BOXV_S1);
      // The copy is still checked against the first arrays msg0x and msg0y.
      Assert.IsTrue(msg0H[0] == (msg0x[0] == JMFList_Fields.MISSING ? null : msg0x[0]));
      Assert.IsTrue(msg0H[1] == (msg0x[1] == JMFList_Fields.MISSING ? null : msg0x[1]));
      Assert.IsTrue(msg0I[0] == (msg0y[0] == JMFList_Fields.MISSING ? null : msg0y[0]));
      Assert.IsTrue(msg0I[1] == (msg0y[1] == JMFList_Fields.MISSING ? null : msg0y[1]));
    }

    [Test]
    public void TestLargeCopy() {
      // A 10000-character string gives the second message a much larger frame than the first,
      // which holds the one-character "a".
      char[] x = new char[10000];
      int i;
      for(i=0; i<x.Length; i++) {
        x[i] = 'a';
      }

      string msg0s0 = "a";
      string msg0s1 = new string(x);

      JMFMessage msg0G = registry_.NewMessage(body_);
      msg0G.SetInt(BODY_I1, 1);
      msg0G.SetValue(BODY_S1, msg0s0);
      int length = msg0G.EncodedLength;
      msg0G.ToByteArray(new byte[length], 0,length);
      JMFMessage msg0I = registry_.NewMessage(body_);
      msg0I.SetInt(BODY_I1, 1);
      msg0I.SetValue(BODY_S1, msg0s1);
      length = msg0I.EncodedLength;
      msg0I.ToByteArray(new byte[length], 0,length);

      // Both copies are taken after encoding, so all four messages start with a frame.
      JMFMessage msg0H = msg0G.Copy();
      JMFMessage msg0J = msg0I.Copy();

      Assert.IsTrue(msg0G.OriginalFrame != -1);
      Assert.IsTrue(msg0I.OriginalFrame != -1);
      Assert.IsTrue(msg0H.OriginalFrame != -1);
      Assert.IsTrue(msg0J.OriginalFrame != -1);
      // Only the int field of each copy is changed, leaving both sources and their frames as they
      // were.
      msg0H.SetInt(BODY_I1, 2);
      msg0J.SetInt(BODY_I1, 2);
      Assert.IsTrue(msg0G.OriginalFrame != -1);
      Assert.IsTrue(msg0I.OriginalFrame != -1);
      Assert.IsTrue(msg0H.OriginalFrame == -1);
      Assert.IsTrue(msg0J.OriginalFrame == -1);
      // After the same int change, the copy of the small message is asserted to be still assembled
      // while the copy of the large message is asserted to be unassembled.
      Assert.IsTrue(!((JSMessageData)msg0H).IsUnassembled);
      Assert.IsTrue(((JSMessageData)msg0J).IsUnassembled);
    }

    [Test]
    public void TestCopyAndEncode() {
      object msg0i0 = 1;
      object msg0i1 = 2;
      string msg0s0 = "a";
      string msg0s1 = "b";

      JMFMessage msg0L = registry_.NewMessage(body_);
      msg0L.SetValue(BODY_I1, msg0i0);
      msg0L.SetValue(BODY_S1, msg0s0);
      JMFMessage msg0M = msg0L.Copy();
      int length = msg0M.EncodedLength;
      msg0M.ToByteArray(new byte[length], 0,length);
      msg0M.SetValue(BODY_I1, msg0i1);
      msg0M.SetValue(BODY_S1, msg0s1);
      // The source was never encoded, so its values are still compared by identity.
      Assert.IsTrue(msg0L.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0L.GetValue(BODY_S1) == msg0s0);
      Assert.IsTrue(msg0M.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0M.GetValue(BODY_S1) == msg0s1);

      JMFMessage msg0N = registry_.NewMessage(head_);
      JMFNativePart msg0O = msg0N.NewNativePart(body_);
      msg0O.SetValue(BODY_I1, msg0i0);
      msg0O.SetValue(BODY_S1, msg0s0);
      msg0N.SetValue(HEAD_I1, msg0i0);
      msg0N.SetValue(HEAD_D1, msg0O);
      JMFMessage msg0P = msg0N.Copy();
      length = msg0P.EncodedLength;
      msg0P.ToByteArray(new byte[length], 0,length);
      // The nested parts are fetched after the copy is encoded, and only the copy's part is
      // written.
      JMFNativePart msg0O2 = msg0N.GetNativePart(HEAD_D1, body_);
      JMFNativePart msg0P2 = msg0P.GetNativePart(HEAD_D1, body_);
      msg0P2.SetValue(BODY_I1, msg0i1);
      msg0P2.SetValue(BODY_S1, msg0s1);
      Assert.IsTrue(msg0O2.GetValue(BODY_I1) == msg0i0);
      Assert.IsTrue(msg0O2.GetValue(BODY_S1) == msg0s0);
      Assert.IsTrue(msg0P2.GetValue(BODY_I1) == msg0i1);
      Assert.IsTrue(msg0P2.GetValue(BODY_S1) == msg0s1);

      int msg0R = vari_.GetCaseIndex(VARI_V1, "i1");
      int msg0S = vari_.GetCaseIndex(VARI_V1, "s1");
      JMFMessage msg0Q = registry_.NewMessage(vari_);
      msg0Q.SetValue(VARI_I1, msg0i0);
      JMFMessage msg0T = msg0Q.Copy();
      length = msg0T.EncodedLength;
      msg0T.ToByteArray(new byte[length], 0,length);
      // Switching the encoded copy's variant to s1 must leave the source on case i1 with its
      // original value.
      msg0T.SetValue(VARI_S1, msg0s0);
      Assert.IsTrue(msg0Q.GetInt(VARI_V1) == msg0R);
      Assert.IsTrue(msg0Q.GetValue(VARI_I1) == msg0i0);
      Assert.IsTrue(msg0T.GetInt(VARI_V1) == msg0S);
      Assert.IsTrue(msg0T.GetValue(VARI_S1) == msg0s0);
    }

    [Test]
    public void TestCopyEncapsulation() {
      object msg0i0 = 1;
      byte msg0c0 = 2;

      JMFMessage msg0V = registry_.NewMessage(head_);
      // A test-defined encapsulation holding one byte is placed in the Dynamic field in place of a
      // native part.
      JMFEncapsulation msg0W = new Encapsulation(msg0c0);
      msg0V.SetValue(HEAD_I1, msg0i0);
      msg0V.SetValue(HEAD_D1, msg0W);
      Encapsulation msg0U = (Encapsulation)msg0V.GetValue(HEAD_D1);
      // After the copy the source's field must still return the same instance, while the copy
      // holds a distinct one with the same byte, as Encapsulation.Copy produces.
      JMFMessage msg0X = msg0V.Copy();

      Encapsulation msg0Y = (Encapsulation)msg0X.GetValue(HEAD_D1);
      Assert.IsTrue(msg0Y != null);
      Assert.IsTrue(msg0Y.Content == msg0c0);
      Encapsulation msg0Z = (Encapsulation)msg0V.GetValue(HEAD_D1);
      Assert.IsTrue(msg0Z == msg0U);
      Assert.IsTrue(msg0Y != msg0U);
      byte msg0a = 20;
      // Changing the byte on either side must not reach the other, showing the two instances share
      // no state.
      msg0U.Content = msg0a;
      Assert.IsTrue(msg0U.Content == msg0a);
      Assert.IsTrue(msg0Y.Content == msg0c0);
      byte msg0b = 50;
      msg0Y.Content = msg0b;
      Assert.IsTrue(msg0U.Content == msg0a);
      Assert.IsTrue(msg0Y.Content == msg0b);
    }

    /// <summary>
    /// Minimal encapsulation carrying one byte: it encodes as that single byte and implements the
    /// part members as no-ops or nulls.
    /// </summary>
    internal class Encapsulation : JMFEncapsulation, JMFPart {
      private byte value;

      /// <summary>
      /// Set and read only through ContainingMessageData; nothing else in this class uses it.
      /// </summary>
      private JMFMessageData msg;

      internal Encapsulation(byte value) {
        this.value = value;
      }

      internal byte Content {
        get { return value; }
        set { this.value = value; }
      }

      // implements interface JMFPart

      public void Transcribe(JMFNativePart target, bool deep) {}
      /// <summary>
      /// No native view exists for this payload, so NativePart returns null and Transcribe does
      /// nothing.
      /// </summary>
      public JMFNativePart NativePart { get { return null; } }

      // implements interface JMFEncapsulation

      public int GetEncapsulatedLength(JMFMessage msg) { return 1; }

      public void GetSchemata(ISet accum) {}

      /// <summary>
      /// Writes the byte at offset and returns 1 as the count written, agreeing with the length
      /// GetEncapsulatedLength reports.
      /// </summary>
      public int Encapsulate(byte[] frame, int offset, int length, JMFMessage msg) {
      frame[offset] = value;
      return 1;
    }

      public JMFMessageData ContainingMessageData { get { return msg; } set { msg = value; } }

      /// <summary>
      /// The new instance copies only the byte; ContainingMessageData starts unset on it.
      /// </summary>
      public JMFEncapsulation Copy() { return new Encapsulation(value); }

      public JMFSchema JMFSchema { get { return null; } }

      public int ModelID { get { return 9; } }
    }
  }
}
