/*
 * Implements a text message whose body lives in a provider text message held in one field. The
 * field is set either by the constructor that wraps an existing provider message or by the
 * CreateProviderMessage override. The Text getter and setter read and write that provider message
 * directly, and the setter first checks that the body is writeable. The converting constructor
 * copies the text of another ITextMessage through the same setter. ToString appends the text to
 * the base description, shortened to 100 characters.
 */
using System;
using IBM.XMS;

using IBM.XMS.Client;

using IBM.XMS.Provider;

using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
  internal class XmsTextMessageImpl : XmsMessageImpl,
       ITextMessage
  {
    private static readonly TraceComponent tc = Tr.Register(
                                                            typeof(XmsTextMessageImpl),
                                                            "XmsClientImpl",
                                                            "IBM.XMS.NLS.CWSMQMessages");



    /// <summary>
    /// The provider message that backs Text; Text uses it without a null check, so it must be
    /// assigned before Text is used.
    /// </summary>
    private ProviderTextMessage providerTextMessage_;

    public XmsTextMessageImpl(
      XmsSessionImpl session)
      : base(session)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTextMessageImpl_ctor(session)");
      }
      // The message type is set after the base constructor, so it overrides any type the base
      // assigned.
      messageType_ = MESSAGETYPE_TEXT;
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "XmsTextMessageImpl_ctor(session)");
      }
    }

    public XmsTextMessageImpl(string connectionType) : base(connectionType)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTextMessageImpl_ctor(connectionType)");
      }
      messageType_ = MESSAGETYPE_TEXT;
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "XmsTextMessageImpl_ctor(connectionType)");
      }
    }

    internal XmsTextMessageImpl(
      ProviderTextMessage newMsg,
      XmsSessionImpl newSess,
      string connectionTypeName) :
      base(newMsg,
           newSess,
           connectionTypeName)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTextMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
      }

      // The given provider message is kept as the body store without being copied.
      providerTextMessage_ = newMsg;

      messageType_ = MESSAGETYPE_TEXT;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "XmsTextMessageImpl_ctor(newMsg,newSess,connectionTypeName)");
      }
    }

    /// <summary>
    /// Converts a foreign text message: its text becomes the body.
    /// </summary>
    internal XmsTextMessageImpl(XmsSessionImpl session,
                                IMessage textMessage)
      : base(session, textMessage)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTextMessageImpl_ctor(session,textMessage)");
      }

      try
      {
        // The cast throws InvalidCastException if the source is not an ITextMessage; the setter
        // also applies the writeable-body check.
        Text = ((ITextMessage)textMessage).Text;
        messageType_ = MESSAGETYPE_TEXT;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "XmsTextMessageImpl_ctor(session,textMessage)");
        }
      }
    }

    public virtual string Text
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Text.get()");
        }

        String s = providerTextMessage_.Text;

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Text = " + s);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Text.get()");
        }

        return s;
      }
      set
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Text.set()");
        }

        // Called before the provider is touched, so a body that is not writeable is rejected
        // without changing the text.
        CheckBodyWriteable("SetText");

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Text.set(), Text = " + value);
        }

        providerTextMessage_.Text = value;

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Text.set()");
        }
      }
    }

    public override String ToString()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ToString()");
      }

      String s = base.ToString();

      try
      {
        try
        {
          String text = this.Text;
          // Null text is shown as "<null>"; a 150-character text is cut to its first 100
          // characters followed by " ...".
          if (text == null)
          {
            text = "<null>";
          }
          else if (text.Length > 100)
          {
            text = text.Substring(0, 100) + " ...";
          }
          // An XMSException while reading Text leaves just the base description.
          s = s + "\n" + text;
        }
        catch (XMSException)
        {
          // Ignore
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ToString()");
        }
      }
      return s;
    }

    protected override ProviderMessage CreateProviderMessage(XmsSessionImpl session)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "CreateProviderMessage(session)");
      }

      // A null session still creates a provider text message, passing null as the provider
      // session.
      if (session != null)
      {
        providerTextMessage_ =
          providerMessageFactory_.CreateTextMessage(session.ProviderSession);
      }
      else
      {
        providerTextMessage_ =
        providerMessageFactory_.CreateTextMessage(null);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateProviderMessage(session)");
      }

      return providerTextMessage_;
    }

  }
}
