/*
 * Represents a queue destination on top of Destination and adds no state of its own. The QueueName
 * property reads and writes the inherited Name, with entry, exit and debug tracing around each
 * access. TypeId always reports DestinationType.Queue.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  internal class Queue : Destination, IQueue
  {
    public const string QUEUE_STEM = "queue";
    public const string QUEUE_PREFIX = "queue://";

    public Queue(ConnectionType connType) : base(connType)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor()");
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor()");
      }
    }

    /// <summary>
    /// Maps straight onto the inherited Name, so the queue name and the destination name are one
    /// value. The finally blocks write the exit trace even when Name throws.
    /// </summary>
    public string QueueName
    {
      get
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "QueueName.get()");
          string myname = Name;
          if (tc.DebugEnabled)
            Tr.Debug(tc, "QueueName.get(): name = " + myname);
          return myname;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "QueueName.get()");
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "QueueName.set()");
          if (tc.DebugEnabled)
            Tr.Debug(tc, "QueueName.set(): name = " + value);
          Name = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "QueueName.set()");
        }
      }
    }
    public override DestinationType TypeId
    {
      get
      {
        return DestinationType.Queue;
      }
    }

    /// <summary>
    /// An explicit interface implementation, so calling ToString through IQueue gives the same text
    /// as the Destination base class.
    /// </summary>
    string IQueue.ToString()
    {
      return base.ToString();
    }

    /// <summary>
    /// One trace component is shared by all Queue instances, and the entry and exit traces above
    /// are written only while tc.EntryEnabled is true.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(
      typeof(Queue),
      "XmsExternal",
      "IBM.XMS.NLS.CWSIAXMSMessages" );
  }
}
