// Stand-in for the messaging engine (a server that can't be had): message selectors of consumers,
// subscriptions and browsers, parsed and evaluated with IBM.XMS.Match's matching engine against the JMS
// header fields and properties of a message.
using System;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Match;
using IBM.XMS.SIB.Comms;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Engine
{
    internal sealed class Selection
    {
        private readonly ISelector selector_;

        private Selection(ISelector selector)
        {
            selector_ = selector;
        }

        /// <summary>The parsed selector, or null for no selector (every message is selected).</summary>
        public static Selection Parse(string selector)
        {
            if (selector == null || selector.Trim().Length == 0)
            {
                return null;
            }
            Matching matching = Matching.Instance;
            ISelector tree = matching.PrimeMatchParser(null, selector, true).Selector;
            if (tree.Type == SelectorConstants.INVALID)
            {
                throw new EngineException(CommsConstants.SI_SELECTOR_SYNTAX_EXCEPTION,
                                          "The selector \"" + selector + "\" is not valid");
            }
            tree = Matching.Transformer.Resolve(tree, matching.CreateMinimalResolver(), matching.CreatePositionAssigner());
            return new Selection(tree);
        }

        public static bool Selects(Selection selection, IJsMessage message)
        {
            return selection == null || selection.Selects(message);
        }

        private bool Selects(IJsMessage message)
        {
            object result = Matching.Evaluator.Eval(selector_, new MessageFields(message),
                                                    Matching.Instance.CreateEvalCache(), false);
            if (result is BooleanValue)
            {
                return ((BooleanValue)result).AsBooleanValue();
            }
            return result is bool && (bool)result;
        }

        /// <summary>The values a selector names: JMS header fields, else message properties.</summary>
        private sealed class MessageFields : IMatchSpaceKey
        {
            private readonly IJsMessage message_;
            private IJsJmsMessage jms_;

            public MessageFields(IJsMessage message)
            {
                message_ = message;
            }

            private IJsJmsMessage Jms
            {
                get
                {
                    if (jms_ == null)
                    {
                        jms_ = message_ as IJsJmsMessage ?? message_.MakeInboundJmsMessage();
                    }
                    return jms_;
                }
            }

            public object GetIdentifierValue(Identifier id, bool ignoreType)
            {
                switch (id.Name)
                {
                    case "JMSPriority":
                        return message_.Priority;
                    case "JMSTimestamp":
                        return message_.Timestamp;
                    case "JMSMessageID":
                        return Jms.ApiMessageId;
                    case "JMSCorrelationID":
                        return Jms.CorrelationId;
                    case "JMSType":
                        return Jms.JmsType;
                    case "JMSDeliveryMode":
                        return Jms.JmsDeliveryMode == PersistenceType.Persistent ? "PERSISTENT" : "NON_PERSISTENT";
                    default:
                        return Jms.GetObjectProperty(id.Name);
                }
            }
        }
    }
}
