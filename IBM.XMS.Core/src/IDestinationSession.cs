namespace IBM.XMS.Core
{
  /// <summary>
  /// Most of the operations on destination message-processing-sessions have
  /// common requirements.
  /// 
  /// They take the connection on which to conduct the message-processing-session
  /// as a constructor parameter.
  /// 
  /// They can be closed to release resources.
  /// 
  /// Their unique identity can be inspected to help with locating debug output.
  /// </summary>
  public interface IDestinationSession
  {
    /// <summary>
    /// Closes all resources for the session.
    /// </summary>
    /// 
    /// <exception cref="SIException">
    ///  Thrown number of reasons, and may occur on the server. Most
    ///  probable, the connection has have been terminated.
    /// </exception>
    void Close();

    /// <summary>
    /// Returns the connection associated with the destination session.
    /// 
    /// </summary>
    /// <returns> the connection
    /// </returns>
    ISICoreConnection Connection { get; }

    /// <summary>
    /// Returns the destination address associated with the destination session.
    /// </summary>
    ISIDestinationAddress DestinationAddress { get; }
  }
}
