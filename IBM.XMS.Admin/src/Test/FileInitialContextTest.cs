/*
 * Writes a small bindings file once per fixture, then checks that InitialContextFactory returns a
 * FileInitialContext for a file URL and that a bound name comes back as a connection factory
 * carrying the bound host and port, while an unbound name gives null. A second test checks that a
 * bad URL scheme, a missing XMSC_IC_URL and a malformed bindings line each throw.
 */
using System;
using System.Collections;
using System.IO;

using IBM.XMS;
using IBM.XMS.Admin;

using NUnit.Framework;

namespace IBM.XMS.Admin.Test
{
  /// <summary>
  /// Administered objects looked up by name from a bindings file through InitialContextFactory.
  /// </summary>
  [TestFixture]
  public class FileInitialContextTest
  {
    private string bindings;

    [TestFixtureSetUp]
    public void WriteBindings()
    {
      // The file path is kept in a field so that RemoveBindings can delete the same file after
      // every test has run.
      bindings = Path.GetTempFileName();
      // Each RefAddr index groups one Type with its Content; the test expects HOST and PORT to
      // come back as the factory's RTT host name and port.
      File.WriteAllText(bindings,
        "# a real-time connection factory\n" +
        "rttcf/ClassName=com.ibm.mq.jms.MQTopicConnectionFactory\n" +
        "rttcf/RefAddr/0/Type=TRAN\n" +
        "rttcf/RefAddr/0/Encoding=String\n" +
        "rttcf/RefAddr/0/Content=2\n" +
        "rttcf/RefAddr/1/Type=HOST\n" +
        "rttcf/RefAddr/1/Content=127.0.0.1\n" +
        "rttcf/RefAddr/2/Type=PORT\n" +
        "rttcf/RefAddr/2/Content=1507\n");
    }

    [TestFixtureTearDown]
    public void RemoveBindings()
    {
      File.Delete(bindings);
    }

    private static Hashtable Env(string url)
    {
      Hashtable env = new Hashtable();
      env["XMSC_IC_URL"] = url;
      return env;
    }

    [Test]
    public void LookupConnectionFactoryFromFile()
    {
      InitialContext ctx = InitialContextFactory.GetInitialContext(Env("file://" + bindings));
      Assert.IsInstanceOf(typeof(FileInitialContext), ctx);

      IConnectionFactory cf = (IConnectionFactory)ctx.Lookup("rttcf");
      Assert.IsNotNull(cf, "bound name not found");
      Assert.AreEqual("127.0.0.1", cf.GetStringProperty(XMSC.XMSC_RTT_HOST_NAME));
      Assert.AreEqual(1507, cf.GetIntProperty(XMSC.XMSC_RTT_PORT));

      // A name missing from the file gives null rather than an exception.
      Assert.IsNull(ctx.Lookup("unbound"), "a name that is not bound gives null");
      ctx.Close();
    }

    [Test]
    public void BadEnvironmentOrFileIsRefused()
    {
      try
      {
        InitialContextFactory.GetInitialContext(Env("ftp://127.0.0.1/bindings"));
        Assert.Fail("an unknown URL scheme was accepted");
      }
      catch (XMSException) { }

      try
      {
        InitialContextFactory.GetInitialContext(new Hashtable());
        Assert.Fail("an environment without XMSC_IC_URL was accepted");
      }
      catch (ArgumentNullException) { }

      // This file is separate from the fixture's file, and the finally block deletes it whether or
      // not the expected exception is thrown.
      string bad = Path.GetTempFileName();
      try
      {
        File.WriteAllText(bad, "rttcf/ClassName\n");
        InitialContextFactory.GetInitialContext(Env(bad));
        Assert.Fail("a line without '=' was accepted");
      }
      catch (FormatException) { }
      finally
      {
        File.Delete(bad);
      }
    }
  }
}
