using System;

using IBM.XMS;


using IBM.XMS.Util;
using System.Reflection;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// This class is a wrapper for the WmqXmsFactory utility.
  /// </summary>
  /// <see cref="WmqXmsFactory"/>
  /// <see cref="System.Reflection"/>
  public class XmsWmqv6DestinationWrapper
  {
    /// <summary>
    /// Trace component for this wrapper.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(XmsWmqv6DestinationWrapper), 
      "XmsClientImpl", 
      "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// The nullary constructor, doesn't do much. 
    /// </summary>
    public XmsWmqv6DestinationWrapper()
      : base()
    { }

    /// <summary>
    /// Dynamically call the WmqXmsFactory.get*Destination methods.
    /// </summary>
    /// <throws>Exception</throws>
    public static IDestination GetXmsWmqV6Destination(String libName, String name, String caller)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetXmsWmqV6Destination(String,String)");
      }

      Type[] signature = { typeof(String), typeof(String) };


      try
      {
        // dynamically load the WmqXmsFactory class
        Assembly assembly = Assembly.Load(XMSClasses.GetAssemblyFullName("IBM.XMS.Admin.Objects"));
        // true makes a missing type throw instead of returning null.
        Type type = assembly.GetType("IBM.XMS.Admin.Objects.WmqXmsFactory", true);
        // get a (static) WmqXmsFactory method corresponding to the provided destination type
        MethodInfo mi = type.GetMethod(caller, signature);

        return (IDestination)mi.Invoke(null, new Object[] { libName, name });
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        // Rethrowing with "throw e" resets the stack trace to this method.
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetXmsWmqV6Destination(String,String)");
        }
      }

    }
  }
}
