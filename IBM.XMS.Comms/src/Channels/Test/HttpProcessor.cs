/*
 * Serves one HTTP exchange on an accepted socket for tests. process wraps the socket in a network
 * stream with a reader and a writer, parses the request line and headers into shared fields, then
 * answers a POST by keeping the body in bytesRead or a GET by sending random bytes kept in
 * bytesSent. Any malformed input writes an error response and then fails the test through NUnit.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Collections;

using NUnit.Framework;

using IBM.XMS.Util.Test;

namespace IBM.XMS.Comms.Channels.Test
{
  [TestFixture]
  class HttpProcessor
  {
    /// <summary>
    /// Shared by every processor: process increments it on entry and decrements it in its finally
    /// block; keep-alive is allowed only at 100 or fewer, and parseRequest rejects above 500.
    /// </summary>
    private static int threads = 0;

    private const String CONTENT_LENGTH = "Content-Length";

    StreamReader sr;
    StreamWriter sw;
    String method;
    String url = null;
    String protocol;
    Hashtable headers;
    String request;
    /// <summary>
    /// Decides the Connection header that WriteResult writes and whether process closes the stream
    /// afterwards.
    /// </summary>
    bool keepAlive = false;

    int numRequests = 0;

    private ISocket s;
    private NetworkStream ns;
    
    /// <summary>
    /// Stay null unless a POST (bytesRead) or a GET (bytesSent) was answered.
    /// </summary>
    public byte[] bytesRead;
    public byte[] bytesSent;

    private bool verbose = true;

    /// <summary>
    /// Construct the HttpProcessor using the specified socket.
    /// After construction, the HTTP request will not have been read.
    /// </summary>
    /// <param name="s">The socket over which the HTTP request should be received.</param>
    public HttpProcessor(ISocket s)
    {
      this.s = s;
      headers = new Hashtable();
    }

    /// <summary>
    /// Read a request, send a response, then destroy the Http Processor.
    /// </summary>
    public void process()
    {
      try {
        Interlocked.Increment(ref threads);
        // The cast requires the ISocket instance to be a System.Net.Sockets.Socket; any other
        // implementation throws InvalidCastException here.
        ns = new NetworkStream((Socket) s);
        sr = new StreamReader(ns, System.Text.Encoding.GetEncoding(28591), false);
        sw = new StreamWriter(ns);

        // The request line must be read before the headers, since both come from the same reader.
        String httpMethod = parseRequest();
        readHeaders();

        // keepAlive is still false while parseRequest runs, so any error response written there
        // says "Connection: close".
        if(threads <= 100 && "Keep-Alive".Equals(headers["Connection"]))
          keepAlive = true;

        if(httpMethod.Equals("GET"))
        {
          answerGet();
        }
        else if(httpMethod.Equals("POST"))
        {
          answerPost();
        }
        else
        {
          Assert.Fail("Unexpected method: " + httpMethod);
        }

        // With keep-alive the stream and socket are left open for the caller to close.
        if(!keepAlive) {
          ns.Close();
          s.Shutdown(SocketShutdown.Both);
        }
      } finally {
        // Running in finally keeps the shared count right even when an assertion throws.
        Interlocked.Decrement(ref threads);
      }
    }

    public String parseRequest()
    {
      ++numRequests;

      // The two-argument WriteResult always fails the test after writing, so each check like this
      // one ends processing.
      if (threads > 500) {
        WriteResult (502, "Server " +
                     "   temporarily " +
                     "   overloaded");
      }

      request = null;
      request = sr.ReadLine();
      Console.WriteLine("THE equest is " + request);
      // A null line means the client closed the stream before sending a request line.
      Assert.IsNotNull(request, "Keep-alive broken after " + numRequests + " requests");

      // For example, "POST /IBM_HTTP_TUNNEL HTTP/1.1" gives three tokens; any extra space gives
      // more and fails the request.
      String[] tokens = request.Split(' ');
      if (tokens.Length != 3) {
        WriteResult (400, "Bad request");
      }

      Assert.AreEqual(tokens.Length, 3, "Keep-alive broken after " + numRequests + " requests");
      method = tokens[0];
      if(!method.Equals("GET") && !method.Equals("POST")) {
        WriteResult(501, method + " not implemented");
      }

      url = tokens[1];
      if(!url.StartsWith("/")) {
        WriteResult(400, "Bad URL");
      }

      const String validUrl = "/IBM_HTTP_TUNNEL";

      Assert.IsTrue(url.StartsWith(validUrl)
        , "The URI did not start with "
        + "   the "
        + "   expected string, "
        + validUrl);

      protocol = tokens[2];

      if (!protocol.StartsWith("HTTP/")) {
        WriteResult(400, "Bad protocol: " + protocol);
      }

      return method;
    }

    /// <summary>
    /// Reads header lines until a blank line or the end of the stream; returns true only when the
    /// blank line was reached, and false on end of stream or a bad header.
    /// </summary>
    public bool readHeaders()
    {
      String line = "";
      String name = null;

      Console.WriteLine("the line we read is --" + line + "--");
      Console.WriteLine("data avail is " + ns.DataAvailable);
      while((line = sr.ReadLine()) != null && line != "") {
        if(name != null && Char.IsWhiteSpace(line[0])) {
          // A line starting with whitespace continues the previous header and is appended with its
          // leading whitespace, so "X: a" then " b" gives "a b".
          headers[name] = (String)headers[name] + line;
        } else {
          // Splits at the first colon, so "Host: localhost:80" gives name "Host" and value
          // "localhost:80"; a repeated name overwrites the earlier value.
          int nameEnd = line.IndexOf(":");
          if (nameEnd != -1) {
            name = line.Substring(0,nameEnd);
            String value = line.Substring(nameEnd+1).Trim();
            if (verbose) {
              Console.WriteLine(name + ": " + value);
            }
            headers[name] = value;
          } else {
            WriteResult (400, "Bad header: " + line);
            return false;
          }
        }
      }

    return (line != null);
    }

    /// <summary>
    /// Given a buffer in a possibly longer buffer, this method returns a smaller
    /// buffer with only the specified length.
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    private byte[] MakeShorterBuffer(byte[] buffer, int length)
    {
      // Copies the first length bytes; a length larger than the buffer throws
      // IndexOutOfRangeException.
      byte[] ret = new byte[length];

      for(int i = 0; i < length; i++)
        ret[i] = buffer[i];

      return ret;
    }

    private void answerPost()
    {
      // WriteContinue ignores its argument, so the 100 Continue always carries Content-Length 0.
      WriteContinue(0);

      int contentLen = 0;
      // The Hashtable uses case-sensitive keys, so a header sent as "content-length" is not found
      // and the request gets 411.
      if (headers.Contains(CONTENT_LENGTH))
      {
        contentLen = Convert.ToInt32((String) headers[CONTENT_LENGTH]);
        byte[] bytes = new byte[contentLen];
        char[] chars = new char[contentLen];
        int startOffset = 0;
        // Reads through the reader until contentLen bytes arrive or the stream ends; only the
        // bytes actually read are kept.
        int count = 0;
        int n;
        // With contentLen 10, a first read of 6 chars and a second of 4 end the loop at count 10.
        while (count < contentLen && (n = sr.Read(chars, startOffset + count, contentLen - count)) > 0)
          count += n;
        sr.CurrentEncoding.GetBytes(chars, 0, count, bytes, 0);

        Console.WriteLine("we read! we read!");
        // bytesRead is shorter than contentLen if the stream ended before the whole body arrived.
        bytesRead = this.MakeShorterBuffer(bytes, count);

        WriteSuccess(0);
      }
      else
      {
        // Writes 411 and then fails the test through the two-argument WriteResult.
        WriteResult(HttpStatusCode.LengthRequired);
      }
    }

    public void answerGet()
    {
      Console.WriteLine("answering a GET");
      String str = "dumb" + RandomObjectGenerator.RandomString(new Random());
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
      // Next(n) returns 0 to n-1, so count lies in [2, bytes.Length-1]; with 10 bytes, Next(8)
      // gives 0 to 7 and count 2 to 9. The "dumb" prefix keeps the argument at least 2.
      int count = new Random().Next(bytes.Length - 2) + 2;

      WriteSuccess(count);

      // WriteResult has already flushed the writer, so the header reaches the stream before these
      // raw body bytes.
      ns.Write(bytes, 0, count);
      ns.Flush();

      this.bytesSent = this.MakeShorterBuffer(bytes, count);
      Console.WriteLine("the byesent is " + System.Text.Encoding.UTF8.GetString(bytesSent));
    }

    public void WriteSuccess(long length) {
      WriteResult(200, "OK", length);
    }

    public void WriteContinue(long length) {
      WriteResult(100, "Continue", 0);
    }

    public void WriteFailure() {
      WriteResult(404, "File not found");
    }

    public void WriteForbidden() {
      WriteResult(403, "Forbidden");
    }

    public void WriteResult(int status, String message) {
      WriteResult(status, message, 0);
      // Every caller of this overload therefore throws AssertionException after the response is
      // sent, and process does not catch it.
      Assert.Fail(message);
    }

    public void WriteResult(HttpStatusCode status)
    {
      WriteResult((int)status, status.ToString());
    }

    public void WriteResult(int status, String message, long length) {
      if (verbose) {
        Console.WriteLine("sending " +
                          "   message " +
                          "   back " +
                          status +
                          "    " +
                          numRequests);
      }

      // The status line is always HTTP/1.0; for 200 with length 7 and no keep-alive the header is
      // "HTTP/1.0 200 OK", "Content-Length: 7", "Connection: close", then a blank line.
      sw.Write("HTTP/1.0 " + status +
               " " +
               message +
               "\r\n");

      sw.Write("Content-Length: " + length +
               "\r\n");

      if(keepAlive) {
        sw.Write("Connection: Keep-Alive\r\n");
      } else {
        sw.Write("Connection: close\r\n");
      }

      // The blank line ends the header block, and Flush pushes it to the network stream before any
      // raw write.
      sw.Write("\r\n");
      sw.Flush();

      return;
    }
  }
}
