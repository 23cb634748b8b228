/*
 * Turns the text of a StringReader into the characters a tokenizer consumes, with the line and
 * column of each one. ReadCharInternal takes raw characters from the 4096-char nextCharBuf, which
 * FillBuff refills. ReadChar copies each character into the circular buffer at bufpos and, through
 * UpdateLineColumn, records its position in bufline and bufcolumn. BeginToken marks tokenBegin,
 * and Backup pushes characters back so later reads replay them from buffer. GetImage and GetSuffix
 * read the text between tokenBegin and bufpos. When the reader runs dry, FillBuff throws
 * SelectorStreamEOFException rather than returning an end marker.
 */
using System;
using System.IO;
using IBM.XMS.Util;

namespace IBM.XMS.Match.Selector.Impl
{
    sealed class IBMUnicodeCharStream : ICharStream
    {
        public const bool staticFlag = false;

        /// <summary>
        /// Index of the last character placed in buffer; -1 means none yet, so the first ReadChar
        /// stores at 0.
        /// </summary>
        public int bufpos = -1;

        internal int bufsize;
        /// <summary>
        /// Index at which ReadChar must call AdjustBuffSize before storing. It is bufsize until the
        /// buffer wraps, and after that a limit that keeps writes off the live token.
        /// </summary>
        internal int available;

        /// <summary>
        /// First character of the current token; the token runs from here to bufpos and may wrap
        /// past the buffer end.
        /// </summary>
        internal int tokenBegin;

        /// <summary>
        /// Line and column of each buffer slot, kept parallel to buffer and resized with it.
        /// </summary>
        private int[] bufline;
        private int[] bufcolumn;

        private int column;
        private int line = 1;

        private StringReader inputStream;

        /// <summary>
        /// Index of the last raw char handed out from nextCharBuf; maxNextCharInd is one past the
        /// last filled slot, and ReadCharInternal refills when this index reaches it.
        /// </summary>
        private int nextCharInd = -1;

        private bool streamClosed;
        private bool prevCharIsCR;
        private bool prevCharIsLF;
        private char[] nextCharBuf;
        private char[] buffer;
        private int maxNextCharInd;
        /// <summary>
        /// Number of characters pushed back by Backup that ReadChar and BeginToken replay from
        /// buffer before reading new input.
        /// </summary>
        private int inBuf;

        public IBMUnicodeCharStream(StringReader dstream, int startline, int startcolumn, int buffersize)
        {
            inputStream = dstream;
            streamClosed = false;
            line = startline;
            // One less than the start, because UpdateLineColumn increments the column before
            // recording it, so the first character gets startcolumn.
            column = startcolumn - 1;
            available = bufsize = buffersize;
            buffer = new char[buffersize];
            bufline = new int[buffersize];
            bufcolumn = new int[buffersize];
            nextCharBuf = new char[4096];
        }
        public IBMUnicodeCharStream(StringReader dstream, int startline, int startcolumn)
            : this(dstream, startline, startcolumn, 4096)
        {
        }
        /// <summary>
        /// End positions read the slot at bufpos and begin positions read the slot at tokenBegin,
        /// so at least one character must have been read first.
        /// </summary>
        public int EndColumn
        {
            get { return bufcolumn[bufpos]; }
        }
        public int EndLine
        {
            get { return bufline[bufpos]; }
        }
        public int BeginColumn
        {
            get { return bufcolumn[tokenBegin]; }
        }
        public int BeginLine
        {
            get { return bufline[tokenBegin]; }
        }

        /// <summary>
        /// Grows the three parallel arrays by 2048 and moves the current token to index 0. With
        /// wrapAround, the part from tokenBegin to the end is copied first and then the wrapped
        /// part 0..bufpos-1. For example, bufsize 4096, tokenBegin 3000 and bufpos 3000 give 1096
        /// plus 3000 chars and bufpos 4096 in 6144 slots. Without wrapAround only
        /// tokenBegin..bufsize-1 is kept, and bufpos drops by tokenBegin.
        /// </summary>
        private void ExpandBuff(bool wrapAround)
        {
            char[] newbuffer = new char[bufsize + 2048];
            int[] newbufline = new int[bufsize + 2048];
            int[] newbufcolumn = new int[bufsize + 2048];

            try
            {
                if (wrapAround)
                {

                    Array.Copy(buffer, tokenBegin, newbuffer, 0, bufsize - tokenBegin);
                    Array.Copy(buffer, 0, newbuffer, bufsize - tokenBegin, bufpos);
                    buffer = newbuffer;

                    Array.Copy(bufline, tokenBegin, newbufline, 0, bufsize - tokenBegin);
                    Array.Copy(bufline, 0, newbufline, bufsize - tokenBegin, bufpos);
                    bufline = newbufline;

                    Array.Copy(bufcolumn, tokenBegin, newbufcolumn, 0, bufsize - tokenBegin);
                    Array.Copy(bufcolumn, 0, newbufcolumn, bufsize - tokenBegin, bufpos);
                    bufcolumn = newbufcolumn;

                    bufpos += (bufsize - tokenBegin);
                }
                else
                {

                    Array.Copy(buffer, tokenBegin, newbuffer, 0, bufsize - tokenBegin);
                    buffer = newbuffer;

                    Array.Copy(bufline, tokenBegin, newbufline, 0, bufsize - tokenBegin);
                    bufline = newbufline;

                    Array.Copy(bufcolumn, tokenBegin, newbufcolumn, 0, bufsize - tokenBegin);
                    bufcolumn = newbufcolumn;

                    bufpos -= tokenBegin;
                }
            }
            catch (Exception t)
            {
                // A copy failure is reported through FFDCFilter and rethrown as Error carrying
                // only the message.
                FFDCFilter.ProcessException(t, "IBM.XMS.Match.Selector.Impl.IBMUnicodeCharStream.ExpandBuffer", "XMS_MATCH_4", this);
                throw new Error(t.Message);
            }

            // Only reached after a successful copy; the new size becomes both bufsize and
            // available, and the token now begins at 0.
            available = (bufsize += 2048);
            tokenBegin = 0;
        }

        //
        // fill a buffer to be read
        private void FillBuff()
        {
            // Once the raw buffer is filled to its end and fully consumed, reading restarts at its
            // front.
            if (maxNextCharInd == 4096)
            {
                maxNextCharInd = nextCharInd = 0;
            }

            int i;
            try{
                if (!streamClosed)
                {
                    // Reads as many chars as fit after maxNextCharInd; a count of zero or less
                    // closes the reader and marks the stream closed.
                    if ((i = inputStream.Read(nextCharBuf, maxNextCharInd, 4096 - maxNextCharInd)) <= 0)
                    {   
                        inputStream.Close();
                        streamClosed = true;
                    }
                    else
                    {
                        maxNextCharInd += i;
                    }
                }
            }
            catch (IOException e)
            {
                TidyUpBuff();
                throw e;
            }

            // if no more characters can be read, terminate the selector
            if (streamClosed)
            {
                // Also reached on every later call after the reader has closed, since streamClosed
                // skips the read; TidyUpBuff first takes back the slot ReadChar claimed.
                TidyUpBuff();
                throw new SelectorStreamEOFException();
            }

        }

        private char ReadCharInternal()
        {
            // After this, the slot is valid or FillBuff has thrown.
            if (++nextCharInd >= maxNextCharInd)
                FillBuff();
            return nextCharBuf[nextCharInd];
        }

        //
        public char BeginToken()
        {
            // Pushed-back characters are replayed first, and tokenBegin is set to the advanced
            // bufpos, which wraps from bufsize-1 to 0. With none pending, the buffer restarts at
            // index 0 and the character comes from ReadChar.
            char returnValue;
            // pushed back chars before new read available
            if (inBuf > 0)
            {
                inBuf--;
                returnValue = buffer[tokenBegin = ((bufpos == bufsize - 1) ? (bufpos = 0) : ++bufpos)];
            }
            else
            {
                tokenBegin = 0;
                bufpos = -1;
                returnValue = ReadChar();
            }
            return returnValue;
        }

        //
        private void AdjustBuffSize()
        {
            // Called when bufpos reaches available. At the physical end, if more than 2048 slots
            // lie before tokenBegin, writing wraps to 0 and may run up to tokenBegin; otherwise
            // the arrays grow. For example, with bufsize 4096, tokenBegin 3000 wraps, while
            // tokenBegin 100 grows the arrays to 6144.
            if (available == bufsize)
            {
                if (tokenBegin > 2048)
                {
                    bufpos = 0;
                    available = tokenBegin;
                }
                else
                {
                    ExpandBuff(false);
                }
            }
            else if (available > tokenBegin)
            {
                // After a wrap, a token starting before this limit lies wholly behind bufpos, so
                // the slots up to the physical end are free.
                available = bufsize;
            }
            else if ((tokenBegin - available) < 2048)
            {
                // Fewer than 2048 slots lie between the write limit and the token start, so the
                // arrays grow and the token is unwrapped.
                ExpandBuff(true);
            }
            else
            {
                // At least 2048 free slots remain before tokenBegin, so writing continues up to
                // it.
                available = tokenBegin;
            }
        }

        //
        private void UpdateLineColumn(char c)
        {
            // A line break takes effect on the character after it. A pending LF moves to the next
            // line at column 1, and so does a pending CR unless c is LF; in that case the move
            // waits one more character, so CR LF counts as one break.
            column++;

            if (prevCharIsLF)
            {
                prevCharIsLF = false;
                // Adds one to line and resets column to 1 in one expression.
                line += (column = 1);
            }
            else if (prevCharIsCR)
            {
                prevCharIsCR = false;
                if (c == '\n')
                {
                    prevCharIsLF = true;
                }
                else
                    line += (column = 1);
            }

            switch (c)
            {
                case '\r':
                    prevCharIsCR = true;
                    break;
                case '\n':
                    prevCharIsLF = true;
                    break;
                case '\t':
                    // Moves to the next multiple of 8: a tab arriving at column 1 or 5 lands on 8,
                    // and one at 9 lands on 16.
                    column--;
                    column += (8 - (column & 7));
                    break;
                default:
                    break;
            }

            bufline[bufpos] = line;
            bufcolumn[bufpos] = column;
        }

        /// <summary>Read a character. </summary>
        public char ReadChar()
        {

            // Replayed characters keep their stored positions; only new input goes through
            // AdjustBuffSize and UpdateLineColumn.
            if (inBuf > 0)
            {
                --inBuf;
                return buffer[(bufpos == bufsize - 1) ? (bufpos = 0) : ++bufpos];
            }

            if (++bufpos == available)
                AdjustBuffSize();

            char c;

            // UpdateLineColumn writes into the slot at bufpos, so it must follow any relocation
            // done by AdjustBuffSize.
            UpdateLineColumn(c = ReadCharInternal());

            return this.buffer[bufpos] = c;
        }

        /// <summary>Backup a number of characters. </summary> 
        public void Backup(int amount)
        {
            // Wraps below 0 to the buffer end; for example, bufpos 1 backed up by 3 in 4096 slots
            // gives 4094. The amount must not exceed the characters still held in buffer.
            inBuf += amount;
            if ((bufpos -= amount) < 0)
                bufpos += bufsize;
        }

        public void ReInit(StringReader dstream, int startline, int startcolumn, int buffersize)
        {
            inputStream = dstream;
            streamClosed = false;
            line = startline;
            column = startcolumn - 1;

            // Arrays are reused when the size matches and rebuilt after Done or for a new size;
            // then line, flags, indices and the pending count are reset.
            if (buffer == null || buffersize != buffer.Length)
            {
                available = bufsize = buffersize;
                buffer = new char[buffersize];
                bufline = new int[buffersize];
                bufcolumn = new int[buffersize];
                nextCharBuf = new char[4096];
            }
            prevCharIsLF = prevCharIsCR = false;
            tokenBegin = inBuf = maxNextCharInd = 0;
            nextCharInd = (bufpos = -1);
        }
        public void ReInit(StringReader dstream, int startline, int startcolumn)
        {
            ReInit(dstream, startline, startcolumn, 4096);
        }

        /// <summary>Get token literal value.</summary> 
        public String GetImage()
        {
            // When bufpos is below tokenBegin the token has wrapped, so the tail from tokenBegin
            // to the end is joined to the head 0..bufpos.
            if (bufpos >= tokenBegin)
                return new String(buffer, tokenBegin, bufpos - tokenBegin + 1);
            else
                return new String(buffer, tokenBegin, bufsize - tokenBegin) + new String(buffer, 0, bufpos + 1);
        }

        /// <summary>Get the suffix. </summary>
        public char[] GetSuffix(int len)
        {
            // Returns the last len characters ending at bufpos, taking the rest from the buffer
            // end when needed; for example, bufpos 2 and len 5 take the last 2 slots, then slots
            // 0..2.
            char[] ret = new char[len];

            if ((bufpos + 1) >= len)
                Array.Copy(buffer, bufpos - len + 1, ret, 0, len);
            else
            {
                Array.Copy(buffer, bufsize - (len - bufpos - 1), ret, 0, len - bufpos - 1);
                Array.Copy(buffer, 0, ret, len - bufpos - 1, bufpos + 1);
            }

            return ret;
        }

        /// <summary>Free resources.  </summary>
        public void Done()
        {
            // After this, reading needs ReInit, which rebuilds the arrays because buffer is null.
            nextCharBuf = null;
            buffer = null;
            bufline = null;
            bufcolumn = null;
        }

        /// <summary>Method to adjust line and column numbers for the start of a token.<BR>
        /// </summary>
        public void AdjustBeginLineColumn(int newLine, int newCol)
        {
            // Renumbers the token and any pushed-back characters so they start at newLine and
            // newCol. Characters on the token's first original line keep their column spacing
            // relative to newCol. Each later original line gets the next line number but keeps its
            // columns. The last rewritten slot then becomes the current line and column.
            int start = tokenBegin;
            int len;

            if (bufpos >= tokenBegin)
            {
                // Counts the token plus pending pushed-back characters; the wrapped form adds the
                // part past the buffer end.
                len = bufpos - tokenBegin + inBuf + 1;
            }
            else
            {
                len = bufsize - tokenBegin + bufpos + 1 + inBuf;
            }

            int i = 0, j = 0, k = 0;
            int nextColDiff = 0, columnDiff = 0;

            while (i < len && bufline[j = start % bufsize] == bufline[k = ++start % bufsize])
            {
                bufline[j] = newLine;
                nextColDiff = columnDiff + bufcolumn[k] - bufcolumn[j];
                bufcolumn[j] = newCol + columnDiff;
                columnDiff = nextColDiff;
                i++;
            }

            if (i < len)
            {
                bufline[j] = newLine++;
                bufcolumn[j] = newCol + columnDiff;

                while (i++ < len)
                {
                    int bufline_j;
                    if ((bufline_j = bufline[j = start % bufsize]) != bufline[++start % bufsize])
                        bufline[j] = newLine++;
                    else
                        bufline[j] = newLine;
                }
            }

            line = bufline[j];
            column = bufcolumn[j];
        }

        private void TidyUpBuff()
        {
            // Runs before an input failure is thrown. It steps bufpos back off the slot ReadChar
            // advanced to, with Backup(0) only wrapping a negative result; at bufpos 0 it instead
            // stamps the current line and column into that slot.
            if (bufpos != 0)
            {
                bufpos--;
                Backup(0);
            }
            else
            {
                bufline[bufpos] = line;
                bufcolumn[bufpos] = column;
            }
        }
    }
}
