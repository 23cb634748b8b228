using System;
using System.Threading;

using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{

    /// <summary>
    /// A monitor is attached to each connection to a broker to regularly
    /// determine that the the broker is still running.  Once every interval
    /// a ping message is sent to the broker, if the connection
    /// is idle.
    /// </summary>
    internal sealed class ConnectionMonitor
    {
        private static readonly TraceComponent tc
            = Tr.Register(
                typeof(ConnectionMonitor), 
                "XmsWmqi", 
                "IBM.XMS.NLS.CWSWIMessages");

        private ClientConnectionImpl connection;
        private RTTOutgoing outgoing;
        internal bool die;
        private const int PING_PRIORITY = 40;

        private int pingCnt;
        private long lastReceiveTime;
        private long pingClock;
        private BaseConfig baseConfig;

        public ConnectionMonitor(ClientConnectionImpl connection, RTTOutgoing outgoing, BaseConfig baseConfig)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ConnectionMonitor");
            }

            this.connection = connection;
            this.outgoing = outgoing;
            this.baseConfig = baseConfig;

            Reset();

            // Start the monitor Thread
            if (baseConfig.clientPingInterval > 0)
            {
                Thread monitor = new Thread(new ThreadStart(this.Run));
                monitor.Start();
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ConnectionMonitor");
            }
        }

        /// <summary>
        /// Attempts to stop the monitoring thread.  Note that there is no
        /// guarantee that it will do so immediately.
        /// </summary>
        public void Stop()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Stop");
            }

            lock (this)
            {
                die = true;
                Monitor.Pulse(this);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Stop");
            }
        }

        /// <summary>
        /// The monitoring thread: Sends a ping request, if the connection
        /// has been idle for a specify time interval.  Also tracks ping
        /// responses and guesses that the connection failed if too many
        /// ping responses have failed to be received.
        /// </summary>
        public void Run()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Run");
            }

            IWmqiPingRequest ping = WmqiMessageFactory.Instance.CreatePingRequest();
            ping.MessageDataTag = new byte[0];
            ping.QopQuery = false;
            ping.Priority = PING_PRIORITY;
            ping.NonStop = false;
            ping.Discriminator = "";

            long idleTime = 0;
            long start = 0;
            long end = 0;
            long nextPingTime = 0;

            // Both settings are in seconds and become milliseconds here, so a ping interval of 30
            // waits 30000 ms. The product is an int, so values above about 2147483 seconds
            // overflow it.
            int interval = baseConfig.clientPingInterval * 1000;
            int minWait = baseConfig.pingMinSleepTime * 1000;
            int timeoutInterval = baseConfig.pingTimeoutMultiple;

            while (!die)
            {
                // A non-positive interval would keep idleTime above it on every pass and ping
                // without pause, so the loop exits instead.
                if (interval <= 0)
                    break;

                try
                {
                    // readjust the clock
                    start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    // The next ping is timed from the start of this pass, so a slow send shortens
                    // the following sleep rather than stretching the cycle.
                    nextPingTime = start + interval;

                    if (connection.IsActive == false)
                    {
                        break;
                    }

                    pingClock = start;
                    // lastReceiveTime is moved forward only by Reset, so idleTime keeps growing
                    // until the broker sends something.
                    idleTime = start - lastReceiveTime;

                    // See how long we are going to block
                    if (idleTime > interval)
                    {
                        // If there have not been too many sequential failures,
                        // attempt to send another request
                        if (++pingCnt <= timeoutInterval)
                        {
                            outgoing.Send(ping);
                        }
                        else
                        {
                            // The loss is raised on the connection and the thread ends here, so a
                            // later Reset does not restart monitoring.
                            connection.SetException(new SIConnectionLostException());
                            break;
                        }
                    }

                    // Readjust the clock - the thread may have blocked on
                    // the send() call for a while
                    end = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    // This is the time left until nextPingTime, measured after the send. If the
                    // send ran past it, the value is negative.
                    idleTime = nextPingTime - end;
                    pingClock = end;

                    // The thread sleeps for the remainder of the interval, but
                    // never for less than the shortest acceptable sleep time
                    idleTime = Math.Max(idleTime, minWait);
                    if (idleTime > 0)
                    {
                        // Now sleep
                        XWait(idleTime);

                        // See if somebody yanked us out of our sleep, to request
                        // that we die
                        if (die)
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors from a single pass are only traced, and the loop carries on, so one
                    // failed send does not stop monitoring.
                    if (tc.EventEnabled)
                    {
                        Tr.Exception(tc, e);
                    }
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Run");
            }
        }

        /// <summary>
        /// Resets internal counters.  Should be called whenever a message
        /// is received from the broker.
        /// </summary>
        internal void Reset()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Reset");
            }

            pingCnt = 0;
            pingClock = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            lastReceiveTime = pingClock;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Reset");
            }
        }

        /// <summary>
        /// Wait routine similar to Thread.Sleep, except it can be
        /// interrupted via notification.
        /// </summary>
        /// <param name="ticks">Millisecs</param>
        private void XWait(long ticks)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "XWait", new object[]
                                          {
                                              ticks
                                          });
            }

            lock (this)
            {
                // die is read under the same lock that Stop sets it under. A Stop before this
                // point skips the wait, and a Stop during the wait wakes it through Pulse.
                if (!die)
                {
                    try
                    {
                        Monitor.Wait(this, TimeSpan.FromMilliseconds(ticks));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "XWait");
            }
        }
    }
}
