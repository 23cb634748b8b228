// Stand-in for the queue manager behind the outside queue-manager client library (amqmdnet).
//
// State lives on disk so that separate processes share one queue manager:
//   $XMS_QM_DATA/                 the data directory (environment variable XMS_QM_DATA; when it is not
//                                 set, "xms-qm-data" under the system temporary folder)
//   $XMS_QM_DATA/default          optional: one line naming the default queue manager (used for the
//                                 blank name; without it the only queue manager folder is the default)
//   $XMS_QM_DATA/QM1/             a queue manager exists when its folder exists
//   $XMS_QM_DATA/QM1/definitions  plain text, one object a line, "#" starts a comment:
//                                   qmgr  dead-letter-queue=DLQ pubsub=enabled
//                                   local Q1 [get=inhibited] [put=inhibited] [backout-threshold=3]
//                                            [backout-queue=Q1.BACKOUT] [npm-class=high]
//                                   model SYSTEM.DEFAULT.MODEL.QUEUE [deftype=permanent-dynamic]
//                                   alias A1 target=Q1
//                                 a queue exists when a line names it; the queue manager writes
//                                 dynamic and subscription queues there too
//   $XMS_QM_DATA/QM1/queues/      one file of messages per local queue
//   $XMS_QM_DATA/QM1/subscriptions one subscription a line
//   $XMS_QM_DATA/QM1/.lock        locked (a byte-range lock) around every change, so processes take turns
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace IBM.WMQ
{
    /// <summary>An error of the queue manager: a completion code and a reason code.</summary>
    internal sealed class QmError : Exception
    {
        internal readonly int CompCode;
        internal readonly int Reason;

        internal QmError(int reason) : this(MQC.MQCC_FAILED, reason)
        {
        }

        internal QmError(int compCode, int reason) : base("CompCode: " + compCode + ", Reason: " + reason)
        {
            CompCode = compCode;
            Reason = reason;
        }
    }

    /// <summary>One object line of the definitions file.</summary>
    internal sealed class QmDefinition
    {
        internal string Kind;   // qmgr, local, model, alias
        internal string Name;
        internal readonly List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
        internal string RawLine; // comment or blank line kept as it is

        internal string Get(string key, string defaultValue)
        {
            foreach (KeyValuePair<string, string> a in Attributes)
            {
                if (a.Key == key) return a.Value;
            }
            return defaultValue;
        }

        internal int GetInt(string key, int defaultValue)
        {
            int v;
            return Int32.TryParse(Get(key, null), out v) ? v : defaultValue;
        }

        internal void Set(string key, string value)
        {
            for (int i = 0; i < Attributes.Count; i++)
            {
                if (Attributes[i].Key == key)
                {
                    Attributes[i] = new KeyValuePair<string, string>(key, value);
                    return;
                }
            }
            Attributes.Add(new KeyValuePair<string, string>(key, value));
        }

        internal string Format()
        {
            if (RawLine != null) return RawLine;
            StringBuilder sb = new StringBuilder(Kind);
            if (Name != null) sb.Append(' ').Append(Name);
            foreach (KeyValuePair<string, string> a in Attributes)
            {
                sb.Append(' ').Append(a.Key).Append('=').Append(a.Value);
            }
            return sb.ToString();
        }

        internal static QmDefinition Parse(string line)
        {
            QmDefinition d = new QmDefinition();
            string t = line.Trim();
            if (t.Length == 0 || t.StartsWith("#"))
            {
                d.RawLine = line;
                return d;
            }
            string[] parts = t.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            d.Kind = parts[0].ToLowerInvariant();
            int i = 1;
            if (d.Kind != "qmgr" && parts.Length > 1 && parts[1].IndexOf('=') < 0)
            {
                d.Name = parts[1];
                i = 2;
            }
            for (; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0) d.Attributes.Add(new KeyValuePair<string, string>(parts[i].Substring(0, eq).ToLowerInvariant(), parts[i].Substring(eq + 1)));
            }
            return d;
        }
    }

    /// <summary>A stored message: its descriptor, its data and its state in a unit of work.</summary>
    internal sealed class QmMessage
    {
        internal const int Available = 0;
        internal const int PutPending = 1;  // put in a unit of work not yet committed
        internal const int GetPending = 2;  // got in a unit of work not yet committed

        internal long Seq;
        internal int State;
        internal string Owner = "";          // unit of work ("pid.n") of a pending state
        internal long ExpiresAt;             // UTC ticks, 0 = never
        internal MQMessageDescriptor Md = new MQMessageDescriptor();
        internal byte[] Data = new byte[0];

        internal static void WriteBytes(BinaryWriter w, byte[] b)
        {
            b = b ?? new byte[0];
            w.Write(b.Length);
            w.Write(b);
        }

        internal static byte[] ReadBytes(BinaryReader r)
        {
            return r.ReadBytes(r.ReadInt32());
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(Seq); w.Write(State); w.Write(Owner); w.Write(ExpiresAt);
            MQMessageDescriptor m = Md;
            w.Write(m.Version); w.Write(m.Report); w.Write(m.MsgType); w.Write(m.Expiry); w.Write(m.Feedback);
            w.Write(m.Encoding); w.Write(m.CodedCharacterSetId); WriteBytes(w, m.Format); w.Write(m.Priority);
            w.Write(m.Persistence); WriteBytes(w, m.MsgId); WriteBytes(w, m.CorrelId); w.Write(m.BackoutCount);
            WriteBytes(w, m.ReplyToQueue); WriteBytes(w, m.ReplyToQueueMgr); WriteBytes(w, m.UserID);
            WriteBytes(w, m.AccountingToken); WriteBytes(w, m.ApplIdentityData); w.Write(m.PutApplType);
            WriteBytes(w, m.PutApplName); WriteBytes(w, m.PutDate); WriteBytes(w, m.PutTime);
            WriteBytes(w, m.ApplOriginData); WriteBytes(w, m.GroupID); w.Write(m.MsgSequenceNumber);
            w.Write(m.Offset); w.Write(m.MsgFlags); w.Write(m.OriginalLength);
            WriteBytes(w, Data);
        }

        internal static QmMessage Read(BinaryReader r)
        {
            QmMessage q = new QmMessage();
            q.Seq = r.ReadInt64(); q.State = r.ReadInt32(); q.Owner = r.ReadString(); q.ExpiresAt = r.ReadInt64();
            MQMessageDescriptor m = q.Md;
            m.Version = r.ReadInt32(); m.Report = r.ReadInt32(); m.MsgType = r.ReadInt32(); m.Expiry = r.ReadInt32();
            m.Feedback = r.ReadInt32(); m.Encoding = r.ReadInt32(); m.CodedCharacterSetId = r.ReadInt32();
            m.Format = ReadBytes(r); m.Priority = r.ReadInt32(); m.Persistence = r.ReadInt32();
            m.MsgId = ReadBytes(r); m.CorrelId = ReadBytes(r); m.BackoutCount = r.ReadInt32();
            m.ReplyToQueue = ReadBytes(r); m.ReplyToQueueMgr = ReadBytes(r); m.UserID = ReadBytes(r);
            m.AccountingToken = ReadBytes(r); m.ApplIdentityData = ReadBytes(r); m.PutApplType = r.ReadInt32();
            m.PutApplName = ReadBytes(r); m.PutDate = ReadBytes(r); m.PutTime = ReadBytes(r);
            m.ApplOriginData = ReadBytes(r); m.GroupID = ReadBytes(r); m.MsgSequenceNumber = r.ReadInt32();
            m.Offset = r.ReadInt32(); m.MsgFlags = r.ReadInt32(); m.OriginalLength = r.ReadInt32();
            q.Data = ReadBytes(r);
            return q;
        }

        /// <summary>Queue order: higher priority first, then arrival.</summary>
        internal static int Compare(QmMessage a, QmMessage b)
        {
            // Queue order here is always priority first, then arrival, and no queue attribute is
            // consulted; a real queue manager uses this order only when the queue's message
            // delivery sequence is set to priority, and gives messages in plain arrival order when
            // it is set to FIFO.
            if (a.Md.Priority != b.Md.Priority) return b.Md.Priority.CompareTo(a.Md.Priority);
            return a.Seq.CompareTo(b.Seq);
        }
    }

    /// <summary>The messages of one local queue as read from its file.</summary>
    internal sealed class QmQueueContent
    {
        internal long NextSeq = 1;
        internal List<QmMessage> Messages = new List<QmMessage>();
    }

    /// <summary>A subscription: topic pattern, selector and the queue that receives its publications.</summary>
    internal sealed class QmSubscription
    {
        internal string Id;
        internal string Name = "";       // durable subscription name, "" for a non-durable one
        internal string Topic = "";
        internal string Selector = "";
        internal string Queue = "";
        internal bool Durable;
        internal bool CharWildcards;
        internal int OwnerPid;            // process of a non-durable subscription
        internal string InUseBy = "";     // connection that has a durable subscription open

        internal string Format()
        {
            return String.Join("\t", new string[] {
                Id, Esc(Name), Esc(Topic), Esc(Selector), Esc(Queue), Durable ? "1" : "0", CharWildcards ? "1" : "0",
                OwnerPid.ToString(), Esc(InUseBy) });
        }

        internal static QmSubscription Parse(string line)
        {
            string[] f = line.Split('\t');
            if (f.Length < 9) return null;
            QmSubscription s = new QmSubscription();
            s.Id = f[0]; s.Name = Unesc(f[1]); s.Topic = Unesc(f[2]); s.Selector = Unesc(f[3]); s.Queue = Unesc(f[4]);
            s.Durable = f[5] == "1"; s.CharWildcards = f[6] == "1"; s.OwnerPid = Int32.Parse(f[7]); s.InUseBy = Unesc(f[8]);
            return s;
        }

        private static string Esc(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        private static string Unesc(string s)
        {
            return Uri.UnescapeDataString(s);
        }

        /// <summary>Does a published topic match this subscription's topic pattern?</summary>
        internal bool Matches(string topic)
        {
            if (CharWildcards)
            {
                string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(Topic).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return System.Text.RegularExpressions.Regex.IsMatch(topic, pattern);
            }
            return LevelsMatch(Topic.Split('/'), 0, topic.Split('/'), 0);
        }

        private static bool LevelsMatch(string[] p, int i, string[] t, int j)
        {
            if (i == p.Length) return j == t.Length;
            if (p[i] == "#")
            {
                for (int k = j; k <= t.Length; k++)
                {
                    if (LevelsMatch(p, i + 1, t, k)) return true;
                }
                return false;
            }
            if (j == t.Length) return false;
            if (p[i] != "+" && p[i] != t[j]) return false;
            return LevelsMatch(p, i + 1, t, j + 1);
        }
    }

    /// <summary>
    /// One queue manager as seen by this process: its folder, its lock and the waiters of the process.
    /// Every change runs inside Run, which holds the in-process monitor and the lock file.
    /// </summary>
    internal sealed class QmStore
    {
        internal const string DataDirectoryVariable = "XMS_QM_DATA";
        private const int PollMillis = 50;

        private static readonly Dictionary<string, QmStore> stores = new Dictionary<string, QmStore>();
        private static int counter;

        internal readonly string Name;
        internal readonly string Dir;
        private readonly object sync = new object();
        private FileStream lockFile;
        private int lockDepth;

        private QmStore(string name, string dir)
        {
            Name = name;
            Dir = dir;
        }

        internal static string DataDirectory
        {
            get
            {
                string d = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (String.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "xms-qm-data");
                return d;
            }
        }

        internal static int CurrentPid
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        internal static int NextCounter()
        {
            return Interlocked.Increment(ref counter);
        }

        /// <summary>The queue manager of that name (blank: the default one); null when it does not exist.</summary>
        internal static QmStore Find(string name)
        {
            string data = DataDirectory;
            name = (name ?? "").Trim();
            if (name.Length == 0)
            {
                string defaultFile = Path.Combine(data, "default");
                if (File.Exists(defaultFile))
                {
                    name = File.ReadAllText(defaultFile).Trim();
                }
                else if (Directory.Exists(data))
                {
                    string[] dirs = Directory.GetDirectories(data);
                    if (dirs.Length == 1) name = Path.GetFileName(dirs[0]);
                }
                if (name.Length == 0) return null;
            }
            string dir = Path.GetFullPath(Path.Combine(data, name));
            if (!Directory.Exists(dir)) return null;
            lock (stores)
            {
                QmStore s;
                if (!stores.TryGetValue(dir, out s))
                {
                    s = new QmStore(name, dir);
                    stores[dir] = s;
                }
                return s;
            }
        }

        /// <summary>Runs a change or a read of the queue manager's files with both locks held.</summary>
        internal T Run<T>(Func<T> action)
        {
            lock (sync)
            {
                if (lockDepth == 0) AcquireFileLock();
                lockDepth++;
                try
                {
                    return action();
                }
                finally
                {
                    lockDepth--;
                    if (lockDepth == 0) ReleaseFileLock();
                    Monitor.PulseAll(sync);
                }
            }
        }

        internal void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        /// <summary>Waits for a change made by this process, or for the poll interval (changes of other processes).</summary>
        internal void WaitForChange(int millis)
        {
            lock (sync)
            {
                Monitor.Wait(sync, Math.Max(1, Math.Min(millis, PollMillis)));
            }
        }

        private void AcquireFileLock()
        {
            if (!Directory.Exists(Dir)) throw new QmError(MQC.MQRC_Q_MGR_NOT_AVAILABLE);
            string path = Path.Combine(Dir, ".lock");
            // The folder may have been removed and made again since: then the lock file is a new one.
            if (lockFile == null || !File.Exists(path))
            {
                if (lockFile != null) lockFile.Dispose();
                lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            }
            while (true)
            {
                try
                {
                    lockFile.Lock(0, 1);
                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(2);
                }
            }
        }

        private void ReleaseFileLock()
        {
            try
            {
                lockFile.Unlock(0, 1);
            }
            catch (IOException)
            {
            }
        }

        // ---- definitions ----

        private string DefinitionsFile
        {
            get { return Path.Combine(Dir, "definitions"); }
        }

        internal List<QmDefinition> LoadDefinitions()
        {
            List<QmDefinition> list = new List<QmDefinition>();
            if (!File.Exists(DefinitionsFile)) return list;
            bool removed = false;
            foreach (string line in File.ReadAllLines(DefinitionsFile))
            {
                QmDefinition d = QmDefinition.Parse(line);
                // A temporary dynamic queue whose owning process has ended goes with it.
                int owner = d.GetInt("owner", 0);
                if (d.RawLine == null && owner != 0 && !ProcessAlive(owner))
                {
                    DeleteQueueFile(d.Name);
                    removed = true;
                    continue;
                }
                list.Add(d);
            }
            if (removed) SaveDefinitions(list);
            return list;
        }

        internal void SaveDefinitions(List<QmDefinition> list)
        {
            List<string> lines = new List<string>();
            foreach (QmDefinition d in list) lines.Add(d.Format());
            File.WriteAllLines(DefinitionsFile, lines.ToArray());
        }

        internal static QmDefinition FindDefinition(List<QmDefinition> list, string kindOrNull, string name)
        {
            foreach (QmDefinition d in list)
            {
                if (d.RawLine != null) continue;
                if (kindOrNull == "qmgr")
                {
                    if (d.Kind == "qmgr") return d;
                }
                else if (d.Kind != "qmgr" && d.Name == name)
                {
                    return d;
                }
            }
            return null;
        }

        internal QmDefinition FindQueue(string name)
        {
            return FindDefinition(LoadDefinitions(), null, name);
        }

        internal QmDefinition QmgrDefinition()
        {
            QmDefinition d = FindDefinition(LoadDefinitions(), "qmgr", null);
            return d ?? new QmDefinition { Kind = "qmgr" };
        }

        internal static bool ProcessAlive(int pid)
        {
            if (pid == CurrentPid) return true;
            if (Directory.Exists("/proc/self")) return Directory.Exists("/proc/" + pid);
            try
            {
                Process.GetProcessById(pid);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        // ---- messages ----

        private static string FileName(string queue)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in queue)
            {
                if (Char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-') sb.Append(c);
                else sb.Append('%').Append(((int)c).ToString("X2"));
            }
            return sb.ToString();
        }

        private string QueueFile(string queue)
        {
            return Path.Combine(Path.Combine(Dir, "queues"), FileName(queue));
        }

        internal void DeleteQueueFile(string queue)
        {
            string f = QueueFile(queue);
            if (File.Exists(f)) File.Delete(f);
        }

        /// <summary>Reads a queue's messages, dropping expired ones and undoing units of work of ended processes.</summary>
        internal QmQueueContent LoadQueue(string queue)
        {
            QmQueueContent c = new QmQueueContent();
            string f = QueueFile(queue);
            if (File.Exists(f))
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(f)))
                {
                    c.NextSeq = r.ReadInt64();
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++) c.Messages.Add(QmMessage.Read(r));
                }
            }
            long now = DateTime.UtcNow.Ticks;
            bool changed = false;
            for (int i = c.Messages.Count - 1; i >= 0; i--)
            {
                QmMessage m = c.Messages[i];
                if (m.State != QmMessage.Available && !ProcessAlive(OwnerPid(m.Owner)))
                {
                    changed = true;
                    if (m.State == QmMessage.PutPending)
                    {
                        c.Messages.RemoveAt(i);
                        continue;
                    }
                    m.State = QmMessage.Available;
                    m.Owner = "";
                    m.Md.BackoutCount++;
                }
                if (m.State == QmMessage.Available && m.ExpiresAt != 0 && m.ExpiresAt <= now)
                {
                    c.Messages.RemoveAt(i);
                    changed = true;
                }
            }
            c.Messages.Sort(QmMessage.Compare);
            if (changed) SaveQueue(queue, c);
            return c;
        }

        internal void SaveQueue(string queue, QmQueueContent c)
        {
            string f = QueueFile(queue);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            string tmp = f + ".new";
            using (BinaryWriter w = new BinaryWriter(File.Create(tmp)))
            {
                w.Write(c.NextSeq);
                w.Write(c.Messages.Count);
                foreach (QmMessage m in c.Messages) m.Write(w);
            }
            if (File.Exists(f)) File.Delete(f);
            File.Move(tmp, f);
        }

        internal static int OwnerPid(string owner)
        {
            int dot = owner.IndexOf('.');
            int pid;
            return Int32.TryParse(dot < 0 ? owner : owner.Substring(0, dot), out pid) ? pid : 0;
        }

        // ---- subscriptions ----

        private string SubscriptionsFile
        {
            get { return Path.Combine(Dir, "subscriptions"); }
        }

        internal List<QmSubscription> LoadSubscriptions()
        {
            List<QmSubscription> list = new List<QmSubscription>();
            if (!File.Exists(SubscriptionsFile)) return list;
            bool changed = false;
            foreach (string line in File.ReadAllLines(SubscriptionsFile))
            {
                QmSubscription s = QmSubscription.Parse(line);
                if (s == null) continue;
                if (!s.Durable && !ProcessAlive(s.OwnerPid))
                {
                    changed = true;
                    continue;
                }
                if (s.InUseBy.Length > 0 && !ProcessAlive(OwnerPid(s.InUseBy)))
                {
                    s.InUseBy = "";
                    changed = true;
                }
                list.Add(s);
            }
            if (changed) SaveSubscriptions(list);
            return list;
        }

        internal void SaveSubscriptions(List<QmSubscription> list)
        {
            List<string> lines = new List<string>();
            foreach (QmSubscription s in list) lines.Add(s.Format());
            File.WriteAllLines(SubscriptionsFile, lines.ToArray());
        }
    }
}
