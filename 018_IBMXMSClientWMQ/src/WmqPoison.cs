using System;
using System.Collections;
using System.Text;
using IBM.WMQ;
using IBM.WMQ.PCF;
using IBM.WMQ.Nmqi;
using IBM.XMS;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Client.Impl.Util;
using IBM.XMS.Client.Impl.NLS;

namespace IBM.XMS.Client.WMQ
{

	public class WmqPoison
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqPoison), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		private static string V7_JMS_DEAD_LETTER_STYLE = "V7";
		private static string V6_JMS_DEAD_LETTER_STYLE = "V6";

		internal NmqiEnvironment env;
		internal NmqiMQ mq;
		internal NmqiSP sp;
		internal Hconn hconn;

		internal Hobj consumersHobj;
		internal WmqConsumerOwner owner;
		internal WmqDestination destination;
		internal DestinationAttrs destAttrs;
		internal QmAttrs qmAttrs;

		internal int compCode;
		internal int reason;

		internal int compCode2;
		internal int reason2;

		internal String subscriptionQueue;

		// If owner is WmqConnection then use the following WmqSession variable
		internal WmqSession session;

		internal string jmsMsgId;
		internal string jmsCorrelId;

		private string jmsDeadLetterStyle;

		public WmqPoison()
		{
		}

		public WmqPoison(WmqConsumerOwner owner, WmqDestination destination, Hobj hobj, string subscriptionQueue)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqPoison(WmqConsumerOwner, WmqDestination, Hobj, String)");

			this.owner = owner;
			this.destination = destination;
			this.subscriptionQueue = subscriptionQueue;

			this.env = owner.NmqiEnvironment;
			this.mq = owner.NmqiMQ;
			this.sp = (NmqiSP)mq;
			this.hconn = owner.Hconn;

			consumersHobj = hobj;

			qmAttrs = new QmAttrs(this);
			destAttrs = new DestinationAttrs(this, consumersHobj, destination.Name, destination.IsQueue, 1);

			// The style defaults to "V6" when configuration does not set it.
			jmsDeadLetterStyle = ConfigMgr.ReadString("IBM.XMS/PoisonMessageHandling",
				"JmsDeadLetterStyle", V6_JMS_DEAD_LETTER_STYLE);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqPoison(WmqConsumerOwner, WmqDestination, Hobj, String)");

		}
		public Hobj Hobj {
			get {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Hobj_set", consumersHobj);
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Hobj_set");
				return consumersHobj;
			}
			set { 
				Hobj obj = value; 
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Hobj_set", obj);
				consumersHobj = obj;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Hobj_set", obj);
			}
		}

		internal Boolean ShouldMessageBeRequeued(int attempts)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ShouldMessageBeRequeued(int)");

			// A threshold of zero means the message is never requeued. Otherwise it is requeued
			// once the attempts reach the threshold. For example, with a threshold of 3, attempts
			// 2 gives false and attempts 3 gives true.
			if (destAttrs.BOThresh == 0)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ShouldMessageBeRequeued(int)", false, 1);
				return false;
			}

			Boolean requeue = destAttrs.BOThresh <= attempts;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ShouldMessageBeRequeued(int)", requeue, 2);
			return requeue;
		}
		/// <summary>
		/// This overload always returns false, whatever the attempts or the message.
		/// </summary>
		internal Boolean ShouldMessageBeRequeued(int attempts, ProviderMessage message)
		{
			return false;
		}
		public ProviderMessage HandlePoisonMessage(MQMessageDescriptor mqmd, byte[] msgBuffers)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(MQMessageDescriptor,byte[])");

			System.IO.MemoryStream[] buffers = null;
			ProviderMessage replyMessage = null;
			try {
				// A null or empty body produces no buffers, and PoisonMessage receives null.
				if ((msgBuffers != null) && (msgBuffers.Length > 0)) {
					buffers = new System.IO.MemoryStream[1];
					buffers[0] = new System.IO.MemoryStream();
					buffers[0].Write(msgBuffers, 0, msgBuffers.Length);
				}
				PoisonMessage pmsg = new PoisonMessage(mqmd, buffers, this);
				replyMessage = HandlePoisonMessage(pmsg, 0);
			} finally {
                if (buffers != null && buffers[0] != null)
                {
                    buffers[0].Dispose();
                }
				buffers = null;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "HandlePoisonMessage(MQMessageDescriptor,byte[])");
			}
			return replyMessage;
		}
		public void HandlePoisonMessage(ProviderMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage)",  message);
			HandlePoisonMessage(message,0);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage)", message);
		}
		public void HandlePoisonMessage(WmqMessage message, int reason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(WmqMessage,int)");
			PoisonMessage pmsg = new PoisonMessage(message, this);
			HandlePoisonMessage(pmsg, reason);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(WmqMessage,int)");
		}
		public void HandlePoisonMessage(ProviderMessage message, int reason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage,int)");

			jmsMsgId = message.JMSMessageID;
			jmsCorrelId = message.JMSCorrelationID;
		
			WmqMessage pMsg = (WmqMessage) message;
			PoisonMessage pmsg = new PoisonMessage(pMsg, this);
			HandlePoisonMessage(pmsg, reason);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage,int)");
		}
		private ProviderMessage HandlePoisonMessage(PoisonMessage pmsg, int defaultReason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(PoisonMessage, int)");

			reason = 0;
			compCode = 0;

			try
			{

				if (owner is WmqSession)
					session = (WmqSession)owner;
				else if (owner is WmqConnection)
				{
					WmqConnection conn = (WmqConnection)owner;
					session = (WmqSession)conn.CreateSession(conn, AcknowledgeMode.AUTO_ACKNOWLEDGE);
				}
				else
					FFDCFilter.WriteFFST("HandlePoisonMessage(PoisonMessage, int)", "XMS_POISONMESSAGEPROBE1", tc, pmsg, defaultReason);

				// Capture this before any put. When the session is not already in syncpoint, the
				// final Syncpoint call must commit even for transacted or client-acknowledge
				// sessions.
				Boolean commit = !session.IsSessionInSyncPoint;
	
				// A zero result means the message was put to the backout requeue queue. Any other
				// value is the reason used for the dead-letter header and the exception report.
				int rcode = BackoutRequeue(pmsg);

				if (rcode != 0) {

					// When the sender set MQRO_DISCARD_MSG, the message is not dead-lettered, but
					// an exception report can still be sent.
					if ((pmsg.GetReport() & WmqConstants.MQRO_DISCARD_MSG) != WmqConstants.MQRO_DISCARD_MSG)
					{
						string qmName = owner.GetConnection().GetQueueManagerName();
						string queueName = null;

						// The dead-letter header names where the message was meant to go. That is
						// the backout queue if one is set, otherwise the consumer's queue, or the
						// subscription queue for a topic.
						if ((destAttrs.BORQName == null) || (destAttrs.BORQName.Length == 0))
						{
							if (destination.IsTopic)
							{
								if (subscriptionQueue == null)
									FFDCFilter.WriteFFST("HandlePoisonMessage(PoisonMessage, int)", "XMS_POISONMESSAGEPROBE1", tc, pmsg, defaultReason);
								queueName = subscriptionQueue;
							}
							else
								queueName = destination.Name;
						}
						else
							queueName = destAttrs.BORQName;

						// A nonzero reason from the caller replaces the reason from the requeue
						// attempt.
						if (defaultReason != 0)
							rcode = defaultReason;
	
						Deadletter(pmsg, queueName, qmName, rcode);
					}

					SendReport(pmsg, rcode);
				}
	
				// Record an operation so auto-acknowledge bookkeeping treats the poison message as
				// consumed.
				if (session.AcknowledgeMode == AcknowledgeMode.AUTO_ACKNOWLEDGE)
					session.OperationPerformed( Operation.NONE, true );
	
				Syncpoint(true, commit);

			}
			catch (XMSException xmsException)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, xmsException);
				// Roll back so the requeue, dead-letter and report puts are all undone together
				// and the original message stays on its queue.
				Syncpoint(false,false);
				throw xmsException;
			}
			catch (System.Exception exc)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, exc);
				Syncpoint(false,false);
				throw exc;
			}
            finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "HandlePoisonMessage(PoisonMessage, int)");

                // Only a connection owner gets a session created in this method, so only that
                // session is closed here.
                if (owner is WmqConnection)
                {
                    session.Close();
                    session = null;
                }
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(PoisonMessage, int)");
			return null;
		
		}
		private int BackoutRequeue(PoisonMessage pmsg)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "BackoutRequeue(PoisonMessage)");

			// A null backout queue name means no requeue is tried, and the message goes straight
			// to dead-letter handling with MQRC_BACKOUT_THRESHOLD_REACHED.
			if (destAttrs.BORQName == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "BackoutRequeue(PoisonMessage)");
				return MQC.MQRC_BACKOUT_THRESHOLD_REACHED;
			}

			try
			{
				pmsg.SetDestination(destAttrs.BORQName);
				Put(pmsg, destAttrs.BORQName, null, false);
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				// If the put failed with a linked MQ reason, that reason is returned. Otherwise
				// the threshold-reached reason is returned.
				System.Exception cause =	e.LinkedException;
				if (cause != null)
					if (cause is IBM.WMQ.MQException) {
						IBM.WMQ.MQException me = (IBM.WMQ.MQException)cause;
						int rcode = me.Reason;
						if (rcode != 0) {
							if (tc.EntryEnabled)
								Tr.Exit(tc, "BackoutRequeue(PoisonMessage)");
							return rcode;
						}
					}
				if (tc.EntryEnabled)
					Tr.Exit(tc, "BackoutRequeue(PoisonMessage)", pmsg);
				return MQC.MQRC_BACKOUT_THRESHOLD_REACHED;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "BackoutRequeue(PoisonMessage)", pmsg);
			// Put throws on any failed MQ call, so at this point the last reason is zero.
			return reason;
		}
		private void Deadletter(PoisonMessage pmsg, string qname, string qmname, int reason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Deadletter(PoisonMessage,String,String,int)");

			if ((qmAttrs.deadLetterQ == null) || (qmAttrs.deadLetterQ.Length == 0))
			{
				XMSException jmse;
                jmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
					"XMSWMQ0032", null, null, null);
				if(tc.DebugEnabled)
					Tr.Exception(tc, jmse);
				throw jmse;
			}

			try
			{
				// Work on a clone so that adding the header and converting the body do not change
				// pmsg. SendReport still uses pmsg afterwards.
				PoisonMessage pmsg1 = (PoisonMessage)pmsg.Clone();
				pmsg1.SetDestination(qmAttrs.deadLetterQ);

				// The style is read from configuration, and "V6" is the default. Only "V7"
				// converts the body to a bytes message before the header is added.
				if (jmsDeadLetterStyle == V7_JMS_DEAD_LETTER_STYLE)
					pmsg1.ConvertToBytesMessage();

				IBM.WMQ.Nmqi.MQDLH dlh = ComputeDLH(pmsg1, qname, qmname, reason);
				pmsg1.ChainInDLH(dlh);
				Put(pmsg1, qmAttrs.deadLetterQ, null, true);
			}
			catch (System.Exception exc)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, exc);
				Hashtable hashtable = new Hashtable();
				hashtable.Add("XMSC_INSERT_EXCEPTION", exc);
				XMSException jmse;
                jmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
					"XMSWMQ1079", null, null, null);
				jmse.LinkedException = exc;
				XMSException jmse2;
                jmse2 = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
					"XMSWMQ1080", null, null, null);
				jmse2.LinkedException = jmse;
				if(tc.DebugEnabled)
					Tr.Exception(tc, jmse2);
				throw jmse2;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Deadletter(PoisonMessage,String,String,int)", pmsg, qname, qmname, reason);
			}
		}

		private void Put(PoisonMessage pmsg, String destname, String qmname, Boolean newMsgId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Put(PoisonMessage,String,String,bool)");

			MQObjectDescriptor od = ComputeOD(destname, qmname);
			int openOptions = WmqConstants.MQOO_OUTPUT | WmqConstants.MQOO_FAIL_IF_QUIESCING;

			// Context is passed only when consuming from a queue rather than a subscription queue.
			// ComputePMO checks the same condition, so the open options and the put options always
			// agree.
			if (subscriptionQueue == null)
				openOptions |= MQC.MQOO_PASS_ALL_CONTEXT;
				
			Phobj outHobj = env.NewPhobj();
			mq.MQOPEN(hconn, ref od, openOptions, outHobj, out compCode, out reason);
			CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "DUMMY_PROBEID");

			MQPutMessageOptions pmo = ComputePMO(newMsgId);
			MQMessageDescriptor md = pmsg.MQMD;
			System.IO.MemoryStream[] body = pmsg.GetByteBuffers();
			int len = body.Length;
			((NmqiSP)mq).NmqiPut(hconn, outHobj.HOBJ, md, pmo, body, out compCode, out reason);
			// If passing the original context is refused, retry once with the message's own
			// context so the message is not lost.
			if ((compCode == MQC.MQCC_FAILED) && WmqReason.IsContextError(reason))
			{
				pmo.Options &= ~MQC.MQPMO_PASS_ALL_CONTEXT;
				((NmqiSP)mq).NmqiPut(hconn, outHobj.HOBJ, md, pmo, body, out compCode, out reason);
			}

			// Close before checking the put result so the output handle is released even when the
			// put failed. The close result goes into separate fields so the put result is kept.
			mq.MQCLOSE(hconn, outHobj, 0, out compCode2, out reason2);
			CheckNmqiCallSuccess("MQPUT", "XMSWMQ0030", destname, compCode, reason, "DUMMY_PROBEID");
			CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0030", destname, compCode2, reason2, "DUMMY_PROBEID");

			// Puts are made under syncpoint, so mark the session as having uncommitted work.
			session.OperationPerformed( Operation.SYNCPUT, true );

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Put(PoisonMessage,String,String,bool)");
		}
		private void Syncpoint(Boolean commit, Boolean forceTransactedCommit)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Syncpoint(bool)");

			// A connection owner has no usable session transaction here, so the unit of work is
			// committed or backed out directly on the connection handle.
			if (owner is WmqConnection)
			{
				if (commit)
				{
					mq.MQCMIT(hconn, out compCode, out reason);
					// On commit, a warning with this reason is treated as success.
					if((compCode == WmqConstants.MQCC_WARNING) && (reason == 2408)){
						compCode = 0;
						reason = 0;
					}
				}
				else
					mq.MQBACK(hconn, out compCode, out reason);

				CheckNmqiCallSuccess((commit?"MQCMIT":"MQBACK"), "XMSWMQ0030", destination.Name,
													compCode, reason, "DUMMY_PROBEID");
			}
			else if ((!session.Transacted) && (session.AcknowledgeMode != AcknowledgeMode.CLIENT_ACKNOWLEDGE))
			{
				// For a session that is neither transacted nor client-acknowledge, this method
				// owns the unit of work and commits or rolls it back itself.
				if (commit)
					session.Commit(false);
				else
					session.Rollback(false);
			} 
			else if (session.Transacted || (session.AcknowledgeMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE))
			{
				// For transacted or client-acknowledge sessions, the application owns the unit of
				// work. This method commits only when the session was outside syncpoint at the
				// start, and it never rolls back.
				if (commit == true && forceTransactedCommit == true)
				{
					session.Commit(false);
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Syncpoint(bool)");
		}

		private IBM.WMQ.Nmqi.MQDLH ComputeDLH(PoisonMessage pmsg, String qname, String qmname, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeDLH(PoisonMessage,String,String,int)");

			MQMessageDescriptor mqmd =  pmsg.MQMD;
			IBM.WMQ.Nmqi.MQDLH dlh = env.NewMQDLH();
			dlh.CodedCharSetId = mqmd.CodedCharacterSetId;
			dlh.Encoding = mqmd.Encoding;
			// Header fields are fixed-width blank-padded strings: Format is 8 characters, queue
			// and queue manager names are 48, and the application name is 28.
			dlh.Format = GetString(mqmd.Format).PadRight(8);
			if (qmname != null)
				dlh.DestQMgrName = qmname.PadRight(48);
			else
				dlh.DestQMgrName = " ".PadRight(48);
			if (qname != null)
				dlh.DestQName = qname.PadRight(48);
			else
				dlh.DestQName = " ".PadRight(48);
			dlh.PutApplName = "MQ JMS ConnectionConsumer".PadRight(28);
            dlh.PutApplType = WmqConstants.MQAT_JAVA;
			System.Globalization.GregorianCalendar c = new System.Globalization.GregorianCalendar();
			int year = c.GetYear(System.DateTime.UtcNow);
			int month = c.GetMonth(System.DateTime.UtcNow) + 1;
			int date = c.GetDayOfYear(System.DateTime.UtcNow);
			int hour = c.GetHour(System.DateTime.UtcNow);
			int min =  c.GetMinute(System.DateTime.UtcNow);
			int sec =  c.GetSecond(System.DateTime.UtcNow);
			int intPart = (int)c.GetMilliseconds(System.DateTime.UtcNow);
			dlh.SetPutDateTime(year, month, date, hour, min, sec, intPart);
			dlh.Reason = reason1;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeDLH(PoisonMessage,String,String,int)");
			return dlh;
		}
		private void SendReport(PoisonMessage pmsg, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendReport(PoisonMessage,int)");

			int report = pmsg.GetReport();
			// Only the exception report options matter here. If none is set, no report is sent.
			int reportExceptionBits = report & (WmqConstants.MQRO_EXCEPTION | WmqConstants.MQRO_EXCEPTION_WITH_DATA 
				| WmqConstants.MQRO_EXCEPTION_WITH_FULL_DATA);

			if (reportExceptionBits == 0) {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendReport(PoisonMessage,int)");
				return;
			}

			MQMessageDescriptor mqmd = pmsg.MQMD;
			MQMessageDescriptor mqmd1 = GenerateReportMQMD(mqmd, reason1);
			// The report header replaces the message's own descriptor. The original is kept in
			// mqmd so the reply-to fields below still come from the sender.
			pmsg.MQMD = mqmd1;

			// open replyToQ
			String replyToQMgr = Trim(GetString(mqmd.ReplyToQueueMgr));
			String replyToQ = Trim(GetString(mqmd.ReplyToQueue));

			// With no usable reply-to queue, the report itself is dead-lettered with
			// MQRC_UNKNOWN_OBJECT_NAME.
			if ((replyToQ == null) || (replyToQ.Length == 0))
				Deadletter(pmsg,replyToQ,replyToQMgr,MQC.MQRC_UNKNOWN_OBJECT_NAME);
			else {
                PoisonMessage msg = null;
				try {
					// Clear the reason so that a nonzero value in the catch block means an MQ call
					// failed, not a failure left over from earlier.
					reason = 0;
					// The report gets a new message id unless the sender asked for its id to be
					// passed through.
					bool commit = (report & WmqConstants.MQRO_PASS_MSG_ID) != WmqConstants.MQRO_PASS_MSG_ID;
					string rtqlocation = replyToQ;
					StringBuilder buffer = new StringBuilder("queue://");
					if (replyToQMgr != null) buffer.Append(replyToQMgr);
					buffer.Append("/");
					buffer.Append(replyToQ);
					rtqlocation = buffer.ToString();
					WmqDestination replyToDest = new WmqDestination(1,
						rtqlocation, (XmsPropertyContext)owner);
					msg = GenerateReportMessage(pmsg, replyToDest, reportExceptionBits);
					Put(msg, replyToQ, replyToQMgr, commit);
				} catch (XMSException x) {
					if (tc.DebugEnabled)
						Tr.Exception(tc, x);
					// If the put to the reply-to queue failed at the MQ level, the report is
					// dead-lettered instead. Other failures are rethrown with the reply-to queue
					// name attached.
					if (reason != 0)
						Deadletter(msg, replyToQ, replyToQMgr, reason);
					else {
						Hashtable hashtable = new Hashtable();
						hashtable.Add("XMSC_DESTINATION_NAME", replyToQ);
                            XMSException y = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
							"XMSWMQ0029", new object[] { hashtable }, null,
							null);
						y.LinkedException = x;
						if (tc.EntryEnabled)
							Tr.Exit(tc, "SendReport(PoisonMessage,int) via Exception");
						throw y;
					}
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "SendReport(PoisonMessage,int)");
		}
		private PoisonMessage GenerateReportMessage(PoisonMessage pmsg, WmqDestination replyToQ, int reportExcBits)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GenerateReportMessage(PoisonMessage, WmqDestination,int)");
			// This matches only a single option set on its own. If several exception options are
			// combined, the default branch records diagnostics and the body is left whole. For
			// example, MQRO_EXCEPTION_WITH_DATA keeps the first 100 bytes.
			switch (reportExcBits)
			{
				case WmqConstants.MQRO_EXCEPTION:
					pmsg.TruncateBody(0);
					break;
				case WmqConstants.MQRO_EXCEPTION_WITH_DATA:
					pmsg.TruncateBody(100);
					break;
				case WmqConstants.MQRO_EXCEPTION_WITH_FULL_DATA:
					break;
				default:
					Hashtable ht = FfstInfo();
					ht.Add("poison message", pmsg);
					ht.Add("replyto", replyToQ);
					FFDCFilter.WriteFFST("GenerateReportMessage", "XMS_POISONMESSAGEPROBE3", ht, null);
					break;
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "GenerateReportMessage(PoisonMessage, WmqDestination,int)");
			return pmsg;
		}
		private MQMessageDescriptor GenerateReportMQMD(MQMessageDescriptor mqmd, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");

			MQMessageDescriptor mqmd1 = env.NewMQMD();
            mqmd1.Version = WmqConstants.MQMD_VERSION_2;
            mqmd1.Report = 0;
			// Message type 4 is written as a number here, and the feedback field carries the
			// reason the message failed.
			mqmd1.MsgType = 4;
            mqmd1.Expiry = WmqConstants.MQEI_UNLIMITED;
			mqmd1.Feedback = reason1;
			mqmd1.Encoding = mqmd.Encoding;
			mqmd1.CodedCharacterSetId = mqmd.CodedCharacterSetId;
			mqmd1.Format = mqmd.Format;
			mqmd1.Priority = mqmd.Priority;
			mqmd1.Persistence = mqmd.Persistence;

			int report = mqmd.Report;

			if ((report & WmqConstants.MQRO_PASS_MSG_ID) == WmqConstants.MQRO_PASS_MSG_ID)
				mqmd1.MsgId = mqmd.MsgId;
			else
				mqmd1.MsgId = MQC.MQMI_NONE;

			// Without MQRO_PASS_CORREL_ID, the report's correlation id is the original message id,
			// so the sender can match the report to its request.
			if ((report & WmqConstants.MQRO_PASS_CORREL_ID) == WmqConstants.MQRO_PASS_CORREL_ID)
				mqmd1.CorrelId = mqmd.CorrelId;
			else
				mqmd1.CorrelId = mqmd.MsgId;

			mqmd1.BackoutCount = 0;

			// GetBytes fills the name to the full field length with null bytes, and GetString
			// strips them when reading.
			Byte[] buffer = new Byte[WmqConstants.MQ_Q_NAME_LENGTH];
			GetBytes(" ", ref buffer);
			mqmd1.ReplyToQueue = buffer;

			Byte[] buffer1 = new Byte[WmqConstants.MQ_Q_MGR_NAME_LENGTH];
			GetBytes(owner.GetConnection().GetQueueManagerName(), ref buffer1);
			mqmd1.ReplyToQueueMgr = buffer1;

            mqmd1.PutApplType = WmqConstants.MQAT_JAVA;

			Byte[] buffer2 = new Byte[WmqConstants.MQ_PUT_APPL_NAME_LENGTH];
			GetBytes("MQ JMS Connection Consumer", ref buffer2);
			mqmd1.PutApplName = buffer2;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");
			return mqmd1;
		}

		internal MQObjectDescriptor ComputeOD(String destname, String qmname)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeOD(String,String)");

			MQObjectDescriptor od = env.NewMQOD();

			// An explicit queue manager name is used first, then the destination's queue manager
			// property if it is not empty. If neither is set, the name is left for MQ to resolve.
			if (qmname != null)
				od.ObjectQMgrName = qmname;
			else {
				if (destination.PropertyExists(WmqConstants.XMSC_WMQ_QUEUE_MANAGER)) {
					string qm = destination.GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
					if ((qm != null) && (qm.Length > 0))
						od.ObjectQMgrName = qm;
				}
			}

			od.ObjectType = WmqConstants.MQOT_Q;
			od.ObjectName = destname;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeOD(String,String)");
			return od;
		}
		private MQPutMessageOptions ComputePMO(bool newMsgId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputePMO(bool)");

			MQPutMessageOptions pmo = env.NewMQPMO();

			int pmOptions = WmqConstants.MQPMO_SYNCPOINT;

			if (subscriptionQueue == null)
				pmOptions |= MQC.MQPMO_PASS_ALL_CONTEXT;

			if (newMsgId)
				pmOptions |= WmqConstants.MQPMO_NEW_MSG_ID;

            pmo.Options = pmOptions;

			// Context is taken from the consumer's input handle so the original message's context
			// can be passed on.
			pmo.Context = consumersHobj.Handle;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputePMO(bool)");
			return pmo;
		}

		/// <summary>
		/// Returns null for null, empty, all-blank or all-asterisk text, so a blank reply-to field
		/// counts as absent.
		/// </summary>
		private static string Trim(String text)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Trim(String)");

			if ((text == null) || (text.Length == 0))
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Trim(String)");
				return null;
			}

			String text1 = text.Trim();

			if (text1.Length == 0) {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Trim(String)");
				return null;
			}

			for (int i = 0; i < text1.Length; i++)
				if (text1.ToCharArray()[i] != '*') {
					if (tc.EntryEnabled)
						Tr.Exit(tc, "Trim(String)");
					return text1;
				}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Trim(String)");
			return null;
		}

		internal void CheckNmqiCallSuccess(string method, string messageid, string targetDestination,
			int completionCode, int reason1, string probeid)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckNmqiCallSuccess(String, String, String ,int , int, String)");

			try {
				// Any reason other than none, or any completion code other than OK, including a
				// warning, is thrown as an XMSException with the MQ exception linked.
				if ((reason1 != WmqConstants.MQRC_NONE) || (completionCode != WmqConstants.MQCC_OK))	{
					if (WmqReason.IsImpossibleReason(completionCode, reason1))	{
						Hashtable ht = FfstInfo();
						ht.Add("method", method);
						ht.Add("target destination", targetDestination);
						FFDCFilter.WriteFFST("CheckNmqiCallSuccess", probeid, tc, ht);
					}

					IBM.WMQ.MQException mqe; 
					if (env.LastException != null) mqe = new IBM.WMQ.MQException(completionCode, reason1, env.LastException);
					else mqe = new IBM.WMQ.MQException(completionCode, reason1);

					// A broken connection is also reported to the connection's exception listener
					// before the exception is thrown.
					if (WmqReason.IsConnectionBroken(reason1)) {
						XMSException ex = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null, null);
						ex.LinkedException = mqe;
						owner.GetConnection().DriveExceptionListener(ex, true);
					}

					Hashtable hashtable = new Hashtable();
					hashtable.Add("XMSC_INSERT_METHOD", method);
					if (targetDestination != null) hashtable.Add("XMSC_DESTINATION_NAME", targetDestination);
					XMSException jmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), messageid, new object[] { hashtable }, null, null);
					jmse.LinkedException = mqe;
					throw jmse;
				}
			} finally {
			
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CheckNmqiCallSuccess(String, String, String ,int , int, String)");
			}
		}

		internal Hashtable FfstInfo()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "FfstInfo()");

			Hashtable ht = new Hashtable();
			ht.Add("this", this);
			ht.Add("env", env);
			ht.Add("mq", mq);
			ht.Add("hconn", hconn);
			ht.Add("consumersHobj", consumersHobj);
			ht.Add("owner", owner);
			ht.Add("destination", destination);
			if(destination != null) ht.Add("destination name", destination.Name);
			ht.Add("destAttrs", destAttrs);
			ht.Add("qmAttrs", qmAttrs);
			ht.Add("compCode", compCode);
			ht.Add("reason", reason);
			ht.Add("compCode2", compCode2);
			ht.Add("reason2", reason2);
			ht.Add("subscriptionQueue", subscriptionQueue);
			ht.Add("session", session);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "FfstInfo()");
			return ht;
		}

		internal static string GetString(byte[] value)
		{
			return  System.Text.Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0');
		}
		internal static  void GetBytes(String value, ref byte[] buffer)
		{
			System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
		}
	}
}
