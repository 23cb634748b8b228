/*
 * Represents a message with no body: exporting yields null, and importing ignores whatever bytes
 * arrive.
 */
namespace IBM.XMS.WMQ
{
  internal class WmqNullMessage : WmqMessage
  {
    public WmqNullMessage()
    {
    }

    // A null message has no body
    internal override byte[] ExportBody(int encoding, int characterSet)
    {
      return null;
    }

    internal override void ImportBody(byte[] wireformat, int offset, int encoding, int charSet)
    {
    }
  }
}
