using System;
using System.Reflection;

namespace IBM.XMS
{
  /// <summary>
  /// Entry point of the library: returns the factory for a connection type.
  /// The implementations live in assemblies that reference this one, so they are reached by name:
  /// XMSC.CT_WMQ through the common client (IBM.XMS.Client.Impl), XMSC.CT_RTT and XMSC.CT_WPM
  /// through IBM.XMS.Impl.
  /// </summary>
  public abstract class XMSFactoryFactory
  {
    private const string KeyVersionCulture = ", PublicKeyToken=d2666ab12fca862b, Version=1.1.2.0, Culture=Neutral";

    public static XMSFactoryFactory GetInstance(int connectionType)
    {
      MethodInfo m;
      object arg = connectionType;
      if (connectionType == XMSC.CT_RTT || connectionType == XMSC.CT_WPM)
      {
        Type t = Assembly.Load("IBM.XMS.Impl" + KeyVersionCulture).GetType("IBM.XMS.Impl.XMSFactoryFactoryImpl", true);
        m = t.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static);
        arg = Enum.Parse(m.GetParameters()[0].ParameterType, connectionType == XMSC.CT_RTT ? "WMQI" : "WPM");
      }
      else
      {
        Type t = Assembly.Load("IBM.XMS.Client.Impl" + KeyVersionCulture).GetType("IBM.XMS.Client.Impl.XmsFactoryFactoryImpl", true);
        m = t.GetMethod("GetClientFactory", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(int) }, null);
      }
      try
      {
        return (XMSFactoryFactory)m.Invoke(null, new object[] { arg });
      }
      catch (TargetInvocationException e)
      {
        if (e.InnerException is XMSException) throw e.InnerException;
        throw;
      }
    }

    public abstract IConnectionMetaData MetaData { get; }
    public abstract IConnectionFactory CreateConnectionFactory();
    public abstract IDestination CreateQueue(string name);
    public abstract IDestination CreateTopic(string name);
  }
}
