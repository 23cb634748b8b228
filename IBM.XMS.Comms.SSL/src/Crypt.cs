using System;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.SSL
{
  /// <summary>
  /// Pulls in all Windows interop code. It does the following :
  /// 1. Establishes client and server credentials.
  /// 2. Performs the client and server side of the handshake.
  /// 3. Encrypts and decrypts messages so that they can be exchanged by
  /// a client and a server over SSL.
  /// </summary>
  internal class Crypt
  {
    /// <summary>
    ///  Encoding type to use for loading certificates
    /// </summary>
    private const int certEncoding =(WinCrypt.X509_ASN_ENCODING | WinCrypt.PKCS_7_ASN_ENCODING);

    /// <summary>
    /// Reported when an issuer's signature on a certificate does not verify
    /// </summary>
    private const int TRUST_E_CERT_SIGNATURE = unchecked((int) 0x80096004);

    /// <summary>
    /// Reported when a certificate is outside its validity period
    /// </summary>
    private const int CERT_E_EXPIRED = unchecked((int) 0x800B0101);

    /// <summary>
    /// Reported when no issuer for a certificate is in the trust store
    /// </summary>
    private const int CRYPT_E_NOT_FOUND = unchecked((int) 0x80092004);

    /// <summary>
    /// Trace variables
    /// </summary>
    private static TraceComponent tc = Tr.Register(typeof(Crypt), "XmsSSL", "IBM.XMS.NLS.XMSCSMessages");

    /// <summary>
    /// Class for all information we need about a crypto algorithm
    /// </summary>
    private class CipherSpecInfo
    {
      public string name;
      public int keyExchangeAlg;
      public int encryptAlg;
      public int digestAlg;
      public int bits;

      /// <summary>
      /// Construct our data extraction class
      /// </summary>
      /// <param name="name">Algorithm name</param>
      /// <param name="keyExchangeAlg">keyExchange algorithm</param>
      /// <param name="encryptAlg">encryption algorithm</param>
      /// <param name="digestAlg">digest algorithm</param>
      /// <param name="bits">bit size for key</param>
      public CipherSpecInfo(
        string name,
        int keyExchangeAlg,
        int encryptAlg,
        int digestAlg,
        int bits)
      {
        this.name = name;
        this.keyExchangeAlg = keyExchangeAlg;
        this.encryptAlg = encryptAlg;
        this.digestAlg = digestAlg;
        this.bits = bits;
      }
    }

    /// <summary>
    /// Name to algorithm map
    /// </summary>
    private static CipherSpecInfo[] cipherSpecsMap = new CipherSpecInfo[]
      { 
        //BEGIN These are the traditional MQ ones
        new CipherSpecInfo("SSL_RSA_WITH_NULL_MD5", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_NULL, WinCrypt.CALG_MD5, -1),
        new CipherSpecInfo("SSL_RSA_EXPORT_WITH_RC2_CBC_40_MD5", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_RC2, WinCrypt.CALG_MD5, 40),
        new CipherSpecInfo("SSL_RSA_EXPORT_WITH_RC4_40_MD5", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_RC4, WinCrypt.CALG_MD5, 40),
        new CipherSpecInfo("SSL_RSA_WITH_RC4_128_MD5", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_RC4, WinCrypt.CALG_MD5, 128),
        new CipherSpecInfo("SSL_RSA_WITH_NULL_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_NULL, WinCrypt.CALG_SHA, -1),
        new CipherSpecInfo("SSL_RSA_EXPORT1024_WITH_RC4_56_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_RC4, WinCrypt.CALG_SHA, 56),
        new CipherSpecInfo("SSL_RSA_WITH_RC4_128_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_RC4, WinCrypt.CALG_SHA, 128),
        new CipherSpecInfo("SSL_RSA_WITH_DES_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_DES, WinCrypt.CALG_SHA, 56),
        new CipherSpecInfo("SSL_RSA_EXPORT1024_WITH_DES_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_DES, WinCrypt.CALG_SHA, 56),
        new CipherSpecInfo("SSL_RSA_FIPS_WITH_DES_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_DES, WinCrypt.CALG_SHA, 56),
        new CipherSpecInfo("SSL_RSA_WITH_3DES_EDE_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_3DES, WinCrypt.CALG_SHA, 168),
        new CipherSpecInfo("SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_3DES, WinCrypt.CALG_SHA, 168),
        //BEGIN These are the new MQ ones. 
        new CipherSpecInfo("TLS_RSA_WITH_DES_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_DES, WinCrypt.CALG_SHA, 56),
        new CipherSpecInfo("TLS_RSA_WITH_3DES_EDE_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_3DES, WinCrypt.CALG_SHA, 168),
        new CipherSpecInfo("TLS_RSA_WITH_AES_128_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_AES_128, WinCrypt.CALG_SHA, 128),
        new CipherSpecInfo("TLS_RSA_WITH_AES_256_CBC_SHA", WinCrypt.CALG_RSA_KEYX, WinCrypt.CALG_AES_256, WinCrypt.CALG_SHA, 256)
      };

    static Crypt()
    {
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Ssl/Crypt.cs, netClient, nn200, nn200-L140304 1.12.1.1");
      }
    }

    private SSL ssl;

    private SSLProperties sslProps;

    /// <summary>
    /// If non-null specifies the name of the keystore to use 
    /// </summary>
    private string keyStoreFileName = SSLConfig.KeyStoreFileName;

    /// <summary>
    /// If non-null specifies the name of the truststore to use 
    /// </summary>
    private string trustStoreFileName = SSLConfig.TrustStoreFileName;

    internal Crypt(SSL ssl, SSLProperties sslProps)
    {
      this.ssl = ssl;
      this.sslProps = sslProps;
    }

    /// <summary>
    /// Opens a cert store. If fileName is null then isKeyStore is
    /// used to determine whether to open the windows (Personal) keystore.
    /// </summary>
    /// <param name="fileName">Optional filename of cert store</param>
    /// <param name="isKeyStore">True iff opening keystore</param>
    private IntPtr OpenCertStore(string fileName, bool isKeyStore)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "OpenCertStore");
      }

      IntPtr certStore = IntPtr.Zero;

      if (fileName != null)
      {
        certStore = WinCrypt.CertOpenStore("File",
                                           certEncoding,
                                           IntPtr.Zero,
                                           0,
                                           fileName);
      }
      else if (isKeyStore)
      {
        certStore = WinCrypt.CertOpenSystemStoreW(IntPtr.Zero, "MY");
      }

      if (certStore == IntPtr.Zero)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "CERT_STORE_OPEN_FAILED_XMSCS0001", 
          new object[2] {
            (fileName == null ? "SYSTEM_STORE" : fileName), 
            Marshal.GetLastWin32Error() }, tc.NLSHelper, this);
      }
      else if (tc.DebugEnabled)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Opened certificate store " + fileName);
        }
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "OpenCertStore");
      }
      return certStore;
    }

    /// <summary>
    /// Get the client's credentials (i.e. certificate)
    /// </summary>
    /// <param name="clientCred">Resulting client credentials</param>
    internal void GetClientCredentials(ref SecHandle clientCred)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetClientCredentials");
      }
      SCHANNEL_CRED schannelCred = new SCHANNEL_CRED();
      schannelCred.dwVersion = WinCrypt.SCHANNEL_CRED_VERSION;
      schannelCred.grbitEnabledProtocols = 0;

      //   Tell SChannel that we ourselves are supplying the server cert
      // and we do not want it to verify it again
      schannelCred.dwFlags |= WinCrypt.SCH_CRED_NO_DEFAULT_CREDS;
      schannelCred.dwFlags |= WinCrypt.SCH_CRED_MANUAL_CRED_VALIDATION;

      // Now set up the crypto algorithm for this connection 
      // I.e. select the algorithms that are allowed to be used in
      // the supplied cipher suite 

      int index = FindCipherSpecIndex(sslProps.CipherSpec);

      // Set up map of supported algorithms
      int[] aiAlgIDs = new int[]{ 
                                  cipherSpecsMap[index].digestAlg,
                                  cipherSpecsMap[index].encryptAlg,
                                  cipherSpecsMap[index].keyExchangeAlg
                                };

      // Get pinned structure so we can do unsafe calls.
      System.IntPtr unmanagedAiAlgIDs = IntPtr.Zero;

      GCHandle gcHandle = ssl.PinnedArray(aiAlgIDs, 
                                          0, 
                                          ref unmanagedAiAlgIDs);
      
      schannelCred.cSupportedAlgs = aiAlgIDs.Length;
      schannelCred.palgSupportedAlgs = unmanagedAiAlgIDs;
      schannelCred.dwMinimumCipherStrength = cipherSpecsMap[index].bits;
      schannelCred.dwMaximumCipherStrength = cipherSpecsMap[index].bits;

      // If friendly name of client certificate is set, then locate client cert 
      // in system store
      IntPtr certStore;
      if (sslProps.ClientCertFriendlyName != null)
      {
        certStore = OpenCertStore(keyStoreFileName, true);

        string keystoreClientIssuer  = SSLConfig.KeyStoreClientIssuer;
        string keystoreClientSubject = SSLConfig.KeyStoreClientSubject;

        string fn = sslProps.ClientCertFriendlyName;

        IntPtr foundCertPtr = IntPtr.Zero;
        string certFriendlyName = null;

        try
        {
          StringBuilder nameBuffer = new StringBuilder(250);
          certFriendlyName = "friendly name:" + fn;

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Searching for certificate with friendly name:", new object[] {fn});
          }

          while ((foundCertPtr = WinCrypt.CertEnumCertificatesInStore(certStore, foundCertPtr)) != IntPtr.Zero)
          {
            // Note that a certificate may have no friendly name - we would
            // expect the type to be a null pointer 
            // If the returned character pointer is not null then it is 
            // (surprisingly) in lpv as a pointer, not in psz as a string.
            nameBuffer.Remove(0, nameBuffer.Length);
            UInt32 size =  (uint)nameBuffer.Capacity;
          
            if (!WinCrypt.CertGetCertificateContextProperty(
              foundCertPtr, 
              WinCrypt.CERT_FRIENDLY_NAME_PROP_ID,
              nameBuffer,
              ref size))
            {
              // Just a warning
              if (tc.DebugEnabled)
              { 
                Tr.Debug(tc, "Error retreiving certificate friendly name:", new object[] {Marshal.GetLastWin32Error()});
              }
            }
            else
            {
              String certname = nameBuffer.ToString();
              if (String.Compare(certname, fn, true) == 0)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found certificate matching friendly name in store");
                }
                break;
              }
              else
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Certificate friendly name did not match: ", new object[]{certname});
                }
              }
            }
          }
         
          if (foundCertPtr == IntPtr.Zero)
          {
            throw ExceptionHelper.Create(
              typeof(XMSException), 
              "CLIENT_CERT_NOT_FOUND_XMSCS0002", 
              new object[2]{certFriendlyName, Marshal.GetLastWin32Error()}, tc.NLSHelper, this);
          }

          // Check the cert is trusted - reusing the same function we use
          // with the server cert.
          if (!IsTrustedCertificate(foundCertPtr))
          {
            throw ExceptionHelper.Create(
              typeof(XMSException), 
              "CLIENT_CERT_NOT_TRUSTED_XMSCS0010", 
              new object[1]{certFriendlyName}, tc.NLSHelper, this);
          }
        }
        finally
        {
          WinCrypt.CertCloseStore(certStore, 0);
        }
 	      
        // else we have found the certificate and it's valid - proceed
        // to populate the structure with the required client cert.

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Found certificate in store ", new object[] {foundCertPtr});
        }
    
        IntPtr certPtr = ssl.StructureToPtr(foundCertPtr);

        schannelCred.cCreds = 1;
        schannelCred.paCred = certPtr;
      }

      // Acquire Credentials
      long ignored = 0;

      IntPtr cred = ssl.StructureToPtr(schannelCred);
			
      uint retVal = SSPI.AcquireCredentialsHandleW(
        null,
        "Microsoft Unified Security Protocol Provider",
        (uint)SecPkgCred.OUTBOUND,
        IntPtr.Zero,
        cred,
        IntPtr.Zero,
        IntPtr.Zero,
        ref clientCred,
        ref ignored);

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "AcquireCredentialsHandleW returned " + retVal);
      }

      // No longer needed
      Marshal.FreeHGlobal(cred);

      // Cleanup as best we can
      gcHandle.Free();

      if (retVal != (uint) 0)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "CLIENT_CRED_CREATE_FAILED_XMSCS0003", 
          new object[1]{retVal}, tc.NLSHelper, this);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetClientCredentials");
      }
    }

    /// <summary>
    /// Get the client's credentials (i.e. certificate)
    /// </summary>
    /// <param name="clientCred">Resulting client credentials</param>
    internal void GetNewClientCredentials(ref SecHandle clientCred)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetNewClientCredentials");
      }

      // Retrieve server certificate issuer
      SecPkgContext_IssuerListInfoEx  IssuerListInfo = new SecPkgContext_IssuerListInfoEx();
      IntPtr pIssuerListInfo = ssl.StructureToPtr(IssuerListInfo);

      SecHandle clientContext = ssl.Context;
      SecHandle credentialHandle = new SecHandle();

      uint status = SSPI.QueryContextAttributes(
        ref clientContext,
        (uint) SecPkgAttr.ISSUER_LIST_INFO,
        pIssuerListInfo);

      IssuerListInfo = (SecPkgContext_IssuerListInfoEx)
          ssl.PtrToStructure(pIssuerListInfo, IssuerListInfo);

            
      if (status !=  0)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "ERROR_RETRIEVING_SERVER_CA_XMSCS0004", 
          new object[1]{status}, tc.NLSHelper, this);
      }

      //get list of acceptable issuers
      CERT_CHAIN_FIND_ISSUER_PARA FindIssuerPara = new CERT_CHAIN_FIND_ISSUER_PARA();
      FindIssuerPara.cbSize = WinCrypt.CERT_CHAIN_FIND_ISSUER_PARA_SIZE;
      FindIssuerPara.pszUsageIdentifier = WinCrypt.szOID_PKIX_KP_CLIENT_AUTH;
      FindIssuerPara.dwKeySpec = 0;
      FindIssuerPara.cIssuer = IssuerListInfo.cIssuers;
      FindIssuerPara.rgIssuer = IssuerListInfo.aIssuers;

      IntPtr pChainContext = IntPtr.Zero;

      SCHANNEL_CRED schannelCred = new SCHANNEL_CRED();

      IntPtr certStore = OpenCertStore(keyStoreFileName, true);

      try
      {
        while (true)
        {
          pChainContext = WinCrypt.CertFindChainInStore(
            certStore,
            certEncoding,
            0,
            WinCrypt.CERT_CHAIN_FIND_BY_ISSUER,
            ref FindIssuerPara,
            pChainContext);

          if (pChainContext == IntPtr.Zero)
          {
            throw ExceptionHelper.Create(
              typeof(XMSException), 
              "NO_CERT_AVAILABLE_XMSCS0005", 
              new object[1]{Marshal.GetLastWin32Error()}, tc.NLSHelper, this);
          }

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Found certificate chain");
          }
          
          IntPtr rgpChain = Marshal.ReadIntPtr(
            pChainContext, (int) Marshal.OffsetOf(typeof(CERT_CHAIN_CONTEXT), "rgpChain"));

          rgpChain = Marshal.ReadIntPtr(rgpChain);

          IntPtr rgpElement = Marshal.ReadIntPtr(
            rgpChain, (int) Marshal.OffsetOf(typeof(CERT_SIMPLE_CHAIN), "rgpElement"));

          rgpElement = Marshal.ReadIntPtr(rgpElement);

          IntPtr pCertContext = Marshal.ReadIntPtr(
            rgpElement, (int) Marshal.OffsetOf(typeof(CERT_CHAIN_ELEMENT), "pCertContext"));

          //now load the correct client certificate
          IntPtr clientCertPtr = ssl.StructureToPtr(pCertContext);

          schannelCred.dwVersion = WinCrypt.SCHANNEL_CRED_VERSION;
          schannelCred.cCreds = 1;
          schannelCred.paCred = clientCertPtr;
                             
          long ignored = 0;

          IntPtr credHandle = ssl.StructureToPtr(schannelCred);

          status = SSPI.AcquireCredentialsHandleW(
            null,
            "Microsoft Unified Security Protocol Provider",
            (uint) SecPkgCred.OUTBOUND,
            IntPtr.Zero,
            credHandle,
            IntPtr.Zero,
            IntPtr.Zero,
            ref credentialHandle,
            ref ignored);


          Marshal.FreeHGlobal(credHandle);
          Marshal.FreeHGlobal(clientCertPtr);
        
          // Retry until done or fail
          if (status == 0)
          {
            break;
          }
          else
          {
            SocketException e = new SocketException((int) status);
            Tr.ErrorMessage(tc, e.Message);
          }
        } // End while true

        SSPI.FreeCredentialsHandle(ref clientCred);
        clientCred = credentialHandle;      
      }
      finally
      {
        WinCrypt.CertCloseStore(certStore, 0);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetNewClientCredentials");
      }
    }

    /// <summary>
    /// Whether the server credentials are trusted. The server supplied
    /// cert is passed in, encoded. In addition, the server supplied cert
    /// is verified against the trust cert as if we were going to validate
    /// it.
    /// </summary>
    /// <param name="serverContextPtr">Server's cert</param>
    internal bool IsTrustedCertificate(IntPtr serverContextPtr)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "IsTrustedCertificate");
      }

      // Info to do the verification
      IntPtr pChainContext = IntPtr.Zero;

      CERT_CONTEXT s_context = (CERT_CONTEXT) Marshal.PtrToStructure(serverContextPtr,
                                                                     typeof(CERT_CONTEXT));
      CERT_CHAIN_PARA chainPara = new CERT_CHAIN_PARA();

      //if can't get certificate chain then return false
      if (!WinCrypt.CertGetCertificateChain(
        IntPtr.Zero, serverContextPtr, IntPtr.Zero, s_context.hCertStore,
        ref chainPara,
        WinCrypt.CERT_CHAIN_REVOCATION_CHECK_CHAIN,
        IntPtr.Zero, ref pChainContext)) 
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "IsTrustedCertificate");
        }
        return false;
      }
 
      CERT_CHAIN_POLICY_PARA policyPara = new CERT_CHAIN_POLICY_PARA();
      CERT_CHAIN_POLICY_STATUS policyStatus = new CERT_CHAIN_POLICY_STATUS();

      policyStatus.cbSize = Marshal.SizeOf(policyStatus);

      policyPara.cbSize = Marshal.SizeOf(policyPara);
      policyPara.dwFlags = 0;

      // Boiler plate code to used to retrieve structure from memory into u
      // unmanaged memory before pushing structure into managed memory
      SSL_EXTRA_CERT_CHAIN_POLICY_PARA ExPara = new SSL_EXTRA_CERT_CHAIN_POLICY_PARA();
      ExPara.cbSize = Marshal.SizeOf(ExPara);
      ExPara.dwAuthType = 1;
      ExPara.pwszServerName = IntPtr.Zero;
            
      IntPtr unmanagedObject = ssl.StructureToPtr(ExPara);
     
      policyPara.pvExtraPolicyPara = unmanagedObject;

      // do the verification
      bool retVal = WinCrypt.CertVerifyCertificateChainPolicy(
        WinCrypt.CERT_CHAIN_POLICY_SSL,
        pChainContext,
        ref policyPara,
        ref policyStatus);

      if (policyStatus.dwError != 0)
      {
        retVal = false;
      }

      // Scary - make sure we are still OK and not pulling rugs under our own feet
      Marshal.FreeHGlobal(unmanagedObject);

      if (tc.EntryEnabled) 
      {
        Tr.Exit(tc, "IsTrustedCertificate");
      }
      return retVal;
    }

    /// <summary>
    /// Confirm the server certificate IS good
    /// </summary>
    /// <param name="serverName"></param>
    internal void ValidateServerCertificate(string serverName)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ValidateServerCertificate");
      }

      // Primary Success Flag
      bool success = false;

      // Local Variable for communicating with SSPI functions
      SecHandle context = ssl.Context;

      // Copy the (unmanged) SSPI context received in the asynchronous callbacks

      IntPtr nCerts =  new IntPtr(0);
      IntPtr pnCerts = ssl.StructureToPtr(nCerts);

      UInt32 secStatus = SSPI.QueryContextAttributes(
        ref context,
        (UInt32) SecPkgAttr.REMOTE_CERT_CONTEXT,
        pnCerts);

      nCerts = (IntPtr) ssl.PtrToStructure(pnCerts, nCerts);
      
      //couldn't retrieve certificate
      if (nCerts == IntPtr.Zero)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "ERROR_RETRIEVING_SERVER_CERT_XMSCS0007", 
          new object[1]{secStatus}, tc.NLSHelper, this);
      }
    
      CERT_CONTEXT sCert = (CERT_CONTEXT) Marshal.PtrToStructure(nCerts, typeof(CERT_CONTEXT));

      IntPtr hPrev = nCerts;
      IntPtr hTrustStore = IntPtr.Zero;

      // If not really verifying then check it's all good and
      // return 
      if (trustStoreFileName == null)
      {
        bool trustedOk = IsTrustedCertificate(nCerts);

        WinCrypt.CertFreeCertificateContext(nCerts);

        // Error?
        if (!trustedOk)
        {
          throw ExceptionHelper.Create(
            typeof(XMSException), 
            "SERVER_CERT_NOT_TRUSTED_XMSCS0006", 
            new object[1]{0}, tc.NLSHelper, this);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ValidateServerCertificate");
        }
        return;
      }

      int error = 0;

      // Else do real stuff....
      hTrustStore = OpenCertStore(trustStoreFileName, false); 

      bool ok = false;
                       
      while (hPrev != IntPtr.Zero && !success)
      {
        // Retrieve the most recent server certificate
        CERT_INFO sCertInfo = (CERT_INFO) Marshal.PtrToStructure(sCert.pCertInfo, typeof(CERT_INFO));
        
        IntPtr hCurrent = IntPtr.Zero;
        ok = false;
        do 
        {
          uint flag = WinCrypt.CERT_STORE_SIGNATURE_FLAG |
            WinCrypt.CERT_STORE_TIME_VALIDITY_FLAG |
            WinCrypt.CERT_STORE_BASE_CRL_FLAG;
        
          hCurrent = WinCrypt.CertGetIssuerCertificateFromStore(
            hTrustStore,hPrev,hCurrent,ref flag);
          error = Marshal.GetLastWin32Error();

          if (error == WinCrypt.CRYPT_E_SELF_SIGNED)
          {
            IntPtr r = WinCrypt.CertGetSubjectCertificateFromStore(
              hTrustStore,certEncoding, sCert.pCertInfo);

            if (r != IntPtr.Zero)
            {
              WinCrypt.CertFreeCertificateContext(r);

              error = 0;

              success = true;
            }
            else
            {
              error = Marshal.GetLastWin32Error();
              SocketException e = new SocketException(error);
              Tr.ErrorMessage(tc, e.Message);
            }
          }

          if (error == 0 && flag == 0)
          {
            ok = true;
          }
          // Error?
          if (hCurrent != IntPtr.Zero)
          {
            error = 0;

            // The issuer was found, but its signature or the validity
            // period did not verify
            if ((flag & (WinCrypt.CERT_STORE_SIGNATURE_FLAG | WinCrypt.CERT_STORE_TIME_VALIDITY_FLAG)) != 0)
            {
              error = ((flag & WinCrypt.CERT_STORE_SIGNATURE_FLAG) != 0) ? TRUST_E_CERT_SIGNATURE : CERT_E_EXPIRED;
              WinCrypt.CertFreeCertificateContext(hCurrent);
              hCurrent = IntPtr.Zero;
            }
          }
          else
          {
            if (!success && error == 0)
            {
              error = CRYPT_E_NOT_FOUND;
            }
            success = true;
          }
 
          hPrev = hCurrent;
          if (hCurrent != IntPtr.Zero)
          {
            sCert = (CERT_CONTEXT) Marshal.PtrToStructure(hCurrent, typeof(CERT_CONTEXT));
          }
        } while (hCurrent != IntPtr.Zero && !ok);
      } // end While
              
      // Close the certificate store.
      if (hTrustStore != IntPtr.Zero)
      {
        WinCrypt.CertCloseStore(hTrustStore,0);
      }

      if (error != 0)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "SERVER_CERT_NOT_TRUSTED_XMSCS0006", 
          new object[1] {error}, tc.NLSHelper, this);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ValidateServerCertificate");
      }
    }

    /// <summary>
    /// Print information about the server's certificate chain.
    /// This is just utility code, not needed at the moment.
    /// </summary>
    /// <param name="serverContext"></param>
    private void PrintServerCertificateChain(CERT_CONTEXT serverContext)
    {
      Int32 cert_name_length;

      String name = new String(new char[1000]);
      
      CERT_CONTEXT hCert = serverContext;
      IntPtr hPrev = ssl.StructureToPtr(hCert);
      do 
      {
        // Retrieve the most recent server certificate
        CERT_INFO sCertInfo = (CERT_INFO) Marshal.PtrToStructure(hCert.pCertInfo, typeof(CERT_INFO)); 

        // Print the subject information for this certificate.
        cert_name_length = WinCrypt.CertNameToStrW(
          hCert.dwCertEncodingType,
          ref sCertInfo.Subject,
          0x20000003, 
          name,
          name.Length);

        if (cert_name_length < 0)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Could not obtain subject from certificate");
          }
        }
        else
        {
          // chop off excess trailing garbage
          name = name.Substring(0, cert_name_length);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Subject is : " + name);
          }
        }
 
        // Print the issuer information for this certificate.
        cert_name_length = WinCrypt.CertNameToStrW(
          hCert.dwCertEncodingType,
          ref sCertInfo.Issuer,
          0x20000003, 
          name,
          name.Length);

        if (cert_name_length < 0)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Could not obtain subject from certificate");
          }
        }
        else
        {
          // chop off excess trailing garbage
            name = name.Substring(0, cert_name_length);

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Issuer is : " + name);
          }
        }
 
        // Try to get the next certificate in the chain if it exists.
        uint ignored = 0;

        hPrev = WinCrypt.CertGetIssuerCertificateFromStore(
          serverContext.hCertStore, hPrev, IntPtr.Zero, ref ignored);
        
        if (hPrev != IntPtr.Zero)
        {
          hCert = (CERT_CONTEXT) Marshal.PtrToStructure(hPrev, typeof(CERT_CONTEXT));
        }
      } while (hPrev != IntPtr.Zero); // end while
    }
     
    /// <summary>
    /// Get the supported protocols in a way we can pass down to the interop level
    /// </summary>
    /// <param name="prot"></param>
    private int GetSupportedProtocols(SecureProtocolType prot)
    {
      int enabledProtocols = 0;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetSupportedProtocols");
      }

      if (sslProps != null)
      {
        enabledProtocols |= ((prot & SecureProtocolType.SSL3) > 0) ? WinCrypt.SP_PROT_SSL3_CLIENT : 0;
        enabledProtocols |= ((prot & SecureProtocolType.TLS1) > 0) ? (WinCrypt.SP_PROT_TLS1_CLIENT) : 0;
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "Supported protocols = " + enabledProtocols);
      }

      if (enabledProtocols == 0)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "UNSUPPORTED_PROTOCOL_XMSCS0008", 
          new object[1]{prot}, tc.NLSHelper, this);
      }	
      
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetSupportedProtocols");
      }
 	
      return enabledProtocols;
    }
    
    /// <summary>
    /// Find the cipher spec by name. The names will be the same as the names 
    /// that Java uses. 
    /// </summary>
    /// <param name="cipherSpec">A standard cipher spec</param>
    /// <returns>The index into the cipher buffer containing this cipher spec</returns>
    private int FindCipherSpecIndex(String cipherSpec)
    {
      int index = -1;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetCipherSpecElement");
      }

      if (cipherSpec == null)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "INVALID_CIPHER_SPEC_XMSCS0009", 
          new object[1]{"null"}, tc.NLSHelper, this);
      }

      cipherSpec = cipherSpec.Trim().ToUpper();

      bool found = false;
      index = 0;
      for (; index < cipherSpecsMap.Length; index++)
      {
        if (cipherSpecsMap[index].name.CompareTo(cipherSpec) == 0)
        {
          found = true;
          break;
        }
      }

      if (!found)
      {
        throw ExceptionHelper.Create(
          typeof(XMSException), 
          "INVALID_CIPHER_SPEC_XMSCS0009", 
          new object[1]{cipherSpec}, tc.NLSHelper, this);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetCipherSpecAlgorithms");
      }

      return index;
    }
  }
}
