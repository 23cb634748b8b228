/*
 * Holds the transport details of one connection, fixed at construction: the chain, whether it is
 * inbound, and whether it runs over SSL or an HTTP tunnel. Every accessor returns a stored field
 * or a constant, so the values never change after the constructor runs.
 */
using IBM.XMS.Core;
using IBM.XMS.SIB;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Comms;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
  internal class ConversationMetaDataImpl : IConversationMetaData
  {
    private static readonly TraceComponent tc;

    private TransportChain chainName_;
    private bool containsSSLChannel_;
    private bool containsHTTPTunnelChannel_;
    private bool isInbound_;
    private bool isTrusted_;

    /// <summary>
    /// Registers the trace component before any instance is built, so the constructor's
    /// EntryEnabled and DebugEnabled checks can read tc.
    /// </summary>
    static ConversationMetaDataImpl()
    {
      tc = Tr.Register(typeof(ConversationMetaDataImpl),
                       "XmsSibJFAP",
                       "IBM.XMS.NLS.CWSIJMessages");
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Jfap/Impl/ConversationMetaDataImpl.cs, netClient, nn200, nn200-L140304 1.10.1.1");
      }
    }

    protected internal ConversationMetaDataImpl(TransportChain chainName, bool isInbound, bool containsSSL, bool containsHttpTunnel)
    {
      if(tc.EntryEnabled)
        Tr.Entry(tc, "ConversationMetaDataImpl");

      chainName_ = chainName;
      isInbound_ = isInbound;
      containsSSLChannel_ = containsSSL;
      containsHTTPTunnelChannel_ = containsHttpTunnel;
      // Nothing in this class sets isTrusted_ again, so IsTrusted always reports false whatever
      // arguments the constructor receives.
      isTrusted_ = false;

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "chainName_=" + chainName_ +
                          "\nisInbound=" + isInbound_ +
                          "\ncontainsSSLChannel=" + containsSSLChannel_+
                          "\ncontainsHTTPTunnelChannel=" + containsHTTPTunnelChannel_);

      }
      if(tc.EntryEnabled)
        Tr.Exit(tc, "ConversationMetaDataImpl");
    }

    public virtual TransportChain ChainName
    {
      get
      {
        return chainName_;
      }
    }

    public virtual bool IsInbound
    {
      get
      {
        return isInbound_;
      }
    }

    public virtual bool ContainsSSLChannel()
    {
      return containsSSLChannel_;
    }

    public virtual bool ContainsHTTPTunnelChannel()
    {
      return containsHTTPTunnelChannel_;
    }

    public virtual bool IsTrusted
    {
      get
      {
        return isTrusted_;
      }
    }

    /// <summary>
    /// Always true, whatever the chain, direction or channel flags are.
    /// </summary>
    public virtual bool RequiresNonJavaBootstrap
    {
      get
      {
        return true;
      }
    }
  }
}
