using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// TopicMQRTTSyncImpl objects encapsulate an WebSphere MQ topic.
  /// </summary>
  internal class TopicMQRTTSyncImpl : Topic, ISyncDestination
  {
    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TopicMQRTTSyncImpl),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    /// <summary>
    /// This is the linked destination. While it is null, property reads and writes act only on this
    /// topic.
    /// </summary>
    IDestination syncDest_ = null;

    public TopicMQRTTSyncImpl(ConnectionType connType) : base(connType)
    {
    }

    #region ISyncDestination

    /// <summary>
    /// The destination from which this destination is synchronised.
    /// </summary>
    public IDestination SynchronisedDestination
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SynchronisedDestination.get_()");
        try
        {
          IDestination value = syncDest_;

          if (tc.DebugEnabled) Tr.Debug(tc, "SynchronisedDestination.get_(): value = " + value);

          return value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "SynchronisedDestination.get_()");
        }
      }

      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SynchronisedDestination.set_()");
        try
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "SynchronisedDestination.set_(): value = " + value);

          syncDest_ = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "SynchronisedDestination.set_()");
        }
      }
    }

    #endregion ISyncDestination

    /// <summary>
    /// Get an Object with the given name.
    /// </summary>
    /// 
    /// <returns> value of Object .
    /// </returns>
    /// 
    /// <param name="name"> String .
    /// </param>
    /// 
    public override Object GetObjectProperty(String name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): name = " + name);

        Object result = null;
        // A property is read from the linked destination only when that destination reports the
        // name exists; otherwise the value comes from this topic's own properties.
        if (this.syncDest_ != null)
        {
          if (this.syncDest_.PropertyExists(name))
          {
            result = this.syncDest_.GetObjectProperty(name);
          }
          else
          {
            result = base.GetObjectProperty(name);
          }
        }
        else
        {
          result = base.GetObjectProperty(name);
        }
        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
      }
    }
    /// <summary>
    /// Set an Object with a given name and value. Properties are defined as
    /// default properities
    /// </summary>
    /// 
    /// <param name="name"> name .
    /// </param>
    /// <param name="value"> value .
    /// </param>
    /// 
    public override void SetObjectProperty(String name, Object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
      try
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): name = " + name);
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): value = " + value);

        // Set the same property in the destination that this object is
        // synchronised to. 
        if (this.syncDest_ != null)
        {
          // The linked destination is written first. If that write throws, this topic's own value
          // is left unchanged.
          this.syncDest_.SetObjectProperty(name, value);
        }

        // The property is always stored locally as well, so the local copy stays current if the
        // link is later cleared.
        base.SetObjectProperty(name, value);

      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()");
      }
    }

  }
}
