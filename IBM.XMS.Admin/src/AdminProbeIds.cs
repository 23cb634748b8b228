using System;

namespace IBM.XMS.Admin
{
  class AdminProbeIds
  {
    // constants, one for each probeId
    internal const String Reference_Lookup_1      = "XMS_ADMIN_1";
    /// <summary>
    /// Passed to ExceptionHelper.Create to tag where in Dereference the exception was raised.
    /// </summary>
    internal const String Reference_Dereference_1 = "XMS_ADMIN_10";
  }
}
