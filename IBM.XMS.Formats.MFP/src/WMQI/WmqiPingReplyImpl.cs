/*
 * Ping reply admin message: its flag constructor runs the header and admin setup and then sets
 * choice field 149 to 3, replacing the 0 written before it, while the other constructors keep the
 * base state or wrap an inbound object.
 */
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.WMQI
{
  class WmqiPingReplyImpl : WmqiAdminMessageImpl, IWmqiPingReply
  {
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(WmqiPingReplyImpl),
        "XmsFormats",
        "IBM.XMS.NLS.CWSIFMessages");

    internal WmqiPingReplyImpl() : base()
    {
    }

    internal WmqiPingReplyImpl(int flag) : base(flag)
    {
      jmo_.SetChoiceField(149, 3);
    }

    internal WmqiPingReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
    {
    }
  }
}
