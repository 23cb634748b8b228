/*
 * Error variant of the admin message that carries a long Id in field 33 and an int Code in field
 * 34. Its flag constructor runs after the admin one, so its 4 replaces the 0 that the base
 * constructors wrote to choice field 149. It then sets both values to zero.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.WMQI
{
  class WmqiErrorMessageImpl : WmqiAdminMessageImpl, IWmqiErrorMessage
  {
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(WmqiErrorMessageImpl),
        "XmsFormats",
        "IBM.XMS.NLS.CWSIFMessages");

    internal WmqiErrorMessageImpl() : base()
    {
    }

    internal WmqiErrorMessageImpl(int flag) : base(flag)
    {
      jmo_.SetChoiceField(149, 4);
      Id = 0;
      Code = 0;
    }

    internal WmqiErrorMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }

    /// <summary>
    /// The inherited ApproximateLength adds this 12 to the base estimate on every read.
    /// </summary>
    protected override int GuessPayloadLength
    {
      get
      {
        return 12;  // for interest mainly, as only includes headers not spi
      }
    }

    public long Id
    {
      get
      {
        return jmo_.GetLongField(33);
      }
      set {
        jmo_.SetLongField(33, value);
      }
    }

    public int Code
    {
      get
      {
        return jmo_.GetIntField(34);
      }
      set {
        jmo_.SetIntField(34, value);
      }
    }

  }
}
