/*
 * Base for HTTP channels that carry traffic over two underlying channels, one for sending and one
 * for receiving. The Begin/End queueing comes from AbstractChannel, and subclasses still supply
 * Send and Receive. Subclasses get CRLF line reading a byte at a time, raw writes that loop until
 * a whole buffer is out, and clipping of a content length to the bytes a buffer holds. An optional
 * watcher set through RegisterWatcher may adjust or digest each request and response and can stop
 * transmission; with no watcher those hooks do nothing and transmission continues. Dispose
 * releases both underlying channels once.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
  internal abstract class AbstractHttpChannel : AbstractChannel
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(AbstractHttpChannel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
    protected static readonly System.Text.Encoding encoding = System.Text.Encoding.UTF8;
    /// <summary>
    /// Line terminator for HTTP text; CR and LF below are the byte values ReadLine matches.
    /// </summary>
    protected const string EOL = "\r\n";
    private const int CR = 0x0d; 
    private const int LF = 0x0a;
    protected const int MAXRETRIES = 5;
    protected const int TIMEOUT = 3000;
    protected IChannel sendChannel;
    protected IChannel receiveChannel;
    /// <summary>
    /// Volatile so a watcher registered on one thread is seen by threads running the hooks.
    /// </summary>
    protected volatile HttpWatcher watcher = null;
    /// <summary>
    /// Allocated on first use by GetResponseBuffer and then reused for every line read on its
    /// channel.
    /// </summary>
    private byte[] sendResponseBuffer = null;
    private byte[] receiveResponseBuffer = null;
    internal int retryInterval = 1500;

    protected AbstractHttpChannel(IChannel schannel, IChannel rchannel)
    {
      this.sendChannel = schannel;
      this.receiveChannel = rchannel;
    }

    /// <summary>
    /// Clips count to the bytes left after offset; for a 10-byte buffer with offset 4 and count 8
    /// it returns 6.
    /// </summary>
    protected int CalculateContentLength(byte[] buffer, int offset, int count)
    {
      return Math.Min(buffer.Length - offset, count);
    }

    public override void Dispose()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose");
      // Interlocked.Increment lets only the first caller dispose the channels, even when calls
      // race; the nonzero disposed_ also makes ThrowIfDisposed reject later Begin and End calls.
      if (Interlocked.Increment(ref disposed_) != 1)  // not the first time this method ran
        return;
      if (tc.DebugEnabled) Tr.Debug(tc, "Client-side channel is disposing.");
      sendChannel.Dispose();
      receiveChannel.Dispose();
      if (tc.EntryEnabled) Tr.Exit(tc, "Dispose");
    }

    /// GetResponseBuffer returns the appropriate response buffer based on
    /// which channel we're working with.
    private byte[] GetResponseBuffer(IChannel channel)
    {
      // Stays null for a channel that is neither the send nor the receive channel.
      byte[] buf = null;
      if (channel == sendChannel)
      {
        if (sendResponseBuffer == null)
          sendResponseBuffer = new byte[1024];
        buf = sendResponseBuffer;
      }
      else
      {
        if (channel == receiveChannel)
        {
          if (receiveResponseBuffer == null)
            receiveResponseBuffer = new byte[1024];
          buf = receiveResponseBuffer;
        }
      }
      return buf;
    }

    /// ReadLine is used in two cases:
    /// 1: when we're using an HTTP header to determine what the next content-length is
    /// 2: When we're reading a status (HTTP) line
    protected String ReadLine(IChannel channel)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReadLine");
      try
      {
        byte[] buf = GetResponseBuffer(channel);
        int len = buf.Length;
        int pos = 0;
        // Reads one byte per Receive call into buf[pos]; a CR does not advance pos, so the next
        // byte overwrites it. The loop stops at LF, when Receive returns anything but 1, or when
        // pos reaches 1023, so at most 1023 bytes are returned and the LF is left out. For the
        // bytes 200 OK CR LF, pos ends at 6 and the result is 200 OK.
        for (int count = channel.Receive(buf, pos, 1);
          buf[pos] != LF && count == 1 && pos < len - 1;
          count = channel.Receive(buf, pos, 1))
        {
          if (buf[pos] != CR)
            pos++;
        }
        if (tc.DebugEnabled) Tr.Debug(tc, "ReadLine read " + encoding.GetString(buf, 0, pos));
        if (tc.EntryEnabled) Tr.Exit(tc, "ReadLine");
        return encoding.GetString(buf, 0, pos);
      }
      catch (Exception ex)
      {
        if (tc.EventEnabled) Tr.Exception(tc, ex);
        throw ex;
      }
    }

    protected void WriteRaw(string s, IChannel channel)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteRaw");
      if (tc.DebugEnabled) Tr.Debug(tc, "WriteRaw: going to send " + s + ".");
      try
      {
        byte[] bytes = encoding.GetBytes(s);
        WriteRaw(bytes, channel);
      }
      catch (Exception e)
      {
        if (tc.EventEnabled) Tr.Exception(tc, e);
        throw e;
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "WriteRaw");
    }

    protected void WriteRaw(byte[] buffer, IChannel channel)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WriteRaw");
      int pos = 0;
      int bytesSent = 0;
      // Send may accept fewer bytes than asked, so this repeats from the advanced position until
      // the whole buffer is out; the trace shows only the last call's count, so 60 then 40 bytes
      // of a 100-byte buffer logs 40.
      while (pos < buffer.Length)
      {
        bytesSent = channel.Send(buffer, pos, buffer.Length - pos);
        pos += bytesSent;
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "WriteRaw sent " + bytesSent + " bytes");
      if (tc.EntryEnabled) Tr.Exit(tc, "WriteRaw");
    }

    #region HttpWatcher methods

    public void RegisterWatcher (HttpWatcher w)
    {
      this.watcher = w;
    }

    public void AdjustResponse (HttpResponse response)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AdjustResponse");
      // Each hook forwards to the watcher only when one is registered.
      if (watcher != null)
        watcher.AdjustResponse(response);
      if (tc.EntryEnabled) Tr.Exit(tc, "AdjustResponse");
    }

    public void DigestResponse (HttpResponse response, IChannel channel)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DigestResponse");
      if (watcher != null)
        watcher.DigestResponse(response, channel);
      if (tc.EntryEnabled) Tr.Exit(tc, "DigestResponse");
    }

    public void AdjustRequest (HttpRequest request)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AdjustRequest");
      if (watcher != null)
        watcher.AdjustRequest(request);
      if (tc.EntryEnabled) Tr.Exit(tc, "AdjustRequest");
    }

    public void DigestRequest (HttpRequest request)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DigestRequest");
      if (watcher != null)
        watcher.DigestRequest(request);
      if (tc.EntryEnabled) Tr.Exit(tc, "DigestRequest");
    }

    protected bool ContinueWithTransmission
    {
      // True whenever no watcher is registered; otherwise the watcher decides.
      get { return watcher == null || watcher.ContinueWithTransmission; }
    }

    public int RetryInterval
    {
      set { retryInterval = value; }
      get { return retryInterval; }
    }
    #endregion HttpWatcher methods
  }
}
