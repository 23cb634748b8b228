/*
 * Holds seven string settings that describe how a connection is bootstrapped, each exposed through
 * a property that reads and writes its private field directly; an instance is carried by the
 * BootstrapParameters property of SICoreConnectionProperties.
 */
namespace IBM.XMS.Core
{
  /// <summary>
  /// Parameters used to select the messaging engine when bootstrapping a connection
  /// </summary>
  public class BootstrapParameters
  {
    /// <summary>
    /// None of the fields is initialised, so each reads as null until set, and the setters store
    /// any value, including null or empty strings, unchecked.
    /// </summary>
    private string targetGroupName;
    private string targetGroupType;
    private string targetSignificance;
    private string connectionProximity;
    private string targetTransportChain;
    private string providerEndpoints;
    private string connectionMode;

    public string TargetGroupName
    {
      get { return targetGroupName; }
      set { targetGroupName = value; }
    }

    public string TargetGroupType
    {
      get { return targetGroupType; }
      set { targetGroupType = value; }
    }

    public string TargetSignificance
    {
      get { return targetSignificance; }
      set { targetSignificance = value; }
    }

    public string ConnectionProximity
    {
      get { return connectionProximity; }
      set { connectionProximity = value; }
    }

    public string TargetTransportChain
    {
      get { return targetTransportChain; }
      set { targetTransportChain = value; }
    }

    public string ProviderEndpoints
    {
      get { return providerEndpoints; }
      set { providerEndpoints = value; }
    }

    public string ConnectionMode
    {
      get { return connectionMode; }
      set { connectionMode = value; }
    }
  }
}
