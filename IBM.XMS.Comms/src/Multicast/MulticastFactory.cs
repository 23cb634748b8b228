/*
 * Hands out one process-wide multicast factory, created on first use by reflection from a class
 * name, whose subclasses supply receivers and stream receivers. Instance asks for a fixed
 * implementation class; GetInstance serialises creation by locking the type object and calls the
 * parameterless constructor.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast
{
  public abstract class MulticastFactory
  {
    /// <summary>
    /// Trace for the class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(MulticastFactory), "XmsComms", "IBM.XMS.NLS.CWSICMessages");

    /// <summary>
    /// Caches the first factory created; once set, the class name passed to GetInstance is ignored.
    /// </summary>
    private static MulticastFactory factory_;

    public static MulticastFactory Instance
    {
      get { return GetInstance("IBM.XMS.Comms.Multicast.RmmImpl.RMMFactory"); }
    }

    public static MulticastFactory GetInstance(string implClassName)
    {
      lock (typeof(MulticastFactory))
      {
        Tr.Entry(tc, "GetFactory");

        if (factory_ == null)
        {
          try
          {
            Type t = XMSClasses.GetType("IBM.XMS.Comms", implClassName);
            ConstructorInfo c = t.GetConstructor(new Type[0]);
            factory_ = (MulticastFactory)c.Invoke(new Object[0]);
          }
          catch (Exception e)
          {
            // A failure to load or construct is recorded and swallowed, so null is returned and
            // the next call tries again.
            FFDCFilter.ProcessException(e,
              "IBM.XMS.Comms.Multicast.MulticastFactory",
              "XMS_COMMS_1");
          }
        }

        Tr.Exit(tc, "GetFactory");
        return factory_;
      }
    }

    public abstract IMulticastReceiver GetReceiver(NameValueCollection properties, string groupAddress, string multicastInterface,
      string streamId, bool isReliable, int dataPort);
    public abstract IMulticastStreamReceiver GetStreamReceiver(NameValueCollection properties);
    public abstract void Close();
  }
}
