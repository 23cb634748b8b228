namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Exchanges the features each side supports, as rows of feature name, parameter name and value.
  /// </summary>
  public interface IWmqiFeatureExchangeMessage : IWmqiAdminMessage
  {
    bool Query { get; set; }

    IWmqiTable Features { get; set; }
  }
}
