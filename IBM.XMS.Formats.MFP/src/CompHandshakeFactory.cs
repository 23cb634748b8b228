/*
 * Creates one handshake object per supported connection type by reflection, from a class looked up
 * by name and a constructor taking the connection type. It caches each result, or the exception
 * from a failed attempt, in two static three-slot arrays that all callers share, so a failure is
 * rethrown on later calls instead of retried.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  public abstract class CompHandshakeFactory
  {
    // Trace variable.
    static TraceComponent tc = Tr.Register(typeof(CompHandshakeFactory), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    static object[] instance_ = new Object[3];
    static Exception[] createException_ = new Exception[3];

    protected CompHandshakeFactory()
    {
    }

    public static object GetInstance(ConnectionType connType)
    {
      if (connType != ConnectionType.SIB && connType != ConnectionType.WMQI)
        throw new NotImplementedException();

      // Turns the connection type into an array slot by subtracting one from its enum value; only
      // the two types accepted above reach this line.
      int connTypeIndex = ((int)connType) - 1;

      if (instance_[connTypeIndex] != null)
        return instance_[connTypeIndex];
      else if (createException_[connTypeIndex] != null)
        throw createException_[connTypeIndex];

      try
      {
        System.Type compHandshakeType = System.Type.GetType("IBM.XMS.Formats.MFP.CompHandshakeImpl");
        System.Reflection.ConstructorInfo ctor = compHandshakeType.GetConstructor(new Type[] { typeof(ConnectionType) });
        instance_[connTypeIndex] = ctor.Invoke(new object[] { connType });
      }
      catch (Exception except)
      {
        FFDCFilter.ProcessException(except, "IBM.XMS.Formats.MFP.CompHandshakeFactory.GetInstance", "XMS_MFP_1");
        Tr.Error(tc, "UNABLE_TO_CREATE_COMPHANDSHAKE_CWSIF0051", except);
        // Type.GetType returns null for an unknown name, so a missing class surfaces as a
        // NullReferenceException from the next line. Whatever exception occurs is stored and
        // thrown again by every later call for this type.
        createException_[connTypeIndex] = except;
        throw (except);
      }
      return instance_[connTypeIndex];
    }
  }
}
