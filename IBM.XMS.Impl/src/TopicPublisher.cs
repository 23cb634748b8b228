using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// An XMS TopicPublisher is used to publish messages on a Topic.
  /// </summary>
  internal class TopicPublisher : MsgProducer, ITopicPublisher
  {
    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicPublisher),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    #region Public Constructor
    /// <summary>
    /// Constructor of TopicPublisher.
    /// </summary>
    /// <param name="dest"> destination.</param>
    /// <param name="coreConnection"> core connection.</param>
    /// <param name="session"> parent session.</param>
    /// 
    internal TopicPublisher(IDestination dest,
                            ISICoreConnection coreConnection,
                            Session session)
      : base(dest, coreConnection, session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Destination, ISICoreConnection, Session)");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): dest = " + dest);
        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): session = " + session);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Destination, ISICoreConnection, Session)");
      }
    }
    #endregion Public Constructor

    #region Public Methods

    /// <summary>
    /// Accessor for the Topic destination
    /// </summary>
    public ITopic Topic
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");
        try
        {
          // CheckClosed runs before the destination is read, so a closed publisher cannot return
          // its topic.
          CheckClosed();
          // This cast assumes the producer's destination is an ITopic.
          ITopic result = (ITopic)Destination;
          if (tc.DebugEnabled) Tr.Debug(tc, "Topic.get(): returns : " + result);
          return result;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Topic.get()");
        }
      }
    }

    /// <summary>
    /// Publishes a message with the specified delivery mode, priority,
    /// and time to live.
    /// 
    /// <see cref="IBM.XMS.ITopicPublisher.Publish(ITopic, IMessage, DeliveryMode, int, long)" />.
    /// </summary>
    /// 
    /// <param name="topic"> target ITopic .
    /// </param>
    /// <param name="message"> message to be sent .
    /// </param>
    /// <param name="deliveryMode"> delivery mode.
    /// Defined values: NON_PERSISTENT, PERSISTENT, RELIABLE .
    /// </param>
    /// <param name="priority"> priority .
    /// </param>
    /// <param name="timeToLive"> time to live value .
    /// </param>
    /// 
    public void Publish(ITopic topic, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Publish(ITopic, IMessage, DeliveryMode, int, long)");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): topic : " + topic);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): message : " + message);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): deliveryMode : " + deliveryMode);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): priority : " + priority);
        if (tc.DebugEnabled) Tr.Debug(tc, "publish(): timeToLive : " + timeToLive);

        // The send uses the caller's deliveryMode, priority and timeToLive arguments.
        Send(topic, message, deliveryMode, priority, timeToLive);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(ITopic, IMessage, DeliveryMode, int, long)");
      }
    }

    /// <summary>
    /// Publishes a message to a message topic with a defalut delivery mode,
    /// priority, and time to live.
    /// 
    /// <see cref="IBM.XMS.ITopicPublisher.Publish(ITopic, IMessage)" />.
    /// </summary>
    /// 
    /// <param name="topic"> target ITopic .
    /// </param>
    /// <param name="message"> message to be sent .
    /// </param>
    /// 
    public void Publish(ITopic topic, IMessage message)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Publish(ITopic, IMessage)");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): topic : " + topic);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): message : " + message);

        // The publisher's current defaults are passed to the overload that takes explicit
        // settings.
        Publish(topic, message, DeliveryMode, Priority, TimeToLive);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(ITopic, IMessage)");
      }
    }

    /// <summary>
    /// Publishes a message with the specified delivery mode, priority,
    /// and time to live.
    /// 
    /// <see cref="IBM.XMS.ITopicPublisher.Publish(IMessage, DeliveryMode, int, long)" />.
    /// </summary>
    /// 
    /// <param name="message"> message to be sent .
    /// </param>
    /// <param name="deliveryMode"> delivery mode.
    /// Defined values: NON_PERSISTENT, PERSISTENT, RELIABLE  .
    /// </param>
    /// <param name="priority"> priority .
    /// </param>
    /// <param name="timeToLive"> time to live value .
    /// </param>
    /// 
    public void Publish(IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Publish(IMessage, DeliveryMode, int, long)");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): message = " + message);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): deliverMode = " + deliveryMode);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): priority = " + priority);
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(): timeToLive = " + timeToLive);

        // Like the overload that takes a topic, this one passes the caller's delivery mode,
        // priority and time to live through to Send.
        Send(message, deliveryMode, priority, timeToLive);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(IMessage, DeliveryMode, int, long)");
      }
    }

    /// <summary>
    /// Publishes a message with defalut delivery mode, priority,
    /// and time to live.
    /// 
    /// <see cref="IBM.XMS.ITopicPublisher.Publish(IMessage)" />.
    /// </summary>
    /// 
    /// <param name="message"> message to be sent.
    /// </param>
    /// 
    public void Publish(IMessage message)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Publish(IMessage)");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Publish(IMessage): Message : " + message);
        // The publisher's current defaults are forwarded to the overload that takes explicit
        // settings.
        Publish(message, DeliveryMode, Priority, TimeToLive);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Publish(IMessage)");
      }
    }

    #endregion Public Methods
  }// End of class TopicPublisher
}
