using System;
using System.Runtime.InteropServices;

namespace IBM.XMS.Comms.SSL
{
  //CHECKSTYLE:OFF justification: native structures - field names and layout match sspi.h and schannel.h
  /// <summary>
  /// SSPI credential or context handle (sspi.h SecHandle): two pointer-sized words owned by the
  /// security package.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SecHandle
  {
    public IntPtr dwLower;
    public IntPtr dwUpper;
  }

  /// <summary>
  /// One security buffer (sspi.h SecBuffer). pvBuffer points at pinned or SSPI-allocated memory.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SecBuffer
  {
    public uint   cbBuffer;
    public uint   bufferType;
    public IntPtr pvBuffer;
  }

  /// <summary>
  /// Describes an array of SecBuffer (sspi.h SecBufferDesc); pBuffers points at the first one.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SecBufferDesc
  {
    public uint   ulVersion;
    public uint   cBuffers;
    public IntPtr pBuffers;
  }

  /// <summary>
  /// A SecBuffer whose contents have been copied into managed memory, so it outlives the native
  /// call that produced it.
  /// </summary>
  internal class ManagedSecBuffer
  {
    public uint   cbBuffer;
    public uint   bufferType;
    public byte[] pvBuffer;
  }

  /// <summary>
  /// Sizes of the stream header, trailer and largest message of an established context
  /// (SECPKG_ATTR_STREAM_SIZES).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SecPkgContext_StreamSizes
  {
    public uint cbHeader;
    public uint cbTrailer;
    public uint cbMaximumMessage;
    public uint cBuffers;
    public uint cbBlockSize;
  }

  /// <summary>
  /// Certificate authorities the server accepts for client authentication
  /// (SECPKG_ATTR_ISSUER_LIST_EX): aIssuers points at cIssuers CERT_NAME_BLOBs.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SecPkgContext_IssuerListInfoEx
  {
    public IntPtr aIssuers;
    public int    cIssuers;
  }

  /// <summary>
  /// Schannel credential data passed to AcquireCredentialsHandle (schannel.h SCHANNEL_CRED).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct SCHANNEL_CRED
  {
    public int    dwVersion;
    public int    cCreds;
    public IntPtr paCred;
    public IntPtr hRootStore;
    public int    cMappers;
    public IntPtr aphMappers;
    public int    cSupportedAlgs;
    public IntPtr palgSupportedAlgs;
    public int    grbitEnabledProtocols;
    public int    dwMinimumCipherStrength;
    public int    dwMaximumCipherStrength;
    public int    dwSessionLifespan;
    public int    dwFlags;
    public int    dwCredFormat;
  }

  /// <summary>
  /// Credential use passed to AcquireCredentialsHandle.
  /// </summary>
  internal enum SecPkgCred : uint
  {
    OUTBOUND = SSPIConstants.SECPKG_CRED_OUTBOUND
  }

  /// <summary>
  /// Schannel context attributes read with QueryContextAttributes.
  /// </summary>
  internal enum SecPkgAttr : uint
  {
    REMOTE_CERT_CONTEXT = SchannelConstants.SECPKG_ATTR_REMOTE_CERT_CONTEXT,
    ISSUER_LIST_INFO    = SchannelConstants.SECPKG_ATTR_ISSUER_LIST_EX
  }
  //CHECKSTYLE:ON
}
