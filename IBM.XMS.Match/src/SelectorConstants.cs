using System;

namespace IBM.XMS.Match
{
	public class SelectorConstants
	{
		/// <summary> Version of selector serialized-format.</summary>
		public const byte VERSION = 1;

		/// <summary>
		/// Class Identifier.
		/// </summary>
		public const int IDENTIFIER = 0;

		/// <summary>
		/// Literal type codes are negative, so they never collide with IDENTIFIER, which is 0.
		/// </summary>
		public const int DOUBLE = -1,
		FLOAT = -2,
		LONG = -3,
		INT = -4,
		STRING = -5,
		BOOLEAN = -6,
		OBJECT = -7;

		/// <summary>
		/// Numeric selector types.
		/// </summary>
		public const int UNKNOWN = 0,
		NUMERIC = 1,
		INVALID = 2;

		public const int TOPIC = 3;

		public const int NOT = 1,
		NEG = 2,
		ISNULL = 3,
		LIKE = 4,
		TOPIC_LIKE = 5;

		/// <summary>
		/// Operator codes below 40 take one operand, and codes from 40 up take two. New binary
		/// operators must keep codes at 40 or above.
		/// </summary>
		public const int FIRST_BINARY = 40;

		public const int NE = 40,
		GT = 41,
		LT = 42,
		GE = 43,
		LE = 44,
		EQ = 45,
		AND = 46,
        OR = 47,
        PLUS = 48,
        MINUS = 49,
        TIMES = 50,
        DIV = 51;

		/// <summary>
		/// The same codes under the names the selector tree, the evaluator and the transformer use.
		/// TOPIC_LIKE is the LIKE that those classes call NOTLIKE; a NOT LIKE is NOT over LIKE.
		/// OP_POSITIVE is never built: a unary plus leaves its operand as it is.
		/// </summary>
		public const byte WIRE_FORMAT_VERSION = VERSION;
		public const int IDENT = IDENTIFIER, JAVA_OBJECT = OBJECT, NATIVE_INT = NUMERIC, INCOMPATIBLE = INVALID,
		IS_NULL = ISNULL, ADD = PLUS, SUB = MINUS, MUL = TIMES;
		public const int OP_NOT = NOT, OP_NEGATIVE = NEG, OP_POSITIVE = 6, OP_LIKE = LIKE, OP_NOTLIKE = TOPIC_LIKE,
		OP_NOTEQUALS = NE, OP_GREATER = GT, OP_LESS = LT, OP_EQUALORGREATER = GE, OP_EQUALORLESS = LE,
		OP_EQUALS = EQ, OP_AND = AND, OP_OR = OR;
		/// <summary>A null literal takes the type INCOMPATIBLE (LiteralImpl.ObjectType).</summary>
		public const int TYPE_BOOLEAN = BOOLEAN, TYPE_NULL = INCOMPATIBLE, TYPE_UNKNOWN = UNKNOWN;
	}
}
