/*
 * Round-trips a client bootstrap request and then a bootstrap reply through the shared TRM
 * factory. Each message is encoded to bytes, parsed back as a first-contact message, checked for
 * its message type, and only then converted to the specific request or reply. Every field is then
 * compared with the value that was set.
 */
using System.Collections;
using IBM.XMS.Formats.MFP.SIB.TRM;
using NUnit.Framework;

namespace IBM.XMS.Formats.MFP.SIB.Test
{
  /// <summary>
  /// The first contact of a client with a bootstrap server: the client's request as the server
  /// decodes it, and the server's reply as the client decodes it.
  /// </summary>
  [TestFixture]
  public class TrmMessageTest
  {
    private static TrmMessageFactory factory = TrmMessageFactory.Instance;

    [Test]
    public void TestBootstrapExchange()
    {
      ITrmClientBootstrapRequest request = factory.CreateNewTrmClientBootstrapRequest();
      request.BusName = "bus1";
      request.CredentialType = "userid";
      request.UserId = "user1";
      request.Password = "secret";
      // Set to null on purpose, so the round trip shows that an absent group name decodes as null
      // (asserted below).
      request.TargetGroupName = null;
      request.TargetGroupType = "BusMember";
      request.TargetSignificance = "Preferred";
      request.ConnectionProximity = "Bus";
      request.TargetTransportChain = "InboundBasicMessaging";
      request.BootstrapTransportChain = "BootstrapBasicMessaging";
      request.ConnectionMode = "Normal";

      byte[] bytes = request.Encode(null);
      // Parses the whole buffer, from offset 0 to its full length.
      ITrmFirstContactMessage received = factory.CreateInboundTrmFirstContactMessage(bytes, 0, bytes.Length);
      Assert.AreEqual(TrmFirstContactMessageType.ClientBootstrapRequest, received.MessageType);
      ITrmClientBootstrapRequest decodedRequest = received.MakeInboundTrmClientBootstrapRequest();
      Assert.AreEqual("bus1", decodedRequest.BusName);
      Assert.AreEqual("userid", decodedRequest.CredentialType);
      Assert.AreEqual("user1", decodedRequest.UserId);
      Assert.AreEqual("secret", decodedRequest.Password);
      Assert.IsNull(decodedRequest.TargetGroupName);
      Assert.AreEqual("BusMember", decodedRequest.TargetGroupType);
      Assert.AreEqual("Preferred", decodedRequest.TargetSignificance);
      Assert.AreEqual("Bus", decodedRequest.ConnectionProximity);
      Assert.AreEqual("InboundBasicMessaging", decodedRequest.TargetTransportChain);
      Assert.AreEqual("BootstrapBasicMessaging", decodedRequest.BootstrapTransportChain);
      Assert.AreEqual("Normal", decodedRequest.ConnectionMode);

      ITrmClientBootstrapReply reply = factory.CreateNewTrmClientBootstrapReply();
      reply.ReturnCode = 0;
      // Stored as an ArrayList but later compared with a string array. NUnit compares the two
      // element by element, so only the contents and their order matter.
      reply.FailureReason = new ArrayList(new string[] { "NO_ENGINE", "bus1" });
      reply.MessageEngineName = "engine1";
      reply.EndPointData = new byte[] { 1, 2, 3 };
      reply.BusName = "bus1";
      reply.SubnetName = "subnet1";

      // Reuses the same buffer and first-contact variables for the reply's round trip.
      bytes = reply.Encode(null);
      received = factory.CreateInboundTrmFirstContactMessage(bytes, 0, bytes.Length);
      Assert.AreEqual(TrmFirstContactMessageType.BootstrapReply, received.MessageType);
      ITrmClientBootstrapReply decodedReply = received.MakeInboundTrmClientBootstrapReply();
      Assert.AreEqual(0, decodedReply.ReturnCode);
      Assert.AreEqual(new string[] { "NO_ENGINE", "bus1" }, decodedReply.FailureReason);
      Assert.AreEqual("engine1", decodedReply.MessageEngineName);
      // Byte arrays are also compared element by element, not by reference.
      Assert.AreEqual(new byte[] { 1, 2, 3 }, decodedReply.EndPointData);
      Assert.AreEqual("bus1", decodedReply.BusName);
      Assert.AreEqual("subnet1", decodedReply.SubnetName);
    }
  }
}
