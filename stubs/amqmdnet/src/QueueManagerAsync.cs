// Stand-in for the queue manager behind the outside queue-manager client library (amqmdnet):
// asynchronous consume (MQCB / MQCTL) and the command server that answers PCF requests put to
// SYSTEM.ADMIN.COMMAND.QUEUE.
using System;
using System.Collections.Generic;
using System.Threading;
using IBM.WMQ.Nmqi;
using IBM.WMQ.PCF;

namespace IBM.WMQ
{
    /// <summary>
    /// The callbacks of one connection: a dispatcher thread gets messages for the registered
    /// consumers while the connection is started and not suspended, and calls them. Suspend and
    /// stop only stop new deliveries, so they can be called from inside a callback. A consumer whose
    /// get fails (for example a get-inhibited queue) is called once with the reason as an event.
    /// </summary>
    internal sealed class QmAsync
    {
        private sealed class Registration
        {
            internal QmHandle Handle;
            internal MQCBD Cbd;
            internal MQMessageDescriptor Md;
            internal MQGetMessageOptions Gmo;
            internal bool Failed;   // told of an error: no more deliveries until registered again
        }

        private readonly QmConnection conn;
        private readonly Phconn phconn;
        private readonly List<Registration> consumers = new List<Registration>();
        private Registration eventHandler;
        private volatile bool started;
        private volatile bool suspended;
        private Thread thread;

        internal QmAsync(QmConnection conn, Phconn phconn)
        {
            this.conn = conn;
            this.phconn = phconn;
        }

        internal void Register(QmHandle h, MQCBD cbd, MQMessageDescriptor md, MQGetMessageOptions gmo)
        {
            Registration r = new Registration { Handle = h, Cbd = cbd, Md = md, Gmo = gmo };
            lock (consumers)
            {
                if (cbd.CallbackType == MQC.MQCBT_EVENT_HANDLER || h == null)
                {
                    // The event handler is only stored here and is never called. The real queue
                    // manager calls a registered event handler for connection-level events such as
                    // quiescing.
                    eventHandler = r;
                    return;
                }
                consumers.RemoveAll(x => x.Handle == h);
                consumers.Add(r);
            }
        }

        internal void Deregister(QmHandle h)
        {
            lock (consumers)
            {
                if (h == null)
                {
                    eventHandler = null;
                    return;
                }
                consumers.RemoveAll(x => x.Handle == h);
            }
        }

        internal void Control(int operation)
        {
            switch (operation)
            {
                case MQC.MQOP_START:
                    suspended = false;
                    lock (consumers)
                    {
                        if (started) return;
                        started = true;
                        thread = new Thread(Dispatch);
                        thread.IsBackground = true;
                        thread.Name = "QM callback dispatcher";
                        thread.Start();
                    }
                    break;
                case MQC.MQOP_STOP:
                    Stop();
                    break;
                case MQC.MQOP_SUSPEND:
                    suspended = true;
                    break;
                case MQC.MQOP_RESUME:
                    suspended = false;
                    break;
                default:
                    throw new QmError(MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE);
            }
        }

        internal void Stop()
        {
            lock (consumers)
            {
                started = false;
                thread = null;
            }
        }

        private void Dispatch()
        {
            Thread me = Thread.CurrentThread;
            while (true)
            {
                lock (consumers)
                {
                    if (!started || thread != me) return;
                }
                bool delivered = false;
                if (!suspended)
                {
                    Registration[] regs;
                    lock (consumers) regs = consumers.ToArray();
                    foreach (Registration r in regs)
                    {
                        if (suspended || !started) break;
                        if (r.Failed || r.Handle.Closed) continue;
                        delivered |= DeliverOne(r);
                    }
                }
                if (!delivered) conn.Store.WaitForChange(50);
            }
        }

        private bool DeliverOne(Registration r)
        {
            MQMessageDescriptor md = QmConnection.Copy(r.Md);
            MQGetMessageOptions gmo = new MQGetMessageOptions
            {
                Version = r.Gmo.Version,
                Options = r.Gmo.Options & ~MQC.MQGMO_WAIT,
                MatchOptions = r.Gmo.MatchOptions,
                WaitInterval = 0,
            };
            QmConnection.GetResult result;
            try
            {
                result = conn.Get(r.Handle, md, gmo, NmqiConstants.MQ_MAX_MESSAGE_LENGTH);
            }
            catch (QmError e)
            {
                if (e.Reason == MQC.MQRC_NO_MSG_AVAILABLE || e.Reason == MQC.MQRC_HOBJ_ERROR) return false;
                r.Failed = true;
                MQCBC failed = new MQCBC { CallType = MQC.MQCBCT_EVENT_CALL, CompCode = e.CompCode, Reason = e.Reason };
                if (r.Cbd.mqConsumer != null) r.Cbd.mqConsumer.Consumer(phconn, md, gmo, null, failed);
                return false;
            }
            MQCBC cbc = new MQCBC
            {
                CallType = MQC.MQCBCT_MSG_REMOVED,
                CompCode = result.CompCode,
                Reason = result.Reason,
                DataLength = result.DataLength,
            };
            if (r.Cbd.mqConsumer != null) r.Cbd.mqConsumer.Consumer(phconn, md, gmo, result.Data, cbc);
            return true;
        }
    }

    /// <summary>Answers PCF commands put to the command queue with a reply on the reply-to queue.</summary>
    internal static class QmCommandServer
    {
        internal static void Process(QmConnection conn, MQMessageDescriptor md, byte[] data)
        {
            PCFMessage request = PCFMessage.FromBytes(data);
            PCFMessage reply = new PCFMessage(request.Command);
            reply.MarkAsResponse();
            // Only Inquire Queue Names is answered with data. Any other command gets an empty
            // response and is not carried out, while the real command server performs it or
            // returns an error.
            if (request.Command == CMQCFC.MQCMD_INQUIRE_Q_NAMES)
            {
                string filter = request.GetStringParameterValue(MQC.MQCA_Q_NAME) ?? "*";
                int type = request.GetIntParameterValue(MQC.MQIA_Q_TYPE, 0);
                List<string> names = new List<string>();
                foreach (QmDefinition d in conn.Store.LoadDefinitions())
                {
                    if (d.RawLine != null || d.Kind == "qmgr") continue;
                    // This stub filters by type only when the request asks for local queues. Any
                    // other requested type lists queues of every kind, while the real server also
                    // filters by alias, remote and model type.
                    if (type == MQC.MQQT_LOCAL && d.Kind != "local") continue;
                    if (!NameMatches(filter, d.Name)) continue;
                    names.Add(d.Name);
                }
                reply.AddParameter(CMQCFC.MQCACF_Q_NAMES, names.ToArray());
            }
            MQMessageDescriptor replyMd = new MQMessageDescriptor();
            replyMd.MsgType = 2;
            replyMd.Format = System.Text.Encoding.ASCII.GetBytes(MQC.MQFMT_ADMIN);
            replyMd.CorrelId = (byte[])md.MsgId.Clone();
            replyMd.MsgId = QmConnection.NewId("XQM ");
            replyMd.Priority = 0;
            replyMd.Persistence = MQC.MQPER_NOT_PERSISTENT;
            conn.PutReply(QmConnection.Trim(md.ReplyToQueue), replyMd, reply.ToBytes());
        }

        private static bool NameMatches(string filter, string name)
        {
            filter = filter.Trim();
            // Only a trailing asterisk is treated as generic here, and the comparison is ordinal
            // and case-sensitive.
            if (filter.EndsWith("*")) return name.StartsWith(filter.Substring(0, filter.Length - 1), StringComparison.Ordinal);
            return name == filter;
        }
    }
}
