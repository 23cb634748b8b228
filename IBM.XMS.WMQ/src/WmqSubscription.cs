/*
 * Holds the state of one subscription created for a session: its session and the broker connection
 * info taken from it, the destination, names, flags, the subscriber queue handle and message ids.
 * Most members are get/set properties that other code fills in, each wrapped in entry, exit and
 * debug trace calls. GetEscapedFullName joins the queue manager name, client id and subscription
 * name, each passed through EscapeString, so those properties should be set before it is called.
 * Setting Selector also derives the Filter text; it parses and resolves the selector only when the
 * connection's BrokerMessageSelection is 1.
 */
#region Namespaces

using System;
using System.Text;
using System.Collections;

using Tr = IBM.XMS.Util.Tr;
using TraceComponent = IBM.XMS.Util.TraceComponent;


using IBM.XMS;
using IBM.WMQ;

using IBM.XMS.Util;
using IBM.XMS.Match;

#endregion Namespaces

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Plain state holder for one subscription; no members here talk to the queue manager.
    /// </summary>
    internal sealed class WmqSubscription
    {
        // Standard trace variable
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqSubscription), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Queue manager name as set by callers; GetEscapedFullName trims it before escaping, so
        /// surrounding blanks never reach the full name.
        /// </summary>
        private string qmgrName_;
        /// <summary>
        /// Set once in the constructor and never replaced; the Selector setter reads its Connection
        /// to choose whether to build a filter.
        /// </summary>
        private WmqSession session_;
        /// <summary>
        /// Read from the session once, in the constructor; BrokerInfo returns this stored reference
        /// and does not ask the session again.
        /// </summary>
        private BrokerConnectionInfo brokerInfo_;
        private bool durable_;
        private bool sharedQueue_;
        private bool noLocal_;
        private string clientId_;
        private string subName_;
        /// <summary>
        /// Written only by the Selector setter; null means no filter text has been derived for the
        /// broker.
        /// </summary>
        private string filter_;
        /// <summary>
        /// The selector exactly as given, kept even when no filter can be derived from it.
        /// </summary>
        private string selector_;
        private string topic_;
        private WmqDestination wmqTopic_;
        private string queueName_;
        private IBM.WMQ.MQQueue subscriberQueue_;
        /// <summary>
        /// Stays null until a caller sets DeferredMessageId.
        /// </summary>
        private byte[] deferredMessageId_;
        /// <summary>
        /// Starts as 48 zero bytes; the CorrelationId setter swaps in the given array reference, so
        /// afterwards its length may differ or it may be null.
        /// </summary>
        private byte[] correlationId_ = new byte[48];

        // --------------------------------------------------------------------
        /// <summary>
        /// constructor
        /// </summary>
        ///----------------------------------------------------------------------
        public WmqSubscription(WmqSession s, WmqDestination t)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            // The session must not be null, because its BrokerInfo is read on the next line and a
            // null session throws NullReferenceException there.
            session_ = s;
            brokerInfo_ = s.BrokerInfo;
            // The destination is stored without a check and may be null; WmqTopic can replace it
            // later.
            wmqTopic_ = t;

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Get the fully qualified form of the subscription name
        /// </summary>
        /// <returns>
        /// a string containing "JMS:qmgrname:clientId:subscriptionname"
        /// or "JMS:qmgrname::subscriptionname" if no client id was set
        /// all quotes are escaped
        /// </returns>
        ///----------------------------------------------------------------------
        internal string GetEscapedFullName()
        {
            return "JMS:" +
                EscapeString((qmgrName_ != null ? qmgrName_.Trim() : null)) + ":" +
                EscapeString(clientId_) + ":" +
                EscapeString(subName_);
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Escape Quotes in String
        /// </summary>
        /// <param name="bean">string to escape</param>
        /// <returns>a string with all quotes escaped</returns>
        ///----------------------------------------------------------------------
        internal string EscapeString(string bean)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "EscapeString()");
            if (tc.DebugEnabled) Tr.Debug(tc, "EscapeString() : Input = " + bean);

            // Output is built one character at a time, so its length is at least that of the input
            // and each escaped character adds five more.
            StringBuilder buff = new StringBuilder();
            // A null part gives an empty string, which leaves an empty field between separators in
            // the full name.
            if (bean == null)
            {
                return "";
            }
            for (int inx=0; inx<bean.Length; inx++)
            {
                char ch = bean[inx] ;
                switch (ch)
                {
                    // These four are escaped even though they are printable. The colon and
                    // semicolon can act as separators, the quote is delimiting text, and the
                    // backslash must be escaped so that a literal backslash can't be read as the
                    // start of an escape.
                    case '"':
                    case ':':
                    case ';':
                    case '\\':
                        {
                            string s = "0000" + Convert.ToString((int)ch, 16);
                            buff.Append("\\u" + s.Substring(s.Length - 4, 4));
                            break;
                        }
                    default:
                        if (ch < ' ' || ch > '~')
                        {
                            string s = "0000" + Convert.ToString((int)ch, 16);
                            buff.Append("\\u" + s.Substring(s.Length - 4, 4));
                        }
                        else
                        {
                            buff.Append(ch);
                        }
                        break;
                }
            }
            string str = buff.ToString();

            if (tc.DebugEnabled) Tr.Debug(tc, "EscapeString() : Result = " + str);
            if (tc.EntryEnabled) Tr.Exit(tc, "EscapeString()");

            return str;
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Get the selector for the subscription
        /// </summary>
        ///----------------------------------------------------------------------
        internal string Selector
        {
            get
            {
                return selector_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Selector.set()");

                // The raw selector is stored before any parsing, so the getter returns it even
                // when no broker filter results.
                selector_ = value;

                // Clearing the selector also clears the filter, so no broker-side filter is left
                // behind.
                if (selector_ == null)
                {
                    filter_ = null;
                }
                else
                {
                    // Only the value 1 enters the switch case below; for any other value filter_
                    // is not assigned here and keeps whatever it held before.
                    int bms = session_.Connection.BrokerMessageSelection;

                    // only look to set the filter if using provider side filtering
                    switch (bms)
                    {
                        case 1:
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Using broker side selection with selector " + selector_);

                                // parse the selector 
                                XMSResolver r = new XMSResolver();
                                // Parses the selector text into a selector tree; the tree's Type
                                // is checked next before it is used.
                                MatchParser parser = Matching.Instance.PrimeMatchParser(null, selector_, true);

                                ISelector sel = parser.Selector;
                                // A selector that does not parse gives no filter, and the trace
                                // text notes client-side filtering in that case.
                                if (sel.Type == SelectorConstants.INVALID)
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Reverting to Client side filtering - invalid SelectorTree");

                                    filter_ = null;
                                }
                                else
                                {
                                    // prepare the selector
                                    ISelector sw = Matching.Transformer.Resolve(sel, r, null);
                                    // Resolve uses the XMSResolver made above; only a non-null
                                    // result replaces the filter text.
                                    if (sw != null)
                                    {
                                        filter_ = sw.ToString();
                                    }

                                    // adjust the filter to match the broker's specification
                                    if (filter_ != null)
                                    {
                                        // convert the value of header field 'jms_deliverymode' to an Integer
                                        //
                                        //    *SELECTOR default "Root.MQRFH2.jms.Dlv"
                                        //                                 (string)                (integer)
                                        //    *SELECTOR userValue          "Root.MQRFH2.jms.Dlv = 'NON_PERSISTENT'"    "Root.MQRFH2.jms.Dlv = 1"
                                        //    *SELECTOR userValue JMS:WMQ  "Root.MQRFH2.jms.Dlv = 'PERSISTENT'"        "Root.MQRFH2.jms.Dlv = 2"
                                        if (filter_.IndexOf("Root.MQRFH2.jms.Dlv") >= 0)
                                        {
                                            // Example: "Root.MQRFH2.jms.Dlv = 'NON_PERSISTENT'"
                                            // has the literal at index 22. The text before it is
                                            // kept, 1 is appended, and the 16-character quoted
                                            // literal is skipped, giving "Root.MQRFH2.jms.Dlv =
                                            // 1". Only the first matching literal is converted.
                                            int strInx = 0;
                                            if ((strInx = filter_.IndexOf("'NON_PERSISTENT'")) > 0)
                                            {
                                                filter_ = filter_.Substring(0, strInx) +
                                                          1 +
                                                          filter_.Substring(strInx + 16, (filter_.Length - (strInx + 16)));
                                            }
                                            else
                                            {
                                                // Same splice for "'PERSISTENT'", whose 12
                                                // characters (with quotes) are replaced by 2. It is
                                                // tried only when no "'NON_PERSISTENT'" literal was
                                                // found.
                                                if ((strInx = filter_.IndexOf("'PERSISTENT'")) > 0)
                                                {
                                                    filter_ = filter_.Substring(0, strInx) +
                                                              2 +
                                                              filter_.Substring(strInx + 12, (filter_.Length - (strInx + 12)));
                                                }
                                            }

                                            if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Adjusted filter = " + filter_);
                                        }

                                        // check for untagged selector, if so revert to client side selection
                                        if (filter_.IndexOf("JMS_ERROR") >= 0)
                                        {
                                            if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Reverting to Client side filtering");
                                            filter_ = null;
                                        }
                                    }

                                    if (tc.DebugEnabled) Tr.Debug(tc, "Selector.set() : Filter = " + filter_);
                                    // Leaves the switch after a valid selector has been resolved
                                    // and adjusted.
                                    break;
                                }
                                // Reached only after an invalid selector; it leaves the switch
                                // with filter_ set to null.
                                break;
                            }
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Selector.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Session.
        /// </summary>
        ///----------------------------------------------------------------------
        internal WmqSession Session
        {
            // Read-only: the session is fixed by the constructor.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Session.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Session.get() : value = " + session_);
                if (tc.EntryEnabled) Tr.Exit(tc, "Session.get()");

                return session_;
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Broker Info.
        /// </summary>
        ///----------------------------------------------------------------------
        internal  BrokerConnectionInfo BrokerInfo
        {
            // Returns the broker info captured in the constructor, not the session's current
            // value.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "BrokerInfo.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "BrokerInfo.get() : value = " + brokerInfo_);
                if (tc.EntryEnabled) Tr.Exit(tc, "BrokerInfo.get()");

                return brokerInfo_;
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the selector filter.
        /// </summary>
        ///----------------------------------------------------------------------
        internal string Filter
        {
            // Read-only; it changes only through the Selector setter, and null means no filter
            // text is held.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Filter.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Filter.get() : value = " + filter_);
                if (tc.EntryEnabled) Tr.Exit(tc, "Filter.get()");

                return filter_;
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Durable.
        /// </summary>
        ///----------------------------------------------------------------------
        internal bool Durable
        {
            // Plain flag storage; nothing in this class acts on it.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Durable.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Durable.get() : value = " + durable_);
                if (tc.EntryEnabled) Tr.Exit(tc, "Durable.get()");

                return durable_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Durable.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Durable.set() : new value = " + value);

                durable_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "Durable.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Shared Queue Attribute.
        /// </summary>
        ///----------------------------------------------------------------------
        internal bool SharedQueue
        {
            // Plain flag storage; nothing in this class reads it apart from this getter.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SharedQueue.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SharedQueue.get() : value = " + sharedQueue_);
                if (tc.EntryEnabled) Tr.Exit(tc, "SharedQueue.get()");

                return sharedQueue_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SharedQueue.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SharedQueue.set() : new value = " + value);

                sharedQueue_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "SharedQueue.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Qmgr Name.
        /// </summary>
        ///----------------------------------------------------------------------
        internal string QmgrName
        {
            // Returns the untrimmed value; trimming happens only inside GetEscapedFullName.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "QmgrName.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "QmgrName.get() : value = " + qmgrName_);
                if (tc.EntryEnabled) Tr.Exit(tc, "QmgrName.get()");

                return qmgrName_;
            }
            // Any later change here also changes the result of GetEscapedFullName.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "QmgrName.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "QmgrName.set() : new value = " + value);

                qmgrName_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "QmgrName.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Client Id.
        /// </summary>
        ///----------------------------------------------------------------------
        internal string ClientId
        {
            // May be null, in which case the full name carries an empty client id field.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ClientId.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ClientId.get() : value = " + clientId_);
                if (tc.EntryEnabled) Tr.Exit(tc, "ClientId.get()");

                return clientId_;
            }
            // Stored without escaping; escaping happens only when the full name is built.
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ClientId.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ClientId.set() : new value = " + value);

                clientId_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "ClientId.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Subscription Name
        /// </summary>
        ///----------------------------------------------------------------------
        internal string SubName
        {
            // Last part of the full name; a null value gives a name ending in "::", or just ":"
            // after the client id.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SubName.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SubName.get() : value = " + subName_);
                if (tc.EntryEnabled) Tr.Exit(tc, "SubName.get()");

                return subName_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SubName.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SubName.set() : new value = " + value);

                subName_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "SubName.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Destination Topic string.
        /// </summary>
        ///----------------------------------------------------------------------
        internal string Topic
        {
            // A plain string kept separately from WmqTopic; this class never derives one from the
            // other.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Topic.get() : value = " + topic_);
                if (tc.EntryEnabled) Tr.Exit(tc, "Topic.get()");

                return topic_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Topic.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Topic.set() : new value = " + value);

                topic_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "Topic.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq Destination.
        /// </summary>
        ///----------------------------------------------------------------------
        internal WmqDestination WmqTopic
        {
            // Destination given to the constructor, unless it was replaced later by the setter.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WmqTopic.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "WmqTopic.get() : value = " + wmqTopic_);
                if (tc.EntryEnabled) Tr.Exit(tc, "WmqTopic.get()");

                return wmqTopic_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WmqTopic.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "WmqTopic.set() : new value = " + value);

                wmqTopic_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "WmqTopic.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Gets the Wmq NoLocal.
        /// </summary>
        ///----------------------------------------------------------------------
        internal bool NoLocal
        {
            // Plain flag storage; this class does not use it when building the filter.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NoLocal.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "NoLocal.get() : value = " + noLocal_);
                if (tc.EntryEnabled) Tr.Exit(tc, "NoLocal.get()");

                return noLocal_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NoLocal.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "NoLocal.set() : new value = " + value);

                noLocal_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "NoLocal.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Get/Set the queuename
        /// </summary>
        ///----------------------------------------------------------------------
        internal string QueueName
        {
            // Name only; the open queue object is held separately in SubscriberQueue.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "QueueName.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "QueueName.get() : value = " + queueName_);
                if (tc.EntryEnabled) Tr.Exit(tc, "QueueName.get()");

                return queueName_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "QueueName.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "QueueName.set() : new value = " + value);

                queueName_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "QueueName.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Get/Set the CorrelationId
        /// </summary>
        ///----------------------------------------------------------------------
        internal byte[] CorrelationId
        {
            // Returns the stored array itself, so a caller that changes its bytes changes the
            // subscription's correlation id too.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.get()");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CorrelationId.get() : value = ");
                    // The byte content is traced separately because the debug line above prints
                    // only a label.
                    Tr.Bytes(tc, correlationId_);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.get()");

                return correlationId_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelationId.set()");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CorrelationId.set() : new value = ");
                    Tr.Bytes(tc, value);
                }

                // Keeps the caller's array reference with no length check and no copy.
                correlationId_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelationId.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Get/Set the SubscriberQueue
        /// </summary>
        ///----------------------------------------------------------------------
        internal IBM.WMQ.MQQueue SubscriberQueue
        {
            // This class only holds the queue object; it neither opens nor closes it.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SubscriberQueue.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SubscriberQueue.get() : value = " + subscriberQueue_);
                if (tc.EntryEnabled) Tr.Exit(tc, "SubscriberQueue.get()");

                return subscriberQueue_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SubscriberQueue.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SubscriberQueue.set() : new value = " + value);

                subscriberQueue_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "SubscriberQueue.set()");
            }
        }

        // --------------------------------------------------------------------
        /// <summary>
        ///  Get/Set the DeferredMessageId
        /// </summary>
        ///----------------------------------------------------------------------
        internal byte[] DeferredMessageId
        {
            // Null until the setter has been called; like CorrelationId, the getter hands back the
            // stored array itself.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "DeferredMessageId.get()");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "DeferredMessageId.get() : value = ");
                    Tr.Bytes(tc, deferredMessageId_);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "DeferredMessageId.get()");

                return deferredMessageId_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "DeferredMessageId.set()");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "DeferredMessageId.set() : value = ");
                    Tr.Bytes(tc, value);
                }

                // Stores the given reference with no copy or check, so null is accepted.
                deferredMessageId_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "DeferredMessageId.set()");
            }
        }
    }
}
