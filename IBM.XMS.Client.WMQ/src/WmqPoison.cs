/*
 * Handles a message that a consumer could not process on IBM MQ. The message is first put to the
 * destination's backout requeue queue. If that fails, it goes to the queue manager's dead-letter
 * queue behind a dead-letter header, unless its report options ask for it to be discarded. An
 * exception report is then sent to its reply queue if requested, and the unit of work is
 * committed, or backed out on error. Queue-manager and destination attributes are read once, at
 * construction, by QmAttrs and DestinationAttrs through MQOPEN, MQINQ and MQCLOSE. Every put uses
 * syncpoint, so Syncpoint decides the outcome.
 */
using System;
using System.IO;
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

namespace IBM.XMS.Client.WMQ
{

	/// <summary>
	/// Each instance is tied to one consumer owner, destination and input handle, and reuses their
	/// connection handle for all of its MQ calls.
	/// </summary>
	public class WmqPoison
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqPoison), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// When the configured style equals this value, the dead-lettered copy becomes a bytes
		/// message. Any other value, including the default, leaves its type as is. The C# == on
		/// strings compares contents.
		/// </summary>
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

		/// <summary>
		/// Completion and reason codes of the most recent MQ call made through this instance. Put,
		/// Syncpoint and SendReport overwrite them, and BackoutRequeue and SendReport read reason
		/// afterwards.
		/// </summary>
		internal int compCode;
		internal int reason;

		/// <summary>
		/// Hold the MQCLOSE result in Put separately, so the MQPUT result in compCode and reason is
		/// not overwritten before it is checked.
		/// </summary>
		internal int compCode2;
		internal int reason2;

		/// <summary>
		/// When set, puts do not pass the original context. For a topic with no backout queue, its
		/// value is also the queue name recorded in the dead-letter header.
		/// </summary>
		internal String subscriptionQueue;

		// If owner is WmqConnection then use the following WmqSession variable
		internal WmqSession session;

		/// <summary>
		/// Captured only by HandlePoisonMessage(ProviderMessage,int). The first
		/// CalculateMqmdAndBuffers after that writes them into the marshalled descriptor and sets
		/// them back to null.
		/// </summary>
		internal string jmsMsgId;
		internal string jmsCorrelId;

		private string jmsDeadLetterStyle;

		/// <summary>
		/// Called implicitly by PoisonMessage, whose constructors do not chain to the other
		/// constructor. Every field stays at its default.
		/// </summary>
		public WmqPoison()
		{
		}

		/// <summary>
		/// Reads the queue manager's dead-letter queue name and the destination's backout settings
		/// immediately, so construction throws an XMSException if those MQ inquiries fail.
		/// </summary>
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

			// QmAttrs and DestinationAttrs call back into env, mq, hconn and consumersHobj of this
			// instance, so those fields must be assigned before these two lines.
			qmAttrs = new QmAttrs(this);
			destAttrs = new DestinationAttrs(this, consumersHobj, destination.Name, destination.IsQueue, 1);

			// Read once per instance. A configuration change only affects instances created
			// afterwards.
			jmsDeadLetterStyle = ConfigMgr.ReadString("IBM.XMS/PoisonMessageHandling",
				"JmsDeadLetterStyle", V6_JMS_DEAD_LETTER_STYLE);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqPoison(WmqConsumerOwner, WmqDestination, Hobj, String)");

		}
		/// <summary>
		/// Replacing the handle changes the context handle used by later puts (ComputePMO). It does
		/// not re-read the attributes already held in destAttrs.
		/// </summary>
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

		/// <summary>
		/// Returns true once the delivery count reaches the destination's backout threshold, read
		/// when the instance was built.
		/// </summary>
		internal Boolean ShouldMessageBeRequeued(int attempts)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ShouldMessageBeRequeued(int)");

			// A threshold of zero turns the check off, so no attempt count returns true. Zero is
			// also forced when an alias's base queue could not be inquired for lack of authority.
			if (destAttrs.BOThresh == 0)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ShouldMessageBeRequeued(int)", false, 1);
				return false;
			}

			// Example: threshold 3 gives false for attempts 2, and true for attempts 3 or more.
			Boolean requeue = destAttrs.BOThresh <= attempts;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ShouldMessageBeRequeued(int)", requeue, 2);
			return requeue;
		}
		internal Boolean ShouldMessageBeRequeued(int attempts, ProviderMessage message)
		{
			return false;
		}
		/// <summary>
		/// Entry point for a message that is still in raw descriptor-and-bytes form. The result is
		/// the value of the private overload, which is null whenever it returns normally.
		/// </summary>
		public ProviderMessage HandlePoisonMessage(MQMessageDescriptor mqmd, byte[] msgBuffers)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(MQMessageDescriptor,byte[])");

			System.IO.MemoryStream[] buffers = null;
			ProviderMessage replyMessage = null;
			try {
				// The bytes go into a single stream. A null or empty array leaves buffers null,
				// and PoisonMessage then starts from an empty null message.
				if ((msgBuffers != null) && (msgBuffers.Length > 0)) {
					buffers = new System.IO.MemoryStream[1];
					buffers[0] = new System.IO.MemoryStream();
					buffers[0].Write(msgBuffers, 0, msgBuffers.Length);
				}
				PoisonMessage pmsg = new PoisonMessage(mqmd, buffers, this);
				replyMessage = HandlePoisonMessage(pmsg, 0);
			} finally {
                // The stream is released only after handling has finished, because the
                // PoisonMessage and any clone of it read from this same stream.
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
		/// <summary>
		/// The int literal selects the (ProviderMessage,int) overload, so the message and
		/// correlation ids are captured on this path too.
		/// </summary>
		public void HandlePoisonMessage(ProviderMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage)",  message);
			HandlePoisonMessage(message,0);
			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage)", message);
		}
		/// <summary>
		/// This path does not capture jmsMsgId or jmsCorrelId, so the outgoing ids are whatever the
		/// send marshaller produces.
		/// </summary>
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

			// Stored so that CalculateMqmdAndBuffers can write these ids back as binary MsgId and
			// CorrelId, in place of the ids the marshaller generates.
			jmsMsgId = message.JMSMessageID;
			jmsCorrelId = message.JMSCorrelationID;
		
			// A ProviderMessage that is not a WmqMessage makes this cast throw an
			// InvalidCastException.
			WmqMessage pMsg = (WmqMessage) message;
			PoisonMessage pmsg = new PoisonMessage(pMsg, this);
			HandlePoisonMessage(pmsg, reason);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage,int)");
		}
		/// <summary>
		/// Core flow: choose a session, try the backout queue, dead-letter on failure unless
		/// discard is requested, send any exception report, then settle the unit of work. Any
		/// exception backs out and is rethrown.
		/// </summary>
		private ProviderMessage HandlePoisonMessage(PoisonMessage pmsg, int defaultReason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(PoisonMessage, int)");

			// Cleared because BackoutRequeue returns the reason field after a successful put.
			// Leftover codes from an earlier call must not leak into that result.
			reason = 0;
			compCode = 0;

			try
			{

				// A session owner is used directly. A connection owner gets a temporary
				// auto-acknowledge session, which is closed in the finally block. Marshalling in
				// PoisonMessage and the operation count in Put both go through this field.
				if (owner is WmqSession)
					session = (WmqSession)owner;
				else if (owner is WmqConnection)
				{
					WmqConnection conn = (WmqConnection)owner;
					session = (WmqSession)conn.CreateSession(conn, AcknowledgeMode.AUTO_ACKNOWLEDGE);
				}
				else
					FFDCFilter.WriteFFST("HandlePoisonMessage(PoisonMessage, int)", "XMS_POISONMESSAGEPROBE1", tc, pmsg, defaultReason);

				// When the session is not already inside a syncpoint, Syncpoint is later allowed
				// to commit even a transacted or client-acknowledge session. Otherwise the
				// poison-message puts stay in the application's own unit of work.
				Boolean commit = !session.IsSessionInSyncPoint;
	
				// Zero means the message went to the backout queue. Anything else is the reason it
				// could not, and becomes the dead-letter reason.
				int rcode = BackoutRequeue(pmsg);

				if (rcode != 0) {

					// With MQRO_DISCARD_MSG set, no dead-letter copy is made, but a requested
					// report is still sent below.
					if ((pmsg.GetReport() & MQC.MQRO_DISCARD_MSG) != MQC.MQRO_DISCARD_MSG)
					{
						string qmName = owner.GetConnection().GetQueueManagerName();
						string queueName = null;

						// The header records the intended destination. It is the backout queue
						// name if one exists, else the subscription queue for a topic, else the
						// destination's own name. In practice the first branch applies because
						// DestinationAttrs turns blank names into null and BackoutRequeue then
						// fails.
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

						// A non-zero reason from the caller replaces the one BackoutRequeue
						// returned.
						if (defaultReason != 0)
							rcode = defaultReason;
	
						Deadletter(pmsg, queueName, qmName, rcode);
					}

					// Reached whenever the backout put failed, whether or not the message was
					// dead-lettered.
					SendReport(pmsg, rcode);
				}
	
				// Marks an acknowledged operation so the auto-acknowledge session treats this
				// delivery as done.
				if (session.AcknowledgeMode == AcknowledgeMode.AUTO_ACKNOWLEDGE)
					session.OperationPerformed( Operation.NONE, true );
	
				// The poison-message puts use MQPMO_SYNCPOINT, so nothing becomes visible until
				// this call commits.
				Syncpoint(true, commit);

			}
			catch (XMSException xmsException)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, xmsException);
				// Backs out the puts made so far, where Syncpoint allows it, then rethrows the
				// exception.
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

                // Only a session created above for a connection owner is closed. A session owner's
                // session stays open.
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
		/// <summary>
		/// Tries to put the message on the backout requeue queue. It returns 0 on success, the MQ
		/// reason when the put failed with one, and MQRC_BACKOUT_THRESHOLD_REACHED otherwise.
		/// </summary>
		private int BackoutRequeue(PoisonMessage pmsg)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "BackoutRequeue(PoisonMessage)");

			// No backout queue is defined, or it was blank, so the caller goes straight to
			// dead-lettering with this reason.
			if (destAttrs.BORQName == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "BackoutRequeue(PoisonMessage)");
				return MQC.MQRC_BACKOUT_THRESHOLD_REACHED;
			}

			try
			{
				// Setting the target here makes the marshaller write this queue name as the
				// message's destination.
				pmsg.SetDestination(destAttrs.BORQName);
				// The message keeps its existing MsgId, because newMsgId is false.
				Put(pmsg, destAttrs.BORQName, null, false);
			}
			catch (XMSException e)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				// Put wraps MQ failures in an XMSException linked to an MQException, and its
				// reason is passed on. Example: a full backout queue returns that queue-full
				// reason, which then goes into the dead-letter header.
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
			// After a successful Put this field holds MQRC_NONE (0), because CheckNmqiCallSuccess
			// throws on any other put result.
			return reason;
		}
		/// <summary>
		/// Puts a copy of the message, behind a dead-letter header, on the queue manager's
		/// dead-letter queue. qname and qmname describe where the message was meant to go.
		/// </summary>
		private void Deadletter(PoisonMessage pmsg, string qname, string qmname, int reason)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Deadletter(PoisonMessage,String,String,int)");

			// A missing or blank dead-letter queue fails here, outside the try, so this exception
			// is not wrapped like the put failures below.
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
				// Works on a copy because the caller still uses the original for SendReport. The
				// copy takes over the original buffer array, and the original gets a new array
				// that holds the same streams.
				PoisonMessage pmsg1 = (PoisonMessage)pmsg.Clone();
				pmsg1.SetDestination(qmAttrs.deadLetterQ);

				// The conversion is applied before the header is built, so the header describes
				// the bytes-message body that follows it.
				if (jmsDeadLetterStyle == V7_JMS_DEAD_LETTER_STYLE)
					pmsg1.ConvertToBytesMessage();

				// The header is computed before ChainInDLH rewrites the descriptor's format, so
				// its Format field keeps the message's original format.
				IBM.WMQ.Nmqi.MQDLH dlh = ComputeDLH(pmsg1, qname, qmname, reason);
				pmsg1.ChainInDLH(dlh);
				// The dead-letter copy always gets a new MsgId.
				Put(pmsg1, qmAttrs.deadLetterQ, null, true);
			}
			catch (System.Exception exc)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, exc);
				// Any failure, including a failed header or conversion, is reported as XMSWMQ1080
				// linked to XMSWMQ1079, which in turn links the original exception.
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

		/// <summary>
		/// Opens destname for output, puts the message's descriptor and buffers under syncpoint,
		/// and closes the queue. The put and close results are checked only after the close, so the
		/// handle is released even when the put fails.
		/// </summary>
		private void Put(PoisonMessage pmsg, String destname, String qmname, Boolean newMsgId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Put(PoisonMessage,String,String,bool)");

			MQObjectDescriptor od = ComputeOD(destname, qmname);
			int openOptions = MQC.MQOO_OUTPUT | MQC.MQOO_FAIL_IF_QUIESCING;

			// Passing context keeps the original identity and origin fields. When a subscription
			// queue is set, this option is left off both here and in ComputePMO.
			if (subscriptionQueue == null)
				openOptions |= MQC.MQOO_PASS_ALL_CONTEXT;
				
			Phobj outHobj = env.NewPhobj();
			// An open failure throws here, before any put is attempted.
			mq.MQOPEN(hconn, ref od, openOptions, outHobj, out compCode, out reason);
			CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "DUMMY_PROBEID");

			MQPutMessageOptions pmo = ComputePMO(newMsgId);
			MQMessageDescriptor md = pmsg.MQMD;
			System.IO.MemoryStream[] body = pmsg.GetByteBuffers();
			int len = body.Length;
			((NmqiSP)mq).NmqiPut(hconn, outHobj.HOBJ, md, pmo, body, out compCode, out reason);
			// If the queue manager rejects the context options, the put is retried once without
			// MQPMO_PASS_ALL_CONTEXT, so the message is still delivered with default context.
			if ((compCode == MQC.MQCC_FAILED) && WmqReason.IsContextError(reason))
			{
				pmo.Options &= ~MQC.MQPMO_PASS_ALL_CONTEXT;
				((NmqiSP)mq).NmqiPut(hconn, outHobj.HOBJ, md, pmo, body, out compCode, out reason);
			}

			// The close writes to compCode2 and reason2, so the put result in compCode and reason
			// is kept for the check below.
			mq.MQCLOSE(hconn, outHobj, 0, out compCode2, out reason2);
			// The put is checked first, so a failed put is the error reported even when the close
			// also failed.
			CheckNmqiCallSuccess("MQPUT", "XMSWMQ0030", destname, compCode, reason, "DUMMY_PROBEID");
			CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0030", destname, compCode2, reason2, "DUMMY_PROBEID");

			// Records a syncpoint put with the session so its commit or rollback covers this work.
			session.OperationPerformed( Operation.SYNCPUT, true );

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Put(PoisonMessage,String,String,bool)");
		}
		/// <summary>
		/// Commits or backs out the poison-handling work according to the owner and session type.
		/// forceTransactedCommit only matters for transacted or client-acknowledge sessions.
		/// </summary>
		private void Syncpoint(Boolean commit, Boolean forceTransactedCommit)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Syncpoint(bool)");

			// A connection owner has no session of its own to settle, so the unit of work is
			// committed or backed out on the connection handle directly.
			if (owner is WmqConnection)
			{
				if (commit)
				{
					mq.MQCMIT(hconn, out compCode, out reason);
					// A warning with this specific reason code is counted as a successful commit,
					// so the check below does not throw.
					if((compCode == MQC.MQCC_WARNING) && (reason == 2408)){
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
				// A non-transacted session that is not client-acknowledge owns only this work, so
				// it is settled directly either way.
				if (commit)
					session.Commit(false);
				else
					session.Rollback(false);
			} 
			else if (session.Transacted || (session.AcknowledgeMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE))
			{
				// Transacted and client-acknowledge sessions are never rolled back here. They are
				// committed only when the caller found the session outside a syncpoint.
				if (commit == true && forceTransactedCommit == true)
				{
					session.Commit(false);
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Syncpoint(bool)");
		}

		/// <summary>
		/// Builds the dead-letter header: the original message's data format, where it was meant to
		/// go, the reason, and the current UTC time. The text fields are padded with spaces to
		/// fixed widths.
		/// </summary>
		private IBM.WMQ.Nmqi.MQDLH ComputeDLH(PoisonMessage pmsg, String qname, String qmname, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeDLH(PoisonMessage,String,String,int)");

			MQMessageDescriptor mqmd =  pmsg.MQMD;
			IBM.WMQ.Nmqi.MQDLH dlh = env.NewMQDLH();
			// The character set, encoding and format describe the data that follows the header, so
			// they are copied from the message being wrapped.
			dlh.CodedCharSetId = mqmd.CodedCharacterSetId;
			dlh.Encoding = mqmd.Encoding;
			// Example: a format of "MQSTR" with trailing NULs becomes "MQSTR" plus three spaces,
			// eight characters in all.
			dlh.Format = GetString(mqmd.Format).PadRight(8);
			// A null name is recorded as 48 spaces.
			if (qmname != null)
				dlh.DestQMgrName = qmname.PadRight(48);
			else
				dlh.DestQMgrName = " ".PadRight(48);
			if (qname != null)
				dlh.DestQName = qname.PadRight(48);
			else
				dlh.DestQName = " ".PadRight(48);
			// Padded to 28 characters.
			dlh.PutApplName = "MQ JMS ConnectionConsumer".PadRight(28);
            dlh.PutApplType = MQC.MQAT_JAVA;
			// Each part of the put time comes from the current UTC clock and goes to
			// SetPutDateTime as numbers.
			System.Globalization.GregorianCalendar c = new System.Globalization.GregorianCalendar();
			int year = c.GetYear(System.DateTime.UtcNow);
			int month = c.GetMonth(System.DateTime.UtcNow);
			int date = c.GetDayOfMonth(System.DateTime.UtcNow);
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
		/// <summary>
		/// Sends an exception report when the message's report options request one. Without a reply
		/// queue, the report is dead-lettered with MQRC_UNKNOWN_OBJECT_NAME.
		/// </summary>
		private void SendReport(PoisonMessage pmsg, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendReport(PoisonMessage,int)");

			int report = pmsg.GetReport();
			// Only the three exception-report options count here. The message returns early when
			// none is set.
			int reportExceptionBits = report & (MQC.MQRO_EXCEPTION | MQC.MQRO_EXCEPTION_WITH_DATA 
				| MQC.MQRO_EXCEPTION_WITH_FULL_DATA);

			if (reportExceptionBits == 0) {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendReport(PoisonMessage,int)");
				return;
			}

			MQMessageDescriptor mqmd = pmsg.MQMD;
			// The descriptor is swapped for the report descriptor. The reply-to names are still
			// read from the original descriptor, held in mqmd.
			MQMessageDescriptor mqmd1 = GenerateReportMQMD(mqmd, reason1);
			pmsg.MQMD = mqmd1;

			// open replyToQ
			String replyToQMgr = Trim(GetString(mqmd.ReplyToQueueMgr));
			// Trim maps blank or all-asterisk names to null. Example: a reply queue of 48 spaces
			// counts as absent and leads to dead-lettering.
			String replyToQ = Trim(GetString(mqmd.ReplyToQueue));

			if ((replyToQ == null) || (replyToQ.Length == 0))
				Deadletter(pmsg,replyToQ,replyToQMgr,MQC.MQRC_UNKNOWN_OBJECT_NAME);
			else {
                PoisonMessage msg = null;
				try {
					reason = 0;
					// Despite its name, this flag is passed to Put as newMsgId. The report gets a
					// fresh MsgId unless the sender asked for MQRO_PASS_MSG_ID.
					bool commit = (report & MQC.MQRO_PASS_MSG_ID) != MQC.MQRO_PASS_MSG_ID;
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
					// A non-zero reason means an MQ call inside Put failed, so the report itself
					// is dead-lettered with that reason. Other failures surface as XMSWMQ0029
					// linked to the cause.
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
		/// <summary>
		/// Trims the body to the size the sender asked for. The reply destination is used only for
		/// diagnostics.
		/// </summary>
		private PoisonMessage GenerateReportMessage(PoisonMessage pmsg, WmqDestination replyToQ, int reportExcBits)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GenerateReportMessage(PoisonMessage, WmqDestination,int)");
			// Example: MQRO_EXCEPTION keeps an empty body, MQRO_EXCEPTION_WITH_DATA keeps at most
			// the first 100 bytes, and MQRO_EXCEPTION_WITH_FULL_DATA keeps the whole body.
			switch (reportExcBits)
			{
				case MQC.MQRO_EXCEPTION:
					pmsg.TruncateBody(0);
					break;
				case MQC.MQRO_EXCEPTION_WITH_DATA:
					pmsg.TruncateBody(100);
					break;
				case MQC.MQRO_EXCEPTION_WITH_FULL_DATA:
					break;
				// More than one exception option set at once matches no case. It is recorded as a
				// diagnostic and the body is left whole.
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
		/// <summary>
		/// Builds the descriptor for an exception report. Its feedback carries the failure reason,
		/// and its ids follow the original message's report options.
		/// </summary>
		private MQMessageDescriptor GenerateReportMQMD(MQMessageDescriptor mqmd, int reason1)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");

			MQMessageDescriptor mqmd1 = env.NewMQMD();
            mqmd1.Version = MQC.MQMD_VERSION_2;
            // The report asks for no reports itself, and it never expires.
            mqmd1.Report = 0;
			// A report message, whose feedback field carries the reason the message failed.
			mqmd1.MsgType = MQC.MQMT_REPORT;
            mqmd1.Expiry = MQC.MQEI_UNLIMITED;
			mqmd1.Feedback = reason1;
			mqmd1.Encoding = mqmd.Encoding;
			mqmd1.CodedCharacterSetId = mqmd.CodedCharacterSetId;
			mqmd1.Format = mqmd.Format;
			mqmd1.Priority = mqmd.Priority;
			mqmd1.Persistence = mqmd.Persistence;

			int report = mqmd.Report;

			// Without MQRO_PASS_MSG_ID, MsgId starts empty.
			if ((report & MQC.MQRO_PASS_MSG_ID) == MQC.MQRO_PASS_MSG_ID)
				mqmd1.MsgId = mqmd.MsgId;
			else
				mqmd1.MsgId = MQC.MQMI_NONE;

			// Without MQRO_PASS_CORREL_ID, the original MsgId becomes the report's CorrelId, so
			// the sender can match the report to its message.
			if ((report & MQC.MQRO_PASS_CORREL_ID) == MQC.MQRO_PASS_CORREL_ID)
				mqmd1.CorrelId = mqmd.CorrelId;
			else
				mqmd1.CorrelId = mqmd.MsgId;

			mqmd1.BackoutCount = 0;

			// GetBytes pads with NUL characters, so the reply queue holds a single space followed
			// by NULs.
			Byte[] replyToQueue = new Byte[MQC.MQ_Q_NAME_LENGTH];
			GetBytes(" ", ref replyToQueue);
			mqmd1.ReplyToQueue = replyToQueue;

			// Replies to the report would go back to this connection's queue manager. Longer names
			// are cut to the field length.
			Byte[] replyToQueueMgr = new Byte[MQC.MQ_Q_MGR_NAME_LENGTH];
			GetBytes(owner.GetConnection().GetQueueManagerName(), ref replyToQueueMgr);
			mqmd1.ReplyToQueueMgr = replyToQueueMgr;

            mqmd1.PutApplType = MQC.MQAT_JAVA;

			Byte[] putApplName = new Byte[MQC.MQ_PUT_APPL_NAME_LENGTH];
			GetBytes("MQ JMS Connection Consumer", ref putApplName);
			mqmd1.PutApplName = putApplName;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "GenerateReportMQMD(MQMessageDescriptor,int)");
			return mqmd1;
		}

		/// <summary>
		/// Builds an object descriptor for a local queue. The queue manager name is the one passed
		/// in, else the destination's non-empty queue manager property, else left as the new
		/// descriptor has it.
		/// </summary>
		internal MQObjectDescriptor ComputeOD(String destname, String qmname)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputeOD(String,String)");

			MQObjectDescriptor od = env.NewMQOD();

			if (qmname != null)
				od.ObjectQMgrName = qmname;
			else {
				if (destination.PropertyExists(WmqConstants.XMSC_WMQ_QUEUE_MANAGER)) {
					string qm = destination.GetStringProperty(WmqConstants.XMSC_WMQ_QUEUE_MANAGER);
					if ((qm != null) && (qm.Length > 0))
						od.ObjectQMgrName = qm;
				}
			}

			od.ObjectType = MQC.MQOT_Q;
			od.ObjectName = destname;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputeOD(String,String)");
			return od;
		}
		/// <summary>
		/// Builds the put options: always under syncpoint, passing context unless there is a
		/// subscription queue, and with a new MsgId when asked.
		/// </summary>
		private MQPutMessageOptions ComputePMO(bool newMsgId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ComputePMO(bool)");

			MQPutMessageOptions pmo = env.NewMQPMO();

			int pmOptions = MQC.MQPMO_SYNCPOINT;

			if (subscriptionQueue == null)
				pmOptions |= MQC.MQPMO_PASS_ALL_CONTEXT;

			if (newMsgId)
				pmOptions |= MQC.MQPMO_NEW_MSG_ID;

            pmo.Options = pmOptions;

			// The consumer's input handle supplies the context that MQPMO_PASS_ALL_CONTEXT copies
			// from.
			pmo.Context = consumersHobj.Handle;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ComputePMO(bool)");
			return pmo;
		}

		/// <summary>
		/// Returns the trimmed text, or null when the text is null, empty, whitespace or only
		/// asterisks. Example: " Q1 " gives "Q1", and "  ** " gives null.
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

			String trimmed = text.Trim();

			if (trimmed.Length == 0) {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Trim(String)");
				return null;
			}

			// Returns as soon as any character is not an asterisk. Reaching the end of the loop
			// means every character was one.
			for (int i = 0; i < trimmed.Length; i++)
				if (trimmed.ToCharArray()[i] != '*') {
					if (tc.EntryEnabled)
						Tr.Exit(tc, "Trim(String)");
					return trimmed;
				}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Trim(String)");
			return null;
		}

		/// <summary>
		/// Throws an XMSException with the given message id when an MQ call did not end with
		/// MQCC_OK and MQRC_NONE. The exception is linked to an MQException carrying both codes.
		/// </summary>
		internal void CheckNmqiCallSuccess(string method, string messageid, string targetDestination,
			int completionCode, int reason1, string probeid)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckNmqiCallSuccess(String, String, String ,int , int, String)");

			try {
				// A warning with a non-zero reason also throws, because either condition triggers
				// the failure path.
				if ((reason1 != MQC.MQRC_NONE) || (completionCode != MQC.MQCC_OK))	{
					// Combinations of completion code and reason that WmqReason flags as
					// impossible also get a diagnostic record before the exception is thrown.
					if (WmqReason.IsImpossibleReason(completionCode, reason1))	{
						Hashtable ht = FfstInfo();
						ht.Add("method", method);
						ht.Add("target destination", targetDestination);
						FFDCFilter.WriteFFST("CheckNmqiCallSuccess", probeid, tc, ht);
					}

					IBM.WMQ.MQException mqe; 
					// The environment's last exception, when present, is kept as the MQException's
					// cause.
					if (env.LastException != null) mqe = new IBM.WMQ.MQException(completionCode, reason1, env.LastException);
					else mqe = new IBM.WMQ.MQException(completionCode, reason1);

					// When the reason means the connection is broken, the connection's exception
					// listener is driven first. The failure is still thrown to the caller.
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

		/// <summary>
		/// Collects the state of this instance for diagnostic records. Callers add their own keys,
		/// which must differ from these because Hashtable.Add throws on duplicate keys.
		/// </summary>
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

		/// <summary>
		/// Decodes the bytes as ASCII and strips trailing NULs but not spaces. A null array makes
		/// it throw.
		/// </summary>
		internal static string GetString(byte[] value)
		{
			return  System.Text.Encoding.ASCII.GetString(value, 0, value.Length).TrimEnd('\0');
		}
		/// <summary>
		/// Writes value as ASCII into buffer and fills the rest with NULs. Longer text is cut to
		/// the buffer length. Example: "QM1" into 48 bytes gives "QM1" and 45 NULs.
		/// </summary>
		internal static  void GetBytes(String value, ref byte[] buffer)
		{
			System.Text.Encoding.ASCII.GetBytes(value.PadRight(buffer.Length, '\0'), 0, buffer.Length, buffer, 0);
		}
	}

  /// <summary>
  /// Holds a destination's backout threshold, backout requeue queue name and base queue name, read
  /// once through MQINQ.
  /// </summary>
  class DestinationAttrs
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(WmqConnectionFactory),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");


 
   internal WmqPoison enclosingInstance;
   internal int compCode;
   internal int reason;
    /// <summary>
    /// Leaves every attribute at its default: threshold 0 and null names.
    /// </summary>
    public DestinationAttrs(WmqPoison wmqPoisonInstance)
	{
      if (tc.EntryEnabled)
        Tr.Entry(tc, "DestinationAttrs()_ctor");
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "DestinationAttrs()_ctor");
	}

    /// <summary>
    /// Blank names are stored as null, never as empty strings.
    /// </summary>
    internal int BOThresh;
    internal string BORQName;
    internal string baseQName;

    /// <summary>
    /// depth is 1 for the first lookup. When the destination is an alias, a second lookup at depth
    /// 2 reads the base queue, so at most one alias level is followed.
    /// </summary>
    public DestinationAttrs(WmqPoison handle, Hobj hObj, string destname, bool isQueue, int depth) 
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "DestinationAttrs(String,Boolean,int)_ctor");

      Hobj localhObj = hObj;
      Phobj poHobj = null;
      enclosingInstance = handle;
      int ccsid = 0;
      int ioType = 0; 
      // A queue with no handle supplied is opened for inquire only. Otherwise the consumer's own
      // input handle is inquired.
      if ((isQueue == true) && (localhObj == null))
      {
        poHobj = enclosingInstance.env.NewPhobj();
        MQObjectDescriptor od = enclosingInstance.ComputeOD(destname, null);
        int openOptions = MQC.MQOO_INQUIRE + MQC.MQOO_FAIL_IF_QUIESCING;
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQOPEN in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((poHobj != null) && (poHobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQOPEN in DestinationAttrs = " + poHobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                      ref od,
                      openOptions,
                      poHobj,
                      out compCode,
                      out reason);

        // This check is outside the try below, so an open failure reaches the caller unwrapped,
        // linked directly to its MQException.
        enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "XN00S008");

        // Reference the newly opened handle
        localhObj = poHobj.HOBJ;
      }
      else
      {
        localhObj = enclosingInstance.consumersHobj;
      }
     

      try
      {
        // find out about the queue's attributes
        int[] inqAttrs = { MQC.MQIA_BACKOUT_THRESHOLD, MQC.MQIA_Q_TYPE, MQC.MQCA_BACKOUT_REQ_Q_NAME, MQC.MQCA_BASE_Q_NAME };
        // The integer values come back in selector order (threshold, then queue type). The two
        // 48-byte names are packed one after the other into chars.
        int[] ints = new int[2];
        byte[] chars = new byte[MQC.MQ_Q_NAME_LENGTH * 2];

        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQINQ in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if (localhObj != null)
          {
            Tr.Debug(tc, "Hobj value before MQINQ in DestinationAttrs = " + localhObj.Handle);
          }
        }     
        enclosingInstance.mq.MQINQ(enclosingInstance.hconn,
                     localhObj,
                     inqAttrs.Length, inqAttrs,
                     ints.Length, ints,
                     chars.Length, chars,
                     out compCode,
                     out reason);

        // MQRC_SELECTOR_NOT_FOR_TYPE is accepted, so a queue type that lacks some of these
        // attributes does not fail the lookup.
        if (reason != MQException.MQRC_NONE && reason != MQException.MQRC_SELECTOR_NOT_FOR_TYPE)
        { 
          enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0030", destname, compCode, reason, "XN00S009");
        }

        ioType = ints[1];

        // if we got a model from the queue get it's attributes instead
        if (ioType == MQC.MQQT_MODEL)
        {
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQCLOSE in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if ((poHobj != null) && (poHobj.HOBJ != null))
            {
              Tr.Debug(tc, "Hobj value before MQCLOSE in DestinationAttrs = " + poHobj.HOBJ.Handle);
            }
          }
          // For a model queue, the first handle is closed and the name is reopened for input as
          // well as inquire. The backout settings are then read from the queue that open produces.
          enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, poHobj, 0, out compCode, out reason);
          localhObj = null;
          poHobj = null;
          poHobj = enclosingInstance.env.NewPhobj();
          MQObjectDescriptor od = enclosingInstance.ComputeOD(destname, null);
          int openOptions = MQC.MQOO_INPUT_AS_Q_DEF + MQC.MQOO_INQUIRE + MQC.MQOO_FAIL_IF_QUIESCING;
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQOPEN in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if ((poHobj != null) && (poHobj.HOBJ != null))
            {
              Tr.Debug(tc, "Hobj value before MQOPEN in DestinationAttrs = " + poHobj.HOBJ.Handle);
            }
          }
          enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                        ref od,
                        openOptions,
                        poHobj,
                        out compCode,
                        out reason);

          enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0030", destname, compCode, reason, "XN00S008");

          // Reference the newly opened handle
          localhObj = poHobj.HOBJ;

          // find out about the model's backout queue and threshold
          if (tc.DebugEnabled)
          {
            if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
            {
              Tr.Debug(tc, "Hconn value before MQINQ in DestinationAttrs = " + enclosingInstance.hconn.Value);
            }
            if (localhObj != null)
            {
              Tr.Debug(tc, "Hobj value before MQINQ in DestinationAttrs = " + localhObj.Handle);
            }
          }
          enclosingInstance.mq.MQINQ(enclosingInstance.hconn,
                       localhObj,
                       inqAttrs.Length, inqAttrs,
                       ints.Length, ints,
                       chars.Length, chars,
                       out compCode,
                       out reason);

          if (reason != MQException.MQRC_NONE && reason != MQException.MQRC_SELECTOR_NOT_FOR_TYPE)
          { 
            enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0030", destname, compCode, reason, "XN00S009");
          }

          ioType = ints[1];

        }

        // The threshold from whichever inquiry ran last is kept. The alias step below may replace
        // it.
        BOThresh = ints[0];
        ccsid = enclosingInstance.hconn.Ccsid;

        // Converted using the queue manager's character set, then trimmed. An all-blank name
        // becomes null, which BackoutRequeue treats as no backout queue.
        BORQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, 0, MQC.MQ_Q_NAME_LENGTH);
        if (BORQName != null)
        {
          BORQName = BORQName.Trim();
          if (BORQName.Length == 0)
            BORQName = null;
        }

        baseQName = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, MQC.MQ_Q_NAME_LENGTH, MQC.MQ_Q_NAME_LENGTH);
        if (baseQName != null)
        {
          baseQName = baseQName.Trim();
          if (baseQName.Length == 0)
            baseQName = null;
        }
      }
      catch (System.Exception nmqiE)
      {
        // Every failure inside the try, including failed MQINQ checks, is rethrown as XMSWMQ0033
        // linked to the original exception.
        if (tc.DebugEnabled) Tr.Exception(tc, nmqiE);

        Hashtable ht = new Hashtable();
        ht.Add("XMSC_DESTINATION_NAME", destname);
        ht.Add("CCSID", ccsid);

        // Make an XMSException and link in the nmqiException
        XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0033");
        e.LinkedException = nmqiE;
        if (tc.EntryEnabled) Tr.Exit(tc, "DestinationAttrs(String,Boolean,int)_ctor via Exception");
        throw e;
      }

      // Close the queue we opened (if we opened it)
      if ((isQueue == true) && (poHobj != null) && (poHobj.HOBJ != null) && (poHobj.HOBJ.Handle != -1))
      {
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQCLOSE in DestinationAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((poHobj != null) && (poHobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQCLOSE in DestinationAttrs = " + poHobj.HOBJ.Handle);
          }
        }
        // Only a handle opened here is closed, never the consumer's. A handle value of -1 is
        // skipped.
        enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, poHobj, 0, out compCode, out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0030", destname, compCode, reason, "XN00S00A");

      }


      // An alias takes its backout queue and threshold from its base queue, looked up one level
      // deep with a freshly opened handle.
      if (ioType == MQC.MQQT_ALIAS && baseQName != null && depth == 1)
      {
        try
        {
          DestinationAttrs targetAttrs = new DestinationAttrs(enclosingInstance, null, baseQName, isQueue, depth + 1);
          BORQName = targetAttrs.BORQName;
          BOThresh = targetAttrs.BOThresh;
        }
        catch (XMSException e)
        {
          // Filter those MQException(s) that fall in a certain category (such that the JMS application can observe).
          MQException mqe = (MQException)e.LinkedException;
          // Lack of authority on the base queue sets the threshold to 0, which turns off the
          // threshold check while keeping the alias's own backout queue name. Any other failure
          // propagates.
          if (mqe != null && mqe.Reason == MQC.MQRC_NOT_AUTHORIZED)
          {
            // Ignore this MQException - act as though nothing is wrong.
            // This is the only MQException condition that we will currently
            // recognize.
            BOThresh = 0;
          }
          else
          {
            // Any other unexpected exception should be allowed to surface, to
            // be handled by the callers of the ADMIN classes.
            throw;
          }
        }
      }
      if (tc.EntryEnabled)
          Tr.Exit(tc, "DestinationAttrs(String,Boolean,int)_ctor");
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder(base.ToString());
      sb.Append(" BOThresh:" + BOThresh);
      sb.Append(" BORQName:" + (BORQName==null ? "<null>" : BORQName));
      sb.Append(" baseQName:" + (baseQName==null ? "<null>" : baseQName));
      return sb.ToString();
    }
  }

  /// <summary>
  /// Holds the queue manager's dead-letter queue name. It is read once in the constructor, which
  /// opens the queue manager object, inquires and closes it.
  /// </summary>
  class QmAttrs
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(QmAttrs),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");


    
    internal WmqPoison enclosingInstance;
    internal int compCode;
    internal int reason;
    public QmAttrs(WmqPoison wmqPoisonInstance)
	{
      if (tc.EntryEnabled)
        Tr.Entry(tc, "QmAttrs()");
      enclosingInstance = wmqPoisonInstance;
      // A queue manager descriptor needs no object name, only the object type.
      Phobj hobj = enclosingInstance.env.NewPhobj();
      MQObjectDescriptor od = enclosingInstance.env.NewMQOD();
      od.ObjectType = MQC.MQOT_Q_MGR;
      int openOptions = MQC.MQOO_INQUIRE + MQC.MQOO_FAIL_IF_QUIESCING;
      if (tc.DebugEnabled)
      {
        if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
        {
          Tr.Debug(tc, "Hconn value before MQOPEN in QmAttrs = " + enclosingInstance.hconn.Value);
        }
        if ((hobj != null) && (hobj.HOBJ != null))
        {
          Tr.Debug(tc, "Hobj value before MQOPEN in QmAttrs = " + hobj.HOBJ.Handle);
        }
      }
      enclosingInstance.mq.MQOPEN(enclosingInstance.hconn,
                    ref od,
               openOptions,
               hobj,
               out compCode,
               out reason);
      
      // This open check is outside the try, so its failure is thrown unwrapped. Failures inside
      // the try are rethrown as XMSWMQ0034.
      enclosingInstance.CheckNmqiCallSuccess("MQOPEN", "XMSWMQ0031", null, compCode, reason, "XN00S00B");
          
      int ccsid = 0;
      try 
      {
        // Only one character attribute is requested, so no integer array is passed.
        int[] inqAttrs = { MQC.MQCA_DEAD_LETTER_Q_NAME };
        byte[] chars = new byte[MQC.MQ_Q_NAME_LENGTH];
        
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQINQ in QmAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((hobj != null) && (hobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQINQ in QmAttrs = " + hobj.HOBJ.Handle);
          }
        }
        enclosingInstance.mq.MQINQ(enclosingInstance.hconn, hobj.HOBJ,
               inqAttrs.Length, inqAttrs,
               0, null,
               chars.Length, chars,
               out compCode,
               out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQINQ", "XMSWMQ0031", null, compCode, reason, "XN00S00C");

        ccsid = enclosingInstance.hconn.Ccsid;
          
        // Trimmed, so an all-blank name becomes an empty string. Deadletter then refuses both null
        // and empty names.
        deadLetterQ = NmqiTools.QmgrBytesToString(enclosingInstance.hconn, chars, 0, MQC.MQ_Q_NAME_LENGTH);
        deadLetterQ = deadLetterQ.Trim();
      }
      catch (System.Exception nmqiE)
      { 
        if (tc.DebugEnabled) Tr.Exception(tc, nmqiE);

        Hashtable ht = new Hashtable();
        ht.Add("CCSID", ccsid);

        // Make an XMSException and link in the nmqiException
        XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ0034");
        e.LinkedException = nmqiE;      
        throw e;
      }
      finally
      {
        // close the queue manager object
        if (tc.DebugEnabled)
        {
          if ((enclosingInstance != null) && (enclosingInstance.hconn != null))
          {
            Tr.Debug(tc, "Hconn value before MQCLOSE in QmAttrs = " + enclosingInstance.hconn.Value);
          }
          if ((hobj != null) && (hobj.HOBJ != null))
          {
            Tr.Debug(tc, "Hobj value before MQCLOSE in QmAttrs = " + hobj.HOBJ.Handle);
          }
        }
        // Closed in finally, so the queue manager handle is released whether or not the inquiry
        // succeeded.
        enclosingInstance.mq.MQCLOSE(enclosingInstance.hconn, hobj, 0, out compCode, out reason);

        enclosingInstance.CheckNmqiCallSuccess("MQCLOSE", "XMSWMQ0031", null, compCode, reason, "XN00S00D");

        if (tc.EntryEnabled)
            Tr.Exit(tc, "QmAttrs()");
      }
	}

    internal string deadLetterQ;

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder(base.ToString());
      sb.Append(" deadLetterQ:" + (deadLetterQ==null ? "<null>" : deadLetterQ));
      return sb.ToString();
    }
  }

  /// <summary>
  /// Holds a poison message in one of two forms. One is a message object (wmqMsg). The other is a
  /// raw descriptor plus byte buffers (mqmd, buffers). Each conversion rebuilds one form from the
  /// other and drops the form it came from.
  /// </summary>
  class PoisonMessage : WmqPoison, System.ICloneable
  {
    private static readonly TraceComponent tc =
        Tr.Register(typeof(WmqConnectionFactory),
                                 "WMQClient",
                                 "IBM.XMS.NLS.CWSMQMessages");

    
    #region Cluster source
    /// <summary>
    /// Sets only the message object. The owning handler is left null.
    /// </summary>
    public PoisonMessage(WmqMessage msg)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(WmqMessage)");
      wmqMsg = msg;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(WmqMessage)");
    }

    #endregion
    #region Local source
    /// <summary>
    /// In the current form, either wmqMsg or the mqmd and buffers pair is set. Many members first
    /// call GetWmqMessage or CalculateMqmdAndBuffers to bring the needed form up to date.
    /// </summary>
    private WmqMessage wmqMsg;
    private MQMessageDescriptor mqmd;
    private MemoryStream[] buffers;
    #endregion

    #region outgoing poison message
    public PoisonMessage(WmqMessage msg, WmqPoison wmqPoisonInstance)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(WmqMessage)");
      wmqMsg = msg;
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(WmqMessage)");
    }
    #endregion

    #region common between types
    /// <summary>
    /// targetDestination is written into the message as its destination when it is marshalled.
    /// enclosingInstance supplies the session, destination, environment and captured ids.
    /// </summary>
    private string targetDestination;
    private WmqPoison enclosingInstance;
    #endregion

    #region incoming poison message
    /// <summary>
    /// Wraps a message received in raw form; the object form is built from the descriptor and
    /// buffers by GetWmqMessage. A message with no body buffers starts as an empty null message.
    /// </summary>
    public PoisonMessage(MQMessageDescriptor mqmd,
                         MemoryStream[] msgBuffers,
                         WmqPoison wmqPoisonInstance)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "PoisonMessage(MQMessageDescriptor,byte[])");
      wmqMsg = (msgBuffers == null) ? new WmqNullMessage() : null;
      this.mqmd = mqmd;
      this.buffers = msgBuffers;
      enclosingInstance = wmqPoisonInstance;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "PoisonMessage(MQMessageDescriptor,byte[])");
    }
    #endregion

    /// <summary>
    /// Returns the object form. Raw bytes are decoded through the receive marshaller, using the
    /// handler's session and destination. The raw form is dropped afterwards in every case.
    /// </summary>
    public WmqMessage GetWmqMessage()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "GetWMQMessage()");

      if (wmqMsg == null)
      {
        WmqReceiveMarshal mar = new WmqReceiveMarshal();

        // calculate message length - 'should' only be one buffer...
        int length = 0;
        // Total length of all non-null buffers. Example: streams of 10 and 20 bytes give a 30-byte
        // array, and the second stream is copied at offset 10.
        foreach (MemoryStream b in buffers)
          if (b != null) length += (int)b.Length;

        // create target data array
        byte[] databytes = new byte[length];
        int offset = 0;

        // copy source bytes
        if (buffers != null)
        {
          foreach (MemoryStream b in buffers)
          {
            // GetBuffer can return an array longer than the stream, so only Length bytes are
            // copied.
            System.Buffer.BlockCopy(b.GetBuffer(), 0, databytes, offset, (int)b.Length);
            offset += (int)b.Length;
          }

          // set up the source message
          mar.ImportMQMDMesageBuffer(enclosingInstance.session, enclosingInstance.destination,
                                     mqmd, databytes, 0, databytes.Length);

          // export the target message
          wmqMsg = mar.ExportProviderMessage();
        }
      }
      // Cleared even when wmqMsg already existed, so the next MQMD or buffer request re-marshals
      // from the object.
      mqmd = null;
      buffers = null;
      if (tc.EntryEnabled)
          Tr.Exit(tc, "GetWMQMessage()");
      return wmqMsg;
    }

    /// <summary>
    /// Must be called before the raw form is built, because the name is only applied while
    /// marshalling.
    /// </summary>
    public void SetDestination(string dest)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "SetDestination(String)");
      targetDestination = dest;
    }

    /// <summary>
    /// Builds the raw form from the message object through the send marshaller, unless both parts
    /// already exist. Afterwards wmqMsg is null, so later edits need GetWmqMessage first.
    /// </summary>
    public void CalculateMqmdAndBuffers()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "CalculateMqmdAndBuffers()");

      if ((buffers == null) || (mqmd == null))
      {
        WmqSendMarshal mar = new WmqSendMarshal();
        mar.AttachedToPoisonMsgHandler = true;
        mar.ImportProviderMessage(enclosingInstance.session,
                                  wmqMsg, enclosingInstance.destination);
        // When no destination was set, the one-character name "x" is written as the message's
        // destination.
        if (targetDestination == null)
          targetDestination = "x";
        wmqMsg.JMSDestinationAsString = targetDestination;
        mqmd = mar.ExportMQMD();
     
        // The first three characters of the id are skipped and the rest is read as hex pairs.
        // Example: a three-character prefix followed by "0A1B" puts 0x0A and 0x1B in the first two
        // MsgId bytes, and the rest stay zero.
        if ( enclosingInstance.jmsMsgId != null ) 
        {
          byte[] msgIdBytes = new byte[mqmd.MsgId.Length];
          int jmsMsgIdLength = enclosingInstance.jmsMsgId.Length;
          char[] sbNoPrefix = enclosingInstance.jmsMsgId.ToCharArray(3, jmsMsgIdLength-3);
          int idx = 0;
          int msgIdBytesIdx = 0;
          while (idx < sbNoPrefix.Length) 
          { 
            String str = new String(sbNoPrefix,idx,2);
            msgIdBytes[msgIdBytesIdx] = Convert.ToByte(str,16);
            idx = idx + 2;
            msgIdBytesIdx ++; 
          }
          mqmd.MsgId = msgIdBytes;
          // Cleared so that the id is applied only once. Later marshalling of this or another
          // message keeps the marshaller's id.
          enclosingInstance.jmsMsgId = null;
        }   
  
        // Same conversion as for the message id, applied to the correlation id.
        if ( enclosingInstance.jmsCorrelId != null ) 
        {
          byte[] correlIdBytes = new byte[mqmd.CorrelId.Length];
          int jmsCorrelIdLength = enclosingInstance.jmsCorrelId.Length;
          char[] sbNoPrefix = enclosingInstance.jmsCorrelId.ToCharArray(3, jmsCorrelIdLength-3);
          int idx = 0;
          int correlIdBytesIdx = 0;
          while (idx < sbNoPrefix.Length) 
          { 
            String str = new String(sbNoPrefix,idx,2);
            correlIdBytes[correlIdBytesIdx] = Convert.ToByte(str,16);            
            idx = idx + 2;
            correlIdBytesIdx ++; 
          }
          mqmd.CorrelId = correlIdBytes;      
          enclosingInstance.jmsCorrelId = null;
        }
      
        // The buffers hold the body produced by the same marshaller that produced mqmd.
        buffers = mar.ExportMessageBuffers();        
      }
      wmqMsg = null;

      if (tc.EntryEnabled)
          Tr.Exit(tc, "CalculateMqmdAndBuffers()");
    }

    /// <summary>
    /// Reading this property may marshal the object form first, and then clears wmqMsg.
    /// </summary>
    public MQMessageDescriptor MQMD
    {
      get
      {
        CalculateMqmdAndBuffers();
        if (tc.DebugEnabled) Tr.Debug(tc, "get_MQMD", mqmd);
        return mqmd;
      }
      // Replacing the descriptor leaves the buffers as they are, so the new descriptor must
      // describe the same body.
      set
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "set_MQMD", mqmd); 
        mqmd = value;
      }
    }

    /// <summary>
    /// Like MQMD, this may marshal the object form first and clear wmqMsg.
    /// </summary>
    internal MemoryStream[] GetByteBuffers()
    {
      CalculateMqmdAndBuffers();
      if (tc.DebugEnabled) Tr.Debug(tc, "GetByteBuffers()", buffers);
      return buffers;
    }

    /// <summary>
    /// Conversion method for poison messages onto the DMQ.
    /// The JOMS facility has concluded that these messages need to be converted into
    /// type wmqBytesMessage and deposited in this form.
    /// This method resets the MQMD and Byte Buffers such that they will re-calculate
    /// when the target PoisonMessage object invokes CalculateMqmdAndBuffers().
    /// </summary>
    internal void ConvertToBytesMessage()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "ConvertToBytesMessage()");
      GetWmqMessage();
      if (wmqMsg is WmqBytesMessage)
      {
        if (tc.EntryEnabled)
            Tr.Exit(tc, "ConvertToBytesMessage()");
        return;
      }

      WmqBytesMessage msg = new WmqBytesMessage();
      Duplicate(wmqMsg, msg);
      wmqMsg = msg;

      if (tc.EntryEnabled)
          Tr.Exit(tc, "ConvertToBytesMessage()");
    }

    /// <summary>
    /// Copies every property, the JMS header fields and the body from src into tgt. The body is
    /// exported and imported with the source's encoding and character-set properties.
    /// </summary>
    internal void Duplicate(WmqMessage src, WmqMessage tgt)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "Duplicate(WmqMessage,WmqMessage)");

      // copy the properties across
      IEnumerator names = src.PropertyNames;
      string key;
      object value;
      while (names.MoveNext())
      {
        key = (string)names.Current;
        value = src.GetObjectProperty(key);
        tgt.SetObjectProperty(key, value);
      }

      // copy the JMS headers across
      tgt.JMSCorrelationID = src.JMSCorrelationID;
      tgt.JMSDeliveryMode = src.JMSDeliveryMode;
      tgt.JMSDestinationAsString = src.JMSDestinationAsString;
      tgt.JMSExpiration = src.JMSExpiration;
      tgt.JMSMessageID = src.JMSMessageID;
      tgt.JMSPriority = src.JMSPriority;
      tgt.JMSRedelivered = src.JMSRedelivered;
      tgt.JMSReplyToAsString = src.JMSReplyToAsString;
      tgt.JMSTimestamp = src.JMSTimestamp;
      tgt.JMSType = src.JMSType;

      // copy the body across....
      int encoding = src.GetIntProperty("JMS_IBM_Encoding");
      int ccsid = src.GetIntProperty("JMS_IBM_Character_Set");
      byte[] body = src.ExportBody(encoding, ccsid);
      tgt.ImportBody(body, 0, -1, encoding, ccsid);

      if (tc.EntryEnabled)
          Tr.Exit(tc, "Duplicate(WmqMessage,WmqMessage)");
    }

    /// <summary>
    /// Puts the serialized dead-letter header in front of the body buffers and marks the
    /// descriptor's format as a dead-letter header. The header's own fields describe the original
    /// data.
    /// </summary>
    internal void ChainInDLH(MQDLH dlh)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "ChainInDLH(MQDLH)");
      CalculateMqmdAndBuffers();
      // Done after CalculateMqmdAndBuffers, so the format change lands in the descriptor that will
      // be sent.
      mqmd.Format = System.Text.Encoding.ASCII.GetBytes(MQC.MQFMT_DEAD_LETTER_HEADER);
      int encoding = mqmd.Encoding;
      int ccsid = mqmd.Ccsid;

      byte[] dlhBytes = new byte[dlh.GetLength()];
      dlh.WriteStruct(dlhBytes, 0);

      int lengthOfBufferChain = 0;
      foreach (MemoryStream b in buffers)
        lengthOfBufferChain = lengthOfBufferChain + 1;
      // One extra slot at the front for the header. Example: one body buffer gives [header, body].
      // Null body entries are skipped, leaving their slots null at the end.
      MemoryStream[] newbuffers = new MemoryStream[lengthOfBufferChain+1];
      int count = 0;
      newbuffers[count]=new MemoryStream(dlhBytes.Length);
      newbuffers[count].Write(dlhBytes,0,dlhBytes.Length);
      count++;
      foreach (MemoryStream b in buffers)
      {
        if (b!=null)
        {
          newbuffers[count]=b;
          count++;
        }
      }
      buffers=newbuffers;
			
      if (tc.EntryEnabled)
          Tr.Exit(tc, "ChainInDLH(MQDLH)", dlh);
    }

    /// <summary>
    /// Reads the report options, building the raw form first if needed.
    /// </summary>
    internal int GetReport()
    {
      CalculateMqmdAndBuffers();
      int report = mqmd.Report;
      if (tc.DebugEnabled) Tr.Debug(tc, "GetReport()", report);
      return report;
    }

    /// <summary>
    /// Cuts the body to at most length bytes, working on the object form. A length of 0 empties the
    /// body.
    /// </summary>
    internal void TruncateBody(int length)
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "TruncateBody(int)");

      GetWmqMessage();
      // After an empty body, mqmd and buffers are cleared so the next request rebuilds them from
      // the emptied message.
      if (length == 0)
      {
        wmqMsg.ClearBody();
        mqmd = null;
        buffers = null;
      }
      else
      {
        int encoding = wmqMsg.GetIntProperty("JMS_IBM_Encoding");
        int ccsid = wmqMsg.GetIntProperty("JMS_IBM_Character_Set");
        byte[] body = wmqMsg.ExportBody(encoding, ccsid);
        // Example: a 250-byte body with length 100 keeps bytes 0 to 99. A 60-byte body is left
        // unchanged.
        if (body.Length > length)
        {
          byte[] newbody = new byte[length];
          System.Array.Copy(body, 0, newbody, 0, length);
          wmqMsg.ClearBody();
          wmqMsg.ImportBody(newbody, 0, -1, encoding, ccsid);
        }
      }
      if (tc.EntryEnabled)
          Tr.Exit(tc, "TruncateBody(int)");
    }

    /// <summary>
    /// Copies every descriptor field into a new descriptor for the clone. The clone takes this
    /// instance's buffer array, and this instance gets a shallow copy holding the same streams. On
    /// an XMSException it writes a diagnostic record and returns null.
    /// </summary>
    public object Clone()
    {
      if (tc.EntryEnabled)
          Tr.Entry(tc, "Clone()");

      PoisonMessage result = null;

      try
      {
        CalculateMqmdAndBuffers();
        MQMessageDescriptor mqmd1 = enclosingInstance.env.NewMQMD();
        mqmd1.AccountingToken = mqmd.AccountingToken;
        mqmd1.ApplIdentityData = mqmd.ApplIdentityData;
        mqmd1.ApplOriginData = mqmd.ApplOriginData;
        mqmd1.BackoutCount = mqmd.BackoutCount;
        mqmd1.CodedCharacterSetId = mqmd.CodedCharacterSetId;
        mqmd1.CorrelId = mqmd.CorrelId;
        mqmd1.Encoding = mqmd.Encoding;
        mqmd1.Expiry = mqmd.Expiry;
        mqmd1.Feedback = mqmd.Feedback;
        mqmd1.Format = mqmd.Format;
        mqmd1.GroupID = mqmd.GroupID;
        mqmd1.MsgFlags = mqmd.MsgFlags;
        mqmd1.MsgId = mqmd.MsgId;
        mqmd1.MsgSequenceNumber = mqmd.MsgSequenceNumber;
        mqmd1.MsgType = mqmd.MsgType;
        mqmd1.Offset = mqmd.Offset;
        mqmd1.OriginalLength = mqmd.OriginalLength;
        mqmd1.Persistence = mqmd.Persistence;
        mqmd1.Priority = mqmd.Priority;
        mqmd1.PutApplName = mqmd.PutApplName;
        mqmd1.PutApplType = mqmd.PutApplType;
        mqmd1.PutDate = mqmd.PutDate;
        mqmd1.PutTime = mqmd.PutTime;
        mqmd1.ReplyToQueue = mqmd.ReplyToQueue;
        mqmd1.ReplyToQueueMgr = mqmd.ReplyToQueueMgr;
        mqmd1.Report = mqmd.Report;
        mqmd1.UserID = mqmd.UserID;
        mqmd1.Version = mqmd.Version;
        // Array.Clone is shallow, so both instances share the MemoryStream objects. Only the
        // arrays are separate, and ChainInDLH on the clone replaces its array without touching
        // this one.
        object databufferarray = this.buffers.Clone();
        result = new PoisonMessage(mqmd1, this.buffers, enclosingInstance);
        databufferarray = buffers.Clone();
        this.buffers = (MemoryStream[])databufferarray;
      }
      catch (XMSException e)
      {
        // A clone failure becomes a null result. Deadletter then fails when it uses that null, and
        // wraps the failure in its usual exceptions.
        if (tc.EntryEnabled)
          Tr.Exception(tc, e);
        Hashtable ht = FfstInfo();
        ht.Add("exception", e);
        FFDCFilter.WriteFFST("Clone()", "DUMMY_PROBEID", null, null);
      }
      
      if (tc.EntryEnabled)
          Tr.Exit(tc, "Clone()", result);
      return result;
    }

    /// <summary>
    /// Describes the current state for tracing. Any exception while building the text adds
    /// "Unknown" instead of propagating.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      try
      {
        sb.Append(base.ToString());
        sb.Append(" mqmd=" + ((mqmd == null) ? "<null>" : mqmd.ToString()));
        // Only the first buffer is written out, as hex.
        if (buffers == null)
        {
          sb.Append("<null>");
        }
        else
          BinToHex.Convert(buffers[0].GetBuffer(), 0, (int)buffers[0].Length, sb);
        sb.Append(" wmqMsg=" + ((wmqMsg == null) ? "<null>" : wmqMsg.ToString()));
        sb.Append(" targetDestination=" + ((targetDestination == null) ? "<null>" : targetDestination));
      }
      catch (System.Exception e)
      {
        sb.Append("Unknown");
        if (tc.DebugEnabled) Tr.Exception(tc, e);
      }
      return sb.ToString();
    }
  }
}
