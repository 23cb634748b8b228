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
      IMatchSpace result = new MatchSpaceImpl(rootId, enableCacheing);
      return result;
    }
    override
    public IEvalCache CreateEvalCache()
    {
      IEvalCache result = new EvalCacheImpl();
      return result;
    }
    override
    public MatchParser PrimeMatchParser(MatchParser parser, String selector, bool strict)
    {
      MatchParser result = MatchParserImpl.Prime(parser, selector, strict);
      return result;
    }
    override
    public IPositionAssigner CreatePositionAssigner()
    {
      IPositionAssigner result = new PositionAssignerImpl();
      return result;
    }
    override
    public IResolver CreateMinimalResolver()
    {
      IResolver result = new MinimalResolver();
      return result;
    }
    override
    public IConjunction CreateConjunction()
    {
      IConjunction result = new ConjunctionImpl();
      return result;
    }
    override
    public IConjunction CreateConjunction(ISelector sel)
    {
      IConjunction result = new ConjunctionImpl(sel);
      return result;
    }
    override
    public IConjunction CreateConjunction(ISimpleTest test)
    {
      IConjunction result = new ConjunctionImpl(test);
      return result;
    }
    override
    public ILiteral CreateLiteral(Object obj)
    {
      ILiteral result = new LiteralImpl(obj);
      return result;
    }
    override
    public IOperator CreateOperator(int op, ISelector operand)
    {
      IOperator result = new OperatorImpl(op, operand);
      return result;
    }
    override
    public IOperator CreateOperator(int op, ISelector op1, ISelector op2)
    {
      IOperator result = new OperatorImpl(op, op1, op2);
      return result;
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
        return CreateOperator(SelectorConstants.NOT, CreateOperator(SelectorConstants.ISNULL, ar));
      }
      else if (pat is String)
      {
        return CreateOperator(SelectorConstants.EQ, ar, CreateLiteral(pat));
      }
      else
      {
        return new LikeOperatorImpl(SelectorConstants.LIKE, ar, (Pattern) pat, pattern, escaped, escape);
      }
    }
    override
    public Identifier CreateIdentifier(String name)
    {
        Identifier result = new IdentifierImpl(name);
        return result;
    }
    override
    public IOperator CreateTopicLikeOperator(ISelector ar, String pattern)
    {
      // Unlike CreateLikeOperator, a null from ParsePattern is not checked here, so it reaches the
      // cast in the final branch.
      Object pat = TopicPattern.ParsePattern(pattern);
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
