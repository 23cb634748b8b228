using System;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
		/// <summary>
		/// This is the HTTP Tunnel implementation of AbstractHttpTunnelChannel.
		/// </summary>
		internal class HttpTunnelChannel : AbstractHttpTunnelChannel
		{
				private static readonly TraceComponent tc = Tr.Register(typeof(HttpTunnelChannel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");

				/// <summary>
				/// A zero-length receive sends a request so the server's first cookies, for example
				/// pause or poll settings, are applied before any data is sent.
				/// </summary>
				public HttpTunnelChannel(HttpChannel channel)
						: base(channel)
				{
						// this will cause the client to poll the server for
						// information, such as setting the session to paused
						Receive(new byte[1], 0, 0);
				}

				/// <summary>
				/// Sends data out over the channel to the server.
				/// </summary>
				/// <returns>number of bytes sent</returns>
				public override int Send(byte[] buffer, int offset, int count)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc, "Send");
						int totalSent = 0;
						try
						{
								if (tc.DebugEnabled)
								{
										Tr.Debug(tc, "HttpTunnelChannel: Send invoked. Buffer is "+buffer.Length+" bytes. Offset = "+offset+". Count = "+count);
										Tr.Bytes(tc, buffer, offset, count, "HttpTunnelChannel: Send is attempting to send :");
								}
								while (totalSent < count)
								{
										int iSent = 0;

										// send a max of 32k
										int mySend = Math.Min(count-totalSent, 32*1024);

										// update the retry interval
										channel.RetryInterval = tunnel.RetryInterval;
										// The retry interval is copied before each chunk because
										// any response may have changed it.
										iSent = channel.Send(buffer, totalSent+offset, mySend);
										if (tc.DebugEnabled)
												Tr.Debug(tc, "Http tunnel channel: send returned "+iSent);
										if (mySend == iSent)
										{
												totalSent += iSent;
												tunnel.IncrementClientSequenceNumber();
										}
										else
										{
												// we only get iSent back from our send method
												if (tc.DebugEnabled)
														Tr.Debug(tc, "Http tunnel channel: failed to send required data");
												// A short write is not retried; the caller sees a
												// totalSent smaller than count and the sequence
												// number is not advanced for that chunk.
												break;
										}
								}
						}
						catch (System.ObjectDisposedException ex)
						{
								if (tc.EventEnabled)
										Tr.Exception(tc, ex);
								Dispose();
								throw ex;
						}
						catch (Exception ex)
						{
								if (tc.EventEnabled)
										Tr.Exception(tc, ex);
								throw ex;
						}
						finally
						{
								// The finally block also runs after an ObjectDisposedException.
								// Restart then fails its disposal check and disposes again rather
								// than restarting.
								if (tunnel.Closed)
										Restart();
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc, "Send");
						return totalSent;
				}

				/// <summary>
				/// Receives data from the server into the buffer at offset.  The number of bytes received is returned.
				/// </summary>
				/// <returns>number of bytes received</returns>
				public override int Receive(byte[] buffer, int offset, int count)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc, "Receive");
						int totalRead = 0;
						try
						{
								// update the retry interval
								channel.RetryInterval = tunnel.RetryInterval;
								totalRead = channel.Receive(buffer, offset, count);
								if (tc.DebugEnabled)
										Tr.Debug(tc, "HttpTunnelChannel: Receive: read "+totalRead+"count is "+count);
						}
						catch (System.ObjectDisposedException ex)
						{
								if (tc.EventEnabled)
										Tr.Exception(tc, ex);
								Restart();
								throw ex;
						}
						catch (Exception ex)
						{
								if (tc.EventEnabled)
										Tr.Exception(tc, ex);
								throw ex;
						}
						// A session closed by the server restarts this channel after the data has
						// been read, as Send does.
						if (tunnel.Closed)
								Restart();
						if (tc.DebugEnabled)
								Tr.Bytes(tc, buffer, offset, totalRead, "HttpTunnelChannel: RECEIVE : exit "+totalRead+"buf:");
						if (tc.EntryEnabled)
								Tr.Exit(tc, "Receive");
						return totalRead;
				}

				public override void Restart()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc, "Restart");
						try
						{
								ThrowIfDisposed();
								// This locks the tunnel object, not its SyncRoot, so it only
								// excludes other callers that also lock the tunnel.
								lock (tunnel)
								{
										if (tunnel.Closed)
											tunnel.Closed = false;
								}
								channel.Restart();
						}
						catch (Exception ex)
						{
								if (tc.EventEnabled)
										Tr.Exception(tc, ex);
								// Any failure, including being already disposed, ends in disposal
								// rather than propagating to the caller.
								Dispose();
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc, "Restart");
				}
		}
}
