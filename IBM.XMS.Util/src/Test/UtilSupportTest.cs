using System;
using System.IO;
using System.Threading;

using NUnit.Framework;

namespace IBM.XMS.Util.Test
{
  /// <summary>
  /// Tests of the exception, failure-data, decimal, lock and trace-file paths the other parts
  /// rest on.
  /// </summary>
  [TestFixture]
  public class UtilSupportTest
  {
    private string tempDir_;

    [TestFixtureSetUp]
    public void FixtureSetup()
    {
      tempDir_ = Path.Combine(Path.GetTempPath(), "xmsutiltest_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(tempDir_);
    }

    [TestFixtureTearDown]
    public void FixtureTearDown()
    {
      XMSTraceAdapter.FFDCDirectory = null;
      FFDCFilter.SetState(true);
      Directory.Delete(tempDir_, true);
    }

    /// <summary>
    /// An API exception carries the key as its error code and the cause as LinkedException; a
    /// framework exception gets the text as its message (not as a parameter name) and the cause
    /// as its inner exception. The text starts with the message id and severity of the key.
    /// </summary>
    [Test]
    public void TestExceptionHelperCreate()
    {
      NLSHelper nls = new NLSHelper("IBM.XMS.NLS.CWSMQMessages");
      Exception cause = new InvalidOperationException("cause");

      Exception e = ExceptionHelper.Create(typeof(IllegalStateException), "SESSION_CLOSED_CWSMQ0060",
                                           null, nls, this, cause, null);
      Assert.IsInstanceOfType(typeof(IllegalStateException), e);
      Assert.AreEqual("SESSION_CLOSED_CWSMQ0060", ((XMSException)e).ErrorCode);
      Assert.AreSame(cause, ((XMSException)e).LinkedException);
      StringAssert.StartsWith("CWSMQ0060E:", e.Message);

      e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "VALUE_OUT_OF_RANGE_CWSCS0040",
                                 new object[] { "offset", 5 }, nls, this, cause, null);
      Assert.IsInstanceOfType(typeof(ArgumentOutOfRangeException), e);
      Assert.IsNull(((ArgumentOutOfRangeException)e).ParamName);
      StringAssert.StartsWith("VALUE_OUT_OF_RANGE_CWSCS0040", e.Message);
      Assert.AreSame(cause, e.InnerException);
    }

    /// <summary>
    /// Records go to the FFDC directory only while the filter is on.
    /// </summary>
    [Test]
    public void TestFFDCRecordsAndSetState()
    {
      XMSTraceAdapter.FFDCDirectory = tempDir_;

      FFDCFilter.SetState(false);
      FFDCFilter.ProcessException(new Exception("off"), "UtilSupportTest", "PROBE_OFF", this);
      Assert.AreEqual(0, Directory.GetFiles(tempDir_, "*ffdc*").Length);

      FFDCFilter.SetState(true);
      FFDCFilter.ProcessException(new Exception("on"), "UtilSupportTest", "PROBE_ON", this, new object[] { 42 });
      string[] files = Directory.GetFiles(tempDir_, "*ffdc*");
      Assert.AreEqual(1, files.Length);
      string text = File.ReadAllText(files[0]);
      StringAssert.Contains("PROBE_ON", text);
      StringAssert.Contains("42", text);
      Assert.IsFalse(text.Contains("PROBE_OFF"));
    }

    /// <summary>
    /// Negative values, sign bytes, the 96-bit limit, a scale above 28 and a negative scale.
    /// </summary>
    [Test]
    public void TestDecimalSignsAndLimits()
    {
      byte[] unscaled;
      int scale;
      DecimalConversion.PackageDecimal(-1m, out unscaled, out scale);
      Assert.AreEqual(new byte[] { 0xFF }, unscaled);
      DecimalConversion.PackageDecimal(128m, out unscaled, out scale);
      Assert.AreEqual(new byte[] { 0x00, 0x80 }, unscaled);
      DecimalConversion.PackageDecimal(-12.345m, out unscaled, out scale);
      Assert.AreEqual(3, scale);
      Assert.AreEqual(-12.345m, DecimalConversion.UnpackageDecimal(unscaled, scale));
      DecimalConversion.PackageDecimal(Decimal.MinValue, out unscaled, out scale);
      Assert.AreEqual(Decimal.MinValue, DecimalConversion.UnpackageDecimal(unscaled, scale));

      // The same value through the encoded frame of BigDecimalHolder.
      BigDecimalHolder holder = new BigDecimalHolder(-7.5m);
      byte[] frame = new byte[holder.Length];
      holder.Encode(frame, 0);
      Assert.AreEqual(-7.5m, new BigDecimalHolder(frame, 0, frame.Length).ToDecimal());

      Assert.AreEqual(500m, DecimalConversion.UnpackageDecimal(new byte[] { 5 }, -2));

      byte[] tooBig = new byte[13];
      tooBig[0] = 1;
      try
      {
        DecimalConversion.UnpackageDecimal(tooBig, 0);
        Assert.Fail("97-bit value accepted");
      }
      catch (ArgumentOutOfRangeException)
      {
      }
      try
      {
        DecimalConversion.UnpackageDecimal(new byte[] { 1 }, 29);
        Assert.Fail("scale 29 accepted");
      }
      catch (ArgumentOutOfRangeException)
      {
      }
    }

    /// <summary>
    /// The lock is re-entrant and held only by the thread that took it.
    /// </summary>
    [Test]
    public void TestLockOwnership()
    {
      Lock l = new Lock();
      l.Acquire();
      l.Acquire();
      l.Release();
      Assert.IsTrue(l.CurrentThreadHoldsLock);

      bool otherHolds = true;
      Thread other = new Thread(delegate() { otherHolds = l.CurrentThreadHoldsLock; });
      other.Start();
      other.Join();
      Assert.IsFalse(otherHolds);

      l.Release();
      Assert.IsFalse(l.CurrentThreadHoldsLock);
    }

    /// <summary>
    /// With a trace path set, the trace file is written in that directory.
    /// </summary>
    [Test]
    public void TestTraceFileInConfiguredDirectory()
    {
      XMSTraceAdapter.TraceFilePath = tempDir_;
      XMSTraceAdapter.TraceSpecification = "IBM.XMS.Util.Test.UtilSupportTest=all=enabled";
      try
      {
        XMSTraceAdapter.LoadTraceSpecifications();
        TraceComponent tc = Tr.Register(typeof(UtilSupportTest), "XmsUtil", null);
        Tr.Debug(tc, "trace file line");
        System.Diagnostics.Trace.Flush();
        string[] files = Directory.GetFiles(tempDir_, "*xms_trace_*.log");
        Assert.AreEqual(1, files.Length);
      }
      finally
      {
        XMSTraceAdapter.TraceFilePath = null;
        XMSTraceAdapter.TraceSpecification = null;
        XMSTraceAdapter.LoadTraceSpecifications();
      }
    }
  }
}
