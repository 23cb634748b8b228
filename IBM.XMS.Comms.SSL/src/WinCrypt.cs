using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IBM.XMS.Comms.SSL
{
  //CHECKSTYLE:OFF Not much point documenting DLL entry
  /// <summary>
  /// Signatures for the CryptoAPI certificate functions in crypt32.dll, and the wincrypt.h
  /// constants used with them. The Schannel algorithm, protocol and credential constants come
  /// from SchannelConstants.
  /// </summary>
  internal sealed class WinCrypt : SchannelConstants
  {
    // certificate encoding types
    internal const int X509_ASN_ENCODING   = 0x00000001;
    internal const int PKCS_7_ASN_ENCODING = 0x00010000;

    // CALG_SHA is the same algorithm id as CALG_SHA1
    internal const int CALG_SHA = CALG_SHA1;

    // certificate property ids
    internal const int CERT_FRIENDLY_NAME_PROP_ID = 11;

    // verification flags of CertGetIssuerCertificateFromStore
    internal const uint CERT_STORE_SIGNATURE_FLAG     = 0x00000001;
    internal const uint CERT_STORE_TIME_VALIDITY_FLAG = 0x00000002;
    internal const uint CERT_STORE_BASE_CRL_FLAG      = 0x00000100;

    // chain building and chain policy
    internal const int CERT_CHAIN_FIND_BY_ISSUER         = 1;
    internal const int CERT_CHAIN_REVOCATION_CHECK_CHAIN = 0x20000000;
    internal static readonly IntPtr CERT_CHAIN_POLICY_SSL = new IntPtr(4);
    internal static readonly int CERT_CHAIN_FIND_ISSUER_PARA_SIZE =
      Marshal.SizeOf(typeof(CERT_CHAIN_FIND_ISSUER_PARA));

    // enhanced key usage: client authentication
    internal const string szOID_PKIX_KP_CLIENT_AUTH = "1.3.6.1.5.5.7.3.2";

    // the certificate is its own issuer
    internal const int CRYPT_E_SELF_SIGNED = unchecked((int) 0x80092007);

    [DllImport("crypt32.dll",
      CharSet=CharSet.Unicode,
      SetLastError=true)]
    internal static extern IntPtr CertOpenStore(
            [MarshalAs(UnmanagedType.LPStr)] string lpszStoreProvider,
            int    dwEncodingType,
            IntPtr hCryptProv,
            int    dwFlags,
            [MarshalAs(UnmanagedType.LPWStr)] string pvPara);

    [DllImport("crypt32.dll",
      CharSet=CharSet.Unicode,
      SetLastError=true)]
    internal static extern IntPtr CertOpenSystemStoreW(
            IntPtr hProv,
            [MarshalAs(UnmanagedType.LPWStr)] string szSubsystemProtocol);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern bool CertCloseStore(
            IntPtr hCertStore,
            int    dwFlags);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern IntPtr CertEnumCertificatesInStore(
            IntPtr hCertStore,
            IntPtr pPrevCertContext);

    [DllImport("crypt32.dll",
      CharSet=CharSet.Unicode,
      SetLastError=true)]
    internal static extern bool CertGetCertificateContextProperty(
            IntPtr        pCertContext,
            int           dwPropId,
            StringBuilder pvData,
        ref uint          pcbData);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern IntPtr CertFindChainInStore(
            IntPtr hCertStore,
            int    dwCertEncodingType,
            int    dwFindFlags,
            int    dwFindType,
        ref CERT_CHAIN_FIND_ISSUER_PARA pvFindPara,
            IntPtr pPrevChainContext);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern bool CertGetCertificateChain(
            IntPtr hChainEngine,
            IntPtr pCertContext,
            IntPtr pTime,
            IntPtr hAdditionalStore,
        ref CERT_CHAIN_PARA pChainPara,
            int    dwFlags,
            IntPtr pvReserved,
        ref IntPtr ppChainContext);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern bool CertVerifyCertificateChainPolicy(
            IntPtr pszPolicyOID,
            IntPtr pChainContext,
        ref CERT_CHAIN_POLICY_PARA   pPolicyPara,
        ref CERT_CHAIN_POLICY_STATUS pPolicyStatus);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern IntPtr CertGetIssuerCertificateFromStore(
            IntPtr hCertStore,
            IntPtr pSubjectContext,
            IntPtr pPrevIssuerContext,
        ref uint   pdwFlags);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern IntPtr CertGetSubjectCertificateFromStore(
            IntPtr hCertStore,
            int    dwCertEncodingType,
            IntPtr pCertId);

    [DllImport("crypt32.dll",
      SetLastError=true)]
    internal static extern bool CertFreeCertificateContext(
            IntPtr pCertContext);

    [DllImport("crypt32.dll",
      CharSet=CharSet.Unicode,
      SetLastError=true)]
    internal static extern int CertNameToStrW(
            int    dwCertEncodingType,
        ref CRYPTOAPI_BLOB pName,
            int    dwStrType,
            [MarshalAs(UnmanagedType.LPWStr)] string psz,
            int    csz);
  }
  //CHECKSTYLE:ON

  //CHECKSTYLE:OFF justification: native structures - field names and layout match wincrypt.h
  /// <summary>
  /// Counted byte array (wincrypt.h CRYPTOAPI_BLOB, also CERT_NAME_BLOB and CRYPT_INTEGER_BLOB).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CRYPTOAPI_BLOB
  {
    public int    cbData;
    public IntPtr pbData;
  }

  /// <summary>
  /// Algorithm object identifier and its parameters (wincrypt.h CRYPT_ALGORITHM_IDENTIFIER).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CRYPT_ALGORITHM_IDENTIFIER
  {
    public IntPtr         pszObjId;
    public CRYPTOAPI_BLOB Parameters;
  }

  /// <summary>
  /// A certificate held by a store (wincrypt.h CERT_CONTEXT).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CONTEXT
  {
    public int    dwCertEncodingType;
    public IntPtr pbCertEncoded;
    public int    cbCertEncoded;
    public IntPtr pCertInfo;
    public IntPtr hCertStore;
  }

  /// <summary>
  /// The leading fields of wincrypt.h CERT_INFO, up to the subject name; it is only read from
  /// native memory, and the fields after Subject are not used.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_INFO
  {
    public int                        dwVersion;
    public CRYPTOAPI_BLOB             SerialNumber;
    public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
    public CRYPTOAPI_BLOB             Issuer;
    public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
    public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
    public CRYPTOAPI_BLOB             Subject;
  }

  /// <summary>
  /// Enhanced key usage to match when building a chain (wincrypt.h CERT_USAGE_MATCH, with its
  /// CERT_ENHKEY_USAGE written out in place).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_USAGE_MATCH
  {
    public int    dwType;
    public int    cUsageIdentifier;
    public IntPtr rgpszUsageIdentifier;
  }

  /// <summary>
  /// Search criteria of CertFindChainInStore with CERT_CHAIN_FIND_BY_ISSUER
  /// (wincrypt.h CERT_CHAIN_FIND_ISSUER_PARA, without the optional index fields).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_FIND_ISSUER_PARA
  {
    public int    cbSize;
    [MarshalAs(UnmanagedType.LPStr)]
    public string pszUsageIdentifier;
    public int    dwKeySpec;
    public int    dwAcquirePrivateKeyFlags;
    public int    cIssuer;
    public IntPtr rgIssuer;
    public IntPtr pfnFindCallback;
    public IntPtr pvFindArg;
  }

  /// <summary>
  /// Trust status of a chain or chain element (wincrypt.h CERT_TRUST_STATUS).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_TRUST_STATUS
  {
    public int dwErrorStatus;
    public int dwInfoStatus;
  }

  /// <summary>
  /// The leading fields of wincrypt.h CERT_CHAIN_CONTEXT, up to rgpChain; only the offset of
  /// rgpChain is used to read native memory.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_CONTEXT
  {
    public int               cbSize;
    public CERT_TRUST_STATUS TrustStatus;
    public int               cChain;
    public IntPtr            rgpChain;
  }

  /// <summary>
  /// The leading fields of wincrypt.h CERT_SIMPLE_CHAIN, up to rgpElement.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_SIMPLE_CHAIN
  {
    public int               cbSize;
    public CERT_TRUST_STATUS TrustStatus;
    public int               cElement;
    public IntPtr            rgpElement;
  }

  /// <summary>
  /// The leading fields of wincrypt.h CERT_CHAIN_ELEMENT, up to pCertContext.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_ELEMENT
  {
    public int    cbSize;
    public IntPtr pCertContext;
  }

  /// <summary>
  /// Input of CertVerifyCertificateChainPolicy (wincrypt.h CERT_CHAIN_POLICY_PARA).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_POLICY_PARA
  {
    public int    cbSize;
    public int    dwFlags;
    public IntPtr pvExtraPolicyPara;
  }

  /// <summary>
  /// Result of CertVerifyCertificateChainPolicy (wincrypt.h CERT_CHAIN_POLICY_STATUS).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_POLICY_STATUS
  {
    public int    cbSize;
    public int    dwError;
    public int    lChainIndex;
    public int    lElementIndex;
    public IntPtr pvExtraPolicyStatus;
  }

  /// <summary>
  /// Extra input of the SSL chain policy (wincrypt.h SSL_EXTRA_CERT_CHAIN_POLICY_PARA).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SSL_EXTRA_CERT_CHAIN_POLICY_PARA
  {
    public int    cbSize;
    public int    dwAuthType;
    public int    fdwChecks;
    public IntPtr pwszServerName;
  }
  //CHECKSTYLE:ON
}
