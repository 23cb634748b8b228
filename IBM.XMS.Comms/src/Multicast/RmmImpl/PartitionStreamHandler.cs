/*
 * A handler for a partition label that begins with no topic, binds itself to the first accepted
 * stream whose tag carries that label, and then spawns a fresh duplicate to wait for the next such
 * stream. Until its created flag is set, each incoming message is buffered for every pending
 * partition listener; when such a listener is added as a regular listener, its buffered messages
 * are replayed first so it sees what arrived before it registered. The pending list is shared by
 * reference with every duplicate, and the stream receiver records handlers and seen ids in the
 * form tag@group@source so that only one handler binds each stream.
 */
using System;
using System.Collections;
using System.Net;
using com_ibm_rmm_receiver;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast.RmmImpl
{
  internal class PartitionStreamHandler : DefaultStreamHandler
  {
    #region Local variables
    /// <summary>
    /// Trace is registered against DefaultStreamHandler's type, so both classes write to that one
    /// component.
    /// </summary>
    private static TraceComponent tc = Tr.Register(typeof(DefaultStreamHandler), "XmsMulticast", null);

    string partitionLabel;
    string groupAddress;
    RMMStreamReceiver streamReceiver;
    /// <summary>
    /// Becomes true once no pending partition listeners remain, after which messages are no longer
    /// buffered by this handler.
    /// </summary>
    bool created;

    /// <summary>
    /// Per pending listener, the raw messages received before that listener joined as a regular
    /// listener.
    /// </summary>
    Hashtable listenerBuffers;
    /// <summary>
    /// Listeners waiting to become regular listeners; shared with duplicates and always accessed
    /// under its own lock.
    /// </summary>
    ArrayList partitionListeners;
    #endregion

    #region Constructor
    public PartitionStreamHandler(
      String partitionLabel,
      bool reliable,
      System.Net.IPAddress sourceAddress,
      RMReceiver receiver,
      RMMStreamReceiver streamReceiver,
      string groupAddress) : base(null, reliable, sourceAddress, receiver)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PartitionStreamHandler");

      this.partitionLabel = partitionLabel;
      this.streamReceiver = streamReceiver;
      this.groupAddress = groupAddress;

      partitionListeners = new ArrayList();
      listenerBuffers = new Hashtable();

      if (tc.EntryEnabled) Tr.Exit(tc, "PartitionStreamHandler");
    }
    #endregion
    #region Others

    public virtual void SpawnDuplicate()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SpawnDuplicate");

      PartitionStreamHandler sh = new PartitionStreamHandler(partitionLabel,
        isReliable, sourceAddress, receiver, streamReceiver, groupAddress);
      // The duplicate shares the pending list but starts with its own empty buffers and created
      // false.
      sh.partitionListeners = partitionListeners;
      // The duplicate is registered under the label key and started at once, so it is selecting
      // streams before any listener is added to it.
      streamReceiver.AddStreamHandler(true, partitionLabel +
        "@" + groupAddress + "@" + sourceAddress, sh);
      sh.Start();

      if (tc.EntryEnabled) Tr.Exit(tc, "SpawnDuplicate");
    }
    #endregion
    #region Receiver callback methods
    public override void onMessage(byte[] msg)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "onMessage");
      if (tc.DebugEnabled)
      {
        Tr.Bytes(tc, msg);
      }

      lock (this)
      {
      // While not created, each message is appended to the buffer of every pending partition
      // listener, creating the buffer on first use.
      if(!created)
      {
        lock (partitionListeners)
        {
            for (int i = 0; i < partitionListeners.Count; i++)
          {
            ArrayList buffers;
            if (listenerBuffers.ContainsKey(partitionListeners[i]))
            {
              buffers = (ArrayList)listenerBuffers[partitionListeners[i]];
            }
            else
            {
              buffers = new ArrayList();
              listenerBuffers.Add(partitionListeners[i], buffers);
            }
            buffers.Add(msg);
          }
        }
      }

      // Regular listeners get the message too, still inside the handler's lock.
      base.onMessage(msg);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "onMessage");
    }


    public virtual void AddPartitionMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddPartitionMulticastMessageReceiver");
      lock (partitionListeners)
      {
        // A listener already pending is not added a second time.
        if (!partitionListeners.Contains(mmr))
        {
          partitionListeners.Add(mmr);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "AddPartitionMulticastMessageReceiver");
    }

    public virtual void RemovePartitionMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemovePartitionMulticastMessageReceiver");
      lock (partitionListeners)
      {
        if (partitionListeners.Contains(mmr))
          {
          partitionListeners.RemoveAt(partitionListeners.IndexOf(mmr));
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "RemovePartitionMulticastMessageReceiver");
    }

    public override void AddMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddMulticastMessageReceiver");
      // Holding the handler's lock, which onMessage also takes, lets the replay below finish
      // before any new message is delivered, keeping arrival order.
      lock (this)
      {
      if (!created)
      {
        lock (partitionListeners)
        {
          if (partitionListeners.Contains(mmr))
          {
            // Buffered messages are replayed in arrival order and the buffer is then discarded.
            if (listenerBuffers.ContainsKey(mmr))
            {
              ArrayList buffers = (ArrayList)listenerBuffers[mmr];
              System.Collections.IEnumerator it = buffers.GetEnumerator();
              while (it.MoveNext())
              {
                byte[] buffer = (byte[])it.Current;
                mmr.OnMessage(topic, bufferFactory.Make(buffer));
              }
              listenerBuffers.Remove(mmr);
            }
            partitionListeners.RemoveAt(partitionListeners.IndexOf(mmr));
          }
          // created is per handler although the list is shared, so each handler stops buffering
          // only when it next sees the list empty here or in the removal path.
          if (partitionListeners.Count == 0)
          {
            created = true;
          }
        }
      }
      // The base add applies reference counting and calls Start only if this handler has not been
      // started.
      base.AddMulticastMessageReceiver(mmr);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "AddMulticastMessageReceiver");
    }

    public override void RemoveMulticastMessageReceiver(IMulticastStreamReceiveListener mmr)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMulticastMessageReceiver");
      // Removal takes only the pending-list lock, not the handler's lock.
      if (!created)
      {
        lock (partitionListeners)
        {
        if (partitionListeners.Contains(mmr))
        {
          partitionListeners.RemoveAt(partitionListeners.IndexOf(mmr));
        }
        if (partitionListeners.Count == 0)
        {
          created = true;
        }
        }
      }
      base.RemoveMulticastMessageReceiver(mmr);
      if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMulticastMessageReceiver");
    }
    #endregion

    #region Stream selector methods
    public override bool acceptStream(byte[] streamTag, int taglen, long streamId, IPAddress sourceAddr, int sourcePort)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "acceptStream");
      if (tc.DebugEnabled)
      {
        Tr.Bytes(tc, streamTag, 0, taglen, "Stream");
      }

      bool accept = false;
      // Once a topic is bound, matching falls back to the base rule of source address plus topic.
      if (topic == null)
      {
        if (sourceAddress.Equals(sourceAddr))
        {
          string tag = utf8Encoder_.GetString(streamTag, 0, taglen);
          String label = null;
          if (tag.IndexOf((char)1) > 0)
          {
            label = tag.Substring(tag.IndexOf((char)1) + 1);
            tag = tag.Substring(0, tag.IndexOf((char)1));
            String newId = tag + "@" + groupAddress + "@" + sourceAddress;

            // Locking the shared stream receiver makes the check and the registration one step, so
            // two unbound handlers cannot both claim the same id.
            lock (streamReceiver)
            {
              if (streamReceiver.ContainsStreamHandler(false, newId) || streamReceiver.HasSeenTopic(newId))
              {
                accept = false;
              }
              else if (partitionLabel.Equals(label))
              {
                // Binding sets the topic, registers this handler under the id and marks the id as
                // seen, so later calls take the base path and other handlers reject the stream.
                topic = tag;
                streamReceiver.AddStreamHandler(false, newId, this);
                streamReceiver.SeenTopic(newId);
                accept = true;
              }
            } //end lock

          }
        }
        if (accept)
        {
          // After binding, a fresh unbound duplicate takes over waiting for the next stream
          // carrying this label.
          SpawnDuplicate();
        }
      }
      else
      {
        accept = base.acceptStream(streamTag, taglen, streamId, sourceAddr, sourcePort);
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "acceptStream returning " + accept);
      if (tc.EntryEnabled) Tr.Exit(tc, "acceptStream");
      return accept;
    }
    #endregion
  }
}
