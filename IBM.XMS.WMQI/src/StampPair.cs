using System;
using System.Collections;
using IBM.XMS.Match;

namespace IBM.XMS.WMQI
{
 /// <summary>
 /// A serializable java-like object which like java Long can hold a long stamp uid.
 /// The stamp uid is used as a check-and-swap value in Subscribe requests
 /// to ensure topology freshness.
 /// </summary>
 internal class StampPair
 {
   // An flag indicating that we know nothing about the stamp uid for
   // this name.
   public const long UNDEFINED_TIMESTAMP = -1;

   // The name of the element
   public long pid;

   // The stamp uid of the named element 
   public long stamp;

   // Whether this registration is temporary of not - default
   // is false (ie initial setting of name->stamp pairs is not temporary
   public bool dirty;

   /// <summary>
   /// Create a stamp pair with a known pid and stamp id that is not dirty
   /// </summary>
   public StampPair(long pid, long stamp) : this(pid, stamp, false) { }

   /// <summary>
   /// Create a stamppair with a known pid, stamp id and dirty indication
   /// </summary>
   /// <param name="pid"></param>
   /// <param name="stamp"></param>
   /// <param name="dirty"></param>
   public StampPair(long pid, long stamp, bool dirty)
   {
    this.pid = pid;
    this.stamp = stamp;
    this.dirty = dirty;
   }


   /// <summary>
   /// Make a copy of this stamp pair
   /// <returns>The copy of the stamp pair</returns>
   /// </summary>
   public object Clone()
   {
    // This makes a new pair with the same three values, so changes to the copy do not affect the
    // original.
    return new StampPair(pid, stamp, dirty);
   }

   /// <summary>
   /// Convert a given SortedList enumeration into a StampPair hashtable.
   /// The SortedList enumeration can be obtained by, e.g.:
   /// <CODE>
   /// Hashtable hashtable = StampPair.AlloySortedList2Hashtable(alloySortedList.iterator());
   /// </CODE>
   /// As an example, the example Hashtable might hold key=N*HLA value=500
   /// </summary>
   public static Hashtable Enum2Hashtable(IEnumerator e)
   {
     // A null enumerator gives null rather than an empty table. Every element must be a StampPair
     // or the cast throws.
     if (e == null) return null;

     Hashtable h = new Hashtable();

     while (e.MoveNext())
     {
       StampPair sp = (StampPair)e.Current;

       // Read the values out synchronously so that they can be inserted
       // into the hashtable coherently
       long name;
       long stamp;
       // The pid and stamp are read together under the pair's lock, so a writer holding the same
       // lock cannot leave a mismatched pid and stamp.
       lock (sp)
       {
           name = sp.pid;
           stamp = sp.stamp;
       }
       // Keys are boxed longs and values are stamps. A repeated pid makes Add throw
       // ArgumentException.
       h.Add(name, stamp);
     }
     return h;
   }
 }
}
