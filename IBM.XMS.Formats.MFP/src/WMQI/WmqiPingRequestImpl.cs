/*
 * Ping request admin message: its flag constructor runs the header and admin setup and then sets
 * choice field 149 to 2, replacing the 0 written before it, while the other constructors keep the
 * base state or wrap an inbound object.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.WMQI
{
  class WmqiPingRequestImpl : WmqiAdminMessageImpl, IWmqiPingRequest
  {
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(WmqiPingRequestImpl),
        "XmsFormats",
        "IBM.XMS.NLS.CWSIFMessages");

    internal WmqiPingRequestImpl() : base()
    {
    }

    internal WmqiPingRequestImpl(int flag) : base(flag)
    {
      jmo_.SetChoiceField(149, 2);
    }

    internal WmqiPingRequestImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }
  }
}
