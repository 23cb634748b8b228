using System;
using System.Collections;
using System.IO;

namespace IBM.XMS.Match.Selector.Impl
{
    /// <summary>
    /// Parses a message selector into a tree of OperatorImpl, LiteralImpl, IdentifierImpl and
    /// LikeOperatorImpl nodes, reading tokens from MatchParserImplTokenManager. Precedence, from
    /// loosest to tightest: OR, AND, NOT, the predicates (comparison, [NOT] BETWEEN, [NOT] IN,
    /// [NOT] LIKE ... [ESCAPE], IS [NOT] NULL), + and -, * and /, unary + and -.
    /// A selector that cannot be parsed, whose operand types do not fit their operators, or that is
    /// not a condition gives a node of type INVALID; callers test Selector.Type for that.
    /// A strict parse takes the JMS grammar alone; otherwise a double-quoted identifier is also
    /// accepted.
    /// </summary>
    internal sealed class MatchParserImpl : MatchParserImplConstants, MatchParser
    {
        // Token kinds of the operators and punctuation (MatchParserImplConstants.tokenImage 1-13).
        private const int LESS = 1, GREATER = 2, LESSEQ = 3, GREATEREQ = 4, NOTEQ = 5, EQUALS = 6,
            PLUS = 7, MINUS = 8, TIMES = 9, DIVIDE = 10, LPAREN = 11, RPAREN = 12, COMMA = 13;

        private IBMUnicodeCharStream stream;
        private MatchParserImplTokenManager tokenSource;
        /// <summary>The last token consumed; its next is the lookahead once read.</summary>
        private Token token;
        private bool strict;
        private string text;
        /// <summary>The parsed tree, null until Selector is first read.</summary>
        private ISelector selector;

        private MatchParserImpl(IBMUnicodeCharStream stream)
        {
            this.stream = stream;
            tokenSource = new MatchParserImplTokenManager(stream);
        }

        /// <summary>
        /// Readies a parser for the selector text, reusing the given one when it is a
        /// MatchParserImpl. The text is parsed when Selector is first read.
        /// </summary>
        internal static MatchParser Prime(MatchParser reuse, string selector, bool strict)
        {
            MatchParserImpl parser = reuse as MatchParserImpl;
            if (parser == null)
            {
                parser = new MatchParserImpl(new IBMUnicodeCharStream(new StringReader(selector), 1, 1));
            }
            else
            {
                parser.stream.ReInit(new StringReader(selector), 1, 1);
                parser.tokenSource.ReInit(parser.stream);
            }
            parser.token = new Token();
            parser.strict = strict;
            parser.text = selector;
            parser.selector = null;
            return parser;
        }

        public ISelector Selector
        {
            get
            {
                if (selector == null) selector = ParseWholeSelector();
                return selector;
            }
        }

        private ISelector ParseWholeSelector()
        {
            try
            {
                ISelector sel = OrExpression();
                Consume(EOF);
                if (!sel.MayBeBoolean)
                    throw new ParseException("The selector is not a condition: " + text);
                return sel;
            }
            catch (Exception)
            {
                // Syntax errors (ParseException, TokenMgrError), bad literals and operand types
                // that do not fit all make the selector invalid.
                LiteralImpl invalid = new LiteralImpl(text);
                invalid.type = SelectorConstants.INVALID;
                return invalid;
            }
        }

        // ---------------------------------------------------------------- token handling

        private Token Lookahead()
        {
            if (token.next == null) token.next = tokenSource.NextToken;
            return token.next;
        }

        private int Kind
        {
            get { return Lookahead().kind; }
        }

        private Token Consume(int kind)
        {
            if (Kind != kind) throw Unexpected(kind);
            token = token.next;
            return token;
        }

        /// <summary>Reports the lookahead token as unexpected where one of kinds was wanted.</summary>
        private ParseException Unexpected(params int[] kinds)
        {
            Lookahead();
            int[][] expected = new int[kinds.Length][];
            for (int i = 0; i < kinds.Length; i++) expected[i] = new int[] { kinds[i] };
            return new ParseException(token, expected, tokenImage);
        }

        /// <summary>
        /// A node whose operand types do not fit its operator has the type INCOMPATIBLE; that is
        /// refused where the node is built, since its parents can no longer tell.
        /// </summary>
        private ISelector Checked(ISelector sel)
        {
            if (sel == null || sel.Type == SelectorConstants.INCOMPATIBLE)
                // null comes from ParseUtil.ConvertLike for an escape that is not one character.
                throw new ParseException("Operands of the wrong type at line " + token.endLine + ", column " + token.endColumn + ": " + text);
            return sel;
        }

        // ---------------------------------------------------------------- grammar

        private ISelector OrExpression()
        {
            ISelector left = AndExpression();
            while (Kind == OR)
            {
                Consume(OR);
                left = Checked(new OperatorImpl(SelectorConstants.OR, left, AndExpression()));
            }
            return left;
        }

        private ISelector AndExpression()
        {
            ISelector left = NotExpression();
            while (Kind == AND)
            {
                Consume(AND);
                left = Checked(new OperatorImpl(SelectorConstants.AND, left, NotExpression()));
            }
            return left;
        }

        private ISelector NotExpression()
        {
            if (Kind == NOT)
            {
                Consume(NOT);
                return Checked(new OperatorImpl(SelectorConstants.NOT, NotExpression()));
            }
            return Predicate();
        }

        private ISelector Predicate()
        {
            ISelector left = Additive();
            int op;
            switch (Kind)
            {
                case EQUALS: op = SelectorConstants.EQ; break;
                case NOTEQ: op = SelectorConstants.NE; break;
                case LESS: op = SelectorConstants.LT; break;
                case GREATER: op = SelectorConstants.GT; break;
                case LESSEQ: op = SelectorConstants.LE; break;
                case GREATEREQ: op = SelectorConstants.GE; break;

                case IS:
                    Consume(IS);
                    bool isNot = Kind == NOT;
                    if (isNot) Consume(NOT);
                    Consume(NULL);
                    return Negated(isNot, Checked(new OperatorImpl(SelectorConstants.IS_NULL, left)));

                case NOT:
                    Consume(NOT);
                    if (Kind != BETWEEN && Kind != IN && Kind != LIKE) throw Unexpected(BETWEEN, IN, LIKE);
                    return Negated(true, Membership(left));

                case BETWEEN:
                case IN:
                case LIKE:
                    return Membership(left);

                default:
                    return left;
            }
            Consume(Kind);
            return Checked(new OperatorImpl(op, left, Additive()));
        }

        /// <summary>BETWEEN, IN or LIKE after the left operand (and any NOT).</summary>
        private ISelector Membership(ISelector left)
        {
            switch (Kind)
            {
                case BETWEEN:
                    Consume(BETWEEN);
                    ISelector low = Additive();
                    Consume(AND);
                    ISelector high = Additive();
                    return Checked(ParseUtil.ConvertRange(left, low, high));

                case IN:
                    Consume(IN);
                    Consume(LPAREN);
                    IList items = new ArrayList();
                    items.Add(ParseUtil.ParseStringLiteral(Consume(STRING_LITERAL).image));
                    while (Kind == COMMA)
                    {
                        Consume(COMMA);
                        items.Add(ParseUtil.ParseStringLiteral(Consume(STRING_LITERAL).image));
                    }
                    Consume(RPAREN);
                    return Checked(ParseUtil.ConvertSet(left, items));

                default:
                    Consume(LIKE);
                    string pattern = Consume(STRING_LITERAL).image;
                    string escape = null;
                    if (Kind == ESCAPE)
                    {
                        Consume(ESCAPE);
                        escape = Consume(STRING_LITERAL).image;
                    }
                    // Null for an escape that is not one character or a pattern ending in it.
                    return Checked(ParseUtil.ConvertLike(left, pattern, escape));
            }
        }

        private ISelector Negated(bool not, ISelector sel)
        {
            return not ? Checked(new OperatorImpl(SelectorConstants.NOT, sel)) : sel;
        }

        private ISelector Additive()
        {
            ISelector left = Multiplicative();
            while (Kind == PLUS || Kind == MINUS)
            {
                int op = Kind == PLUS ? SelectorConstants.ADD : SelectorConstants.SUB;
                Consume(Kind);
                left = Checked(new OperatorImpl(op, left, Multiplicative()));
            }
            return left;
        }

        private ISelector Multiplicative()
        {
            ISelector left = Unary();
            while (Kind == TIMES || Kind == DIVIDE)
            {
                int op = Kind == TIMES ? SelectorConstants.MUL : SelectorConstants.DIV;
                Consume(Kind);
                left = Checked(new OperatorImpl(op, left, Unary()));
            }
            return left;
        }

        private ISelector Unary()
        {
            if (Kind == MINUS)
            {
                Consume(MINUS);
                return Checked(new OperatorImpl(SelectorConstants.NEG, Unary()));
            }
            if (Kind == PLUS)
            {
                // A unary plus leaves a number as it is.
                Consume(PLUS);
                ISelector operand = Unary();
                if (!operand.MayBeNumeric)
                    throw new ParseException("A unary plus needs a number at line " + token.endLine + ", column " + token.endColumn + ": " + text);
                return operand;
            }
            return Primary();
        }

        private ISelector Primary()
        {
            switch (Kind)
            {
                case INTEGER_LITERAL:
                    return ParseUtil.ParseIntegerLiteral(Consume(INTEGER_LITERAL).image);
                case FLOATING_POINT_LITERAL:
                    return ParseUtil.ParseFloatingLiteral(Consume(FLOATING_POINT_LITERAL).image);
                case STRING_LITERAL:
                    return ParseUtil.ParseStringLiteral(Consume(STRING_LITERAL).image);
                case TRUE:
                    Consume(TRUE);
                    return new LiteralImpl(true);
                case FALSE:
                    Consume(FALSE);
                    return new LiteralImpl(false);
                case IDENTIFIER:
                    return new IdentifierImpl(Consume(IDENTIFIER).image);
                case LPAREN:
                    Consume(LPAREN);
                    ISelector inner = OrExpression();
                    Consume(RPAREN);
                    return inner;
                case QUOTED_IDENTIFIER:
                    if (!strict)
                    {
                        // The name between the double quotes, with its backslash escapes undone.
                        string image = Consume(QUOTED_IDENTIFIER).image;
                        return new IdentifierImpl(System.Text.RegularExpressions.Regex.Unescape(image.Substring(1, image.Length - 2)));
                    }
                    break;
            }
            throw Unexpected(INTEGER_LITERAL, FLOATING_POINT_LITERAL, STRING_LITERAL, TRUE, FALSE, IDENTIFIER, LPAREN, PLUS, MINUS);
        }
    }
}
