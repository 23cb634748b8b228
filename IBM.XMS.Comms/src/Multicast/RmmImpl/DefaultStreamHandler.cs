/*
 * Receives multicast messages for one topic from one source address and fans each message out to
 * registered listeners. The handler is its own stream selector and message listener: acceptStream
 * takes only streams from the configured source whose tag, up to an optional separator, equals the
 * topic, and onMessage delivers each message to every listener. Adding the first listener calls
 * Start, which asks the RMReceiver for a stream-set receiver using this handler for both roles.
 * Listeners are reference counted, and delivery iterates an array snapshot that is rebuilt
 * whenever membership changes.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using com_ibm_rmm_receiver;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast.RmmImpl
{
  internal class DefaultStreamHandler : StreamSelector, MessageListener
  {
    #region Local variables
    protected RMReceiver receiver;

    private static TraceComponent tc = Tr.Register(typeof(DefaultStreamHandler), "XmsMulticast", null);

    protected bool started;
    protected string topic;    
    protected IPAddress sourceAddress;
    protected bool isReliable;
    protected ArrayList listeners;
    /// <summary>
    /// Snapshot of listeners that onMessage iterates; replaced, never modified in place, when a
    /// listener is added or removed.
    /// </summary>
    protected Object[] listenersCopy;
    /// <summary>
    /// Maps each listener to how many times it has been added, so adds and removes must pair up
    /// before it leaves the list.
    /// </summary>
    protected Hashtable tracking;

    /// <summary>
    /// No byte-order mark and throws on invalid bytes, so a malformed stream tag makes acceptStream
    /// throw instead of matching.
    /// </summary>
    protected static UTF8Encoding utf8Encoder_ = new UTF8Encoding(false, true);

    protected static IByteBufferFactory bufferFactory = ByteBufferFactory.Instance;

    /// <summary>
    /// Receiver for the set of accepted streams.
    /// </summary>
    protected StreamSetR streamSetR;

    #endregion

    #region Constructor
    public DefaultStreamHandler(
      String topic,
      bool reliable,
      System.Net.IPAddress sourceAddress,
      RMReceiver receiver)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DefaultStreamHandler");

      this.topic = topic;
      this.isReliable = reliable;
      this.sourceAddress = sourceAddress;
      this.receiver = receiver;

      if (tc.EntryEnabled) Tr.Exit(tc, "DefaultStreamHandler");
    }
    #endregion

    #region Property getter
    /// <see cref="IBM.XMS.Comms.Multicast.IMulticastStream.ListenerCount">
    /// See IBM.XMS.Comms.Multicast.IMulticastStream.ListenerCount
    /// </see>
    public virtual int ListenerCount
    {
      get
      {
        // The list is created only by the first add, so a handler with no listeners yet reports 0.
        if (listeners == null)
        {
          return 0;
        }
        return listeners.Count;
      }
    }
    #endregion

    #region Receiver callback methods
    public virtual void onEvent(Event e)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "onEvent");
      if (tc.EventEnabled)
      {
        Tr.Event(tc, "EVENT type: " + e.getType() + ": " +
          e.getDescription());
        Tr.Event(tc, "Source: " + e.getSourceAddress() + ":" +
          e.getSourcePort());
        Tr.Event(tc, "Event fields: IntF: " + e.getIntField());
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "onEvent");
    }

    public virtual void onMessage(byte[] msg)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "onMessage");
      if (tc.DebugEnabled)
      {
        Tr.Bytes(tc, msg);
      }

      // Delivery holds the handler's lock, the same lock PartitionStreamHandler takes while adding
      // listeners. Start is first reached from AddMulticastMessageReceiver after the first
      // listener is stored, so the snapshot exists before messages arrive.
      lock (this)
      {
        IMulticastStreamReceiveListener listener = null;

        foreach (Object l in listenersCopy)
        {
          listener = (IMulticastStreamReceiveListener)l;
          // Each listener gets its own buffer built from the raw message.
          listener.OnMessage(topic, bufferFactory.Make(msg));
        }
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "onMessage");
    }
    #endregion
    #region MulticastStreamReceiver methods
    public virtual void AddMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddMulticastMessageReceiver");

      if (listeners == null)
      {
        listeners = new ArrayList();
      }
      if (tracking == null)
      {
        tracking = new Hashtable();
      }

      // Adding the same listener twice leaves one list entry with count 2; one removal later drops
      // the count to 1 and keeps it registered.
      if (listeners.Contains(mmr))
      {
        int counter = (int)tracking[mmr];
        tracking[mmr] = counter + 1;
      }
      else
      {
        listeners.Add(mmr);
        listenersCopy = listeners.ToArray();
        tracking[mmr] = 1;
      }

      // Only the first add starts the stream-set receiver; later adds reuse it.
      if (!started)
      {
        Start();
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "AddMulticastMessageReceiver");
    }

    public virtual void Start()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Start");

      // This handler is both the selector asked about each stream and, next line, the listener for
      // its messages.
      streamSetR = receiver.createStreamSetReceiver(this, isReliable);
      streamSetR.setMessageListener(this);
      started = true;

      if (tc.EntryEnabled) Tr.Exit(tc, "Start");
    }

    public virtual void RemoveMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMulticastMessageReceiver");

      if (listeners == null)
      {
        return;
      }

      int counter = (int)tracking[mmr];
      // Only the last outstanding registration removes the listener and rebuilds the snapshot; the
      // stream-set receiver keeps running even when the list becomes empty.
      if (counter == 1)
      {
        listeners.RemoveAt(listeners.IndexOf(mmr));
        listenersCopy = listeners.ToArray();
      }
      else
      {
        tracking[mmr] = counter - 1;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMulticastMessageReceiver");
    }
    #endregion
    #region Stream selector methods
    public virtual bool acceptStream(byte[] streamTag, int taglen, long streamId, IPAddress sourceAddr, int sourcePort)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "acceptStream");
      if (tc.DebugEnabled)
      {
        Tr.Bytes(tc, streamTag, 0, taglen, "Stream");
      }

      bool accept = false;
      // Streams from any other source address are rejected without looking at the tag.
      if (sourceAddress.Equals(sourceAddr))
      {
        string tag = utf8Encoder_.GetString(streamTag, 0, taglen);
        if (tag.IndexOf((char)1) > 0)
        {
          tag = tag.Substring(0, tag.IndexOf((char)1));
        }

        if (tag.Equals(topic))
        {
          accept = true;
        }
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "acceptStream returning " + accept);
      if (tc.EntryEnabled) Tr.Exit(tc, "acceptStream");
      return accept;
    }
    #endregion
    #region Others

    public virtual void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close");

      // Closes the stream-set receiver created by Start.
      streamSetR.close();

      if (tc.EntryEnabled) Tr.Exit(tc, "Close");
    }
    #endregion
  }
}
