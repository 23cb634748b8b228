using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using NUnit.Framework;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Client.Test
{
    /// <summary>
    /// TransactionProxy's multicast work list, as a consumer inside a local transaction uses it.
    /// </summary>
    [TestFixture]
    public class TransactionProxyTest
    {
        /// <summary>
        /// Stands in for a conversation (giving a link-level state) or a message (whose copy
        /// fails).
        /// </summary>
        private class Stand : RealProxy
        {
            public Stand(Type type) : base(type) {}

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == "get_Received")
                    throw new CopyFailed();
                object result = call.MethodName == "get_LinkLevelAttachment" ? new ClientLinkLevelState() : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Mono only lets an exception marked serializable out of a transparent proxy.
        /// </summary>
        [Serializable]
        private class CopyFailed : MessageCopyFailedException {}

        private class Transaction : TransactionProxy
        {
            public Transaction() : base((IConversation)new Stand(typeof(IConversation)).GetTransparentProxy(), null) {}

            public void Rollback()
            {
                RollbackMulticastMessages();
            }
        }

        [Test]
        public void RollbackAfterAFailedMulticastCopyHasNothingToPutBack()
        {
            Transaction transaction = new Transaction();
            try
            {
                transaction.AddMulticastMessage((IJsMessage)new Stand(typeof(IJsMessage)).GetTransparentProxy(), null);
                Assert.Fail("the failed copy was not reported");
            }
            catch (SIStoreException)
            {
            }
            transaction.Rollback();
        }
    }
}
