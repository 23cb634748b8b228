/*
 * Supplies the concrete objects behind the Matching factory: match spaces, evaluation caches,
 * parsers, conjunctions, literals, operators and identifiers, each made as a new instance on every
 * call. The constructor also sets the evaluator and transformer members. The two LIKE factories
 * parse the pattern first and reduce simple results to cheaper operators, building a full pattern
 * operator only for the general case.
 */
using System;
using IBM.XMS;
using IBM.XMS.Match;
using IBM.XMS.Util;
using IBM.XMS.Match.Selector;
using IBM.XMS.Match.Selector.Impl;

namespace IBM.XMS.Match.Impl
{
  class MatchingImpl : Matching
  {
    public MatchingImpl() : base()
    {
      eval = new EvaluatorImpl();
      transformer = new TransformerImpl();
    }
    override
    public IMatchSpace CreateMatchSpace(Identifier rootId, bool enableCacheing)
    {
      // With enableCacheing set, the match space indexes equality tests on the root identifier by
      // value and caches search results per value.
      return new MatchSpaceImpl(rootId, enableCacheing);
    }
    override
    public IEvalCache CreateEvalCache()
    {
      return new EvalCacheImpl();
    }
    override
    public MatchParser PrimeMatchParser(MatchParser parser, String selector, bool strict)
    {
      return MatchParserImpl.Prime(parser, selector, strict);
    }
    override
    public IPositionAssigner CreatePositionAssigner()
    {
      return new PositionAssignerImpl();
    }
    override
    public IResolver CreateMinimalResolver()
    {
      return new MinimalResolver();
    }
    override
    public IConjunction CreateConjunction()
    {
      return new ConjunctionImpl();
    }
    override
    public IConjunction CreateConjunction(ISelector sel)
    {
      return new ConjunctionImpl(sel);
    }
    override
    public IConjunction CreateConjunction(ISimpleTest test)
    {
      return new ConjunctionImpl(test);
    }
    override
    public ILiteral CreateLiteral(Object obj)
    {
      return new LiteralImpl(obj);
    }
    override
    public IOperator CreateOperator(int op, ISelector operand)
    {
      return new OperatorImpl(op, operand);
    }
    override
    public IOperator CreateOperator(int op, ISelector op1, ISelector op2)
    {
      return new OperatorImpl(op, op1, op2);
    }
    override
    public IOperator CreateLikeOperator(ISelector ar, string pattern, bool escaped, char escape)
    {
      // A null result from ParsePattern is passed back as null, so callers must expect no operator
      // for a pattern it rejects.
      Object pat = Pattern.ParsePattern(pattern, escaped, escape);
      if (pat == null)
      {
        return null;
      }
      else if (pat == Pattern.matchMany)
      {
        // The matchMany result becomes NOT (ar IS NULL), so any non-null value matches without
        // running a pattern match.
        return CreateOperator(SelectorConstants.NOT, CreateOperator(SelectorConstants.ISNULL, ar));
      }
      else if (pat is String)
      {
        // A String result is matched by plain equality, as an EQ operator against that string as a
        // literal.
        return CreateOperator(SelectorConstants.EQ, ar, CreateLiteral(pat));
      }
      else
      {
        // Any other result is cast to Pattern; the source text, the escaped flag and the escape
        // char are kept in the operator alongside it.
        return new LikeOperatorImpl(SelectorConstants.LIKE, ar, (Pattern) pat, pattern, escaped, escape);
      }
    }
    override
    public Identifier CreateIdentifier(String name)
    {
        return new IdentifierImpl(name);
    }
    override
    public IOperator CreateTopicLikeOperator(ISelector ar, String pattern)
    {
      // Unlike CreateLikeOperator, a null from ParsePattern is not checked here, so it reaches the
      // cast in the final branch.
      Object pat = TopicPattern.ParsePattern(pattern);
      // The same reductions as in CreateLikeOperator apply here, with topic parsing and the
      // TOPIC_LIKE kind for the general case.
      if (pat == Pattern.matchMany)
      {
        return CreateOperator(SelectorConstants.NOT, CreateOperator(SelectorConstants.ISNULL, ar));
      }
      else if (pat is String)
      {
        return CreateOperator(SelectorConstants.EQ, ar, CreateLiteral(pat));
      }
      else
      {
        // Topic patterns take no escape character, so escaped is false and the escape is the zero
        // char.
        return new LikeOperatorImpl(SelectorConstants.TOPIC_LIKE, ar, (Pattern) pat, pattern, false, (char)0);
      }
      
    }
  }
}
