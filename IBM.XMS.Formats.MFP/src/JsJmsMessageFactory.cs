using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Deployers and ISVs can use the static methods on a concrete implementation of JsJmsMessageFactory
  /// to retrieve the singleton instance for that class.
  /// Each method in this class produces objects that are instaniations of JsJmsMessage.
  /// </summary>
  /// <remarks>
  /// Deployers and ISVs should use the Factory Pattern when instantiating these classes. There are multiple implementations of the interface
  /// (one for each supported Connection Type). Users should not be unduly concerned with these differences (or coupled to the algorithm
  /// for determining the correct JMF message to create).
  /// </remarks>
  public abstract class JsJmsMessageFactory
  {
    // Trace variable.
    private static readonly TraceComponent tc = Tr.Register(typeof(JsJmsMessageFactory), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    /// <summary>
    /// Indexed by connection type minus one; three slots, though only SIB and WMQI are accepted.
    /// </summary>
    static JsJmsMessageFactory[] instance_ = new JsJmsMessageFactory[3];
    static Exception[] createException_ = new Exception[3];

    protected JsJmsMessageFactory()
    {
    }

    /// <summary>
    /// Create a new instance of JsJmsMessage.
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the ITA JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsMessage CreateJmsMessage();

    /// <summary>
    /// Create a new instance of JsJmsBytesMessage.
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the ITA JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsBytesMessage CreateJmsBytesMessage();

    /// <summary>
    /// Create a new instance of JsJmsMapMessage.
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the the ITA JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsMapMessage CreateJmsMapMessage();

    /// <summary>
    /// Create a new instance of JsJmsObjectMessage.
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the the ITA JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsObjectMessage CreateJmsObjectMessage();

    /// <summary>
    /// Create a new instance of JsJmsStreamMessage.
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the the ITA JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsStreamMessage CreateJmsStreamMessage();

    /// <summary>
    /// Create a new instance of JsJmsTextMessage.
    /// this is used by deployers and ISV's to create JMS text messages
    /// </summary>
    /// <remarks>
    /// This is used by deployers and ISVs in the the JmsMessageFactory implementation.
    /// </remarks>
    public abstract IJsJmsTextMessage CreateJmsTextMessage();

    /// <summary>
    /// Returns the cached factory for the connection type, creating it by reflection on first use.
    /// </summary>
    public static JsJmsMessageFactory GetInstance(ConnectionType connType)
    {
      // Any other connection type is rejected before the index is computed, so it cannot go out of
      // range.
      if (connType != ConnectionType.SIB && connType != ConnectionType.WMQI)
        throw new NotImplementedException();

      int connTypeIndex = ((int)connType) - 1;

      // A failed creation is remembered and its exception rethrown on later calls, so the factory
      // is never retried for that type.
      if (instance_[connTypeIndex] != null)
        return instance_[connTypeIndex];
      else if (createException_[connTypeIndex] != null)
        throw createException_[connTypeIndex];

      try
      {
        Type t = null;
        if (connType == ConnectionType.SIB)
        {
          // The implementation is loaded by name, so this assembly needs no compile-time reference
          // to it; a type that cannot be found leaves t null and CreateInstance throws.
          t = Type.GetType("IBM.XMS.Formats.MFP.SIB.JsJmsMessageFactoryImpl");
        }
        else if (connType == ConnectionType.WMQI)
        {
          t = Type.GetType("IBM.XMS.Formats.MFP.WMQI.WmqiJmsMessageFactoryImpl");
        }
        // The first successful instance stays cached for the life of the process.
        instance_[connTypeIndex] = (JsJmsMessageFactory)Activator.CreateInstance(t);
      }
      catch (Exception except)
      {
        FFDCFilter.ProcessException(except, "IBM.XMS.Formats.MFP.JsJmsMessageFactory.GetInstance", "XMS_MFP_2");
        Tr.Error(tc, "UNABLE_TO_CREATE_JMSFACTORY_CWSIF0011", except);
        createException_[connTypeIndex] = except;
        throw (except);
      }
      return instance_[connTypeIndex];
    }
  }
}
