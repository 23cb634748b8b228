/*
 * Exercises the static ArrayUtil helpers on plain byte arrays: bulk copies in and out, round trips
 * of each integer width at one offset, in-place reversal, and the exceptions thrown for a null
 * array and for out-of-range offsets. Console output goes to an unread memory stream while the
 * fixture runs and is restored afterwards, so setup and teardown must run as a pair.
 */
using System;
using System.IO;
using NUnit.Framework;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Util.Test
{
  [TestFixture]
  public class ArrayUtilTest
  {
    /// <summary>
    /// Holds the Console.Out writer captured in setup so teardown can put it back.
    /// </summary>
    private TextWriter standardErrorStream;

    public ArrayUtilTest()
    {
    }

    [TestFixtureSetUp]
    public void TestFixtureSetUp()
    {
      standardErrorStream = Console.Out;
      // Output written during the tests lands in a MemoryStream that nothing reads.
      Console.SetOut(new StreamWriter(new MemoryStream()));
    }

    [TestFixtureTearDown]
    public void TestFixtureTearDown()
    {
      Console.SetOut(standardErrorStream);
    }

    /// <summary>
    /// test method.
    /// </summary>
    [Test]
    public void TestArrayUtil()
    {
      // 1000 bytes leaves room for the 100-byte regions at offsets 0, 300 and 400 without overlap.
      byte[] testArray = new byte[1000];
      byte[] src = new byte[100];
      int i;

      for (i=0; i<src.Length; i++)
      {
        src[i] = (byte)(i+1);
      }

      ArrayUtil.WriteBytes(testArray, 0, src);
      for (i=0; i<src.Length; i++)
      {
        Assert.AreEqual((int)src[i], (int)testArray[i]);
      }
      for (i=0; i<src.Length; i++)
      {
        src[i] = (byte)(i+2);
      }

      // The values are shifted by one from the first pass, so a copy that ignored the offset would
      // fail here.
      ArrayUtil.WriteBytes(testArray, 400, src);
      for (i=0; i<src.Length; i++)
      {
        Assert.AreEqual((int)src[i], (int)testArray[i+400]);
      }

      // Each width is written at offset 300 over the previous one; only the read-back value is
      // checked, not the byte layout.
      ArrayUtil.WriteInt(testArray, 300, 0x12345678);
      Assert.AreEqual(0x12345678, ArrayUtil.ReadInt(testArray, 300));

      ArrayUtil.WriteLong(testArray, 300, 0x123456789012L);
      Assert.AreEqual(0x123456789012L, ArrayUtil.ReadLong(testArray, 300));

      ArrayUtil.WriteShort(testArray, 300, -23);
      Assert.AreEqual(-23, ArrayUtil.ReadShort(testArray, 300));

      // 0xFFF0 has its top bit set, so an unsigned read must not come back negative.
      ArrayUtil.WriteUShort(testArray, 300, 0xFFF0);
      Assert.AreEqual(0xFFF0, ArrayUtil.ReadUShort(testArray, 300));

      ArrayUtil.WriteUInt(testArray, 300, 0xFFFF0000);
      Assert.AreEqual(0xFFFF0000, ArrayUtil.ReadUInt(testArray, 300));

      for (i=0; i<100; i++)
      {
        src[i] = (byte)(i+1);
      }

      ArrayUtil.WriteBytes(testArray, 300, src);
      // Bytes 300..399 held 1..100, so after reversal the byte at 300+i is 100-i; for example,
      // offset 300 holds 100.
      ArrayUtil.Reverse(testArray, 300, 100);
      for (i=0; i<100; i++)
      {
        Assert.AreEqual(100-i, (int)testArray[i+300]);
      }

      byte[] dest = ArrayUtil.ReadBytes(testArray, 300, 100);
      for(i=0; i<100; i++)
      {
        Assert.AreEqual(100-i, (int)dest[i]);
      }
    }

    [Test]
    [ExpectedException(typeof(System.NullReferenceException))]
    public void TestArrayUtilException1()
    {
      // A null target array is expected to throw NullReferenceException.
      ArrayUtil.WriteInt(null,1,10);
    }

    [Test]
    [ExpectedException(typeof(System.IndexOutOfRangeException))]
    public void TestArrayUtilException2()
    {
      byte[] bytes = new byte[100];
      // Offset 100 is already one past the last index of a 100-byte array.
      ArrayUtil.WriteInt(bytes,100,10);
    }

    [Test]
    [ExpectedException(typeof(System.IndexOutOfRangeException))]
    public void TestArrayUtilException3()
    {
      byte[] bytes = new byte[100];
      ArrayUtil.ReadInt(bytes,100);
    }

    [Test]
    [ExpectedException(typeof(System.ArgumentException))]
    public void TestArrayUtilException4()
    {
      byte[] bytes = new byte[100];
      // The long overload of Reverse is called with a range starting at the end of the array and
      // must reject it with ArgumentException.
      ArrayUtil.Reverse(bytes,100L,10L);
    }
  }
}
