using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// This struct defines the values which may be carried as fields in the type
  /// "jms:sib/stream" as defined in the Component Data Model.
  /// </summary>
  public struct JsJmsStreamMessageFields
  {
    /// <summary>
    /// END_OF_STREAM indicates the end of a JMS Stream listed within the 
    /// stream Message body.
    /// </summary>
    public static readonly object END_OF_STREAM;
    /// <summary>
    /// Gives END_OF_STREAM a fresh object that nothing else refers to, so it can only be matched by
    /// reference.
    /// </summary>
    static JsJmsStreamMessageFields()
    {
      END_OF_STREAM = new Object();
    }
  }
}
