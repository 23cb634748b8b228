namespace IBM.XMS.Util
{
	/// <summary>
	/// The Bitset class provides a way of manipulating 32 bit integers.
	/// The bit position 0 being the least significant bit and the bit position
	/// 31 is the most significant bit.
	/// </summary>
	/// <remarks>
	/// <b>Restrictions:</b>
	/// Cannot be use concurrently on 2 different threads using the
	/// same object instance.
	/// </remarks>
	public sealed class BitSet
	{

		// Used instead of shifts instead to find nibble bitNumbers
		private static readonly int[] leftMostBitNibbleTable_ =
			{
				0, 0, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3, 3
			};

		// Used instead of shifts instead to find nibble bitNumbers
		private static readonly int[] rightMostBitNibbleTable_ =
			{
				0, 0, 1, 0, 2, 0, 1, 0, 3, 0, 1, 0, 2, 0, 1, 0
			};

		/// <summary>
		/// Find the right most bit number given the bitset.
		/// </summary>
		/// <param name="bitSet">The bit set to use to determine the right most bit</param>
		/// <returns>Return the right most bit set bit number.</returns>
		public static int FindRightMostBitNo(int bitSet)
		{
			// Start by assuming bits are in rightmost bit position.
			int sum = 0;
			// This narrows the search to a 16-bit half, then a byte, then a nibble, and then uses
			// the table. For example, 0x00A00000 has an empty low half, so sum is 16. Its next
			// byte 0xA0 is not zero, and its low nibble is 0, so sum becomes 20. The table gives 1
			// for 0xA, so the result is 21.
			int temp = bitSet & 0x0000FFFF;

			// Looks like its in the left two bytes.
			if (temp == 0)
			{
				sum = 16;
				temp = bitSet >> 16;
			}

			// Is it in the left byte.
			if ((temp & 0x000000FF) == 0)
			{
				sum += 8;
			}

			// Adjust sum based on byte position in the int or long word.
			temp = bitSet >> sum;

			// Is it in the left most nibble ?
			if ((temp & 0x0F) == 0)
			{
				temp = temp >> 4;
				sum += 4;
			}

			// Each table entry is the lowest set bit of that nibble. An input of 0 falls through
			// every step and returns 28.
			sum += rightMostBitNibbleTable_[temp & 0x0F];

			// Return the bit position of the rightmost bit.
			return sum;
		}

		/// <summary>
		/// Find the left most bit number given the bitset.
		/// </summary>
		/// <param name="bitSet">The bit set to use to determine the left most bit number.</param>
		/// <returns>Return the left most bit number.</returns>
		public static int FindLeftMostBitNo(int bitSet)
		{
			// Start by we assuming we are in the left most 4 bytes.
			int sum = 16;
			// For example, 0x00000900 has an empty high half, so sum is 0 and temp is 0x900. Then
			// 0x900 >> 8 is 9, so sum is 8. The high nibble of 9 is 0, and the table gives 3 for
			// 9, so the result is 11.
			int temp = bitSet >> 16;

			// Looks like we are in the right.
			if (temp == 0)
			{
				sum = 0;
				temp = bitSet;
			}

			// Is it in the left byte?
			if ((temp >> 8) != 0)
			{
				sum += 8;
			}

			// Adjust sum and bitset based on byte position.
			temp = bitSet >> sum;

			// Is the MSB bit in the lower nibble of temp?
			if ((temp & 0xF0) != 0)
			{
				temp = temp >> 4;
				sum += 4;
			}

			// Use the lower nibble to find how many bits we
			// need to shift and return that value.
			sum += leftMostBitNibbleTable_[temp & 0x0F];

			return sum;
		}

		/// <summary>
		/// Set the bit at bitNo.
		/// </summary>
		/// <param name="bitSet">The bitset into which to set a bit.</param>
		/// <param name="bitNo">The bit numner to set in the bit set.</param>
		public static void SetBit(ref int bitSet, int bitNo)
		{
			// C# masks an int shift count to its low 5 bits, so a bitNo of 32 acts like 0.
			bitSet = bitSet | (1 << (bitNo));
		}

    	/// <summary>
    	/// Unset (set a zero) the bit with the bit number given in the bitset
	/// variable.
    	/// </summary>
    	/// <param name="bitSet">The bitset in which to set the bit</param>
    	/// <param name="bitNo">THe bit number to set in the bitset.</param>
    	public static void ResetBit(ref int bitSet, int bitNo)
    	{
    		// The shift count is masked to 5 bits here as well, so a bitNo outside 0..31 clears
    		// bit (bitNo & 31).
    		bitSet = bitSet & (~(1 << bitNo));
    	}
	}
}
