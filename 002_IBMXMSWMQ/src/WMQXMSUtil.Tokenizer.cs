using System;
using System.Collections.Generic;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
    internal sealed partial class WMQXMSUtil
    {
        #region Tokenizer Class, A Java StringTokenizer Work-a-like
      
        /// <summary>
        /// Splits a char array on a set of delimiters, and that set is remembered between calls.
        /// currentPos is the read cursor. Running out of tokens throws ArgumentOutOfRangeException,
        /// and HasMoreTokens and Count depend on that.
        /// </summary>
        internal sealed class Tokenizer : System.Collections.IEnumerator
        {
			 private static readonly TraceComponent tc =
            Tr.Register(typeof (Tokenizer), "WMQClient",	
						"IBM.XMS.NLS.CWSMQMessages");
			
            public string NextToken()
            {
                return NextToken(this.delimiters);
            }

            public string NextToken(string delimiters)
            {
                // New delimiters passed here replace the stored set for all later calls.
                this.delimiters = delimiters;

                if (currentPos == chars.Length)
                    throw new System.ArgumentOutOfRangeException();

                // With includeDelims on, a delimiter at the cursor is returned alone as a
                // one-character token.
                if (System.Array.IndexOf<char>(delimiters.ToCharArray(),chars[currentPos]) != -1 && includeDelims)
					return ""+ chars[currentPos++];

                return NextToken(delimiters.ToCharArray());
            }

            private string NextToken(char[] delimiters)
            {
                string token = "";
                long pos = currentPos;

				// Skips leading delimiters. If only delimiters remain, the cursor is restored
				// before throwing, so a failed read consumes nothing.
				while (System.Array.IndexOf<char>(delimiters, chars[currentPos]) != -1)
                {
                    if (++currentPos == chars.Length)
                    {
                        currentPos = pos;
                        throw new System.ArgumentOutOfRangeException();
                    }
                }
                 while (System.Array.IndexOf<char>(delimiters, chars[currentPos]) == -1)
                {
                    token += chars[currentPos];
                    if (++currentPos == chars.Length)
                        break;
                }
                
                return token;
            }
		#region IEnumerator Members

			/// <summary>
			/// Reads one token and restores the cursor in finally, so this check never advances.
			/// </summary>
			public bool HasMoreTokens()
            {
                long temp = currentPos;
                try
                {
                    NextToken();
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    return false;
                }
                finally
                {
                    currentPos = temp;
                }
                return true;
            }
            

			
			/// <summary>
			/// Gets the number of tokens remaining, used for java compatiblity
			/// </summary>
            public int Count
            {
                get
                {
                    // Counts by reading every remaining token, then rewinds to the saved cursor.
                    long pos = currentPos;
                    int length = 0;
                    try
                    {
                        while (true)
                        {
                            NextToken();
                            length++;
                        }
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        currentPos = pos;
                        return length;
                    }
                }
            }

			public Tokenizer(string source)
            {
                // source must not be null.
                chars = source.ToCharArray();
            }


            public Tokenizer(string source, string delimiters): this(source)
            {
                this.delimiters = delimiters;
            }

            public Tokenizer(string source, string delimiters, bool includeDelims): this(source, delimiters)
            {
                this.includeDelims = includeDelims;
            }

			
				
			#region IEnumerator Members

			/// <summary>
			/// Each read of Current consumes a token, so read it once per MoveNext.
			/// </summary>
			public object Current
			{
				get
				{
					return(NextToken());
				}
			}

			public bool MoveNext()
			{
				return(HasMoreTokens());
			}

			public void Reset()
			{
				
			}

			#endregion
			#endregion

			// Private Variables
			private string delimiters = " \t\n\r\f";
            private long currentPos = 0;
            private bool includeDelims = false;

            private char[] chars;
        }
		#endregion
    }
}
