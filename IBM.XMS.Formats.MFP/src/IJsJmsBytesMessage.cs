/*
 * A bytes message type whose body is a settable byte array, with the common headers.
 */
namespace IBM.XMS.Formats.MFP
{
  public interface IJsJmsBytesMessage : IJsJmsMessage, ICommonMessageHeaders
  {
    byte[] Bytes { get; set; }
  }
}
