/*
 * Gives topic sessions their publishers and subscribers, and refuses the queue-only operations
 * inherited from Session. Publishers and subscribers come from the base CreateProducer and
 * CreateConsumer, and the results are cast to the topic interfaces. The InstantiateProducer and
 * InstantiateConsumer overrides supply TopicPublisher and TopicSubscriber objects tied to the
 * session's CoreConnection. Queue browsers, queues and temporary queues always throw instead. Each
 * method except the constructor writes its exit trace in a finally block through the shared trace
 * component, and debug records are built only when debug tracing is enabled.
 */
using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary> Provides a means for creating topics and Publishers and Subscribers.
    ///
    /// This class provides methods for using Topic destinations.
    /// </summary>
    internal class TopicSession : Session, ITopicSession
    {
        /// <summary>
        /// One trace component for the whole type, registered once under the XmsExternal group with
        /// the CWSIAXMSMessages resource name. Every entry, exit and debug record in this class
        /// goes through it, and its EntryEnabled and DebugEnabled flags decide whether each record
        /// is written.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(TopicSession),
                                                "XmsExternal",
                                                "IBM.XMS.NLS.CWSIAXMSMessages");

        /// <summary>
        /// All four arguments go unchanged to the Session base constructor, with the
        /// TopicConnection passed as the owning connection. The body adds only trace records, so
        /// all of the session's state is set up by the base.
        /// </summary>
        internal TopicSession(bool transacted, AcknowledgeMode ackMode, ISICoreConnection coreConnection, TopicConnection topicConnection)
            : base(transacted, ackMode, coreConnection, topicConnection)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor(bool, AcknowledgeMode, ISICoreConnection, TopicConnection)");

            // The exit record is gated by EntryEnabled, the same flag as the entry record, so the
            // two are written or skipped as a pair.
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor(bool, AcknowledgeMode, ISICoreConnection, TopicConnection)");
        }

        /// <summary> This method is a factory for creating TopicPublishers.
        /// 
        /// Create publisher for topic
        /// <param name="topic">Topic</param>
        /// </summary>
        /// <returns>Returns a TopicPublisher for the specified topic.</returns>
        public ITopicPublisher CreatePublisher(ITopic topic)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreatePublisher()");

            // The topic is concatenated into the message only while debug tracing is on, so its
            // ToString cost is paid only then.
            if (tc.DebugEnabled)
                Tr.Debug(tc, "CreatePublisher(): Topic : " + topic);

            try
            {
                // The publisher is created by the base CreateProducer. If the returned producer
                // does not implement ITopicPublisher, the cast throws InvalidCastException. That
                // exception is not an XMSException, so it skips the catch below, but the finally
                // block still writes the exit record.
                ITopicPublisher returnObject = (ITopicPublisher)CreateProducer(topic);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreatePublisher(): Returns : " + returnObject);

                return returnObject;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreatePublisher(): Caught exception : " + xmse.ToString());
                // The same XMSException object is rethrown after the debug record, so the caller
                // still receives the failure.
                throw xmse;
            }
            finally
            {
                // Because this is in finally, the exit record is written on a normal return, on a
                // rethrown XMSException and on any other exception.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreatePublisher()");
            }
        }

        /// <summary>
        /// This method creates a Subscriber for the topic.
        /// </summary>
        /// <returns></returns>
        public ITopicSubscriber CreateSubscriber(ITopic topic, string messageSelector, bool noLocal)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateSubscriber(ITopic, String, bool)");

            if (tc.DebugEnabled) {
                // All three parameters go into one debug record. String.Format writes a null topic
                // or a null selector as an empty string.
                string parms = String.Format("Params: topic = {0}\nmessageSelector = {1}\noLocal = {2}", topic, messageSelector, noLocal);
                Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): " + parms);
            }

            try
            {
                // The selector and noLocal are passed unchanged to the base CreateConsumer. The
                // result is cast to ITopicSubscriber under the same rule as CreatePublisher: a
                // consumer of another type raises InvalidCastException, which bypasses the catch.
                ITopicSubscriber returnObject = (ITopicSubscriber)CreateConsumer(topic,
                                                                                messageSelector,
                                                                                noLocal);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): Returns: " + returnObject);
                return returnObject;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateSubscriber(ITopic, String, bool): Caught: " + xmse.ToString());
                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateSubscriber(ITopic, String, bool)");
            }
        }

        /// <summary>
        /// This method creates a Subscriber for the topic.
        /// </summary>
        /// <returns></returns>
        public ITopicSubscriber CreateSubscriber(ITopic topic)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateSubscriber(ITopic)");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "CreateSubscriber(ITopic): topic = " + topic);

            try
            {
                // Delegates to the three-argument overload with a null selector and noLocal false.
                // The trace therefore shows this method's entry and exit wrapped around the inner
                // overload's own pair, and an XMSException is logged once by each overload before
                // it reaches the caller.
                ITopicSubscriber returnObject = CreateSubscriber(topic, null, false);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateSubscriber(ITopic): Returns : " + returnObject);
                return returnObject;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateSubscriber(ITopic): Exception : " + xmse.ToString());
                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateSubscriber(ITopic)");
            }
        }

        /// <summary>
        ///  This operation is not supported for a TopicSession.
        /// </summary>
        /// <param name="queue">The queue to access.</param>
        public override IQueueBrowser CreateBrowser(IDestination queue, string messageSelector)
        {
            // The entry trace sits inside the try so that the finally block writes the matching
            // exit even though this method always throws. No return statement is needed, because
            // the throw makes the end of the method unreachable.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateQueueBrowser(IQueue, String)");

                if (tc.DebugEnabled) {
                    string parms = string.Format("queueName = {0}, messageSelector = {1}", queue, messageSelector);
                    Tr.Debug(tc, "CreateQueueBrowser(IQueue, String): " + parms);
                }

                // XMSErrUtil.NewException builds the exception from typeof(IllegalStateException),
                // the message key INVALID_OP_FOR_CLASS_CWSIA0483, and inserts naming the operation
                // and TopicSession. A caller holding this object as a general session therefore
                // gets a failure rather than a browser.
                throw XMSErrUtil.NewException(
                        typeof(IllegalStateException),
                        "INVALID_OP_FOR_CLASS_CWSIA0483",
                        new object[] { "CreateBrowser", "TopicSession" },
                        null,
                        this,
                        tc,
                        null
                    );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateQueueBrowser(IQueue, String)");
            }
        }

        /// <summary>
        /// This operation is not supported for a TopicSession.
        /// </summary>
        /// <param name="queue">The queue to access.</param>
        public override IQueueBrowser CreateBrowser(IDestination queue)
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateBrowser(IQueue)");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateBrowser(IQueue): queueName = " + queue);

                // This is the same failure as the selector overload. Both overloads pass the
                // insert CreateBrowser, so the message does not say which overload was called.
                throw XMSErrUtil.NewException(
                        typeof(IllegalStateException),
                        "INVALID_OP_FOR_CLASS_CWSIA0483",
                        new object[] { "CreateBrowser", "TopicSession" },
                        null,
                        this,
                        tc,
                        null
                    );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateBrowser(IQueue)");
            }
        }

        /// <summary>
        /// This operation is not supported for a TopicSession.
        /// </summary>
        /// <param name="queueName">A representation of the named destination.</param>
        public override IDestination CreateQueue(string queueName)
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateQueue()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateQueue(): queueName = " + queueName);

                // The queue name is never looked at. Any name, including null or empty, reaches
                // the same exception with the insert CreateQueue.
                throw XMSErrUtil.NewException(
                        typeof(IllegalStateException),
                        "INVALID_OP_FOR_CLASS_CWSIA0483",
                        new object[] { "CreateQueue", "TopicSession" },
                        null,
                        this,
                        tc,
                        null
                    );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateQueue()");
            }
        }

        /// <summary>
        /// This operation is not supported for a TopicSession.
        /// </summary>
        /// <remarks>Creates a temporary queue.</remarks>
        public override IDestination CreateTemporaryQueue()
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CreateTemporaryQueue()");

                // There are no parameters to trace, so only the entry and exit records surround
                // this exception, whose insert is CreateTemporaryQueue.
                throw XMSErrUtil.NewException(
                        typeof(IllegalStateException),
                        "INVALID_OP_FOR_CLASS_CWSIA0483",
                        new object[] { "CreateTemporaryQueue", "TopicSession" },
                        null,
                        this,
                        tc,
                        null
                    );
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateTemporaryQueue()");
            }
        }

        /// <summary>
        /// Supplies the consumer object for this session type: a TopicSubscriber built from the
        /// session's CoreConnection, this session and the given ConsumerProperties.
        /// </summary>
        protected override IMessageConsumer InstantiateConsumer(ConsumerProperties newProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InstantiateConsumer(ConsumerProperties)");

            try
            {
                TopicSubscriber returnObject = new TopicSubscriber(CoreConnection, this, newProps);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "InstantiateConsumer(ConsumerProperties): Returns : " + returnObject);
                return returnObject;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "InstantiateConsumer(ConsumerProperties): Exception : " + xmse.ToString());
                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "InstantiateConsumer(ConsumerProperties)");
            }
        }

        /// <summary>
        /// Supplies the producer object: a TopicPublisher built from the destination, the session's
        /// CoreConnection and this session. The argument order differs from TopicSubscriber's
        /// constructor, which takes the connection first and the properties last.
        /// </summary>
        protected override IMessageProducer InstantiateProducer(IDestination jsDest)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InstantiateProducer(Destination)");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "InstantiateProducer(Destination): jsDest = " + jsDest);

            try
            {
                TopicPublisher returnObject = new TopicPublisher(jsDest, CoreConnection, this);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "InstantiateProduver(Destination): Returns : " + returnObject);
                return returnObject;
            }
            catch (XMSException xmse)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "InstantiateProducer(ConsumerProperties): Exception : " + xmse.ToString());
                // An XMSException from the TopicPublisher constructor is logged and rethrown
                // unchanged. Other exception types are not caught; the finally block still writes
                // the exit record before they propagate.
                throw xmse;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "InstantiateProducer(Destination)");
            }
        }
    }
}
