using System;
using System.Threading;
using System.Security;
using IBM.XMS.Util;

namespace IBM.XMS.Util {
// simulates parts of java.lang.Thread
	public class XmsThread: IThreadRunnable 	{
		private		Thread		threadField_;
		private	readonly object threadStateLock_ = new object(); //Thread Monitor
		/// <summary>
		/// Created already signalled, so the first Suspend call returns at once unless another call
		/// has consumed the signal.
		/// </summary>
		private	AutoResetEvent 	suspendMe	=	new AutoResetEvent(true);

		private static readonly TraceComponent tc = Tr.Register(typeof(XmsThread), "WMQClient" ,"IBM.XMS.NLS.CWSMQMessages");

		
		//CTORS
		public XmsThread()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "ctor()");
			}
			// Without a ThreadStart the thread runs the virtual Run, so subclasses must override
			// Run to do any work.
			threadField_ = new Thread(new ThreadStart(this.Run));
			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "ctor()");		
			}
				
		}
		
		public XmsThread(string Name)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "ctor(Name)");
			}
			threadField_ = new Thread(new ThreadStart(this.Run));
			// The setter only assigns a name while none is set. Setting it here means later Name
			// assignments are ignored.
			this.Name = Name;
			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "ctor(Name)");		
			}
		}	
		
		public XmsThread(ThreadStart Start)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "ctor(ThreadStart)");
			}
			threadField_ = new Thread(Start);
			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "ctor(ThreadStart)");		
			}
		}

		public XmsThread(ThreadStart Start, string Name)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "ctor(ThreadStart, Name)");
			}
			threadField_ = new Thread(Start);
			this.Name = Name;
			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "ctor(ThreadStart, Name)");		
			}
		}
		
		public virtual void Run()
		{
			// must be overridden
		}

		
		public virtual void Start()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Start()");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Start() : Current ThreadState = " + threadField_.ThreadState);
				}

				// A second Start is ignored instead of throwing, as Thread.Start would on a thread
				// already started.
				if ((threadField_.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
				{
					threadField_.Start();

					// Required because we need to ensure that the thread
					// has truly started, before this call returns.
					int start_count = 0;
					int max_loops = 10;
					int sleep_unit = 100;
					// Sleeps grow by 100 ms each pass: 100, 200, ..., 1000. After 10 passes, about
					// 5.5 s in all, it gives up even if the thread has not left Unstarted.
					while (threadField_.ThreadState == System.Threading.ThreadState.Unstarted )
					{
						start_count++;
						Thread.Sleep (start_count * sleep_unit);
						if ((start_count == max_loops))
						{
							break;
						}
					}
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Start() : Sleep count = " + start_count);
					}
				}
				else
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Start() : Already issued Start() once before, ignoring current request.");
					}
				}

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Start() : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Start()");		
			}
		}


		public virtual void Interrupt()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Interrupt()");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Interrupt() : Current ThreadState = " + threadField_.ThreadState);
				}

				threadField_.Interrupt();

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Interrupt() : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Interrupt()");		
			}
		}	
		
		//property to get/set threadField_
		public Thread Instance
		{
			get
			{			
				if (tc.EntryEnabled) 
				{
					Tr.Entry(tc, "Instance.get()");
				}
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "Instance.get()");
				}
				lock (threadStateLock_)
				{
					// The lock makes readers see a replacement thread assigned by the setter.
					return threadField_;
				}
			}
			set
			{
				if (tc.EntryEnabled)
				{
					Tr.Entry(tc, "Instance.set()");
				}
				lock (threadStateLock_)
				{
					threadField_ = value;
				}
				if (tc.EntryEnabled)
				{
					Tr.Exit (tc, "Instance.set()");
				}
			}
		}

		public string Name
		{
			get
			{
				string retVal;
				// There can be only one thread in this method at any given time. 
				// Any other thread trying to access getName() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{	
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Name.get() = " + threadField_.Name);
					}
					retVal = threadField_.Name;
				}
				return retVal;
			}
			set
			{
				// There can be only one thread in this method at any given time.
				// Any other thread trying to access setName() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{
					// Thread.Name can be assigned only once, so a second assignment is skipped and
					// logged rather than allowed to throw.
					if (threadField_.Name == null)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "Name.set() new name = " + value);
						}
						threadField_.Name = value;
					}
					else
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug (tc, "Name.set() Non-null name exists. Ignoring set request. New value requested = " + value);
						}
					}
				}
			}
		}

		public ThreadPriority Priority
		{
			get
			{
				ThreadPriority r;
				// There can be only one thread in this method at any given time. 
				// Any other thread trying to access getPriority() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{	
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Priority.get() returns " + threadField_.Priority);
					}
					r = threadField_.Priority;
				}
				return r;
			}
			set
			{
				// There can be only one thread in this method at any given time.
				// Any other thread trying to access setPriority() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{			
					if (tc.DebugEnabled)
					{
						Tr.Debug (tc, "Priority.set() new value " + value);
					}
					threadField_.Priority = value;
				}
			}
		}	

		public bool IsAlive
		{
			get
			{
				bool r;
				// There can be only one thread in this method at any given time. 
				// Any other thread trying to access IsAlive() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{			
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "IsAlive.get() : Current ThreadState = " + threadField_.ThreadState);
					}
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "IsAlive.get() returns " + threadField_.IsAlive);
					}
					r = threadField_.IsAlive;
				}
				return r;
			}
		}
		
		public bool IsBackground
		{
			get
			{
				bool r;

				// There can be only one thread in this method at any given time. 
				// Any other thread trying to access IsBackground() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{			
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "IsBackground.get() : Current ThreadState = " + threadField_.ThreadState);
					}
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "IsBackground.get() returns " + threadField_.IsBackground);
					}
					r = threadField_.IsBackground;
				}
				return r;
			}
			set
			{
				// There can be only one thread in this method at any given time. 
				// Any other thread trying to access setIsBackground() will remain in BLOCKED state 
				// till the time first thread releases the monitor. Once it accquires monitor
				// it can execute its body of code in a synchronized way.
				lock (threadStateLock_)
				{			
					if (tc.DebugEnabled)
					{
						Tr.Debug (tc, "IsBackground.set() new value = " + value);
					}
					threadField_.IsBackground = value;
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "IsBackground.set() : New ThreadState = " + threadField_.ThreadState);
					}
				}
			}		
		}

		public void Join()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Join()");
			}

			// The lock is released before Join blocks, so other member calls on this wrapper
			// can proceed while the thread runs.
			Thread joinTarget;
			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join() : Current ThreadState = " + threadField_.ThreadState);
				}
				joinTarget = threadField_;
			}

			joinTarget.Join();

			lock (threadStateLock_)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join() : New ThreadState = " + threadField_.ThreadState);
				}
			}


			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Join()");		
			}
		}	

		/// Waits at most millis milliseconds for this thread to die.
		public void Join(long MiliSeconds)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Join(millis)");
			}


			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis) : Millis = " + MiliSeconds);
				}
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis) : Current ThreadState = " + threadField_.ThreadState);
				}
		
				// The millisecond value is converted to ticks: 1 ms is 10,000 ticks, so 250 ms
				// becomes 2,500,000 ticks.
				threadField_.Join(new TimeSpan(MiliSeconds * TimeSpan.TicksPerMillisecond));

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis) : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Join(millis)");		
			}
		}
			

		/// <summary>
		/// Waits at most millis milliseconds plus nanos nanoseconds for this thread to die.
		/// </summary>
		public void Join(long MiliSeconds, int NanoSeconds)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Join(millis, nanos)");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis, nanos) : Millis = " + MiliSeconds + ". Nanos = " + NanoSeconds);
				}
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis, nanos) : Current ThreadState = " + threadField_.ThreadState);
				}
			
				// One tick is 100 ns, so nanoseconds are divided by 100 and any remainder under
				// 100 ns is dropped. For example, 5 ms and 250 ns gives 50,002 ticks.
				threadField_.Join(new TimeSpan(MiliSeconds * TimeSpan.TicksPerMillisecond + NanoSeconds / 100)); 

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Join(millis, nanos) : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Join(millis, nanos)");		
			}
		}
				

		// Resumes a suspended thread.
		public void Resume()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Resume()");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Resume() : Current ThreadState = " + threadField_.ThreadState);
				}

				// Does not act on the wrapped thread directly. It only releases one waiter in
				// Suspend.
				suspendMe.Set();		// signal the other thread

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Resume() : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Resume()");		
			}
		}


		// Terminates this thread.	
		public void Abort()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Abort()");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Abort() : Current ThreadState = " + threadField_.ThreadState);
				}

				threadField_.Abort();

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Abort() : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Abort()");		
			}
		}

		
		public void Abort(object stateInfo)
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Abort(stateInfo)");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Abort(stateInfo) : Current ThreadState = " + threadField_.ThreadState);
				}

				threadField_.Abort(stateInfo);

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Abort(stateInfo) : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Abort(stateInfo)");		
			}
		}


		// Suspends this thread
		public void Suspend()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Suspend()");
			}

			lock (threadStateLock_)
			{		
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Suspend() : Current ThreadState = " + threadField_.ThreadState);
				}
			}

			// Only the thread that calls Suspend is blocked, not the wrapped thread. The wait is
			// done outside the lock so that Resume can take the lock and signal.
			suspendMe.WaitOne();	// waits for someone else to call resume

			lock (threadStateLock_)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Suspend() : New ThreadState = " + threadField_.ThreadState);
				}
			}

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Suspend()");		
			}
		}
		
		
		public override string ToString()
		{
			string r;
			
			// There can be only one thread in this method at any given time.
			// Any other thread trying to access ToString() will remain in BLOCKED state 
			// till the time first thread releases the monitor. Once it accquires monitor
			// it can execute its body of code in a synchronized way.
			lock (threadStateLock_)
			{			
				// Name and Priority take the same lock again. This works because Monitor locks are
				// re-entrant.
				r = "Thread[" + Name + "," + Priority + ",]";
			}
			return r;
		}

		public XmsThread Current()
		{
			if ( tc.EntryEnabled ) {
				Tr.Entry (tc, "Current()");
			}

			XmsThread retVal = new XmsThread();
			// Wraps the calling thread in place of the new unstarted thread created by the default
			// constructor.
			retVal.Instance = Thread.CurrentThread;

			if ( tc.EntryEnabled ) {
				Tr.Exit (tc, "Current()");		
			}

			return retVal;
		}
	}
}
