// Stand-in for the queued publish/subscribe broker that works beside a queue manager and that the
// older provider (IBM.XMS.WMQ, provider version 6) talks to: commands (RegSub, DeregSub) put on
// SYSTEM.BROKER.CONTROL.QUEUE and publications (Publish) put on the stream queue
// SYSTEM.BROKER.DEFAULT.STREAM, each led by an RFH header (version 1: name/value pairs) or an RFH2
// header (a <psc> folder). Both queues must be defined. The broker keeps its registrations (topic ->
// queue, queue manager, correlation id) in the queue manager's folder, file "registrations", so
// processes share them. It answers a request (or a publication that asks for a positive report) on
// the reply-to queue, with the request's message id as correlation id, and puts each publication on
// the queue of every registration whose topic matches, with that registration's correlation id: an
// RFH publication without the broker's RFH header, an RFH2 one whole (its folders carry the message).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace IBM.WMQ
{
    /// <summary>A subscriber registered with the broker: a line of the registrations file.</summary>
    internal sealed class QmRegistration
    {
        internal string Stream = "";
        internal string Topic = "";
        internal string QMgr = "";
        internal string Queue = "";
        internal string CorrelId = "";    // hex; "" unless registered with CorrelAsId
        internal string SubName = "";
        internal string UserData = "";
        internal int Options;

        internal string Format()
        {
            return String.Join("\t", Array.ConvertAll(new string[] {
                Stream, Topic, QMgr, Queue, CorrelId, SubName, UserData, Options.ToString() }, Uri.EscapeDataString));
        }

        internal static QmRegistration Parse(string line)
        {
            string[] f = Array.ConvertAll(line.Split('\t'), Uri.UnescapeDataString);
            if (f.Length < 8) return null;
            return new QmRegistration { Stream = f[0], Topic = f[1], QMgr = f[2], Queue = f[3], CorrelId = f[4],
                SubName = f[5], UserData = f[6], Options = Int32.Parse(f[7]) };
        }
    }

    /// <summary>The broker: works each message put on the control queue or the stream queue.</summary>
    internal static class QmBroker
    {
        internal const string ControlQueue = "SYSTEM.BROKER.CONTROL.QUEUE";
        internal const string StreamQueue = "SYSTEM.BROKER.DEFAULT.STREAM";
        private const int CorrelAsId = 0x1;
        private const int PubOnReqOnly = 0x20;
        private const int NoAlter = 0x8000;
        private const int LeaveOnly = 0x80000;
        private const int NotRegistered = 3073;

        internal static bool Takes(string queue)
        {
            return queue == ControlQueue || queue == StreamQueue;
        }

        /// <summary>Works a message put on one of the broker's queues.</summary>
        internal static void Process(QmConnection conn, string queue, MQMessageDescriptor md, byte[] data, bool syncpoint)
        {
            MQMessage msg = new MQMessage();
            msg.Encoding = md.Encoding;
            msg.SetData(data);
            bool rfh2 = Encoding.ASCII.GetString(md.Format) == MQC.MQFMT_RF_HEADER_2;
            RFH rfh = null;
            string psc = "";
            Dictionary<string, string> folder = new Dictionary<string, string>();
            if (rfh2)
            {
                psc = Regex.Match(new RFH2(msg).NameValueString, "<psc>.*?</psc>").Value;
                foreach (Match m in Regex.Matches(psc, "<(\\w+)>([^<]*)</\\1>"))
                {
                    string tag = m.Groups[1].Value;
                    folder[tag == "RegOpt" ? "MQPSRegOpts" : "MQPS" + tag] = System.Net.WebUtility.HtmlDecode(m.Groups[2].Value);
                }
            }
            else
            {
                rfh = new RFH(msg);
            }
            Func<string, string> get = name =>
            {
                string v;
                return rfh != null ? rfh.GetValue(name) : folder.TryGetValue(name, out v) ? v : null;
            };
            string command = get("MQPSCommand");
            int options;
            Int32.TryParse(get("MQPSRegOpts"), out options);
            QmRegistration r = null;
            int reason = MQC.MQRC_NONE;
            if (command == "Publish")
            {
                Publish(conn, queue, get("MQPSTopic") ?? "", md, rfh, rfh == null ? data : msg.ReadBytes(msg.DataLength), syncpoint);
            }
            else if (command == "RegSub" || command == "DeregSub")
            {
                QmRegistration asked = new QmRegistration
                {
                    Stream = get("MQPSStreamName") ?? StreamQueue,
                    Topic = get("MQPSTopic") ?? "",
                    QMgr = get("MQPSQMgrName") ?? conn.QmName,
                    Queue = get("MQPSQName") ?? QmConnection.Trim(md.ReplyToQueue),
                    CorrelId = (options & CorrelAsId) != 0 ? BitConverter.ToString(md.CorrelId).Replace("-", "") : "",
                    SubName = get("MQPSSubName") ?? "",
                    UserData = get("MQPSSubUserData") ?? "",
                    Options = options,
                };
                List<QmRegistration> regs = Load(conn.Store);
                // A named subscription is known by its name, any other by its topic, queue and correlation id.
                r = regs.Find(x => x.Stream == asked.Stream && (asked.SubName.Length > 0 ? x.SubName == asked.SubName
                    : x.Topic == asked.Topic && x.QMgr == asked.QMgr && x.Queue == asked.Queue && x.CorrelId == asked.CorrelId));
                if (command == "RegSub" && r == null)
                {
                    regs.Add(r = asked);
                }
                else if (command == "RegSub" && (options & NoAlter) == 0)
                {
                    regs[regs.IndexOf(r)] = r = asked;
                }
                else if (command == "DeregSub" && r == null)
                {
                    reason = NotRegistered;
                }
                else if (command == "DeregSub" && (options & LeaveOnly) == 0)
                {
                    regs.Remove(r);
                }
                Save(conn.Store, regs);
            }
            if (md.MsgType == MQC.MQMT_REQUEST || (md.Report & MQC.MQRO_PAN) != 0)
            {
                Reply(conn, md, rfh2, psc, command == "Publish" ? null : command, r, reason);
            }
        }

        /// <summary>Puts the publication on the queue of every registration on the stream whose topic matches.</summary>
        private static void Publish(QmConnection conn, string stream, string topic, MQMessageDescriptor md, RFH rfh, byte[] body, bool syncpoint)
        {
            foreach (QmRegistration r in Load(conn.Store))
            {
                if (r.Stream != stream || (r.Options & PubOnReqOnly) != 0) continue;
                if (!new QmSubscription { Topic = r.Topic, CharWildcards = true }.Matches(topic)) continue;
                if (conn.Store.FindQueue(r.Queue) == null) continue;
                MQMessageDescriptor copy = QmConnection.Copy(md);
                if (rfh != null)
                {
                    // What followed the broker's header is described by the header's fields.
                    copy.Format = QmConnection.PadBytes(rfh.Format, MQC.MQ_FORMAT_LENGTH);
                    copy.Encoding = rfh.Encoding;
                    copy.CodedCharacterSetId = rfh.Ccsid;
                }
                if ((md.Report & MQC.MQRO_PAN) != 0)
                {
                    // The report and its reply-to queue were asked of the broker, not of the subscribers.
                    copy.Report &= ~(MQC.MQRO_PAN | MQC.MQRO_NAN);
                    copy.ReplyToQueue = QmConnection.PadBytes("", MQC.MQ_Q_NAME_LENGTH);
                    copy.ReplyToQueueMgr = QmConnection.PadBytes("", MQC.MQ_Q_MGR_NAME_LENGTH);
                }
                if (r.CorrelId.Length > 0) copy.CorrelId = FromHex(r.CorrelId);
                conn.AddMessage(r.Queue, copy, body, syncpoint);
            }
        }

        /// <summary>
        /// Answers with the completion and reason codes and, for a command, the command and the
        /// registration: RFH name/value pairs, or an RFH2 holding the request's psc folder and a pscr folder.
        /// </summary>
        private static void Reply(QmConnection conn, MQMessageDescriptor md, bool rfh2, string psc, string command, QmRegistration r, int reason)
        {
            List<string[]> fields = new List<string[]>();
            if (command != null) fields.Add(new string[] { "MQPSCommand", command });
            if (r != null)
            {
                fields.Add(new string[] { "MQPSStreamName", r.Stream });
                fields.Add(new string[] { "MQPSTopic", r.Topic });
                fields.Add(new string[] { "MQPSQMgrName", r.QMgr });
                fields.Add(new string[] { "MQPSQName", r.Queue });
                fields.Add(new string[] { "MQPSSubUserData", r.UserData });
                if (r.SubName.Length > 0) fields.Add(new string[] { "MQPSSubName", r.SubName });
                if (r.CorrelId.Length > 0) fields.Add(new string[] { "MQPSCorrelId", r.CorrelId });
                if ((r.Options & CorrelAsId) != 0) fields.Add(new string[] { "MQPSRegOpts", "CorrelAsId" });
                if ((r.Options & PubOnReqOnly) != 0) fields.Add(new string[] { "MQPSRegOpts", "PubOnReqOnly" });
            }
            MQMessage reply = new MQMessage();
            reply.Encoding = md.Encoding;
            if (rfh2)
            {
                StringBuilder sb = new StringBuilder(psc);
                sb.Append("<pscr><Completion>").Append(reason == MQC.MQRC_NONE ? "ok" : "error").Append("</Completion>");
                if (reason != MQC.MQRC_NONE) sb.Append("<Response><Reason>").Append(reason).Append("</Reason></Response>");
                foreach (string[] f in fields)
                {
                    string tag = f[0] == "MQPSRegOpts" ? "RegOpt" : f[0].Substring(4);
                    sb.Append('<').Append(tag).Append('>').Append(System.Security.SecurityElement.Escape(f[1])).Append("</").Append(tag).Append('>');
                }
                new RFH2 { NameValueString = sb.Append("</pscr>").ToString() }.Write(reply);
            }
            else
            {
                fields.Add(new string[] { "MQPSCompCode", (reason == MQC.MQRC_NONE ? MQC.MQCC_OK : MQC.MQCC_FAILED).ToString() });
                fields.Add(new string[] { "MQPSReason", reason.ToString() });
                fields.Add(new string[] { "MQPSReasonText", reason == MQC.MQRC_NONE ? "MQRC_NONE" : "MQRCCF_NOT_REGISTERED" });
                StringBuilder sb = new StringBuilder();
                foreach (string[] f in fields)
                {
                    bool quote = f[1].Length == 0 || f[1].IndexOf(' ') >= 0 || f[1].IndexOf('"') >= 0;
                    sb.Append(sb.Length > 0 ? " " : "").Append(f[0]).Append(' ')
                      .Append(quote ? "\"" + f[1].Replace("\"", "\"\"") + "\"" : f[1]);
                }
                new RFH { NameValueString = sb.ToString() }.Write(reply);
            }
            DateTime now = DateTime.UtcNow;
            MQMessageDescriptor replyMd = new MQMessageDescriptor();
            replyMd.MsgType = 2;
            replyMd.Format = QmConnection.PadBytes(rfh2 ? MQC.MQFMT_RF_HEADER_2 : MQC.MQFMT_RF_HEADER, MQC.MQ_FORMAT_LENGTH);
            replyMd.Encoding = md.Encoding;
            replyMd.CorrelId = (byte[])md.MsgId.Clone();
            replyMd.MsgId = QmConnection.NewId("XQM ");
            replyMd.Priority = 0;
            replyMd.Persistence = MQC.MQPER_NOT_PERSISTENT;
            replyMd.PutDate = Encoding.ASCII.GetBytes(now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
            replyMd.PutTime = Encoding.ASCII.GetBytes(now.ToString("HHmmssff", System.Globalization.CultureInfo.InvariantCulture));
            conn.PutReply(QmConnection.Trim(md.ReplyToQueue), replyMd, reply.GetData());
        }

        private static byte[] FromHex(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return b;
        }

        private static string RegistrationsFile(QmStore store)
        {
            return Path.Combine(store.Dir, "registrations");
        }

        private static List<QmRegistration> Load(QmStore store)
        {
            List<QmRegistration> list = new List<QmRegistration>();
            if (!File.Exists(RegistrationsFile(store))) return list;
            foreach (string line in File.ReadAllLines(RegistrationsFile(store)))
            {
                QmRegistration r = QmRegistration.Parse(line);
                if (r != null) list.Add(r);
            }
            return list;
        }

        private static void Save(QmStore store, List<QmRegistration> list)
        {
            File.WriteAllLines(RegistrationsFile(store), list.ConvertAll(r => r.Format()).ToArray());
        }
    }
}
