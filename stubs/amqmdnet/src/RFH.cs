// Stand-in for the outside queue-manager client library (amqmdnet): the rules-and-formatting
// headers (version 1 and version 2) that a message can carry in front of its data. Integers follow
// the message's encoding; the name/value text is padded to a multiple of four bytes.
using System;
using System.Collections.Generic;
using System.Text;

namespace IBM.WMQ
{
    /// <summary>Version 1 header: "RFH ", version, length, encoding, CCSID, format, flags, name/value text.</summary>
    public class RFH
    {
        internal const int FixedLength = 32;

        public RFH()
        {
            Encoding = MQC.MQENC_NATIVE;
            Ccsid = 1208;
            Format = MQC.MQFMT_NONE;
            NameValueString = "";
        }

        /// <summary>Reads the header at the message's position and leaves the position after it.</summary>
        public RFH(MQMessage msg)
        {
            int start = msg.DataOffset;
            string id = System.Text.Encoding.ASCII.GetString(msg.ReadBytes(4));
            int version = msg.ReadInt();
            if (id != "RFH " || version != 1) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HEADER_ERROR);
            int strucLength = msg.ReadInt();
            Encoding = msg.ReadInt();
            Ccsid = msg.ReadInt();
            Format = System.Text.Encoding.ASCII.GetString(msg.ReadBytes(MQC.MQ_FORMAT_LENGTH));
            msg.ReadInt();
            NameValueString = System.Text.Encoding.UTF8.GetString(msg.ReadBytes(strucLength - FixedLength)).TrimEnd(' ', '\0');
            msg.DataOffset = start + strucLength;
        }

        public int Encoding { get; set; }
        public int Ccsid { get; set; }
        public string Format { get; set; }
        public string NameValueString { get; set; }

        /// <summary>The value after a name in the name/value text, or null.</summary>
        public string GetValue(string name)
        {
            List<string> tokens = Tokens(NameValueString);
            for (int i = 0; i + 1 < tokens.Count; i += 2)
            {
                if (tokens[i] == name) return tokens[i + 1];
            }
            return null;
        }

        private static List<string> Tokens(string s)
        {
            List<string> list = new List<string>();
            int i = 0;
            s = s ?? "";
            while (i < s.Length)
            {
                if (Char.IsWhiteSpace(s[i])) { i++; continue; }
                StringBuilder sb = new StringBuilder();
                if (s[i] == '"')
                {
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '"')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '"') { sb.Append('"'); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                }
                else
                {
                    while (i < s.Length && !Char.IsWhiteSpace(s[i])) sb.Append(s[i++]);
                }
                list.Add(sb.ToString());
            }
            return list;
        }

        internal static byte[] Padded(string text)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            int len = (b.Length + 3) / 4 * 4;
            byte[] r = new byte[len];
            for (int i = 0; i < len; i++) r[i] = i < b.Length ? b[i] : (byte)' ';
            return r;
        }

        /// <summary>Writes the header at the message's position.</summary>
        public void Write(MQMessage msg)
        {
            byte[] nv = Padded(NameValueString);
            msg.Write(System.Text.Encoding.ASCII.GetBytes("RFH "));
            msg.WriteInt(1);
            msg.WriteInt(FixedLength + nv.Length);
            msg.WriteInt(Encoding);
            msg.WriteInt(Ccsid);
            msg.Write(System.Text.Encoding.ASCII.GetBytes(QmConnection.Pad(Format, MQC.MQ_FORMAT_LENGTH)));
            msg.WriteInt(0);
            msg.Write(nv);
        }
    }

    /// <summary>
    /// Version 2 header: "RFH ", version 2, length, encoding, CCSID, format, flags, name/value CCSID,
    /// then folders, each a length and its text.
    /// </summary>
    public class RFH2
    {
        internal const int FixedLength = 36;

        public RFH2()
        {
            Encoding = MQC.MQENC_NATIVE;
            Ccsid = 1208;
            Format = MQC.MQFMT_NONE;
            NameValueString = "";
        }

        /// <summary>Reads the header at the message's position (all folders joined) and leaves the position after it.</summary>
        public RFH2(MQMessage msg)
        {
            int start = msg.DataOffset;
            string id = System.Text.Encoding.ASCII.GetString(msg.ReadBytes(4));
            int version = msg.ReadInt();
            if (id != "RFH " || version != 2) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HEADER_ERROR);
            int strucLength = msg.ReadInt();
            Encoding = msg.ReadInt();
            Ccsid = msg.ReadInt();
            Format = System.Text.Encoding.ASCII.GetString(msg.ReadBytes(MQC.MQ_FORMAT_LENGTH));
            msg.ReadInt();
            msg.ReadInt();
            StringBuilder all = new StringBuilder();
            while (msg.DataOffset + 4 <= start + strucLength)
            {
                int len = msg.ReadInt();
                all.Append(System.Text.Encoding.UTF8.GetString(msg.ReadBytes(len)).TrimEnd(' ', '\0'));
            }
            NameValueString = all.ToString();
            NameValueLength = NameValueString.Length;
            msg.DataOffset = start + strucLength;
        }

        public int Encoding { get; set; }
        public int Ccsid { get; set; }
        public string Format { get; set; }
        public string NameValueString { get; set; }
        public int NameValueLength { get; set; }

        /// <summary>Writes the header with the name/value text as one folder.</summary>
        public void Write(MQMessage msg)
        {
            byte[] nv = RFH.Padded(NameValueString);
            msg.Write(System.Text.Encoding.ASCII.GetBytes("RFH "));
            msg.WriteInt(2);
            msg.WriteInt(FixedLength + 4 + nv.Length);
            msg.WriteInt(Encoding);
            msg.WriteInt(Ccsid);
            msg.Write(System.Text.Encoding.ASCII.GetBytes(QmConnection.Pad(Format, MQC.MQ_FORMAT_LENGTH)));
            msg.WriteInt(0);
            msg.WriteInt(1208);
            msg.WriteInt(nv.Length);
            msg.Write(nv);
        }
    }
}
