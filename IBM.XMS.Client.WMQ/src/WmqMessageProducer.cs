/*
 * Implements a message producer bound to one session. It takes the session's NMQI environment,
 * connection handle and MQ interface, checks each for null, then hands all sending to a shadow. An
 * identified shadow is used when a destination is given at construction, and an unidentified one
 * when it is null. Close forwards to the shadow at most once. CheckNmqiCallSuccess turns a failed
 * completion/reason pair into an XMSException that links the MQException.
 */
using System;
using System.Collections;
using System.Text;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    public class WmqMessageProducer: WmqPropertyContext, ProviderMessageProducer
    {
        /// <summary>
        /// Read by the three-argument CheckNmqiCallSuccess overload.
        /// </summary>
        int cc;

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                                    "WMQClient",
                                                                    "IBM.XMS.NLS.CWSMQMessages");

        private NmqiEnvironment env;
        private Hconn hconn;
        private bool isClosed;
        internal NmqiMQ mq = null;

        /// <summary>
        /// The same object as mq, cast to the NMQI SP interface.
        /// </summary>
        private NmqiSP mqSPI;
        private int rc;
        private WmqSession session = null;
        private ProducerShadow shadow = null;

        public WmqMessageProducer(WmqSession session, WmqDestination destination, XmsPropertyContext propertyContext)
            : base(propertyContext)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqMessageProducer_ctor()");

            this.session = session;
            // The checks run in order, so the first missing piece stops construction before any
            // shadow is built.
            EnsureNonNull("ctor", "Producer's session", this.session);

            env = session.NmqiEnvironment;
            EnsureNonNull("ctor", "Session's NmqiEnvironment", env);

            hconn = session.Hconn;
            EnsureNonNull("ctor", "Session's Hconn", hconn);

            mq = session.NmqiMQ;
            mqSPI = (NmqiSP)mq;
            EnsureNonNull("ctor", "Session's JmqiMQ", mq);

            // The shadow must be created and initialised here, because Send and Close use it with
            // no null check.
            shadow = GetShadowInstance(destination);
            shadow.Initialise();

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqMessageProducer_ctor()");
        }

        //===============NMQI SPECIFIC IMPLEMENTATION ONLY =====================

        internal void CheckNmqiCallSuccess(string messageid, WmqDestination destination, string probeid)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckNmqiCallSuccess(String , WmqDestination , String)");
            CheckNmqiCallSuccess(messageid, destination, probeid, rc, cc);
            if (tc.EntryEnabled) Tr.Exit(tc, "CheckNmqiCallSuccess(String , WmqDestination , String)");
        }

        internal void CheckNmqiCallSuccess(string messageid, WmqDestination destination,
            string probeid, int cc, int rc)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckNmqiCallSuccess(String,WmqDestination,String,int,int)");

            // Any nonzero reason or a completion code other than MQCC_OK counts as a failure.
            if (rc != 0 || cc != CMQC.MQCC_OK)
            {

  // The table only feeds the FFST record below.
  Hashtable ht = new Hashtable();
  ht.Add("Message", messageid);
  ht.Add("Destination name", destination.Name);
  ht.Add("Reason", rc);
  ht.Add("Compcode", cc);
  ht.Add("Hconn", hconn);

                // An FFST is written only for impossible reasons; every failure still throws.
                if (WmqReason.IsImpossibleReason(cc, rc))
                {
                    FFDCFilter.WriteFFST("WmqMessageProducer.CheckNmqiCallSuccess()", probeid, tc, new object[] { ht });
                }

                MQException e = null;
                if (env.LastException != null)
                {
                    e = new MQException(cc, rc, env.LastException);
                }
                else
                {
                    e = new MQException(cc, rc);
                }
                

                // On a broken connection the session's connection exception listener is driven
                // with XMSWMQ1107 before the caller's exception is thrown.
                if (WmqReason.IsConnectionBroken(rc))
                {
                    XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                        "XMSWMQ1107", null);
                    xe.LinkedException = e;
                    session.GetConnection().DriveExceptionListener(xe, true);
                }

                // The destination name fills the message insert; the MQException carries the
                // codes.
                XMSException xms = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                    messageid, new object[] { destination.Name });
                xms.LinkedException = e;
                throw xms;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "CheckNmqiCallSuccess(String,WmqDestination,String,Pint,Pint)");
        }

        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            // A second Close returns early, so shadow.Close runs at most once after a successful
            // close.
            if (isClosed)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "close().Producer already closed. Early return.");
                if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
                return;
            }

            shadow.Close();

            // Set only after shadow.Close returns, so if that throws the producer stays open and a
            // later Close tries again.
            isClosed = true;

            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        internal static void EnsureNonNull(string methodName, string name, object obj)
        {
            // Throws an XMSException for a null object; a non-null one passes with no trace.
            if (obj == null)
            {
                throw XMSErrUtils.NewException(typeof(XMSException),
                                            "NULL_ARGUMENT_CWSMQ0282",
                                            new object[] { "MQMD = <> NULL", methodName }, null, null, tc, null);
            }
        }

        protected WmqSession GetSession()
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "GetSession()", session);

            return session;
        }

        /// <summary>
        /// Return an identified or unidentified producer shadow depending on whether we have
        /// an identified or unidentified destination at construction time.
        /// </summary>
        private ProducerShadow GetShadowInstance(WmqDestination destination)
        {
            ProducerShadow s = null;
            // A null destination gives an unidentified shadow, which is handed the destination on
            // each Send instead.
            if (destination == null)
            {
                s = new SpiUnidentifiedProducerShadow(destination, env, session, mq, hconn);
            }

            else
            {
                s = new SpiIdentifiedProducerShadow(destination, env, session, mq, hconn);
            }
            return s;
        }

        public void Send(ProviderDestination destAtSendCall, ProviderMessage message)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Send(ProviderDestination,ProviderMessage)");

            // Both arguments are cast to the WebSphere MQ types, so any other provider
            // implementation raises InvalidCastException here.
            shadow.Send((WmqDestination)destAtSendCall, (WmqMessage)message);

            if (tc.EntryEnabled) Tr.Exit(tc, "Send(ProviderDestination,ProviderMessage)");
        }


        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append("Instance" + base.ToString());

            if (session == null)
            {
                result.Append("Parent Session <null>");
            }
            else
            {
                result.Append("Parent Session = WmqSession" + '@' + session.GetHashCode().ToString());
            }

            result.Append("shadow = " + shadow.ToString());
            // Appended with no separator between label and value.
            result.Append("isClosed" + isClosed);

            return result.ToString();
        }

    }
}
