using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The handle of a message on the bus: the UUID of the messaging engine that gave the message its
  /// system id, and the value that engine gave it. Comms writes both parts when it locks, unlocks or
  /// deletes messages by handle.
  /// </summary>
  public interface JsMessageHandle : SIMessageHandle
  {
    SIBUuid8 SystemMessageSourceUuid { get; }

    long SystemMessageValue { get; }
  }
}
