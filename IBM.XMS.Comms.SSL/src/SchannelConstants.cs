/*
 * Collects numeric constants and one package name for the Windows Schannel security provider, so
 * that the rest of the SSL code can use them without repeating literal values. The constants fall
 * into four groups: credential flag bits, context attribute ids, protocol masks and algorithm ids.
 * The algorithm ids are not written as literals but built with OR from separate class, type and
 * sub-id bit fields.
 */
using System;

namespace IBM.XMS.Comms.SSL
{
  class SchannelConstants
  {
    //  flags
    internal const int SCHANNEL_CRED_VERSION	= 0x00000004;
    /// <summary>
    /// Each SCH_CRED_ value is a separate single bit, so several can be combined with OR; for
    /// example, manual validation with no default credentials gives 0x08|0x10 = 0x18.
    /// </summary>
    internal const int SCH_CRED_NO_SYSTEM_MAPPER	= 0x00000002;
    internal const int SCH_CRED_NO_SERVERNAME_CHECK	= 0x00000004;
    internal const int SCH_CRED_MANUAL_CRED_VALIDATION	= 0x00000008;
    internal const int SCH_CRED_NO_DEFAULT_CREDS		= 0x00000010;
    internal const int SCH_CRED_AUTO_CRED_VALIDATION	= 0x00000020;
    internal const int SCH_CRED_USE_DEFAULT_CREDS	= 0x00000040;
    internal const int SCH_CRED_DISABLE_RECONNECTS	= 0x00000080;

    /// <summary>
    /// The revocation options carry on the same bit sequence from 0x100 upward, so they can be ORed
    /// together with the flags above without any overlap.
    /// </summary>
    internal const int SCH_CRED_REVOCATION_CHECK_END_CERT	            = 0x00000100;
    internal const int SCH_CRED_REVOCATION_CHECK_CHAIN	              = 0x00000200;
    internal const int SCH_CRED_REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT	  = 0x00000400;
    internal const int SCH_CRED_IGNORE_NO_REVOCATION_CHECK		        = 0x00000800;
    internal const int SCH_CRED_IGNORE_REVOCATION_OFFLINE	            = 0x00001000;

    //  Attribute SECPKG_ATTR_ISSUER_LIST
    //  Value is an opaqued IssuerListInfo structure.
    internal const int SECPKG_ATTR_ISSUER_LIST		           = 0x50;	// returns SecPkgContext_IssuerListInfo
    /// <summary>
    /// The attribute ids run consecutively from 0x50 to 0x5E. They are enumerated values rather
    /// than bits, so only one id is passed per query.
    /// </summary>
    internal const int SECPKG_ATTR_REMOTE_CRED		         = 0x51;	// returns SecPkgContext_RemoteCredentialInfo
    internal const int SECPKG_ATTR_LOCAL_CRED		           = 0x52;	// returns SecPkgContext_LocalCredentialInfo
    internal const int SECPKG_ATTR_REMOTE_CERT_CONTEXT	     = 0x53;	// returns PCCERT_CONTEXT
    internal const int SECPKG_ATTR_LOCAL_CERT_CONTEXT	       = 0x54;	// returns PCCERT_CONTEXT
    internal const int SECPKG_ATTR_ROOT_STORE		           = 0x55;	// returns HCERTCONTEXT to the root store
    internal const int SECPKG_ATTR_SUPPORTED_ALGS	 	       = 0x56;	// returns SecPkgCred_SupportedAlgs
    internal const int SECPKG_ATTR_CIPHER_STRENGTHS	 	     = 0x57;	// returns SecPkgCred_CipherStrengths
    internal const int SECPKG_ATTR_SUPPORTED_PROTOCOLS       = 0x58;	// returns SecPkgCred_SupportedProtocols
    internal const int SECPKG_ATTR_ISSUER_LIST_EX            = 0x59;	// returns SecPkgContext_IssuerListInfoEx
    internal const int SECPKG_ATTR_CONNECTION_INFO           = 0x5A;	// returns SecPkgContext_ConnectionInfo
    internal const int SECPKG_ATTR_EAP_KEY_BLOCK             = 0x5B;	// returns SecPkgContext_EapKeyBlock
    internal const int SECPKG_ATTR_MAPPED_CRED_ATTR          = 0x5C;	// returns SecPkgContext_MappedCredAttr
    internal const int SECPKG_ATTR_SESSION_INFO              = 0x5D;	// returns SecPkgContext_SessionInfo
    internal const int SECPKG_ATTR_APP_DATA                  = 0x5E;	// sets/returns SecPkgContext_SessionAppData

    // SCHANNEL specific attributes
    internal const int SP_PROT_SSL3_SERVER = 0x00000010;
    internal const int SP_PROT_SSL3_CLIENT = 0x00000020;
    /// <summary>
    /// ORing the client and server bits gives 0x20|0x10 = 0x30, which covers both sides of SSL 3.0.
    /// </summary>
    internal const int SP_PROT_SSL3 = (SP_PROT_SSL3_CLIENT | SP_PROT_SSL3_SERVER);

    internal const int SP_PROT_TLS1_SERVER = 0x00000040;
    internal const int SP_PROT_TLS1_CLIENT = 0x00000080;
    /// <summary>
    /// In the same way, 0x80|0x40 = 0xC0 covers both the TLS 1.0 client and server.
    /// </summary>
    internal const int SP_PROT_TLS1 = (SP_PROT_TLS1_CLIENT | SP_PROT_TLS1_SERVER);

    //
    //  Algorithm classes (GET_ALG_CLASS)
    //
    internal const int ALG_CLASS_DATA_ENCRYPT = (3<<13);
    /// <summary>
    /// The class field starts at bit 13, so the hash class is 4&lt;&lt;13 = 0x8000.
    /// </summary>
    internal const int ALG_CLASS_HASH         = (4<<13);
    internal const int ALG_CLASS_KEY_EXCHANGE = (5<<13);

    //
    //  Algorithm types (GET_ALG_TYPE)
    //
    internal const int ALG_TYPE_ANY   = (0);
    /// <summary>
    /// The type field starts at bit 9, so the RSA type is 2&lt;&lt;9 = 0x400; ANY is 0 and adds
    /// nothing to an id.
    /// </summary>
    internal const int ALG_TYPE_RSA   = (2<<9);
    internal const int ALG_TYPE_BLOCK = (3<<9);
    internal const int ALG_TYPE_STREAM= (4<<9);

    //
    //  Generic sub-ids
    //
    internal const int ALG_SID_ANY    = (0);

    //
    // Some RSA sub-ids
    //
    internal const int ALG_SID_RSA_ANY                = 0;

    // Some 3DES sub-ids
    internal const int ALG_SID_DES                    = 1;
    /// <summary>
    /// A sub-id only has meaning together with its class and type. DES and RC4 both use sub-id 1,
    /// yet their ids differ because one is a block type and the other a stream type.
    /// </summary>
    internal const int ALG_SID_3DES                   = 3;
    internal const int ALG_SID_AES_128                = 14;
    internal const int ALG_SID_AES_256                = 16;

    // Some RC2 sub-ids
    internal const int ALG_SID_RC2             	      =  2;

    // Some RC4 sub-ids
    internal const int ALG_SID_RC4             	      =  1;

    // Some hash sub-ids
    internal const int ALG_SID_MD5                    = 3;
    internal const int ALG_SID_SHA1                   = 4;

    //
    // Our silly little cipher algorithm
    //
    internal const int CALG_RSA_KEYX =  (ALG_CLASS_KEY_EXCHANGE|ALG_TYPE_RSA|ALG_SID_RSA_ANY);
    /// <summary>
    /// The null cipher is the data-encrypt class on its own, 0x6000, with type and sub-id both
    /// zero.
    /// </summary>
    internal const int CALG_NULL                 = (ALG_CLASS_DATA_ENCRYPT);
    internal const int CALG_RC2                  = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_BLOCK|ALG_SID_RC2);
    /// <summary>
    /// Worked example: 0x6000|0x800|1 = 0x6801.
    /// </summary>
    internal const int CALG_RC4                  = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_STREAM|ALG_SID_RC4);
    internal const int CALG_DES                  = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_BLOCK|ALG_SID_DES);
    internal const int CALG_3DES                 = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_BLOCK|ALG_SID_3DES);
    /// <summary>
    /// Worked example: 0x6000|0x600|14 = 0x660E.
    /// </summary>
    internal const int CALG_AES_128              = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_BLOCK|ALG_SID_AES_128);
    internal const int CALG_AES_256              = (ALG_CLASS_DATA_ENCRYPT|ALG_TYPE_BLOCK|ALG_SID_AES_256);
    internal const int CALG_MD5                  = (ALG_CLASS_HASH|ALG_TYPE_ANY|ALG_SID_MD5);
    /// <summary>
    /// Worked example: 0x8000|0|4 = 0x8004.
    /// </summary>
    internal const int CALG_SHA1                 = (ALG_CLASS_HASH|ALG_TYPE_ANY|ALG_SID_SHA1);

    /// <summary>
    /// Unlike the numeric ids above, this is the security package's name as text.
    /// </summary>
    internal const string UNISP_NAME = "Microsoft Unified Security Protocol Provider";
   }
}
