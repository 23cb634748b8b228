/*
 * NUnit test that creates each WMQI message kind from the shared WmqiMessageFactory, encodes it,
 * decodes the bytes through the same factory and checks that the result still implements the
 * expected interface. No field values are compared; the test only checks that each kind survives
 * encoding and is recognized as the same kind on decode.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using NUnit.Framework;

namespace IBM.XMS.Formats.MFP.WMQI.Test
{
  [TestFixture]
  public class WmqiMessageTest
  {
    /// <summary>
    /// Fetched once when the fixture type initializes and shared by all the checks.
    /// </summary>
    private static WmqiMessageFactory messageFactory = WmqiMessageFactory.Instance;

    /// <summary>
    /// The type is asserted before encoding, showing the factory method built the right kind, and
    /// after decoding, showing the encoded bytes identify that kind. The decoded message is
    /// otherwise ignored.
    /// </summary>
    private void DoTest(IJsMessage message, Type messageType)
    {
      Assert.IsTrue(messageType.IsInstanceOfType(message));

      IJsMessage result;

      // Only the first element of the encoded list goes to the decoder, read from offset 0 over
      // its full length.
      System.Collections.IList encoded = message.Encode(null);
      Assert.IsNotNull(encoded);
      byte[] encodedBytes = (byte[])encoded[0];
      Assert.IsNotNull(encodedBytes);
      result = messageFactory.CreateInboundWmqiMessage(encodedBytes, 0, encodedBytes.Length);
      Assert.IsTrue(messageType.IsInstanceOfType(result));
    }

    [Test]
    public void TestMessages()
    {
      // One variable is reused. Each create call is paired with the interface its result must
      // implement, and since a failed assertion throws, the first failing pair ends the test.
      IJsMessage message;

      // Messages carry only what the factory sets on creation, so decoding must succeed without
      // any field set by the test.
      message = messageFactory.CreateAckExpectedMessage();
      DoTest(message, typeof(IWmqiAckExpectedMessage));
      message = messageFactory.CreateAckMessage();
      DoTest(message, typeof(IWmqiAckMessage));
      message = messageFactory.CreateConnFailMessage();
      DoTest(message, typeof(IWmqiConnFailMessage));
      message = messageFactory.CreateConnGrantMessage();
      DoTest(message, typeof(IWmqiConnGrantMessage));
      message = messageFactory.CreateEndOfCatchupMessage();
      DoTest(message, typeof(IWmqiEndOfCatchupMessage));
      message = messageFactory.CreateErrorMessage();
      DoTest(message, typeof(IWmqiErrorMessage));
      message = messageFactory.CreateFeatureExchangeMessage();
      DoTest(message, typeof(IWmqiFeatureExchangeMessage));
      message = messageFactory.CreateFreeWindowAdvertisementMessage();
      DoTest(message, typeof(IWmqiFreeWindowAdvertisementMessage));
      message = messageFactory.CreateGapMessage();
      DoTest(message, typeof(IWmqiGapMessage));
      message = messageFactory.CreateMulticastControlReply();
      DoTest(message, typeof(IWmqiMulticastControlReply));
      message = messageFactory.CreateMulticastControlRequest();
      DoTest(message, typeof(IWmqiMulticastControlRequest));
      message = messageFactory.CreateMulticastTopicsUpdateMessage();
      DoTest(message, typeof(IWmqiMulticastTopicsUpdateMessage));
      message = messageFactory.CreateMulticastTopicsUpdateRequest();
      DoTest(message, typeof(IWmqiMulticastTopicsUpdateRequest));
      message = messageFactory.CreateNackMessage();
      DoTest(message, typeof(IWmqiNackMessage));
      message = messageFactory.CreateNotUnderstoodMessage();
      DoTest(message, typeof(IWmqiNotUnderstoodMessage));
      message = messageFactory.CreatePreValueMessage();
      DoTest(message, typeof(IWmqiPreValueMessage));
      message = messageFactory.CreateQopUpdateMessage();
      DoTest(message, typeof(IWmqiQopUpdateMessage));
      message = messageFactory.CreateReleaseExpectedMessage();
      DoTest(message, typeof(IWmqiReleaseExpectedMessage));
      message = messageFactory.CreateReleaseReply();
      DoTest(message, typeof(IWmqiReleaseReply));
      message = messageFactory.CreateControlReleaseReply();
      DoTest(message, typeof(IWmqiControlReleaseReply));
      message = messageFactory.CreateControlReleaseRequest();
      DoTest(message, typeof(IWmqiControlReleaseRequest));
      message = messageFactory.CreateControlSilenceMessage();
      DoTest(message, typeof(IWmqiControlSilenceMessage));
      message = messageFactory.CreateSilenceMessage();
      DoTest(message, typeof(IWmqiSilenceMessage));
      message = messageFactory.CreateSubscribeReply();
      DoTest(message, typeof(IWmqiSubscribeReply));
      message = messageFactory.CreateSubscribeRequest();
      DoTest(message, typeof(IWmqiSubscribeRequest));
      message = messageFactory.CreateTopicQuery();
      DoTest(message, typeof(IWmqiTopicQuery));
      message = messageFactory.CreateTopicQueryReply();
      DoTest(message, typeof(IWmqiTopicQueryReply));
      message = messageFactory.CreateUnsubscribeReply();
      DoTest(message, typeof(IWmqiUnsubscribeReply));
      message = messageFactory.CreateUnsubscribeRequest();
      DoTest(message, typeof(IWmqiUnsubscribeRequest));
      // The client id, publisher id, deactivate and reactivate kinds are each covered as a request
      // and a reply.
      message = messageFactory.CreateSetClientIdRequest();
      DoTest(message, typeof(IWmqiSetClientIdRequest));
      message = messageFactory.CreateSetClientIdReply();
      DoTest(message, typeof(IWmqiSetClientIdReply));
      message = messageFactory.CreateSetPublisherIdRequest();
      DoTest(message, typeof(IWmqiSetPublisherIdRequest));
      message = messageFactory.CreateSetPublisherIdReply();
      DoTest(message, typeof(IWmqiSetPublisherIdReply));
      message = messageFactory.CreateDeactivateRequest();
      DoTest(message, typeof(IWmqiDeactivateRequest));
      message = messageFactory.CreateDeactivateReply();
      DoTest(message, typeof(IWmqiDeactivateReply));
      message = messageFactory.CreateReactivateRequest();
      DoTest(message, typeof(IWmqiReactivateRequest));
      message = messageFactory.CreateReactivateReply();
      DoTest(message, typeof(IWmqiReactivateReply));
    }
  }
}
