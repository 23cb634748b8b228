/*
 * Gives each token kind of the selector grammar its number, and tokenImage holds each kind's
 * printable form at that index. Kinds 1 to 18 are punctuation and whitespace with no named
 * constant here, which is why IS starts at 19. DEFAULT is a separate constant that shares the
 * value 0 with EOF.
 */
namespace IBM.XMS.Match.Selector.Impl
{
    class MatchParserImplConstants
    {
        public MatchParserImplConstants() { }
        public const int EOF = 0;
        public const int IS = 19;
        public const int IN = 20;
        public const int BETWEEN = 21;
        public const int LIKE = 22;
        public const int ESCAPE = 23;
        public const int OR = 24;
        public const int AND = 25;
        public const int NOT = 26;
        public const int NULL = 27;
        public const int TRUE = 28;
        public const int FALSE = 29;
        public const int IDENTIFIER = 30;
        public const int QUOTED_IDENTIFIER = 31;
        public const int LETTER = 32;
        public const int DIGIT = 33;
        public const int FIELDSEP = 34;
        public const int INTEGER_LITERAL = 35;
        public const int FLOATING_POINT_LITERAL = 36;
        public const int EXPONENT = 37;
        public const int STRING_LITERAL = 38;

        public const int DEFAULT = 0;

        /// <summary>
        /// Must stay in the order of the kind numbers, since entries are found by kind index.
        /// </summary>
        public static readonly string[] tokenImage = new string[] {
		"<EOF>",
		"\"<\"",
		"\">\"",
		"\"<=\"",
		"\">=\"",
		"\"<>\"",
		"\"=\"",
		"\"+\"",
		"\"-\"",
		"\"*\"",
		"\"/\"",
		"\"(\"",
		"\")\"",
		"\",\"",
		"\" \"",
		"\"\\t\"",
		"\"\\n\"",
		"\"\\r\"",
		"\"\\f\"",
		"\"IS\"",
		"\"IN\"",
		"\"BETWEEN\"",
		"\"LIKE\"",
		"\"ESCAPE\"",
		"\"OR\"",
		"\"AND\"",
		"\"NOT\"",
		"\"NULL\"",
		"\"true\"",
		"\"false\"",
		"<IDENTIFIER>",
		"<QUOTED_IDENTIFIER>",
		"<LETTER>",
		"<DIGIT>",
		"<FIELDSEP>",
		"<INTEGER_LITERAL>",
		"<FLOATING_POINT_LITERAL>",
		"<EXPONENT>",
		"<STRING_LITERAL>",
	};
    }
}
