/*
 * Builds provider message objects of each kind (bytes, map, plain, object, stream and text) for a
 * session. Every Create method follows the same three-way choice. A native WmqSession gets the
 * local message class, and a session whose runtime type is named IBM.XMS.WMQ.WmqSession gets the
 * same-named class created by reflection from the IBM.XMS.WMQ assembly. Any other session, null
 * included, gets the local class. That assembly is loaded once in the static constructor and kept
 * in a static field shared by all instances.
 */
using System;
using System.Reflection;

using IBM.XMS;
using IBM.XMS.Util;
using System.Globalization;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ
{
  /// <summary>
  /// Installed as the shared message factory by WmqFactoryFactory's static constructor. It holds no
  /// per-instance state, so one instance serves all sessions.
  /// </summary>
  class WmqMessageFactory : ProviderMessageFactory
  {
      private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Client.WMQ.WmqMessageFactory), "XmsFactories", "IBM.XMS.NLS.CWSMQMessages");

      /// <summary>
      /// Set once by the static constructor and read only by the reflection branches of the Create
      /// methods.
      /// </summary>
      static Assembly v6Component = null;

      static WmqMessageFactory()
      {
          try
          {
              // If the load fails, the exception is traced and rethrown, so the type initializer
              // fails. Because .NET does not rerun a failed type initializer, every later use of
              // WmqMessageFactory fails too.
              v6Component = Assembly.Load(XMSClasses.GetAssemblyFullName("IBM.XMS.WMQ"));
          }
          catch (Exception e)
          {
              if (tc.DebugEnabled)
              {
                  Tr.Exception(tc, e);
              }
              throw e;
          }
      }

    /**
     * Create a provider byte message
     *
     * @return A byte message.
     */
    public ProviderBytesMessage CreateBytesMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateBytesMessage(ProviderSession)");

        // The type check must come before the name comparison. The native WmqSession lives in
        // IBM.XMS.Client.WMQ, so a session from the older assembly fails this check and is caught
        // by its full name instead. A null session, as a message made by connection type name has,
        // takes the fallback.
        if (session is WmqSession) // its a wmq session
       {
         ProviderBytesMessage retVal = new WmqBytesMessage();
         // The value passed to the exit trace names the branch taken: 1 for a native session, 2
         // for the reflection branch and 3 for the fallback. Every Create method uses the same
         // numbering.
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)  // weird case tightly integrated with v6
       {
         // Creates the type by name, ignoring case, through its parameterless constructor. If the
         // assembly has no such type, CreateInstance returns null and the cast passes null
         // through. A type that doesn't implement ProviderBytesMessage makes the cast throw
         // InvalidCastException.
         ProviderBytesMessage retVal = (ProviderBytesMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqBytesMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         // Any session type other than the two checked above also ends here, and this path never
         // touches the IBM.XMS.WMQ assembly.
         ProviderBytesMessage retVal = new WmqBytesMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
    }

    public virtual ProviderMapMessage CreateMapMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateMapMessage(ProviderSession)");

        if (session is WmqSession) // its a wmq session
       {
         ProviderMapMessage retVal = new WmqMapMessage();
         // Only this branch copies the session's XMSC_WMQ_MAP_NAME_STYLE setting into the message.
         // Map messages from the other two branches keep whatever name style they are constructed
         // with.
         bool mapNameStyle = ((WmqSession)session).GetBooleanProperty("XMSC_WMQ_MAP_NAME_STYLE");
         ((WmqMapMessage)retVal).SetMapNameStyle(mapNameStyle);
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)
       {
         ProviderMapMessage retVal = (ProviderMapMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqMapMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         ProviderMapMessage retVal = new WmqMapMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
    }

    public virtual ProviderMessage CreateMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateMessage(ProviderSession)");

       if (session is WmqSession) // its a wmq session
       {
         // Plain messages are WmqNullMessage objects on the local paths, while the reflection
         // branch asks for a class named WmqMessage.
         ProviderMessage retVal = new WmqNullMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)
       {
         ProviderMessage retVal = (ProviderMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         ProviderMessage retVal = new WmqNullMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
    }

    public virtual ProviderObjectMessage CreateObjectMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateObjectMessage(ProviderSession)");

        if (session is WmqSession) // its a wmq session
       {
         ProviderObjectMessage retVal = new WmqObjectMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateObjectMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)
       {
         ProviderObjectMessage retVal = (ProviderObjectMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqObjectMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateObjectMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         ProviderObjectMessage retVal = new WmqObjectMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateObjectMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
    }

    public virtual ProviderStreamMessage CreateStreamMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateStreamMessage(ProviderSession)");

        if (session is WmqSession) // its a wmq session
       {
         ProviderStreamMessage retVal = new WmqStreamMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)
       {
         ProviderStreamMessage retVal = (ProviderStreamMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqStreamMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         ProviderStreamMessage retVal = new WmqStreamMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
    }

    public virtual ProviderTextMessage CreateTextMessage(ProviderSession session)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "CreateTextMessage(ProviderSession)");

        if (session is WmqSession) // its a wmq session
       {
         ProviderTextMessage retVal = new WmqTextMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage(ProviderSession)", new Object[] {1});
         return retVal;
       }
       else if (session != null && "IBM.XMS.WMQ.WmqSession" == session.GetType().FullName)
       {
         ProviderTextMessage retVal = (ProviderTextMessage)(v6Component.CreateInstance("IBM.XMS.WMQ.WmqTextMessage", true, BindingFlags.CreateInstance, null, new Object[] {}, CultureInfo.CurrentCulture, null));
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage(ProviderSession)", new Object[] {2});
         return retVal;
       }
       else  // default to wmq
       {
         ProviderTextMessage retVal = new WmqTextMessage();
         if(tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage(ProviderSession)", new Object[] {3});
         return retVal;
       }
     }

    public virtual ProviderMessage ConvertMessageUsingSession(ProviderMessage message, ProviderSession session)
    {
      throw new Exception("Method not implemented");
    }
  }
}
