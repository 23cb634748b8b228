/*
 * Declares the event arguments and handler delegates a JFAP connection uses to report
 * conversations opening and closing, plus two exception types. Each exception only forwards its
 * constructors to its base class. Code that catches SIConnectionLostException or
 * SIConnectionDroppedException therefore also catches these.
 */
using System;
using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP
{
	#region The events

	class ConversationEventArgs : EventArgs
	{
		public readonly IConversation conversation;
		public ConversationEventArgs(IConversation conversation)
		{
			this.conversation = conversation;
		}
	}

	/// <summary>
	/// Raised by a JFAPConnection when a conversation is opened on it, or closed.
	/// </summary>
	delegate void NewConversationEventHandler(object sender, ConversationEventArgs args);
	/// <summary>
	/// ClientConnectionTracker.CloseConversationHandler has this signature and treats the sender as
	/// the connection.
	/// </summary>
	delegate void CloseConversationEventHandler(object sender, ConversationEventArgs args);

	#endregion The events

	class JFAPConnectionBrokenException : IBM.XMS.Core.SIConnectionLostException
	{
        public JFAPConnectionBrokenException() : base()
		{
		}

		public JFAPConnectionBrokenException(string msg) : base (msg)
		{
		}

		public JFAPConnectionBrokenException(System.Exception t) : base(t)
		{
		}

		public JFAPConnectionBrokenException(string msg, System.Exception t) : base(msg, t)
		{
		}
	}

	class JFapConversationClosedException : IBM.XMS.Core.SIConnectionDroppedException
	{
        public JFapConversationClosedException() : base()
		{
		}

		public JFapConversationClosedException(string msg) : base (msg)
		{
		}

		public JFapConversationClosedException(System.Exception t) : base(t)
		{
		}

		public JFapConversationClosedException(string msg, System.Exception t) : base(msg, t)
		{
		}
	}
}
