using System.Collections;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// The answer to an attach request: a return code and, on failure, the reason (a message key and
  /// its inserts).
  /// </summary>
  public interface ITrmClientAttachReply : ITrmFirstContactMessage
  {
    int ReturnCode { get; set; }

    IList FailureReason { get; set; }
  }
}
