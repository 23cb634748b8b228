/*
 * Codes for the kind of a simple test, which matchers compare against Kind.
 */
namespace IBM.XMS.Match
{
	public class SimpleTestConstants
	{
		public const int ID = 0;
		public const int NOTID = 1;
		public const int EQ = 2;
		public const int STRINGOTH = 3;
		public const int NULL = 4;
		public const int NOTNULL = 5;
		public const int NUMERIC = 6;
	}
}
