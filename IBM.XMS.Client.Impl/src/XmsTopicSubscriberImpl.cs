/*
 * Defines a topic-facing consumer. The interface adds a Topic property to the message consumer
 * contract, and the class extends the generic consumer with that topic and an optional
 * subscription name. Both constructors pass session, destination, selector and noLocal to the
 * consumer base, then store the destination as the topic. Reading Topic requires that neither the
 * owning state nor this consumer is closed, and NoLocal is read back from a property rather than
 * from the stored argument.
 */
using System;
using IBM.XMS;
using IBM.XMS.Client;

using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Consumer that also exposes the topic it reads from.
  /// </summary>
  internal interface ITopicSubscriber : IMessageConsumer, IDisposable
  {
    /// <summary>
    /// In the class below, reading this throws once the consumer or its owning state is closed.
    /// </summary>
    IDestination Topic { get; }
  }

  internal class XmsTopicSubscriberImpl : XmsMessageConsumerImpl,
    ITopicSubscriber
  {
    private static readonly TraceComponent tc = Tr.Register(
      typeof(XmsTopicSubscriberImpl),
      "XmsClientImpl",
      "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// Null when built through the constructor without a subscription name.
    /// </summary>
    private string subscriptionName_;

    private IDestination topic_;

    /// <summary>
    /// Subscriber with no subscription name.
    /// </summary>
    internal XmsTopicSubscriberImpl(XmsSessionImpl session,
                                    IDestination dest,
                                    string selector,
                                    bool noLocal
                                    )
      : this(session, dest, selector, noLocal, null)
    {

    }

    /// <summary>
    /// The base constructor runs before the topic and subscription name are stored, so code in the
    /// base cannot see them through these fields.
    /// </summary>
    internal XmsTopicSubscriberImpl(XmsSessionImpl session,
                                    IDestination dest,
                                    string selector,
                                    bool noLocal,
                                    string subscriptionName)
      : base(session, dest, selector, noLocal)
    {

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTopicSubscriberImpl_ctor(session, dest, selector, noLocal,subscriptionName)");
      }
      try
      {
        subscriptionName_ = subscriptionName;
        // The destination is kept as given; nothing here checks that it is a topic.
        topic_ = dest;

      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "XmsTopicSubscriberImpl_ctor(session, dest, selector, noLocal,subscriptionName)");
        }
      }
    }

    public override bool NoLocal
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "NoLocal.get()");
        }

        // Read from the XMSC_NOLOCAL property rather than the constructor argument.
        bool noLocal = GetBooleanProperty("XMSC_NOLOCAL");

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "NoLocal.get(), value = " + noLocal);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "NoLocal.get()");
        }

        return noLocal;
      }
    }

    public IDestination Topic
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Topic.get()");
        }
        try
        {
          // Checks the owning state first, then this consumer's own closed flag, so each case
          // reports its own error.
          state_.CheckNotClosed("XMSCC0032");

          if (closed_)
          {
            Exception e = XMSErrUtils.NewException(typeof(XMSException),
                                                  "CONSUMER_CLOSED_CWSMQ0100",
                                                  new object[0], null,
                                                  this, tc, null);
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, e);
            }
            throw e;

          }
          // Returns the destination passed at construction unchanged, including null if null was
          // passed.
          return topic_;

        }
        finally
        {
          if (tc.EntryEnabled)
          {

            Tr.Exit(tc, "Topic.get()");
          }

        }
      }
    }
  }
}
