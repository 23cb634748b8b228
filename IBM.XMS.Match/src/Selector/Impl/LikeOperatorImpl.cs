/*
 * Represents a LIKE test on one operand. It keeps the pattern text, the optional escape char and
 * the compiled Pattern used for matching. The binary form appends the pattern text, the escaped
 * flag and, only when that flag is set, the escape char after the operator fields. The reading
 * constructor consumes them in that order and recompiles the Pattern.
 */
using System.IO;


namespace IBM.XMS.Match.Selector.Impl
{
    sealed class LikeOperatorImpl : OperatorImpl, ILikeOperator
    {
        public string strPattern;
        public char escape;
        public bool escaped;
        public Pattern pattern;

        public LikeOperatorImpl(int op, ISelector operand, Pattern pattern, string strPattern, bool escaped, char escape)
            : base(op, operand)
        {
            this.pattern = pattern;
            this.strPattern = strPattern;
            this.escaped = escaped;
            this.escape = escape;
        }
        public LikeOperatorImpl(BinaryReader buf)
            : base(buf)
        {
            this.strPattern = buf.ReadString();
            this.escaped = buf.ReadBoolean();
            if (this.escaped) this.escape = buf.ReadChar();
            this.pattern = (Pattern)IBM.XMS.Match.Selector.Impl.Pattern.ParsePattern(strPattern, escaped, escape);
        }

        public char Escape
        {
            get
            {
                return escape;
            }
        }

        public bool Escaped
        {
            get
            {
                return escaped;
            }
        }

        public string Pattern
        {
            get
            {
                return strPattern;
            }
        }

        public override void EncodeSelf(BinaryWriter buf)
        {
            base.EncodeSelf(buf);
            buf.Write(this.strPattern);
            buf.Write(this.escaped);
            if (this.escaped) buf.Write(this.escape);
        }

        public Pattern InternalPattern
        {
            get
            {
                return pattern;
            }
        }

        /// <summary>
        /// Compares the pattern text and escape settings, not the compiled Pattern; the hash adds
        /// the pattern text's hash to the operator hash.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o is ILikeOperator)
            {
                ILikeOperator val = (ILikeOperator)o;
                return base.Equals(o) && strPattern.Equals(val.Pattern) && escaped == val.Escaped && escape == val.Escape;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode() + strPattern.GetHashCode();
        }
        /// <summary>
        /// Rebuilds the LIKE clause, adding the ESCAPE part only when escaped is set.
        /// </summary>
        public override string ToString()
        {
            return operands[0] + " LIKE '" + strPattern + "'" + (escaped ? (" ESCAPE '" + escape + "'") : "");
        }
    }
}
