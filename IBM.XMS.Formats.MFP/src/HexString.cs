/*
 * Converts between bytes and lowercase two-character hex text. Encoding appends to a caller's
 * StringBuilder; decoding reads from a string offset into a new array and reports bad input as
 * ArgumentException with a localized message.
 */
using System;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public sealed class HexString
  {
    private static NLSHelper nls = new NLSHelper("IBM.XMS.NLS.CWSIFMessages");

    private static readonly char[] BIN2HEX = { '0', '1', '2', '3', '4', '5', '6', '7',
                               '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

    private static int HexCharToInt(char c)
    {
      // Letters are lowered so 'A' to 'F' match the lowercase table; any other character yields
      // -1.
      if (!Char.IsDigit(c))
        c = Char.ToLower(c);
      for (int i = 0; i < BIN2HEX.Length; ++i)
        if (c == BIN2HEX[i])
          return i;
      return -1; // invalid
    }

    public static void BinToHex(byte[] bin, int start, int length, StringBuilder hex)
    {
      {
        for (int i = start, end = start + length; i < end; ++i)
        {
          int b = bin[i];
          // The high nibble comes first: byte 163 appends 'a' (163 / 16 = 10), then '3' (163 % 16
          // = 3).
          hex.Append(BIN2HEX[b / 16]);
          hex.Append(BIN2HEX[b % 16]);
        }
      }
    }

    public static byte[] HexToBin(string hex, int start)
    {
      int n = hex.Length - start;
      // An empty remainder gives an empty array; an odd count, or a start past the end, is
      // rejected.
      if (n == 0)
        return new byte[0];
      else if (n < 0 || (n % 2) != 0)
      {
        String msg = nls.FormatResString("BAD_HEX_STRING_CWSIF0200", hex);
        throw new ArgumentException(msg);
      }
      {
        n /= 2;
        byte[] bin = new byte[n];
        for (int i = 0; i < n; ++i)
        {
          int left = HexCharToInt(hex[(2 * i) + start]) << 4,
            right = HexCharToInt(hex[(2 * i) + start + 1]);

          if (left < 0 || right < 0)
          {
            String msg = nls.FormatResString("BAD_HEX_STRING_CWSIF0200", hex);
            throw new ArgumentException(msg);
          }
          // For "a3", left is 10 << 4 = 160 and right is 3, giving byte 163.
          bin[i] = (byte)(left + right);
        }

        return bin;
      }
    }
  }
}
