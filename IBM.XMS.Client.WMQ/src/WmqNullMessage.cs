/*
 * A WMQ message with no body: exporting always yields null, and importing ignores all of its
 * input.
 */
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;

namespace IBM.XMS.Client.WMQ
{
 internal class WmqNullMessage : WmqMessage
 {
  public override byte[] ExportBody(
    int encoding, 
    int characterSet)
  {
   return null;
  }

  public override void ImportBody(
    byte[] wireformat,
    int startIndex,
    int endIndex,
    int encoding,
    int charSet)
  {}
 }
}
