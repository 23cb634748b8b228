/*
 * Message consumer bound to a queue. All consuming behaviour comes from MsgConsumer, and the
 * constructor only traces its arguments after the base class has been built. The Queue property
 * first calls CheckClosed, then casts the inherited Destination to IQueue.
 */
using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  internal class QueueReceiver : MsgConsumer, IQueueReceiver
  {
    internal QueueReceiver(ISICoreConnection coreConnection,
                          Session session,
                          ConsumerProperties props)
    : base(coreConnection, session, props)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ctor(): coreConnection = " + coreConnection);
        // props is read here only when debug tracing is on. The base constructor has already
        // received props before this runs.
        Tr.Debug(tc, "ctor(): dest = " + props.Destination);
        Tr.Debug(tc, "ctor(): selector = " + props.Selector);
        Tr.Debug(tc, "ctor(): session = " + session);
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");
    }

    public IQueue Queue
    {
      get
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Queue.get()");
          // Runs before Destination is read, so any closed-state check fails before the cast.
          CheckClosed();
          // Throws InvalidCastException if the consumer's destination does not implement IQueue.
          IQueue retVal = (IQueue) Destination;
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Queue.get(): Returns queue: " + retVal);

          return retVal;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Queue.get()");
        }
      }
    }

    private static readonly TraceComponent tc = Tr.Register(
      typeof(QueueReceiver),
      "XmsExternal",
      "IBM.XMS.NLS.CWSIAXMSMessages" );
  }
}
