using System;
using System.Runtime.InteropServices;

namespace IBM.XMS.Comms.SSL
{

  //CHECKSTYLE:OFF Not much point documenting DLL entry
  internal sealed class SSPI
  {
    /// <summary>
    /// Signatures for the Windows SSPI functions in secur32.dll. Return values are SECURITY_STATUS
    /// codes, and a negative value when cast to int means an error.
    /// </summary>
    [DllImport("secur32.dll", 
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint AcquireCredentialsHandleW(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPrincipal,          //LPSTR
            [MarshalAs(UnmanagedType.LPWStr)] string pszPackage,            //LPSTR
            uint   fCredentialUse,
            IntPtr pvLogonId,            //PLUID
            IntPtr pAuthData,            //PVOID
            IntPtr pGetKeyFn,            //SEC_GET_KEY_FN
            IntPtr pvGetKeyArgument,     //PVOID
            ref    SecHandle  phCredential,      //PSecHandle
            ref    long       ptsExpiry);        //PTimeStamp


    /// <summary>
    /// This overload is for the first call: there is no existing context and no input buffer, and
    /// the new context is returned through phNewContext.
    /// </summary>
    [DllImport("secur32.dll", 
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint InitializeSecurityContextW(
        ref SecHandle phCredential,
            IntPtr     phContext,     //PtrToStructure
            [MarshalAs(UnmanagedType.LPWStr)] string pszTargetName,
            uint            fContextReq,
            uint            Reserved1,
            uint            TargetDataRep,
            IntPtr     pInput,
            uint            Reserved2,
        ref SecHandle phNewContext,
        ref SecBufferDesc      pOutput,
        ref uint        pfContextAttr,
        ref long        ptsExpiry);


    /// <summary>
    /// This overload is for the continuing calls: it passes the existing context and the input
    /// tokens, and phNewContext is null.
    /// </summary>
    [DllImport("secur32.dll", 
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint InitializeSecurityContextW(
        ref SecHandle phCredential,
        ref SecHandle phContext,       //PSecHandle
            [MarshalAs(UnmanagedType.LPWStr)] string pszTargetName,
            uint            fContextReq,
            uint            Reserved1,
            uint            TargetDataRep,
        ref SecBufferDesc      pInput,
            uint            Reserved2,
            IntPtr     phNewContext,  //PSecHandle
        ref SecBufferDesc      pOutput,
        ref uint        pfContextAttr,
        ref long        ptsExpiry);

    [DllImport("secur32.dll",
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint AcceptSecurityContext(
            IntPtr     phCredential, //PSecHandle
            IntPtr     phContext,    //PSecHandle
            IntPtr     pInput,       //PtrToStructure
            uint            pfContextReq,
            uint            TargetDataRep,
        ref SecHandle phNewContext, 
            IntPtr     pOutput,      //PtrToStructure
            IntPtr     pfContextAttr,//PtrToStructure
            IntPtr     ptsExpiry);   //PtrToStructure

    [DllImport("secur32.dll", 
      SetLastError=true)]
    internal static extern uint DeleteSecurityContext(
        ref SecHandle phContext);

    [DllImport("secur32.dll", 
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint EncryptMessage(
        ref SecHandle         phContext,
            uint              fQOP, 
        ref SecBufferDesc     pMessage,
            uint              MessageSeqNo);

    [DllImport("secur32.dll", 
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint DecryptMessage(
        ref SecHandle        phContext,
        ref SecBufferDesc    pMessage,
            uint             MessageSeqNo,
            IntPtr      pfQOP);

    [DllImport("secur32.dll",
      CharSet=CharSet.Auto, 
      SetLastError=true)]
    internal static extern uint CompleteAuthToken(
        ref SecHandle     phContext,
        ref SecBufferDesc pToken);

    [DllImport("secur32.dll",
      CharSet=CharSet.Auto,
      SetLastError=true)]
    internal static extern uint QueryContextAttributes(
        ref SecHandle phContext,
            uint      ulAttribute,
            IntPtr pBuffer); // PtrToStructure


    /// <summary>
    /// Frees buffers that SSPI allocated because ISC_REQ_ALLOCATE_MEMORY was set.
    /// </summary>
    [DllImport("secur32.dll",
      SetLastError=true)]
    internal static extern uint FreeContextBuffer(
          IntPtr pvContextBuffer);

    [DllImport("secur32.dll",
      SetLastError=true)]
    internal static extern uint FreeCredentialsHandle(
        ref SecHandle phCredential);
  }
  //CHECKSTYLE:ON
  /// <summary>
  /// Native SSPI constants.
  /// </summary>
  /// <remarks>
  /// Constant values are defined in sspi.h and security.h header files.
  /// </remarks>
  //CHECKSTYLE:OFF justification: Constants - all need to match.
  internal class SSPIConstants
  {
    // SecBuffer Constants - each one is a flag that is logically ORed with the 
    // actual buffer type to identify a buffer for security buffer descriptor.
    // (see http://msdn2.microsoft.com/en-us/library/aa374786.aspx)
    // sspi.h file from Platform SDK provides the side-by-side types in a mask

    // context request flags
    // see http://msdn2.microsoft.com/en-us/library/aa375417.aspx
    internal const int ISC_REQ_DELEGATE             = 1;
    internal const int ISC_REQ_MUTUAL_AUTH          = 2;
    internal const int ISC_REQ_REPLAY_DETECT        = 4;
    internal const int ISC_REQ_SEQUENCE_DETECT      = 8;
    internal const int ISC_REQ_CONFIDENTIALITY      = 0x10;
    internal const int ISC_REQ_USE_SESSION_KEY      = 0x20;
    internal const int ISC_REQ_PROMPT_FOR_CREDS     = 0x40;
    internal const int ISC_REQ_USE_SUPPLIED_CREDS   = 0x80;
    internal const int ISC_REQ_ALLOCATE_MEMORY      = 0x100;
    internal const int ISC_REQ_USE_DCE_STYLE        = 0x200;
    internal const int ISC_REQ_DATAGRAM             = 0x400;
    internal const int ISC_REQ_CONNECTION           = 0x800;
    internal const int ISC_REQ_CALL_LEVEL           = 0x1000;
    internal const int ISC_REQ_FRAGMENT_SUPPLIED    = 0x2000;
    internal const int ISC_REQ_EXTENDED_ERROR       = 0x4000;
    internal const int ISC_REQ_STREAM               = 0x8000;
    internal const int ISC_REQ_INTEGRITY            = 0x10000;
    internal const int ISC_REQ_IDENTIFY             = 0x20000;
    internal const int ISC_REQ_NULL_SESSION         = 0x40000;
    internal const int ISC_REQ_MANUAL_CRED_VALIDATION = 0x80000;
    internal const int ISC_REQ_RESERVED1            = 0x100000;
    internal const int ISC_REQ_FRAGMENT_TO_FIT      = 0x200000;

    // context response flags
    // see http://msdn2.microsoft.com/en-us/library/aa375379.aspx
    internal const int ISC_RET_DELEGATE             = 0x00000001; 
    internal const int ISC_RET_MUTUAL_AUTH          = 0x00000002;
    internal const int ISC_RET_REPLAY_DETECT        = 0x00000004;
    internal const int ISC_RET_SEQUENCE_DETECT      = 0x00000008;
    internal const int ISC_RET_CONFIDENTIALITY      = 0x00000010;
    internal const int ISC_RET_USE_SESSION_KEY      = 0x00000020;
    internal const int ISC_RET_USED_COLLECTED_CREDS = 0x00000040;
    internal const int ISC_RET_USED_SUPPLIED_CREDS  = 0x00000080;
    internal const int ISC_RET_ALLOCATED_MEMORY     = 0x00000100;
    internal const int ISC_RET_USED_DCE_STYLE       = 0x00000200;
    internal const int ISC_RET_DATAGRAM             = 0x00000400;
    internal const int ISC_RET_CONNECTION           = 0x00000800;
    internal const int ISC_RET_INTERMEDIATE_RETURN  = 0x00001000;
    internal const int ISC_RET_CALL_LEVEL           = 0x00002000;
    internal const int ISC_RET_EXTENDED_ERROR       = 0x00004000;
    internal const int ISC_RET_STREAM               = 0x00008000;
    internal const int ISC_RET_INTEGRITY            = 0x00010000;
    internal const int ISC_RET_IDENTIFY             = 0x00020000;
    internal const int ISC_RET_NULL_SESSION         = 0x00040000;
    internal const int ISC_RET_MANUAL_CRED_VALIDATION = 0x00080000;
    internal const int ISC_RET_RESERVED1            = 0x00100000;
    internal const int ISC_RET_FRAGMENT_ONLY        = 0x00200000;

    // for sharing client credentials
    internal const uint SECPKG_CRED_INBOUND  = 0x00000001;
    internal const uint SECPKG_CRED_OUTBOUND = 0x00000002;
    internal const uint SECPKG_CRED_BOTH     = 0x00000003;
    internal const uint SECPKG_CRED_DEFAULT  = 0x00000004;
    internal const uint SECPKG_CRED_RESERVED = 0xF0000000; 

    // AttributeQuery arguments when transfering structures
    // see http://msdn2.microsoft.com/en-us/library/aa379364.aspx
    internal const int SECPKG_ATTR_SIZES               = 0;
    internal const int SECPKG_ATTR_NAMES               = 1;
    internal const int SECPKG_ATTR_LIFESPAN            = 2;
    internal const int SECPKG_ATTR_DCE_INFO            = 3;
    internal const int SECPKG_ATTR_STREAM_SIZES        = 4;
    internal const int SECPKG_ATTR_KEY_INFO            = 5;
    internal const int SECPKG_ATTR_AUTHORITY           = 6;
    internal const int SECPKG_ATTR_PROTO_INFO          = 7;
    internal const int SECPKG_ATTR_PASSWORD_EXPIRY     = 8;
    internal const int SECPKG_ATTR_SESSION_KEY         = 9;
    internal const int SECPKG_ATTR_PACKAGE_INFO        = 10;
    internal const int SECPKG_ATTR_USER_FLAGS          = 11;
    internal const int SECPKG_ATTR_NEGOTIATION_INFO    = 12;
    internal const int SECPKG_ATTR_NATIVE_NAMES        = 13;
    internal const int SECPKG_ATTR_FLAGS               = 14;
    internal const int SECPKG_ATTR_USE_VALIDATED       = 15;
    internal const int SECPKG_ATTR_CREDENTIAL_NAME     = 16;
    internal const int SECPKG_ATTR_TARGET_INFORMATION  = 17;
    internal const int SECPKG_ATTR_ACCESS_TOKEN        = 18;
    internal const int SECPKG_ATTR_TARGET              = 19;
    internal const int SECPKG_ATTR_AUTHENTICATION_ID   = 20;

    // Target Data Representation for work with other endian values
    // non-x86 platforms
    // see http://msdn2.microsoft.com/en-us/library/aa375378.aspx
    // however, this is mainly a misnomer, in a DCE environment with 'known'
    // clients and servers an RPC protocol dynamically determines whether the
    // negotiation is in network byte representation on Windows, but
    // in the case of SSL there is no such setup, so network byte is effectively
    // the case for network representation
    // (see http://msdn2.microsoft.com/en-us/library/aa378812.aspx)
    internal const int SECURITY_NATIVE_DREP = 0x10;
    internal const int SECURITY_NETWORK_DREP = 0x0;

    /// <summary>
    /// Buffer types travel in SecBuffer.bufferType. The values have to match the native headers
    /// exactly, because they are passed straight to secur32.
    /// </summary>
    internal const int SECBUFFER_VERSION = 0; // for WIN2K vs. WIN2K3, unlikely usable
    internal const int SECBUFFER_EMPTY = 0; // see http://msdn2.microsoft.com/en-us/library/aa379815.aspx
    internal const int SECBUFFER_DATA = 1; // see http://msdn2.microsoft.com/en-us/library/aa375513.aspx
    internal const int SECBUFFER_TOKEN = 2; // see http://msdn2.microsoft.com/en-us/library/aa375521.aspx
    internal const int SECBUFFER_PKG_PARAMS = 3; // see http://msdn2.microsoft.com/en-us/library/aa375514.aspx
    internal const int SECBUFFER_MISSING = 4; // see http://msdn2.microsoft.com/en-us/library/aa375530.aspx
    internal const int SECBUFFER_EXTRA = 5; // see http://msdn2.microsoft.com/en-us/library/aa375512.aspx
    internal const int SECBUFFER_STREAM_TRAILER = 6; // see http://msdn2.microsoft.com/en-us/library/aa375525.aspx
    internal const int SECBUFFER_STREAM_HEADER = 7; // see http://msdn2.microsoft.com/en-us/library/aa375524.aspx
    internal const int SECBUFFER_NEGOTIATION_INFO = 8;
    internal const int SECBUFFER_PADDING = 9; // see http://msdn2.microsoft.com/en-us/library/aa375523.aspx
    internal const int SECBUFFER_STREAM = 10; // see http://msdn2.microsoft.com/en-us/library/aa375531.aspx
    internal const int SECBUFFER_MECHLIST = 11;
    internal const int SECBUFFER_MECHLIST_SIGNATURE = 12;
    internal const int SECBUFFER_TARGET = 13;
    internal const int SECBUFFER_CHANNEL_BINDINGS = 14;

    // bitmask flags and attributes (not in the current .NET version)
    internal const uint SECBUFFER_ATTRMASK          = 0xF0000000;
    internal const uint SECBUFFER_READONLY          = 0x80000000;
    internal const uint SECBUFFER_READONLY_WITH_CHECKSUM = 0x10000000;
    internal const uint SECBUFFER_RESERVED          = 0x60000000;
  }
  //CHECKSTYLE:ON

  /// <summary>
  /// Extra constant structures provide support to match C structure in managed environments.
  /// see http://msdn.microsoft.com/msdnmag/issues/02/08/DataPointers/#S2
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct CERT_CHAIN_PARA {
    public int cbSize;
    public CERT_USAGE_MATCH RequestedUsage;
    public static int USAGE_MATCH_TYPE_AND = 0;
    public static int USAGE_MATCH_TYPE_OR  = 1;    
  }
}
