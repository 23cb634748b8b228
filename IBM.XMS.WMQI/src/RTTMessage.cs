using System;

using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Match;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// One received message on its way to a consumer: the decoded broker message plus the
    /// subscription, consumer and connection it is delivered for. A message matched by several
    /// subscriptions is wrapped once per consumer (ConsumerSession.NewMessage), because delivery
    /// writes these fields. Selectors read the message through GetIdentifierValue.
    /// </summary>
    internal class RTTMessage : IMatchSpaceKey
    {
        internal IWmqiMessage wmqiMessage;
        internal SubscriptionInfo subInfo;
        internal bool targetted;
        internal ConsumerSession consumer;
        internal bool disposable;
        internal CoreConnection connection;

        internal RTTMessage(IWmqiMessage wmqiMessage)
        {
            this.wmqiMessage = wmqiMessage;
        }

        /// <summary>
        /// The value a selector identifier names: a JMS header field (JMSPriority, JMSType,
        /// JMSCorrelationID ...) or a user property, as the message itself reports it. Messages that
        /// are not publications have no such values.
        /// </summary>
        public Object GetIdentifierValue(Identifier id, bool ignoreType)
        {
            IWmqiNormalMessage normalMessage = wmqiMessage as IWmqiNormalMessage;
            return normalMessage == null ? null : normalMessage.GetMessageProperty(id.Name);
        }
    }
}
