namespace IBM.XMS.Client.WMQ
{
	using System;
	using System.Text;
	using System.Xml;
	using System.Collections;

	using IBM.XMS;
	using IBM.XMS.Client;
	using IBM.XMS.Util;
	using IBM.XMS.Client.Impl;

	using IBM.XMS.Provider;

	/// <summary>
	/// Summary description for WmqStreamMessage.
	/// </summary>
	internal class WmqStreamMessage
		: WmqMessage, ProviderStreamMessage
	{
		/// <summary>
		/// Our trace component name.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqStreamMessage), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// The body is one stream element holding one elt child per written value, so values sit at
		/// depth 2 of the XML tree when read back.
		/// </summary>
		private static readonly string STREAM_BODY_NAME = "stream";
		private static readonly string STREAM_BODY_START = "<stream>";
		private static readonly string STREAM_BODY_END = "</stream>";
		private static readonly string STREAM_ELT_NAME = "elt";

		/// <summary>
		/// A new message starts in write mode with an open stream tag already buffered, ready for
		/// the Write methods.
		/// </summary>
		public WmqStreamMessage()
			:base()
		{

			if (tc.EntryEnabled) Tr.Entry(tc, "WmqStreamMessage_ctor()", new object[]{});
			ClearBody();

			messageClass_ = WmqMessage.CLASS_STREAM;
			if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
		}
	
		/// <summary>
		/// Nothing in this class adds to this list, so callers get whatever was placed in it
		/// elsewhere, possibly an empty list.
		/// </summary>
		public ArrayList StreamData 
		{
			get 
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "StreamData.get()");
				if (tc.EntryEnabled) Tr.Exit(tc, "StreamData.get()");
				return stream;
			}
		}

		/// <summary>
		/// Sets the message body from the received bytes.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="encoding"></param>
		/// <param name="characterSet"></param>
		public override void ImportBody(byte[] input, int offset, int length, int encoding, int characterSet)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");
			try
			{
				// An empty array is rejected the same way as null, as an argument-null error.
				if (input == null || input.Length == 0)
				{
					string[] inserts = new string[]{"input", "ImportBody(byte[], int, int, int)"};
					throw (ArgumentNullException) XMSErrUtils.NewException(typeof(ArgumentNullException), "NULL_ARGUMENT_CWSMQ0320", inserts, null, this, tc, null);
				}

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
					Tr.Debug(tc, "ImportBody() : CharacterSet = " + characterSet);
					// The trace length is length minus offset, which assumes length is an end
					// position rather than a count.
					Tr.Bytes(tc, input, offset, length - offset, "ImportBody() input byte[]");
				}

				streamBody_ = WmqMessageBase.BytesToStringForDesiredCcsid(input, characterSet, offset, length);
				
				if (!streamBody_.StartsWith(STREAM_BODY_START) ||
					!streamBody_.EndsWith(STREAM_BODY_END))
				{
					throw XMSErrUtils.NewException(typeof(MessageFormatException), "XMSCMQ1048", null, null, null);
				}
				// Read mode must be set before Reset, otherwise Reset would close any pending
				// write buffer and overwrite the imported body.
				readMode = true;
				Reset();
				return;
			}
			catch(Exception ex)
			{
				if (tc.EntryEnabled) Tr.Exception(tc, ex);
				// Rethrowing with throw ex resets the stack trace to this method.
				throw ex;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
			}
        
		}

		/// <summary>
		/// Returns the message body as a byte[] for sending.
		/// </summary>
		/// <returns></returns>
		public override byte[] ExportBody(int encoding, int characterSet)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "ExportBody() : Encoding = " + encoding);
				Tr.Debug(tc, "ExportBody() : CharacterSet = " + characterSet);
			}
        
			try
			{
				// Reset turns the written values into streamBody_, so it must run before the null
				// check below.
				Reset();
				
				if (streamBody_ == null)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : No body. Returning null for byte[].");
					return null;
				}
				byte[] result_ = WmqMessageBase.StringToBytesForDesiredCcsid(streamBody_, characterSet);
				if (tc.DebugEnabled) Tr.Bytes(tc, result_, 0, result_.Length, "ExportBody() resultant byte[]");
				return result_;
			}
			catch(Exception ex)
			{
				if (tc.EntryEnabled) Tr.Exception(tc, ex);
				throw ex;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
			}

		}

		/// <summary>
		/// Reset closes the write buffer once: it appends the end tag, keeps the text as the body
		/// and drops the buffer, so later calls only rewind the reader to the start of the body.
		/// </summary>
		public void Reset()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

			try
			{
				if (!readMode && dataWritten_ != null)	// if reading from a newly created msg.
				{
					dataWritten_.Append(STREAM_BODY_END);
					streamBody_ = dataWritten_.ToString();
					dataWritten_ = null;
				}
				
				// A fresh reader is opened on each call, which rewinds reading to the first value.
				tr_ = WmqMessageBase.CreateXmlTextReader(streamBody_);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
			}
		}

		/// <summary>
		/// Advances to the next depth-2 element and returns its value. It throws
		/// MessageEOFException when no element is left, and also when the element is named other
		/// than elt.
		/// </summary>
		public Object ReadObject()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ReadObject()");

			string elementName = null;
			// Other nodes, such as text, end tags and the root at depth 1, are skipped.
			while (tr_.Read()) 
			{
				if (tr_.NodeType == XmlNodeType.Element && tr_.Depth == 2) 
				{
					// Only the node name and value are kept; the loop stops after the first
					// element so each call uses exactly one value.
					currentField_ = WmqMessageBase.ProcessXmlTextReaderNode(tr_, out elementName);
					
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReadField() : Processed element node = " + elementName);
						if (currentField_ != null)
						{
							Tr.Debug(tc, "ReadField() : Processed element value = [" + currentField_ + "]");
						}
						else
						{
							Tr.Debug(tc, "ReadField() : Processed element value = <null>");
						}
					}
					break;
				}
			}
			
			try
			{
				if (elementName == null)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "ReadField() : It seems like message end. Last read elementName is null");
					throw XMSErrUtils.NewException(typeof(MessageEOFException), "XMSCMQ1066", new object[] {elementName}, null, null);
				}

				if (elementName != STREAM_ELT_NAME)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "ReadField() : Read element " + elementName + " expected " + STREAM_ELT_NAME);
					throw XMSErrUtils.NewException(typeof(MessageEOFException), "XMSCMQ1066", new object[] {elementName}, null, null);
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ReadObject()");
			}

			
			return currentField_;
		}

		/// <summary>
		/// Closes any open reader and starts a new write buffer with the start tag. The read mode
		/// flag is cleared so the message returns to write mode.
		/// </summary>
		public override void ClearBody()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");
			streamBody_ = null;
			if (tr_ != null)
			tr_.Close();
			dataWritten_ = new StringBuilder();
			dataWritten_.Append(STREAM_BODY_START);
			readMode = false;
			if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
		}

		public void WriteObject(Object value)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteObject(Object)");
			// Each value is added as an elt element to the buffer. After Reset has dropped the
			// buffer this has nothing to write into.
			WmqMarshalUtils.WriteTriplet(dataWritten_, STREAM_ELT_NAME, value);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteObject(Object)");
		}

		ArrayList stream = new ArrayList();
		
		public ArrayList GetStreamData()
		{
			if (tc.EntryEnabled) Tr.Debug(tc, "GetStreamData()");
			return stream;
		}


		int streamPos = 0;

		StringBuilder dataWritten_;

		string streamBody_ = null;
		XmlTextReader tr_;

		object currentField_;
		
		bool readMode;

			
		
		/// <summary>
		/// Writes a bool to the  to be read. 
		/// </summary>
		/// <param name="x">Value to be written</param>

		public void WriteBoolean(bool x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteBoolean(bool)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteBoolean(bool)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteBoolean(bool)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a byte to the  to be read. 
		/// </summary>
		/// <param name="x">Value to be written</param>

		public void WriteByte(byte x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteByte(byte)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteByte(byte)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteByte(byte)");
			WriteObject(x);
		}
		
		/// <summary>
		/// Writes a byte[] to the  to be read. 
		/// </summary>
		/// <param name="x">Value to be written</param>

		public void WriteBytes(byte[] x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[])");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[])", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[])");
			WriteObject(x);
		}
		
		/// <summary>
		/// Writes the specified byte[] to the Stream.
		/// </summary>
		/// <param name="value">the byte[] to be written.</param>
		/// <param name="length">the number of bytes to be used from the byte[]</param>
		/// <param name="offset">the initial byte[] index from which to write</param>

		public void WriteBytes(byte[] x, int offset, int length)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteBytes(byte[],int,int)");

			// Only the selected slice is copied, so later changes to the caller's array do not
			// alter the written value.
			byte[] data = new byte[length];
			Array.Copy(x, offset, data, 0, length);
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteBytes(byte[],int,int)", data);

			if (tc.EntryEnabled) Tr.Exit(tc, "WriteBytes(byte[]int,int)");
			WriteObject(data);
		}

		/// <summary>
		/// Writes a <CODE> char </CODE> value to the <code>Stream</code>.
		/// </summary>
		/// <param name="x">
		/// the <code>char</code> value to be written
		/// </param>
		
		public void WriteChar(char x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteChar(char)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteChar(char)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteChar(char)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a <CODE> double </CODE> to the <CODE> Stream </CODE>.
		/// </summary> 
		/// <param name="value">the double to be written to the Stream</param>
		public void WriteDouble(double x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteDouble(double)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteDouble(double)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteDouble(double)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a <CODE> float </CODE> to the Stream.
		/// </summary>
		/// <param name="x">the value to be written to the Stream</param>
		/// <exception cref="XMSException">
		/// If an internal error occurs.</exception> 
		public void WriteFloat(float x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteFloat(float)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteFloat(float)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteFloat(float)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes the integer to the stream.
		/// </summary> 
		/// <param name="x"> the integer to be written.</param>
		/// <exception cref="XMSException">
		/// If an internal error occurs.</exception>
		public void WriteInt(int x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteInt(Int)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteInt(Int)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteInt(Int)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a <CODE> long </CODE> to the <CODE> Stream</CODE>.
		/// </summary> 
		/// <param name="x">the <CODE>long</CODE> to be written to the Stream</param>
		/// <exception cref="XMSException">
		///        If an internal error occurs.</exception>
		public void WriteLong(long x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteLong(long)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteLong(long)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteLong(long)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a <CODE> short </CODE> to the Stream.
		/// </summary>
		/// <param name="x">the short to be written to the Stream</param>
		/// <exception cref="XMSException">
		/// If an internal error occurs.</exception>
		public void WriteShort(short x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteShort(short)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteShort(short)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteShort(short)");
			WriteObject(x);
		}

		/// <summary>
		/// Writes a string to the <CODE> Stream </CODE>.
		/// </summary>
		/// <param name="x">the <CODE> String</CODE> value to be written</param>
		/// <exception cref="XMSException">
		/// If an internal error occurs.</exception>
		public void WriteString(string x)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteString(string)");
			if (tc.DebugEnabled) Tr.Debug(tc, "WriteString(string)", x);
			if (tc.EntryEnabled) Tr.Exit(tc, "WriteString(string)");
			WriteObject(x);
		}

		/// <summary>
		/// This does nothing, so the read position stays unchanged.
		/// </summary>
		public void StepBack()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "StepBack()");

			if (tc.EntryEnabled) Tr.Exit(tc, "StepBack()");
		}

	}
}
