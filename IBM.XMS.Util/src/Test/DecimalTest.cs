using System;

using NUnit.Framework;

namespace IBM.XMS.Util.Test
{
	/// <summary>
	/// Some nunit tests for the Decimal manipulation.
	/// </summary>
  [TestFixture]
	public class DecimalTest
	{
		public DecimalTest()
		{
		}

    /// <summary>
    /// Some setup required.  None.
    /// </summary>
    [TestFixtureSetUp]
    public void Setup()
    {
    }

    /// <summary>
    /// No tear down required.
    /// </summary>
    [TestFixtureTearDown]
    public void FixtureTearDown()
    {
    }

    [Test]
    public void TestTwosComplement()
    {
      int[]	 a = new int[4];
      int[]  b = new int[4];
      int[]  expected = new int[4];

      // Test some numbers
      a[0] = 0x50505050;
      a[1] = 0x32233223;
      a[2] = unchecked ((int)0xAA00AA00);
      // The expected value is the bitwise complement plus one across four words, index 0 lowest:
      // the low word 0x50505050 becomes 0xAFAFAFB0, and a[3], zero, becomes 0xFFFFFFFF with no
      // carry.
      expected[0] = unchecked ((int)0xAFAFAFB0);
      expected[1] = unchecked ((int)0xCDDCCDDC);
      expected[2] = 0x55FF55FF;
      expected[3] = unchecked ((int)0xFFFFFFFF);

      // Copy those values to check they don't get changed
      for( int i = 0; i<4; i++)
      {
        // b keeps the original words so the second complement can be checked against them.
        b[i] = a[i];
      }

      // Do the twos complement
      DecimalConversion.TwosComplement(a);

      // Expect 'a' will hold the value in -a
      for( int i = 0; i<4; i++)
      {
        Assert.AreEqual(expected[i], a[i], "Unexpected value at index " + i);
      }

      // Do the twos complement again
      DecimalConversion.TwosComplement(a);

      // Expect 'a' will hold the original value in a
      for( int i = 0; i<4; i++)
      {
        Assert.AreEqual(b[i], a[i], "Unexpected value at index " + i);
      }
    }

    [Test]
    /// <summary>
    /// Test package and unpacking a Decimal
    /// </summary>
    public void TestDecimalConversion()
    {
        // Use a number that differs only in least mantissa bit from the
        // next highest decimal
        decimal decimalValue = new decimal(0.3068982909);
        byte[] decimalpackedvalue;
        int scalepackedvalue;
        // Pack the decimal as a byte array and account for scale
        DecimalConversion.PackageDecimal(decimalValue,
                                         out decimalpackedvalue,
                                         out scalepackedvalue);
        // Unpack the decimal
        decimal decimalUnpackedValue =
                            DecimalConversion.UnpackageDecimal(decimalpackedvalue,
                                                               scalepackedvalue);
        // Decimal equality ignores trailing-zero scale, so this checks numeric value, not scale.
        Assert.AreEqual(decimalValue, decimalUnpackedValue,
                         "Decimals have changed during packing/unpacking");
    }

	}
}
