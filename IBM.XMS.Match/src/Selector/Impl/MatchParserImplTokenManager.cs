/*
 * Splits a character stream into tokens for a match-selector parser and hands them out one at a
 * time through NextToken. Each token starts at ICharStream.BeginToken. jjMoveStringLiteralDfa0_0
 * through jjMoveStringLiteralDfa6_0 then follow fixed operators and case-insensitive keywords one
 * character at a time. Each of their paths ends in jjMoveNfa_0, which rescans the same text from
 * the token start with a set-of-states machine for kinds that have no fixed text. The two results
 * are reconciled by keeping the longer match, or the lower kind number on a tie, and characters
 * read past the match are backed up. The fields jjmatchedKind, jjmatchedPos and curChar carry the
 * match between these methods within a single NextToken call.
 */
using System;
using System.IO;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Only lexical state 0 exists (see lexStateNames and SwitchTo), so every method here serves
    /// that one state. All scan state lives in instance fields, so one instance runs one scan at a
    /// time.
    /// </summary>
    class MatchParserImplTokenManager : MatchParserImplConstants 
    {
        /// <summary>
        /// Every read, Backup and GetImage moves or reads the same position in this stream. The
        /// position must therefore sit at the end of the match before jjFillToken takes the image.
        /// </summary>
        private ICharStream inputStream;
        /// <summary>
        /// Holds the character most recently read. Every literal and set step overwrites it, and
        /// the error path in NextToken reports it as the offending character.
        /// </summary>
        protected internal char curChar;

        /// <summary>
        /// jjround and jjrounds start at zero. The first ++jjround makes it 1, which differs from
        /// every stamp, so no ReInitRounds is needed before the first scan.
        /// </summary>
        public MatchParserImplTokenManager(ICharStream stream)
        {
            inputStream = stream;
        }

        /// <summary>
        /// SwitchTo throws for any state other than 0, so this overload only accepts 0.
        /// </summary>
        public MatchParserImplTokenManager(ICharStream stream, int lexState)
            : this(stream)
        {
            SwitchTo(lexState);
        }

        /// <summary>
        /// Each pass of the loop starts a token at the current stream position. A match whose kind
        /// is in jjtoToken is returned, a match of any other kind loops on to the next token, and
        /// no match at all leaves the loop for the error path.
        /// </summary>
        public virtual Token NextToken
        {
            get
            {
                int matchedLength = 0;
                Token matchedToken;
                while (true)
                {
                    try
                    {
                        curChar = inputStream.BeginToken();
                    }
                    catch (System.IO.IOException)
                    {

                        // BeginToken failing means no character could start a token, so a kind 0
                        // token is returned, with its image and positions filled by jjFillToken.
                        jjmatchedKind = 0;
                        matchedToken = jjFillToken();
                        return matchedToken;
                    }

                    // int.MaxValue marks no match yet. The literal and set scanners lower it only
                    // when some kind accepts.
                    jjmatchedKind = int.MaxValue;
                    jjmatchedPos = 0;
                    // matchedLength counts the characters read from the token start. It can exceed
                    // the match when the scanners looked ahead.
                    matchedLength = jjMoveStringLiteralDfa0_0();
                    if (jjmatchedKind == int.MaxValue)
                    {
                        break;
                    }

                    // jjmatchedPos is the index of the match's last character, so jjmatchedPos + 1
                    // is the match length. For example, 4 characters read with jjmatchedPos 2
                    // gives Backup(1), so the next token starts right after the third character.
                    if (jjmatchedPos + 1 < matchedLength)
                    {
                        inputStream.Backup(matchedLength - jjmatchedPos - 1);
                    }

                    // Tests bit jjmatchedKind of jjtoToken: kind >> 6 picks the word (0 for every
                    // kind up to 38) and kind & 0x3f picks the bit. Kind 14 has its bit clear and
                    // is dropped, while kind 25 has it set and is returned.
                    if ((jjtoToken[jjmatchedKind >> 6] & (1L << (jjmatchedKind & 0x3f))) != 0L)
                    {
                        matchedToken = jjFillToken();
                        return matchedToken;
                    }
                }

                // Reached only when nothing matched. The error is placed at the end position of
                // what was read, adjusted below.
                int curLine = inputStream.EndLine;
                int curColumn = inputStream.EndColumn;
                string image = null;
                bool isEofToken = false;

                try
                {
                    // This is a probe read. If another character follows, Backup(1) undoes the
                    // probe; an IOException instead means the offending character was the last one
                    // in the input.
                    inputStream.ReadChar();
                    inputStream.Backup(1);
                }
                catch (System.IO.IOException)
                {
                    isEofToken = true;
                    // With the input exhausted, the position moves past the offending character: a
                    // newline or carriage return starts the next line at column 0, and anything
                    // else advances one column. Text is taken only when more than one character
                    // was read.
                    image = (matchedLength <= 1) ? "" : inputStream.GetImage();
                    if (curChar == '\n' || curChar == '\r')
                    {
                        curLine++;
                        curColumn = 0;
                    }
                    else
                    {
                        curColumn++;
                    }
                }

                // When input continues, the stream steps back one more character before taking the
                // image.
                if (!isEofToken)
                {
                    inputStream.Backup(1);
                    image = (matchedLength <= 1) ? "" : inputStream.GetImage();
                }

                // Reports whether input ended, the lexical state, the adjusted line and column,
                // the text read and the offending character.
                throw new TokenMgrError(isEofToken, curLexState, curLine, curColumn, image, curChar, 0);
            }
        }

        /// <summary>
        /// Handles the first character of each token; curChar is the character BeginToken returned.
        /// A single-character operator records its kind and still calls jjMoveNfa_0(0, 0), which
        /// keeps that kind at index 0 unless a longer match starts at the same place. A letter that
        /// can begin a keyword passes a bit set of the kinds it may still become, where bit k
        /// stands for kind k. For example, 0x180000 holds bits 19 and 20, and 0xc000000 holds bits
        /// 26 and 27.
        /// </summary>
        private int jjMoveStringLiteralDfa0_0()
        {
            switch (curChar)
            {
                case '\t':
                    jjmatchedKind = 15;
                    return jjMoveNfa_0(0, 0);

                case '\n':
                    jjmatchedKind = 16;
                    return jjMoveNfa_0(0, 0);

                case '\f':
                    jjmatchedKind = 18;
                    return jjMoveNfa_0(0, 0);

                case '\r':
                    jjmatchedKind = 17;
                    return jjMoveNfa_0(0, 0);

                case ' ':
                    jjmatchedKind = 14;
                    return jjMoveNfa_0(0, 0);

                case '(':
                    jjmatchedKind = 11;
                    return jjMoveNfa_0(0, 0);

                case ')':
                    jjmatchedKind = 12;
                    return jjMoveNfa_0(0, 0);

                case '*':
                    jjmatchedKind = 9;
                    return jjMoveNfa_0(0, 0);

                case '+':
                    jjmatchedKind = 7;
                    return jjMoveNfa_0(0, 0);

                case ',':
                    jjmatchedKind = 13;
                    return jjMoveNfa_0(0, 0);

                case '-':
                    jjmatchedKind = 8;
                    return jjMoveNfa_0(0, 0);

                case '/':
                    jjmatchedKind = 10;
                    return jjMoveNfa_0(0, 0);

                // '<' alone is kind 1. 0x28 holds bits 3 and 5, the two kinds one more character
                // can complete (see jjMoveStringLiteralDfa1_0).
                case '<':
                    jjmatchedKind = 1;
                    return jjMoveStringLiteralDfa1_0(0x28L);

                case '=':
                    jjmatchedKind = 6;
                    return jjMoveNfa_0(0, 0);

                // 0x10 is bit 4 only, so '>' can grow into kind 4 but not kind 5.
                case '>':
                    jjmatchedKind = 2;
                    return jjMoveStringLiteralDfa1_0(0x10L);

                // Letters record no kind yet; a keyword kind is set only once all its letters are
                // read. Each case label covers both letter cases, so keywords match in any mix of
                // case.
                case 'A':
                case 'a':
                    return jjMoveStringLiteralDfa1_0(0x2000000L);

                case 'B':
                case 'b':
                    return jjMoveStringLiteralDfa1_0(0x200000L);

                case 'E':
                case 'e':
                    return jjMoveStringLiteralDfa1_0(0x800000L);

                case 'F':
                case 'f':
                    return jjMoveStringLiteralDfa1_0(0x20000000L);

                case 'I':
                case 'i':
                    return jjMoveStringLiteralDfa1_0(0x180000L);

                case 'L':
                case 'l':
                    return jjMoveStringLiteralDfa1_0(0x400000L);

                case 'N':
                case 'n':
                    return jjMoveStringLiteralDfa1_0(0xc000000L);

                case 'O':
                case 'o':
                    return jjMoveStringLiteralDfa1_0(0x1000000L);

                case 'T':
                case 't':
                    return jjMoveStringLiteralDfa1_0(0x10000000L);

                // No fixed text starts with this character, so jjMoveNfa_0 decides alone, with
                // jjmatchedKind still int.MaxValue as its fallback.
                default:
                    return jjMoveNfa_0(0, 0);
            }
        }

        /// <summary>
        /// Reads the second character of a possible literal; active0 holds the candidate kinds from
        /// jjMoveStringLiteralDfa0_0. A completed literal records its kind with jjmatchedPos 1. A
        /// character that can extend a candidate passes a narrower bit set on to
        /// jjMoveStringLiteralDfa2_0. Anything else goes to jjMoveNfa_0 with curPos 1, or with 0 if
        /// input ended after the first character.
        /// </summary>
        private int jjMoveStringLiteralDfa1_0(long active0)
        {
            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException) {
                return jjMoveNfa_0(0, 0);
            }

            switch (curChar)
            {
                // For example, '<' then '=' arrives with active0 0x28; bit 3 is set, so kind 3
                // ends at index 1. '>' then '=' arrives with 0x10 and gets kind 4.
                case '=':
                    if ((active0 & 0x8L) != 0L)
                    {
                        jjmatchedKind = 3;
                        jjmatchedPos = 1;
                    }
                    else if ((active0 & 0x10L) != 0L)
                    {
                        jjmatchedKind = 4;
                        jjmatchedPos = 1;
                    }
                    break;

                case '>':
                    if ((active0 & 0x20L) != 0L)
                    {
                        jjmatchedKind = 5;
                        jjmatchedPos = 1;
                    }
                    break;

                case 'A':
                case 'a':
                    return jjMoveStringLiteralDfa2_0(active0, 0x20000000L);

                case 'E':
                case 'e':
                    return jjMoveStringLiteralDfa2_0(active0, 0x200000L);

                case 'I':
                case 'i':
                    return jjMoveStringLiteralDfa2_0(active0, 0x400000L);

                case 'N':
                case 'n':
                    // Kind 20 completes after two letters, but the scan still tries kind 25. From
                    // an 'i' start, active0 0x180000 shares no bit with 0x2000000, so the next
                    // method stops at once. jjMoveNfa_0 then weighs kind 20 at index 1 against its
                    // own result.
                    if ((active0 & 0x100000L) != 0L)
                    {
                        jjmatchedKind = 20;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x2000000L);

                case 'O':
                case 'o':
                    return jjMoveStringLiteralDfa2_0(active0, 0x4000000L);

                case 'R':
                case 'r':
                    if ((active0 & 0x1000000L) != 0L)
                    {
                        jjmatchedKind = 24;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x10000000L);

                case 'S':
                case 's':
                    if ((active0 & 0x80000L) != 0L)
                    {
                        jjmatchedKind = 19;
                        jjmatchedPos = 1;
                    }
                    return jjMoveStringLiteralDfa2_0(active0, 0x800000L);

                case 'U':
                case 'u':
                    return jjMoveStringLiteralDfa2_0(active0, 0x8000000L);

                default:
                    break;
            }
            // Reached after a completed literal or a character that extends no candidate. curPos 1
            // tells jjMoveNfa_0 that two characters were read.
            return jjMoveNfa_0(0, 1);
        }

        /// <summary>
        /// Reads the third character; old0 holds the kinds still possible and active0 the kinds the
        /// previous character allows.
        /// </summary>
        private int jjMoveStringLiteralDfa2_0(long old0, long active0)
        {
            // The AND keeps only the kinds consistent with both; when it is empty, no literal can
            // continue. For example, 'a' then 'e' calls with old0 0x2000000 and active0 0x200000,
            // whose AND is 0, so the set scanner takes over with curPos 1.
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 1);

            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 1);
            }

            switch (curChar)
            {
                case 'C':
                case 'c':
                    return jjMoveStringLiteralDfa3_0(active0, 0x800000L);

                case 'D':
                case 'd':
                    // For 'a','n','d' the candidate set is 0x2000000, so kind 25 is recorded
                    // ending at index 2.
                    if ((active0 & 0x2000000L) != 0L)
                    {
                        jjmatchedKind = 25;
                        jjmatchedPos = 2;
                    }
                    break;

                case 'K':
                case 'k':
                    return jjMoveStringLiteralDfa3_0(active0, 0x400000L);

                case 'L':
                case 'l':
                    return jjMoveStringLiteralDfa3_0(active0, 0x28000000L);

                case 'T':
                case 't':
                    // Kind 26 completes here. The same call continues toward kind 21 only when bit
                    // 21 is still in the set, which happens after a 'b','e' start; after 'n','o'
                    // the next AND is empty.
                    if ((active0 & 0x4000000L) != 0L)
                    {
                        jjmatchedKind = 26;
                        jjmatchedPos = 2;
                    }
                    return jjMoveStringLiteralDfa3_0(active0, 0x200000L);

                case 'U':
                case 'u':
                    return jjMoveStringLiteralDfa3_0(active0, 0x10000000L);

                default:
                    break;
            }
            // curPos 2 means three characters were read.
            return jjMoveNfa_0(0, 2);
        }

        /// <summary>
        /// Reads the fourth character and narrows the candidates the same way as
        /// jjMoveStringLiteralDfa2_0.
        /// </summary>
        private int jjMoveStringLiteralDfa3_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 2);

            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 2);
            }
            switch (curChar)
            {
                case 'A':
                case 'a':
                    return jjMoveStringLiteralDfa4_0(active0, 0x800000L);

                case 'E':
                case 'e':
                    // Kinds 22 and 28 both end on this letter, but they come from different first
                    // letters, so at most one of their bits can be in active0 here.
                    if ((active0 & 0x400000L) != 0L)
                    {
                        jjmatchedKind = 22;
                        jjmatchedPos = 3;
                    }
                    else if ((active0 & 0x10000000L) != 0L)
                    {
                        jjmatchedKind = 28;
                        jjmatchedPos = 3;
                    }
                    break;

                case 'L':
                case 'l':
                    if ((active0 & 0x8000000L) != 0L)
                    {
                        jjmatchedKind = 27;
                        jjmatchedPos = 3;
                    }
                    break;

                case 'S':
                case 's':
                    return jjMoveStringLiteralDfa4_0(active0, 0x20000000L);

                case 'W':
                case 'w':
                    return jjMoveStringLiteralDfa4_0(active0, 0x200000L);

                default:
                    break;
            }
            return jjMoveNfa_0(0, 3);
        }

        /// <summary>
        /// Reads the fifth character. Kind 29 completes on this letter while bit 21 continues on
        /// the same letter, so both steps run. When active0 holds only bit 29,
        /// jjMoveStringLiteralDfa5_0 finds an empty AND and passes kind 29 to jjMoveNfa_0 with
        /// curPos 4.
        /// </summary>
        private int jjMoveStringLiteralDfa4_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 3);

            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 3);
            }
            switch (curChar)
            {
                case 'E':
                case 'e':
                    if ((active0 & 0x20000000L) != 0L)
                    {
                        jjmatchedKind = 29;
                        jjmatchedPos = 4;
                    }
                    return jjMoveStringLiteralDfa5_0(active0, 0x200000L);

                case 'P':
                case 'p':
                    return jjMoveStringLiteralDfa5_0(active0, 0x800000L);

                default:
                    break;
            }
            return jjMoveNfa_0(0, 4);
        }

        /// <summary>
        /// Reads the sixth character; kind 23 completes on it, and bit 21 continues to the seventh.
        /// </summary>
        private int jjMoveStringLiteralDfa5_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 4);

            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 4);
            }
            switch (curChar)
            {
                case 'E':
                case 'e':
                    if ((active0 & 0x800000L) != 0L)
                    {
                        jjmatchedKind = 23;
                        jjmatchedPos = 5;
                    }
                    return jjMoveStringLiteralDfa6_0(active0, 0x200000L);

                default:
                    break;
            }
            return jjMoveNfa_0(0, 5);
        }

        /// <summary>
        /// Reads the seventh and last literal character. Only kind 21 is this long, and it is
        /// recorded with jjmatchedPos 6; every outcome then ends in jjMoveNfa_0 with curPos 6.
        /// </summary>
        private int jjMoveStringLiteralDfa6_0(long old0, long active0)
        {
            if (((active0 &= old0)) == 0L)
                return jjMoveNfa_0(0, 5);

            try { curChar = inputStream.ReadChar(); }
            catch (System.IO.IOException)
            {
                return jjMoveNfa_0(0, 5);
            }

            switch (curChar)
            {
                case 'N':
                case 'n':
                    if ((active0 & 0x200000L) != 0L)
                    {
                        jjmatchedKind = 21;
                        jjmatchedPos = 6;
                    }
                    break;

                default:
                    break;
            }
            return jjMoveNfa_0(0, 6);
        }

        /// <summary>
        /// Holds one round stamp for each of states 0 to 46. A state whose stamp equals jjround is
        /// already in the next set.
        /// </summary>
        private int[] jjrounds = new int[47];
        /// <summary>
        /// Split into two halves of 47 entries. One half holds the states being processed and the
        /// other collects the states for the next character; the halves swap after each character.
        /// </summary>
        private int[] jjstateSet = new int[94];

        /// <summary>
        /// Adds a state at most once per round, so a state reached by several transitions is
        /// processed only once for the next character.
        /// </summary>
        private void jjCheckNAdd(int state)
        {
            if (jjrounds[state] != jjround)
            {
                jjstateSet[jjnewStateCnt++] = state;
                jjrounds[state] = jjround;
            }
        }

        /// <summary>
        /// Adds jjnextStates[start] through jjnextStates[end], both ends inclusive, with no
        /// duplicate check. start must not exceed end. For example, (13, 14) adds states 44 and 46.
        /// </summary>
        private void jjAddStates(int start, int end)
        {
            do
            {
                jjstateSet[jjnewStateCnt++] = jjnextStates[start];
            } while (start++ != end);

        }

        private void jjCheckNAddTwoStates(int state1, int state2)
        {
            jjCheckNAdd(state1);
            jjCheckNAdd(state2);
        }

        /// <summary>
        /// Covers the same inclusive range as jjAddStates but goes through jjCheckNAdd, so
        /// duplicates are dropped. For example, (10, 12) adds states 3, 4 and 6.
        /// </summary>
        private void jjCheckNAddStates(int start, int end)
        {
            do
            {
                jjCheckNAdd(jjnextStates[start]);
            } while (start++ != end);
        }

        /// <summary>
        /// Rescans the token from its start, following every active state at once, and returns how
        /// many characters count as read. startState is 0 in every call here, and curPos is the
        /// index of the last character the literal scan read. The literal result is saved first and
        /// restored at the end if it was longer, or equally long with a lower kind number.
        /// </summary>
        private int jjMoveNfa_0(int startState, int curPos)
        {
            int strKind = jjmatchedKind;
            int strPos = jjmatchedPos;
            int seenUpto;
            // Backing up curPos + 1 characters returns to the token start, because the literal
            // scan read indexes 0 through curPos. seenUpto keeps that count so the stream can be
            // moved forward again later. For example, '<' followed by a character that extends
            // nothing calls with curPos 1, so Backup(2).
            inputStream.Backup(seenUpto = curPos + 1);
            try
            {
                curChar = inputStream.ReadChar();
            }
            catch (System.IO.IOException e)
            {
                // This character was already read once, so a failure here is passed to
                // FFDCFilter.ProcessException with the tag XMS_MATCH_9, and an Error is thrown.
                FFDCFilter.ProcessException(e, "IBM.XMS.Match.Selector.Impl.MatchParserImplTokenManager.jjMoveNfa_0",
                    "XMS_MATCH_9", this);
                throw new Error("Internal Error");
            }

            // From here curPos counts the characters consumed by this scan, starting from 0.
            curPos = 0;
            int startsAt = 0;
            // Start state 0 sits alone at index 0 (i = 1, startsAt = 0), and successors of the
            // first character are written from index 47 upward.
            jjnewStateCnt = 47;
            int i = 1;
            jjstateSet[0] = startState;
            // kind collects the lowest kind number accepted on the current character; 0x7fffffff
            // means none.
            int kind = 0x7fffffff;

            for (; ; )
            {
                // Each character starts a new round for jjCheckNAdd. Before the counter reaches
                // int.MaxValue, ReInitRounds restarts it and resets every stamp.
                if (++jjround == 0x7fffffff)
                    ReInitRounds();
                // Characters are tested in three ways: below 64 and from 64 to 127 as one bit in a
                // 64-bit mask, and above 127 through the tables read by jjCanMove_0 and
                // jjCanMove_1.
                if (curChar < 64)
                {
                    // l has only the bit for curChar set, so (mask & l) != 0 asks whether the
                    // character is in the mask's set.
                    ulong l = 1UL << curChar;
                    do
                    {
                        // States are taken from the end of the current half down to startsAt. New
                        // states go into the other half, so additions never disturb this loop.
                        switch (jjstateSet[--i])
                        {
                            // Several separate tests in state 0 can each add successors for the
                            // same character. Each accepting test lowers kind only if its number
                            // is smaller.
                            case 0:
                                if ((0x3ff000000000000UL & l) != 0UL)
                                {
                                    if (kind > 36)
                                        kind = 36;
                                    jjCheckNAddStates(0, 6);
                                }
                                else if (curChar == 39)
                                    jjCheckNAddStates(7, 9);
                                else if (curChar == 46)
                                    jjCheckNAdd(18);
                                else if (curChar == 45)
                                    jjstateSet[jjnewStateCnt++] = 12;
                                else if (curChar == 34)
                                    jjCheckNAddStates(10, 12);
                                else if (curChar == 36)
                                {
                                    if (kind > 30)
                                        kind = 30;
                                    jjCheckNAdd(1);
                                }
                                // 0x3fe000000000000 is 0x3ff000000000000 without bit 48, so a
                                // character passing this test also passed the first one: kind
                                // drops from 36 to 35 and both paths stay alive. Code 48, the one
                                // character left out, is handled by the next test.
                                if ((0x3fe000000000000UL & l) != 0UL)
                                {
                                    if (kind > 35)
                                        kind = 35;
                                    jjCheckNAddTwoStates(16, 14);
                                }
                                else if (curChar == 48)
                                    jjAddStates(13, 14);
                                if (curChar == 48)
                                {
                                    if (kind > 35)
                                        kind = 35;
                                    jjCheckNAddTwoStates(13, 14);
                                }
                                break;

                            case 1:
                                if ((0x3ff401000000000UL & l) == 0UL)
                                    break;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                break;

                            case 2:
                            case 5:
                                if (curChar == 34)
                                    jjCheckNAddStates(10, 12);
                                break;

                            case 3:
                                if ((0xfffffffbffffdbffUL & l) != 0UL)
                                    jjCheckNAddStates(10, 12);
                                break;

                            // State 0 also reaches state 6 on code 34 (jjnextStates 10 to 12 are
                            // 3, 4 and 6). Kind 31 therefore needs code 34 at both ends, with
                            // states 3 and 4 carrying what lies between.
                            case 6:
                                if (curChar == 34 && kind > 31)
                                    kind = 31;
                                break;

                            case 7:
                                if ((0xff000000000000UL & l) != 0UL)
                                    jjCheckNAddStates(15, 18);
                                break;

                            case 8:
                                if ((0xff000000000000UL & l) != 0UL)
                                    jjCheckNAddStates(10, 12);
                                break;

                            case 9:
                                if ((0xf000000000000UL & l) != 0UL)
                                    jjstateSet[jjnewStateCnt++] = 10;
                                break;

                            case 10:
                                if ((0xff000000000000UL & l) != 0UL)
                                    jjCheckNAdd(8);
                                break;

                            case 11:
                                if (curChar == 45)
                                    jjstateSet[jjnewStateCnt++] = 12;
                                break;

                            case 12:
                                if (curChar != 48)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(13, 14);
                                break;

                            case 13:
                                if ((0xff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(13, 14);
                                break;

                            case 15:
                                if ((0x3fe000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(16, 14);
                                break;

                            case 16:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(16, 14);
                                break;

                            case 17:
                                if (curChar == 46)
                                    jjCheckNAdd(18);
                                break;

                            case 18:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(19, 21);
                                break;

                            case 20:
                                if ((0x280000000000UL & l) != 0UL)
                                    jjCheckNAdd(21);
                                break;

                            case 21:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(21, 22);
                                break;

                            case 23:
                            case 25:
                                if (curChar == 39)
                                    jjCheckNAddStates(7, 9);
                                break;

                            case 24:
                                if ((0xffffff7fffffffffUL & l) != 0UL)
                                    jjCheckNAddStates(7, 9);
                                break;

                            case 26:
                                if (curChar == 39)
                                    jjstateSet[jjnewStateCnt++] = 25;
                                break;

                            case 27:
                                // On code 39, state 27 accepts kind 38 while state 26 leads to
                                // state 25. If the next character is also 39, state 25 re-enters
                                // states 24, 26 and 27, so a doubled 39 keeps the path alive and
                                // the longer match wins.
                                if (curChar == 39 && kind > 38)
                                    kind = 38;
                                break;

                            case 28:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(0, 6);
                                break;

                            case 29:
                                if ((0x3ff000000000000UL & l) != 0UL)
                                    jjCheckNAddTwoStates(29, 30);
                                break;

                            case 30:
                                if (curChar != 46)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(22, 24);
                                break;

                            case 31:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(22, 24);
                                break;

                            case 33:
                                if ((0x280000000000UL & l) != 0UL)
                                    jjCheckNAdd(34);
                                break;

                            case 34:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(34, 22);
                                break;

                            case 35:
                                if ((0x3ff000000000000UL & l) != 0UL)
                                    jjCheckNAddTwoStates(35, 36);
                                break;

                            case 37:
                                if ((0x280000000000UL & l) != 0UL)
                                    jjCheckNAdd(38);
                                break;

                            case 38:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(38, 22);
                                break;

                            case 39:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddStates(25, 27);
                                break;

                            case 41:
                                if ((0x280000000000UL & l) != 0UL)
                                    jjCheckNAdd(42);
                                break;

                            case 42:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 36)
                                    kind = 36;
                                jjCheckNAddTwoStates(42, 22);
                                break;

                            case 43:
                                if (curChar == 48)
                                    jjAddStates(13, 14);
                                break;

                            case 45:
                                if ((0x3ff000000000000UL & l) == 0UL)
                                    break;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(45, 14);
                                break;

                            default: break;
                        }
                    } while (i != startsAt);
                }
                else if (curChar < 128)
                {
                    // In this branch curChar & 0x3F equals curChar - 64. For example, 65 gives bit
                    // 1, so l = 2.
                    ulong l = 1UL << (curChar & 0x3F);
                    do
                    {
                        switch (jjstateSet[--i])
                        {
                            case 2:
                                // continue inside the switch jumps straight to the while test, so
                                // here it acts like break.
                                continue;
                            case 0:
                                if ((0x7fffffe87fffffeUL & l) == 0UL)
                                    continue;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                continue;
                            case 1:
                                if ((0x7fffffe87fffffeUL & l) == 0UL)
                                    continue;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                continue;
                            case 3:
                                if ((0xffffffffefffffffUL & l) != 0UL)
                                    jjCheckNAddStates(10, 12);
                                continue;
                            case 4:
                                if (curChar == 92)
                                    jjAddStates(28, 30);
                                continue;
                            case 5:
                                if ((0x14404410000000UL & l) != 0UL)
                                    jjCheckNAddStates(10, 12);
                                continue;
                            case 14:
                                if ((0x100000001000UL & l) != 0UL && kind > 35)
                                    kind = 35;
                                continue;
                            case 19:
                                if ((0x2000000020UL & l) != 0UL)
                                    jjAddStates(31, 32);
                                continue;
                            case 22:
                                if ((0x5000000050UL & l) != 0UL && kind > 36)
                                    kind = 36;
                                continue;
                            case 24:
                                jjAddStates(7, 9);
                                continue;
                            case 32:
                                if ((0x2000000020UL & l) != 0UL)
                                    jjAddStates(33, 34);
                                continue;
                            case 36:
                                if ((0x2000000020UL & l) != 0UL)
                                    jjAddStates(35, 36);
                                continue;
                            case 40:
                                if ((0x2000000020UL & l) != 0UL)
                                    jjAddStates(37, 38);
                                continue;
                            case 44:
                                if (curChar == 120)
                                    jjCheckNAdd(45);
                                continue;
                            case 45:
                                if ((0x7e0000007eUL & l) == 0UL)
                                    continue;
                                if (kind > 35)
                                    kind = 35;
                                jjCheckNAddTwoStates(45, 14);
                                continue;
                            case 46:
                                if (curChar == 88)
                                    jjCheckNAdd(45);
                                continue;
                            case 41: case 42: case 43:
                             default: continue;
                        }
                    } while (i != startsAt);
                }
                else
                {
                    // Above 127, hiByte (0 to 255) selects a 256-character block. i1 and l1 locate
                    // that block's bit in a 4-word table, and i2 and l2 locate the low byte's bit.
                    // For example, 0x3042 gives hiByte 48, i1 0, l1 bit 48, i2 1 and l2 bit 2.
                    int hiByte = curChar >> 8;
                    int i1 = hiByte >> 6;
                    ulong l1 = 1UL << (hiByte & 0x3F);
                    int i2 = (curChar & 0xff) >> 6;
                    ulong l2 = 1UL << (curChar & 0x3F);
                    do
                    {
                        switch (jjstateSet[--i])
                        {
                            case 0:
                            case 1:
                                if (!jjCanMove_0(hiByte, i1, i2, l1, l2))
                                    break;
                                if (kind > 30)
                                    kind = 30;
                                jjCheckNAdd(1);
                                break;
                            case 3:
                                if (jjCanMove_1(hiByte, i1, i2, l1, l2))
                                    jjAddStates(10, 12);
                                break;
                            case 24:
                                if (jjCanMove_1(hiByte, i1, i2, l1, l2))
                                    jjAddStates(7, 9);
                                break;
                            case 2:
                            default: break;
                        }
                    } while (i != startsAt);
                }
                // The lowest kind accepted on this character becomes the match ending at curPos. A
                // later character that accepts overwrites it, so the longest match wins.
                if (kind != 0x7fffffff)
                {
                    jjmatchedKind = kind; jjmatchedPos = curPos; kind = 0x7fffffff;
                }
                ++curPos;
                // Swaps the halves: i becomes the end of the half just filled, new writes start at
                // the old half's base, and startsAt moves to the other base. For example, from
                // startsAt 0 with writes at 47 to 49, i becomes 50, jjnewStateCnt 0 and startsAt
                // 47. When a character added no states, i equals startsAt and the scan stops.
                if ((i = jjnewStateCnt) == (startsAt = 47 - (jjnewStateCnt = startsAt)))
                    break;
                // End of input also ends the scan, keeping whatever was matched so far.
                try { curChar = inputStream.ReadChar(); }
                catch (System.IO.IOException) { break; }
            }

            // A match longer than the literal one wins outright. curPos characters were read, and
            // NextToken backs up any beyond jjmatchedPos + 1.
            if (jjmatchedPos > strPos)
                return curPos;

            // Otherwise the stream must end no earlier than where the literal scan left it, so
            // NextToken's backup arithmetic stays correct. For example, seenUpto 3 and curPos 1
            // give toRet 3, and 2 characters are read again.
            int toRet = Math.Max(curPos, seenUpto);
            if (curPos < toRet)
            {
                i = toRet - Math.Min(curPos, seenUpto);
                while (i-- > 0)
                {
                    try { curChar = inputStream.ReadChar(); }
                    catch (System.IO.IOException e)
                    {
                        // These characters were read before the backup, so a failure is passed on
                        // with the tag XMS_MATCH_10 and an Error is thrown.
                        FFDCFilter.ProcessException(e, "IBM.XMS.Match.Selector.Impl.MatchParserImplTokenManager.jjMoveNfa_0",
                            "XMS_MATCH_10", this);
                        throw new Error("Internal Error : Please send a bug report.");
                    }
                }
            }

            // Restores the literal result when it was longer, or equally long with a lower kind
            // number. For example, literal kind 25 at index 2 against kind 30 at index 2 keeps 25.
            if (jjmatchedPos < strPos)
            {
                jjmatchedKind = strKind;
                jjmatchedPos = strPos;
            }
            else if (jjmatchedPos == strPos && jjmatchedKind > strKind)
                jjmatchedKind = strKind;

            // toRet is the character count that NextToken compares against jjmatchedPos + 1.
            return toRet;
        }

        /// <summary>
        /// Bit tables for characters above 127, each 256 bits stored as four 64-bit words;
        /// jjCanMove_0 and jjCanMove_1 pick a table by high byte.
        /// </summary>
        internal static readonly ulong[] jjbitVec0 = {
   0x1ff00000fffffffeUL, 0xffffffffffffc000UL, 0xffffffffUL, 0x600000000000000UL
};
        internal static readonly ulong[] jjbitVec2 = {
   0x0UL, 0x0UL, 0x0UL, 0xff7fffffff7fffffUL
};
        internal static readonly ulong[] jjbitVec3 = {
   0x0UL, 0xffffffffffffffffUL, 0xffffffffffffffffUL, 0xffffffffffffffffUL
};
        internal static readonly ulong[] jjbitVec4 = {
   0xffffffffffffffffUL, 0xffffffffffffffffUL, 0xffffUL, 0x0UL
};
        internal static readonly ulong[] jjbitVec5 = {
   0xffffffffffffffffUL, 0xffffffffffffffffUL, 0x0UL, 0x0UL
};
        internal static readonly ulong[] jjbitVec6 = {
   0x3fffffffffffUL, 0x0UL, 0x0UL, 0x0UL
};
        internal static readonly ulong[] jjbitVec7 = {
   0xfffffffffffffffeUL, 0xffffffffffffffffUL, 0xffffffffffffffffUL, 0xffffffffffffffffUL
};
        internal static readonly ulong[] jjbitVec8 = {
   0x0UL, 0x0UL, 0xffffffffffffffffUL, 0xffffffffffffffffUL
};
        /// <summary>
        /// Tests characters above 127 for states 0 and 1. Blocks with high byte 0, 48, 49, 51 or 61
        /// are decided per character by the low byte's bit (i2, l2). Any other block is accepted or
        /// rejected as a whole by its bit in jjbitVec0 (i1, l1). For high byte 0, only i2 values 2
        /// and 3 occur, since this path sees only characters above 127.
        /// </summary>
        private static bool jjCanMove_0(int hiByte, int i1, int i2, ulong l1, ulong l2)
        {
            switch (hiByte)
            {
                case 0:
                    return ((jjbitVec2[i2] & l2) != 0UL);
                case 48:
                    return ((jjbitVec3[i2] & l2) != 0UL);
                case 49:
                    return ((jjbitVec4[i2] & l2) != 0UL);
                case 51:
                    return ((jjbitVec5[i2] & l2) != 0UL);
                case 61:
                    return ((jjbitVec6[i2] & l2) != 0UL);
                default:
                    if ((jjbitVec0[i1] & l1) != 0UL)
                        return true;
                    return false;
            }
        }

        /// <summary>
        /// Tests characters above 127 for states 3 and 24. High byte 0 is decided per character by
        /// jjbitVec8, and every other block as a whole by jjbitVec7.
        /// </summary>
        private static bool jjCanMove_1(int hiByte, int i1, int i2, ulong l1, ulong l2)
        {
            switch (hiByte)
            {
                case 0:
                    return ((jjbitVec8[i2] & l2) != 0UL);
                default:
                    if ((jjbitVec7[i1] & l1) != 0UL)
                        return true;
                    return false;
            }
        }

        /// <summary>
        /// Prepares the instance for a new stream: clears the match position and state count,
        /// returns to the default state and resets the round stamps.
        /// </summary>
        public virtual void ReInit(ICharStream stream)
        {
            jjmatchedPos = jjnewStateCnt = 0;
            curLexState = defaultLexState;
            inputStream = stream;
            ReInitRounds();
        }
        /// <summary>
        /// Stamps every state with int.MinValue and sets jjround one higher, so no state counts as
        /// already added in the current round.
        /// </summary>
        private void ReInitRounds()
        {
            int i;
            jjround = int.MinValue + 1;
            for (i = 47; i-- > 0; )
                jjrounds[i] = int.MinValue;
        }

        /// <summary>
        /// Same as ReInit(stream) followed by SwitchTo; a state other than 0 throws after the
        /// stream has already been replaced.
        /// </summary>
        public virtual void ReInit(ICharStream stream, int lexState)
        {
            ReInit(stream);
            SwitchTo(lexState);
        }

        public virtual void SwitchTo(int lexState)
        {
            // Only state 0 exists, so any other value throws TokenMgrError with code 2 and leaves
            // curLexState unchanged.
            if (lexState >= 1 || lexState < 0)
                throw new TokenMgrError("Error: Ignoring invalid lexical state : " + lexState + ". State unchanged.",
                    2);
            else
                curLexState = lexState;
        }

        /// <summary>
        /// Builds the token for jjmatchedKind from the stream's current token span. NextToken backs
        /// up any surplus before calling this, so the span ends at the match.
        /// </summary>
        private Token jjFillToken()
        {
            Token t = Token.NewToken(jjmatchedKind);
            t.kind = jjmatchedKind;
            // Entries 1 to 13 hold fixed text, which is used as the image. Null entries, including
            // every keyword kind, take their text from the stream, so the input's letter case is
            // kept.
            string literalImage = jjstrLiteralImages[jjmatchedKind];
            t.image = (literalImage == null) ? inputStream.GetImage() : literalImage;
            t.beginLine = inputStream.BeginLine;
            t.beginColumn = inputStream.BeginColumn;
            t.endLine = inputStream.EndLine;
            t.endColumn = inputStream.EndColumn;
            return t;
        }

        /// <summary>
        /// Indexed by kind: 39 entries, for kinds 0 to 38.
        /// </summary>
        public static readonly string[] jjstrLiteralImages = {
"", "\x3c", "\x3e", "\x3c\x3d", "\x3e\x3d", "\x3c\x3e", "\x3d", "\x2b", "\x2d", 
"\x2a", "\x2f", "\x28", "\x29", "\x2c", null, null, null, null, null, null, null, null, null, null, 
null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, };
        public static readonly string[] lexStateNames = {
   "DEFAULT",
};
        /// <summary>
        /// Bit k set means NextToken returns kind k. Kinds with the bit clear, such as 14 to 18
        /// from the whitespace cases of jjMoveStringLiteralDfa0_0, are consumed and dropped.
        /// </summary>
        internal static readonly long[] jjtoToken = {
   0x58fff83fffL, 
};
        internal static readonly long[] jjtoSkip = {
   0x7c000L, 
};
        internal int curLexState = 0;
        internal int defaultLexState = 0;
        /// <summary>
        /// Marks the end of the half of jjstateSet being filled for the next character.
        /// </summary>
        internal int jjnewStateCnt;
        /// <summary>
        /// Current round number, compared against the stamps in jjrounds.
        /// </summary>
        internal int jjround;
        /// <summary>
        /// Index of the last character of the best match so far, counted from the token start.
        /// </summary>
        internal int jjmatchedPos;
        /// <summary>
        /// Kind of the best match so far; int.MaxValue while there is none.
        /// </summary>
        internal int jjmatchedKind;

        /// <summary>
        /// Successor lists, read through inclusive index ranges by jjAddStates and
        /// jjCheckNAddStates. For example, indexes 7 to 9 are states 24, 26 and 27.
        /// </summary>
        internal static readonly int[] jjnextStates = {
   29, 30, 35, 36, 39, 40, 22, 24, 26, 27, 3, 4, 6, 44, 46, 3, 4, 8, 6, 18, 19, 22, 
   31, 32, 22, 39, 40, 22, 5, 7, 9, 20, 21, 33, 34, 37, 38, 41, 42, 
};
    }
}
