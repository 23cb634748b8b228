/*
 * Message layer above the headers. It constructs outbound messages or wraps inbound ones, keeps
 * its own length estimate, and makes copies. Sent and Received copy the message object and rebuild
 * a message of the same runtime class through CreateNew; only Sent carries the length estimate
 * over, after which it drops its own. MakeInboundJmsMessage turns a JMS-typed message into the JMS
 * form, using the WMQI JMS factory resolved once when the class loads.
 */
using System;
using System.Collections;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
	class WmqiMessageImpl : WmqiHdrsImpl, IWmqiMessage, ICommonMessageHeaders, IJsMessage
	{
		private static readonly TraceComponent tc =
			Tr.Register(
				typeof(WmqiMessageImpl),
				"XmsFormats",
				"IBM.XMS.NLS.CWSIFMessages");
			
		private static readonly NLSHelper nls = tc.NLSHelper;

		/// <summary>
		/// Set once by the static constructor; it is null if the lookup threw.
		/// </summary>
		private static WmqiJmsMessageFactoryImpl jmsFactory_;

		private const long serialVersionUID_ = 1L;

		static WmqiMessageImpl()
		{
			jmsFactory_ = JmsFactory;
		}

		private static WmqiJmsMessageFactoryImpl JmsFactory
		{
			get
			{
				try
				{
					// Any exception from the lookup or the cast is recorded with FFDC and becomes
					// a null result.
					return (WmqiJmsMessageFactoryImpl) JsJmsMessageFactory.GetInstance(ConnectionType.WMQI);
				}
				catch (Exception e)
				{
					FFDCFilter.ProcessException(e,
						"IBM.XMS.Formats.MFP.WMQI.WmqiMessageImpl.JmsFactory", "XMS_MFP_43");
					return null;
				}
			}
		}

		protected WmqiMessageImpl()
		{}

    /// <summary>
    /// Separate from the private field of the same name in WmqiHdrsImpl; this one backs the
    /// overrides below. -1 means no length is known yet.
    /// </summary>
    int approxLength_ = -1;

   /// <summary>
   ///Constructor
   ///
   /// </summary>
   /// <param name="flag">WmqiMessageImpl(int flag) -> WmqiHdrsImpl(int flag)</param>
		internal WmqiMessageImpl(int flag) : base(flag)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(int) ");
			if (tc.DebugEnabled) Tr.Debug(tc, "ctor() : flag = " + flag);
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(int) ");
		}

    /// <summary>
    ///Constructor
    ///
    /// </summary>
		internal WmqiMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqiMsgObject) ");
			// An inbound object that reports an original length seeds the estimate; a value of 0
			// leaves -1, so the estimate is guessed on demand.
			if (inJmo.OriginalLength != 0)
				approxLength_ = inJmo.OriginalLength;
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqiMsgObject) ");
		}

		/// <summary>
		/// Returns approx length etc.
		///
		/// </summary>
		protected override int GuessApproxLength
		{
			get
			{
				int approxLen = base.GuessApproxLength;

        // Adds a fixed 20 to the base guess; WmqiAdminMessageImpl then adds its payload guess on
        // top of ApproximateLength.
        approxLen += 20;  // estimate for rest of message

				return approxLen;
			}
		}

		protected internal override void ClearPartCaches()
		{
			base.ClearPartCaches();
		}


		private WmqiMessageImpl CreateNew(WmqiMsgObject newJmo)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CreateNew()");
			try
			{
				WmqiMessageImpl newMsg = null;
				Type msgclass = GetType();
				// Needs a parameterless constructor on the runtime class; passing true also allows
				// the internal and protected ones. Any failure, including a missing constructor,
				// is recorded and rethrown as MessageCopyFailedException.
				try
				{
					//make instance
					newMsg = (WmqiMessageImpl) Activator.CreateInstance(msgclass, true);

					newMsg.Jmo = newJmo;
				}
				catch (Exception e)
				{
					FFDCFilter.ProcessException(e,
						"IBM.XMS.Formats.MFP.WmqiMessageImpl.CreateNew",
						"XMS_MFP_42", this,
						new object[] { "Unable to create new message" });
					throw new MessageCopyFailedException(e);
				}
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateNew(): " + msgclass);
				return newMsg;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CreateNew()");
			}
		}

		public IJsMessage Sent
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Sent.get_ ");
				// duplicate the data part and jmo to decouple the copy from the original
				WmqiMsgObject newJmo = this.jmo_.Copy();

				// then create a new message related to the copied jmo, so it
				// behaves in the same way as the original (e.g. wrt serialization)
				WmqiMessageImpl newMsg = CreateNew(newJmo);
				// A copy with no estimate yet takes this message's estimate. This message is then
				// reset to -1, so its next length read is guessed or encoded again.
				if(newMsg.approxLength_ == -1)
				    newMsg.approxLength_ = approxLength_;
				approxLength_ = -1;
				if (tc.EntryEnabled) Tr.Exit(tc, "Sent.get_() ");
				return newMsg;
			}
		}

		public IJsMessage Received
    {
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Received.get ");
				// duplicate the data part and jmo to decouple the copy from the original
				WmqiMsgObject newJmo = this.jmo_.Copy();

				// then create a new message related to the copied jmo, so it
				// behaves in the same way as the original (e.g. wrt serialization)
				IJsMessage newMsg = CreateNew(newJmo);
				//NEVER set approxLength_ on receive off 'wire', this
				//is only valid on the receiver.
				if (tc.EntryEnabled) Tr.Exit(tc, "Received.get ");
				return newMsg;
			}
    }

		// From  WmqiMessageImpl
		public IJsJmsMessage MakeInboundJmsMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "MakeInboundJmsMessage() ");
			WmqiJmsMessageImpl msg = null;
			// Refreshes the tracked data fields before the type check and body inspection.
			UpdateDataFields();

      if (JsMessageType == MessageType.JMS)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage() : Incoming message was created by JMS.");
				// A message that is already of the JMS class is returned as it is, without a copy.
				msg = this as WmqiJmsMessageImpl;
				if (msg != null)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): Incoming message is already a JsJmsMessage");
				}
				else
				{
					JmsBodyType jmsBodyType = JmsBodyType.Null;
					// The body encoding choice selects the JMS body type; any choice not listed
					// leaves Null.
					int jmcBodyChosen = jmo_.GetChoiceField(WIRE.MsgStruc.MsgBodyEncoding);

					switch (jmcBodyChosen)
					{
						case WIRE.MsgBody.MsgBodyBytes_:
							jmsBodyType = JmsBodyType.Bytes;
							break;
						case WIRE.MsgBody.MsgBodyMap_:
							jmsBodyType = JmsBodyType.Map;
							break;
						case WIRE.MsgBody.MsgBodyObject_:
							jmsBodyType = JmsBodyType.Object;
							break;
						case WIRE.MsgBody.MsgBodyStream_:
							jmsBodyType = JmsBodyType.Stream;
							break;
						case WIRE.MsgBody.MsgBodyText_:
							jmsBodyType = JmsBodyType.Text;
							break;
					}
          // The factory is given this message's object directly; no copy is made here.
          msg = (WmqiJmsMessageImpl)jmsFactory_.CreateInboundJmsMessage(jmo_, jmsBodyType);
				}
			}
			else
			{
				// Any other type, including the WMQIUnknown that WmqiHdrsImpl reports, raises
				// IncorrectMessageTypeException with a localized text naming the actual and
				// expected types.
				String s = nls.FormatResString(
				  "UNEXPECTED_MESSAGE_TYPE_CWSIF0102",
				  new Object[] {
          JsMessageType,
					MessageType.JMS
						});
				if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): " + s);
				throw new IncorrectMessageTypeException(s);
			}
			// Runs on both paths, so the derived JMS fields are set before the message is
			// returned.
			msg.SetDerivedJmsFields();
			if (tc.EntryEnabled) Tr.Exit(tc, "MakeInboundJmsMessage() ");
			return msg;
		}

		public override IList Encode(Object connection)
		{
			return jmo_.Encode(connection);
		}

		public override	int EncodedLength
		{
			get
			{
				// Caches the exact encoded size so that ApproximateLength returns it afterwards.
				approxLength_ = jmo_.EncodedLength;
				return approxLength_;
			}
		}

		public override byte[] Flatten()
		{
			throw new System.InvalidOperationException();
		}

		public override int ApproximateLength
		{
			get
			{
				// Guesses once and caches the result; unlike the header layer, this setter stores
				// the value it is given.
				if (approxLength_ == -1)
				{
					approxLength_ = GuessApproxLength;
				}

				return approxLength_;
			}
			set
			{
				approxLength_ = value;
			}
		}
	}
}
