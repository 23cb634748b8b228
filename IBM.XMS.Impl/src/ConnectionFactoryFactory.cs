/*
 * Maps a connection-type constant to a core connection factory by loading the factory class
 * through reflection and reading its static Instance property. Only CT_WPM and CT_RTT yield a
 * factory; any other value, CT_WMQ included, raises PlatformNotSupportedException.
 */
using System;
using System.Reflection;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Impl;

namespace IBM.XMS.Impl
{
  internal class ConnectionFactoryFactory
  {
  //*************************************************************************
  //  Methods
  //*************************************************************************

    internal static ISICoreConnectionFactory GetFactory(int connectionType)
    {
        ISICoreConnectionFactory factory = null;
        switch (connectionType)
        {
            case XMSC.CT_WPM:
                // The type is resolved at run time from an assembly name and a full type name, so
                // this code references no SIB type directly.
                Type type = XMSClasses.GetType("IBM.XMS.SIB", "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactory");
                PropertyInfo propInfo = type.GetProperty("Instance");
                MethodInfo method = propInfo.GetGetMethod();
                // The static getter is invoked with a null target and no arguments, and its result
                // is cast to the core factory interface.
                factory = (ISICoreConnectionFactory)method.Invoke(null, new object[] { });
                break;
            case XMSC.CT_WMQ:
                // The exception message is just the connection type number as text.
                throw new PlatformNotSupportedException("" + connectionType);
            
            case XMSC.CT_RTT:
                Type wmqiType = XMSClasses.GetType("IBM.XMS.WMQI", "IBM.XMS.WMQI.WmqiConnectionFactory");
                PropertyInfo wmqiPropInfo = wmqiType.GetProperty("Instance");
                MethodInfo wmqiMethod = wmqiPropInfo.GetGetMethod();
                factory = (ISICoreConnectionFactory)wmqiMethod.Invoke(null, new object[] { });
                break;
            default:
                throw new PlatformNotSupportedException("" + connectionType);
        }
        return factory;
    }

  //*************************************************************************
  //  Statics
  //*************************************************************************

   private static TraceComponent tc = Tr.Register("ConnectionFactoryFactory","XmsExternal","IBM.XMS.NLS.CWSIAXMSMessages");

  }
}
