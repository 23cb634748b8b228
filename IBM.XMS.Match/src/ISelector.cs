namespace IBM.XMS.Match
{
	/// <summary> SimpleExpressionNode's represent the parse tree from the Selector language grammar.  It is a base class and interface with several subclasses which represent the kinds
	/// of literals and operators which the Selector language has.  The concrete subclasses are described in
	/// more detail individually.<p>
	/// int nodeType and int uniqueId properties of the tree are to be used for high-performance hashing and
	/// equality comparison without resorting to string comparison.  Not all node types need have a unique
	/// id -- Identifiers and NumericLiterals do not have unique Ids, because they can never be a part of
	/// a common sub-expression that is useful to cache.  Children of certain 
	/// operators do not have Ids because those operators 
	/// are eliminated by the XSelect SearchPatternParser (childless, and operators which have no meaning in
	/// a JMS 1.0.2 Selector.
	/// </summary>
	//  @see  IdentifierNode
	//  @see  LikeOperatorNode
	//  @see  LiteralImpl
	//  @see  OperatorImpl
	//  @see  StringLiteralImpl
	public interface ISelector : System.ICloneable
	{
		/// <summary> @return the number of Identifier nodes contained in the subtree rooted in this node
		/// </summary>
		int NumIds
		{
			// TransformerImpl treats a subtree with zero identifiers as a constant and evaluates
			// it during simplification, so this count must include every Identifier below the
			// node.
			get;
		}
		
		/* @return the current value of the reference count
		* @see #incRefCount()
		*/
		int RefCount
		{
			// Counts how many interned users share this node; Unintern is expected to balance each
			// IncRefCount.
			get;
		}
		/// <summary> Get the type of this node -- it will be one of the classes defined in
		/// SelectorConstants (the TYPE_ constants)
		/// </summary>
		/* @return the int node type
		*/
		/// <summary> Set the type of this node
		/// </summary>
		/* @param nodeType the type to set for this node.
		*/
		int Type
		{
			// Holds one of the SelectorConstants TYPE_ values. SimplifyEQ and SimplifyNE choose
			// their rewrite from the left operand's type.
			get;
			set;
		}
		/// <summary> If this is a cacheable subtree, set it's unique identifier.  Cacheable
		/// subtrees are the non-Identifier, non-NumericLiteral treee nodes, which does not include
		/// OP_POSITIVE,... , OP_NOT.
		/// </summary>
		int UniqueId
		{
			// Used as the IEvalCache key, so equal interned selectors must share the same id.
			get;
			set;
		}
		bool MayBeBoolean
		{
			get;
		}
		bool MayBeString
		{
			get;
		}
		bool MayBeNumeric
		{
			get;
		}
		bool MayBeObject
		{
			get;
		}
		/// <summary> Intern this node to keep only a single instance of any node, while maintaining
		/// reference counts and unique IDs.
		/// 
		/// this is sort-of implemented by saying that if two selectors are equal, their
		/// unique tags will be equal.
		/// 
		/// </summary>
		/// <param name="table">whether to assign new unique indexes or not
		/// </param>
		ISelector Intern(IInternTable table);
		/// <summary> going away
		/// </summary>
		/// <param name="table">
		/// </param>
		void Unintern(IInternTable table);
		/// <summary>re-implementing serialization -- this is all we'll need to do remote mail dispatch</summary>
		/// <param name="buf">
		/// 
		/// </param>
		/// <throws>  IOException
		/// </throws>
		void Encode(System.IO.BinaryWriter buf);
		/// <summary>
		/// Writes only this node's own data; Encode covers the whole subtree.
		/// </summary>
		void EncodeSelf(System.IO.BinaryWriter buf);
		/// <summary> embrace you inner c++ hacker
		/// </summary>
		void IncRefCount();
	}

	/// <summary>
	/// The selector type codes, INVALID among them, as the evaluator names them.
	/// </summary>
	internal class ISelector_Fields : SelectorConstants
	{
	}
}
