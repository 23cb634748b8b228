/*
 * Checks an arbitrary-precision integer type against built-in long arithmetic. PerformOps builds
 * both forms of the same two operands and runs every Op through a switch. It then asserts that the
 * BigInteger result, converted back with ToLong, equals the long result. Comparisons are recorded
 * as 1 or 0 so they fit the same check, and Pack instead round-trips each operand through its byte
 * array. Fixed pairs drawn from -1, 0 and 1 run as separate tests, and TestLotsOfNumbers drives
 * random pairs built by RandomLong from clock-derived seeds.
 */
using System;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Util;
using NUnit.Framework;
namespace IBM.XMS.Formats.JMF.Test
{
	[TestFixture]
	public class BigIntegerTest
	{

        /// <summary>
        /// Round-trips a value through ToByteArray and the byte-array constructor, and fails the
        /// test unless the rebuilt value compares equal.
        /// </summary>
        private void PackTest(BigInteger v)
        {
            byte[] bytes = v.ToByteArray();
            BigInteger unpackedValue = new BigInteger(bytes);
            if (v != unpackedValue)
            {
                Assert.Fail("Packing / unpacking of BigInteger did not match!");
            }
        }

	    /// <summary>
	    /// Indexes the checks PerformOps runs in order from First up to just below NumOps. First
	    /// and Plus share 0, so the switch handles addition under First, and NumOps only marks the
	    /// end of the loop.
	    /// </summary>
	    private enum Op : int
	    {
	        First   = 0,
	        Plus    = 0,
		    Minus   = 1,
		    Mult    = 2,
		    Div     = 3,
		    Mod     = 4,
		    PlusEquals = 5,
		    MinusEquals = 6,
		    MultEquals = 7,
		    DivEquals = 8,
		    ModEquals = 9,
		    Negate    = 10,
		    Greater   = 11,
		    GreaterOrEqual = 12,
		    Less           = 13,
		    LessOrEqual    = 14,
		    Equal         = 15,
		    NotEqual      = 16,
	        Pack          = 17,
	        NumOps        = 18
	    };
	    
        [Test]
        public void PerformOpsOnZeros()
        {
            PerformOps(0, 0);
        }
        
        [Test]
        public void PerformOpsOnOnes()
        {
            PerformOps(1, 1);
        }
        
        [Test]
        public void PerformOpsOnNegativeOnes()
        {
            PerformOps(-1, -1);
        }
        
        [Test]
        public void PerformOpsOnZeroAndOne()
        {
            PerformOps(0, 1);
        }
        
        [Test]
        public void PerformOpsOnOneAndZero()
        {
            PerformOps(1, 0);
        }
        
        [Test]
        public void PerformOpsOnZeroAndMinusOne()
        {
            PerformOps(0, -1);
        }
        
        [Test]
        public void PerformOpsOnMinusOneAndZero()
        {
            PerformOps(-1, 0);
        }
        
        [Test]
        public void PerformOpsOnMinusOneAndOne()
        {
            PerformOps(-1, 1);
        }
        
        [Test]
        public void PerformOpsOnOneAndMinusOne()
        {
            PerformOps(1, -1);
        }


        /// <summary>
        /// Derives the two operands from adjacent seeds, each through its own Random, so a given
        /// seed always reproduces the same pair.
        /// </summary>
        private void PerformOps(int seed)
        {
            long lhs = RandomLong(seed);
            long rhs = RandomLong(seed + 1);
            PerformOps(lhs, rhs);
        }

        /// <summary>
        /// Tallies of operand sign combinations across every PerformOps call in the process. A pair
        /// with a zero and no negative, such as (1, 0), is counted in none, while (0, -1) falls
        /// through to numRhsExclusiveNeg.
        /// </summary>
        static int numPositivePairs = 0;
        static int numNegativePairs = 0; 
	    static int numLhsExclusiveNeg = 0; 
	    static int numRhsExclusiveNeg = 0;   
        
        private void PerformOps(long lhs, long rhs)
        {
            BigInteger blhs = BigInteger.ValueOf(lhs), brhs = BigInteger.ValueOf(rhs);
            
            // Stats
            if (lhs > 0 && rhs > 0)
            {
                numPositivePairs++;
            }
            else if (lhs < 0 && rhs < 0)
            {
                numNegativePairs++;
            }
            else if (lhs < 0)
            {
                numLhsExclusiveNeg++;
            }
            else if (rhs < 0)
            {
                numRhsExclusiveNeg++;
            }
            
            // Declared outside the loop, so an op whose long computation throws keeps the value
            // left by the previous op.
            long leftResult = 0;
            for(Op op = Op.First; op < Op.NumOps; op++)
            {
                BigInteger rightResult = 0;
                switch(op)
                {
        		case Op.First:
        			leftResult = lhs + rhs;
        			rightResult = (blhs + brhs);
        			break;
        		case Op.Minus:
        			leftResult = lhs - rhs;
        			rightResult = (blhs - brhs);
        			break;
        		case Op.Mult:
        			leftResult = lhs * rhs;
        			rightResult = (blhs * brhs);
        			break;
        		// When rhs is 0 the long division throws before the BigInteger one runs. That
        		// leaves rightResult at 0 and leftResult at the 0 that Mult just produced
        		// (anything times 0), so the final comparison still passes.
        		case Op.Div:
        			try
        			{
        				leftResult = lhs / rhs;
        				rightResult = (blhs / brhs);
        			}
        			catch (DivideByZeroException did)
        			{
        				if (brhs != 0 || rhs != 0)
        					Assert.Fail("A DivideByZeroException occurred even though neither number was 0.");
        				// continue on, because both performed an div-by-0
        			}
        			break;
        		case Op.Mod:
        			// Only non-negative divisors are compared; for a negative rhs both results are
        			// set to 0, so a remainder with a negative divisor is never checked. A zero
        			// divisor behaves as in Div, with leftResult still 0 from the failed division.
        			if (rhs >= 0)
        			{
        				try
        				{
        					leftResult = lhs % rhs;
        					rightResult = (blhs % brhs);
        				}
        				catch (DivideByZeroException did)
        				{
        					if (brhs != 0 || rhs != 0)
        						Assert.Fail("A DivideByZeroException occurred even though neither number was 0.");
        					// continue on, because both performed an div-by-0
        				}
        			}
        			else
        			{
        				rightResult = BigInteger.Zero;
        				leftResult = 0;
        			}

        			break;
        		case Op.PlusEquals:
        			leftResult = lhs;
        			leftResult += rhs;
        			
        			
        			rightResult = blhs;
        			rightResult += brhs;
        			break;
        		case Op.MinusEquals:
        			leftResult = lhs;
        			leftResult -= rhs;
        			
        			rightResult = blhs;
        			rightResult -= brhs;
        			break;
        		case Op.MultEquals:
        			leftResult = lhs;
        			leftResult *= rhs;
        			
        			rightResult = blhs;
        			rightResult *= brhs;
        			break;
        		// The two sides use separate try blocks, and each is seeded before it divides.
        		// With rhs 0, both throws leave the seeds in place: leftResult holds lhs and
        		// rightResult holds blhs, and the comparison checks that they agree.
        		case Op.DivEquals:
        			leftResult = lhs;
        			try {
        				leftResult /= rhs;
        			}
        			catch (DivideByZeroException)
        			{
        				if (brhs != 0 || rhs != 0)
        					Assert.Fail("A DivideByZeroException occurred even though neither number was 0.");
        			}
        			
        		    try
        			{
        			    rightResult = blhs;
        				rightResult /= brhs;
        			}
        			catch (DivideByZeroException did)
        			{
        				if (brhs != 0 || rhs != 0)
        					Assert.Fail("A DivideByZeroException occurred even though neither number was 0.");
        			}
        			break;
        		case Op.ModEquals:
        			// Runs only for a positive rhs, so zero and negative divisors both take the
        			// else branch, which sets both results to 0.
        			if (rhs > 0)
        			{	
        				try // This one goes first, because it should throw the exception first, so that the ordering for exception checking isn't reversed (see below) 
        				{
        				    rightResult = blhs;
        					rightResult %= brhs;
        				}
        				catch (DivideByZeroException did)
        				{
        					if (brhs != 0 || rhs != 0)
        						throw did;
        					// continue on, because both performed an div-by-0
        				}
        				
        				leftResult = lhs;
        				
        				try
        				{
        					leftResult %= rhs;
        					
        				}
        				catch (DivideByZeroException did)
        				{
        					if (brhs != 0 || rhs != 0)
        						Assert.Fail("A DivideByZeroException occurred even though neither number was 0.");
        					// continue on, because both performed an div-by-0
        				}
        			}
        			else
        			{
        				rightResult = BigInteger.Zero;
        				leftResult = 0;
        			}
        			break;
        		case Op.Negate:
        			leftResult = -lhs;
        			rightResult = -blhs;
        			break;
        		// Comparisons store 1 for true and 0 for false on both sides. For >=, <= and !=
        		// the long side is written as the opposite of <, > and ==, so each BigInteger
        		// operator is checked against the complementary long comparison.
        		case Op.Greater:
        			leftResult = (lhs > rhs ? 1 : 0);
        			rightResult = (blhs > brhs ? 1 : 0);
        			break;
        		case Op.GreaterOrEqual:
        			leftResult = (lhs < rhs ? 0 : 1);
        			rightResult = (blhs >= brhs ? 1 : 0);
        			break;
        		case Op.Less:
        			leftResult = (lhs < rhs ? 1 : 0);
        			rightResult = (blhs < brhs ? 1 : 0);
        			break;
        		case Op.LessOrEqual:
        			leftResult = (lhs > rhs ? 0 : 1);
        			rightResult = (blhs <= brhs ? 1 : 0);
        			break;
        		case Op.Equal:
        			leftResult = (lhs == rhs ? 1 : 0);
        			rightResult = (blhs == brhs ? 1 : 0);
        			break;
        		case Op.NotEqual:
        			leftResult = (lhs == rhs ? 0 : 1);
        			rightResult = (blhs != brhs ? 1 : 0);
        			break;
        		// Both results are fixed at 1, so this pass can only fail through the asserts
        		// inside PackTest.
        		case Op.Pack:
        		    PackTest(blhs);
        		    PackTest(brhs);
        		    leftResult = 1;
        		    rightResult = BigInteger.One;
        		    
        		    break;
        		}
                
        		// Operands fit in 64 bits, so sums and differences need at most 65 bits and
        		// products at most 128; a length of 256 or more fails the test.
        		Assert.IsTrue(rightResult.BitLength < 256, "The bit length is " + rightResult.BitLength + ", which is too big.");
        		
        		
        		// The BigInteger result is brought back to a long through ToLong so that one
        		// equality check covers every op. The two messages show the operands, the op name
        		// and each side's result.
        		long longRight = rightResult.ToLong();
        		string leftmsg = "BigInteger: " + blhs + " " + op + " " + brhs + " = " + rightResult;
        		string rightmsg = "Long: " + lhs + " " + op + " " + rhs + " = " + leftResult;
                Assert.IsTrue(leftResult == longRight, leftmsg + " does not match " + rightmsg);
            }  
        }
        
        [Test]
        public void TestLotsOfNumbers()
        {
            Random rand = new Random();
            
            // Runs between 100 and 1099 random pairs: Next(MAXTESTS) yields 0 to 999, and MINTESTS
            // is added to that.
            int numTests =  (rand.Next(MAXTESTS) + MINTESTS);
            
            
            for(int i = 0; i < numTests; i++)
            {
                // Seeds come from the clock in milliseconds, so iterations within the same
                // millisecond repeat the same pair.
                int seed = GetSeed();
                PerformOps(seed);
            }
        }
        
        static int MAXTESTS = 1000;
        static int MINTESTS = 100;
        
        
        
        
        /// <summary>
        /// With even odds, returns either a value from a single Next, in 0 to int.MaxValue - 1, or
        /// a 64-bit value built from two draws. In both branches a 1-in-4 draw negates it. For
        /// example, draws of 1 and 2 in the wide branch give (1 &lt;&lt; 32) | 2 = 4294967298.
        /// </summary>
        private long RandomLong(int seed)
        {
            Random rand = new Random(seed);
            long result;
            if (rand.Next(0, 2) == 0) // We won't always use 64-bit long integers, 
                                      // sometimes we'll use simpler longs.
            {
                int val = rand.Next();
                if (rand.Next(0, 4) == 3) // Sometimes negatives
                {
                    val *= -1;
                }
                result = val;
            }
            else
            {
                result = rand.Next(); // Rand gives us an int only, in range [0,int.MaxValue]
                result <<= 32; 
                result |= (uint) rand.Next();  // and we need an uint to prevent sign-extension
                                                      // before ORing
                if (rand.Next(0, 4) == 3) // Sometimes negatives
                {
                    result *= -1;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Subtracts a fixed tick offset from the current time and divides by 10000, turning
        /// 100-nanosecond ticks into milliseconds. The cast to int keeps only the low 32 bits, so
        /// the seed can be negative.
        /// </summary>
        private int GetSeed()
        {
            // Take us back to 0-time, then divide by 10000 to get it within our prescribed range.
            return (int) ((DateTime.Now.Ticks - 621355968000000000L)/10000);
        }
	}
}
