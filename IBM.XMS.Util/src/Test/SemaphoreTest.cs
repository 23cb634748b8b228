using System;
using System.Threading;

using NUnit.Framework;

namespace IBM.XMS.Util.Test
{
  [TestFixture]
  public class SemaphoreTest
  {
    private Semaphore mutex;
    private Semaphore semaphore;
    private int global;
    private string thread1Error;
    private string thread2Error;

    public SemaphoreTest()
    {
    }

    [SetUp]
    public void SetUp()
    {
      // Initiate to 1 permit ie released.
      mutex = new Semaphore();
      mutex.Release();
      // Rebuilt before each test so permits left over from an earlier test cannot carry into this
      // one.
      semaphore = new Semaphore(10);
    }

    [TearDown]
    public void TearDown()
    {
    }

    [Test]
    public void TestMutex()
    {
      thread1Error = null;
      thread2Error = null;

      // Start both threads at the same time
      Thread mutexThread1 = new Thread(new ThreadStart(this.MutexThread1));
      mutexThread1.Start();
      Thread mutexThread2 = new Thread(new ThreadStart(this.MutexThread2));
      mutexThread2.Start();

      // Now wait for them to finish before continuing as otherwise they could
      // still be running during the next test.
      mutexThread1.Join();
      mutexThread2.Join();

      if (thread1Error != null)
        Assert.Fail(thread1Error);
      if (thread2Error != null)
        Assert.Fail(thread2Error);

      // Check that Interrupting works
      global = 50; // Reset
      thread1Error = null;

      // Start the thread
      mutexThread1 = new Thread(new ThreadStart(this.MutexThreadBlock));
      mutexThread1.Start();
      // Sleep for a while to allow the thread to get blocked on WaitOn()
      // Don't rely on thread blocking for tests
      Thread.Sleep(1000);
      // Check that the thread is still alive (Ie that the wait didn't
      // complete).
      Assert.IsTrue(mutexThread1.IsAlive, "Thread should be blocked");
      // Check that the global has not been changed
      Assert.AreEqual(50, global);

      // Interrupt the thread, and wait for it to complete
      mutexThread1.Interrupt();
      mutexThread1.Join();

      // Check the thread did exit because of the interrupt
      if (thread1Error != null)
        Assert.Fail(thread1Error);
    }

    [Test]
    public void TestSemaphore()
    {
      thread1Error = null;
      thread2Error = null;

      // Start both threads at the same time
      Thread semThread1 = new Thread(new ThreadStart(this.SemThread1));
      semThread1.Start();
      Thread semThread2 = new Thread(new ThreadStart(this.SemThread2));
      semThread2.Start();

      // Now wait for them to finish before continuing as otherwise they could
      // still be running during the next test.
      semThread1.Join();
      semThread2.Join();

      if (thread1Error != null)
        Assert.Fail(thread1Error);
      if (thread2Error != null)
        Assert.Fail(thread2Error);

      // Check that Waiting interrupted works
      global = 50; // Reset
      thread1Error = null;

      // Start the thread
      semThread1 = new Thread(new ThreadStart(this.SemThreadBlock));
      semThread1.Start();
      // Sleep for a while to allow the thread to get blocked on WaitOn()
      // Don't rely on thread blocking for tests
      Thread.Sleep(1000);
      // Check that the thread is still alive (Ie that the wait didn't
      // complete).
      Assert.IsTrue(semThread1.IsAlive, "Thread should be blocked");
      // Check that the global has not been changed
      Assert.AreEqual(50, global);

      // Interrupt the thread, and wait for it to complete
      semThread1.Interrupt();
      // and wait for it to complete
      semThread1.Join();

      // Check the thread did exit because of the interrupt
      if (thread1Error != null)
        Assert.Fail(thread1Error);
    }

    internal void MutexThread1()
    {
      int count = 0;
      int maxSize = 1000;
      for (int i=0; i<maxSize*2; i=i+2)
      {
        mutex.WaitOn();
        // An odd global means the other thread wrote last, so count measures how often the two
        // threads alternate. Over 1000 turns more than 500 switches is expected.
        if ((global % 2)==1)
          count++;
        global = i;
        mutex.Release();
        // Sleeping outside the lock lets the other thread get the mutex between turns.
        Thread.Sleep(1);
      }
      if (count <= maxSize/2)
      {
        thread1Error = "Count should be closer to " + maxSize +
                   " for a fair mutex: got count = " + count;
      }
    }

    internal void MutexThread2()
    {
      int count = 0;
      int maxSize = 1000;
      for (int i=1; i<maxSize*2+1; i=i+2)
      {
        mutex.WaitOn();
        if ((global % 2)==0)
          count++;
        global = i;
        mutex.Release();
        Thread.Sleep(1);
      }
      if (count <= maxSize/2)
      {
        thread2Error = "Count should be closer to " + maxSize +
                       " for a fair mutex: got count = " + count;
      }
    }

    private void MutexThreadBlock()
    {
      try
      {
        // Nobody is releasing the mutex - this thread should never
        // acquire it.
        mutex.WaitOn();
        mutex.WaitOn();

        // Increment the global.
        global++;
        Console.WriteLine("Error::");
        // Should never get here - the thread is blocked in this thread as
        // there are no releasers of the semaphore
        this.thread1Error = "Should never have got here: Mutex not working?";
      }
      catch (ThreadInterruptedException)
      {
        // Do nothing, this is what we expected.  Don't forget to
        // release the mutex that didn't get acquired here
        mutex.Release();
      }
    }

    private void SemThread1()
    {
      int count = 0;
      // Use 1000 as the maximum number of items to try
      int maxSize = 1000;
      for (int i=0; i<maxSize*2; i=i+2)
      {
        // Try to acquire 5 permits at a time.
        for (int j = 0; j < 5; j++)
        {
          // With 10 permits, two threads each taking 5 can both hold at once, so these writes to
          // global are not kept apart by the semaphore.
          semaphore.WaitOn();
          // Wait a bit to guarantee a thread switch.
          Thread.Sleep(1);
        }

        // Do some work.
        if ((global % 2)==1)
          count++;
        global = i;

        // Release 5 permits.
        for (int j = 0; j < 5; j++)
        {
          semaphore.Release();
        }
        // Guarantee a thread switch.
        Thread.Sleep(1);
      }
      // We wouldn't really expect it to be much more than half maxSize, but
      // be a bit miserly so we're sure it's not affected when we run tests on
      // heavily loaded machines:
      if (count <= maxSize/2)
      {
        this.thread1Error = "Count should be closer to " + maxSize +
                   " for a fair mutex: got count = " + count;
      }
    }

    private void SemThread2()
    {
      int count = 0;
      // Use 1000 as the maximum number of items to try
      int maxSize = 1000;
      for (int i=1; i<maxSize*2+1; i=i+2)
      {
        // Try to acquire 5 permits at a time.
        for (int j = 0; j < 5; j++)
        {
          semaphore.WaitOn();
          // Wait a bit to guarantee a thread switch.
          Thread.Sleep(1);
        }

        // Do some work.
        if ((global % 2)==0)
          count++;
        global = i;

        // Release 5 permits. 
        for (int j = 0; j < 5; j++)
        {
          semaphore.Release();
        }
        // Guarantee a thread switch.
        Thread.Sleep(1);
      }
      // We wouldn't really expect it to be much more than half maxSize, but
      // be a bit miserly so we're sure it's not affected when we run tests on
      // heavily loaded machines:
      if (count <= maxSize/2)
      {
        this.thread2Error = "Count should be closer to " + maxSize +
                       " for a fair mutex: got count = " + count;
      }
    }

    private void SemThreadBlock()
    {
      try
      {
        // Nobody is releasing the semaphore - this thread should never
        // acquire it.
        for (int i=0; i<11; i++)
        {
          // The loop takes all 10 permits and then blocks on the eleventh call.
          semaphore.WaitOn();
        }

        // Increment the global.
        global++;
        // Should never get here - the thread is blocked in this thread as
        // there are no releasers of the semaphore
        this.thread1Error = "Should never have got here: Semaphore not working?";
      }
      catch (ThreadInterruptedException)
      {
        // Do nothing, this is what we expected. Don't forget to
        // release the semaphore that didn't get acquired here
        semaphore.Release(10);
      }
    }
  }
}
