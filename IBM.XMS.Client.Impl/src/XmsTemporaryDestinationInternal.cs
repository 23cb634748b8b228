/*
 * Declares the deletion contract for temporary destinations and a set of integer constants for
 * report options, feedback codes, message types and encodings. The constants are grouped so that
 * masks and values can be combined with bitwise operators.
 */
using IBM.XMS;

using IBM.XMS.Client;

using IBM.XMS.Util;

using MQConstants = IBM.XMS.Client.Impl.MQConstants;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Contract for temporary destinations; in this document XmsTemporaryQueueImpl implements it by
  /// deleting its provider destination and detaching from its connection.
  /// </summary>
  interface TemporaryDestinationInternal
  {
    void Delete();
  }

  internal struct MQConstants
  {
    /// <summary>
    /// Each option in the exception, expiration, COA and COD groups adds one bit to the previous
    /// one (0x01000000, 0x03000000, 0x07000000), so a test against the base value also matches the
    /// WITH_DATA and WITH_FULL_DATA forms.
    /// </summary>
    public const int MQRO_EXCEPTION = 0x01000000;
    public const int MQRO_EXCEPTION_WITH_DATA = 0x03000000;
    public const int MQRO_EXCEPTION_WITH_FULL_DATA = 0x07000000;

    public const int MQRO_EXPIRATION = 0x00200000;
    public const int MQRO_EXPIRATION_WITH_DATA = 0x00600000;
    public const int MQRO_EXPIRATION_WITH_FULL_DATA = 0x00e00000;

    public const int MQRO_COA = 0x00000100;
    public const int MQRO_COA_WITH_DATA = 0x00000300;
    public const int MQRO_COA_WITH_FULL_DATA = 0x00000700;

    public const int MQRO_COD = 0x00000800;
    public const int MQRO_COD_WITH_DATA = 0x00001800;
    public const int MQRO_COD_WITH_FULL_DATA = 0x00003800;

    /// <summary>
    /// These zero-valued options are the defaults and cannot be detected with a bitwise test; they
    /// apply when no competing bit is set.
    /// </summary>
    public const int MQRO_COPY_MSG_ID_TO_CORREL_ID = 0x00000000;

    public const int MQRO_PASS_CORREL_ID = 0x00000040;

    public const int MQRO_NEW_MSG_ID = 0x00000000;

    public const int MQRO_PASS_MSG_ID = 0x00000080;

    public const int MQRO_DEAD_LETTER_Q = 0x00000000;

    public const int MQRO_DISCARD_MSG = 0x08000000;

    public const int MQRO_NONE = 0x00000000;

    public const int MQRO_NAN = 0x00000002;

    public const int MQRO_PAN = 0x00000001;

    public const int MQFB_NONE = 0;

    public const int MQFB_EXPIRATION = 258;

    public const int MQFB_COA = 259;

    public const int MQFB_COD = 260;

    public const int MQFB_PAN = 275;

    public const int MQFB_NAN = 276;

    public const int MQMT_REPORT = 4;

    /// <summary>
    /// Application-defined message types must fall between MQMT_APPL_FIRST and MQMT_APPL_LAST
    /// inclusive.
    /// </summary>
    public const int MQMT_APPL_FIRST = 65536;

    public const int MQMT_APPL_LAST = 999999999;

    /// <summary>
    /// The native value 0x222 splits across the masks as integer 0x002 (reversed), decimal 0x020
    /// (reversed) and float 0x200 (IEEE reversed).
    /// </summary>
    public const int MQENC_NATIVE = 0x222;

    public const int MQENC_INTEGER_MASK = 0x0F;

    public const int MQENC_DECIMAL_MASK = 0xF0;

    public const int MQENC_FLOAT_MASK = 0xF00;

    /// <summary>
    /// This is declared uint because 0xFFFFF000 exceeds int.MaxValue; together with the three field
    /// masks it covers all 32 bits.
    /// </summary>
    public const uint MQENC_RESERVED_MASK = 0xFFFFF000;

    public const int MQENC_INTEGER_UNDEFINED = 0x000;

    public const int MQENC_INTEGER_NORMAL = 0x001;

    public const int MQENC_INTEGER_REVERSED = 0x002;

    public const int MQENC_DECIMAL_UNDEFINED = 0x000;

    public const int MQENC_DECIMAL_NORMAL = 0x010;

    public const int MQENC_DECIMAL_REVERSED = 0x020;

    public const int MQENC_FLOAT_UNDEFINED = 0x000;

    public const int MQENC_FLOAT_IEEE_NORMAL = 0x100;

    public const int MQENC_FLOAT_IEEE_REVERSED = 0x200;

    public const int MQENC_FLOAT_S390 = 0x300;

    public const int MQENC_FLOAT_TNSFLOAT = 0x400;

  }
}
