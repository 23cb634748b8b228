/*
 * Static helpers for the WebSphere MQ messaging layer. They pad fixed-width MQ fields, convert
 * between hex and bytes, and write strings and integers into byte buffers under a given CCSID and
 * integer encoding. They also wrap a runnable in a named WmqThread, and a nested class gives
 * Java-style string tokenizing. The two listMatchingQueues methods form one path: the outer
 * creates a temporary reply queue, the inner sends a PCF inquire-queue-names command and reads the
 * answer there, and the outer then deletes the reply queue. Queue listing returns null on failure,
 * while the hex converters throw exceptions built by XMSErrUtil.
 */
using System.Text;
using System;
using IBM.XMS.Util;
using IBM.WMQ;
using IBM.WMQ.PCF;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.WMQ
{
	/// <summary>
	/// Static helper methods used by the WebSphere MQ messaging classes.
	/// </summary>
    internal sealed partial class WMQXMSUtil
    {
		
		 private static readonly TraceComponent tc =
            Tr.Register(typeof (WMQXMSUtil),  "WMQClient",	
						"IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// At 100 nanoseconds per .NET tick, 6,000,000,000 ticks is 600 seconds, that is ten
		/// minutes.
		/// </summary>
		internal const long tenMinutesInTicks = 6000000000L;

		/// <summary>
		/// Forty-eight spaces; PadString appends slices of this, at most 48 characters per step.
		/// </summary>
		private const string BLANK48 =  "                                                ";

        /*
         * CreateThread
         *
         * Creates a new WmqThread object, which spawn a new thread initialized to the input runnable paramater.
         *
         * Input Parameters :
         * 	r 	: IThreadRunnable instance referencing a class that has implements IThreadRunnable and has overidden
         *				the Run() method.
         *	name	: string
         *	daemon	: bool, indicating whether thread a is daemon thread.
         *
         * Returns :A new WmqThread object.
         */
        public static WmqThread CreateThread(IThreadRunnable r, string name, bool daemon)
		{
			if(tc.EntryEnabled) Tr.Entry(tc,"CreateThread()");
			WmqThread	result = null;

			
			try
			{
								
				System.Threading.ThreadStart run = new System.Threading.ThreadStart(r.Run);
                result = new WmqThread(run,name);
				return(result);
                
			}
            catch (System.Security.SecurityException ex)
			{
				// Add a Debugger string if trace is on and in debug level
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc,"CreateThread()");
					Tr.Exception(tc, ex);
				}	
		
				// Only a SecurityException from building the thread is caught; it is traced at
				// debug level and passed on to the caller.
				throw ex;
			}
			finally
			{
				if (tc.EntryEnabled){ Tr.Exit(tc,"CreateThread()");}
			}
		}		

		/// <summary>
		/// Opens the default model queue for exclusive input to create a temporary dynamic queue,
		/// named from the given prefix, that receives the command server's reply. It then delegates
		/// to the overload below. Any failure, including opening or closing that queue, is traced
		/// and yields null.
		/// </summary>
		public static string[] listMatchingQueues(MQQueueManager qm, string filter)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "listMatchingQueues(qm, filter)");
			// mimic the behaviour of ConnectionFactory.createQueueNameList();
			string[] result = null;
			try
			{
				MQQueue replyQ = qm.AccessQueue("SYSTEM.DEFAULT.MODEL.QUEUE", MQC.MQOO_INPUT_EXCLUSIVE + MQC.MQOO_FAIL_IF_QUIESCING, null, "JMS.UTILS.TEMP.*", null);
				result = listMatchingQueues(qm, replyQ, filter);
				// The delete-purge option removes the temporary queue and anything left on it; it
				// has to be set before Close to apply.
				replyQ.CloseOptions = MQC.MQCO_DELETE_PURGE; 	// Delete replyQ after closing
				replyQ.Close();
				return result;
			}
			catch (Exception mqe)
			{
				if (tc.DebugEnabled){ 
					Tr.Debug(tc, "listMatchingQueues(qm, filter) : Exception caught. Returning null.");
					Tr.Exception(tc, mqe);
				}																  
				return null;
			}	
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "listMatchingQueues(qm, filter)");	
			}
		}

		/// <summary>
		/// Puts an Inquire Queue Names PCF command for local queues matching filter on the admin
		/// command queue, then waits on replyQ. Returns the reply's name list, or null on timeout,
		/// on any error, or when the reply does not hold exactly one parameter.
		/// </summary>
		public static string[] listMatchingQueues(MQQueueManager qm, MQQueue replyQ, string filter)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "listMatchingQueues(qm, replyQ, filter)");
			string[] result = null;
			try
			{
				MQQueue commandQ = qm.AccessQueue("SYSTEM.ADMIN.COMMAND.QUEUE", MQC.MQOO_OUTPUT + 
																				MQC.MQOO_FAIL_IF_QUIESCING);
				IBM.WMQ.PCF.PCFMessage pcfMessage = new IBM.WMQ.PCF.PCFMessage(CMQCFC.MQCMD_INQUIRE_Q_NAMES);
				pcfMessage.AddParameter(MQC.MQCA_Q_NAME,filter);
				pcfMessage.AddParameter(MQC.MQIA_Q_TYPE,MQC.MQQT_LOCAL);

				MQMessage requestMessage = new MQMessage();
				requestMessage.ReplyToQueueName = replyQ.Name;
				// MQ expiry is in tenths of a second, so an unprocessed request expires after 500
				// seconds.
				requestMessage.Expiry = 5000;
				pcfMessage.Write(requestMessage);
	
				commandQ.Put(requestMessage, new MQPutMessageOptions());
				commandQ.Close();
				if (tc.DebugEnabled) Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Message put to commandQueue");
	
				
				MQGetMessageOptions gmo = new MQGetMessageOptions(); 
  				gmo.Options = MQC.MQGMO_WAIT + MQC.MQGMO_FAIL_IF_QUIESCING;
                // WaitInterval is in milliseconds, so the get gives up after 5 seconds; the
                // timeout surfaces as an MQException and the method returns null.
                gmo.WaitInterval = 5000;
				// The request object is reused for the get. The command server uses the request's
				// message id as the reply's correlation id, so copying it into CorrelationId and
				// clearing MessageId matches only this reply.
				requestMessage.CorrelationId = requestMessage.MessageId;
                requestMessage.MessageId = MQC.MQMI_NONE;
				replyQ.Get(requestMessage, gmo);
				if (tc.DebugEnabled) Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Message read from replyQ");

				if (requestMessage != null)
				{
					IBM.WMQ.PCF.PCFMessage pcfResp = new IBM.WMQ.PCF.PCFMessage(requestMessage);
					if (pcfResp.GetParameterCount() == 1)
						result = pcfResp.GetStringListParameterValue(CMQCFC.MQCACF_Q_NAMES);
				}
			
				return result;
			}
			catch (MQException mqe)
			{
				if (tc.DebugEnabled){ 
					Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : MQException caught. Returning null.");
					Tr.Exception(tc, mqe);
				}																  
				return null;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled){ 
					Tr.Debug(tc, "listMatchingQueues(qm, replyQ, filter) : Exception caught. Returning null.");
					Tr.Exception(tc, e);
				}																  
				return null;
			}	
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "listMatchingQueues(qm, replyQ, filter)");	
			}
		}


		/// <summary>
		/// Returns str cut or blank-padded to exactly len characters, with null treated as empty.
		/// When len is zero or negative the input, even null, comes back unchanged. Example: "abc"
		/// with len 5 gives "abc  ", and "abcdef" with len 4 gives "abcd".
		/// </summary>
		internal static String PadString(String str, int len)
    {
        if(len > 0)
        {
            if(str == null)
                str = "";
            int i = str.Length;
            if(i > len)
                str = str.Substring(0,len);
            else
            if(i < len)
            {
                // Each pass adds up to 48 blanks and recomputes the shortfall; for an empty string
                // and len 100 the passes add 48, 48 and 4.
                for(int j = len - i; j > 0; j = len - str.Length)
                {
                    str = str + WMQXMSUtil.BLANK48.Substring(0, (j < 48 ? j : 48));
                }

            }
        }
        return str;
    }
		
		
		 /// <summary>
		 /// Decodes pairs of hex digits in either case, so "0A1b" gives {0x0A, 0x1B}. Null returns
		 /// null and an empty string gives an empty array. An odd length throws an
		 /// IllegalStateException from XMSErrUtil, and a non-hex pair makes Convert.ToByte throw
		 /// FormatException.
		 /// </summary>
		 internal static byte[] hexToBytes(string hex)
    {
        byte[] result = null;
        if(hex != null)
        {
            int len = hex.Length;
            if(len % 2 != 0)
            {
                Exception e = XMSErrUtil.NewException(typeof(IllegalStateException), "MSG_CANNOT_BE_READ_CWSMQ0125", new object[0], null, null);
                throw e;
            }
            len = len >> 1;
            result = new byte[len];
            int ptr = 0;
            for(int i = 0; i < len; i++)
            {
                string substr = hex.Substring(ptr, 2);
                result[i] = Convert.ToByte(substr, 16);
                ptr += 2;
            }

        }
        return result;
    }

		/// <summary>
		/// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". Null returns
		/// null and an empty array returns an empty string.
		/// </summary>
		internal static String BytesToHex(byte[] id)
    {
        if(id == null)
            return null;
        int length = id.Length;
        StringBuilder sb = new StringBuilder();
        for(int i = 0; i < length; i++)
        {
            int b = id[i];
            if(b < 0)
                b += 256;
            // Convert.ToString gives one digit below 16, so the leading '0' keeps each byte two
            // characters wide.
            if(b < 16)
                sb.Append('0');
            sb.Append(Convert.ToString(b, 16).ToUpper());
        }

        return sb.ToString();
    }
		
		
		
		

		  /// <summary>
		  /// Decodes the hex digits from index start onward, so "xx0AFF" with start 2 gives {0x0A,
		  /// 0xFF}. Nothing left after start gives an empty array. A start past the end or an odd
		  /// remaining count throws XMSException, and a bad pair is rethrown as XMSException
		  /// carrying the whole input.
		  /// </summary>
		  internal static byte[] HexToBin(String hex, int start) 
    {
        byte[] bin;
      

        int olen = hex.Length - start;
        if(olen == 0)
        {
            return new byte[0];
        }
        if(olen < 0 || olen % 2 != 0)
        {
            throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_HEX_STRING_CWSMQ0250", new object[]
            {
                hex
            }, null, null, tc, null);
        }
        olen >>= 1;
        bin = new byte[olen];
        try
        {
            for(int i = 0; i < olen; i++)
            {
                String v = hex.Substring(2 * i + start, 2);
                bin[i] = Convert.ToByte(v, 16);
            }

        }
        catch(Exception ex)
        {
            throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_HEX_CONVERT_CWSMQ0251", new object[]
            {
                hex
            }, null, null, tc, null);
        }
        return bin;

    }


		// insert the characters of string "src" into the destination array "dst" of length "dstLen".
    //If length of the string is smaller than "dstLen", all the destination elements after the last character
    //of the string will be initialized to blank chars. The first character of "src" will be inserted
    // into position "offset" of array "dst".
    //
    //Input parameters:
    // dstLen  - total length of "dst" array, the number of bytes to be inserted into "dst".
    //
    // dst  - Array where source data will be copied into.
    //
    // offset - the starting location to insert the data in destination obj
    //
    // ccsid -  the CCSID that selects the encoding of the destination bytes
    internal static void InsertStrIntoByteArray(string  src, int  dstLen, byte[] dst, long offset, int  ccsid,  int enc) 
    {
          try 
          {

         // convert the string into the encoding defined by the targeted CCSID
			System.Text.Encoding encoder = WmqCcsid.GetDotnetEncoding(ccsid);
			
			// A CCSID with no .NET encoding mapping falls back to UTF-8 instead of failing.
			if(encoder == null)
	             encoder = System.Text.Encoding.UTF8;

	         int byteLength = 0;
	         if( src != null ) 
             {
	            byte[] temp = encoder.GetBytes(src);
				        
	            // The encoded bytes are copied in full at offset; dstLen governs only the padding
	            // below, so dst needs room for the whole encoding.
	            Array.Copy(temp, 0, dst,offset,temp.Length);
		        byteLength = temp.Length;
             }
			else 
			{
				 byteLength = 0;
             }
             // Pads from the end of the text up to dstLen with the encoding's own first byte for a
             // space. For example, "AB" with dstLen 5 under UTF-8 gives 'A', 'B' and three 0x20
             // bytes, and a null src blanks the whole field.
             if( dstLen > byteLength )
             {
                   byte blankByte = encoder.GetBytes(" ")[0];
                   for(int i = byteLength; i < dstLen; i++) 
                   {
                       dst[offset+i] = blankByte;
                   }
             }
          }
         
		  catch (Exception ex) 
         {
               throw ex;
         }
  }

	
	/* insert an integer into an array */
    internal static void InsertIntIntoByteArray(int i, byte[] array, int off, int encoding)
    {
        // integer encoding: 0 undefined, 1 normal (big endian), 2 reversed (little endian)
        switch (encoding & MQC.MQENC_INTEGER_MASK)
        {
            // Only the integer bits of the encoding matter, and undefined is handled like normal.
            // For 0x01020304, normal writes 01 02 03 04 and reversed writes 04 03 02 01 at off to
            // off+3. Any other masked value leaves the array unchanged.
            case MQC.MQENC_INTEGER_UNDEFINED:
            case MQC.MQENC_INTEGER_NORMAL:
                {
                    array[off]        = (byte) ((i >> 24) & 255);
                    array[off + 1]    = (byte) ((i >> 16) & 255);
                    array[off + 2]    = (byte) ((i >> 8 ) & 255);
                    array[off + 3]    = (byte) ((i >> 0 ) & 255);
                    break;
                }

            case MQC.MQENC_INTEGER_REVERSED:
                {
                    array[off + 3]    = (byte) ((i >> 24) & 255);
                    array[off + 2]    = (byte) ((i >> 16) & 255);
                    array[off + 1]    = (byte) ((i >> 8 ) & 255);
                    array[off]        = (byte) ((i >> 0 ) & 255);
                    break;
                }
        }
    } 

	// convert an array of byte into a String ... could be expensive 
    internal static String IdToString(byte[] id)
    {
        if(id == null)
            return null;
        // Lowercase digits, unlike BytesToHex; {0x0A, 0xFF} yields "ID:0aff".
        char[] map = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 
            'b', 'c', 'd', 'e', 'f'};
        int len = id.Length;

        // Three characters for the prefix plus two per byte; byte i fills positions 2i+3 and 2i+4.
        char[] data = new char[3 + 2 * len];
        data[0] = 'I';
        data[1] = 'D';
        data[2] = ':';
		int sum = 0;  // used to check whether all bytes are NULLs
        for(int i = 0; i < len; i++)
        {
            // 0x to 0xff
            int b = id[i];
            if(b < 0)
                b += 256;
			
			sum += b;  
            data[2 * i + 3] = map[b / 16];
            data[2 * i + 4] = map[b % 16];
        }

		if (sum == 0)   // the byte array is either zero length or all bytes are zero.
		    return null;

        return new String(data);
    }

       /*
        use this method for compare string fields that can be both nulls or not-null
        IAPI will System.Object.Compare() but JMS will not.
    */
    internal static bool TwoStringsEqual(String a, String b)
    {
        try
        {
            // Null on either side, both null included, counts as unequal; otherwise the comparison
            // is ordinal.
            if(a == null || b == null)
                return false;
            return a.Equals(b);
        }
        catch(Exception)
        {
            return false;
        }
    }

        #region Tokenizer Class, A Java StringTokenizer Work-a-like
      
        /// <summary>
        /// Splits a character array at any character of the current delimiter set, Java
        /// StringTokenizer style. The read position advances with each token, and end of input is
        /// signalled by ArgumentOutOfRangeException, which HasMoreTokens and Count catch before
        /// restoring the position.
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

            /// <summary>
            /// The given delimiters replace the stored set for later calls too. With includeDelims
            /// set, a delimiter at the current position comes back alone, so "a,b" with "," yields
            /// "a", ",", "b".
            /// </summary>
            public string NextToken(string delimiters)
            {
                this.delimiters = delimiters;

                if (currentPos == chars.Length)
                    throw new System.ArgumentOutOfRangeException();

                if (System.Array.IndexOf<char>(delimiters.ToCharArray(),chars[currentPos]) != -1 && includeDelims)
					return ""+ chars[currentPos++];

                return NextToken(delimiters.ToCharArray());
            }

            private string NextToken(char[] delimiters)
            {
                string token = "";
                long pos = currentPos;

				// Skips leading delimiters. If only delimiters remain, it restores the position
				// and throws, so trailing delimiters never give an empty token. For "a,,b" with
				// ",", the second call skips both commas and returns "b".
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
			/// Reads a token only to probe, and the finally block restores the position, so no
			/// input is consumed.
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
                    // Counts by consuming tokens until end of input, then rewinds; with
                    // includeDelims, delimiters are counted as tokens.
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
			/// Each read of Current consumes a token while MoveNext only looks ahead, so reading
			/// Current once per MoveNext visits each token once.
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
