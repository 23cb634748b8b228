// Stand-in for the queue manager behind the outside queue-manager client library (amqmdnet): a
// connection with its unit of work and its open objects, and the work of each call (open, put, get,
// browse, inquire, set, commit, back out, subscribe). Both the NMQI layer and the object API
// (MQQueueManager, MQQueue) call this. The files are described in QueueManagerStore.cs.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace IBM.WMQ
{
    /// <summary>An open object: a queue, the queue manager, a topic or a subscription.</summary>
    internal sealed class QmHandle
    {
        internal const int KindQueue = 1;
        internal const int KindQmgr = 2;
        internal const int KindTopic = 3;
        internal const int KindSubscription = 4;

        private static readonly Dictionary<int, QmHandle> all = new Dictionary<int, QmHandle>();
        private static int nextId;

        internal readonly int Id;
        internal readonly QmConnection Conn;
        internal int Kind;
        internal string Queue;            // resolved local queue
        internal string RequestedName;
        internal int OpenOptions;
        internal string Topic;
        internal QmSelector Selector;
        internal string SubscriptionId;
        internal bool TemporaryDynamic;
        internal bool PermanentDynamic;
        internal long CursorSeq = -1;     // browse cursor: sequence number of the last browsed message
        internal int CursorPriority;
        internal MQMessageDescriptor LastContext; // descriptor of the last message got (for passed context)
        internal volatile bool Closed;

        internal QmHandle(QmConnection conn)
        {
            Conn = conn;
            lock (all)
            {
                Id = ++nextId;
                all[Id] = this;
            }
        }

        internal static QmHandle Lookup(int id)
        {
            lock (all)
            {
                QmHandle h;
                return all.TryGetValue(id, out h) ? h : null;
            }
        }

        internal void Forget()
        {
            Closed = true;
            lock (all) all.Remove(Id);
        }
    }

    /// <summary>A connection to a queue manager: its open objects and its unit of work.</summary>
    internal sealed class QmConnection
    {
        private const int NoSubscription = 2428;
        private const int SubscriptionInUse = 2429;
        private const int SubIdNotFound = 2440;
        private const int TopicDiffers = 2510;
        private const int SelectorDiffers = 2524;
        private const int Woken = 2107;
        private const int SubOptionCreate = 2;
        private const int SubOptionWildcardChar = 1048576;
        private const int LpiReattachBySubId = 131072;
        internal const string CommandQueue = "SYSTEM.ADMIN.COMMAND.QUEUE";

        private static readonly List<QmConnection> live = new List<QmConnection>();

        internal readonly QmStore Store;
        internal readonly byte[] ConnectionId;
        internal readonly string UowId;
        private readonly HashSet<string> uowQueues = new HashSet<string>();
        private readonly List<QmHandle> handles = new List<QmHandle>();
        private int wakeGeneration;
        internal bool Connected = true;
        internal QmAsync Async;

        private QmConnection(QmStore store)
        {
            Store = store;
            ConnectionId = NewId("XCN ");
            UowId = QmStore.CurrentPid + "." + QmStore.NextCounter();
            lock (live) live.Add(this);
        }

        /// <summary>Connects to the named queue manager (blank: the default one).</summary>
        internal static QmConnection Connect(string qmName)
        {
            QmStore store = QmStore.Find(qmName);
            if (store == null) throw new QmError(MQC.MQRC_Q_MGR_NAME_ERROR);
            return new QmConnection(store);
        }

        internal string QmName
        {
            get { return Store.Name; }
        }

        /// <summary>A unique 24-byte identifier with a 4-character prefix.</summary>
        internal static byte[] NewId(string prefix)
        {
            byte[] id = new byte[24];
            Encoding.ASCII.GetBytes(prefix, 0, 4, id, 0);
            byte[] ticks = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            byte[] pid = BitConverter.GetBytes(QmStore.CurrentPid);
            byte[] count = BitConverter.GetBytes((long)QmStore.NextCounter());
            Array.Copy(ticks, 0, id, 4, 8);
            Array.Copy(pid, 0, id, 12, 4);
            Array.Copy(count, 0, id, 16, 8);
            return id;
        }

        internal static string Pad(string s, int length)
        {
            s = s ?? "";
            return s.Length >= length ? s.Substring(0, length) : s.PadRight(length);
        }

        internal static byte[] PadBytes(string s, int length)
        {
            return Encoding.ASCII.GetBytes(Pad(s, length));
        }

        internal static string Trim(byte[] b)
        {
            return b == null ? "" : Encoding.ASCII.GetString(b).TrimEnd(' ', '\0');
        }

        private static bool IsNone(byte[] b)
        {
            if (b == null) return true;
            foreach (byte x in b)
            {
                if (x != 0) return false;
            }
            return true;
        }

        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null) return a == b;
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                if (a[i] != b[i]) return false;
            }
            for (int i = n; i < a.Length; i++) if (a[i] != 0) return false;
            for (int i = n; i < b.Length; i++) if (b[i] != 0) return false;
            return true;
        }

        private void CheckConnected()
        {
            if (!Connected) throw new QmError(MQC.MQRC_CONNECTION_BROKEN);
        }

        internal QmHandle Handle(int id)
        {
            QmHandle h = QmHandle.Lookup(id);
            if (h == null || h.Closed || h.Conn != this) throw new QmError(MQC.MQRC_HOBJ_ERROR);
            return h;
        }

        // ---- open and close ----

        /// <summary>
        /// Opens a queue (a model queue makes a dynamic queue; its name is returned in resolvedName),
        /// the queue manager or a topic.
        /// </summary>
        internal QmHandle Open(int objectType, string name, string dynamicName, string topic, string selector, int options, out string resolvedName)
        {
            CheckConnected();
            name = (name ?? "").Trim();
            string newName = name;
            // The open checks neither the caller's authority nor whether the open options suit the
            // object. A real queue manager refuses an unauthorized open with MQRC_NOT_AUTHORIZED.
            QmHandle h = Store.Run(() =>
            {
                QmHandle handle = new QmHandle(this);
                handle.OpenOptions = options;
                handle.RequestedName = name;
                handle.Selector = String.IsNullOrEmpty(selector) ? null : QmSelector.Compile(selector);
                if (objectType == MQC.MQOT_Q_MGR)
                {
                    handle.Kind = QmHandle.KindQmgr;
                    return handle;
                }
                if (objectType == MQC.MQOT_TOPIC)
                {
                    handle.Kind = QmHandle.KindTopic;
                    handle.Topic = String.IsNullOrEmpty(topic) ? name : topic;
                    return handle;
                }
                handle.Kind = QmHandle.KindQueue;
                if (name == CommandQueue)
                {
                    handle.Queue = name;
                    return handle;
                }
                List<QmDefinition> defs = Store.LoadDefinitions();
                QmDefinition d = QmStore.FindDefinition(defs, null, name);
                if (d == null)
                {
                    handle.Forget();
                    throw new QmError(MQC.MQRC_UNKNOWN_OBJECT_NAME);
                }
                if (d.Kind == "alias")
                {
                    QmDefinition target = QmStore.FindDefinition(defs, null, d.Get("target", ""));
                    // An alias whose target is missing or not a local queue fails here with
                    // MQRC_UNKNOWN_OBJECT_NAME. A real queue manager reports a missing base queue
                    // as MQRC_UNKNOWN_ALIAS_BASE_Q and also lets an alias resolve to a topic.
                    if (target == null || target.Kind != "local")
                    {
                        handle.Forget();
                        throw new QmError(MQC.MQRC_UNKNOWN_OBJECT_NAME);
                    }
                    handle.Queue = target.Name;
                }
                else if (d.Kind == "model")
                {
                    newName = DynamicName(defs, dynamicName);
                    QmDefinition q = new QmDefinition { Kind = "local", Name = newName };
                    foreach (KeyValuePair<string, string> a in d.Attributes)
                    {
                        if (a.Key != "deftype") q.Attributes.Add(a);
                    }
                    bool permanent = d.Get("deftype", "temporary-dynamic") == "permanent-dynamic";
                    q.Set("deftype", permanent ? "permanent-dynamic" : "temporary-dynamic");
                    if (!permanent) q.Set("owner", QmStore.CurrentPid.ToString());
                    defs.Add(q);
                    Store.SaveDefinitions(defs);
                    handle.Queue = newName;
                    handle.TemporaryDynamic = !permanent;
                    handle.PermanentDynamic = permanent;
                }
                else
                {
                    handle.Queue = d.Name;
                }
                return handle;
            });
            lock (handles) handles.Add(h);
            resolvedName = newName;
            return h;
        }

        private static string DynamicName(List<QmDefinition> defs, string pattern)
        {
            pattern = (pattern ?? "").Trim();
            if (pattern.Length == 0) pattern = "DYN.*";
            if (!pattern.EndsWith("*"))
            {
                if (QmStore.FindDefinition(defs, null, pattern) != null) throw new QmError(MQC.MQRC_OBJECT_IN_USE);
                return pattern;
            }
            string prefix = pattern.Substring(0, pattern.Length - 1);
            string unique = DateTime.UtcNow.Ticks.ToString("X") + QmStore.CurrentPid.ToString("X") + QmStore.NextCounter().ToString("X");
            string name = prefix + unique;
            return name.Length > MQC.MQ_Q_NAME_LENGTH ? name.Substring(0, MQC.MQ_Q_NAME_LENGTH) : name;
        }

        /// <summary>Closes an object; a dynamic queue goes with its handle (permanent ones only when asked).</summary>
        internal void Close(QmHandle h, int options)
        {
            if (h.Closed) throw new QmError(MQC.MQRC_HOBJ_ERROR);
            h.Forget();
            lock (handles) handles.Remove(h);
            if (Async != null) Async.Deregister(h);
            Store.Run(() =>
            {
                if (h.Kind == QmHandle.KindSubscription)
                {
                    List<QmSubscription> subs = Store.LoadSubscriptions();
                    QmSubscription s = subs.Find(x => x.Id == h.SubscriptionId);
                    if (s != null)
                    {
                        if (!s.Durable || (options & MQC.MQCO_REMOVE_SUB) != 0)
                        {
                            subs.Remove(s);
                            DeleteQueue(s.Queue);
                        }
                        else
                        {
                            s.InUseBy = "";
                        }
                        Store.SaveSubscriptions(subs);
                    }
                }
                else if (h.Kind == QmHandle.KindQueue && (h.TemporaryDynamic
                    || (h.PermanentDynamic && (options & MQC.MQCO_DELETE_PURGE) != 0)))
                {
                    // This stub deletes a permanent dynamic queue only on MQCO_DELETE_PURGE and
                    // ignores MQCO_DELETE. A real queue manager also deletes an empty permanent
                    // dynamic queue on MQCO_DELETE.
                    DeleteQueue(h.Queue);
                }
            });
        }

        private void DeleteQueue(string queue)
        {
            List<QmDefinition> defs = Store.LoadDefinitions();
            QmDefinition d = QmStore.FindDefinition(defs, null, queue);
            if (d != null)
            {
                defs.Remove(d);
                Store.SaveDefinitions(defs);
            }
            Store.DeleteQueueFile(queue);
        }

        // ---- put ----

        /// <summary>Puts a message on an open queue or publishes it on an open topic.</summary>
        internal void Put(QmHandle h, MQMessageDescriptor md, int pmoOptions, int contextHandle, byte[] data)
        {
            CheckConnected();
            // The handle's open options are not checked. A put on a queue not opened with
            // MQOO_OUTPUT succeeds here, while a real queue manager fails it with
            // MQRC_NOT_OPEN_FOR_OUTPUT.
            if (h.Kind != QmHandle.KindQueue && h.Kind != QmHandle.KindTopic) throw new QmError(MQC.MQRC_HOBJ_ERROR);
            PrepareDescriptor(md, pmoOptions, contextHandle);
            bool syncpoint = (pmoOptions & MQC.MQPMO_SYNCPOINT) != 0;
            Store.Run(() =>
            {
                if (h.Kind == QmHandle.KindTopic)
                {
                    Publish(h.Topic, md, data, syncpoint);
                }
                else if (h.Queue == CommandQueue)
                {
                    QmCommandServer.Process(this, md, data);
                }
                else if (QmBroker.Takes(h.Queue))
                {
                    QmBroker.Process(this, h.Queue, md, data, syncpoint);
                }
                else
                {
                    QmDefinition d = Store.FindQueue(h.Queue);
                    if (d == null) throw new QmError(MQC.MQRC_Q_DELETED);
                    QmDefinition asked = Store.FindQueue(h.RequestedName);
                    if (d.Get("put", "enabled") == "inhibited" || (asked != null && asked.Get("put", "enabled") == "inhibited"))
                    {
                        throw new QmError(MQC.MQRC_PUT_INHIBITED);
                    }
                    AddMessage(h.Queue, md, data, syncpoint);
                }
            });
        }

        /// <summary>Fills the output fields of a put: message id, context, put date and time.</summary>
        private void PrepareDescriptor(MQMessageDescriptor md, int pmoOptions, int contextHandle)
        {
            if ((pmoOptions & MQC.MQPMO_NEW_MSG_ID) != 0 || IsNone(md.MsgId)) md.MsgId = NewId("XQM ");
            if ((pmoOptions & MQC.MQPMO_NEW_CORREL_ID) != 0) md.CorrelId = NewId("XQC ");
            // Priority and persistence "as queue definition" become a fixed 0 and not persistent
            // in this stub, while a real queue manager takes the queue's default priority and
            // default persistence attributes.
            if (md.Priority == MQC.MQPRI_PRIORITY_AS_Q_DEF) md.Priority = 0;
            if (md.Persistence == MQC.MQPER_PERSISTENCE_AS_Q_DEF) md.Persistence = MQC.MQPER_NOT_PERSISTENT;
            bool setAll = (pmoOptions & MQC.MQPMO_SET_ALL_CONTEXT) != 0;
            bool setIdentity = (pmoOptions & MQC.MQPMO_SET_IDENTITY_CONTEXT) != 0;
            bool passAll = (pmoOptions & MQC.MQPMO_PASS_ALL_CONTEXT) != 0;
            bool passIdentity = (pmoOptions & MQC.MQPMO_PASS_IDENTITY_CONTEXT) != 0;
            if (setAll) return;
            MQMessageDescriptor passed = null;
            if (passAll || passIdentity)
            {
                // A context handle that is not an open object, or has got nothing yet, makes this
                // stub fall through to the default identity or keep the caller's fields. A real
                // queue manager instead fails the put with MQRC_CONTEXT_HANDLE_ERROR, and only
                // passes context from a handle opened with MQOO_SAVE_ALL_CONTEXT. This stub takes
                // the last descriptor got through any handle.
                QmHandle ctx = QmHandle.Lookup(contextHandle);
                if (ctx != null) passed = ctx.LastContext;
            }
            if (passed != null)
            {
                md.UserID = passed.UserID;
                md.AccountingToken = passed.AccountingToken;
                md.ApplIdentityData = passed.ApplIdentityData;
                if (passAll)
                {
                    md.PutApplType = passed.PutApplType;
                    md.PutApplName = passed.PutApplName;
                    md.PutDate = passed.PutDate;
                    md.PutTime = passed.PutTime;
                    md.ApplOriginData = passed.ApplOriginData;
                    return;
                }
            }
            else if (!setIdentity)
            {
                md.UserID = PadBytes(Environment.UserName, 12);
                md.AccountingToken = new byte[32];
                md.ApplIdentityData = PadBytes("", 32);
            }
            DateTime now = DateTime.UtcNow;
            md.PutApplType = MQC.MQAT_WINDOWS_NT;
            md.PutApplName = PadBytes(System.Diagnostics.Process.GetCurrentProcess().ProcessName, MQC.MQ_PUT_APPL_NAME_LENGTH);
            md.PutDate = Encoding.ASCII.GetBytes(now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
            md.PutTime = Encoding.ASCII.GetBytes(now.ToString("HHmmssff", System.Globalization.CultureInfo.InvariantCulture));
            md.ApplOriginData = PadBytes("", 4);
        }

        internal void AddMessage(string queue, MQMessageDescriptor md, byte[] data, bool syncpoint)
        {
            QmQueueContent c = Store.LoadQueue(queue);
            QmMessage m = new QmMessage();
            m.Seq = c.NextSeq++;
            m.Md = Copy(md);
            m.Md.BackoutCount = 0;
            m.Data = (byte[])data.Clone();
            if (md.Expiry > 0) m.ExpiresAt = DateTime.UtcNow.Ticks + md.Expiry * TimeSpan.TicksPerMillisecond * 100;
            if (syncpoint)
            {
                m.State = QmMessage.PutPending;
                m.Owner = UowId;
                lock (uowQueues) uowQueues.Add(queue);
            }
            c.Messages.Add(m);
            Store.SaveQueue(queue, c);
        }

        /// <summary>Used by the command server: puts a reply without a unit of work.</summary>
        internal void PutReply(string queue, MQMessageDescriptor md, byte[] data)
        {
            if (Store.FindQueue(queue) == null) return;
            AddMessage(queue, md, data, false);
        }

        /// <summary>Copies a publication to the queue of every subscription whose topic and selector match.</summary>
        private void Publish(string topic, MQMessageDescriptor md, byte[] data, bool syncpoint)
        {
            foreach (QmSubscription s in Store.LoadSubscriptions())
            {
                if (!s.Matches(topic)) continue;
                if (s.Selector.Length > 0 && !QmSelector.Compile(s.Selector).Matches(md, data)) continue;
                if (Store.FindQueue(s.Queue) == null) continue;
                AddMessage(s.Queue, md, data, syncpoint);
            }
        }

        internal static MQMessageDescriptor Copy(MQMessageDescriptor s)
        {
            MQMessageDescriptor m = new MQMessageDescriptor();
            CopyInto(s, m);
            return m;
        }

        private static byte[] Dup(byte[] b)
        {
            return b == null ? null : (byte[])b.Clone();
        }

        internal static void CopyInto(MQMessageDescriptor s, MQMessageDescriptor m)
        {
            m.Version = s.Version; m.Report = s.Report; m.MsgType = s.MsgType; m.Expiry = s.Expiry; m.Feedback = s.Feedback;
            m.Encoding = s.Encoding; m.CodedCharacterSetId = s.CodedCharacterSetId; m.Format = Dup(s.Format);
            m.Priority = s.Priority; m.Persistence = s.Persistence; m.MsgId = Dup(s.MsgId); m.CorrelId = Dup(s.CorrelId);
            m.BackoutCount = s.BackoutCount; m.ReplyToQueue = Dup(s.ReplyToQueue); m.ReplyToQueueMgr = Dup(s.ReplyToQueueMgr);
            m.UserID = Dup(s.UserID); m.AccountingToken = Dup(s.AccountingToken); m.ApplIdentityData = Dup(s.ApplIdentityData);
            m.PutApplType = s.PutApplType; m.PutApplName = Dup(s.PutApplName); m.PutDate = Dup(s.PutDate);
            m.PutTime = Dup(s.PutTime); m.ApplOriginData = Dup(s.ApplOriginData); m.GroupID = Dup(s.GroupID);
            m.MsgSequenceNumber = s.MsgSequenceNumber; m.Offset = s.Offset; m.MsgFlags = s.MsgFlags;
            m.OriginalLength = s.OriginalLength;
        }

        /// <summary>Copies a stored descriptor into the caller's, keeping the caller's arrays where they fit.</summary>
        private static void Fill(MQMessageDescriptor s, MQMessageDescriptor m)
        {
            m.Version = s.Version; m.Report = s.Report; m.MsgType = s.MsgType; m.Expiry = s.Expiry; m.Feedback = s.Feedback;
            m.Encoding = s.Encoding; m.CodedCharacterSetId = s.CodedCharacterSetId; m.Format = Into(s.Format, m.Format);
            m.Priority = s.Priority; m.Persistence = s.Persistence; m.MsgId = Into(s.MsgId, m.MsgId);
            m.CorrelId = Into(s.CorrelId, m.CorrelId); m.BackoutCount = s.BackoutCount;
            m.ReplyToQueue = Into(s.ReplyToQueue, m.ReplyToQueue); m.ReplyToQueueMgr = Into(s.ReplyToQueueMgr, m.ReplyToQueueMgr);
            m.UserID = Into(s.UserID, m.UserID); m.AccountingToken = Into(s.AccountingToken, m.AccountingToken);
            m.ApplIdentityData = Into(s.ApplIdentityData, m.ApplIdentityData); m.PutApplType = s.PutApplType;
            m.PutApplName = Into(s.PutApplName, m.PutApplName); m.PutDate = Into(s.PutDate, m.PutDate);
            m.PutTime = Into(s.PutTime, m.PutTime); m.ApplOriginData = Into(s.ApplOriginData, m.ApplOriginData);
            m.GroupID = Into(s.GroupID, m.GroupID); m.MsgSequenceNumber = s.MsgSequenceNumber; m.Offset = s.Offset;
            m.MsgFlags = s.MsgFlags; m.OriginalLength = s.OriginalLength;
        }

        private static byte[] Into(byte[] source, byte[] target)
        {
            if (source == null) return target;
            if (target != null && target.Length == source.Length)
            {
                Array.Copy(source, target, source.Length);
                return target;
            }
            return (byte[])source.Clone();
        }

        // ---- get ----

        /// <summary>The result of a get: the data (possibly cut to the buffer), its full length and the codes.</summary>
        internal sealed class GetResult
        {
            internal byte[] Data;
            internal int DataLength;
            internal int CompCode;
            internal int Reason;
        }

        /// <summary>
        /// Gets or browses a message, waiting as the options ask. The caller's descriptor is filled and
        /// selects by message id / correlation id; the options' token selects by token.
        /// </summary>
        internal GetResult Get(QmHandle h, MQMessageDescriptor md, MQGetMessageOptions gmo, int bufferLength)
        {
            CheckConnected();
            // The handle's open options are not checked. This stub gets or browses through any
            // queue handle, while a real queue manager fails a get without an MQOO_INPUT option
            // with MQRC_NOT_OPEN_FOR_INPUT, and a browse without MQOO_BROWSE with
            // MQRC_NOT_OPEN_FOR_BROWSE.
            if (h.Kind != QmHandle.KindQueue) throw new QmError(MQC.MQRC_HOBJ_ERROR);
            bool wait = (gmo.Options & MQC.MQGMO_WAIT) != 0;
            long deadline = gmo.WaitInterval < 0 ? long.MaxValue : DateTime.UtcNow.Ticks + gmo.WaitInterval * TimeSpan.TicksPerMillisecond;
            int generation = Thread.VolatileRead(ref wakeGeneration);
            while (true)
            {
                GetResult r = Store.Run(() => TryGet(h, md, gmo, bufferLength));
                if (r != null) return r;
                if (!wait || DateTime.UtcNow.Ticks >= deadline) throw new QmError(MQC.MQRC_NO_MSG_AVAILABLE);
                if (Thread.VolatileRead(ref wakeGeneration) != generation || h.Closed || !Connected) throw new QmError(Woken);
                long left = (deadline - DateTime.UtcNow.Ticks) / TimeSpan.TicksPerMillisecond;
                Store.WaitForChange((int)Math.Min(left + 1, int.MaxValue));
            }
        }

        private GetResult TryGet(QmHandle h, MQMessageDescriptor md, MQGetMessageOptions gmo, int bufferLength)
        {
            QmDefinition d = Store.FindQueue(h.Queue);
            if (d == null) throw new QmError(MQC.MQRC_Q_DELETED);
            QmDefinition asked = Store.FindQueue(h.RequestedName);
            if (d.Get("get", "enabled") == "inhibited" || (asked != null && asked.Get("get", "enabled") == "inhibited"))
            {
                throw new QmError(MQC.MQRC_GET_INHIBITED);
            }
            int options = gmo.Options;
            bool browseFirst = (options & MQC.MQGMO_BROWSE_FIRST) != 0;
            bool browseNext = (options & MQC.MQGMO_BROWSE_NEXT) != 0;
            bool underCursor = (options & MQC.MQGMO_MSG_UNDER_CURSOR) != 0;
            bool browse = browseFirst || browseNext;
            int match = gmo.MatchOptions;
            bool byMsgId = (match & MQC.MQMO_MATCH_MSG_ID) != 0 && !IsNone(md.MsgId);
            bool byCorrelId = (match & MQC.MQMO_MATCH_CORREL_ID) != 0 && !IsNone(md.CorrelId);
            bool byToken = (match & MQC.MQMO_MATCH_MSG_TOKEN) != 0 && !IsNone(gmo.MsgToken);

            QmQueueContent c = Store.LoadQueue(h.Queue);
            QmMessage found = null;
            bool pastCursor = browseFirst || h.CursorSeq < 0;
            foreach (QmMessage m in c.Messages)
            {
                if (underCursor)
                {
                    if (m.Seq == h.CursorSeq && m.State == QmMessage.Available) found = m;
                    if (m.Seq == h.CursorSeq) break;
                    continue;
                }
                if (browseNext && !pastCursor)
                {
                    if (QmMessage.Compare(m, new QmMessage { Seq = h.CursorSeq, Md = { Priority = h.CursorPriority } }) <= 0) continue;
                    pastCursor = true;
                }
                if (m.State != QmMessage.Available) continue;
                if (byMsgId && !SameBytes(m.Md.MsgId, md.MsgId)) continue;
                if (byCorrelId && !SameBytes(m.Md.CorrelId, md.CorrelId)) continue;
                if (byToken && !SameBytes(Token(m.Seq), gmo.MsgToken)) continue;
                if (h.Selector != null && !h.Selector.Matches(m.Md, m.Data)) continue;
                found = m;
                break;
            }
            if (found == null)
            {
                if (underCursor) throw new QmError(MQC.MQRC_NO_MSG_UNDER_CURSOR);
                return null;
            }

            GetResult r = new GetResult();
            r.DataLength = found.Data.Length;
            bool truncated = found.Data.Length > bufferLength;
            if (truncated && (options & MQC.MQGMO_ACCEPT_TRUNCATED_MSG) == 0)
            {
                Fill(found.Md, md);
                r.CompCode = MQC.MQCC_FAILED;
                r.Reason = MQC.MQRC_TRUNCATED_MSG_FAILED;
                r.Data = new byte[0];
                return r;
            }
            r.Data = new byte[Math.Min(bufferLength, found.Data.Length)];
            Array.Copy(found.Data, r.Data, r.Data.Length);
            if (truncated)
            {
                r.CompCode = MQC.MQCC_WARNING;
                r.Reason = MQC.MQRC_TRUNCATED_MSG_ACCEPTED;
            }
            Fill(found.Md, md);
            if (found.ExpiresAt != 0)
            {
                md.Expiry = (int)Math.Max(1, (found.ExpiresAt - DateTime.UtcNow.Ticks) / (TimeSpan.TicksPerMillisecond * 100));
            }
            gmo.MsgToken = Token(found.Seq);
            h.LastContext = Copy(found.Md);
            if (browse)
            {
                h.CursorSeq = found.Seq;
                h.CursorPriority = found.Md.Priority;
                return r;
            }
            bool syncpoint = (options & MQC.MQGMO_SYNCPOINT) != 0
                || ((options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != 0 && found.Md.Persistence == MQC.MQPER_PERSISTENT);
            if (syncpoint)
            {
                found.State = QmMessage.GetPending;
                found.Owner = UowId;
                lock (uowQueues) uowQueues.Add(h.Queue);
            }
            else
            {
                c.Messages.Remove(found);
            }
            Store.SaveQueue(h.Queue, c);
            return r;
        }

        private static byte[] Token(long seq)
        {
            byte[] t = new byte[16];
            Array.Copy(BitConverter.GetBytes(seq), t, 8);
            t[15] = 1;
            return t;
        }

        /// <summary>Wakes every get waiting on the connections with this id; they return reason 2107.</summary>
        internal static void Notify(byte[] connectionId)
        {
            List<QmConnection> targets = new List<QmConnection>();
            lock (live)
            {
                foreach (QmConnection c in live)
                {
                    if (connectionId == null || SameBytes(c.ConnectionId, connectionId)) targets.Add(c);
                }
            }
            foreach (QmConnection c in targets)
            {
                Interlocked.Increment(ref c.wakeGeneration);
                c.Store.Run(() => { });
            }
        }

        // ---- unit of work ----

        internal void Commit()
        {
            CheckConnected();
            EndUnitOfWork(true);
        }

        internal void Backout()
        {
            CheckConnected();
            EndUnitOfWork(false);
        }

        private void EndUnitOfWork(bool commit)
        {
            string[] queues;
            lock (uowQueues)
            {
                queues = new string[uowQueues.Count];
                uowQueues.CopyTo(queues);
                uowQueues.Clear();
            }
            if (queues.Length == 0) return;
            Store.Run(() =>
            {
                foreach (string q in queues)
                {
                    QmQueueContent c = Store.LoadQueue(q);
                    for (int i = c.Messages.Count - 1; i >= 0; i--)
                    {
                        QmMessage m = c.Messages[i];
                        if (m.Owner != UowId || m.State == QmMessage.Available) continue;
                        bool remove = commit ? m.State == QmMessage.GetPending : m.State == QmMessage.PutPending;
                        if (remove)
                        {
                            c.Messages.RemoveAt(i);
                            continue;
                        }
                        if (!commit) m.Md.BackoutCount++;
                        m.State = QmMessage.Available;
                        m.Owner = "";
                    }
                    if (Store.FindQueue(q) != null) Store.SaveQueue(q, c);
                }
            });
        }

        /// <summary>Disconnects: backs out the unit of work and closes every open object.</summary>
        internal void Disconnect()
        {
            if (!Connected) return;
            if (Async != null) Async.Stop();
            EndUnitOfWork(false);
            QmHandle[] open;
            lock (handles) open = handles.ToArray();
            foreach (QmHandle h in open)
            {
                try
                {
                    Close(h, MQC.MQCO_NONE);
                }
                catch (QmError)
                {
                }
            }
            Connected = false;
            lock (live) live.Remove(this);
            Interlocked.Increment(ref wakeGeneration);
            Store.Run(() => { });
        }

        // ---- inquire and set ----

        /// <summary>
        /// Reads attributes: integer selectors fill intAttrs in order; character selectors are packed into
        /// charAttrs one after another at their fixed lengths, blank padded.
        /// </summary>
        internal void Inquire(QmHandle h, int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            CheckConnected();
            // This stub answers without checking the open options. A real queue manager fails an
            // inquire on a handle not opened with MQOO_INQUIRE with MQRC_NOT_OPEN_FOR_INQUIRE.
            Store.Run(() =>
            {
                QmDefinition qm = Store.QmgrDefinition();
                QmDefinition d = null;
                if (h.Kind == QmHandle.KindQueue)
                {
                    d = Store.FindQueue(h.RequestedName == h.Queue || h.TemporaryDynamic || h.PermanentDynamic ? h.Queue : h.RequestedName);
                    if (d == null) throw new QmError(MQC.MQRC_Q_DELETED);
                }
                int ii = 0, ci = 0;
                foreach (int s in selectors)
                {
                    if (s < 3000)
                    {
                        int v = IntAttribute(h, qm, d, s);
                        if (intAttrs != null && ii < intAttrs.Length) intAttrs[ii] = v;
                        ii++;
                    }
                    else
                    {
                        int len = s == MQC.MQCA_QSG_NAME ? MQC.MQ_QSG_NAME_LENGTH : MQC.MQ_Q_NAME_LENGTH;
                        byte[] v = PadBytes(CharAttribute(h, qm, d, s), len);
                        if (charAttrs != null) Array.Copy(v, 0, charAttrs, ci, Math.Min(len, Math.Max(0, charAttrs.Length - ci)));
                        ci += len;
                    }
                }
            });
        }

        private int IntAttribute(QmHandle h, QmDefinition qm, QmDefinition d, int selector)
        {
            switch (selector)
            {
                case MQC.MQIA_PUBSUB_MODE:
                    switch (qm.Get("pubsub", "enabled"))
                    {
                        case "disabled": return MQC.MQPSM_DISABLED;
                        case "compat": return MQC.MQPSM_COMPAT;
                        default: return MQC.MQPSM_ENABLED;
                    }
                case MQC.MQIA_Q_TYPE:
                    return d == null ? 0 : d.Kind == "alias" ? MQC.MQQT_ALIAS : d.Kind == "model" ? MQC.MQQT_MODEL : MQC.MQQT_LOCAL;
                case MQC.MQIA_INHIBIT_GET:
                    return d != null && d.Get("get", "enabled") == "inhibited" ? MQC.MQQA_GET_INHIBITED : MQC.MQQA_GET_ALLOWED;
                case MQC.MQIA_BACKOUT_THRESHOLD:
                    return d == null ? 0 : d.GetInt("backout-threshold", 0);
                case MQC.MQIA_NPM_CLASS:
                    return d != null && d.Get("npm-class", "normal") == "high" ? MQC.MQCLASS_LARGE : MQC.MQCLASS_NORMAL;
                case MQC.MQIA_DEFINITION_TYPE:
                    switch (d == null ? "" : d.Get("deftype", "predefined"))
                    {
                        case "temporary-dynamic": return MQC.MQQDT_TEMPORARY_DYNAMIC;
                        case "permanent-dynamic": return MQC.MQQDT_PERMANENT_DYNAMIC;
                        default: return MQC.MQQDT_PREDEFINED;
                    }
                default:
                    throw new QmError(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
            }
        }

        private string CharAttribute(QmHandle h, QmDefinition qm, QmDefinition d, int selector)
        {
            switch (selector)
            {
                case MQC.MQCA_Q_MGR_NAME: return Store.Name;
                case MQC.MQCA_DEAD_LETTER_Q_NAME: return qm.Get("dead-letter-queue", "");
                case MQC.MQCA_QSG_NAME: return "";
                case MQC.MQCA_Q_NAME: return d == null ? "" : d.Name;
                case MQC.MQCA_BASE_Q_NAME: return d == null ? "" : d.Get("target", "");
                case MQC.MQCA_BACKOUT_REQ_Q_NAME: return d == null ? "" : d.Get("backout-queue", "");
                default: throw new QmError(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
            }
        }

        /// <summary>Sets queue attributes (inhibit get); the change is written to the definitions file.</summary>
        internal void Set(QmHandle h, int[] selectors, int[] intAttrs)
        {
            CheckConnected();
            // This stub does not check for MQOO_SET. A real queue manager fails a set on a handle
            // opened without it with MQRC_NOT_OPEN_FOR_SET.
            if (h.Kind != QmHandle.KindQueue) throw new QmError(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
            Store.Run(() =>
            {
                List<QmDefinition> defs = Store.LoadDefinitions();
                QmDefinition d = QmStore.FindDefinition(defs, null, h.RequestedName.Length > 0 && !h.TemporaryDynamic && !h.PermanentDynamic ? h.RequestedName : h.Queue);
                if (d == null) throw new QmError(MQC.MQRC_Q_DELETED);
                for (int i = 0; i < selectors.Length; i++)
                {
                    if (selectors[i] == MQC.MQIA_INHIBIT_GET)
                    {
                        d.Set("get", intAttrs[i] == MQC.MQQA_GET_INHIBITED ? "inhibited" : "enabled");
                    }
                    else
                    {
                        // Only inhibit-get can be set in this stub. A real queue manager also
                        // accepts queue attributes such as MQIA_INHIBIT_PUT on a set, which this
                        // stub rejects.
                        throw new QmError(MQC.MQRC_SELECTOR_NOT_FOR_TYPE);
                    }
                }
                Store.SaveDefinitions(defs);
            });
        }

        // ---- subscriptions ----

        /// <summary>
        /// Creates or resumes a subscription. Returns the handle of its queue (for gets) and fills
        /// subHandle with the handle of the subscription itself.
        /// </summary>
        internal QmHandle Subscribe(string topic, string selector, string subName, int sdOptions, int lpiOptions, byte[] subId,
            out QmHandle subHandle, out string resolvedTopic)
        {
            CheckConnected();
            topic = topic ?? "";
            selector = selector ?? "";
            bool durable = (sdOptions & MQC.MQSO_DURABLE) != 0;
            bool create = (sdOptions & SubOptionCreate) != 0;
            bool alter = (sdOptions & MQC.MQSO_ALTER) != 0;
            bool byId = (lpiOptions & LpiReattachBySubId) != 0;
            QmSubscription sub = Store.Run(() =>
            {
                List<QmSubscription> subs = Store.LoadSubscriptions();
                QmSubscription s = null;
                if (byId)
                {
                    string id = subId == null ? "" : BitConverter.ToString(subId).Replace("-", "");
                    s = subs.Find(x => x.Id == id);
                    if (s == null) throw new QmError(SubIdNotFound);
                }
                else if (durable)
                {
                    s = subs.Find(x => x.Durable && x.Name == subName);
                    if (s != null && (create || alter))
                    {
                        if (s.Topic != topic) throw new QmError(TopicDiffers);
                        if (s.Selector != selector) throw new QmError(SelectorDiffers);
                    }
                    if (s == null && !create) throw new QmError(NoSubscription);
                }
                if (s != null)
                {
                    if (s.InUseBy.Length > 0 && s.InUseBy != UowId) throw new QmError(SubscriptionInUse);
                    if (s.Durable) s.InUseBy = UowId;
                    Store.SaveSubscriptions(subs);
                    return s;
                }
                s = new QmSubscription();
                s.Id = BitConverter.ToString(NewId("XSB ")).Replace("-", "");
                s.Name = durable ? subName ?? "" : "";
                s.Topic = topic;
                s.Selector = selector;
                s.Durable = durable;
                s.CharWildcards = (sdOptions & SubOptionWildcardChar) != 0;
                s.OwnerPid = QmStore.CurrentPid;
                s.InUseBy = durable ? UowId : "";
                s.Queue = (durable ? "SYSTEM.MANAGED.DURABLE." : "SYSTEM.MANAGED.NDURABLE.") + s.Id.Substring(8, 8) + s.Id.Substring(24, 16);
                List<QmDefinition> defs = Store.LoadDefinitions();
                QmDefinition q = new QmDefinition { Kind = "local", Name = s.Queue };
                q.Set("deftype", durable ? "permanent-dynamic" : "temporary-dynamic");
                if (!durable) q.Set("owner", QmStore.CurrentPid.ToString());
                defs.Add(q);
                Store.SaveDefinitions(defs);
                subs.Add(s);
                Store.SaveSubscriptions(subs);
                return s;
            });
            string ignored;
            QmHandle queueHandle = Open(MQC.MQOT_Q, sub.Queue, null, null, null, MQC.MQOO_INPUT_AS_Q_DEF, out ignored);
            QmHandle sh = new QmHandle(this);
            sh.Kind = QmHandle.KindSubscription;
            sh.SubscriptionId = sub.Id;
            sh.Queue = sub.Queue;
            sh.Topic = sub.Topic;
            lock (handles) handles.Add(sh);
            subHandle = sh;
            resolvedTopic = sub.Topic;
            return queueHandle;
        }
    }
}
