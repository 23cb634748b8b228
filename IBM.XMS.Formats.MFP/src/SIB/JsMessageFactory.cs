/*
 * Builds one shared message factory when the class is first used, by loading the implementation
 * type by name and creating it through reflection. On success every caller gets that same
 * instance. On any failure the exception is logged and stored, and the Instance getter rethrows it
 * on each access instead of returning null.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
  public abstract class JsMessageFactory
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsMessageFactory),
                  "XmsFormats",
                  "IBM.XMS.NLS.CWSIFMessages");

    private static JsMessageFactory instance_ = null;

    private static Exception createException_ = null;

    public abstract IJsMessage CreateInboundJsMessage(byte[] rawMessage, int offset, int length);
    public abstract IJsMessage CreateInboundJsMessage(byte[] rawMessage, int offset, int length, object commsConnection);
    public abstract IJsMessage RestoreJsMessage(byte[] buffer);

    static JsMessageFactory() {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "static JsMessageFactory");
      try
      {
        // Create a JsMessageFactoryImpl
        System.Type jsMsgFactImplType = System.Type.GetType("IBM.XMS.Formats.MFP.SIB.JsMessageFactoryImpl");
        // The cast throws if the created object is not a JsMessageFactory, and that failure is
        // caught below in the same way as a type that cannot be found.
        instance_ = (JsMessageFactory)System.Activator.CreateInstance(jsMsgFactImplType);

      }
      catch (System.Exception e)
      {
        IBM.XMS.Util.FFDCFilter.ProcessException(e, "IBM.XMS.Formats.MFP.JsMessageFactory.JsMessageFactory", "XMS_MFP_3");
        Tr.Error(tc, "UNABLE_TO_CREATE_FACTORY_CWSIF0001", e);
        createException_ = e;
      }
		  
      if (tc.EntryEnabled)
        Tr.Exit(tc, "static JsMessageFactory");
    }

    public static JsMessageFactory Instance {
      get {
        if (instance_ != null)
          return instance_;
        else
          throw createException_;
      }
    }
  }
}
