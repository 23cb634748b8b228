using System;

using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// TextMessage objects are used to send a message containing a String.
  /// </summary>
  internal class TextMessage : Message, ITextMessage
  {
    /// <summary>
    /// This field stays null until InstantiateMessage assigns it, or until the constructor that
    /// takes an inner message sets it.
    /// </summary>
    private IJsJmsTextMessage txtMsg_;

    #region Private static fields.
    private static readonly TraceComponent tc = Tr.Register(typeof(TextMessage),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");
    #endregion Private static fields.

    #region Public constructors

    /// <summary>
    /// Constructor for an empty text message
    /// </summary>
    /// <param name="connType">Type of connection used to create this object.</param>
    public TextMessage(ConnectionType connType)
      : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "TextMessage()");
      // Normally we would record <messageClass_> here to be the string
      // "XMS_MESSAGE_TYPE_TEXT" as done with various other message types.
      // But we have "lazy instantiation" of the inner message object
      // which will set it all up the first time we need to access any
      // properties at all.
      if (tc.EntryEnabled) Tr.Exit(tc, "TextMessage()");
    }

    /// <summary>
    /// Constructor for a text message with a given body
    /// </summary>
    /// <param name="connType">Type of connection used to create this object.</param>
    /// <param name="text">Body of the message.</param>
    public TextMessage(ConnectionType connType, String text)
      : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "TextMessage(String)");
      // This line dereferences txtMsg_, and nothing in this constructor assigns it first. The
      // inner message must therefore already exist once the base constructor returns.
      txtMsg_.Text = text;    // Normally we would record <messageClass_> here to be the
                              // string "XMS_MESSAGE_TYPE_TEXT" as done with various other
                              // message types.  But we have "lazy instantiation" of the
                              // inner message object which will set it all up the first
                              // time we need to access any properties at all.
      if (tc.EntryEnabled) Tr.Exit(tc, "TextMessage(String)");
    }

    /// <summary>
    /// Constructor for creating a Text message from an existing inner message
    /// of the correct type.  This is used by the poll methods to return a
    /// message.
    /// </summary>
    /// 
    /// <param name="newMsg">inner message to use .</param>
    /// <param name="newSess">Session which created this message.</param>
    /// 
    internal TextMessage(IJsJmsTextMessage newMsg, Session newSess)
      : base(newMsg, newSess)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "TextMessage(JsJmsTextMessage, Session)");
      txtMsg_ = newMsg;
      // The inner message comes ready-made, so InstantiateMessage never runs for this instance and
      // messageClass_ has to be set here instead.
      messageClass_ = "XMS_MESSAGE_TYPE_TEXT";
      if (tc.EntryEnabled) Tr.Exit(tc, "TextMessage(JsJmsTextMessage, Session)");
    }

    /// <summary>
    /// Constructor for creating a Text message from an existing ITextMessage.
    /// </summary>
    /// <param name="textMessage">
    /// ITextMessage to use as the source for a new message.
    /// </param>
    internal TextMessage(ITextMessage textMessage)
      : base(textMessage)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "TextMessage(ITextMessage)");

        // Setting the copied text goes through the Text setter, so CheckBodyWriteable applies to
        // the new message.
        this.Text = textMessage.Text;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "TextMessage(ITextMessage)");
      }
    }
    #endregion Public constructors

    #region ITextMessage Members

    /// <summary>
    /// The Text property contains the message's text data.
    /// </summary>
    /// 
    public String Text
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Text.get()");

        String txt = txtMsg_.Text;

        if (tc.DebugEnabled) Tr.Debug(tc, "Text.get(): txt = " + txt);

        if (tc.EntryEnabled) Tr.Exit(tc, "Text.get()");

        return txt;
      }

      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Text.set()");
        if (tc.DebugEnabled) Tr.Debug(tc, "Text.set(): value = " + value);
        try
        {
          // This check must run before the assignment so that the stored text is not changed when
          // the body is not writeable.
          this.CheckBodyWriteable("Text");
          txtMsg_.Text = value;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "Text.set()");
        }
      } // End set
    } // End Text
    #endregion ITextMessage Members

    /// <summary>
    /// Return a string containing the values of all settable fields in the TextMessage.
    /// </summary>
    /// 
    /// <returns> String form of this TextMessage .
    /// </returns>
    /// 
    public override String ToString()
    {
      String result;
      result = base.ToString();
      try
      {
        String tempText;
        tempText = this.Text;
        // A null body is shown as "<null>". A body longer than 100 characters is cut to its first
        // 100 characters followed by " ...", so a 250-character body appears as 100 characters
        // plus the marker.
        if (tempText == null)
        {
          tempText = "<null>";
        }
        else if (tempText.Length > 100)
        {
          tempText = tempText.Substring(0, 100) + " ...";
        }
        result += "\n" + tempText;
      }
      catch (XMSException)
      {
        // Ignore all errors
      }

      return result;
    }

    #region protected method

    /// <summary>
    /// Internal method to instantiate a JmsMessage of the correct type.
    /// </summary>
    /// 
    /// <param name="connType"> connection type .
    /// </param>
    /// 
    /// <returns>
    /// an instance of IJsJmsMessage
    /// </returns>
    /// 
    protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");

      IJsJmsTextMessage jTextMsg = null;
      try
      {
        jTextMsg = GetJmsMessageFactory(connType).CreateJmsTextMessage();
        // messageClass_ is recorded here, at the moment of lazy creation, and not in the public
        // constructors.
        messageClass_ = "XMS_MESSAGE_TYPE_TEXT";
      }
      catch (MessageCreateFailedException mcfex)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateMessage(): Error: " + mcfex);
        // The exception is rethrown after being traced. When this happens txtMsg_ is left
        // unassigned.
        throw mcfex;
      }

      txtMsg_ = jTextMsg;
      if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");

      return jTextMsg;
    }
    #endregion protected method

    #region Other Methods
    /// <summary>
    /// Override for Object.Equals() to meet requirements of the API.
    /// </summary>
    public override Boolean Equals(Object o)
    {
      return base.Equals(o);
    }

    /// <summary>
    /// Override for Object.GetHashCode() to meet requirements of the API.
    /// </summary>
    public override int GetHashCode()
    {
      // A message that has no inner message yet hashes to 0, which keeps GetHashCode from throwing
      // before lazy instantiation.
      if (txtMsg_ == null)
      {
        return 0;
      }
      else
      {
        return txtMsg_.GetHashCode();
      }
    }
    #endregion
  }
}
