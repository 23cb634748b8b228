  using System;
  using System.Collections;
  using System.Net;
  using System.Net.Sockets;
  using System.Security.Cryptography.X509Certificates;
  using IBM.XMS;
  using IBM.XMS.Util;
  using IBM.XMS.Comms;
  namespace IBM.XMS.Comms.SSL
  {
    public class SecureSocket : Socket
    {
      public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : this(addressFamily, socketType, protocolType, null)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SecureSocket", new Object[] { });
        if (tc.EntryEnabled) Tr.Exit(tc, "SecureSocket", new Object[] { });
      }

      // This constructor is used internally when an accept is made.
      public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, Hashtable cfgProps) : base(addressFamily, socketType, protocolType)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SecureSocket", new Object[] { });

        if(!SSLConfig.SecureSocketsEnabled)
        {
          throw ExceptionHelper.Create(typeof(NotSupportedException), "SSL_NOT_SUPPORTED_XMSCS0042", null, tc.NLSHelper, this);
        }

        SSLProperties sslProps = new SSLProperties();
        sslProps.SecureProtocol = SecureProtocolType.TLS_1;
        if(cfgProps != null)
        {
          sslProps.CipherSpec = (string)cfgProps["XMSC_WPM_SSL_CIPHER_SUITE"];
          sslProps.ClientCertFriendlyName = (string)cfgProps["XMSC_WPM_SSL_KEYRING_LABEL"];
        }
        if (tc.DebugEnabled) Tr.Debug(tc, "CipherSpec: " + sslProps.CipherSpec);
        if (tc.DebugEnabled) Tr.Debug(tc, "ClientCertFriendlyName: " + sslProps.ClientCertFriendlyName);

        this.sslProps = sslProps;
        this.sslWrapper = new SSL(sslProps);
        this.secureProtocolType = sslProps.SecureProtocol;
        if (tc.EntryEnabled) Tr.Exit(tc, "SecureSocket", new Object[] { });
      }

      // Method to allow control of accepting a secure connection.
      public new IAsyncResult BeginAccept(AsyncCallback callback, object state)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "BeginAccept", new Object[] { });

        IAsyncResult aResult;
        
        if (secureProtocolType == SecureProtocolType.NONE)
        {
          aResult = base.BeginAccept(callback, state);
        }
        else
        {
          Tr.Error(tc, "TODO: Secure accept not implemented since it is not required for clients.", new Object[] { });
          aResult = new AsyncResult(callback, state);

          // Secure accept, not required when used in a client context.
          base.BeginAccept(new AsyncCallback(OnAccept), aResult);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "BeginAccept", new Object[] { });
        return aResult;
      }

      // Method stub for secure accept
      private void OnAccept(IAsyncResult result)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "OnAccept", new Object[] { });
        AsyncResult mresult = (AsyncResult)result.AsyncState;
        mresult.AcceptedSocket = base.EndAccept(result);
        mresult.Set();
        if (tc.EntryEnabled) Tr.Exit(tc, "OnAccept", new Object[] { });
      }

      // Complete the BeginAccept
      public new Socket EndAccept(IAsyncResult _asyncResult)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "EndAccept", new Object[] { });

        Socket socket;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          socket = base.EndAccept(_asyncResult);
        }
        else
        {
          AsyncResult asyncResult = (AsyncResult)_asyncResult;
          if (asyncResult == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: asyncResult");
            throw new ArgumentNullException("asyncResult");
          }
          if (!asyncResult.IsCompleted)
          {
            asyncResult.WaitOne();
          }
          if (asyncResult.Exception != null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing: asyncResult.Exception: " + asyncResult.Exception.Message);
            throw asyncResult.Exception;
          }
          socket = asyncResult.AcceptedSocket;
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "EndAccept", new Object[] { });

        return socket;
      }

      // Methods to allow control of connecting a secure connection
      public new IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, Object state)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "BeginConnect", new Object[] { });

        IAsyncResult aResult;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          aResult = base.BeginConnect(remoteEP, callback, state);
        }
        else
        {
          // For a client socket, start the handshake with the server machine.
          // If there's no server name, set it to the remote end point.
          if(remoteEP == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: remoteEP");
            throw new ArgumentNullException("remoteEP");
          }

          if (sslProps.ServerName == null)
            sslProps.ServerName = ((IPEndPoint)remoteEP).Address.ToString();

          aResult = new AsyncResult(callback, state);
          base.BeginConnect(remoteEP, new AsyncCallback(OnConnect), aResult);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "BeginConnect", new Object[] { });
        return aResult;
      }

      // Method to finalize the connection of a secure socket to a server.
      private void OnConnect(IAsyncResult result)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "OnConnect", new Object[] { });

        AsyncResult mresult = (AsyncResult)result.AsyncState;

        // Connect to the socket with the TCP/IP layer, then do the TLS handshake.
        try
        {
          base.EndConnect(result);
          sslWrapper.ClientHandshake(this);
        }
        catch (Exception e)
        {
          mresult.Exception = e;
        }

        // Tell the caller that the socket connection is done.
        mresult.Set();

        if (tc.EntryEnabled) Tr.Exit(tc, "OnConnect", new Object[] { });
      }
    
      // End the connection of a secure socket.
      public new void EndConnect(IAsyncResult _asyncResult)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "EndConnect", new Object[] { });

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          base.EndConnect(_asyncResult);
        }
        else
        {
          AsyncResult asyncResult = (AsyncResult)_asyncResult;
          if (asyncResult == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: asyncResult");
            throw new ArgumentNullException("asyncResult");
          }
          if (!asyncResult.IsCompleted)
          {
            asyncResult.WaitOne();
          }
          if (asyncResult.Exception != null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing: asyncResult.Exception: " + asyncResult.Exception.Message);
            throw asyncResult.Exception;
          }
        }
      
        if (tc.EntryEnabled) Tr.Exit(tc, "EndConnect", new Object[] { });
      }

      // This call also has to return when the secure WebSphere connection is made.
      public new void Connect(EndPoint remoteEP)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Connect", new Object[] { });

        EndConnect(BeginConnect(remoteEP, null, null));
      
        if (tc.EntryEnabled) Tr.Exit(tc, "Connect", new Object[] { });
      }

      // Receive extended API
      public new IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "BeginReceive", new Object[] { });

        IAsyncResult aResult;
        AsyncResult receiveResult;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          aResult = base.BeginReceive(buffer, offset, size, socketFlags, callback, state);
        }
        else
        {
          // Check the arguments
          if (buffer == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: buffer");
            throw new ArgumentNullException("buffer");
          }
          if (offset < 0 || offset > buffer.Length)
          {
            throw ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "VALUE_OUT_OF_RANGE_CWSCS0040", new Object[] { "offset", offset, 0, buffer.Length }, tc.NLSHelper, this);
          }
          if (size < 0 || size > buffer.Length - offset)
          {
            throw ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "VALUE_OUT_OF_RANGE_CWSCS0040", new Object[] { "size", size, 0, buffer.Length - offset }, tc.NLSHelper, this);
          }

          receiveResult = new AsyncResult(callback, state);
          aResult = receiveResult;
          
          receiveResult.ReceiveFlags = socketFlags;
          receiveResult.CallersReceiveBuffer = ByteBufferFactory.Instance.Make(buffer, offset, size);
          
          lock (this)
          {
            if (activeReceive == null)
            {
              activeReceive = receiveResult;
            }
            else
            {
              pendingReceives.Enqueue(receiveResult);
              return receiveResult;
            }
          }
          DoReceive(receiveResult);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "BeginReceive", new Object[] { });
        return aResult;

      }

      private void DoReceive(AsyncResult receiveResult)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "DoReceive", new Object[] { });

        // receiveResult.CallersReceiveBuffer is the original buffer supplied by the
        // caller of Receive.  It will be used to store plaintext data when we
        // get that back, or link directly to an encrypted data buffer in the case
        // that the caller's buffer is not large enough.
        int callersbuffersize = receiveResult.CallersReceiveBuffer.NumberRemaining;
        byte[] callersbyteBuffer = receiveResult.CallersReceiveBuffer.ByteArray;
        int callersbuffposn = receiveResult.CallersReceiveBuffer.Position;

        if (receivedBuffer != null && receivedBuffer.NumberRemaining > 0)
        {
          // We've finished using this buffer previously and no more decrypted
          // data is required until we've handed this back to the caller.
          if (tc.DebugEnabled) Tr.Debug(tc, receivedBuffer.NumberRemaining + " bytes of decrypted data left over from previous receive");
          int bytesHanded = (receivedBuffer.NumberRemaining > callersbuffersize) ? callersbuffersize : receivedBuffer.NumberRemaining;
          int bytesLeftOverInReceived = receivedBuffer.NumberRemaining - bytesHanded;
          
          Array.Copy(receivedBuffer.ByteArray, receivedBuffer.Position, callersbyteBuffer, callersbuffposn, bytesHanded);
          if (bytesLeftOverInReceived == 0)
          {
            receivedBuffer.Empty();
          }
          else
          {
            receivedBuffer.Position += bytesHanded;
          }
          receiveResult.BytesReceived = bytesHanded;
          StartNextReceive();
          receiveResult.Set();
        }
        else if (partialReceivedBuffer != null && partialReceivedBuffer.NumberRemaining > 0)
        {
          // We've finished using this buffer previously but still have an incomplete record
          // to decrypt. Continue with this buffer for our next read so we can complete the
          // decryption.
          if (tc.DebugEnabled) Tr.Debug(tc, partialReceivedBuffer.NumberRemaining + " bytes of encrypted data left over from previous receive");

          // We use the partial received buffer as our receive buffer
          receiveResult.ReceiveBuffer = AllocateBuffer(partialReceivedBuffer, BUFFER_SIZE);
          receiveResult.BytesReceived = partialReceivedBuffer.NumberRemaining;
          
          // As the partly received buffer & the data in it now belongs to the receive result,
          // we null the instance pointer so as not to try and use it in the next DoReceive
          partialReceivedBuffer = null;
          base.BeginReceive(receiveResult.ReceiveBuffer.ByteArray,
            receiveResult.BytesReceived,
            receiveResult.ReceiveBuffer.NumberRemaining - receiveResult.BytesReceived,
            receiveResult.ReceiveFlags,
            new AsyncCallback(OnReceive),
            receiveResult);
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "No data left over from previous receives");
          // Allocate it straight away - no need to store or reallocate it
          receiveResult.ReceiveBuffer = receiveResult.CallersReceiveBuffer;
          base.BeginReceive(callersbyteBuffer,
            callersbuffposn,
            callersbuffersize,
            receiveResult.ReceiveFlags,
            new AsyncCallback(OnReceive),
            receiveResult);
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "DoReceive", new Object[] { });
      }

      private void StartNextReceive()
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "StartNextReceive", new Object[] { });

        AsyncResult nextReceiveResult;
        lock (this)
        {
          if (pendingReceives != null && pendingReceives.Count > 0)
          {
            nextReceiveResult = (AsyncResult)pendingReceives.Dequeue();
            activeReceive = nextReceiveResult;
            DoReceive(nextReceiveResult);
          }
          else
          {
            activeReceive = null;
          }
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "StartNextReceive", new Object[] { });
      }

      private void OnReceive(IAsyncResult result)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "OnReceive", new Object[] { });
        AsyncResult receiveResult = (AsyncResult)result.AsyncState;

        try
        {
          int bytesReceived = base.EndReceive(result);
          int numberWithheld = 0;

          int receivedMessagePosn = receiveResult.ReceiveBuffer.Position;
          // Reads may happen after all data has been returned by the decrypt.
          if (bytesReceived > 0 || (bytesReceived == 0 && receiveResult.BytesReceived > 0))
          {
            receiveResult.BytesReceived += bytesReceived;
            numberWithheld = sslWrapper.DecryptMessage(this, receiveResult.ReceiveBuffer.ByteArray, ref receivedMessagePosn,
                                                       receiveResult.BytesReceived, ref partialReceivedBuffer);
          }

          // SEC_E_INCOMPLETE_MESSAGE
          if (numberWithheld == -2146893032 && bytesReceived == 0)
          {
            // The connection was closed while only an incomplete record was buffered.
            receiveResult.BytesReceived = 0;
            StartNextReceive();
            receiveResult.Set();
          }
          else if (numberWithheld == -2146893032)
          {
            if (receiveResult.BytesReceived == receiveResult.ReceiveBuffer.NumberRemaining)
            {
              // SSL KeyRecord was too big for buffer - allocate a bigger one, copying any existing data.
              receiveResult.ReceiveBuffer = AllocateBuffer(receiveResult.ReceiveBuffer, 0);
            }

            // Read after all data is decrypted.
            base.BeginReceive(receiveResult.ReceiveBuffer.ByteArray,
              receiveResult.ReceiveBuffer.Position + receiveResult.BytesReceived,
              receiveResult.ReceiveBuffer.NumberRemaining - receiveResult.BytesReceived,
              receiveResult.ReceiveFlags,
              new AsyncCallback(OnReceive),
              receiveResult);
          }
          else
          {
            if(numberWithheld < 0)
            {
              throw ExceptionHelper.Create(typeof(XMSException), "ERROR_DECRYPT_MSG_XMSCS0041", new Object[] { numberWithheld }, tc.NLSHelper, this);
            }
            else
            {
              int rawNumberReceived = numberWithheld;
              if (rawNumberReceived > 0)
              {
                // Copy up to rawNumberReceived from the receiveResult.ReceiveBuffer into the CallersReceiveBuffer.
                // Anything that doesn't fit (ie possibly some of SchannelBUFFERDATAPost) gets stored in
                // receivedBuffer to be handed back on subsequent receives.
                int bytesToHandBack = receiveResult.CallersReceiveBuffer.NumberRemaining > rawNumberReceived ? rawNumberReceived : receiveResult.CallersReceiveBuffer.NumberRemaining;
                int bytesLeftOver = rawNumberReceived - bytesToHandBack;
                Array.Copy(receiveResult.ReceiveBuffer.ByteArray, receivedMessagePosn, receiveResult.CallersReceiveBuffer.ByteArray, receiveResult.CallersReceiveBuffer.Position, bytesToHandBack);
              
                receiveResult.BytesReceived = bytesToHandBack;
                
                if (bytesLeftOver > 0)
                {
                  // Reset the position of the received buffer to the bytes that haven't been handed back
                  receiveResult.ReceiveBuffer.Position = receivedMessagePosn + bytesToHandBack;

                  // Save this buffer, to return the remaining bytes in subsequent reads.
                  if (receiveResult.CallersReceiveBuffer == receiveResult.ReceiveBuffer)
                  {
                    // Allocate a new buffer of the correct size.
                    receivedBuffer = AllocateBuffer(receiveResult.ReceiveBuffer, bytesLeftOver);
                  }
                  else
                  {
                    receivedBuffer = receiveResult.ReceiveBuffer;
                  }
                  receivedBuffer.Limit = receivedBuffer.Position + bytesLeftOver;
                }
              }
              StartNextReceive();
              receiveResult.Set();
            }
          }
        }
        catch (Exception e)
        {
          receiveResult.Exception = e;
          receiveResult.Set();
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "OnReceive", new Object[] { });
      }

      private IByteBuffer AllocateBuffer(IByteBuffer buf, int minSize)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "AllocateBuffer", new Object[] { });

        // We'll reallocate the buffer by copying what we've been given and using a new buffer to finish the job.
        // We've been asked to add an extra BUFFER_SIZE bytes, or to grow the buffer up to a certain size.
        int sizeRequired = (minSize > BUFFER_SIZE) ? minSize : BUFFER_SIZE;

        IByteBuffer newBuffer = buf;
        if (buf == null)
        {
          // No data to copy, just make a new one of the required size.
          newBuffer = ByteBufferFactory.Instance.Make(sizeRequired);
        }
        else
        {
          newBuffer = ByteBufferFactory.Instance.Make(buf.NumberRemaining + sizeRequired);
          if (buf.NumberRemaining > 0)
          {
            Array.Copy(buf.ByteArray, buf.Position, newBuffer.ByteArray, 0, buf.NumberRemaining);
          }
          newBuffer.Position = 0;
          newBuffer.Limit = buf.NumberRemaining + sizeRequired;
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "AllocateBuffer", new Object[] { });

        return newBuffer;
      }

      // Receive extended API
      public new int EndReceive(IAsyncResult _asyncResult)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "EndReceive", new Object[] { });

        int count;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          count = base.EndReceive(_asyncResult);
        }
        else
        {
          AsyncResult asyncResult = (AsyncResult)_asyncResult;
          if (asyncResult == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: asyncResult");
            throw new ArgumentNullException("asyncResult");
          }
          if (!asyncResult.IsCompleted)
          {
            asyncResult.WaitOne();
          }
          if (asyncResult.Exception != null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing: asyncResult.Exception: " + asyncResult.Exception.Message);
            throw asyncResult.Exception;
          }
          count = asyncResult.BytesReceived;
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "EndReceive", new Object[] { });
        return count;
      }

      // Receive APIs
      public new int Receive(byte[] buffer)
      {
        return Receive(buffer, 0, buffer.Length, SocketFlags.None);
      }
      public new int Receive(byte[] buffer, SocketFlags socketFlags)
      {
        return Receive(buffer, 0, buffer.Length, socketFlags);
      }

      public new int Receive(byte[] buffer, int size, SocketFlags socketFlags)
      {
        return Receive(buffer, 0, size, socketFlags);
      }

      public new int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Receive", new Object[] { });

        int count = this.EndReceive(this.BeginReceive(buffer, offset, size, socketFlags, null, null));
        
        if (tc.EntryEnabled) Tr.Exit(tc, "Receive", new Object[] { });

        return count;
      }

      // Send extended API
      public new IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "BeginSend", new Object[] { });

        IAsyncResult aResult;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          aResult = base.BeginSend(buffer, offset, size, socketFlags, callback, state);
        }
        else
        {
          if (buffer == null)
          {
            throw new ArgumentNullException("buffer");
          }
          // Check the arguments other than size which may change due to MQIA or encryption
          if (offset < 0 || offset > buffer.Length)
          {
            throw ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "VALUE_OUT_OF_RANGE_CWSCS0040", new Object[] { "offset", offset, 0, buffer.Length }, tc.NLSHelper, this);
          }
          if (size < 0 || size > buffer.Length - offset)
          {
            throw ExceptionHelper.Create(typeof(ArgumentOutOfRangeException), "VALUE_OUT_OF_RANGE_CWSCS0040", new Object[] { "size", size, 0, buffer.Length - offset }, tc.NLSHelper, this);
          }

          AsyncResult sendResult = new AsyncResult(callback, state);
          aResult = sendResult;

          // Encrypt the data and send it. The data doesn't necessarily get sent in just one
          // send.
          try
          {
            // Need to copy the bytes to insert the MQIA/SPI header in - won't fit
            // in the appl's buffer.
            // Most of this overhead is in doing this encryption copy.
            byte[] tmpBuffer = new byte[size];
            Array.Copy(buffer, offset, tmpBuffer, 0, size);

            IByteBuffer[] buffers = sslWrapper.EncryptMessage(tmpBuffer, 0, size);
            sendResult.SendCount = buffers.Length;
            sendResult.BytesTotalUserDataToSend = size;
            
            for (int i = 0; i < buffers.Length; i++)
            {
              base.BeginSend(buffers[i].ByteArray,
                             buffers[i].Position,
                             buffers[i].NumberRemaining,
                             socketFlags,
                             new AsyncCallback(OnSend),
                             sendResult);
            }
          }
          catch (Exception exc)
          {
            FFDCFilter.ProcessException(exc, "IBM.XMS.Comms.SSL.SecureSocket.OnSend", "XMS_SSL_3");
            sendResult.Exception = exc;
            sendResult.Set();
          }
        }
        
        if (tc.EntryEnabled) Tr.Exit(tc, "BeginSend", new Object[] { });

        return aResult;
      }

      // Method to finalize the sending of some encrypted data.
      private void OnSend(IAsyncResult result)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "OnSend", new Object[] { });

        AsyncResult sendResult = (AsyncResult)result.AsyncState;

        try
        {
          sendResult.BytesSent += base.EndSend(result);
          sendResult.SendCount--;
          if (sendResult.SendCount == 0)
          {
            sendResult.Set();
          }
        }
        catch (Exception exc)
        {
          sendResult.Exception = exc;
          sendResult.Set();
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "OnSend", new Object[] { });
      }

      // Send extended API
      public new int EndSend(IAsyncResult _asyncResult)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "EndSend", new Object[] { });
        
        int count;

        if (secureProtocolType == SecureProtocolType.NONE)
        {
          count = base.EndSend(_asyncResult);
        }
        else
        {
          AsyncResult asyncResult = (AsyncResult)_asyncResult;
          if (asyncResult == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing ArgumentNullException: asyncResult");
            throw new ArgumentNullException("asyncResult");
          }
          if (!asyncResult.IsCompleted)
          {
            asyncResult.WaitOne();
          }
          if (asyncResult.Exception != null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Throwing: asyncResult.Exception: " + asyncResult.Exception.Message);
            throw asyncResult.Exception;
          }
          // Report the size of the user data rather than the encrypted count stored in the result object
          count = asyncResult.BytesTotalUserDataToSend;
        }
        
        if (tc.EntryEnabled) Tr.Exit(tc, "EndSend", new Object[] { });

        return count;
      }

      // Send APIs
      public new int Send(byte[] buffer)
      {
        return Send(buffer, 0, buffer.Length, SocketFlags.None);
      }
      public new int Send(byte[] buffer, SocketFlags socketFlags)
      {
        return Send(buffer, 0, buffer.Length, socketFlags);
      }

      public new int Send(byte[] buffer, int size, SocketFlags socketFlags)
      {
        return Send(buffer, 0, size, socketFlags);
      }

      public new int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Send", new Object[] { });

        int bytesSent = this.EndSend(this.BeginSend(buffer, offset, size, socketFlags, null, null));

        if (tc.EntryEnabled) Tr.Exit(tc, "Send", new Object[] { });
        return bytesSent;
      }

      // Close / Dispose
      public new void Close()
      {
        // Sync this method to avoid problems with callbacks closing the socket
        bool closeSocket = false;
        lock(this)
        {
          if (isClosed == false)
            closeSocket = true;
          isClosed = true;
        }
        if (closeSocket)
        {
          sslWrapper.DeleteContext();
          base.Close();
        }
      }

      public new void Dispose(bool disposing)
      {
        if (!disposing)
        {
          // Sync this method to avoid problems with callbacks closing the socket
          bool closeSocket = false;
          lock(this)
          {
            if (isClosed == false)
              closeSocket = true;
            isClosed = true;
          }
          if (closeSocket)
          {            
            sslWrapper.DeleteContext();
          }
        }
        base.Dispose(disposing);
      }

      private SecureProtocolType secureProtocolType;

      // This object controls how secure sockets are established.
      private SSLProperties sslProps;
      // This object contains the methods for actually doing the SSL stuff.
      private SSL sslWrapper;
      // Leftover decrypted data.
      private IByteBuffer receivedBuffer;
      // Leftover undecrypted data.
      private IByteBuffer partialReceivedBuffer;
      // To prevent simultaneous receives - while one is active, all additional
      // ones get chained on the pendingReceives queue:
      private AsyncResult activeReceive;
      private Queue pendingReceives = new Queue();

      private bool isClosed = false;

      // This buffer is used to store encrypted bytes to be passed to the Secur32 layer
      // to be decrypted:
      // Make the receive buffer bigger than the MTU size of ethernet to allow for
      // some data in advance of processing it in the use case of wanting to get the header info.
      static readonly int BUFFER_SIZE;

      private static TraceComponent tc = Tr.Register(typeof(SecureSocket), "XmsSSL", "IBM.XMS.NLS.XMSCSMessages");

      static SecureSocket()
      {
        BUFFER_SIZE = SSLConfig.BufferSize;
        
        if (tc.DebugEnabled) Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Ssl/SecureSocket.cs, netClient, nn200, nn200-L140304 1.13.4.1");
      }  
    }
  }
