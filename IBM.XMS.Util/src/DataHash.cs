namespace IBM.XMS.Util
{
    /// <summary>
    /// Default 64-bit hash algorithm based on the SHA-1 one-way data
    /// transformation. We currently use the first 64 bits of the 160-bit result.
    /// </summary>
    /// <remarks>
    /// The algorithm is based on that defined in RFC3174; "US Secure Hash Algorithm 1 (SHA1)"
    /// September 2001
    /// http://www.ietf.org/rfc/rfc3174.txt
    /// </remarks>
    public sealed class DataHash
    {
        /// <summary>
        /// Returns a 64-bit integer which is
        /// the first 64 bits of the 160-bit SHA-1 hash of data given.
        /// </summary>
        /// <param name="data">Data for which a hash function must be calculated.</param>
        /// <returns>The first 64 bits of the SHA-1 hash.</returns>
        public static long Hash(byte[] data)
        {
            int[] result = Calculate(data);
            // The mask stops result[1] from sign-extending, so the 64-bit value is exactly h0
            // followed by h1.
            return (((long)result[0]) << 32 | (result[1] & 0xffffffffL));
        }

        /// <summary>
        /// Passes back the sha1 hash value in the byte[] output
        /// </summary>
        /// <param name="data">Data for which a hash function must be calculated.</param>
        /// <param name="output">byte[] to pass back the hash in</param>
        public static void Hash(byte[] data, byte[] output)
        {
            int outputLen = output.Length;
            if (outputLen == 0) { return; }
            int[] calculatedHash = Calculate(data);
            int i = 0;
            int j = 0;
            // The shift starts at 24 for the top byte of each word and is reset after reaching 0.
            int k = 24;
            // Bytes are emitted big-endian from h0 to h4, stopping at whichever comes first:
            // output length or 20 bytes. An 8-byte output matches the long overload.
            while (i < outputLen && j < 5)
            {
                output[i] = (byte)(SupportClass.URShift(calculatedHash[j], k));
                if (k == 0)
                {
                    k = 32;
                    j++;
                }
                i++;
                k = k - 8;
            }
        }

        /// <summary>
        /// Calculates the Hash of some data
        /// </summary>
        /// <param name="data">byte [] containing data to be Hashed</param>
        /// <returns>an int [] containing the calculated Hash</returns>
        private static int[] Calculate(byte[] data)
        {
            int h0 = unchecked((int)0x67452301);
            int h1 = unchecked((int)0xefcdab89);
            int h2 = unchecked((int)0x98badcfe);
            int h3 = unchecked((int)0x10325476);
            int h4 = unchecked((int)0xc3d2e1f0);

            int[] w = new int[80];

            // The length is in bytes, and the bit count stored in w[14]/w[15] is length*8 split
            // across two words.
            int length = data.Length;

            int pos = 0;
            int i;
            long words = length / 4;
            bool done = false;
            bool finaliseChunk = false;

            while (done == false)
            {
                for (i = 0; i < 16 && words > 0; i++)
                {

                    w[i] = ((data[pos + 3] & 0xFF))
                        | ((data[pos + 2] & 0xFF) << 8)
                        | ((data[pos + 1] & 0xFF) << 16)
                        | ((data[pos] & 0xFF) << 24);
                    words--;
                    pos += 4;
                }
                // A block with fewer than 16 full words means the data has run out and padding
                // begins.
                if (i < 16) // fewer than 16 words left: pad the final block(s)
                {
                    if (finaliseChunk == false)
                    {
                        // pad to next 64bit boundary
                        int remaining, j, t;
                        remaining = length % 4;
                        t = 0;
                        for (j = 0; j < remaining; j++)
                        {
                            t |= ((data[pos + j] & 0xFF) << (24 - (8 * j)));
                        }
                        // With 3 leftover bytes the marker is 1<<7, just below the last data byte,
                        // and with 0 leftover it is the top bit of a fresh word.
                        w[i++] = t | (1 << (31 - (remaining * 8))); //add the "1" bit and pad to 64bits     
                        // If the marker fills word 14, no room is left for the 64-bit length, so
                        // word 15 is zeroed and the length goes in an extra block.
                        if (i == 15)
                            w[15] = 0;
                        finaliseChunk = true;
                    }
                    // When the marker lands in word 15 or later, this block is processed and the
                    // next pass writes only zeros plus the length.
                    if (i <= 14)
                    {
                        while (i < 14) // pad till [14] which can have 0 added
                            w[i++] = 0;
                        // add the length & break from while
                        w[14] = SupportClass.URShift(length, 29);
                        w[15] = length << 3;
                        done = true;
                    }
                    // if not we do another pass adding zeros to w[15]
                    i = 16;
                }

                // Second stage - extend
                for (i = i; i < 80; i++)
                    w[i] = (((w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16]) << 1)
                        | (SupportClass.URShift((w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16]), 31)));

                int temp, a, b, c, d, e;

                a = h0;
                b = h1;
                c = h2;
                d = h3;
                e = h4;

                for (i = 0; i < 20; i++)
                {
                    temp = ((a << 5) | (SupportClass.URShift(a, 27))) + ((b & c) | ((~b) & d)) + e + w[i] + unchecked((int)0x5a827999);
                    e = d;
                    d = c;
                    c = (b << 30) | (SupportClass.URShift(b, 2));
                    b = a;
                    a = temp;
                }
                for (i = 20; i < 40; i++)
                {
                    temp = ((a << 5) | (SupportClass.URShift(a, 27))) + (b ^ c ^ d) + e + w[i] + unchecked((int)0x6ed9eba1);
                    e = d;
                    d = c;
                    c = (b << 30) | (SupportClass.URShift(b, 2));
                    b = a;
                    a = temp;
                }
                for (i = 40; i < 60; i++)
                {
                    temp = ((a << 5) | (SupportClass.URShift(a, 27))) + ((b & c) | (b & d) | (c & d)) + e + w[i] + unchecked((int)0x8f1bbcdc);
                    e = d;
                    d = c;
                    c = (b << 30) | (SupportClass.URShift(b, 2));
                    b = a;
                    a = temp;
                }
                for (i = 60; i < 80; i++)
                {
                    temp = ((a << 5) | (SupportClass.URShift(a, 27))) + (b ^ c ^ d) + e + w[i] + unchecked((int)0xca62c1d6);
                    e = d;
                    d = c;
                    c = (b << 30) | (SupportClass.URShift(b, 2));
                    b = a;
                    a = temp;
                }

                h0 += a;
                h1 += b;
                h2 += c;
                h3 += d;
                h4 += e;
            }

            int[] Result = { h0, h1, h2, h3, h4 };

            return Result;
        }
    }
}
