using System;

namespace IBM.XMS.Match
{
	/// <summary>implemented by all operators (OR, AND,..., NEGATIVE).</summary>
	public interface IOperator : ISelector, System.ICloneable
	{
		/// <summary>The type of operator this represents
		/// </summary>
		/// <returns> int one of OP_AND, OP_EQUALS, etc.
		/// </returns>
		int Op
		{
			get;
			
		}
		ISelector[] Operands
		{
			// TransformerImpl reads Operands[0] and Operands[1] for binary operators and only
			// Operands[0] for NOT, NEGATIVE and POSITIVE.
			get;
		}
		/// <summary>
		/// Must be called after operands are replaced so the node type reflects its new children.
		/// </summary>
		void AssignType();
		void SetOperand(int i, ISelector operand);
	}

	/// <summary>
	/// The operator codes under the names the evaluator and the conjunctions use.
	/// </summary>
	internal class Operator_Fields : SelectorConstants
	{
		public const int IS = ISNULL, MULT = TIMES, NOTLIKE = TOPIC_LIKE;
	}
}
