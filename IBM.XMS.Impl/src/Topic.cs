using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Topic objects encapsulate an WebSphere MQ topic.
  /// </summary>
  internal class Topic : Destination, ITopic
  {
    #region Private Static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(Topic),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private Static fields.

    #region Public Constants
    /// <summary>
    /// Stem used to construct a Physical Name for a Topic.
    /// </summary>
    public const String TOPIC_STEM = "topic";
    /// <summary>
    /// URL scheme for reveiving a topic name
    /// </summary>
    public const String TOPIC_PREFIX = "topic://";
    /// <summary>
    /// Default Topic Space
    /// </summary>
    public const String DEFAULT_TOPIC_SPACE = "Default.Topic.Space";
    #endregion Public Constants

    /// <summary>
    /// Constructor
    /// </summary>
    /// 
    /// <param name="connType"> connection type .
    /// </param>
    public Topic(ConnectionType connType) : base(connType)
    {
      // Entry and exit tracing are both gated on EntryEnabled, so each trace entry always has a
      // matching exit; the finally block writes the exit even when the body throws.
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
      try
      {
        // Each new topic starts in the default topic space; the name is set separately through
        // DestDiscrim.
        DestName = DEFAULT_TOPIC_SPACE;

        // The "topicSpace" property name is mapped to the TopicSpace accessor only for SI
        // connections, so other connection types never resolve that name through propAccessors.
        if (connType == ConnectionType.CONNECTION_TYPE_SI)
        {
          this.propAccessors.AddMapping(this,
                                        "topicSpace",
                                        "TopicSpace",
                                        typeof(String));
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
      }
    }

    #region Public properties from the API
    /// <summary>
    /// Accessor for the Name
    /// </summary>
    public override String Name
    {
      // Name, TopicName and SetTopicName all read and write DestDiscrim, so they always agree with
      // each other.
      get
      {
        return DestDiscrim;
      }
      set
      {
        DestDiscrim = value;
      }
    }

    /// <summary>
    /// Accessor for the <b>TopicName</b> property.
    /// From <see cref="IBM.XMS.ITopic" />.
    /// </summary>
    public String TopicName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "TopicName.get_()");
        try
        {
          String name = DestDiscrim;

          if (tc.DebugEnabled) Tr.Debug(tc, "TopicName.get_(): name = " + name);

          return name;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TopicName.get_()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "TopicName.set_()");
        try
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "TopicName.set_(): value = " + value);
          DestDiscrim = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TopicName.set_()");
        }
      }
    }

    /// <summary>
    /// Accessor for the <b>TopicSpace</b> property.
    /// From <see cref="IBM.XMS.ITopic" />.
    /// </summary>
    public String TopicSpace
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "TopicSpace.get()");
        try
        {
          // For a topic the topic space is held in DestName, while the topic name is held in
          // DestDiscrim.
          String name = this.DestName;

          if (tc.DebugEnabled) Tr.Debug(tc, "TopicSpace.get(): result = " + name);

          return name;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TopicSpace.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "TopicSpace.set()");
        try
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "TopicSpace.set(): value = " + value);
          this.DestName = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "TopicSpace.set()");
        }
      }
    }

    /// <summary>
    /// This explicit ITopic implementation returns the Destination form of the topic unchanged.
    /// </summary>
    String ITopic.ToString()
    {
      return base.ToString();
    }
    /// <summary>
    /// Sets the name of the ITopic
    /// </summary>
    /// 
    /// <param name="name"> name of the ITopic .
    /// </param>
    /// 
    public void SetTopicName(String name)
    {
      TopicName = name;
    }

    #endregion Public properties from the API

    #region Public properties from JMS

    /// <summary>
    /// Subclasses override this as well and return the same topic type.
    /// </summary>
    public override DestinationType TypeId
    {
      get
      {
        return DestinationType.DESTINATION_TYPE_TOPIC;
      }
    }
    #endregion Public properties from JMS
  }// End of class Topic
}
