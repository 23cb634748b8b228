using System;
using System.Collections;
using System.Threading;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.SIB;

namespace IBM.XMS.SIB.JFAP 
{
  /// <summary> The RequestTable class pertains to a request/response handler.
  /// 
  /// It's main function is to is to correlate sent and received packets.
  /// It will keep track of a response handler instances
  /// 
  /// </summary>
  class RequestTable
  {
    /// <summary> Static trace setup.
    ///</summary>
    static private TraceComponent tc = 
      Tr.Register( typeof(RequestTable),
                   JFAPUtils.sTrace_GroupJFAP, 
                   JFAPUtils.sTrace_MessageFile); 

    // ------------------------------------------------------------------
    // Private members
    // ------------------------------------------------------------------

    // Request table itself
    // Hash is used because with the request id 
    // our lookup is easy.
    
    /// <summary> The standard HashTable, guarded by locking on this table.
    ///</summary>    
    private Hashtable reqTable_;

    // ObjectPool of table entries
    /// <summary> A pool of table entries. For reuse and performance.
    ///</summary>    
    private ObjectPool tableEntryPool_;


    /// <summary> TableEntry class. Encapsulates a single entry into the table:
    /// the request id, the receive listener, the send listener and the state.
    /// </summary>
    private class TableEntry : IRequestTableEntry
    {
      //
      // Properties
      //

      /// <summary> The message handle to indentify this invocation.</summary>
      private ushort id_;

      /// <summary> The receiving listener.</summary>
      private IReceiveListener recvListener_;

      /// <summary> The sending listener.</summary>
      private ISendListener sendListener_;

      /// <summary> The state object.</summary>
      private Object state_;

      //
      // Simple TableEntry constructor
      //
      public TableEntry( ushort id, 
                         IReceiveListener receiveListener, 
                         ISendListener sendListener, 
                         Object state)
      {
        // Entries are pooled and reinitialised through Reset(...), so the constructor and Reset
        // must set the same fields.
        this.id_           = id;         
        this.recvListener_ = receiveListener;
        this.sendListener_ = sendListener;
        this.state_        = state;
      }

      // .ToString() Method.
      public override string ToString()
      {
        return( "");
      }

      // .Hashcode() method.
      public override int GetHashCode() {
        // The id is the hash code, so entries with equal ids hash alike, matching Equals.
        return id_;
      }

      // .Equals() method
      public override bool Equals(Object obj)
      {
        // There is actually a standard Equals() in the base Object
        // anyway -- we are overriding it.
        // Equals(Object obj) is true IFF the two objects are

        // 1. Of same type
        // 2. Equal ids
        
        TableEntry entry;

        if( obj == this)
          return true;

        // Two entries are equal when their ids match, whatever their listeners or state.
        if( (entry = obj as TableEntry) != null && entry.id_ == this.id_)
          return true;

        return false;
      }

      // Resets the data for this table entry so that it can be reused.
      public void Reset()
      {
        // Clearing the references keeps pooled entries from holding on to listeners and state.
        id_ = 0;
        recvListener_ = null;
        sendListener_ = null;
        state_ = null;
      } // Reset()

      // Resets the data for this table entry so that it can be reused.
      public void Reset(ushort id, 
                        IReceiveListener receiveListener, 
                        ISendListener sendListener, 
                        Object state)
      {
        // Reinitialises a pooled entry with all four values, so nothing from its previous use
        // survives.
        id_ = id;
        recvListener_ = receiveListener;
        sendListener_ = sendListener;
        state_ = state;
      } // Reset(...)

      //
      // TableEntry Properties
      //
      
      public IReceiveListener ReceiveListener
      {
        get
        {
          return recvListener_;
        } // get
      } // property ReceiveListener : 

      public ISendListener SendListener 
      {
        get
        {
          return sendListener_;
        } // get
      } // property SendListener :

      public ushort Id
      {
        get
        {
          return id_;
        } // get
      } // property Id :

      public object State
      {
        get
        {
          return state_;
        } // get
      } // Property : State
    }  // endof TableEntry class


    // --------------------------------------------------------
    // Start of RequestTable main class
    // --------------------------------------------------------

    // A simple pool of size 10.
    private const int MAX_POOLED_TABLE_ENTRIES = 10;

    /// <summary> Constructs a new, empty RequestTable.</summary> 

    // Constructor : parameterless
    public RequestTable()
    {
      // First create the request table
      reqTable_ = new Hashtable();

      // instantiate a new ObjectPool
      tableEntryPool_ = new ObjectPool("RequestTableEntryPool", MAX_POOLED_TABLE_ENTRIES);
    } // Constructor : RequestTable()

    /// <summary> Add a request to this table.
    /// </summary>
    /// <param name="requestId"> index to be used for storing the request.
    /// </param>
    /// <param name="receiveListener">the receive listener for the request. Must not be null.
    /// </param>
    /// <param name="sendListener">the send listener for the request.
    /// </param>
    /// <param name="state">the user state for the request.
    /// </param>
    public void Add(ushort requestId, 
                    IReceiveListener receiveListener, 
                    ISendListener sendListener, 
                    Object state)
    {
      // A receive listener is required; the send listener and the state may be null.
      if (receiveListener == null)
        throw new ArgumentNullException("req");
      
      // The pool is tried first; a null result means it is empty and a new entry is created
      // instead.
      TableEntry tableEntry = (TableEntry)tableEntryPool_.Remove();

      // if we won't get elements from the pooled array, 
      // we will bring them from the heap!
      if (tableEntry != null)
      {
        tableEntry.Reset(requestId, receiveListener, sendListener, state);
      }
      else
      {
        tableEntry = new TableEntry(requestId, receiveListener, sendListener, state);
      }

      try
      {
        // The table is guarded by locking on this object, the same lock used by every other
        // member.
        Monitor.Enter(this);

        // Keys are boxed ushort values, so lookups must also use a ushort; a boxed int with the
        // same number does not match.
        reqTable_.Add(requestId, tableEntry);
      }
      catch (ArgumentException ae)
      {
        // Hashtable.Add throws ArgumentException when the key is already present, which is
        // reported as a duplicate request.
        FFDCFilter.ProcessException(ae,
                                    "IBM.XMS.SIB.JFAP.RequestTable.Add",
                                    "XMS_JFAP_36",
                                    this); // => this is the instance!

        // The unused entry goes back to the pool, and the entry already stored under that id is
        // left unchanged.
        tableEntryPool_.Add(tableEntry);
        throw new SIException("Request already in table!");
      }
      catch (Exception e)
      {
        FFDCFilter.ProcessException(e,
                                    "IBM.XMS.SIB.JFAP.RequestTable.Add",
                                    "XMS_JFAP_37",
                                    this);
        // For any other failure, the entry is likewise returned to the pool before the exception
        // propagates.
        tableEntryPool_.Add(tableEntry);   
        throw e;
      }
      finally
      {
        Monitor.Exit(this);
      }
    } // public void Add


    /// <summary> Remove a message handle from the request table.
    /// 
    /// </summary>
    /// <param name="requestId"> The message number to be removed.
    /// </param>
    public void Remove(ushort requestId)
    {
      // Removing an id that is not in the table throws ArgumentException and changes nothing.
      try
      {
        // synchronized method
        Monitor.Enter(this);

        // if the item is not there, throw an exception.
        if (!(reqTable_.Contains(requestId)))
        {
          throw new ArgumentException("RequestTable::Remove() : request (" 
              + requestId +
              ") not contained in table.");
        }

        // The entry is fetched before removal so that it can be returned to the pool.
        TableEntry tableEntry = (TableEntry)reqTable_[requestId];

        reqTable_.Remove(requestId);
        // After this the entry may be reset and reused by a later Add, so callers must not keep
        // references from Lookup past Remove.
        tableEntryPool_.Add(tableEntry);
      }
      finally
      {
        Monitor.Exit(this);
      }
    } // public void Remove

    /// <summary> Lookup the request handler for the message handle requested.
    /// 
    /// </summary>
    /// <param name="requestId"> The handle of the message.
    /// </param>
    /// <returns> The request entry object for this message. Null if the
    /// message handle is not valid.</returns>
    public IRequestTableEntry Lookup(ushort requestId)
    {
      IRequestTableEntry tableEntry;
      try
      {
        Monitor.Enter(this);
        // The Hashtable indexer returns null for a missing key, so an unknown id gives null rather
        // than an exception.
        tableEntry = (IRequestTableEntry)reqTable_[requestId];
      }
      finally
      {
        Monitor.Exit(this);
      }

      return tableEntry;
    } // public IRequestTableEntry Lookup

    /// <summary> clear the request table.</summary>
    public void Clear()
    {
      try
      {
        // Programmer should synch on this
        // because the TableEntry comes from the pool!
        Monitor.Enter(this);
        // Every entry goes back to the pool before the table is emptied, all under the same lock.
        foreach (TableEntry tableEntry in reqTable_.Values)
        {
          tableEntryPool_.Add(tableEntry);
        }

        // finally: clear out the hashtable
        reqTable_.Clear();
      }
      finally
      {
        Monitor.Exit(this);
      }
    } // public void Clear

    /// <summary> Returns an enumerator over the ids of the requests in the table.</summary>
    /// <returns> an enumerator.
    /// 
    /// </returns>
    public IEnumerator GetIdEnumerator()
    {
      ArrayList list;
      try
      {
        Monitor.Enter(this);

        // Initialize the list of ids
        list = new ArrayList(reqTable_.Count);

        // The ids are copied under the lock, so the returned enumerator is a snapshot and stays
        // valid even if the table changes afterwards.
        IDictionaryEnumerator dicEnum = reqTable_.GetEnumerator();
        while (dicEnum.MoveNext())
        {
          // Each id is unboxed back to a ushort.
          list.Add((ushort)dicEnum.Key);
        }
      }
      finally
      {
        Monitor.Exit(this);
      }

      // An empty table yields an enumerator with no items.
      return list.GetEnumerator();

    } // public IEnumerator GetIdEnumerator
  } // public class RequestTable
}
