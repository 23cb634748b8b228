using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// TemporaryTopic objects that are created by
  /// a Connection automatically form a topic identity
  /// which uniquely identifies a publish/subscribe relationship
  /// by association with a single subscriber.
  /// </summary>
  internal class TemporaryTopic : Topic, ITemporaryTopic, ITemporaryDestinationInternal
  {
    /// <summary>
    /// This is the session that created the topic. Delete() uses it without a null check, so it
    /// must be non-null.
    /// </summary>
    private Session session_ = null;

    private Boolean deleted_ = false;

    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TemporaryTopic),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    /// <summary>
    /// Constructor
    /// </summary>
    /// 
    /// <param name="connType"> connection type .
    /// </param>
    /// <param name="destAddr"> destination address .
    /// </param>
    /// <param name="session"> session .
    /// </param>
    /// 
    public TemporaryTopic(ConnectionType connType,
                          ISIDestinationAddress destAddr,
                          Session session) : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "TemporaryTopic");
      if (tc.DebugEnabled) Tr.Debug(tc, "TemporaryTopic " + destAddr);

      // The address's DestinationName is used as both the topic space (DestName) and the topic
      // name (DestDiscrim).
      DestName = destAddr.DestinationName;
      BusName = destAddr.BusName;
      DestDiscrim = destAddr.DestinationName;
      session_ = session;

      if (tc.EntryEnabled) Tr.Exit(tc, "TemporaryTopic");
    }

    /// <summary>
    /// Destroy this temporary Topic.
    /// </summary>
    public void Delete()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Delete");

      // The deleted_ flag makes Delete idempotent, so an explicit Delete followed by Dispose asks
      // the session to delete the destination only once.
      if (!deleted_)
      {
        session_.DeleteTemporaryDestination(this.ConsumerSIDestinationAddress);
        // The flag is set only after the session call returns. If that call throws, a later Delete
        // will try again.
        deleted_ = true;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "Delete");
    }

    /// <summary>
    /// Identify this Destination as a topic.
    /// </summary>
    public override DestinationType TypeId
    {
      get
      {
        return DestinationType.DESTINATION_TYPE_TOPIC;
      }
    }

    /// <summary>
    /// Releases the unmanaged resources used by this instance and optionally releases
    /// the managed resources.
    /// </summary>
    /// <param name="disposing">If true then release both managed and unmanaged resources.
    /// If false then <b>only</b> release unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // Deletion goes through the session, which is a managed object, so it is done only on the
      // disposing path and never from a finalizer.
      if (disposing)
      {
        Delete();
      }
      base.Dispose(disposing);
    }
  }
}
