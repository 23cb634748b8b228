/*
 * Supplies one process-wide destination address factory: the static constructor loads a concrete
 * subclass by name from another assembly and creates it once, and Instance returns that object. If
 * loading or creation fails, the exception is stored instead of thrown, so type initialisation
 * still succeeds and the failure surfaces on every later read of Instance. Callers create
 * addresses through the two abstract overloads on the returned object.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.Core
{
  public abstract class SIDestinationAddressFactory
  {
    //------------------------------------------------------------------------
    //  Standard tracing setup
    //------------------------------------------------------------------------
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(SIDestinationAddressFactory), "XmsCore", "IBM.XMS.NLS.CWSIRMessages");

    private static SIDestinationAddressFactory instance_ = null;
    private static System.Exception createException_ = null;

    //----------------------------------------------------------------------
    //  SIDestinationAddressFactory static initialise
    //----------------------------------------------------------------------
    static SIDestinationAddressFactory()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "static SIDestinationAddressFactory");

      try
      {
        Type factoryClass = XMSClasses.GetType("IBM.XMS.Formats.MFP", "IBM.XMS.Formats.MFP.JsDestinationAddressFactoryImpl");
        instance_ = (SIDestinationAddressFactory)Activator.CreateInstance(factoryClass);
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "Unable to create destination address factory", e);
        createException_ = e;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "static SIDestinationAddressFactory");
    }

    public static SIDestinationAddressFactory Instance
    {
      get
      {
        if (instance_ != null)
        {
          return instance_;
        } else {
          // Throws the stored exception object, so every read after a failed load raises that same
          // instance.
          throw createException_;
        }
      }
    }

    public abstract ISIDestinationAddress CreateSIDestinationAddress(string destinationName, bool localOnly);

    public abstract ISIDestinationAddress CreateSIDestinationAddress(string destinationName, string busName);
  }
}
