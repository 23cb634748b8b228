using System;
using System.Net;
using System.IO;

using System.IO;
using System.Collections;

using System.Runtime.Remoting.Messaging;
using System.Threading;

using System.Threading;

using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	/// <summary>
	/// Server side of an HTTP tunnel. Data written by Send is buffered until the client polls with
	/// GET, and data the client uploads with POST is buffered until Receive reads it.
	/// </summary>
	internal class InboundHttpChannel : AbstractHttpChannel
	{
		const String CONTENT_LENGTH = "Content-Length";
		const String EXPECT = "Expect";

		private Hashtable headers;
		private bool keepAlive;

		private volatile int sendOffset;
		private volatile int receiveOffset;

		private volatile Stream bufferedReceiveStream; 
		private volatile Stream bufferedSendStream;

		private volatile bool connected = true;
		private object locker = new object();

		public InboundHttpChannel(IChannel schannel, IChannel rchannel) 
			: base(rchannel, schannel)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InboundHttpChannel");

			this.headers = new Hashtable();

			this.sendOffset =  0;
			this.receiveOffset = 0;

			// Each MemoryStream grows as needed and is emptied once all it holds has been passed on,
			// so its Position and the matching offset field index the same bytes.
			this.bufferedSendStream = new System.IO.MemoryStream();
			this.bufferedReceiveStream = new System.IO.MemoryStream();

			// Register send and receive channels for I/O or else we'll fall
			// on our faces.
			BeginListen(this.receiveChannel, new AsyncCallback(DoneListening), this);
			// One listener loop is started per underlying channel, and each loop runs until
			// AcceptRequest returns null.
			BeginListen(this.sendChannel, new AsyncCallback(DoneListening), this);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "InboundHttpChannel");
		}

		public void DoneListening(IAsyncResult ar)
		{
			EndListen(ar);
		}

		private delegate void ListenDelegate(IChannel channel);

        private static readonly TraceComponent tc = Tr.Register(typeof(InboundHttpChannel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");

		private IAsyncResult BeginListen(IChannel channel, AsyncCallback callback, 
										 object state)
		{
			ThrowIfDisposed();

			ListenDelegate d = new ListenDelegate(Listen);
			return d.BeginInvoke(channel, callback, state);
		}

		public void EndListen(IAsyncResult ar)
		{
			AsyncResult asyncResult = (AsyncResult) ar;

			ListenDelegate d = (ListenDelegate) asyncResult.AsyncDelegate;
			d.EndInvoke(ar);
		}

		private void Listen(IChannel channel)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Listen");

			// this talks to the client to ascertain what they are doing
            while (this.connected)
                HandleRequest(channel);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Listen");
		}


		public void HandleRequest(IChannel channel) 
		{
		    if (tc.EntryEnabled)
		        Tr.Entry(tc, "HandleRequest");

            // talk to the client and get their request
		    HttpRequest request = AcceptRequest(channel);
            if (request != null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "About to digest request.");

                // digest the request
                try
                {
                    DigestRequest(request);

                    if (tc.DebugEnabled) Tr.Debug(tc, "Digested request.");
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception: " + e);

                    if (tc.DebugEnabled) Tr.Exception(tc, e);

                    this.WriteResult(HttpStatusCode.BadRequest, channel);
                    return;
                }

                // get the method which is going on and deal appropriately with it
                if ("GET".Equals(request.Method))
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Handling GET.");

                    HandleGet(channel, request);
                }
                else if ("POST".Equals(request.Method))
                {
                    HandlePost(channel, request);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Unexpected method: " + request.Method);
                    this.WriteResult(HttpStatusCode.BadRequest, channel);
                }

                if (!request.KeepAlive)
                    Dispose();
            }
            else
            {
                this.connected = false;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandleRequest");
		}

		// Talks to the Client and builds Up an HttpRequest object
		public HttpRequest AcceptRequest(IChannel channel)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AcceptRequest");

			HttpRequest result = null;
			string line = null;

			line = ReadLine(channel);

            if (tc.DebugEnabled) Tr.Debug(tc, "THE request is "+line);

			if (line!=null && line.Length > 0)
			{
				result = new HttpRequest();

				try 
				{
					result.ParseOpeningLine(line);
				}
				catch (ArgumentException)
				{
					// A malformed opening line still gets its headers read, and the partly parsed
					// request is returned.
					WriteResult(HttpStatusCode.BadRequest, channel);
				}

				while((line = ReadLine(channel)) != null && 
					   line != "")
				{
                    if (tc.DebugEnabled) Tr.Debug(tc, "the line we read is --" + line + "--");
					result.ParseHeader(line);
				}

                if (tc.DebugEnabled) Tr.Debug(tc, "Exiting AcceptRequest with request " + result);

				// The response headers echo the keep-alive setting of the latest request.
				this.keepAlive = result.KeepAlive;
			}
			else
			{
                if (tc.DebugEnabled) Tr.Debug(tc, "The request was a blank line. The client has terminated the session.");
			}

            if (tc.EntryEnabled)
                Tr.Exit(tc, "AcceptRequest");
			return result;

		}

		private byte[] MakeShorterBuffer(byte[] buffer, int length)
		{
			byte[] result = new byte[length];
			for (int i=0;i<length;i++)
			{
				result[i] = buffer[i];
			}
			return result;
		}

		private void HandlePost(IChannel channel, HttpRequest request)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "HandlePost");

			HttpStatusCode expectation = request.Expect;

			// A positive Expect status is answered with a separate status line before the body is
			// read.
			if (((int)expectation) > 0)
				WriteResult(expectation, channel);

			int contentLength = request.ContentLength;

			if (contentLength > -1) 
			{
				// The channel may return less than asked, so it is read until the body is complete.
				byte[] body = new byte[contentLength];
				int amountRead = 0, lastRead = 1;
				while (lastRead > 0 && amountRead < contentLength)
					amountRead += lastRead = channel.Receive(body, amountRead, contentLength - amountRead);

				// The body goes after the data not yet read; the read position stays where it is.
				lock(this.bufferedReceiveStream)
				{
					long readPosition = bufferedReceiveStream.Position;
					bufferedReceiveStream.Position = receiveOffset;
					bufferedReceiveStream.Write(body, 0, amountRead);
					receiveOffset = (int) bufferedReceiveStream.Position;
					bufferedReceiveStream.Position = readPosition;
				}
				
                if (tc.DebugEnabled) Tr.Debug(tc, "we read! we read!");

				WriteResult(HttpStatusCode.OK, channel);
			}
			else 
			{
				WriteResult(HttpStatusCode.LengthRequired, channel);
			}

            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandlePost");
		}

		private void HandleGet(IChannel channel, HttpRequest request)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "HandleGet");

			byte[] buffer;
			int actualSendLength;

			lock(this.bufferedSendStream)
			{
				// Bytes that Send has buffered but no GET has returned yet: the stream's write
				// position minus the sendOffset already sent.
				int sendLength = ((int)this.bufferedSendStream.Position) - sendOffset;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "We have " + bufferedSendStream.Position + 
							 "- " + sendOffset + 
							 " = " + sendLength + 
							 "available to send");

				actualSendLength = sendLength;

				// if we have been asked to, we can constrain the length
				// of the data we are sending. this is because the client
				// could be communicating through a proxy and this limits
				// the number of times they have to poll the server.
				if (request.MaxLength > -1)
				{
					actualSendLength = Math.Min(sendLength, request.MaxLength);
				}

				// The bytes are copied out, so Send may go on buffering while they go out.
				buffer = new byte[actualSendLength];
				Array.Copy(((MemoryStream) bufferedSendStream).GetBuffer(), sendOffset, buffer, 0, actualSendLength);
				sendOffset += actualSendLength;
				if (sendOffset == bufferedSendStream.Position)
				{
					bufferedSendStream.SetLength(0);
					sendOffset = 0;
				}
			}

			// The Content-Length header must carry the clamped length so it matches the bytes sent
			// next.
			WriteResult(HttpStatusCode.OK, actualSendLength, channel);

			channel.Send(buffer, 0, actualSendLength);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "HandleGet");
		}
		
		public void WriteResult(HttpStatusCode status, int length, 
							    IChannel channel) 
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteResult");

			HttpResponse headerResponse = new HttpResponse();

			headerResponse.StatusCode = status;

			if (length > -1)
			{
				headerResponse.ContentLength = length;
			}

			headerResponse.KeepAlive = this.keepAlive;

			AdjustResponse(headerResponse);

			String headerResponseString = headerResponse.ToString();

			this.WriteRaw(headerResponseString, channel);

            if (tc.DebugEnabled)
                Tr.Debug(tc, "sent back the " + headerResponse.ToString());

			this.DigestResponse(headerResponse, channel);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteResult");
		}

		public void WriteResult(HttpStatusCode status, IChannel channel) 
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WriteResult");

			WriteResult(status, -1, channel);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WriteResult");
		}

		public override int Send(byte[] buffer, int offset, int count)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Send");

            if (tc.DebugEnabled)
                Tr.Bytes(tc, buffer, offset, count, "Sending ");

			int result;

			lock(this.bufferedSendStream)
			{
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Server-side SEND has obtained a lock " + count);

				bufferedSendStream.Write(buffer, offset, count);

				bufferedSendStream.Flush();

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "The new position is " + bufferedSendStream.Position);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "SEND has released a lock (" + count);
			}

			// The caller is told CalculateContentLength's result rather than count.
			result = CalculateContentLength(buffer, offset, count);

			// We can always claim that we have written however
			// many bytes we were supposed to. This is because
			// for any number [x], when the client asks for [x]
			// bytes, we are going to return [x] while tunnelling.

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Send");
			return result;
		}

		public override int Receive(byte[] buffer, 
									int offset, 
									int count)
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Receive");

			int result = 0;
			int bytesRead = 0;
			// Blocks while no unread data exists, polling every 100 ms, and returns at most count
			// bytes per call; with nothing left once the client has gone or the channel is disposed,
			// it returns 0.
			while (bytesRead <= 0)
			{
				// Read before the data check, so data that came in before the client went is still
				// returned.
				bool ended = !this.connected || disposed_ != 0;
				lock(this.bufferedReceiveStream)
				{
					// The amount of available contiguous, sequential data to read.
					bytesRead = receiveOffset - (int) this.bufferedReceiveStream.Position;

					if (bytesRead > 0)
					{
						int amountToRead = Math.Min(bytesRead, count);
						
						result = this.bufferedReceiveStream.Read(buffer, offset, amountToRead);
						if (bufferedReceiveStream.Position == receiveOffset)
						{
							bufferedReceiveStream.SetLength(0);
							receiveOffset = 0;
						}

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "server: received " + result);
					}

				} // lock

				// No data to return !
				if (bytesRead <= 0)
				{
					if (ended)
						break;
					Thread.Sleep(100);
				}
			}

            if (tc.DebugEnabled)
                Tr.Bytes(tc, buffer, offset, result, "Received ");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Receive");

			return result;
		}
		  
		public override void Restart()
		{
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Restart");

			// Reset the underlying channels.
            this.sendChannel.Restart();
            this.receiveChannel.Restart();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Restart");
		}
	}
}
