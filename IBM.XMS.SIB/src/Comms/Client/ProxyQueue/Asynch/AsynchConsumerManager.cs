using System;
using System.Threading;

using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Asynch
{
  /// <summary>
  /// This class manages the packaging of a consumer message delivery
  /// as a unit of work on the ThreadPool's work queue.
  /// </summary>
  internal sealed class AsynchConsumerManager
  {
    // Singleton instance of the class
    private static AsynchConsumerManager instance_ = null;

    // Trace handle
    private static readonly TraceComponent tc;

    // WaitCallback delegate instance, created once and reused
    private WaitCallback queueWorkerFunc_;

    // The static constructor
    static AsynchConsumerManager()
    {
      tc = Tr.Register( typeof( AsynchConsumerManager ),
                        "XmsSibComms", "IBM.XMS.NLS.CWSICMessages" );
      instance_ = null;
      // The static constructor creates the single instance, so the CLR's type initialisation makes
      // creation thread-safe without locking.
      instance_ = new AsynchConsumerManager();
    } // Static constructor

    // Accessor to the singleton
    public static AsynchConsumerManager Instance
    {
      get{ return instance_; }
    }

    // Constructor
    private AsynchConsumerManager()
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "AsynchConsumerManager()" );
      // One delegate is built here and reused by every Dispatch, which avoids an allocation per
      // message batch.
      queueWorkerFunc_ = new WaitCallback( QueueWorkerFunc );
      if( tc.EntryEnabled ) Tr.Exit( tc, "AsynchConsumerManager()" );
    } // End AsynchConsumerManager constructor

    // Package message delivery as a unit of work on the ThreadPool
    // work queue.
    public void Dispatch( IAsynchConsumerProxyQueue queue )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "Dispatch()" );
      // Delivery runs on a pool thread, so DeliverMessages may run at the same time as receive
      // processing and as other dispatches.
      ThreadPool.QueueUserWorkItem( queueWorkerFunc_, 
                                    queue );
      if( tc.EntryEnabled ) Tr.Exit( tc, "Dispatch()" );
    } // End Dispatch

    // The thread worker function.
    private void QueueWorkerFunc( Object state )
    {
      if( tc.EntryEnabled ) Tr.Entry( tc, "QueueWorkerFunc" );

      IAsynchConsumerProxyQueue queue = (IAsynchConsumerProxyQueue)state;
      // An exception thrown here goes unhandled on a ThreadPool thread, which ends the process
      // under .NET Framework 2.0 and later.
      queue.DeliverMessages();

      if( tc.EntryEnabled ) Tr.Exit( tc, "QueueWorkerFunc" );
    } // End QueueWorkerFunc
  } // End class AsynchConsumerManager
}
