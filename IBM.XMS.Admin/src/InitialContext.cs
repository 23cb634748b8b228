namespace IBM.XMS.Admin
{
  using System;
  using System.Collections;

  using IBM.XMS.Util;

  /**
   * Base of the naming contexts handed out by InitialContextFactory: a context looks
   * administered objects up by name in the naming service its environment points to.
   */
  public abstract class InitialContext
  {
    // Tracing
    private static readonly TraceComponent tc = Tr.Register(typeof(InitialContext), "XmsAdmin", "IBM.XMS.NLS.XMSAOMessages");

    /// <summary>The environment the context was built with (XMSC_IC_URL and the other XMSC_IC_* keys).</summary>
    protected Hashtable env;

    protected InitialContext()
    {
    }

    /**
     * Retrieves the named object.
     *
     * @param name
     *          the name of the object to look for
     * @return the object bound to name, or null when nothing is bound to it
     */
    public abstract Object Lookup(string name);

    /**
     * Closes the context; the environment is released.
     */
    public virtual void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close");
      env = null;
      if (tc.EntryEnabled) Tr.Exit(tc, "Close");
    }
  } // end class InitialContext
}
