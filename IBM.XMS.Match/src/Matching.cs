using System;
using IBM.XMS.Util;

namespace IBM.XMS.Match
{
	/// <summary> The <code>Matching</code> class offers a number of facilities relating to
	/// the representation of, selection from, and composition of queries in
	/// matchspace namespaces. Firstly it provides a <code>createMatchSpace</code> method which
	/// can be used to create new instances of class <code>MatchSpace</code>. New
	/// matchspaces are not shared with any other invocation of
	/// <code>createMatchSpace</code>.
	/// <p>
	/// This class also provides parsing methods which take a character-based
	/// description of one or more queries and return a selector which represents
	/// them. Selectors can be compared and combined in a variety of ways, and they
	/// can be stored as single long strings.
	/// <p>
	/// A selector may also be evaluated by supplying a method with a callback
	/// interface which can supply values for the operands of the selector
	/// expression. An implementation of the callback for identifiers within the
	/// context of a matchspace and message is supplied.
	/// <p>
	/// An implementation of <code>getKey</code> is provided which can select
	/// contents from within a given message structure and validate their
	/// conformance to expected reference copies in a matchspace.
	/// <p>
	/// There are two notional classes in the Matching package. One class,
	/// <code>Matching</code>,  is associated with matching (in its largest sense)
	/// everything and is the focal point of this API.  The other class,
	/// <code>Selector</code>, pertains to talking about individual queries or
	/// sets of queries, and their representations. In fact this class comprises
	/// only a collection of interfaces. The classes that satisfy them are only
	/// instantiated through this class's factory methods.
	/// 
	/// </summary>
	/// <seealso cref="IMatchSpace">
	/// </seealso>
	/// <seealso cref="MatchSpaceKey">
	/// </seealso>
	/// <seealso cref="Identifier">
	/// </seealso>
	/// <seealso cref="MatchQuery">
	/// </seealso>
	/// <seealso cref="SearchResults.AddObject">
	/// </seealso>
	public abstract class Matching
	{
		/// <summary>
		/// trace component
		/// </summary>
        private static TraceComponent tc = Tr.Register(typeof(Matching),
			 MatchSpaceConstants.MSG_GROUP,
			 MatchSpaceConstants.MSG_BUNDLE);

        private static Matching instance = null;

        /// <summary>
        /// Semantics evaluator and transformer objects.
        /// </summary>
        internal static IEvaluator eval = null;
        internal static ITransformer transformer = null;

        private static System.Exception createException = null;

		/// <summary>
		/// The factory instance is built once, when the type is first used. Any failure is kept and
		/// rethrown on each read of Instance.
		/// </summary>
		static Matching()
		{
			if (tc.DebugEnabled) Tr.Debug(tc, "Source info: @(#) 1.4.1.1 clients/dotnetclient/src/code/Match/Api/Matching.cs, netClient, nn200, nn200-L140304");

			CreateFactoryInstance();
		}

		/// <summary>
		/// Creates factory instance of the matching product
		///
		/// </summary>
		private static void CreateFactoryInstance()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateFactoryInstance");

			try
			{
				// The implementation is loaded by name at run time. If that type cannot be found
				// or created, instance stays null.
				Type mt = Type.GetType(MatchSpaceConstants.MATCHING_CLASS_NAME);
				instance = (Matching)Activator.CreateInstance(mt);
			}
			catch(Exception ex)
			{
				FFDCFilter.ProcessException( ex,
				 "IBM.XMS.Match.Matching",
				 "XMS_MATCH_2",
				 MatchSpaceConstants.MATCHING_CLASS_NAME);
                  
				Tr.Error(tc, "UNABLE_TO_CREATE_MATCHING_INSTANCE_SIMA007",ex);

                // The exception is kept rather than thrown here, because an exception thrown from
                // a static constructor would make the whole type unusable.
                createException = ex;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "CreateFactoryInstance");
		}

		/// <summary>
		/// Returns an instance of the Matching class
		///
		/// </summary>
		/// <returns>  a <code>Matching</code> value
		/// </returns>
        public static Matching Instance
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "getInstance");

                /* If we were unable to create the instance then throw a runtime
                 * exception.
                 */
                if (instance == null)
                {
                    // This rethrows the same stored exception object on every call, so its stack
                    // trace is replaced each time.
                    throw createException;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "getInstance", "instance="+ instance);
                return instance;
            }
        }

        /// <summary>
        /// Evaluator and Transformer only return the static fields. Both stay null unless something
        /// in the assembly assigns them.
        /// </summary>
        public static IEvaluator Evaluator
        {
            get {return eval;}
		}

        public static ITransformer Transformer
        {
            get {return transformer;}
		}

		/// <summary> Check whether a selector is simple or complex.
		/// 
		/// </summary>
		/// <returns>   a <code>boolean</code> - true if the selector is simple.
		/// </returns>
		public static bool IsSimple(ISelector sel)
		{
			// A selector is simple when it refers to exactly one identifier. For example, "a > 3"
			// has one identifier and is simple, while "a > b" has two and is not.
			return sel.NumIds == 1;
		}

		/// <summary> Create a new matchspace instance. The tree of matchspaces is rooted
		/// at the identifier specified by the first argument. The second
		/// argument is an optional argument that when set to true enables
		/// cache to the speed up the queries against the matchspace.
		/// 
		/// </summary>
		/// <param name="rootId">   Identifier to associate with this matchspace.
		/// </param>
		///                 Note that not all matches on this matchspace will
		///                 use this identifier but for many it will form the
		///                 first (highest level) content discriminator. Other
		///                 matchspaces in the system may use other identifiers.
		///                 All root identifiers in anindividual system must
		///                 currently be equal.
		/// <param name="enableCacheing">
		/// </param>
		/// <returns>  a MatchSpace
		/// </returns>
		/// <exception cref="Match.MatchingException">If an error is encountered.
		/// </exception>
		public abstract IMatchSpace CreateMatchSpace(Identifier rootId, bool enableCacheing);

		/// <summary>
		/// Create an <code>EvalCache</code> instance for use by the matching engine.
		/// 
		/// </summary>
		/// <returns>     An <code>EvalCache</code> instance.
		/// </returns>
		public abstract IEvalCache CreateEvalCache();

		/// <summary> Parses the character array as a selector and returns a MatchParser
		/// object in a primed state, ready to validate that the selector contains
		/// proper content. If reuse is not null then it is reused in place of the
		/// creation of a new object mentioned behest.
		/// 
		/// </summary>
		/// <param name="reuse">MatchParser object to be reused (if possible).
		/// </param>
		/// <param name="selector">string containing the query in character form.
		/// </param>
		/// <param name="strict">  Whether the parse should be strict or not.
		/// </param>
		/// <returns> a MatchParser object
		/// </returns>
		public abstract MatchParser PrimeMatchParser(MatchParser reuse, string selector, bool strict);
		/// <summary> Create a PositionAssigner - a tool for defining the structure of the
		/// root id.
		/// 
		/// </summary>
		/// <returns> A PositionAssigner object.
		/// </returns>
		public abstract IPositionAssigner CreatePositionAssigner();
		/// <summary> Create a Resolver - a tool for resolving ids to the objects they
		/// name. A resolver is a mapping from id's to Java objects. After
		/// creation the resolver will return null for all id's.
		/// 
		/// </summary>
		/// <returns> A Resolver object.
		/// </returns>
		public abstract IResolver CreateMinimalResolver();

		/// <summary> Create a conjunction with no subexpressions.
		/// 
		/// </summary>
		/// <returns> A Conjunction object.
		/// </returns>
		public abstract IConjunction CreateConjunction();
		/// <summary> Create a conjunction, initial sub-expression is a given sub-expression.
		/// 
		/// </summary>
		/// <returns> A Conjunction object.
		/// </returns>
		public abstract IConjunction CreateConjunction(ISelector sel);

		/// <summary>
		/// This overload starts the conjunction from a single simple test rather than from a
		/// selector.
		/// </summary>
		public abstract IConjunction CreateConjunction(ISimpleTest test);

		/// <summary> Creates a literal selector.
		/// 
		/// </summary>
		/// <param name="obj">   An object to be represented as a literal.
		/// </param>
		/// <returns> An ILiteral object.
		/// </returns>
		public abstract ILiteral CreateLiteral(Object obj);
		/// <summary> Create an operator with the given operation and single operand.
		/// 
		/// </summary>
		/// <param name="op">    The selectors operation.
		/// </param>
		/// <param name="operand">
		/// </param>
		/// <returns> An ISelector object.
		/// </returns>
		public abstract IOperator CreateOperator(int op, ISelector operand);
		/// <summary> Create an operator with the given operation and operands.
		/// 
		/// </summary>
		/// <param name="op">The selectors operation.
		/// </param>
		/// <param name="op1"> first operand.
		/// </param>
		/// <returns> An ISelector object.
		/// </returns>
		public abstract IOperator CreateOperator(int op, ISelector op1, ISelector op2);

		/// <summary> Create an SQL 'LIKE' operator using Java regular expressions for
		/// pattern matching.
		/// 
		/// </summary>
		/// <param name="ar">operator of the test for like.
		/// </param>
		/// <param name="pattern">pattern to be matchd.
		/// </param>
		/// <param name="escaped">boolean to specify whether the string contain any escape characters.
		/// </param>
		/// <param name="escape">characters that need to be escaped if necessary.
		/// </param>
		/// <returns> An ISelector object.
		/// </returns>
		/// <seealso cref="#createTopicLikeOperator(ISelector,String)">
		/// </seealso>
		public abstract IOperator CreateLikeOperator(ISelector ar, String pattern, bool escaped, Char escape);

		/// <summary> Create an SQL-like 'LIKE' operator using Match wildcards.
		/// 
		/// </summary>
		/// <param name="ar">A ValueType operator.
		/// </param>
		/// <param name="pattern">A String value.
		/// </param>
		/// <returns> An ISelector object.
		/// </returns>
		public abstract IOperator CreateTopicLikeOperator(ISelector ar, String pattern);

		/// <summary> Create an identifier using the given name in the root namespace.
		/// 
		/// </summary>
		/// <param name="name">name for the identifier.
		/// </param>
		/// <returns> An Identifier object.
		/// </returns>
		public abstract Identifier CreateIdentifier(String name);
    }
}
