using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Messaging components can use the static methods on a concrete implementation of JsMessageHandleFactory
  /// to retrieve the singleton instance for that class.
  /// Each method in this class produces objects that are instaniations of JsMessageHandle.
  /// </summary>
  /// <remarks>
  /// Users of JsMessageHandleFactory should use the Factory Pattern when instantiating these classes. There is a single implementation of the interface
  /// for each of our connection types which other code can remain ignorant of.
  /// </remarks>
  public abstract class JsMessageHandleFactory
  {
    // The trace object for considering messages.
    private static TraceComponent tc;

    // The JsMessageHandleFactory singleton instance.
    private static JsMessageHandleFactory instance;
    /// <summary>
    /// Set only when the static constructor fails; Instance then throws it on every access.
    /// </summary>
    private static Exception createException;

    /// <remarks>Returns the JsMessageHandleFactory singleton instance.</remarks>
    public static JsMessageHandleFactory Instance
    {
      // Creation happens once in the static constructor, so a failure is never retried.
      get
      {
        if (instance == null)
          throw createException;
        else
          return instance;
      }
    }

    /// <summary>
    /// Create a new instance of JsMessageHandle.
    /// </summary>
    /// <returns>The new instance.</returns>
    public abstract JsMessageHandle CreateJsMessageHandle(SIBUuid8 uuid, long value);

    /// <summary>
    /// Create the singleton factory instances.
    /// </summary>
    private static void CreateFactoryInstance()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateFactoryInstance");

      try
      {
        Type t = Type.GetType("IBM.XMS.Formats.MFP.SIB.JsMessageHandleFactoryImpl");
        instance = (JsMessageHandleFactory)Activator.CreateInstance(t);
      }
      catch (Exception e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.JsMessageHandleFactory.CreateFactoryInstance", "XMS_MFP_37");
        Tr.Error(tc, "UNABLE_TO_CREATE_HANDLEFACTORY_CWSIF0031", e);
        throw e;
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "CreateFactoryInstance");
    }

    /// <summary>
    /// tc is registered before CreateFactoryInstance runs, because that method uses it for tracing.
    /// </summary>
    static JsMessageHandleFactory()
    {
      tc = Tr.Register(typeof(JsMessageHandleFactory), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "@(#) 1.7.1.1 clients/dotnetclient/src/code/Formats/Mfp/Api/JsMessageHandleFactory.cs, netClient, nn200, nn200-L140304");

      try
      {
        // The error is stored here instead of escaping, because an exception from a static
        // constructor would make the whole type unusable.
        CreateFactoryInstance();
      }
      catch (Exception except)
      {
        createException = except;
      }
    }

  }
}
