/*
 * Checks IByteBuffer objects made by the shared ByteBufferFactory: relative and absolute reads and
 * writes of bytes and integer widths, the Clear, Write, Flip and Read cycle, byte-order switching,
 * and the InvalidOperationException thrown when a write runs past capacity. Each round trip relies
 * on Flip after writing, so that reads start at zero and stop at the written length, and on
 * NumberRemaining reaching zero once that data is consumed. Console output goes to an unread
 * memory stream while the fixture runs and is restored in teardown.
 */
using System;
using System.IO;
using NUnit.Framework;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Util.Test
{
  [TestFixture]
  public class ByteBufferTest
  {
    // The one under test
    private IByteBufferFactory byteBufferFactory;
    /// <summary>
    /// Holds the Console.Out writer saved in setup and restored in teardown.
    /// </summary>
    private TextWriter standardErrorStream;

    public ByteBufferTest()
    {
    }

    [TestFixtureSetUp]
    /// <summary>
    /// Set up the byte buffer under test.
    /// </summary>
    public void TestFixtureSetUp()
    {
      byteBufferFactory = ByteBufferFactory.Instance;
      standardErrorStream = Console.Out;
      // Writes made during the tests go to a MemoryStream that is never read.
      Console.SetOut(new StreamWriter(new MemoryStream()));
    }

    [TestFixtureTearDown]
    /// <summary>
    /// Clean up after a test session
    /// </summary>
    public void TestFixtureTearDown()
    {
      Console.SetOut(standardErrorStream);
    }

    [Test]
    /// <summary>
    /// Test the ByteBuffer functions
    /// </summary>
    public void TestByteBuffer()
    {
      IByteBuffer buffer = byteBufferFactory.Make(100);
      Assert.IsNotNull(buffer);
      Assert.AreEqual(100, buffer.Capacity, "Buffer capacity");
      // The loop below fills this array directly, and the buffer's own Read then returns those
      // values, so the test relies on ByteArray exposing the buffer's storage rather than a copy.
      byte[] bytes = buffer.ByteArray;
      Assert.IsNotNull(bytes);
      Assert.AreEqual(100, bytes.Length, "Buffer size");

      int i;
      for(i=0; i<bytes.Length; i++)
      {
        bytes[i] = (byte)(i+1);
      }

      byte[] dest = new byte[50];
      // A fresh buffer starts at position 0, so this reads bytes 1..50 without any Flip.
      buffer.Read(dest);
      for(i=0; i<dest.Length; i++)
      {
        Assert.AreEqual(i+1, (int)dest[i]);
      }

      buffer.Clear();
      for(i=0; i<dest.Length; i++)
      {
        dest[i] = (byte)(i+2);
      }
      // Only dest is checked afterwards, which confirms that Write leaves its source array
      // unchanged.
      buffer.Write(dest);
      for(i=0; i<dest.Length; i++)
      {
        Assert.AreEqual(i+2, (int)dest[i]);
      }

      buffer.Clear();
      for(i=0; i<dest.Length; i++)
      {
        dest[i] = (byte)(i+3);
      }
      buffer.Write(dest);
      byte[] dest2 = new byte[dest.Length];
      // Flip makes the 50 bytes just written readable from the start; without it, Read would
      // continue from position 50.
      buffer.Flip();
      buffer.Read(dest2);
      for(i=0; i<dest.Length; i++)
      {
        Assert.AreEqual((int)dest[i], (int)dest2[i]);
      }

      buffer.Clear();
      buffer.Write((byte)18);
      buffer.Write((byte)35);
      buffer.Flip();
      Assert.AreEqual(18, (int)buffer.Read());
      Assert.AreEqual(35, (int)buffer.Read());
      // Flip limited reading to the two bytes written, so nothing remains.
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      buffer.WriteShort(-1234);
      buffer.WriteShort(2345);
      buffer.Flip();
      Assert.AreEqual(-1234, (int)buffer.ReadShort());
      Assert.AreEqual(2345, (int)buffer.ReadShort());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      buffer.WriteUShort(65280);
      buffer.WriteUShort(2345);
      buffer.Flip();
      Assert.AreEqual(65280, (int)buffer.ReadUShort());
      Assert.AreEqual(2345, (int)buffer.ReadUShort());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      buffer.WriteInt(1193046);
      buffer.WriteInt(2311527);
      buffer.Flip();
      Assert.AreEqual(1193046, buffer.ReadInt());
      Assert.AreEqual(2311527, buffer.ReadInt());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      // Both values need more than 32 bits, so the high half must survive the round trip.
      buffer.WriteLong(78187493520L);
      buffer.WriteLong(151488268545L);
      buffer.Flip();
      Assert.AreEqual(78187493520L, buffer.ReadLong());
      Assert.AreEqual(151488268545L, buffer.ReadLong());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      // In little-endian order 0x12345678 is stored as 78 56 34 12, lowest byte first.
      buffer.Order = ByteOrder.LittleEndian;
      buffer.WriteInt(0x12345678);
      buffer.Flip();
      // dest is reused by the big-endian checks below, which see the new bytes only if this array
      // is the buffer's live storage.
      dest = buffer.ByteArray;
      Assert.AreEqual(0x78, (int)dest[0]);
      Assert.AreEqual(0x56, (int)dest[1]);
      Assert.AreEqual(0x34, (int)dest[2]);
      Assert.AreEqual(0x12, (int)dest[3]);
      Assert.AreEqual(0x12345678, buffer.ReadInt());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      buffer.Order = ByteOrder.BigEndian;
      buffer.WriteInt(0x12345678);
      buffer.Flip();
      Assert.AreEqual(0x12, (int)dest[0]);
      Assert.AreEqual(0x34, (int)dest[1]);
      Assert.AreEqual(0x56, (int)dest[2]);
      Assert.AreEqual(0x78, (int)dest[3]);
      Assert.AreEqual(0x12345678, buffer.ReadInt());
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      byte[] src = new byte[100];
      for(i=0; i<src.Length; i++)
      {
        src[i] = (byte)(i+5);
      }
      // This write fills all 100 bytes of capacity exactly.
      buffer.Write(src, 0, src.Length);
      buffer.Flip();
      for(i=0; i<src.Length; i++)
      {
        Assert.AreEqual((int)src[i], (int)buffer.Read());
      }
      Assert.AreEqual(0, buffer.NumberRemaining);
      // Rewind returns to position 0 while keeping the limit, so the same 100 bytes can be read a
      // second time.
      buffer.Rewind();
      byte[] dest3 = new byte[src.Length];
      buffer.Read(dest3);
      for(i=0; i<src.Length; i++)
      {
        Assert.AreEqual((int)src[i], (int)dest3[i]);
      }
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
      for(i=0; i<src.Length; i++)
      {
        src[i] = (byte)(i+10);
      }
      // This copies 80 bytes, src[10] through src[89], so reads are compared with src[i+10].
      buffer.Write(src, 10, src.Length-20);
      buffer.Flip();
      for(i=0; i<src.Length-20; i++)
      {
        Assert.AreEqual((int)src[i+10], (int)buffer.Read());
      }
      Assert.AreEqual(0, buffer.NumberRemaining);
      buffer.Rewind();
      byte[] dest4 = new byte[src.Length-20];
      buffer.Read(dest4);
      for(i=0; i<src.Length-20; i++)
      {
        Assert.AreEqual((int)src[i+10], (int)dest4[i]);
      }
      Assert.AreEqual(0, buffer.NumberRemaining);

      buffer.Clear();
    }

    [Test]
    /// <summary>
    /// Test exceptions when a buffer is overrun
    /// </summary>
    public void TestByteBufferOverrun()
    {
      // 400 bytes hold exactly 100 four-byte ints.
      IByteBuffer buffer = byteBufferFactory.Make(400);

      // Write an integer 100 times
      for(int i=0; i<100;i++)
      {
        buffer.WriteInt(i);
      }

      // Position moves 4 bytes for each int: 100 writes take it to 400.
      Assert.AreEqual(400, buffer.Position);
      buffer.Clear();

      for(int i=0; i<100;i++)
      {
        buffer.WriteInt(i);
      }

      Assert.AreEqual(400, buffer.Position);
      try
      {
        // With position equal to capacity, any relative write must throw.
        buffer.WriteInt(0);
        Assert.Fail("Should not have been able to write beyond the end of the buffer");
      }
      catch(System.InvalidOperationException)
      { }
      try
      {
        buffer.Write((byte)1);
        Assert.Fail("Should not have been able to write beyond the end of the buffer");
      }
      catch(System.InvalidOperationException)
      { }
      try
      {
        // Index 500 lies beyond the 400-byte capacity.
        buffer.WriteInt(500, 0);
        Assert.Fail("Should not have been able to write beyond the end of the buffer");
      }
      catch(System.InvalidOperationException)
      { }
      try
      {
        // A long at 396 needs bytes 396..403, four past the end.
        buffer.WriteLong(396, 0L);
        Assert.Fail("Should not have been able to write beyond the end of the buffer");
      }
      catch(System.InvalidOperationException)
      { }

      // Test reads and writes at various positions
      buffer.WriteInt(8, 1193046);
      // The indexed reads and writes succeed even though position sits at capacity, so they do not
      // depend on position.
      Assert.AreEqual(1193046, buffer.ReadInt(8));

      buffer.WriteShort(50, -50);
      Assert.AreEqual(-50, buffer.ReadShort(50));

      buffer.WriteUShort(60, 65280);
      Assert.AreEqual(65280, buffer.ReadUShort(60));

      buffer.WriteLong(80, 78187493520L);
      Assert.AreEqual(78187493520L, buffer.ReadLong(80));

      // After Rewind, relative writes work again from position 0.
      buffer.Rewind();
      buffer.WriteInt(10);
      buffer.Clear();

      // Test bulk array read/writes
      // First with a byte array that is too long. After this write, check
      // the buffer overflows on arrays that are too long.
      try
      {
        // A 1000-byte source cannot fit in 400 bytes of capacity.
        byte[] bytes = new byte[1000];
        buffer.Write(bytes);
        Assert.Fail("Array too long - write should have failed");
      }
      catch(System.InvalidOperationException)
      { }
      try
      {
        byte[] bytes2 = new byte[1000];
        // 300 bytes fit in the cleared buffer; after a second Clear, 700 bytes exceed the 400-byte
        // capacity and must throw.
        buffer.Write(bytes2, 200, 300);
        buffer.Clear();
        buffer.Write(bytes2, 200, 700);
        Assert.Fail("Array too long - write should have failed");
      }
      catch(System.InvalidOperationException)
      { }
    }

  }
}
