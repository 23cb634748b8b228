using System;
using System.Threading;

namespace IBM.XMS.WMQ
{
    using IBM.XMS.Util;
    using IBM.XMS.Provider;

    /// <summary>
    /// Summary description for WmqThread.
    /// </summary>
	internal class WmqThread : IThreadRunnable
	{
		/// <summary>
		/// One private lock guards every read and write of threadField_, so Start, Join, Interrupt
		/// and the property accessors never see the field swapped halfway through by the Instance
		/// setter.
		/// </summary>
		private readonly Object threadStateLock_ = new Object();
		private Thread threadField_;
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqThread), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");
				
		//----------------------
		// Constructors
		//----------------------

		/// <summary>
		/// To be used when extending the Thread class as with java...not used at present
		/// </summary>
		public WmqThread()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
			// This thread runs the virtual Run, which is empty here, so the thread does nothing
			// unless a subclass overrides Run.
			threadField_ = new Thread(new ThreadStart(Run));
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
		}

		/// <summary>
		/// To be used when extending the Thread class as with java...not used at present
		/// </summary>
		/// <param name="Name">thread name</param>
		public WmqThread(String Name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Name)");
			threadField_ = new Thread(new ThreadStart(Run));
			// Goes through the Name setter, which names the thread only while its name is still
			// null; a second naming is ignored rather than throwing.
			this.Name = Name;
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Name)");
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Start">The Run method which needs to be executed</param>
		public WmqThread(ThreadStart Start)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ThreadStart)");
			threadField_ = new Thread(Start);
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ThreadStart)");
		}

		/// <summary>
		/// Constructor with Name
		/// </summary>
		/// <param name="Start">The Run method which needs to be executed</param>
		/// <param name="Name">thread name</param>
		public WmqThread(ThreadStart Start, String Name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ThreadStart, Name)");
			threadField_ = new Thread(Start);
			this.Name = Name;
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ThreadStart, Name)");
		}
      
		//----------------------
		// Public methods: 
		// Only what we need
		//----------------------

		/// <summary>
		///This is the method the thread executes
		/// </summary>
		public virtual void Run()
		{
		}

		/// <summary>
		/// Starts the Thread
		///
		/// Calls after the first one are ignored.
		/// </summary>
		public virtual void Start()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
			// can only be called once
			lock (this.threadStateLock_)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Start() : Current ThreadState = " + this.threadField_.ThreadState.ToString());

				// Start is done only from Unstarted; any other state, including a finished thread,
				// is logged and ignored, because Thread.Start on a started thread throws.
				if (this.threadField_.ThreadState == ThreadState.Unstarted)
				{
					threadField_.Start();
				    // The wait grows linearly: 100, 200, up to 1000 ms, so at most 10 sleeps and
				    // 5500 ms are spent while the lock is held.
				    int sleepCount = 0;
				    int maxSleeps = 10;
				    int millisPerSleep = 100;
					// the following is a work-around for the fact that IsAlive doesn't tell you about whether thread 
					// has been started or not...
					while (this.threadField_.ThreadState == ThreadState.Unstarted)
					{
						sleepCount++;
						Thread.Sleep(sleepCount * millisPerSleep);
						// The count is checked after the sleep, so the tenth sleep is always taken
						// before giving up, and the thread may still be Unstarted when Start
						// returns.
						if (sleepCount == maxSleeps) break;
					}
				    if(tc.DebugEnabled) Tr.Debug(tc, "Start() : Sleep count = " + sleepCount);
				} 
				else
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "Start() : Already issued Start() once before, ignoring current request.");
				}

				if (tc.DebugEnabled) Tr.Debug(tc, "Start() : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
		}

		/// <summary>
		/// Interrupts the Thread. Keeps the CurrentThread object (callee) hanging around in .NET world
		///
		/// Case #Constructor
		/// runnableMode == false
		/// No Lock
		/// c        c.interrupt
		/// IllegalMonitorStateException ignored
		/// c        r.interrupt
		/// interrupt on WmqThread.Thread.CurrentThread
		/// ignored
		/// interrupt on CurrentThread
		/// ignored
		///
		/// Case #Constructor(runnable)
		/// runnableMode == true
		/// Lock Held by c: mutex
		/// c        c.interrupt
		/// IllegalMonitorStateException
		/// c        r.interrupt
		/// blocked
		/// interrupt on WmqThread.Thread.CurrentThread
		/// ignored
		/// interrupt on CurrentThread
		/// blocked
		///
		/// Case #Constructor(runnable, name)
		/// runnableMode == true
		/// Lock Held by c: mutex
		/// c        c.interrupt
		/// IllegalMonitorStateException
		/// c        r.interrupt
		/// blocked
		/// interrupt on WmqThread.Thread.CurrentThread
		/// ignored
		/// interrupt on CurrentThread
		/// blocked
		/// </summary>
		public virtual void Interrupt()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Interrupt()");

			lock (this.threadStateLock_)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Interrupt() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				// Interrupt on a thread that is not blocked is recorded and is raised at the
				// thread's next wait, sleep or join.
				threadField_.Interrupt();
				if (tc.DebugEnabled) Tr.Debug(tc, "Interrupt() : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Interrupt()");
		}

		/// <summary>
		/// Returns a reference to the System.Threading.Thread object
		/// 
		/// Get and set to expose the System.Threading.Thread object when necessary
		/// </summary>
		public Thread Instance
		{
            
			// Entry and exit are traced before the field is read, so the trace shows nothing of
			// the value returned.
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Instance.get()");
				if (tc.EntryEnabled) Tr.Exit(tc, "Instance.get()");
				Thread retVal;
				lock (this.threadStateLock_)
				{
					retVal = this.threadField_;
				}
				return retVal;
			}
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Instance.set()");
				lock (this.threadStateLock_)
				{
					// Replacing the thread object does not touch the old one; it keeps running and
					// later calls act only on the new one.
					this.threadField_  = value;
				}
				if (tc.EntryEnabled) Tr.Exit(tc, "Instance.set()");
			}
		}

		/// <summary>
		/// Returns the threads name
		/// </summary>
		public String Name
		{
			get
			{
				String retVal;
				lock (this.threadStateLock_)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "Name.get() = " + this.threadField_.Name);
					retVal = this.threadField_.Name;
				}
				return retVal;
			}
			set
			{
				lock (this.threadStateLock_)
				{
					// It is an exception to attempt to change the Name property of a thread when a value has been
					// assigned to it with a previous set operation or when the thread is named through a constructor.
					if (this.threadField_.Name == null) 
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "Name.set() new name = " + value);
						this.threadField_.Name = value;
					}
					else
					{
						if(tc.DebugEnabled) Tr.Debug(tc, "Name.set() Non-null name exists. Ignoring set request. New value requested = " + value);
					}
				}
			}
		}

		/// <summary>
		/// Returns the threads priority
		/// </summary>
		public System.Threading.ThreadPriority Priority
		{
			get
			{
				System.Threading.ThreadPriority retVal;
				lock (this.threadStateLock_)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "Priority.get() returns " + this.threadField_.Priority);
					retVal = this.threadField_.Priority;
				}
				return retVal;
			}
			set
			{
				lock (this.threadStateLock_)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "Priority.set() new value " + value);
					this.threadField_.Priority = value;
				}
			}
		}

		/// <summary>
		/// Test if this thread is still alive (in .NET world)
		///
		/// Case #Constructor
		/// never started
		/// <== !isAlive
		/// started
		/// <== isAlive
		/// died
		/// <== !isAlive
		///
		/// Case #Constructor(runnable)
		/// never started
		/// <== !isAlive
		/// started, but tid is null
		/// <== isAlive (via explicit C# mapping using thread.started)
		/// has tid
		/// <== isAlive
		/// died
		/// <== !isAlive
		///
		/// Case #Constructor(runnable, name)
		/// never started
		/// <== !isAlive
		/// started, but tid is null
		/// <== isAlive (via explicit C# mapping using thread.started)
		/// has tid
		/// <== isAlive
		/// died
		/// <== !isAlive
		/// </summary>
		public bool IsAlive
		{
			get
			{
				bool retVal;
				lock (this.threadStateLock_)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "IsAlive.get() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
					// If the thread is running then its ThreadState return by is alive
					// will be stopping or running data point #1
					if (tc.DebugEnabled) Tr.Debug(tc, "IsAlive.get() returns " + this.threadField_.IsAlive);
					// IsAlive is false both before Start and after the thread ends, so it cannot
					// tell an unstarted thread from a finished one.
					retVal = this.threadField_.IsAlive;
				}
				return retVal;
			}
            
		}

		/// <summary>
		/// Gets/sets true/false if this is a background thread
		/// </summary>
		public bool IsBackground
		{
			get
			{
				bool retVal;
				lock (this.threadStateLock_)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "IsBackground.get() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
					if (tc.DebugEnabled) Tr.Debug(tc, "IsBackground.get() returns " + this.threadField_.IsBackground);
					retVal = this.threadField_.IsBackground;
				}
				return retVal;
			}
			set
			{
				lock (this.threadStateLock_)
				{
					if(tc.DebugEnabled) Tr.Debug(tc, "IsBackground.set() new value = " + value);
					// Background threads do not keep the process alive, so a worker left in the
					// foreground holds up process exit until it ends.
					this.threadField_.IsBackground = value;
					if (tc.DebugEnabled) Tr.Debug(tc, "IsBackground.set() : New ThreadState = " + this.threadField_.ThreadState.ToString());
				}
			}
		}

		/// <summary>
		/// Another thread will be put on hold until this thread finishes or is terminated
		///
		/// Case #Constructor
		/// never started
		/// <== IllegalThreadStateException
		/// currentThread is joiner
		/// <== No action
		///
		/// Case #Constructor(runnable)
		/// has tid
		/// <== asyncthread_wait, IllegalThreadStateException
		/// never started
		/// <== join() enters indefinite wait(), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join() enters indefinite wait(), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		///
		/// Case #Constructor(runnable, name)
		/// never started
		/// <== join() enters indefinite wait(), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join() enters indefinite wait(), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		/// </summary>
		public void Join()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Join()");
			// The wait happens outside the lock, so other members of this wrapper stay usable while
			// the joined thread runs; a Join from the wrapped thread itself would never return.
			Thread joinTarget;
			lock (this.threadStateLock_)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Join() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				joinTarget = this.threadField_;
			}
			joinTarget.Join();
			if (tc.DebugEnabled) Tr.Debug(tc, "Join() : New ThreadState = " + joinTarget.ThreadState.ToString());
			if (tc.EntryEnabled) Tr.Exit(tc, "Join()");
		}

		/// <summary>
		/// Another thread will be put on hold until this thread (callee) finishes or is terminated or 'milliSeconds' have elapsed
		///
		/// Case #Constructor
		/// never started
		/// <== IllegalThreadStateException
		/// currentThread is joiner
		/// <== No action
		///
		/// Case #Constructor(runnable)
		/// has tid
		/// <== wait milliseconds
		///    InterruptedException if thread is interrupted due to interrupt
		///    allowed to pass by if timeout expires
		/// IllegalThreadStateException
		/// never started
		/// <== join(millis) enters wait(millis), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join(millis) enters wait(millis), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		///
		/// Case #Constructor(runnable, name)
		/// never started
		/// <== join(millis) enters wait(millis), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join(millis) enters wait(millis), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		/// </summary>
		/// <param name="MiliSeconds">Millisecs to wait</param>
		public void Join(Int64 MiliSeconds)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Join(millis)");
			lock (this.threadStateLock_)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis) : Millis = " + MiliSeconds);
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis) : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				// One millisecond is 10000 ticks of 100 ns, so 250 ms becomes 2500000 ticks; a
				// negative product fails in Thread.Join.
				threadField_.Join(new System.TimeSpan(MiliSeconds * 10000L));
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis) : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Join(millis)");
		}

		/// <summary>
		/// Another thread will be put on hold until this thread (callee) finishes or is terminated or 'milliSeconds + nanoSeconds'  have elapsed
		///
		/// Case #Constructor
		/// never started
		/// <== IllegalThreadStateException
		/// currentThread is not joiner
		/// <== No action
		///
		/// Case #Constructor(runnable)
		/// has tid
		/// <== wait milliseconds + nanoseconds
		///    InterruptedException if thread is interrupted due to interrupt
		///    allowed to pass by if timeout expires
		/// IllegalThreadStateException
		/// never started
		/// <== join(millis, nanos) enters wait(millis, nanos), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join(millis, nanos) enters wait(millis, nanos), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		///
		/// Case #Constructor(runnable, name)
		/// never started
		/// <== join(millis, nanos) enters wait(millis, nanos), interrupt results in InterruptedException
		/// started, but tid is not null
		/// <== join(millis, nanos) enters wait(millis, nanos), interrupt results in InterruptedException
		/// died
		/// <== allowd to pass by (no wait) - No exception
		/// </summary>
		/// <param name="MiliSeconds">MiliSeconds to wait</param>
		/// <param name="NanoSeconds">NanoSeconds to wait</param>
		public void Join(Int64 MiliSeconds, Int32 NanoSeconds)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Join(millis, nanos)");
			lock (this.threadStateLock_)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis, nanos) : Millis = " + MiliSeconds + ". Nanos = " + NanoSeconds);
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis, nanos) : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				// Nanoseconds are cut to whole 100 ns ticks by integer division, so 5 ms and 150
				// ns gives 50000 + 1 = 50001 ticks and anything under 100 ns is lost.
				threadField_.Join(new System.TimeSpan((MiliSeconds * 10000L) + (NanoSeconds / 100)));
				if (tc.DebugEnabled) Tr.Debug(tc, "Join(millis, nanos) : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Join(millis, nanos)");
		} // void join(long millis, int nanos);

		/// <summary>
		/// Resumes (unpauses) a thread
		/// </summary>
		public void Resume()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Resume()");
			lock (this.threadStateLock_)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Resume() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				// Resume, Abort and Suspend act straight on the framework thread while the lock is
				// held, and any exception they throw reaches the caller.
				threadField_.Resume();
				if (tc.DebugEnabled) Tr.Debug(tc, "Resume() : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Resume()");
		}

		/// <summary>
		/// Gives a thread a chance to terminate early (kind of hits it on the head)
		/// </summary>
		public void Abort()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Abort()");
			lock (this.threadStateLock_)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Abort() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				threadField_.Abort();
				if (tc.DebugEnabled) Tr.Debug(tc, "Abort() : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Abort()");
		}

		/// <summary>
		/// Additional comments to the thread CTL abort signal
		/// </summary>
		/// <param name="stateInfo">Subsequent state info</param>
		public void Abort(Object stateInfo)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Abort(stateInfo)");
			lock (this.threadStateLock_)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Abort(stateInfo) : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				threadField_.Abort(stateInfo);
				if (tc.DebugEnabled) Tr.Debug(tc, "Abort(stateInfo) : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Abort(stateInfo)");
		}

		/// <summary>
		/// Suspends a thread (pauses it for a bit)
		/// </summary>
		public void Suspend()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Suspend()");
			lock (this.threadStateLock_)
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Suspend() : Current ThreadState = " + this.threadField_.ThreadState.ToString());
				threadField_.Suspend();
				if (tc.DebugEnabled) Tr.Debug(tc, "Suspend() : New ThreadState = " + this.threadField_.ThreadState.ToString());
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Suspend()");
		}

		/// <summary>
		/// A C# equivalent of toString() and is used for trace purpose only
		/// 
		/// Constructor(runnable) and Constructor(runnable, name)
		/// have an extra paren
		/// </summary>
		/// <returns>structured string about the thread</returns>
		public override String ToString()
		{
			String retVal;
			lock (this.threadStateLock_)
			{
				// Name and Priority each take the same lock again; this works only because a
				// monitor can be re-entered by the thread that holds it.
				retVal = "Thread[" + Name + "," + this.Priority.ToString() + ",]";
			}
			return retVal;
		}// string ToString();

		/// <summary>
		/// Returns a reference to the current thread
		/// </summary>
		/// <returns></returns>
		public WmqThread Current()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Current()");
			// Each call wraps the calling thread in a new object; the constructor first makes an
			// unused unstarted thread, which the Instance setter then replaces.
			WmqThread retVal = new WmqThread
			{
				Instance = Thread.CurrentThread
			};
			if (tc.EntryEnabled) Tr.Exit(tc, "Current()");
			return retVal;
		}// Thread Current();
	} //End of class Thread
}/* namespace */
