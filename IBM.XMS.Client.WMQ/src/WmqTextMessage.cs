namespace IBM.XMS.Client.WMQ
{
	using System;
	
	using IBM.XMS;
	using IBM.XMS.Util;
	using IBM.XMS.Client.Impl;

	using IBM.XMS.Provider;

	/// <summary>
	/// Summary description for WmqTextMessage.
	/// </summary>
	internal class WmqTextMessage
		: WmqMessage, ProviderTextMessage
	{
		/// <summary>
		/// dataStart and dataEnd mark the live part of messageBytes; a dataEnd of -1 means up to
		/// the end of the array.
		/// </summary>
		private int characterSet;
		private int dataEnd;
		private int dataStart;
		private byte[] messageBytes;
		private string text_;

		public WmqTextMessage()
			: base()
		{

			if (tc.EntryEnabled) Tr.Entry(tc, "WmqTextMessage_ctor()");
			messageClass_ = WmqMessage.CLASS_TEXT;
			if (tc.EntryEnabled) Tr.Exit(tc, "WmqTextMessage_ctor()");
		}
	   
		internal WmqTextMessage(String initialValue) : base()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqTextMessage_ctor(string)");
			messageClass_ = WmqMessage.CLASS_TEXT;
			text_ = initialValue;
			if (tc.EntryEnabled) Tr.Exit(tc, "WmqTextMessage_ctor(string)");
		}


		/// <summary>
		/// This method retrieves the message-body as an array of bytes.
		/// </summary>
		/// <param name="encoding">
		/// The encoding scheme used by the client, together with the characterSet
		/// parameter, to determine how the message should be encoded for wire transit.
		/// </param>
		/// <param name="cSet">
		/// The character set used by the client, together with the encoding
		/// parameter, to determine how the message should be encoded for wire transit.
		/// </param>
		/// <returns>
		/// An array of bytes in the message-body.
		/// Returns null if no data is present in the message-body.
		/// </returns>
		/// <exception cref="XMSException">
		/// Wraps native exceptions.
		/// </exception>
		public override byte[] ExportBody(
			int encoding,
			int cSet)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
				// This logs the cached character set field, not the cSet argument.
				Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);
			}

			try
			{
				// If message bytes is null and text is not null, then
				// compute byte data and cache it, so it is available for
				// future export/import operations.

				if (messageBytes == null)
				{
					if (text_ == null)
					{
						if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : No body. Returning null for byte[].");
						return null;
					}
					else
					{
						SetMessageBytes(WmqXmsUtils.ComputeBytesFromText(text_, cSet), cSet, false);
					}
				}
				else
				{
					// If message byte[] already present in desired characterSet then we can
					// escape from the text components.

					if (characterSet == cSet)
					{
						// If start of data is not the start of byte[], or end of data is not
						// the end of byte[], then compact the array.  This avoids resending
						// unwanted bytes.

						if (dataStart != 0 || dataEnd != -1)
						{
							// For example, dataStart 4 and dataEnd 10 copy 6 bytes; dataEnd -1 on
							// a 10-byte array copies 10 minus dataStart.
							int len = ((dataEnd == -1) ? messageBytes.Length : dataEnd) - dataStart;
							byte[] data = new byte[len];
							Array.Copy(messageBytes, dataStart, data, 0, len);
							messageBytes = data;
							dataStart = 0;
							dataEnd = -1;

							return messageBytes;
						}
						else
						{
							return messageBytes;
						}
					}

					// Compute and cache text from the bytes, using their character set.
					// Compute and cache encoded bytes in the desired characterSet.

					text_ = WmqXmsUtils.ComputeTextFromBytes(messageBytes, characterSet, dataStart, dataEnd);
					// Bytes are replaced while the text just computed is kept, so the two stay
					// consistent.
					SetMessageBytes(WmqXmsUtils.ComputeBytesFromText(text_, cSet), cSet, false);
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
			}

			return messageBytes;
		}

		/// <summary>
		/// Sets the message's body from the received bytes.
		/// </summary>
		/// <param name="input">
		/// The array of bytes in the message-body.
		/// </param>
		/// <param name="encoding">
		/// The encoding scheme used by the client, together with the characterSet
		/// parameter, to determine how the message-data was encoded for wire transit.
		/// This value is read only
		/// </param>
		/// <param name="cSet">
		/// The character set used by the client, together with the encoding
		/// parameter, to determine how the message-data was encoded for wire transit.
		/// This value is read only
		/// </param>
		/// <exception cref="XMSException" name="...">
		/// Thrown if the XMS provider fails to set the message-body.
		/// </exception>
		public override void ImportBody(
			byte[] input,
			int startIndex,
			int endIndex,
			int encoding,
			int cSet)
		{
        
			if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");

			try
			{
				if (input == null || input.Length == 0)
				{
					string[] inserts = new string[]{"input", "ImportBody(byte[], int, int, int)"};
					throw (ArgumentNullException) XMSErrUtils.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0330", inserts, null, this, tc, null);
				}

				// For example, startIndex 2 and endIndex -1 on a 10-byte input give 8 bytes.
				int len = ((endIndex == -1) ? input.Length : endIndex) - startIndex;

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
					Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet);
					Tr.Bytes(tc, input, startIndex, len, "ImportBody() input byte[]");
				}

				messageBytes = new byte[len];
				Buffer.BlockCopy(input, startIndex, messageBytes, 0, len);
				text_ = null;
				dataStart = 0;
				// dataEnd is set to the copied length, not -1; ExportBody will then make one more
				// copy of the same bytes when the character set matches.
				dataEnd = len;
				characterSet = cSet;

				// Compute and cache text from the bytes, using their character set.

				string newText = WmqXmsUtils.ComputeTextFromBytes(messageBytes, characterSet, dataStart, dataEnd);
				// Passing false keeps the bytes just imported as the cached form.
				SetMessageText(newText, false);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
			}
		}

		/// <summary>
		/// This method clears the body of any existing data.
		/// </summary>
		/// <exception cref="XMSException">
		/// Wraps native exceptions.
		/// </exception>
		public override void ClearBody()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

			Initialize();

			if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
		}
		
		/// <summary>
		/// Resets the cache to the empty state: no text, no bytes, full range and character set 0.
		/// The isNullMessage flag is not changed.
		/// </summary>
		private void Initialize()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Initialize()");
			text_ = null;
			messageBytes = null;
			this.dataStart = 0;
			this.dataEnd = -1;
			this.characterSet = 0;
			if (tc.EntryEnabled) Tr.Exit(tc, "Initialize()");
		}

		/// <summary>
		/// Getter for the Text property for the text-message-body.
		/// </summary>
		/// <returns>
		/// Returns the String containing the Text.
		/// </returns>
		/// <exception cref="XMSException">
		/// Wraps the native error codes for a failed Get.
		/// </exception>
		public string Text
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Text.get()");

				// If message text is null and bytes is not null, then
				// compute text from bytes and cache it.

				if (text_ == null && messageBytes != null)
				{
					// This overload passes no end position.
					string newText = WmqXmsUtils.ComputeTextFromBytes(messageBytes, characterSet, dataStart);
					SetMessageText(newText, false);
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "Text.get()");
				return text_;
			}

			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Text.set()");

				try
				{
					// A null assignment marks the message as null so the text stays null; any
					// other value clears that mark.
					isNullMessage = (value != null ? false : true);
					// Cached bytes are always dropped so they cannot disagree with the new text.
					SetMessageText(value, true);
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Text.set()");
				}
			}
		}

		private void SetMessageBytes(byte[] newBytes, int cSet, bool inValidateCachedText)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageBytes(byte[],int,bool)");

			if (inValidateCachedText)
			{
				text_ = null;
			}

			messageBytes = newBytes;
			this.dataStart = 0;
			this.dataEnd = -1;
			this.characterSet = cSet;

			if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageBytes(byte[],int,bool)");
		}
        
		/// <summary>
		/// Unless the message is marked null, a null text is stored as an empty string. That means
		/// a null body only comes from setting Text to null.
		/// </summary>
		private void SetMessageText(String newText, bool inValidateCachedBytes)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageText(String,bool)");

			text_ = newText;

			if (inValidateCachedBytes)
			{
				messageBytes = null;
				this.dataStart = 0;
				this.dataEnd = -1;
				this.characterSet = 0;
			}

			if (isNullMessage)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "SetMessageText(String)", "isNullMessage is true. Ignoring new message text = ", newText);
				text_ = null;
			}
			else if (!isNullMessage && text_ == null)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "SetMessageText(String)", "isNullMessage is false. New message text is null, but using empty string.", null);
				text_ = "";
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageText(String,bool)");
		}

		private static readonly TraceComponent tc = Tr.Register(typeof(WmqTextMessage), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

	}
}
