/*
 * Binds property names to getter and setter methods found by reflection on PropertyContext
 * objects, so that callers can read and write properties by string name. AddMapping looks up
 * methods named get_ and set_ plus the accessor name and stores them, together with the target
 * object, under the property name. ExecuteSet and ExecuteGet look up that entry, invoke the stored
 * method on the stored object and unwrap reflection exceptions so callers see the accessor's own
 * error. A name must be registered with AddMapping before the Execute methods can reach it.
 */
namespace IBM.XMS.Impl
{
  using System;
  using System.Collections;
  using System.Reflection;
  using IBM.XMS.Util;

  internal class PropertyContextAccessorMap
  {
    public PropertyContextAccessorMap() { }

    /// <summary>
    /// Returns true whenever it returns at all. Bad arguments or a missing accessor throw an
    /// XMSException instead of returning false.
    /// </summary>
    protected internal bool AddMapping(PropertyContext ob,
                                       string PropName, string AccessorName,
                                       Type PropType)
    {
      bool rc = false;

      if (PropName != null && PropName != ""
        && AccessorName != null && AccessorName != ""
        && ob != null && PropType != null)
      {
        AccessorInfo aInfo = new AccessorInfo();

        aInfo.getMethod =
          ob.GetType().GetMethod("get_" + AccessorName);

        // The setter must take exactly PropType. The getter is found by name alone.
        aInfo.setMethod =
          ob.GetType().GetMethod("set_" + AccessorName,
                                 new Type[] { PropType });
        // Each entry keeps its own target, so different property names can dispatch to different
        // PropertyContext instances.
        aInfo.TargetClass = ob;

        // Check whether the accessor was found, if so add it
        if (aInfo.getMethod != null || aInfo.setMethod != null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "AddMapping(): Accessor(s) found for prop mapping for: " + PropName);
          // Mapping the same PropName again replaces the earlier entry.
          accessorMappings_[PropName] = aInfo;
          rc = true;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "AddMapping(): Accessors not found for prop mapping for: " + PropName);
          throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                      "INTERNAL_ERROR_CWSIA0362",
                                                      new object[] { "PropertyContextAccessorMap.AddAccessorMapping", PropName, AccessorName },
                                                      null, this, tc, null);
        }
      }
      else
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "AddMapping(): Bad param info for prop mapping for: " + PropName);
        throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                    "INTERNAL_ERROR_CWSIA0362",
                                                    new object[] { "PropertyContextAccessorMap.AddAccessorMapping", PropName, AccessorName },
                                                    null, this, tc, null);
      }

      return rc;
    }

    /// <summary>
    /// Returns false, without throwing, when the name is null or empty, is not mapped, has no
    /// setter, or the setter does not take exactly one parameter. It returns true once the setter
    /// has run.
    /// </summary>
    protected internal bool ExecuteSet(string name, object ob)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExecuteSet");
      bool rc = false;

      try
      {
        if (name != null && name != "")
        {
          AccessorInfo aInfo =
            (AccessorInfo)accessorMappings_[name];

          if (aInfo != null && aInfo.setMethod != null)
          {
            ParameterInfo[] expectedParameters = aInfo.setMethod.GetParameters();
            if (expectedParameters.Length == 1)
            {
              Type expectedType = expectedParameters[0].ParameterType;

              // The check is an exact type match, so even a subclass of the expected type is
              // passed through ParseObjectAsType. Null values skip conversion and go to the setter
              // as they are.
              if (ob != null && ob.GetType() != expectedType)
              {
                // Need to coerce the ob type to whats expected - this will
                // throw an XMSException if its not possible
                ob = aInfo.TargetClass.ParseObjectAsType(ob, expectedType, name);
              }

              // Finally invoke the set method with the attempted parse object
              try
              {
                aInfo.setMethod.Invoke(aInfo.TargetClass,
                                       new object[] { ob });
              }
              catch (TargetInvocationException tie)
              {
                if (tie.InnerException == null)
                {
                  throw tie;
                }
                else
                {
                  if (tc.DebugEnabled) Tr.Debug(tc, "ExecuteSet(): Inner exception : " + tie.InnerException);
                  // Rethrowing the inner exception means callers get the setter's own exception
                  // type rather than the reflection wrapper.
                  throw tie.InnerException;
                }
              }

              // Returns ok
              rc = true;
            }
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExecuteSet");
      }
      return rc;
    }

    /// <summary>
    /// Returns true whenever a getter is mapped for the name and does not fail with anything but a
    /// NullReferenceException. In every other returning case it gives false, and ob is null.
    /// </summary>
    protected internal bool ExecuteGet(string name, out object ob)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExecuteGet");

      bool rc = false;
      // The out parameter is set first so that it has a value on every return path, including the
      // early false returns.
      ob = null;

      try
      {
        if (name != null && name != "")
        {
          AccessorInfo aInfo = (AccessorInfo)accessorMappings_[name];

          if (aInfo != null && aInfo.getMethod != null)
          {
            try
            {
              ob = aInfo.getMethod.Invoke(aInfo.TargetClass, null);
            }
            catch (TargetInvocationException tie)
            {
              if (tie.InnerException == null)
              {
                throw tie;
              }
              else
              {
                // A getter that fails on a null reference is treated as a property with no value:
                // ob stays null and the call still returns true.
                if (tie.InnerException is NullReferenceException)
                {
                  // Don't throw, just note this is not a defined Property
                  ob = null;
                }
                else
                {
                  if (tc.DebugEnabled) Tr.Debug(tc, "ExecuteGet(): Inner exception : " + tie.InnerException);
                  throw (tie.InnerException);
                }
              }
            }
            // Returns ok
            rc = true;
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExecuteGet");
      }
      return rc;
    }

    #region Private Class

    /// <summary>
    /// Either method may be null, but AddMapping never stores an entry where both are null.
    /// </summary>
    private class AccessorInfo
    {
      public MethodInfo setMethod;
      public MethodInfo getMethod;
      public PropertyContext TargetClass;
    }

    #endregion Private Class    

    /// <summary>
    /// The trace component is registered once for the class. Debug and entry/exit traces are
    /// written only when its flags are enabled.
    /// </summary>
    private static readonly TraceComponent tc =
      Tr.Register(typeof(PropertyContextAccessorMap),
                  "XmsExternal",
                  "IBM.XMS.NLS.CWSIAXMSMessages");    

    /// <summary>
    /// The table is keyed by property name with ordinal, case-sensitive string matching, so a
    /// lookup must use the exact name given to AddMapping.
    /// </summary>
    private Hashtable accessorMappings_
      = new Hashtable();
  }
}
