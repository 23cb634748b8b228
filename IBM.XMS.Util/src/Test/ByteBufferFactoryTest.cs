using System;
using NUnit.Framework;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Util.Test
{
  [TestFixture]
  public class ByteBufferFactoryTest
  {
    // The one under test
    private IByteBufferFactory byteBufferFactory;

    public ByteBufferFactoryTest()
    {
    }


    [TestFixtureSetUp]
    /// <summary>
    /// Set up the byte buffer under test.
    /// </summary>
    public void TestFixtureSetUp()
    {
      byteBufferFactory = ByteBufferFactory.Instance;
    }

    [TestFixtureTearDown]
    /// <summary>
    /// Clean up after a test session
    /// </summary>
    public void TestFixtureTearDown()
    {
    }

    [Test]
    /// <summary>
    /// Test the ByteBufferFactory class
    /// </summary>
    public void TestByteBufferFactory()
    {
      IByteBufferFactory byteBufferFactory = ByteBufferFactory.Instance;
      Assert.IsNotNull(byteBufferFactory);
      // Instance is expected to return the same object every time.
      Assert.AreEqual(this.byteBufferFactory, byteBufferFactory, "ByteBufferFactory should be a singleton");

      IByteBuffer buffer = byteBufferFactory.Make(10);
      Assert.IsNotNull(buffer);
      Assert.AreEqual(10, buffer.Capacity, "Buffer capacity");
      // Every Make is paired with a Release, so the loops below never hold more than one large
      // buffer at once.
      byteBufferFactory.Release(buffer);

      // Only necessary to test for high-water-mark allowed allocated buffers
      // if byte buffers must be released.
      if (byteBufferFactory.MustReleaseBuffers)
      {
        // Test for managing the number of allocated byte buffers
        IByteBuffer[] buffers = new IByteBuffer[100000];
        int i;
        for (i=0; i<10000; i++)
        {
          // Only the first 10000 slots of the array are used, and each buffer is released straight
          // away.
          buffers[i] = byteBufferFactory.Make(100000);
          Assert.IsNotNull(buffers[i]);
          Assert.AreEqual(100000, buffers[i].Capacity);
          byteBufferFactory.Release(buffers[i]);
        }
      }
      
      for (int i=0; i<10000; i++)
      {
        IByteBuffer buffer2 = byteBufferFactory.Make(100000);
        Assert.IsNotNull(buffer2);
        Assert.AreEqual(buffer2.Capacity, 100000, "Buffer capacity");
        byteBufferFactory.Release(buffer2);
      }

      byte[] bytes = new byte[100];
      // Wrapping an existing array gives a buffer whose capacity is the whole array, 100.
      buffer = byteBufferFactory.Make(bytes);
      Assert.IsNotNull(buffer);
      Assert.AreEqual(buffer.Capacity, 100, "Buffer capacity");

      // Even with offset 20 and length 30 the capacity is still the full array length.
      buffer = byteBufferFactory.Make(bytes, 20, 30);
      Assert.IsNotNull(buffer);
      Assert.AreEqual(buffer.Capacity, 100, "Buffer capacity");
    }

    [Test]
    [ExpectedException(typeof(ArgumentNullException))]
    /// <summary>
    /// Test ByteBufferFactory.Make() with a null argument
    /// </summary>
    public void TestByteBufferFactoryNullArg1()
    {
      byteBufferFactory.Make((byte[])null);
    }

    [Test]
    [ExpectedException(typeof(ArgumentNullException))]
    /// <summary>
    /// Test ByteBufferFactory.Make() with a null argument
    /// </summary>
    public void TestByteBufferFactoryNullArg2()
    {
      byteBufferFactory.Make((byte[])null, 10, 20);
    }

    [Test]
    [ExpectedException(typeof(ArgumentOutOfRangeException))]
    /// <summary>
    /// Test ByteBufferFactory.Make() with illegal arguments
    /// </summary>
    public void TestByteBufferFactoryIllegalOffsetLength()
    {
      byte[] bytes = new byte[100];
      // Offset 90 plus length 20 ends at 110, past a 100-byte array, though each value on its own
      // is in range.
      byteBufferFactory.Make(bytes, 90, 20);
    }

    [Test]
    [ExpectedException(typeof(ArgumentOutOfRangeException))]
    /// <summary>
    /// Test ByteBufferFactory.Make() with illegal arguments
    /// </summary>
    public void TestByteBufferFactoryIllegalOffset()
    {
      byte[] bytes = new byte[100];
      byteBufferFactory.Make(bytes, 110, 20);
    }

    [Test]
    [ExpectedException(typeof(ArgumentOutOfRangeException))]
    /// <summary>
    /// Test ByteBufferFactory.Make() with illegal arguments
    /// </summary>
    public void TestByteBufferFactoryIllegalLength()
    {
      byte[] bytes = new byte[100];
      byteBufferFactory.Make(bytes, 0, 110);
    }

  }
}
