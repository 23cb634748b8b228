/*
 * Represents a unary or binary operator node of a selector tree. Each constructor stores the
 * operands and computes the result type with AssignType. Unless that type is INCOMPATIBLE, it then
 * evaluates any operand that is an operator with no identifiers and replaces it with a
 * LiteralImpl, and records how many identifiers the subtree holds. Equality, hashing, interning,
 * cloning and printing each recurse through the operands.
 */
using System;
using System.IO;

namespace IBM.XMS.Match.Selector.Impl
{
    class OperatorImpl : SelectorImpl, IOperator
    {
        public int op;
        public ISelector[] operands;
        private int hashcode;
        private bool hashCodeCached;

        public OperatorImpl(int op, ISelector op1)
        {
            this.op = op;
            this.operands = new ISelector[] { op1 };
            AssignType();
            // An incompatible node stops here, so it keeps numIds 0 and its operands are not
            // folded.
            if (type == INCOMPATIBLE) return;

            this.numIds = op1.NumIds;
            // An operand such as 2+3 is replaced by a literal holding its evaluated result.
            if (numIds == 0 && op1 is IOperator) operands[0] = new LiteralImpl(Matching.Evaluator.Eval(op1));
        }
        public OperatorImpl(int op, ISelector op1, ISelector op2)
        {
            this.op = op;
            this.operands = new ISelector[] { op1, op2 };
            AssignType();
            if (type == INCOMPATIBLE) return;

            if (op1.NumIds == 0 && op1 is IOperator) operands[0] = new LiteralImpl(Matching.Evaluator.Eval(op1));

            if (op2.NumIds == 0 && op2 is IOperator) operands[1] = new LiteralImpl(Matching.Evaluator.Eval(op2));
            // Counts come from the original operands; a folded operand had 0 identifiers in any
            // case.
            this.numIds = op1.NumIds + op2.NumIds;
        }
        public OperatorImpl(BinaryReader buf)
        {
            op = (sbyte)buf.ReadByte();
            // Operator codes below NE take one operand and the rest take two; each operand is
            // decoded recursively from the same reader.
            operands = new SelectorImpl[(op < NE) ? 1 : 2];
            for (int i = 0; i < operands.Length; i++)
            {
                operands[i] = SelectorImpl.DecodeSubtree(buf);
            }
            AssignType();
            if (type == INCOMPATIBLE) return;

            for (int i = 0; i < operands.Length; i++)
            {
                ISelector operand = operands[i];
                if (operand.NumIds == 0 && operand is IOperator) operands[i] = new LiteralImpl(Matching.Evaluator.Eval(operand));
                // operand still names the original node, whose count of 0 matches any literal that
                // replaced it.
                numIds += operand.NumIds;
            }
        }

        public virtual int Op
        {
            get
            {
                return op;
            }
        }
        public virtual ISelector[] Operands
        {
            get
            {
                return operands;
            }
        }

        /// <summary>
        /// Several MayBe checks fix an UNKNOWN operand to the type they ask about, so calling them
        /// also types identifiers. Because || and &amp;&amp; short-circuit, the right operand stays
        /// untyped when the left one already fails.
        /// </summary>
        public virtual void AssignType()
        {
            switch (op)
            {
                case NOT: this.type = operands[0].MayBeBoolean ? BOOLEAN : INCOMPATIBLE; break;
                // NEG keeps the operand's own numeric type as the result.
                case NEG: this.type = operands[0].MayBeNumeric ? operands[0].Type : INCOMPATIBLE; break;

                // type doesn't matter
                case IS_NULL: this.type = (operands[0] is Identifier) ? BOOLEAN : INCOMPATIBLE; break;

                // string op
                case LIKE: this.type = operands[0].MayBeString ? BOOLEAN : INCOMPATIBLE; break;
                case TOPIC_LIKE: this.type = operands[0].Type == TOPIC ? BOOLEAN : INCOMPATIBLE; break;

                case NE:
                case EQ:
                    // Equality compares families, not exact types: INT through DOUBLE all count as
                    // NATIVE_INT and TOPIC counts as STRING, so an int may equal a double. An
                    // UNKNOWN side adopts the other side's adjusted type and has it written back;
                    // in x = 3.5, x becomes NATIVE_INT. Two UNKNOWN sides stay UNKNOWN, and the
                    // node is still BOOLEAN.
                    int left = operands[0].Type, right = operands[1].Type;

                    // adjust
                    if (left >= INT && left <= DOUBLE) left = NATIVE_INT;
                    if (right >= INT && right <= DOUBLE) right = NATIVE_INT;
                    if (left == TOPIC) left = STRING;
                    if (right == TOPIC) right = STRING;
                    if (left == UNKNOWN)
                    {
                        left = right;
                        operands[0].Type = right;
                    }
                    else if (right == UNKNOWN)
                    {
                        right = left;
                        operands[1].Type = left;
                    }

                    this.type = (left == right) ? BOOLEAN : INCOMPATIBLE;
                    break;

                case LT:
                case LE:
                case GT:
                case GE:
                    this.type = operands[0].MayBeNumeric && operands[1].MayBeNumeric ? BOOLEAN : INCOMPATIBLE;
                    break;

                case ADD:
                case SUB:
                case MUL:
                case DIV:
                    if (!operands[0].MayBeNumeric || !operands[1].MayBeNumeric)
                    {
                        this.type = INCOMPATIBLE;
                    }
                    else
                    {
                        // The result takes the larger type code of the two operands, so the
                        // numeric order of those constants decides widening.
                        this.type = operands[0].Type > operands[1].Type ? operands[0].Type : operands[1].Type;
                    }
                    break;

                case OR:
                case AND:
                    this.type = operands[0].MayBeBoolean && operands[1].MayBeBoolean ? BOOLEAN : INCOMPATIBLE;
                    break;

                default: this.type = INCOMPATIBLE; break;
            }


        }
        public override void EncodeSelf(BinaryWriter buf)
        {
            // Pre-order form: the op byte, then each operand's own encoding.
            buf.Write((byte)op);
            for (int i = 0; i < operands.Length; i++)
            {
                operands[i].EncodeSelf(buf);
            }
        }

        public override ISelector Intern(IInternTable table)
        {
            // Children are interned first so this node is looked up with already shared operands;
            // Unintern releases the children before itself.
            for (int i = 0; i < operands.Length; i++) operands[i] = operands[i].Intern(table);
            return base.Intern(table);
        }
        public override void Unintern(IInternTable table)
        {
            for (int i = 0; i < operands.Length; i++) operands[i].Unintern(table);
            base.Unintern(table);
        }
        public override bool Equals(object o)
        {
            if (o is IOperator && base.Equals(o))
            {
                IOperator val = (IOperator)o;
                if (op != val.Op) return false;
                for (int i = 0; i < operands.Length; i++)
                {
                    if (!operands[i].Equals(val.Operands[i])) return false;
                }
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Computed once and then cached. Each operand shifts the running value left 9 bits and
            // adds its hash: op 5 with operand hashes 1 and 2 gives ((5<<9)+1)<<9 + 2 = 1311234. A
            // later SetOperand does not change the cached value.
            if (hashCodeCached) return hashcode;
            int ret = op;
            for (int i = 0; i < operands.Length; i++)
            {
                ret = (ret << 9) + operands[i].GetHashCode();
            }
            hashCodeCached = true;
            hashcode = ret;
            return ret;
        }

        public override Object Clone()
        {
            // MemberwiseClone shares the operands array, so the clone is given its own array
            // before SetOperand fills it.
            IOperator clone = (IOperator)base.Clone();
            ((OperatorImpl)clone).operands = new ISelector[operands.Length];
            // Each operand is cloned in turn, so the copy shares no operand node with the
            // original.
            for (int i = 0; i < operands.Length; i++)
            {
                clone.SetOperand(i, (ISelector)operands[i].Clone());
            }
            return clone;
        }

        public override string ToString()
        {
            string mid = null;
            // An operand is parenthesised when its Precedence number is higher, meaning it binds
            // more loosely: an ADD under a MUL prints as (a+b)*c, while a MUL under an ADD prints
            // bare.
            int precedence = Precedence(this);
            string left = operands[0].ToString(), right = null;
            if (Precedence(operands[0]) > precedence) left = "(" + left + ")";
            if (operands.Length > 1)
            {
                right = operands[1].ToString();
                if (Precedence(operands[1]) > precedence) right = "(" + right + ")";
            }
            switch (op)
            {
                case NOT: return "NOT " + left;
                case NEG: return "-" + left;
                case IS_NULL: return left + " IS NULL";
                case NE: mid = "<>"; break;
                case GT: mid = ">"; break;
                case LT: mid = "<"; break;
                case GE: mid = ">="; break;
                case LE: mid = "<="; break;
                case EQ: mid = "="; break;
                case AND: mid = " AND "; break;
                case OR: mid = " OR "; break;
                case ADD: mid = "+"; break;
                case SUB: mid = "-"; break;
                case MUL: mid = "*"; break;
                case DIV: mid = "/"; break;
                default: throw new InvalidOperationException();
            }
            return left + mid + right;
        }

        private int Precedence(ISelector sel)
        {
            // Leaves and unary operators (codes below NE) count as 0, so they are never
            // parenthesised; OR falls to the default 5, the loosest.
            if (!(sel is IOperator)) return 0;
            IOperator op = (IOperator)sel;
            if (op.Op < NE) return 0;
            switch (op.Op)
            {
                case MUL:
                case DIV:
                    return 1;

                case ADD:
                case SUB:
                    return 2;

                case EQ:
                case GT:
                case LT:
                case GE:
                case LE:
                case NE:
                    return 3;

                case AND:
                    return 4;

                default:
                    return 5;
            }
        }

        public virtual void SetOperand(int i, ISelector operand)
        {
            // Replaces an operand without recomputing the type, the identifier count or the cached
            // hash.
            operands[i] = operand;
        }
    }
}
