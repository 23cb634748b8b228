using System;
using System.Net;
using System.Threading;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	/// <summary> This channel wraps to other channel implementations and uses the
	/// contained channels to send and receive data using the HTTP protocol.
	/// <p>
	/// Data is sent using an HTTP POST method, the target url and server are
	/// prepared outside of this Object. Data that is sent is using a turn based
	/// transmission: The client sends n bytes and must await confirmation from
	/// the server before continuing. When the client has completed its transmission,
	/// it awaits a response from the server.
	/// </p><p>
	/// Data is received using an HTTP GET method, with a range provided. The range 
	/// specifies the data available for transmission. The client will retry 
	/// whilst the return code is not 200. When the data transmission has completed, 
	/// the client confirms all data is received.
	/// </p>
	/// </summary>
	internal class HttpChannel : AbstractHttpChannel
	{
		/// <summary> Trace support.</summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(HttpChannel),
																"XmsComms",
																"IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// schannel carries the outgoing POSTs and rchannel the ranged GETs, so each direction
		/// keeps its own connection.
		/// </summary>
		public HttpChannel(IChannel schannel, IChannel rchannel)
			: base(schannel, rchannel)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HttpChannel");
			if (tc.EntryEnabled) Tr.Exit(tc, "HttpChannel");
		}

		public override int Send(byte[] buffer, int offset, int count)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Send");
			bool continueWithTransmission = true; // Keeps us around until its time to stop
			bool closeChannel = false;
			int bytesSent = 0;

			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "HttpChannel: Send invoked. Buffer is " + buffer.Length + " bytes. Offset = " + offset + ". Count = " + count);
				Tr.Bytes(tc, buffer, offset, count, "HttpChannel: Send is attempting to send :");
			}

			int retries = 0;
			HttpStatusCode status = new HttpStatusCode();

			// Send the data in one request over the httpsendchannel
			HttpRequest request = new HttpRequest();
			// The length is computed once, before the loop, so every retry resends the same slice
			// of the buffer.
			int contentLength = CalculateContentLength(buffer, offset, count);

			continueWithTransmission = ContinueWithTransmission;
			while (continueWithTransmission)
			{
				try
				{
					// After an exception the send connection is restarted before the next attempt,
					// not straight after the failure.
					if (closeChannel)
					{
						sendChannel.Restart();
						closeChannel = false;
					}

					// We always have to POST to be able to send data to the server
					request.Method = HttpData.POST;

					// Adjust our content length accordingly
					request.ContentLength = contentLength;

					// Apply any session information to the request
					AdjustRequest(request);

					// We need to put the opening lines of the http request first
					WriteRaw(request.ToString(), sendChannel);

					// We blindly send to the http channel... we want to know if something
					// goes wrong! (i.e. its lost the connection) Be sure to check the
					// header first though, if it fails we quit out
					bytesSent = sendChannel.Send(buffer, 
												 offset, 
												 contentLength);

					if (tc.DebugEnabled) Tr.Debug(tc, "HttpChannel : sent " + 
													  bytesSent + 
													  " bytes of data on " + 
													  sendChannel);

					// We should now get the response...
					HttpResponse response = AcceptResponse(sendChannel);

					// The response is important so see if its everything we hoped for...
					if(response != null) 
					{
						status = response.StatusCode;
					}

					DigestResponse(response, sendChannel);

					// The POST is repeated until a 200 arrives, with retries counted from 0 up to
					// 5, so there are at most six attempts. When attempts run out on a non-200
					// status, the loop simply ends without throwing.
					continueWithTransmission = 
						( response == null || status != HttpStatusCode.OK ) &&
						( retries < MAXRETRIES ) &&
						ContinueWithTransmission;

					if (tc.DebugEnabled) Tr.Debug(tc, "Send: status is " + status + "!!");
				}
				catch (Exception ex) 
				{
					if (tc.EventEnabled) Tr.Exception(tc, ex);

					// An exception on the last allowed attempt is passed to the caller after the
					// channel is disposed. Earlier exceptions only trigger a reconnect and a
					// retry.
					if (retries >= MAXRETRIES)
					{
						FFDCFilter.ProcessException(ex,
							"IBM.XMS.Comms.Channels.HttpChannel.Send",
							"XMS_COMMS_6", this);
						Dispose();
						throw ex;
					}

					// We'll need to close the channel to get reconnected
					closeChannel = true;
				}

				if( continueWithTransmission )
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "retrying ...");
					System.Threading.Thread.Sleep(RetryInterval);
					++retries;
				}
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "Send");

			// This is the count from the last attempt, whether or not the server accepted it.
			return bytesSent;
		}

		public override int Receive(byte[] buffer, int offset, int count)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Receive");

			bool continueWithTransmission = true;
			bool closeChannel = false;
			bool retry = false;
			int recv = 0;
			int totalRead = 0;
			int contentLength = 0;
			int retries = 0;

			HttpStatusCode status = new HttpStatusCode();

			HttpRequest request = new HttpRequest();

			continueWithTransmission = ContinueWithTransmission;
			while (continueWithTransmission) 
			{
				try
				{

					// Each attempt starts from scratch, so a retried GET overwrites the buffer
					// from offset again.
					retry = false;
					totalRead = 0;
					contentLength = 0;

					if (closeChannel)
					{
						receiveChannel.Restart();
						closeChannel = false;
					}

					AdjustRequest(request);

					request.Method = HttpData.GET;
					
					// Set the Range header to indicate requested data
					request.MaxLength = count;

					// We need to put the opening lines of the http request first
					WriteRaw(request.ToString(), receiveChannel);

					// We should now get the response...
					HttpResponse response = AcceptResponse(receiveChannel);

					// The response is important so see if its everything we hoped for...
					if(response != null) 
					{
						status = response.StatusCode;
						contentLength = response.ContentLength;
					}

					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Receive: AcceptResponse returned");
						Tr.Debug(tc, "got the response with status " + status);
						Tr.Debug(tc, "content length: " + contentLength);
					}

					// The body is never allowed to exceed the requested range or the room left in
					// the buffer. An oversized reply becomes an exception, which leads to a
					// reconnect and a retry.
					if (contentLength > count || contentLength > buffer.Length - offset)
					{
						throw new ProtocolViolationException("Content-Length " + contentLength +
							" exceeds the requested range of " + count + " bytes.");
					}

					// ContentLength is -1 when the header is missing, so no body is read in that
					// case.
					if (contentLength > 0)
					{
					
						// This is what we hope to have got back...
						do
						{
							recv = receiveChannel.Receive(buffer, 
												          offset + 
														  totalRead, 
														  contentLength - 
														  totalRead);
							totalRead += recv;
							if (tc.DebugEnabled) Tr.Debug(tc, "outbound receive: Read " + 
														  recv + "bytes");
						}
						while( recv > 0 && totalRead < contentLength );
					} 

					DigestResponse(response, receiveChannel);

					// A missing response, a non-200 status or a short body all count as a failed
					// attempt.
					retry = 
						( response == null || status != HttpStatusCode.OK || totalRead != contentLength );
					// A successful but empty reply when count is above 0 also loops, so the GET
					// keeps polling until data arrives.
					continueWithTransmission =
						(retry || (totalRead == 0 && count != 0 ) ) && 
						( retries < MAXRETRIES ) &&
						ContinueWithTransmission;
				}
				catch(Exception ex)
				{
					if (tc.EventEnabled) Tr.Exception(tc, ex);
					
					if (retries >= MAXRETRIES)
					{
						FFDCFilter.ProcessException(ex,
							"IBM.XMS.Comms.Channels.HttpChannel.Receive",
							"XMS_COMMS_7", this);
						Dispose();
						throw ex;
					}

					// Setting retry here makes an exception count against the retry limit.
					closeChannel = true;
					retry = true;
				}

				if(continueWithTransmission)
				{
					// Only failures are counted. An empty 200 reply resets the counter, so polling
					// for data is bounded only by ContinueWithTransmission.
					if( retry )
					{
						++retries;
					}
					else
					{
						retries = 0;
					}
					
					if (tc.DebugEnabled) Tr.Debug(tc, "sleeping for " + RetryInterval);
					System.Threading.Thread.Sleep(RetryInterval);
				}
				else 
				{
					if (tc.DebugEnabled) Tr.Bytes(tc, buffer, offset, totalRead, "Received bytes :");
				}
			}

			if (tc.DebugEnabled) Tr.Debug(tc, "RECEIVE : exit " + recv);
			
			if (tc.EntryEnabled) Tr.Exit(tc, "Receive");
			return totalRead;
		}

		/// <summary>
		/// Reads a regular, http response from the receiving channel.
		/// </summary>
		internal HttpResponse AcceptResponse(IChannel channel)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AcceptResponse");
			
			// This stays null when the first line is null or empty, and callers treat that as a
			// failed attempt.
			HttpResponse response = null;
			string line = null;
			
			line = ReadLine(channel);
			
			if(line != null && line != "") 
			{
				response = new HttpResponse();
				
				// Response is easy here.
				if(tc.DebugEnabled) Tr.Debug(tc,"THE response is "+line);
				response.ParseOpeningLine(line);
				
				// The header block ends at the first empty line, or when the channel returns null.
				while( 
					( line = ReadLine(channel) ) != null &&
					line != "" )
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "THE response header is "+line);
					response.ParseHeader(line);
				}
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "AcceptResponse");		
			
			return response;
		}

		public override void Restart() 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Restart");
			
			// Just restart the send and recv channels
			sendChannel.Restart();
			// Both connections are restarted, because a session uses the pair together.
			receiveChannel.Restart();

			if (tc.EntryEnabled) Tr.Exit(tc, "Restart");
		}
	}
}
