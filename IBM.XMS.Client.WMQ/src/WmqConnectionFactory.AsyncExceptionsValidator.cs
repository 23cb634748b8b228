/*
 * Checks a value for the AsyncExceptions property of the WMQ connection factory. A string is first
 * parsed to an integer, and an Int32 or Int64 is then accepted only when it equals -1 or 1. Any
 * other number raises an XMSException, and anything else yields false, including null, a
 * non-numeric string or another type.
 */
using System;
using System.Security;

using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ
{
  public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
  {
    internal partial class WMQAsyncExceptionsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
    {
      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

        if (value is string)
        {
          try
          {
            // Replaces value with the parsed Int32 so the numeric check below sees it: "1" becomes
            // 1 and passes, while "abc" lands in the catch and returns false.
            value = Int32.Parse((string)value);
          }
          catch (FormatException e)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            // The second exit value marks which return point was taken: 1 for a bad string, 2 for
            // a bad number, 3 for success and 4 for any other type.
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
            return false;
          }
        }

        if (value is Int32 || value is Int64)
        {
          Int32 intvalue;

          // An Int64 is narrowed to Int32 before the check, so 1L is treated the same as 1.
          if (value is Int64)
            intvalue = (Int32)(Int64)value;
          else
            intvalue = (Int32)value;

          // only -1 and 1 are valid values for AsyncExceptions
          if (intvalue != -1 && intvalue != 1)
          {
            XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0003", new Object[] { "AsyncExceptions", intvalue }, null, null);

            if (tc.DebugEnabled) Tr.Exception(tc, xmse);
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });

            throw xmse;
          }

          if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
          return true;
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "WMQAsyncExceptionsPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
        return false;
      }

    }
  }
}
