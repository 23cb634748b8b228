namespace IBM.XMS.Formats.JMF
{
    /// 
    /// A list whose elements may be accessed in a random fashion
    /// using an integer index. The first element has index zero.
    /// 
    /// JMFLists have a fixed number of elements, and each of those
    /// elements has a schema-defined type.  Each element may be a
    /// simple value: a primitive, an enumerated value or a 
    /// JMFVariant instance - or it may be a list: a tuple or
    /// a JMFRepeated instance.
    ///
    /// JMFLists of primitives, enumerated values or variants may
    /// subsequently be accessed using the standard
    /// List.get or List.set type requests and the primitive
    /// value returned or set. If the list contains any other
    /// type of object, then it may be accessed using the
    /// get/set request and the Object
    /// variants. 
    /// 
    /// The Object.function:getList request allows a List
    /// instance to be obtained for any type of list; enabling
    /// any of the above instances to obtain - for example -
    /// the JMFTuple view of of given JMFList. This is useful
    /// when processing tuples that are embedded in variants.
    ///
    /// Clients should only implement JMFList for objects which have a fixed
    /// number of elements. Objects such as JMFRepeated should 
    /// be implementented through the JMFList interface.
    /// 
    public interface JMFList : System.Collections.IList, JMFMessageData {
    }

    /// 
    /// Holds the constants belonging to JMFList.
    /// 
    public struct JMFList_Fields {

        /// 
        /// Elements of a JMFList may be retrieved using the JMFMessage get
        /// and set functions. A special MISSING object is returned when trying to
        /// retrieve an element in a list, that is undefined.
        /// <p>
        /// For example, a JMFVariant would throw a JMFIllegalArgumentException if
        /// you try to get the contents of the second element in the variant when that element
        /// is not part of the selected variant case. Since the JMFList.get type functions
        /// will throw this exception, the JMFVariant returns MISSING.
        /// <p>
        /// MISSING is also useful when iterating over a JMFList of unknown length.  An
        /// iteration pattern derived from the following example may be useful:
        /// <pre>
        ///    JMFList l;
        ///    int i;
        ///    boolean isMissing;
        ///    for (i=0, isMissing = false; !isMissing; ++i) {
        ///      try {
        ///        Object elem = l.get(i);
        ///        // do something with elem
        ///      } catch (JMFIllegalArgumentException ex) {
        ///        if (l.get(i)==JMFList.MISSING) {
        ///          isMissing = true;
        ///        } else {
        ///          throw ex;
        ///        }
        ///      }
        ///    }
        /// </pre>
        /// 
        public static readonly object MISSING;

        /// <summary>
        /// MISSING is a unique object, so callers must test for it with reference equality.
        /// </summary>
        static JMFList_Fields() {
            MISSING = new object();
        }
    }

    /// 
    /// Represents types that can appear as the value of a JMFList. This is
    /// cast to the correct type (JMFRepeated or JMFTuple) by the object-level
    /// get and set methods.
    /// 
    public enum JMFListType {
        /// <summary> A JMFRepeated type </summary>
        JMF_REPEATED_HINT,
        /// <summary> A JMFTuple type </summary>
        JMF_TUPLE_HINT
    } 
}
