/*
 * Defines string constants: type tags for null, boolean, numeric and string values, plus two
 * separators. None of them is referenced elsewhere in the code shown here.
 */
namespace IBM.XMS.Client.Impl
{
    public class PrefixConstants
    {
        // Prefixes
        public const string PREFIX_NULL = "NULL";
        public const string PREFIX_BOOLEAN = "BOOL";
        public const string PREFIX_INT = "INT";
        public const string PREFIX_BYTE = "BYTE";
        public const string PREFIX_SHORT = "SHORT";
        public const string PREFIX_STRING = "STRING";
        public const string PREFIX_SINGLE = "FLOAT";
        public const string PREFIX_DOUBLE = "DOUBLE";
        public const string PREFIX_LONG = "LONG";

        /// <summary>
        /// A single underscore, unlike the three-character path element separator below.
        /// </summary>
        public const string PREFIX_SEPARATOR = "_";
        public const string PATH_ELEMENT_SEPARATOR = "<#>";
    }
}
