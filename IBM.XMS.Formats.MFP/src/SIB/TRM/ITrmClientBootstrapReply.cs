using System.Collections;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// The answer to a bootstrap request: a return code, the reason of a failure (a message key and
  /// its inserts), and the messaging engine chosen for the client with the end point to reach it.
  /// </summary>
  public interface ITrmClientBootstrapReply : ITrmFirstContactMessage
  {
    int ReturnCode { get; set; }

    IList FailureReason { get; set; }

    string MessageEngineName { get; set; }

    byte[] EndPointData { get; set; }

    string BusName { get; set; }

    string SubnetName { get; set; }
  }
}
