// Stand-in for the outside queue-manager client library (amqmdnet): the object API (MQQueueManager,
// MQQueue and their SPI forms). Failures are thrown as MQException. The connection is made in
// process to the queue manager kept under the data directory (see QueueManagerStore.cs); client
// settings (host, port, channel) given in the properties are accepted and not used.
using System;
using System.Collections;
using System.Collections.Generic;

namespace IBM.WMQ
{
    /// <summary>A connection to a queue manager.</summary>
    public class MQQueueManager
    {
        internal readonly QmConnection Connection;
        private readonly Hashtable properties;
        private readonly List<KeyValuePair<string, MQMessageDescriptor>> deferred = new List<KeyValuePair<string, MQMessageDescriptor>>();
        private readonly List<byte[]> deferredData = new List<byte[]>();
        /// <summary>
        /// These two fields are never assigned in this stub, so CompletionCode and ReasonCode stay
        /// 0 after every call. In the library they hold the codes of the most recent call made
        /// through the object.
        /// </summary>
        private int completionCode;
        private int reasonCode;

        public MQQueueManager(string queueManagerName)
            : this(queueManagerName, null)
        {
        }

        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            this.properties = properties;
            Connection = Call(() => QmConnection.Connect(queueManagerName));
        }

        internal static T Call<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (QmError e)
            {
                throw new MQException(e.CompCode, e.Reason);
            }
        }

        internal static void Call(Action action)
        {
            Call<object>(() => { action(); return null; });
        }

        public string Name
        {
            get { return QmConnection.Pad(Connection.QmName, MQC.MQ_Q_MGR_NAME_LENGTH); }
        }

        public int CommandLevel
        {
            // This is a fixed level in this stub. The library's property reports the command level
            // of the connected queue manager.
            get { return MQC.MQCMDL_LEVEL_700; }
        }

        public bool IsConnected
        {
            get { return Connection.Connected; }
        }

        public int CompletionCode
        {
            get { return completionCode; }
        }

        public int ReasonCode
        {
            get { return reasonCode; }
        }

        public string ReasonName
        {
            get { return reasonCode == MQC.MQRC_NONE ? "MQRC_NONE" : "MQRC_" + reasonCode; }
        }

        public MQQueue AccessQueue(string queueName, int openOptions)
        {
            return new MQQueue(this, queueName, openOptions, null, null, null);
        }

        public MQQueue AccessQueue(string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            return new MQQueue(this, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId);
        }

        /// <summary>Opens the queue, puts one message and closes it again.</summary>
        public void Put(string queueName, string queueManagerName, MQMessage message, MQPutMessageOptions pmo)
        {
            MQQueue q = AccessQueue(queueName, MQC.MQOO_OUTPUT, queueManagerName, null, null);
            try
            {
                q.Put(message, pmo);
            }
            finally
            {
                q.Close();
            }
        }

        public void Commit()
        {
            Call(() => Connection.Commit());
        }

        public void Backout()
        {
            Call(() => Connection.Backout());
        }

        /// <summary>Ends the connection: the unit of work is backed out and deferred messages are put.</summary>
        public void Disconnect()
        {
            Call(() =>
            {
                if (!Connection.Connected) return;
                PutDeferred();
                Connection.Disconnect();
            });
        }

        /// <summary>Reads attributes of the queue manager.</summary>
        public void Inquire(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            Call(() =>
            {
                string ignored;
                QmHandle h = Connection.Open(MQC.MQOT_Q_MGR, "", null, null, null, MQC.MQOO_INQUIRE, out ignored);
                try
                {
                    Connection.Inquire(h, selectors, intAttrs, charAttrs);
                }
                finally
                {
                    Connection.Close(h, MQC.MQCO_NONE);
                }
            });
        }

        internal void Defer(string queue, MQMessageDescriptor md, byte[] data)
        {
            lock (deferred)
            {
                deferred.Add(new KeyValuePair<string, MQMessageDescriptor>(queue, md));
                deferredData.Add(data);
            }
        }

        internal void CancelDeferred(byte[] msgId)
        {
            lock (deferred)
            {
                for (int i = deferred.Count - 1; i >= 0; i--)
                {
                    if (System.Linq.Enumerable.SequenceEqual(deferred[i].Value.MsgId, msgId ?? new byte[0]))
                    {
                        deferred.RemoveAt(i);
                        deferredData.RemoveAt(i);
                    }
                }
            }
        }

        private void PutDeferred()
        {
            lock (deferred)
            {
                for (int i = 0; i < deferred.Count; i++)
                {
                    string ignored;
                    QmHandle h = Connection.Open(MQC.MQOT_Q, deferred[i].Key, null, null, null, MQC.MQOO_OUTPUT, out ignored);
                    Connection.Put(h, deferred[i].Value, MQC.MQPMO_NO_SYNCPOINT | MQC.MQPMO_SET_ALL_CONTEXT, 0, deferredData[i]);
                    Connection.Close(h, MQC.MQCO_NONE);
                }
                deferred.Clear();
                deferredData.Clear();
            }
        }
    }

    /// <summary>A connection that also offers the system programming interface (deferred puts).</summary>
    public class MQSPIQueueManager : MQQueueManager
    {
        public MQSPIQueueManager(string queueManagerName, Hashtable properties)
            : base(queueManagerName, properties)
        {
        }

        public MQSPIQueue AccessSPIQueue(string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            return new MQSPIQueue(this, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId);
        }

        /// <summary>Drops a deferred message, named by its message id, so that it is not put at disconnect.</summary>
        public void SPICancelDeferred(byte[] token)
        {
            CancelDeferred(token);
        }
    }

    /// <summary>An open queue.</summary>
    public class MQQueue
    {
        private readonly MQQueueManager qMgr;
        internal QmHandle Handle;
        private readonly string name;

        public MQQueue(MQQueueManager qMgr, string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
        {
            this.qMgr = qMgr;
            string resolved = null;
            // Only queueName, dynamicQueueName and openOptions reach Open here. queueManagerName
            // and alternateUserId are dropped, so the queue is always opened on this connection's
            // queue manager under the connection's own authority. The library uses them to reach a
            // queue owned by another queue manager and to open under an alternate user id.
            Handle = MQQueueManager.Call(() => qMgr.Connection.Open(MQC.MQOT_Q, queueName, dynamicQueueName, null, null, openOptions, out resolved));
            name = resolved;
        }

        /// <summary>The queue's name; for a model queue, the name of the dynamic queue made from it.</summary>
        public string Name
        {
            get { return name; }
        }

        public bool IsOpen
        {
            get { return Handle != null && !Handle.Closed; }
        }

        public int CloseOptions { get; set; }

        public int QueueType
        {
            get { return InquireInt(MQC.MQIA_Q_TYPE); }
        }

        public int DefinitionType
        {
            get { return InquireInt(MQC.MQIA_DEFINITION_TYPE); }
        }

        private int InquireInt(int selector)
        {
            int[] values = new int[1];
            Inquire(new int[] { selector }, values, null);
            return values[0];
        }

        public void Close()
        {
            if (!IsOpen) return;
            MQQueueManager.Call(() => qMgr.Connection.Close(Handle, CloseOptions));
        }

        public void Get(MQMessage message)
        {
            Get(message, new MQGetMessageOptions());
        }

        public void Get(MQMessage message, MQGetMessageOptions gmo)
        {
            Get(message, gmo, NmqiMaxLength);
        }

        private const int NmqiMaxLength = IBM.WMQ.Nmqi.NmqiConstants.MQ_MAX_MESSAGE_LENGTH;

        /// <summary>
        /// Gets (or browses) a message into message; its MessageId and CorrelationId select the message
        /// as the match options say.
        /// </summary>
        public void Get(MQMessage message, MQGetMessageOptions gmo, int maxMsgSize)
        {
            MQMessageDescriptor md = message.ToDescriptor();
            QmConnection.GetResult r = MQQueueManager.Call(() => qMgr.Connection.Get(Handle, md, gmo, maxMsgSize));
            if (r.CompCode == MQC.MQCC_FAILED) throw new MQException(r.CompCode, r.Reason);
            message.FromDescriptor(md);
            message.SetData(r.Data);
            if (r.CompCode != MQC.MQCC_OK) throw new MQException(r.CompCode, r.Reason);
        }

        /// <summary>Puts a message; the message id and the context fields are written back into it.</summary>
        public void Put(MQMessage message, MQPutMessageOptions pmo)
        {
            MQMessageDescriptor md = message.ToDescriptor();
            int context = pmo.ContextReference != null && pmo.ContextReference.Handle != null ? pmo.ContextReference.Handle.Id : pmo.Context;
            MQQueueManager.Call(() => qMgr.Connection.Put(Handle, md, pmo.Options, context, message.GetData()));
            int offset = message.DataOffset;
            message.FromDescriptor(md);
            message.DataOffset = offset;
        }

        public void Inquire(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            MQQueueManager.Call(() => qMgr.Connection.Inquire(Handle, selectors, intAttrs, charAttrs));
        }

        /// <summary>Sets queue attributes (MQIA_INHIBIT_GET).</summary>
        public void Set(int[] selectors, int[] intAttrs, byte[] charAttrs)
        {
            // charAttrs is ignored in this stub, so only integer attributes change. The library's
            // Set also applies character attributes, such as a queue's trigger data.
            MQQueueManager.Call(() => qMgr.Connection.Set(Handle, selectors, intAttrs));
        }

        internal MQQueueManager QueueManager
        {
            get { return qMgr; }
        }
    }

    /// <summary>An open queue that also offers deferred puts.</summary>
    public class MQSPIQueue : MQQueue
    {
        private readonly string queueName;

        internal MQSPIQueue(MQSPIQueueManager qMgr, string queueName, int openOptions, string queueManagerName, string dynamicQueueName, string alternateUserId)
            : base(qMgr, queueName, openOptions, queueManagerName, dynamicQueueName, alternateUserId)
        {
            this.queueName = queueName;
        }

        /// <summary>
        /// Keeps the message to be put when the connection ends, unless it is cancelled first. The message
        /// id and the context are filled in now.
        /// </summary>
        public void SPIDeferredPut(MQMessage message, MQPutMessageOptions pmo)
        {
            MQMessageDescriptor md = message.ToDescriptor();
            if ((pmo.Options & MQC.MQPMO_NEW_MSG_ID) != 0 || System.Linq.Enumerable.All(md.MsgId, b => b == 0))
            {
                md.MsgId = QmConnection.NewId("XQM ");
            }
            if ((pmo.Options & MQC.MQPMO_NEW_CORREL_ID) != 0) md.CorrelId = QmConnection.NewId("XQC ");
            QueueManager.Defer(Handle.Queue, md, message.GetData());
            message.MessageId = (byte[])md.MsgId.Clone();
            message.CorrelationId = (byte[])md.CorrelId.Clone();
        }
    }
}
