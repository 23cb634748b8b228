using System.Reflection;

namespace IBM.XMS.WCF.NLS
{
  /// <summary>
  /// Names the assembly that holds the WCF message bundle (IBM.XMS.WCF.NLS.WCFCHMessages),
  /// which every TraceHelper registers with its trace component.
  /// </summary>
  internal static class ResourceHelper
  {
    /// <summary>
    /// The WCF bundle is embedded in this assembly.
    /// </summary>
    public static Assembly Assembly
    {
      get { return typeof(ResourceHelper).Assembly; }
    }
  }
}
