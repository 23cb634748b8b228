using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;

namespace IBM.XMS.Comms.SSL.Test
{
  [TestFixture]
  public class SSLTest
  {
    private const int BUFFER_SIZE = 10 * 1024;
    private SecureSocket socket;
    private readonly string serverName = "www.server.example";
    private readonly int sslPort = 443;

    /// <summary>
    /// Public constructor
    /// </summary>
    public SSLTest()
    {
    }

    /// <summary>
    /// Create a secure socket and connect to web server 
    /// </summary>
    [SetUp]
    public void SetUp()
    {
      Hashtable properties = new Hashtable();
      properties["XMSC_WPM_SSL_CIPHER_SUITE"] = "SSL_RSA_WITH_RC4_128_MD5";
      socket = new SecureSocket(AddressFamily.InterNetwork, SocketType.Stream,
        ProtocolType.Tcp, properties);

      IPEndPoint ep = new IPEndPoint(Dns.Resolve(serverName).AddressList[0], sslPort);
      socket.Connect(ep);
    }

    /// <summary>
    /// Close the secure socket created above
    /// </summary>
    [TearDown]
    public void TearDown()
    {
      socket.Close();
    }

    /// <summary>
    /// Simple get to the web server. We should get back tags indicating an HTML
    /// page, as well as a reply that redirects us to another page.
    /// </summary>
    [Test]
    public void TestSSLClient()
    {
      String request = "GET / HTTP/1.0\r\nHost: " + serverName + "\r\n\r\n";
      Byte[] bytesToSend = Encoding.ASCII.GetBytes(request);

      //Actual client get...
      socket.Send(bytesToSend);

      String responseString = "";
      int bytes = -1;
      while (bytes != 0)
      {
        Byte[] bytes_rcvd = new Byte[BUFFER_SIZE];
        bytes = socket.Receive(bytes_rcvd);

        if (bytes > 0)
        { 
          responseString += Encoding.ASCII.GetString(bytes_rcvd, 0, bytes);
        }

      }

      String[] expectedValues = { "HTML", "Location", "Date" };
      foreach(String s in expectedValues)
      {
        Assert.IsTrue( responseString.IndexOf(s) != -1);
      }
     
      if (bytes == -1)
      {
        Assert.Fail("No bytes received on socket with command " + request);
      }
    }
  }
}
