namespace IBM.XMS.Client.WMQ
{
  using IBM.XMS.Provider;

  /// <summary> Interface that groups the methods that a connection exposes to other classes in the
  /// WMQ XMS package. The methods in the XMS API connections can simply delegate to this interface.
  /// Note same methods also appear on the XMSContext class.
  /// </summary>
  public interface WmqCommonConnection : ProviderConnection, XmsPropertyContext,
    XmsReadablePropertyContext
  {
    /// <summary>Returns a Destination object representing a temporary Queue or Topic.
    /// </summary>
#pragma warning disable 108
    WmqDestination CreateTemporaryDestination(int destType, XmsPropertyContext propContext);
#pragma warning restore 108

    /// <summary>Deletes a Temporary Destination.
		/// </summary>
#pragma warning disable 108
    void DeleteTemporaryDestination(WmqDestination dest);
#pragma warning restore 108
	}
}
