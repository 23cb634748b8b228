namespace IBM.XMS.Match
{
	/// <summary>  Evaluates ISelector parse trees.<p>
	/// 
	/// This interface is used to encapsulate the algorithm with which selector
	/// expressions are evaluated.  They are, in general, trees of expressions
	/// all the way down, and some of them require state (like cached
	/// sub-expressions) from the environment (message headers, message properties,
	/// etc).  These expressions, though, are totally generic, so a single expression
	/// evaluation engine can be used with any kind of message.
	/// 
	/// While is is specified as a Selector evaluation engine, it's really more general
	/// -- it is usable for any kind of generic parse tree.  The only control in it
	/// that is specific to the ISelector trees is the resolution of Identifiers from
	/// the environment, which is abstracted out into the PropertyACcessor.  Replacing
	/// this evaluator could give you a completely general, extensible, maintainable expression
	/// evaluation framework.
	/// 
	/// <p>
	/// Below are the various semantics applied by the Matching context.  Many of the semantics
	/// are taken directly from the JMS 1.1 Specification, section 3.8.1.2, starting on p.75
	/// of the .PDF document.
	/// <p>
	/// Type semantics - there are five primitive datatypes which exist within the Selector
	/// structure: booleans, numerics, strings, NULLs, and UNKNOWN.  Of these, the 'numerics'
	/// can be broken down into floating point and integral types, and the integral values
	/// can be subdivided into byte, short, int, and long.  We generally hide all these
	/// subdivisions (though they can be accessed for Identifier values) for the purposes
	/// of writing generic selector expressions, but they are represented internally
	/// as their separate classes.
	/// <p>
	/// 1. Booleans, numerics and strings can be resolved from Identifiers.  Elsewhere they
	/// are all immutable values;
	/// <p>
	/// 2. Nulls can be only compared for equality against any (including other nulls) and
	/// only that.  All comparisons other than (in)equality with a null are UNKNOWN;
	/// <p>
	/// 3. Unknowns can be only compared for equality against any (including other nulls)
	/// and only that, wih the folling definition of (in)equality:<p>
	///     x not equal to y if and only if:<p>
	///                 x and y are different types and neither is Unknown<p>
	///      or         x and y are same type and x != y (if both are null or unknown,
	///      		then they are equal).
	///      		
	///       also,
	///       
	/// x equal to y if and only if<p>
	///    x and y are different types and neither is null or unknown<p>
	/// or x and y are the same type and x == y<p>
	/// 
	/// Two unknowns are neither less than nor greater than each other.<p>
	/// 
	/// <p>4. Both floats and integrals can be compared with relational operations, with the
	/// integrals 'widening' to floats for the comparison.  The semantics are straightforward.<p>
	/// 
	/// <p>5. Strings can be compared with (in)equality straightforwardly.  However, 'less than'
	/// and 'greater than' cannot be compared for strings, and result in type UNKNOWN.
	/// 
	/// <p>6. Otherwise, any relational operation involving unknowns or nulls results
	/// in a type of UNKNOWN, and another relational operation operation on Unknown will return
	/// false, even &lt;= or &gt;=.
	/// 
	/// <p>Note, for an unresolvable Identifier involved in a relational expression, we have
	/// no means of determining what the correct type is.  This introduces a nasty special case --
	/// a selector equality test can be resolvable with type UNKNOWN without being
	/// the case that (a &lt; b OR b &gt; a) is always false.  e.g.  given Unknown a =&gt;
	/// <pre>(a = 3) = Unknown
	/// (a &lt; 3) or (b &gt; 3) = false
	/// ((a &lt; 3) or (a &gt;= 3)) = Unknown
	/// ((a = 3) or (a &lt; 3) or (a &gt; 3)) = (a = 3)
	/// ((a = 3) or (a &lt;= 3) or (a &gt;= 3)) = Unknown
	/// (not((a = 3) or (a &lt; 3) or (a &gt; 3))) = not(a = 3)
	/// (not((a = 3) or (a &lt;= 3) or (a &gt;= 3))) = false
	/// (not(a &lt; 3)) or (a &gt;= 3) = Unknown
	/// not((a &lt; 3) or (a &gt;= 3)) = false
	/// (a = null) = Unknown
	/// (not(a = null)) = Unknown
	/// not((a = null) or (a &lt; null) or (a &gt; null)) = not(a = null)
	/// not((a = null) or (a &lt;= null) or (a &gt;= null)) = false
	/// </pre>
	/// 
	/// </summary>
	public interface IEvaluator
	{
		/// <summary> Evaluate a selector parse tree. 
		/// </summary>
		/// <param name="sel">the parse tree to evaluate
		/// </param>
		/// <param name="msg">with the values of the free identifiers in the tree
		/// </param>
		/// <param name="cache">handle to a cache for common sub-expressions.  If null,
		/// don't use a cache.
		/// </param>
		/// <param name="permissive">whether to use the legacy permissive semantics for certain type conversions
		/// </param>
		/// <returns> the result of evaluating the tree against the free identifier value environment.
		/// </returns>
		System.Object Eval(ISelector sel, IMatchSpaceKey msg, IEvalCache cache, bool permissive);
		
		// without the cache and permissive parameters
		System.Object Eval(ISelector sel);
	}
}
