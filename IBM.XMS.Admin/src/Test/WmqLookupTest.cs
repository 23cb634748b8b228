using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Admin;

using NUnit.Framework;

namespace IBM.XMS.Admin.Test
{
  /// <summary>
  /// Lookups for the queue-manager connection type: a connection factory and a queue looked up from a
  /// bindings file, from LDAP (a slapd started here) and from the SOAP naming stand-in, then one
  /// message sent and received through them on the queue-manager stand-in (XMS_QM_DATA).
  /// </summary>
  [TestFixture]
  public class WmqLookupTest
  {
    private string dir;
    private NamingService.NamingService naming;
    private Process slapd;
    private int ldapPort;

    [TestFixtureSetUp]
    public void StartServices()
    {
      // A GUID in the name keeps concurrent or leftover runs from sharing a directory.
      dir = Path.Combine(Path.GetTempPath(), "xms-admin-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dir, "QM1"));
      Directory.CreateDirectory(Path.Combine(dir, "ldap"));
      File.WriteAllText(Path.Combine(dir, "QM1/definitions"), "local Q1\n");
      Environment.SetEnvironmentVariable("XMS_QM_DATA", dir);

      // The soap entries use typed keys such as STRING_ and INT_, and put the factory's properties
      // in one string, unlike the plain QMGR, TRAN and QU entries above.
      File.WriteAllText(Path.Combine(dir, "bindings"),
        "cf/ClassName=com.ibm.mq.jms.MQConnectionFactory\n" +
        "cf/RefAddr/0/Type=QMGR\ncf/RefAddr/0/Content=QM1\ncf/RefAddr/1/Type=TRAN\ncf/RefAddr/1/Content=0\n" +
        "q/ClassName=com.ibm.mq.jms.MQQueue\nq/RefAddr/0/Type=QU\nq/RefAddr/0/Content=Q1\n" +
        "# as a SOAP naming service sends them: typed keys, a connection factory's properties in one string\n" +
        "soapcf/ClassName=com.ibm.ejs.jms.JMSConnectionFactoryHandle\n" +
        "soapcf/RefAddr/0/Type=STRING_managedConnectionFactory\nsoapcf/RefAddr/0/Content=properties = {QMGR = QM1, TRAN = 0}\n" +
        "soapq/ClassName=com.ibm.mq.jms.MQQueue\n" +
        "soapq/RefAddr/0/Type=STRING_queueName\nsoapq/RefAddr/0/Content=Q1\n" +
        "soapq/RefAddr/1/Type=STRING_baseQueueName\nsoapq/RefAddr/1/Content=Q1\n" +
        "soapq/RefAddr/2/Type=STRING_baseQueueManagerName\nsoapq/RefAddr/2/Content=QM1\n" +
        "soapq/RefAddr/3/Type=INT_CCSID\nsoapq/RefAddr/3/Content=819\n" +
        "soapq/RefAddr/4/Type=INT_targetClient\nsoapq/RefAddr/4/Content=1\n");
      // The URL in FromTheSoapNamingService takes its port from naming.Port rather than a fixed
      // number.
      naming = new NamingService.NamingService(Path.Combine(dir, "bindings"));
      naming.Start(0);

      File.WriteAllText(Path.Combine(dir, "slapd.conf"),
        "include /etc/ldap/schema/core.schema\ninclude /etc/ldap/schema/java.schema\n" +
        "modulepath /usr/lib/ldap\nmoduleload back_mdb\ndatabase mdb\nsuffix cn=xms\ndirectory " + Path.Combine(dir, "ldap") + "\n");
      // Each javaReferenceAddress reads #index#type#content, mirroring the RefAddr entries of the
      // bindings file, so LDAP yields the same cf and q.
      File.WriteAllText(Path.Combine(dir, "init.ldif"),
        "dn: cn=xms\nobjectClass: javaContainer\ncn: xms\n\n" +
        "dn: cn=cf,cn=xms\nobjectClass: javaContainer\nobjectClass: javaNamingReference\ncn: cf\n" +
        "javaClassName: com.ibm.mq.jms.MQConnectionFactory\njavaReferenceAddress: #0#QMGR#QM1\njavaReferenceAddress: #1#TRAN#0\n\n" +
        "dn: cn=q,cn=xms\nobjectClass: javaContainer\nobjectClass: javaNamingReference\ncn: q\n" +
        "javaClassName: com.ibm.mq.jms.MQQueue\njavaReferenceAddress: #0#QU#Q1\n");
      // slapadd loads the entries offline, so it must finish and exit with 0 before slapd starts
      // on the same database directory.
      Process slapadd = Process.Start("/usr/sbin/slapadd", "-f " + dir + "/slapd.conf -l " + dir + "/init.ldif");
      slapadd.WaitForExit();
      Assert.AreEqual(0, slapadd.ExitCode, "slapadd");
      // Binding port 0 makes the OS pick a free loopback port; the listener is stopped so slapd
      // can take that port.
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      ldapPort = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      // -d keeps slapd in the foreground, so it is stopped by this process handle.
      slapd = Process.Start("/usr/sbin/slapd", "-d 0 -f " + dir + "/slapd.conf -h ldap://127.0.0.1:" + ldapPort + "/");
      // Up to 101 connection attempts 100 ms apart, about ten seconds; the last SocketException is
      // rethrown if slapd never listens.
      for (int i = 0; ; i++)
      {
        try { new TcpClient("127.0.0.1", ldapPort).Close(); break; }
        catch (SocketException) { if (i == 100) throw; Thread.Sleep(100); }
      }
    }

    [TestFixtureTearDown]
    public void StopServices()
    {
      // The services stop before the directory is deleted, since slapd holds its database files
      // there.
      naming.Stop();
      slapd.Kill();
      slapd.WaitForExit();
      Environment.SetEnvironmentVariable("XMS_QM_DATA", null);
      Directory.Delete(dir, true);
    }

    /// <summary>
    /// Looks both names up, checks that an unbound name gives null, and sends and receives one
    /// message on the queue that came back.
    /// </summary>
    private static IDestination SendAndReceive(string url, string cfName, string queueName)
    {
      Hashtable env = new Hashtable();
      env["XMSC_IC_URL"] = url;
      InitialContext ctx = InitialContextFactory.GetInitialContext(env);
      IConnectionFactory cf = (IConnectionFactory)ctx.Lookup(cfName);
      IDestination queue = (IDestination)ctx.Lookup(queueName);
      // The context is closed before the looked-up objects are used, so they must work without it.
      Assert.IsNull(ctx.Lookup("unbound"), "an unbound name gives null");
      ctx.Close();

      IConnection connection = cf.CreateConnection();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        // The message is sent before the consumer exists and waits on the queue; Start comes after
        // the consumer is created and before Receive, which waits up to 5000 ms.
        session.CreateProducer(queue).Send(session.CreateTextMessage("via " + url));
        IMessageConsumer consumer = session.CreateConsumer(queue);
        connection.Start();
        Assert.AreEqual("via " + url, ((ITextMessage)consumer.Receive(5000)).Text);
      }
      finally
      {
        connection.Close();
      }
      return queue;
    }

    [Test]
    public void FromABindingsFile()
    {
      SendAndReceive("file://" + Path.Combine(dir, "bindings"), "cf", "q");
    }

    [Test]
    public void FromLdap()
    {
      SendAndReceive("ldap://127.0.0.1:" + ldapPort + "/cn=xms", "cf", "q");
    }

    [Test]
    public void FromTheSoapNamingService()
    {
      IDestination queue = SendAndReceive("http://127.0.0.1:" + naming.Port + "/", "soapcf", "soapq");
      // The expected URI takes QM1 and Q1 from the base queue manager and queue names, and
      // targetClient 1 and CCSID 819 from soapq's INT_ entries.
      Assert.AreEqual("queue://QM1/Q1?targetClient=1&CCSID=819", queue.ToString());
    }
  }
}
