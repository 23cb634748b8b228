using System;
using System.Threading;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /**
	 * This class defines a simple ProviderMessageListener implementor that receives calls from
	 * a ProviderMessageConsumer to deliver asynchronously inbound messages.
	 * <p>
	 * One instance of this class is created per XMSMessageConsumer object where a
	 * MessageListener is set. It passes each inbound message to the application's
	 * MessageListener.
	 * <p>
	 * Any delivery mode concurrency issues are handled by the session
	 * Asynchronous Lock.
	 */
    class XmsProviderMessageListener : ProviderMessageListener
    {
        private static readonly TraceComponent tc = Tr.Register(
                        typeof(XmsProviderMessageListener),
                        "XmsClientImpl",
                        "IBM.XMS.NLS.CWSMQMessages");

        /**
		 * A reference to the Encasing instance of XMSMessageConsumer object
		 * that instantiated this object.
		 */
        private XmsMessageConsumerImpl enclosingInstance_;

        /**
		 * A reference to the application based XMSMessageListener object that
		 * is to recieve this messages after the inner classes constructor
		 * has been invoked.
		 */
        private MessageListener xmsListener_;


        private Object sessionLock_;


        /**
		 * Connection reference.  
		 */
        private XmsConnectionImpl connection_;

        /* 
		 * Class constructor method.
		 * The Constructor exists to allow the setting of the application listener in the
		 * final variable, all internal work being delegated to the XMSMessageConsumer class.
		 * 
		 * @param myInstance A reference to the XMSMessageConsumer object that is 
		 * instantiating this object.
		 * 
		 * @param xmsListener The XMSMessageListener object supplied to the
		 * XMSMessageConsumer.setListener method which is to be notified when a
		 * message arrives.
		 */
        public XmsProviderMessageListener(XmsMessageConsumerImpl myInstance, MessageListener xmsListener)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsProviderMessageListener_ctor(myInstance, xmsListener)");

            try
            {
                enclosingInstance_ = myInstance;
                xmsListener_ = xmsListener;

                sessionLock_ = enclosingInstance_.session_.AsyncDeliveryLock;


                connection_ = (XmsConnectionImpl)enclosingInstance_.session_.Connection;

            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "XmsProviderMessageListener_ctor(myInstance, xmsListener)");
            }

        } // XMSProviderMessageListener Constructor.


        /*
		 * Delivers an inbound message to the application's MessageListener.
		 */
        public virtual void OnMessage(ProviderMessage message)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OnMessage(message)");

            enclosingInstance_.MessageListenerSet = true;

            try
            {
                //save the thread id. It is useful for checking for event delivery deadlock.
                enclosingInstance_.session_.messageListenerThread_ = Thread.CurrentThread;

                if (message != null)
                { // PK48599
                    try
                    {
                        /*
						 * Code to set the XMSSesison async. work monitoring lock.
						 * This Lock will not be activated in DM_NONE.
						 */
                        enclosingInstance_.session_.AsyncDeliveryLock.Acquire();

                        /*
						 * Do some session level processing
						 */
                        bool isTransacted;
                        try
                        {
                            isTransacted = enclosingInstance_.session_.Transacted;
                        } // bug 338282
                        catch (XMSException ex)
                        { // bug 338282
                            enclosingInstance_.EmergencyClose();
                            if (connection_ != null)
                            {
                                connection_.ReportException(ex, false); // PK48599
                            }
                            enclosingInstance_.session_.messageListenerThread_ = null;
                            return; // bug 338282
                        }

                        try
                        {
                            enclosingInstance_.session_.NotifyMessagePreConsume(isTransacted);

                            // Attempt to consume message multiple times
                            // if an XMSException is thrown when delivering.
                            int numAttempts = -1;
                            bool retryDelivery = false;
                            bool rollbackRequired = false;
                            do
                            {
                                numAttempts++;
                                try
                                {
                                    IMessage xmsMsg = XmsMessageImpl.InboundXmsInstance(
                                            message, enclosingInstance_.session_, enclosingInstance_.session_.ConnectionTypeName);

                                    xmsListener_(xmsMsg);

                                    // Retry only if an exception is thrown by the application
                                    retryDelivery = false;
                                    rollbackRequired = false;
                                }
                                catch (XMSException appEx)
                                {
                                    rollbackRequired = true;
                                    try
                                    {
                                        // Report exception
                                        if (connection_ != null)
                                        {
                                            connection_.ReportException(appEx, false);
                                        }

                                        if (!enclosingInstance_.ProviderConsumer.ShouldMessageBeRequeued(numAttempts, message))
                                        {
                                            // Message is not to be requeued, deliver it again
                                            retryDelivery = true;
                                        }
                                        else
                                        {
                                            // Do not retry message, hand it to the
                                            // provider's poison message handling.
                                            retryDelivery = false;
                                            enclosingInstance_.ProviderConsumer.HandlePoisonMessage(message);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        retryDelivery = false;
                                        enclosingInstance_.EmergencyClose();
                                    }
                                }
                            }
                            while (retryDelivery);

                            int sessAckMode = enclosingInstance_.sessionAckMode_;

                            if (!rollbackRequired)
                            {
                                if (sessAckMode == (int)AcknowledgeMode.DupsOkAcknowledge || sessAckMode == (int)AcknowledgeMode.AutoAcknowledge)
                                {
                                    enclosingInstance_.session_.NotifyMessagePostConsume();
                                }
                            }
                        }
                        catch (XMSException ex)
                        {
                            enclosingInstance_.EmergencyClose();
                            if (connection_ != null)
                            {
                                connection_.ReportException(ex, false); // PK48599
                            }
                        }
                    }
                    finally
                    {
                        enclosingInstance_.session_.AsyncDeliveryLock.Release();
                    }
                } // PK48599 - end

                int currentState = enclosingInstance_.session_.State;

                switch (currentState)
                {
                    case XMSC.SESSION_CLOSED:
                        // Stop consumer
                        try
                        {
                            enclosingInstance_.Stop();
                        }
                        catch (XMSException ex)
                        {
                            /*
							 * Just ignore
							 */
                        }

                        break;
                    case XMSC.SESSION_STOPPED:
                        // Stop consumer while the session is closing
                        try
                        {
                            // Need to check stop state is not stopping to prevent deadlock in close
                            if (enclosingInstance_ != null && !enclosingInstance_.closed_ && enclosingInstance_.state_.GetState() != State.STOPPED)
                            { // RTC70580
                                enclosingInstance_.Stop();
                            }
                        }
                        catch (XMSException ex)
                        {
                            if (connection_ != null)
                            {
                                connection_.ReportException(ex, false); // PK48599
                            }
                        }

                        break;
                }

                //clear the thread identifier
                enclosingInstance_.session_.messageListenerThread_ = null;
            }
            finally
            {
                enclosingInstance_.MessageListenerSet = false;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "OnMessage(message)");
            }
        } // OnMessage.
    }
}
