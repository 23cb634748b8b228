namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A publication: a message with a body and properties.
  /// </summary>
  public interface IWmqiNormalMessage : IWmqiMessage
  {
    object GetMessageProperty(string name);

    void SetMessageProperty(string name, object item);

    void DeleteMessageProperty(string name);

    object GetUserProperty(string name);

    void SetUserProperty(string name, object item);

    bool UserPropertyExists(string name);

    string CorrelationId { get; set; }

    string Format { get; set; }

    /// <summary>
    /// The id of the subscription a publication is delivered for, -1 when it carries none.
    /// </summary>
    int Tid { get; set; }
  }
}
