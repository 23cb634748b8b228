/*
 * Wraps Windows SSPI (secur32.dll) to run the client side of SSL/TLS over a socket. SSLConfig
 * exposes SSL settings, and SSL performs the handshake and then encrypts and decrypts records on
 * the context it establishes. ClientHandshake must run first: it gets credentials through Crypt,
 * makes the first InitializeSecurityContextW call, and then drives ClientHandshakeLoop. That loop
 * exchanges tokens over the socket until SSPI reports success, then fills streamSizes.
 * EncryptMessage splits outgoing data into chunks no larger than the negotiated maximum, while
 * DecryptMessage decrypts one received record in place and re-enters the handshake loop when the
 * server asks to renegotiate. Unmanaged memory is handled through StructureToPtr/PtrToStructure
 * pairs, and pinned arrays through PinnedArray.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.SSL
{
    /// <summary>
    /// Static accessors for SSL settings. Only SecureSocketsEnabled and BufferSize read the
    /// IBM.XMS/SSL configuration section; the key store, trust store, issuer, subject and client
    /// authentication properties return fixed null or false values.
    /// </summary>
    internal sealed class SSLConfig
    {
      // XML Element root keys for input configuration file
      private const string SSL_SECTION_NAME = "IBM.XMS/SSL";

      // XML Element sub keys for input configuration file
      private const string SSL_ENABLED             = "SecureSocketsEnabled";
      private const string KEYSTORE_FILENAME       = "KeyStoreFileName";
      private const string TRUSTSTORE_FILENAME     = "TrustStoreFileName";
      private const string CLIENT_AUTHENTICATION   = "ClientAuthentication";
      private const string KEYSTORE_CLIENT_ISSUER  = "KeyStoreClientIssuer";
      private const string KEYSTORE_CLIENT_SUBJECT = "KeyStoreClientSubject";
      private const string BUFFER_SIZE             = "BufferSize";

      // default values
      private const int DEFAULT_BUFFER_SIZE  = 8192;

      internal static bool SecureSocketsEnabled
      {
        get
        {
          // Reads the SecureSocketsEnabled key through ConfigMgr on every access; the value is not
          // cached.
          return ConfigMgr.ReadBoolean(SSL_SECTION_NAME, SSL_ENABLED);
        }
      }

      internal static string KeyStoreFileName
      {
        get
        {
          return null;
        }
      }

      internal static string TrustStoreFileName
      {
        get
        {
          return null;
        }
      }

      internal static string KeyStoreClientIssuer
      {
        get
        {
          return null;
        }
      }

      internal static string KeyStoreClientSubject
      {
        get
        {
          return null;
        }
      }

      internal static bool ClientAuthentication
      {
        get
        {
          return false;
        }
      }

      internal static int BufferSize
      {
        get
        {
          // Reads BufferSize from the SSL section through ConfigMgr, passing 0 and
          // DEFAULT_BUFFER_SIZE (8192) as its bound and fallback arguments.
          return ConfigMgr.ReadInt32GreaterThan(SSL_SECTION_NAME, BUFFER_SIZE, 0, DEFAULT_BUFFER_SIZE);
        }
      }
    }

    /// <summary>
    /// One instance holds a single client security context, and its fields are shared by the
    /// handshake, encrypt, decrypt and delete methods. Encrypting and decrypting therefore depend
    /// on ClientHandshake having completed on the same instance.
    /// </summary>
    internal class SSL
  {
    /// <summary>
    /// Capacity of the handshake receive buffer. If leftover bytes fill all 4096 bytes, Receive is
    /// asked for zero bytes, returns 0, and the receive error is thrown.
    /// </summary>
    private const int INIT_BUFFER_SIZE = 4096;

    private static TraceComponent tc =
        Tr.Register(typeof(SSL), "XmsSSL", "IBM.XMS.NLS.XMSCSMessages");

    /// <summary>
    /// SSPI context handle. The first InitializeSecurityContextW call in ClientHandshake creates
    /// it, and later encrypt, decrypt, renegotiation and DeleteContext calls use it.
    /// </summary>
    private SecHandle context;
    /// <summary>
    /// Filled by Crypt.GetClientCredentials and passed to every InitializeSecurityContextW call.
    /// </summary>
    private SecHandle clientCred;
    /// <summary>
    /// Header, trailer and maximum message sizes, queried once the handshake succeeds.
    /// EncryptMessage divides by cbMaximumMessage, so it needs these filled.
    /// </summary>
    private SecPkgContext_StreamSizes streamSizes;
    /// <summary>
    /// Built with this instance and the properties; supplies client credentials and validates the
    /// server certificate after the handshake.
    /// </summary>
    private Crypt crypt;
    private SSLProperties sslProps;
    
    /// <summary>
    /// Writes an identification string to the debug trace once, when the class is first used.
    /// </summary>
    static SSL() 
    {
      if (tc.DebugEnabled) Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Ssl/SSL.cs, netClient, nn200, nn200-L140304 1.11.1.1");
    }

    /// <summary>
    /// Holds bytes the server sent after its final handshake message, set by ClientHandshakeLoop on
    /// success. When there are none, its type is SECBUFFER_EMPTY and its data null.
    /// </summary>
    private ManagedSecBuffer extraData = new ManagedSecBuffer();

    /// <summary>
    /// Only stores collaborators; no SSPI call happens until ClientHandshake.
    /// </summary>
    internal SSL(SSLProperties sslProps)
    {
      crypt = new Crypt(this, sslProps);
      this.sslProps = sslProps;
    }

    internal SecHandle Context
    {
      get { return context; }
    }


    /// <summary>
    /// Decrypts one record in place within buffer[offset..offset+size). On success, offset moves to
    /// the start of the plaintext and the plaintext length is returned. extraData then receives a
    /// new buffer holding any bytes SSPI marked as extra, or stays null. Any other status except
    /// renegotiation is returned as the raw status cast to int, so SEC_E_INCOMPLETE_MESSAGE
    /// (0x80090318) comes back negative.
    /// </summary>
    public int DecryptMessage(Socket socket, byte[] buffer, ref int offset,
                                     int size, ref IByteBuffer extraData)
    {
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "DecryptMessage");
      if (tc.DebugEnabled) Tr.Debug(tc, "decrypt ", buffer, offset, size);

      SecBufferDesc message = new SecBufferDesc();
      message.ulVersion = SSPIConstants.SECBUFFER_VERSION;
      // Slot 0 carries the ciphertext as SECBUFFER_DATA; the three empty slots are where SSPI
      // reports the header, plaintext, trailer and extra pieces.
      message.cBuffers = 4;

      SecBuffer[] messageBuffers = new SecBuffer[4];
      messageBuffers[0].cbBuffer = (uint)size;
      messageBuffers[0].bufferType = SSPIConstants.SECBUFFER_DATA;

      // The ciphertext array must stay pinned until the result slots are read, because their
      // returned pointers point into it.
      GCHandle hmsg1 = PinnedArray(buffer, offset, ref messageBuffers[0].pvBuffer);

      messageBuffers[1].bufferType = SSPIConstants.SECBUFFER_EMPTY;
      messageBuffers[2].bufferType = SSPIConstants.SECBUFFER_EMPTY;
      messageBuffers[3].bufferType = SSPIConstants.SECBUFFER_EMPTY;

      GCHandle hmsg2 = PinnedArray(messageBuffers, 0, ref message.pBuffers);

      // Kept so that returned pointers can be turned back into offsets within buffer.
      IntPtr messageptr = messageBuffers[0].pvBuffer;

      if (tc.DebugEnabled) Tr.Bytes(tc, buffer, offset, size, "Encrypted message received");

      // Reset so that callers see null unless this call finds extra bytes.
      extraData = null;

      // now call the actual sspi decryptmessage procedure
      uint rc = SSPI.DecryptMessage(ref context, ref message, 0, IntPtr.Zero);
      if (tc.DebugEnabled) Tr.Debug(tc, "DecryptMessage returned " + rc);
      int expandedSize = (int)rc;

      if (rc == 0) // SEC_E_OK
      {
        int processedSize = 0;
        int processedOffset = 0;
        // Slot 0 held the input, so the scan starts at 1. Example: a data slot 5 bytes past
        // messageptr with cbBuffer 100 moves offset by 5 and returns 100.
        for (int j = 1; j < 4; j++)
        {
          if (messageBuffers[j].bufferType == SSPIConstants.SECBUFFER_DATA)
          {
            processedOffset = (int)(messageBuffers[j].pvBuffer.ToInt64() - messageptr.ToInt64());
            processedSize = (int)messageBuffers[j].cbBuffer;
          }
          if (messageBuffers[j].bufferType == SSPIConstants.SECBUFFER_EXTRA)
          {
            // Extra bytes are copied out before the handles are freed, since they still lie inside
            // the pinned ciphertext array.
            extraData = ByteBufferFactory.Instance.Make((int)messageBuffers[j].cbBuffer);
            Marshal.Copy(messageBuffers[j].pvBuffer, extraData.ByteArray, 0,
                                      (int)messageBuffers[j].cbBuffer);
            if (tc.DebugEnabled) Tr.Debug(tc, "Received " + messageBuffers[j].cbBuffer + " bytes of extra data");
          }
        }
        offset     = offset + processedOffset;
        expandedSize = processedSize;
        if (tc.DebugEnabled) Tr.Bytes(tc, buffer, offset, processedSize, "Decrypted message");
      }
      // Freed in reverse order of pinning, before any renegotiation, so the recursive call pins
      // everything afresh.
      hmsg2.Free();
      hmsg1.Free();

      if (rc == 0x00090321) // SEC_I_RENEGOTIATE
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Server has requested to renegotiate.");
        // With doRead false, the first loop pass calls InitializeSecurityContextW without waiting
        // on the socket; later passes read.
        ClientHandshakeLoop(socket, context, false);
        // Decrypts the same bytes again after renegotiating. offset is still the caller's value
        // here and extraData is null.
        return DecryptMessage(socket, buffer, ref offset, size, ref extraData);
      }
      if (tc.EntryEnabled) 
        Tr.Exit(tc, "DecryptMessage");
      return expandedSize;
    }

    /// <summary>
    /// Encrypts buffer[offset..offset+size) in chunks of at most cbMaximumMessage and returns three
    /// buffers per chunk in send order: header, data, trailer. Example: cbMaximumMessage 16384 and
    /// size 40000 give runs = 39999/16384 + 1 = 3, with chunks of 16384, 16384 and 7232 bytes and
    /// nine buffers. A size of 0 still gives one run with an empty data chunk.
    /// </summary>
    public IByteBuffer[] EncryptMessage(byte[] buffer, int offset, int size)
    {
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "EncryptMessage");

      int runs   = (Math.Max(0, size-1)/(int)streamSizes.cbMaximumMessage)+1;
      int toenc  = offset;
      int tmlen  = size;
      IByteBufferFactory fact = ByteBufferFactory.Instance;
      IByteBuffer[] ret = new IByteBuffer[3*runs];

      for (int n = 0; n < runs; n++)
      {
        int len = Math.Min(tmlen, (int)streamSizes.cbMaximumMessage);
        // New arrays for each chunk, sized from the negotiated stream sizes.
        byte[] header = new byte[streamSizes.cbHeader];
        byte[] trailer = new byte[streamSizes.cbTrailer];

        SecBufferDesc message = new SecBufferDesc();
        SecBuffer[] messageBuffers = new SecBuffer[4];

        GCHandle hmsg1 = PinnedArray(header, 0, ref messageBuffers[0].pvBuffer);
        messageBuffers[0].cbBuffer = streamSizes.cbHeader;
        messageBuffers[0].bufferType = SSPIConstants.SECBUFFER_STREAM_HEADER;

        // The data slot points into the caller's array at toenc. SSPI encrypts these bytes in
        // place, so the caller's plaintext is overwritten with ciphertext.
        GCHandle hmsg2 = PinnedArray(buffer, toenc, ref messageBuffers[1].pvBuffer);
        messageBuffers[1].cbBuffer = (uint)len;
        messageBuffers[1].bufferType = SSPIConstants.SECBUFFER_DATA;

        GCHandle hmsg3 = PinnedArray(trailer, 0, ref messageBuffers[2].pvBuffer);
        messageBuffers[2].cbBuffer = streamSizes.cbTrailer;
        messageBuffers[2].bufferType = SSPIConstants.SECBUFFER_STREAM_TRAILER;

        messageBuffers[3].bufferType = SSPIConstants.SECBUFFER_EMPTY;

        message.ulVersion = SSPIConstants.SECBUFFER_VERSION;
        message.cBuffers = 4;
        message.pBuffers = System.IntPtr.Zero;

        GCHandle hmsg4 = PinnedArray(messageBuffers, 0, ref message.pBuffers);

        // call the native proc
        uint rc = SSPI.EncryptMessage(ref context, 0, ref message, 0);
        if (tc.DebugEnabled) Tr.Debug(tc, "EncryptMessage returned " + rc);
        // All four handles are released before throwing, so no array stays pinned.
        if (rc != 0) // SEC_E_OK
        {
          hmsg4.Free();
          hmsg3.Free();
          hmsg2.Free();
          hmsg1.Free();
          throw ExceptionHelper.Create(typeof(XMSException),
            "SEND_DATA_FAILED_XMSCS0080",
            new object[] {rc}, tc.NLSHelper, this);
        }

        int i = n*3;

        // The cbBuffer values are read back after the call because SSPI may report sizes smaller
        // than those supplied, such as a shorter trailer.
        ret[i]   = fact.Make(header, 0, (int)messageBuffers[0].cbBuffer);
        ret[i+1] = fact.Make(buffer, toenc, (int)messageBuffers[1].cbBuffer);
        ret[i+2] = fact.Make(trailer, 0, (int)messageBuffers[2].cbBuffer);

        hmsg4.Free();
        hmsg3.Free();
        hmsg2.Free();
        hmsg1.Free();

        // Moves to the next chunk; tmlen reaches 0 after the last run.
        toenc += len;
        tmlen -= len;
      }
      if (tc.EntryEnabled) 
        Tr.Exit(tc, "EncryptMessage");

      return ret;
    }


    /// <summary>
    /// Runs the client handshake in a fixed order: credentials, first token, handshake loop, then
    /// server certificate validation. Certificate validation needs the established context, so it
    /// comes last.
    /// </summary>
    public void ClientHandshake(Socket socket)
    {
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "ClientHandshake");

      // ISC_REQ_ALLOCATE_MEMORY makes SSPI allocate output tokens, which is why each sent token is
      // released with FreeContextBuffer.
      uint contextReq  = SSPIConstants.ISC_REQ_SEQUENCE_DETECT
                       | SSPIConstants.ISC_REQ_REPLAY_DETECT
                       | SSPIConstants.ISC_REQ_CONFIDENTIALITY
                       | SSPIConstants.ISC_REQ_EXTENDED_ERROR
                       | SSPIConstants.ISC_REQ_ALLOCATE_MEMORY
                       | SSPIConstants.ISC_REQ_STREAM;
      uint contextAttr = 0;
      long tsExpiry    = 0;

      // 1. Get client credentials
      crypt.GetClientCredentials(ref clientCred);

      // 2. First call to InitializeSecurityContext to create security context
      //    - Establishing a more secure session when communicating with the remote 
      //      system. Negotiated security context establishes trust with a 
      //      server and sets encryption protocol (e.g., SSL3 or TLS).
      //    - There is no input buffer on the first call

      uint rc;
      SecBufferDesc outbufdesc = new SecBufferDesc();
      SecBuffer outbuf         = new SecBuffer();
      // A fresh handle replaces any earlier context. This call passes no input context, so the
      // IntPtr overload writes the new handle here.
      context                  = new SecHandle();

      outbuf.cbBuffer          = 0;
      outbuf.bufferType        = SSPIConstants.SECBUFFER_TOKEN;
      outbuf.pvBuffer          = IntPtr.Zero;
      // The output buffer lives in unmanaged memory; PtrToStructure below reads SSPI's result back
      // and frees that memory.
      IntPtr outbufPtr         = StructureToPtr(outbuf);

      outbufdesc.ulVersion     = SSPIConstants.SECBUFFER_VERSION;
      outbufdesc.cBuffers      = 1;
      outbufdesc.pBuffers      = outbufPtr;

      SecHandle cred = clientCred;

      rc = SSPI.InitializeSecurityContextW(ref cred, IntPtr.Zero,
                  sslProps.ServerName,
                  contextReq, 0/*Needed*/, SSPIConstants.SECURITY_NATIVE_DREP,
                  IntPtr.Zero,0/*Needed*/,
                  ref context, ref outbufdesc,
                  ref contextAttr, ref tsExpiry);
      
      if (tc.DebugEnabled) Tr.Debug(tc, "InitializeSecurityContextW returned " + rc);

      // Checked before the general negative test, because this status is also negative as an int
      // and would otherwise get the general message.
      if (rc == 0x80090331) // SEC_E_ALGORITHM_MISMATCH
      {
        throw ExceptionHelper.Create(typeof(XMSException), 
          "SSL_ALGORITHM_NOT_POSSIBLE_XMSCS00085",
           new object[] {rc}, tc.NLSHelper, this);

      }
      // Informational statuses such as SEC_I_CONTINUE_NEEDED are positive and pass through.
      if ((int)rc < 0)
      {
        throw ExceptionHelper.Create(typeof(XMSException), 
          "SSL_INIT_CONTEXT_FAILED_XMSCS00084",
           new object[] {rc}, tc.NLSHelper, this);
      }

      outbuf = (SecBuffer)PtrToStructure(outbufPtr, outbuf);
      // If no token was produced, nothing is sent and the loop starts by reading.
      if (outbuf.cbBuffer != 0 && outbuf.pvBuffer != IntPtr.Zero)
      {
        // 3. Send the output token to the remote system
        byte[] token_buffer = new byte[outbuf.cbBuffer];
        Marshal.Copy(outbuf.pvBuffer, token_buffer, 0, (int)outbuf.cbBuffer);
        int cnt = socket.Send(token_buffer);
        
        // A Send result of 0 or less is treated as failure.
        if (cnt <= 0)
        {
          throw ExceptionHelper.Create(typeof(XMSException),
            "SEND_DATA_FAILED_XMSCS0080", 
            new object[] {cnt}, tc.NLSHelper, this);
        }
        SSPI.FreeContextBuffer(outbuf.pvBuffer);
        outbuf.pvBuffer = IntPtr.Zero;
      }

      //4. Start the SSL/TLS handshake loop
      //    - Initiated by client using the InitializeSecurityContext function.
      //    - Completes successfully once client and target agree on the security 
      //      of a common communication channel.
      //    - Handshake might take several iterations of calls to Initialize(), 
      //      Socket.Read(), and Socket.Write().

      ClientHandshakeLoop(socket, context, true);

      //5. Verify the server's certificate
      //    - Complete validation can be performed only <i>after</i> context is established.
      crypt.ValidateServerCertificate(sslProps.ServerName);

      if (tc.EntryEnabled) 
        Tr.Exit(tc, "ClientHandshake");
    }


    /// <summary>
    /// Feeds server handshake bytes into InitializeSecurityContextW and sends each reply token
    /// until SSPI returns SEC_E_OK. It then records leftover bytes in the extraData field and
    /// queries streamSizes. buff accumulates received bytes, with tbsize as their count. References
    /// to context inside this method use the parameter.
    /// </summary>
    private void ClientHandshakeLoop(Socket socket, SecHandle context, bool doRead)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClientHandshakeLoop");

      uint contextReq = SSPIConstants.ISC_REQ_SEQUENCE_DETECT |
                        SSPIConstants.ISC_REQ_REPLAY_DETECT   |
                        SSPIConstants.ISC_REQ_CONFIDENTIALITY |
                        SSPIConstants.ISC_REQ_EXTENDED_ERROR  |
                        SSPIConstants.ISC_REQ_ALLOCATE_MEMORY |
                        SSPIConstants.ISC_REQ_STREAM;

      byte[] buff  = new byte[INIT_BUFFER_SIZE];
      int tbsize   = 0;
      int rbsize   = 0;
      uint retval;
      uint outflgs = 0;
      long tsexpiry = 0;
      uint contextAttr = 0;

      // begin a negotiation
      retval = 0x00090312; // SEC_I_CONTINUE_NEEDED

      while(retval == 0x00090312 ||  // SEC_I_CONTINUE_NEEDED
            retval == 0x80090318 ||  // SEC_E_INCOMPLETE_MESSAGE
            retval == 0x00090320)    // SEC_I_INCOMPLETE_CREDENTIALS
      {
        // get inbound buffer if necessary
        if (tbsize == 0 || retval == 0x80090318) // SEC_E_INCOMPLETE_MESSAGE
        {
          if (doRead)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Wait for server handshake");
            // Appends at tbsize so that bytes kept from an incomplete message are preserved.
            rbsize = socket.Receive(buff, tbsize, INIT_BUFFER_SIZE - tbsize, SocketFlags.None);

            if (rbsize <= 0)
            {
              throw ExceptionHelper.Create(typeof(XMSException), 
                "RECEIVE_ERROR_DURING_NEGOTIATION_XMSCS0082",
                 new object[] {rbsize}, tc.NLSHelper, this);
            }
            tbsize += rbsize;
          }
          // Set after the read check, so only the first pass can skip reading.
          doRead = true;
        }

        // local variables, lets see if there is any performance difference
        // or garbage collector advantage (possibility?) when sometimes 
        // allocated
        IntPtr inbufptr;
        SecBufferDesc inbufdesc;
        SecBuffer[] inbuf;
        GCHandle hmsg1, hmsg2;

        SecBuffer outbuf;
        SecBufferDesc outbufdesc;
        IntPtr outbufptr;

        byte[] tkbuf;

        // Set up the input and output buffers.
        inbufptr  = IntPtr.Zero;
        inbufdesc = new SecBufferDesc();
        inbuf     = new SecBuffer[2];
        // Both the SecBuffer array and buff are pinned for the call, because the descriptor and
        // token slot hold raw addresses into them.
        hmsg1     = PinnedArray(inbuf, 0, ref inbufptr);
        hmsg2     = PinnedArray(buff, 0, ref inbuf[0].pvBuffer);

        // SECBUFFER_TOKEN is the first buffer.
        // SECBUFFER_EMPTY is the second buffer.
        inbuf[0].cbBuffer   = (uint)tbsize;
        inbuf[0].bufferType = SSPIConstants.SECBUFFER_TOKEN;

        // Add a buffer for extra data
        inbuf[1].pvBuffer   = IntPtr.Zero;
        inbuf[1].cbBuffer   = 0;
        // SSPI changes this slot to SECBUFFER_EXTRA when it did not consume all tbsize bytes.
        inbuf[1].bufferType = SSPIConstants.SECBUFFER_EMPTY;
        inbufdesc.cBuffers  = 2;
        inbufdesc.pBuffers  = inbufptr;
        inbufdesc.ulVersion = SSPIConstants.SECBUFFER_VERSION;

        // Outgoing data buffer.
        outbuf      = new SecBuffer();
        outbufdesc  = new SecBufferDesc();
        
        outbuf.cbBuffer   = 0;
        outbuf.bufferType = SSPIConstants.SECBUFFER_TOKEN;
        outbuf.pvBuffer   = IntPtr.Zero;
        outbufptr         = StructureToPtr(outbuf);

        outbufdesc.ulVersion = SSPIConstants.SECBUFFER_VERSION;
        outbufdesc.cBuffers  = 1;
        outbufdesc.pBuffers  = outbufptr;
        
        // the dance between the client and server
        retval = SSPI.InitializeSecurityContextW(ref clientCred, ref context,
                  null, // pszTargetName
                  contextReq, // fContextReq 
                  0, // reserved
                  SSPIConstants.SECURITY_NATIVE_DREP,
                  ref inbufdesc, // pInput
                  0, // Reserved
                  IntPtr.Zero, // phNewContext
                  ref outbufdesc, // pOutput
                  ref contextAttr, // pfContextAttr
                  ref tsexpiry);
        if (tc.DebugEnabled) Tr.Debug(tc, "Initialize security context returned " + retval);
        
        // free local variable
        hmsg1.Free();
        hmsg2.Free();
        
        outbuf = (SecBuffer)PtrToStructure(outbufptr, outbuf);
        // A token is sent on success, on continue-needed, or when the extended error flag is
        // returned; in the last case the token may carry an alert for the server.
        if ((retval == 0 ||           // SEC_E_OK
             retval == 0x00090312 ||  // SEC_I_CONTINUE_NEEDED
             (contextAttr & SSPIConstants.ISC_RET_EXTENDED_ERROR) != 0) &&
            outbuf.cbBuffer != 0 &&
            outbuf.pvBuffer != IntPtr.Zero)
        { 
          // Send response to server if there is one.
          tkbuf = new byte[outbuf.cbBuffer];
          Marshal.Copy(outbuf.pvBuffer, tkbuf, 0, (int)outbuf.cbBuffer);
          rbsize = socket.Send(tkbuf);
          if (rbsize <= 0)
          {
            throw ExceptionHelper.Create(typeof(XMSException), 
              "SEND_DATA_FAILED_XMSCS0080", 
              new object[] {rbsize}, tc.NLSHelper, this);
          }
          if (tc.DebugEnabled) 
            Tr.Debug(tc, rbsize + " bytes of handshake data sent\n");

          SSPI.FreeContextBuffer(outbuf.pvBuffer);
          outbuf.pvBuffer = IntPtr.Zero;
        }

        // determine whether or not negotiation is finished
        if (retval != 0x80090318) // SEC_E_INCOMPLETE_MESSAGE
        {
          if (retval == 0) // SEC_E_OK
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Handshake successful");

            // Extra bytes are the tail of buff: the last cbBuffer of the tbsize bytes received.
            if (inbuf[1].bufferType == SSPIConstants.SECBUFFER_EXTRA)
            {
              // check if server returned extra payload
              tkbuf = new byte[inbuf[1].cbBuffer];
              Array.Copy(buff, tbsize - (int)inbuf[1].cbBuffer, tkbuf, 0,
                            (int)inbuf[1].cbBuffer);
              extraData.cbBuffer   = inbuf[1].cbBuffer;
              extraData.bufferType = SSPIConstants.SECBUFFER_TOKEN;
              extraData.pvBuffer   = tkbuf;
            }
            else
            {
              extraData.cbBuffer   = 0;
              extraData.bufferType = SSPIConstants.SECBUFFER_EMPTY;
              extraData.pvBuffer   = null;
            }

            // Determine packet sizes.
            streamSizes = new SecPkgContext_StreamSizes();
            IntPtr streamSizesptr = StructureToPtr(streamSizes);
            retval = SSPI.QueryContextAttributes(ref context,
                           SSPIConstants.SECPKG_ATTR_STREAM_SIZES, 
                           streamSizesptr);
            streamSizes = (SecPkgContext_StreamSizes)PtrToStructure(streamSizesptr, streamSizes);
            break;
          }
          // The server asked for client credentials that could not be supplied, so this is
          // reported as a client authentication failure.
          if (retval == 0x00090320) // SEC_I_INCOMPLETE_CREDENTIALS
          {
            throw ExceptionHelper.Create(typeof(XMSException),
              "CLIENT_AUTH_FAILED_XMSCS00083",
              null, tc.NLSHelper, this);
          }
          if ((int)retval < 0)
          {
            throw ExceptionHelper.Create(typeof(XMSException),
              "SSL_NEGOTIATION_FAILED_XMSCS0081",
              new object[] {retval}, tc.NLSHelper, this);
          }
          // Copy any leftover data from the "extra" buffer, and go around
          // again.

          if (inbuf[1].bufferType == SSPIConstants.SECBUFFER_EXTRA)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Save extra data");
            // Example: with tbsize 3000 and 200 extra bytes, buff[2800..3000) moves to the front
            // and tbsize becomes 200. Because tbsize is then non-zero and the status is
            // continue-needed, the next pass feeds those bytes without reading.
            Array.Copy(buff, tbsize - (int)inbuf[1].cbBuffer, buff,
                0, (int)inbuf[1].cbBuffer);
            tbsize = (int)inbuf[1].cbBuffer;
          }
          else
          {
            // All input was consumed, so the next pass reads from the socket.
            tbsize = 0;
          }
        }
      }
      if (tc.EntryEnabled) 
        Tr.Exit(tc, "ClientHandshakeLoop");
    }

    /// <summary>
    /// Releases the SSPI context. Encrypting or decrypting afterwards needs a new ClientHandshake.
    /// </summary>
    internal void DeleteContext()
    {
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "DeleteContext");

      SSPI.DeleteSecurityContext(ref context);

      if (tc.EntryEnabled) 
        Tr.Exit(tc, "DeleteContext");
    }

    //CHECKSTYLE:OFF Justification CMVC171243 marshalling methods
    internal IntPtr StructureToPtr(object structure)
    {
      // Allocates unmanaged memory of the structure's marshalled size and copies the structure
      // into it. The pointer must go back through PtrToStructure, which frees it.
      IntPtr output = Marshal.AllocHGlobal(
                      Marshal.SizeOf(structure.GetType()));
      Marshal.StructureToPtr(structure, output, true);
      return output;
    }

    internal object PtrToStructure(IntPtr structPtr, object oldStructure)
    {
      // Reads the memory as the type of oldStructure, then frees structPtr, so the pointer cannot
      // be used after this call.
      object output = Marshal.PtrToStructure(structPtr,oldStructure.GetType());
      Marshal.FreeHGlobal(structPtr);
      return output;
    }

    internal GCHandle PinnedArray(Array arr, int offset,
                                          ref IntPtr arrPtr)
    {
      // The whole array is pinned, and offset only selects the element whose address is returned.
      // The caller must Free the handle once native code no longer uses the pointer.
      GCHandle handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
      arrPtr = Marshal.UnsafeAddrOfPinnedArrayElement(arr, offset);
      return handle;
    }
    //CHECKSTYLE:OFF
  }
}
