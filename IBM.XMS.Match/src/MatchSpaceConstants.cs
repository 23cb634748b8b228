/*
 * Holds the type name of the matching implementation, the trace group and message bundle names,
 * and the characters and strings of topic syntax: the '/' separator, the "//" double separator and
 * its "//." form, the '*' match-one character and the '.' stop character.
 */
namespace IBM.XMS.Match
{
    internal struct MatchSpaceConstants
    {
        public const string MATCHING_CLASS_NAME = "IBM.XMS.Match.Impl.MatchingImpl";
        public const string MSG_GROUP = "XmsMatchspace"; 
	    public const string MSG_BUNDLE = "IBM.XMS.NLS.CWSIHMessages";    
        public static readonly char NONWILD_MARKER = (char)1;
        public static readonly string SUBTOPIC_DOUBLE_SEPARATOR_STRING = "//";
        public static readonly string SUBTOPIC_DOUBLE_SEPARATOR_STOP_STRING = "//.";
        public static readonly char SUBTOPIC_MATCHONE_CHAR = '*';
        public const char SUBTOPIC_SEPARATOR_CHAR = '/';
        public static readonly char SUBTOPIC_STOP_CHAR = '.';
    }
}
