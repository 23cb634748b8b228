/*
 * Matches incoming messages against a list of subscriptions, each holding a parsed topic pattern
 * and an optional resolved selector. AddMatchTarget checks the topic's syntax, parses the topic
 * and selector, and then hands them to AddSubscription, which stores them on the SubscriptionInfo
 * and appends it to the list. DoesThisMatch tests one subscription. MatchAndDeliver tests every
 * subscription and hands each match to the connection. Both apply the same rule: the topic pattern
 * must match the message discriminator split on '/', and then any selector must evaluate to true.
 * Subscriptions are removed by reference identity, and the list lock guards all changes and every
 * matching pass.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

using IBM.XMS.Match;

namespace IBM.XMS.WMQI
{
    internal class MinimalMatchMaker
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(MinimalMatchMaker),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;
        
        /// <summary>
        /// Used only to check topic syntax in AddMatchTarget; topic matching itself goes through
        /// TopicHandler.
        /// </summary>
        private IMatchSpace matchSpace;
       	private Identifier rootId;
        /// <summary>
        /// The resolver and position assigner are prepared once in the constructor and reused for
        /// every selector, which is why selector resolution is serialized.
        /// </summary>
        private IResolver defaultResolver;
        private IPositionAssigner positionAssigner;
        /// <summary>
        /// Holds SubscriptionInfo entries and doubles as the lock for adding, removing and
        /// matching, so a delivery pass never sees the list change under it.
        /// </summary>
        private ArrayList consumers = new ArrayList();
        private Matching matching = Matching.Instance;

        /**
         * Trivial-to-default constructor
         */
        public MinimalMatchMaker()
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "MinimalMatchMaker");
            rootId = matching.CreateIdentifier("topic");
            rootId.Type = 3;
            matchSpace = matching.CreateMatchSpace(rootId, true);
            
            //create the resolver, which goes with the above match space
            defaultResolver = matching.CreateMinimalResolver();
            positionAssigner = matching.CreatePositionAssigner();
            // Resolving the root identifier here registers it with the shared position assigner
            // before any selector is resolved against the same assigner.
            defaultResolver.Resolve(rootId, positionAssigner);
            if (tc.EntryEnabled) 
                Tr.Exit(tc, "MinimalMatchMaker");
        }
    
        /**
         * Add a consumer based on parsed forms of topic, selector.
         */
        private void AddSubscription(Object[][] topic,
                                     ISelector selector,
                                     SubscriptionInfo consumer)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "AddSubscription");
            // Both parsed fields are set inside the lock, so a matching pass never sees a
            // subscription that is in the list with only one of them filled in.
            lock(consumers) {
                consumer.parsedTopic = topic;
                consumer.parsedSelector = selector;
                consumers.Add(consumer);
            }
            if (tc.EntryEnabled) 
                Tr.Exit(tc, "AddSubscription");
        }
    
        /*
         * Remove a consumer, by positive identity - which only works because we don't serialize the receiver
         * across different connections anyway
         */
        public virtual void RemoveSubscription(SubscriptionInfo consumer)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "RemoveSubscription");
            lock (consumers) {
                // Comparison is by reference, so an equal but distinct SubscriptionInfo is not
                // removed; only the first occurrence goes, and an absent consumer is a no-op.
                for (int i=0;i<consumers.Count;i++)
                    if (consumer == ((SubscriptionInfo) consumers[i])) {
                        consumers.RemoveAt(i);
                        break;
                    }
            }
            if (tc.EntryEnabled) 
                Tr.Exit(tc, "RemoveSubscription");
        }
        
        /**
         * Parse a topic and selector string into forms suitable for matching later.
         * Keep a reference to the consumer, too.
         */
        public virtual void AddMatchTarget(String topicName, String selector, SubscriptionInfo consumer)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "AddMatchTarget",new Object[] {topicName, selector});
            // Any failure from the syntax check becomes SIDiscriminatorSyntaxException carrying
            // the topic name; the original exception is not kept.
            try {
                matchSpace.CheckTopicSyntax(topicName);
            }
            catch (Exception) {
            	String nlsMessage = nls.FormatResString("TOPIC_INVALID_CWSWI0061", new Object[] {topicName});
                throw new SIDiscriminatorSyntaxException(nlsMessage);
            }

            // Parse the topic
            Object[][] parsedTopic = TopicHandler.ParsePattern(topicName,'+','#');
            
            ITransformer tf = Matching.Transformer;
            ISelector parsedSelector = null;
            //Don't allow message derived values, allow user properties and alow default value
            lock (this) {
                //synch to prevent parallel resolving
                if (selector != null && selector.Trim().Length!=0) {
                    parsedSelector = matching.PrimeMatchParser(null, selector, false).Selector;
                    // The same Type check is applied after parsing and again after resolving, and
                    // either failure raises the same selector syntax exception.
                    if (parsedSelector.Type == 2) {
                        String nlsMessage = nls.FormatResString("SELECTOR_INVALID_CWSWI0060", new Object[] {selector});
                        throw new SISelectorSyntaxException(nlsMessage);
                    }
                    parsedSelector = tf.Resolve(parsedSelector, defaultResolver, positionAssigner);
                    if (parsedSelector.Type == 2) {
                        String nlsMessage = nls.FormatResString("SELECTOR_INVALID_CWSWI0060", new Object[] {selector});
                        throw new SISelectorSyntaxException(nlsMessage);
                    }
                }
            }
            // Registration comes last, so a bad topic or selector throws before the consumer is
            // changed or added to the list.
            AddSubscription(parsedTopic, parsedSelector, consumer);

            if (tc.EntryEnabled) 
                Tr.Exit(tc, "AddMatchTarget");
        }
                
        /**
         * Check to see if this message matches the topic and selector of the given subscription.
         */
        public virtual bool DoesThisMatch(ClientConnectionImpl con,
                                          SubscriptionInfo subInfo,
                                          RTTMessage msg)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "DoesThisMatch");

            lock (consumers) {
                Object[][] consumerTopic = subInfo.parsedTopic;
                // A new evaluation cache is made for each call, so nothing cached carries over
                // between messages.
                IEvalCache cache = matching.CreateEvalCache();    
                
                bool pass = TopicHandler.TopicMatch(consumerTopic, msg.wmqiMessage.Discriminator,'/');

                ISelector parsedSelector = (ISelector) subInfo.parsedSelector;
                // The selector is evaluated only when the topic has already matched, so a topic
                // mismatch never reaches the evaluator.
                if (parsedSelector != null) {
                    if (pass) {
                        try {
                            Object v = Matching.Evaluator.Eval(
                                                               parsedSelector, msg, cache, false
                                                               );

                            // A null evaluation result counts as no match; any other result is
                            // unboxed to bool.
                            if (v == null) {
                                pass = false;
                            }
                            else {
                                pass = (bool) ((bool?) v);
                            }
                        }
                        catch (BadMessageFormatMatchingException e) {
                            //message does not conform properly to message format
                            //raise an exception which should then NACK the message 
                            String nlsMessage = nls.FormatResString("SELECTOR_INVALID_CWSWI0060", new Object[] {e.Message});
                            // A malformed message surfaces as a selector syntax exception carrying
                            // the evaluator's message rather than as a plain no-match.
                            throw new SISelectorSyntaxException(nlsMessage);
                        }
                    }
                }
                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "DoesThisMatch",new Object[] {pass});
                return pass;
                
            }
        }

        /**
         * Check to see if this message matches any of the topics added to this match maker
         * deliver the message to any matching subscriptions.
         */
        public virtual void MatchAndDeliver(ClientConnectionImpl con,
                                            Boolean persistent,
                                            Int64 pubendId,
                                            Int64 timestamp,
                                            RTTMessage msg)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "MatchAndDeliver");
            lock (consumers) {
                // One cache is shared by all subscriptions tested for this message.
                IEvalCache cache = matching.CreateEvalCache();

                for (int i = 0; i < consumers.Count; i++) {
                    SubscriptionInfo subInfo = (SubscriptionInfo) consumers[i];

                    Object[][] consumerTopic = subInfo.parsedTopic;

                    // For example, a subscription parsed from "a/+" is tested against the
                    // message's discriminator, split on '/'.
                    bool pass = TopicHandler.TopicMatch(consumerTopic, msg.wmqiMessage.Discriminator,'/');

                    if (pass) {
                        ISelector parsedSelector = (ISelector) subInfo.parsedSelector;
                        if (parsedSelector != null) {
                            try {
                                Object v = Matching.Evaluator.Eval(
                                                                   parsedSelector, msg, cache, false
                                                                   );

                                if (v == null) {
                                    pass = false;
                                }
                                else {
                                    pass = (bool) ((bool?) v);
                                }
                            }
                            catch (BadMessageFormatMatchingException e) {
                                //message does not conform properly to message format
                                //raise an exception which should then NACK the message 
                                String nlsMessage = nls.FormatResString("SELECTOR_INVALID_CWSWI0060", new Object[] {e.Message});
                                // Throwing here ends the pass: subscriptions already delivered to
                                // stay delivered, and later ones are not tested.
                                throw new SISelectorSyntaxException(nlsMessage);
                            }
                        }
                    }
                    if (pass) {
                        // Delivery happens while the consumers lock is held, so removals and
                        // additions on other threads wait until the whole pass finishes.
                        con.DeliverUntargeted(subInfo,msg);
                    }
                }
                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "MatchAndDeliver");
            }
        }
        
        /**
         * Match space key that supplies a discriminator value
         */
        private class DiscriminatorKey : IMatchSpaceKey {
            String discriminator;
            
            public DiscriminatorKey(String discriminator) {
                this.discriminator = discriminator;
            }
            
            /// <summary>
            /// Returns the stored discriminator whatever identifier is asked for; id and ignoreType
            /// are not used.
            /// </summary>
            public Object GetIdentifierValue(Identifier id, Boolean ignoreType) {
                return this.discriminator;
            }
        }
    }
}
