// Stand-in for the queue manager behind the outside queue-manager client library (amqmdnet): message
// selection. A queue handle opened with a selection string, and a subscription with one, only see the
// messages the selector accepts. The selector is JMS selector syntax over the message header fields
// (JMSMessageID, JMSCorrelationID, JMSPriority, JMSDeliveryMode, JMSType, JMSTimestamp) and the user
// properties carried in the MQRFH2 header at the start of the message data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace IBM.WMQ
{
    /// <summary>
    /// Compiles a selector string into a tree of nodes and tests messages against it. Compile has
    /// Parser split the text into tokens and build the tree by precedence, from OR, AND and NOT
    /// down to comparisons, sums, products, unary signs and primaries, then rejects any text left
    /// over. Matches builds a dictionary of header values from the message descriptor, adds fields
    /// and user properties from the RFH2 folders at the start of the data, and evaluates the tree
    /// over it. Evaluation uses three values: null stands for unknown, and a message is accepted
    /// only when the result is boolean true.
    /// </summary>
    internal sealed class QmSelector
    {
        private abstract class Node
        {
            internal abstract object Eval(Dictionary<string, object> props);
        }

        private sealed class Literal : Node
        {
            internal object Value;
            internal override object Eval(Dictionary<string, object> props) { return Value; }
        }

        private sealed class Identifier : Node
        {
            internal string Name;
            internal override object Eval(Dictionary<string, object> props)
            {
                object v;
                return props.TryGetValue(Name, out v) ? v : null;
            }
        }

        private sealed class Unary : Node
        {
            internal string Op;
            internal Node A;
            internal override object Eval(Dictionary<string, object> props)
            {
                object a = A.Eval(props);
                if (Op == "NOT") return a is bool ? (object)!(bool)a : null;
                if (!IsNumber(a)) return null;
                if (Op == "-") return a is double ? (object)(-(double)a) : -(long)a;
                return a;
            }
        }

        private sealed class Binary : Node
        {
            internal string Op;
            internal Node A, B;
            internal override object Eval(Dictionary<string, object> props)
            {
                if (Op == "AND")
                {
                    object l = A.Eval(props);
                    if (l is bool && !(bool)l) return false;
                    object r = B.Eval(props);
                    if (r is bool && !(bool)r) return false;
                    return l is bool && r is bool ? (object)true : null;
                }
                if (Op == "OR")
                {
                    object l = A.Eval(props);
                    if (l is bool && (bool)l) return true;
                    object r = B.Eval(props);
                    if (r is bool && (bool)r) return true;
                    return l is bool && r is bool ? (object)false : null;
                }
                object x = A.Eval(props), y = B.Eval(props);
                if (x == null || y == null) return null;
                switch (Op)
                {
                    case "+": case "-": case "*": case "/":
                        if (!IsNumber(x) || !IsNumber(y)) return null;
                        if (x is long && y is long && Op != "/")
                        {
                            long a = (long)x, b = (long)y;
                            return Op == "+" ? a + b : Op == "-" ? a - b : a * b;
                        }
                        double da = Convert.ToDouble(x), db = Convert.ToDouble(y);
                        return Op == "+" ? da + db : Op == "-" ? da - db : Op == "*" ? da * db : da / db;
                    default:
                        int? c = CompareValues(x, y);
                        if (c == null) return Op == "<>" ? (object)(!x.Equals(y)) : (Op == "=" ? (object)false : null);
                        switch (Op)
                        {
                            case "=": return c == 0;
                            case "<>": return c != 0;
                            case "<": return c < 0;
                            case ">": return c > 0;
                            case "<=": return c <= 0;
                            default: return c >= 0;
                        }
                }
            }
        }

        private sealed class Between : Node
        {
            internal Node A, Low, High;
            internal bool Not;
            internal override object Eval(Dictionary<string, object> props)
            {
                object a = A.Eval(props), l = Low.Eval(props), h = High.Eval(props);
                if (a == null || l == null || h == null) return null;
                int? c1 = CompareValues(a, l), c2 = CompareValues(a, h);
                if (c1 == null || c2 == null) return null;
                bool r = c1 >= 0 && c2 <= 0;
                return Not ? !r : r;
            }
        }

        private sealed class In : Node
        {
            internal Node A;
            internal List<string> Values = new List<string>();
            internal bool Not;
            internal override object Eval(Dictionary<string, object> props)
            {
                string a = A.Eval(props) as string;
                if (a == null) return null;
                bool r = Values.Contains(a);
                return Not ? !r : r;
            }
        }

        private sealed class Like : Node
        {
            internal Node A;
            internal Regex Pattern;
            internal bool Not;
            internal override object Eval(Dictionary<string, object> props)
            {
                string a = A.Eval(props) as string;
                if (a == null) return null;
                bool r = Pattern.IsMatch(a);
                return Not ? !r : r;
            }
        }

        private sealed class IsNull : Node
        {
            internal Node A;
            internal bool Not;
            internal override object Eval(Dictionary<string, object> props)
            {
                bool r = A.Eval(props) == null;
                return Not ? !r : r;
            }
        }

        private readonly Node root;

        private QmSelector(Node root)
        {
            this.root = root;
        }

        private static bool IsNumber(object o)
        {
            return o is long || o is double;
        }

        private static int? CompareValues(object x, object y)
        {
            if (IsNumber(x) && IsNumber(y)) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            if (x is string && y is string) return String.CompareOrdinal((string)x, (string)y);
            if (x is bool && y is bool) return ((bool)x == (bool)y) ? 0 : 1;
            return null;
        }

        /// <summary>Parses a selector; a selector that does not parse is an error of the open.</summary>
        internal static QmSelector Compile(string text)
        {
            try
            {
                Parser p = new Parser(text);
                Node n = p.ParseOr();
                if (p.Peek() != null) throw new FormatException("unexpected " + p.Peek());
                return new QmSelector(n);
            }
            catch (FormatException)
            {
                throw new QmError(2459);
            }
        }

        /// <summary>Does the selector accept this message?</summary>
        internal bool Matches(MQMessageDescriptor md, byte[] data)
        {
            object r = root.Eval(Properties(md, data));
            return r is bool && (bool)r;
        }

        // ---- message properties ----

        private static Dictionary<string, object> Properties(MQMessageDescriptor md, byte[] data)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            p["JMSMessageID"] = "ID:" + BitConverter.ToString(md.MsgId ?? new byte[24]).Replace("-", "").ToLowerInvariant();
            bool noCorrel = true;
            foreach (byte b in md.CorrelId ?? new byte[0]) if (b != 0) noCorrel = false;
            if (!noCorrel) p["JMSCorrelationID"] = "ID:" + BitConverter.ToString(md.CorrelId).Replace("-", "").ToLowerInvariant();
            p["JMSPriority"] = (long)md.Priority;
            p["JMSDeliveryMode"] = md.Persistence == MQC.MQPER_PERSISTENT ? "PERSISTENT" : "NON_PERSISTENT";
            DateTime put;
            if (DateTime.TryParseExact(QmConnection.Trim(md.PutDate) + QmConnection.Trim(md.PutTime), "yyyyMMddHHmmssff",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out put))
            {
                p["JMSTimestamp"] = (put.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
            }
            if (QmConnection.Trim(md.Format) == "MQHRF2") ReadRfh2(md.Encoding, data, p);
            return p;
        }

        private static int ReadInt(byte[] d, int off, bool reversed)
        {
            if (reversed) return d[off] | d[off + 1] << 8 | d[off + 2] << 16 | d[off + 3] << 24;
            return d[off] << 24 | d[off + 1] << 16 | d[off + 2] << 8 | d[off + 3];
        }

        private static void ReadRfh2(int encoding, byte[] d, Dictionary<string, object> p)
        {
            if (d == null || d.Length < RFH2.FixedLength || Encoding.ASCII.GetString(d, 0, 4) != "RFH ") return;
            bool reversed = (encoding & MQC.MQENC_INTEGER_MASK) == MQC.MQENC_INTEGER_REVERSED;
            int strucLength = ReadInt(d, 8, reversed);
            int pos = RFH2.FixedLength;
            while (pos + 4 <= strucLength && pos + 4 <= d.Length)
            {
                int len = ReadInt(d, pos, reversed);
                pos += 4;
                if (len < 0 || pos + len > d.Length) break;
                string folder = Encoding.UTF8.GetString(d, pos, len).TrimEnd(' ', '\0');
                pos += len;
                ReadFolder(folder, p);
            }
        }

        private static readonly Regex element = new Regex("<([A-Za-z_][\\w.]*)([^>]*?)(/>|>(.*?)</\\1>)", RegexOptions.Singleline);
        private static readonly Regex dtAttribute = new Regex("dt\\s*=\\s*['\"]([^'\"]*)['\"]");

        private static void ReadFolder(string folder, Dictionary<string, object> p)
        {
            Match outer = element.Match(folder);
            if (!outer.Success) return;
            string folderName = outer.Groups[1].Value;
            string content = outer.Groups[4].Value;
            foreach (Match m in element.Matches(content))
            {
                string name = m.Groups[1].Value;
                string attrs = m.Groups[2].Value;
                object value = null;
                if (m.Groups[3].Value != "/>" && attrs.IndexOf("nil", StringComparison.Ordinal) < 0)
                {
                    Match dt = dtAttribute.Match(attrs);
                    value = Typed(dt.Success ? dt.Groups[1].Value : "string", Unescape(m.Groups[4].Value));
                }
                switch (folderName)
                {
                    case "usr":
                        p[name] = value;
                        break;
                    case "jms":
                        if (name == "Cid") p["JMSCorrelationID"] = value;
                        else if (name == "Pri" && value is string) p["JMSPriority"] = Typed("i4", (string)value);
                        else if (name == "Dlv") p["JMSDeliveryMode"] = "2".Equals(value as string) ? "PERSISTENT" : "NON_PERSISTENT";
                        else if (name == "Tms" && value is string) p["JMSTimestamp"] = Typed("i8", (string)value);
                        else if (name == "Gid") p["JMSXGroupID"] = value;
                        else if (name == "Seq" && value is string) p["JMSXGroupSeq"] = Typed("i4", (string)value);
                        break;
                    case "mcd":
                        if (name == "Type") p["JMSType"] = value;
                        break;
                }
            }
        }

        private static string Unescape(string s)
        {
            return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        private static object Typed(string dt, string text)
        {
            try
            {
                switch (dt)
                {
                    case "i1": case "i2": case "i4": case "i8": case "int":
                        return Int64.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    case "r4": case "r8":
                        return Double.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    case "boolean":
                        return text.Trim() == "1" || text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                    default:
                        return text;
                }
            }
            catch (FormatException)
            {
                return text;
            }
        }

        // ---- parser ----

        private sealed class Parser
        {
            private readonly List<string> tokens = new List<string>();
            private int pos;

            internal Parser(string text)
            {
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (Char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '\'')
                    {
                        StringBuilder sb = new StringBuilder("'");
                        i++;
                        while (true)
                        {
                            if (i >= text.Length) throw new FormatException("unterminated string");
                            if (text[i] == '\'')
                            {
                                if (i + 1 < text.Length && text[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                                i++;
                                break;
                            }
                            sb.Append(text[i++]);
                        }
                        tokens.Add(sb.ToString());
                        continue;
                    }
                    if (Char.IsDigit(c) || (c == '.' && i + 1 < text.Length && Char.IsDigit(text[i + 1])))
                    {
                        int start = i;
                        while (i < text.Length && (Char.IsLetterOrDigit(text[i]) || text[i] == '.'
                            || ((text[i] == '+' || text[i] == '-') && (text[i - 1] == 'e' || text[i - 1] == 'E')))) i++;
                        tokens.Add(text.Substring(start, i - start));
                        continue;
                    }
                    if (Char.IsLetter(c) || c == '_' || c == '$')
                    {
                        int start = i;
                        while (i < text.Length && (Char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '$' || text[i] == '.')) i++;
                        tokens.Add(text.Substring(start, i - start));
                        continue;
                    }
                    if (i + 1 < text.Length && (text.Substring(i, 2) == "<>" || text.Substring(i, 2) == "<=" || text.Substring(i, 2) == ">="))
                    {
                        tokens.Add(text.Substring(i, 2));
                        i += 2;
                        continue;
                    }
                    if ("=<>+-*/(),".IndexOf(c) >= 0)
                    {
                        tokens.Add(c.ToString());
                        i++;
                        continue;
                    }
                    throw new FormatException("unexpected character " + c);
                }
            }

            internal string Peek()
            {
                return pos < tokens.Count ? tokens[pos] : null;
            }

            private bool Keyword(string k)
            {
                string t = Peek();
                if (t != null && t.Equals(k, StringComparison.OrdinalIgnoreCase))
                {
                    pos++;
                    return true;
                }
                return false;
            }

            private string Next()
            {
                if (pos >= tokens.Count) throw new FormatException("unexpected end");
                return tokens[pos++];
            }

            private void Expect(string t)
            {
                if (Next() != t) throw new FormatException("expected " + t);
            }

            internal Node ParseOr()
            {
                Node n = ParseAnd();
                while (Keyword("OR")) n = new Binary { Op = "OR", A = n, B = ParseAnd() };
                return n;
            }

            private Node ParseAnd()
            {
                Node n = ParseNot();
                while (Keyword("AND")) n = new Binary { Op = "AND", A = n, B = ParseNot() };
                return n;
            }

            private Node ParseNot()
            {
                if (Keyword("NOT")) return new Unary { Op = "NOT", A = ParseNot() };
                return ParseComparison();
            }

            private Node ParseComparison()
            {
                Node a = ParseSum();
                string t = Peek();
                if (t == "=" || t == "<>" || t == "<" || t == ">" || t == "<=" || t == ">=")
                {
                    pos++;
                    return new Binary { Op = t, A = a, B = ParseSum() };
                }
                if (Keyword("IS"))
                {
                    bool not = Keyword("NOT");
                    if (!Keyword("NULL")) throw new FormatException("expected NULL");
                    return new IsNull { A = a, Not = not };
                }
                bool negate = Keyword("NOT");
                if (Keyword("BETWEEN"))
                {
                    Node low = ParseSum();
                    if (!Keyword("AND")) throw new FormatException("expected AND");
                    return new Between { A = a, Low = low, High = ParseSum(), Not = negate };
                }
                if (Keyword("IN"))
                {
                    In node = new In { A = a, Not = negate };
                    Expect("(");
                    while (true)
                    {
                        string s = Next();
                        if (!s.StartsWith("'")) throw new FormatException("expected a string");
                        node.Values.Add(s.Substring(1));
                        string sep = Next();
                        if (sep == ")") break;
                        if (sep != ",") throw new FormatException("expected , or )");
                    }
                    return node;
                }
                if (Keyword("LIKE"))
                {
                    string pattern = Next();
                    if (!pattern.StartsWith("'")) throw new FormatException("expected a string");
                    char? escape = null;
                    if (Keyword("ESCAPE"))
                    {
                        string e = Next();
                        if (!e.StartsWith("'") || e.Length != 2) throw new FormatException("bad escape");
                        escape = e[1];
                    }
                    return new Like { A = a, Not = negate, Pattern = LikePattern(pattern.Substring(1), escape) };
                }
                if (negate) throw new FormatException("NOT out of place");
                return a;
            }

            private static Regex LikePattern(string p, char? escape)
            {
                StringBuilder sb = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    if (escape.HasValue && c == escape.Value && i + 1 < p.Length)
                    {
                        sb.Append(Regex.Escape(p[++i].ToString()));
                    }
                    else if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                return new Regex(sb.Append('$').ToString(), RegexOptions.Singleline);
            }

            private Node ParseSum()
            {
                Node n = ParseProduct();
                while (Peek() == "+" || Peek() == "-") n = new Binary { Op = Next(), A = n, B = ParseProduct() };
                return n;
            }

            private Node ParseProduct()
            {
                Node n = ParseUnary();
                while (Peek() == "*" || Peek() == "/") n = new Binary { Op = Next(), A = n, B = ParseUnary() };
                return n;
            }

            private Node ParseUnary()
            {
                if (Peek() == "-" || Peek() == "+") return new Unary { Op = Next(), A = ParseUnary() };
                return ParsePrimary();
            }

            private Node ParsePrimary()
            {
                string t = Next();
                if (t == "(")
                {
                    Node n = ParseOr();
                    Expect(")");
                    return n;
                }
                if (t.StartsWith("'")) return new Literal { Value = t.Substring(1) };
                if (Char.IsDigit(t[0]) || t[0] == '.')
                {
                    string num = t.TrimEnd('l', 'L');
                    long l;
                    if (num.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        && Int64.TryParse(num.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out l))
                    {
                        return new Literal { Value = l };
                    }
                    if (Int64.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new Literal { Value = l };
                    return new Literal { Value = Double.Parse(t.TrimEnd('d', 'D', 'f', 'F'), CultureInfo.InvariantCulture) };
                }
                if (t.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return new Literal { Value = true };
                if (t.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return new Literal { Value = false };
                if (Char.IsLetter(t[0]) || t[0] == '_' || t[0] == '$') return new Identifier { Name = t };
                throw new FormatException("unexpected " + t);
            }
        }
    }
}
