using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
  /// <summary>
  /// A compiled message schema. It numbers fields, variants and boxed members into one accessor
  /// space, holds the serial form, and derives the schema id from it.
  /// </summary>
  public class JSchema : JMFSchema, IBM.XMS.Util.HashedArray.Element
  {
    public const  int    VERSION           = 1;
    private const int    COMP_MAP_BUCKETS  = 23;

    private static Encoding utf8Encoding_  = new UTF8Encoding(false, true);

    private int          version;
    private byte[]       serialForm;

    private string       name;

    private long         schemaID;
    private object       schemaLongID;

    private JSType       jsTypeTree;

    private JSField[]    fields;
    private JSVariant[]  variants;
    private int[][]      boxed;

    private object[]
                           interpCache;
    private HashedArray    compMaps;
    private int[][]        boxTupleMap;


    /**
     * isDMF is whether this is an SFS or DMF JSchema.
     */
    private bool           isDMF;


    public JSchema(JSType root, bool isDMF)
    {
  this.isDMF = isDMF;
        InitBlock();

        jsTypeTree = root;

        Initialize(new Hashtable());
    }


    /// <summary>
    /// InitBlock runs again after the chained constructor; it only resets version to VERSION, which
    /// overwrites the version read from the frame.
    /// </summary>
    public JSchema(byte[] frame, bool isDMF) : this(frame, 0, frame.Length,
           isDMF)
    {
       InitBlock();
    }

    public JSchema(byte[] frame, int offset, int length, bool isDMF)
    {
  this.isDMF = isDMF;
        InitBlock();
        serialForm = new byte[length];
                       Array.Copy(frame, offset, serialForm, 0, length);

        // The frame layout is a 2-byte name length, the UTF-8 name, a count holding the version,
        // the type tree, then zero or more length-prefixed compatibility maps up to offset+length.
        int nameLen = ArrayUtil.ReadShort(frame, offset);

        try
        {
            // ensure name is UTF-8
            utf8Encoding_.GetString(frame, offset + 2, nameLen);
        }
        catch (Exception ex)
        {
            // FFDC Inserted
            IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSchema.Initialize", "XMS_JMF_3", this);
            throw new ArgumentException("UTF Data Format Exception", ex);
        }


        // context holds {read position, end}; the readers below move context[0] forward.
        int[] context = new int[2];
        context[0] = offset + 2 + nameLen;
        context[1] = offset + length;

        version = JSType.GetCount(frame, context, isDMF);

        jsTypeTree = JSType.CreateJSType(frame, context, isDMF);

        while (context[0] < context[1])
                       {
            int       mapLen               = JSType.GetCount(frame, context,
                                                         isDMF);
            CompatibilityMap  compMap
                          = new CompatibilityMap(frame, context[0],
                                                 mapLen, isDMF);
                        // The map constructor reads from context[0] without moving it, so the
                        // position is moved past the map here.
                        context[0] += mapLen;
            if (compMaps == null)
            {
                compMaps = new HashedArray(COMP_MAP_BUCKETS, 2);
            }
            compMaps.Set(compMap);
        }
        Initialize(new Hashtable());
    }


    internal JSchema(JSType root, IDictionary context, bool isDMF)
    {
        this.isDMF = isDMF;
        InitBlock();

        jsTypeTree = root;
        Initialize(context);
    }



    /**
     * Get the JMFFieldDef associated with a particular accessor
     */
    public virtual JMFFieldDef GetFieldDef(int accessor)
    {
            // The accessor space is laid out in this order: fields, then variants, then boxed
            // members. For example, with 3 fields, 2 variants and 4 boxed entries, accessor 6 is
            // boxed[1].
            if (accessor < 0)
                    return (null);

            if (accessor < fields.Length)
                    return (fields[accessor]);

            accessor -= fields.Length;
            if (accessor < variants.Length)
                    return (variants[accessor]);

            accessor -= variants.Length;
            if (accessor >= boxed.Length)
                    return (null);
            // A boxed entry is resolved through the field's own box schema (of a boxed variant or
            // of a list-element tuple), using the inner accessor.
            JSField fld = fields[boxed[accessor][0]];
            JMFSchema box = (fld is JSVariant) ? ((JSVariant) fld).Boxed : ((JSTuple) fld).Boxed;
            return box.GetFieldDef(boxed[accessor][1]);
    }



    /**
     * Get byte array which serializes schema
     */
    public virtual byte[] ToByteArray()
    {
        return (serialForm);
    }



    public virtual void SetInterpreterCache(int version, object toCache)
    {
        if (interpCache == null)
        {
            // Indexed by version-1, so valid versions run from 1 to JMFEncodingVersion.
            interpCache = new object[JMFRegistryFactory.JMFEncodingVersion];
        }
        interpCache[version - 1] = toCache;
    }



    public virtual object GetInterpreterCache(int version)
    {
        if (interpCache == null)
        {
            return (null);
        }
        // A version of zero or less still reaches version-1 and throws.
        if (version > interpCache.Length)
        {
            return (null);
        }
        return (interpCache[version - 1]);
    }



    /**
     * Return the schema hash value (now only contains part
     * the of the 64 bits)
     */
    public override int GetHashCode()
    {
        // Keeps only the low 32 bits of the 64-bit id. Equals compares the full serial form, so
        // equal schemas always hash the same.
        return (int)schemaID;
    }



    /**
     * Test to see if two schemata are the same
     */
    public override bool Equals(object o)
    {
        if (o == (object) this)
            return true;

        if (!(o is JSchema))
            return false;

        JSchema another = (JSchema) o;
        if (another.serialForm.Length != serialForm.Length)
            return false;

        for (int i = 0; i < serialForm.Length; i++)
        {
            if (another.serialForm[i] != serialForm[i])
            {
                return false;
            }
        }
        return true;
    }



    internal virtual CompatibilityMap GetCompatibility(JSchema access)
    {
        CompatibilityMap map = null;

        if (compMaps == null)
        {
            compMaps = new HashedArray(COMP_MAP_BUCKETS, 2);
        }
        else
        {
            // Maps are keyed by the accessing schema's ID. A miss builds the map once and stores
            // it for later calls.
            map = (CompatibilityMap) compMaps.Get(access.ID);
        }

        if (map == null)
        {
            map = new CompatibilityMap(access, this);
            compMaps.Set(map);
        }
        return (map);
    }



    /**
     * Return the member accessor of a field uniquely given its path name.
     * The path name is similar to an xpath path, definition below:
     *
     *      FieldPathName := PathSegment ( '/', FieldPathName )? // optional
     *      PathSegment := '[' Position ']'
     *                   | FieldName
     *                   | FieldName '[' Position ']'
     *                   | // null
     *      Position := [\-0-9]+
     *      FieldName := [a-zA-Z][-_\.a-zA-Z0-9]*
     *
     * - PathSegments refer to tuple components by name or array entries
     *   by subscript;
     * - If a PathSegment is a FieldName that refers to an array, a
     *   subscript may appear after it; the default subscript is 0.
     * - If a PathSegment is a subscript, it refers to the subscript'th
     *   entry in the array above it in the path.  (That array is a field
     *   of a tuple or an entry in another array, or is a message
     *   variant.  If the prior step in the path is a subscript, it is
     *   treated as if it were a [0] subscript.)
     * - A variant's name is its discriminant.
     * - Each path name must designate exactly one element of the
     *   message; an element can be designated by more than one path
     *   name (e.g., by both <tt>foo/bar</tt> and 0/bar).  A path name
     *   alone does not indicate whether the reference is to read or
     *   write message values.  Because modifications of repeated fields
     *   (by assignment or by insertion and removal of entries) can
     *   change which entries are at and above a given subscript, a path
     *   name may not be usable once such a modification has been made.
     * - Generally, if the path name designates a part that is NOT
     *   present, the representation of the sub-path designated is an
     *   empty array for repeated data, a variant whose discriminant is
     *   not assigned, or an empty string.
     *
     * Note that boxed values do not have accessors, since they are not
     * elements of messages.
     *
     * @param name a string that represents the path followed to
     *                 get to the field.
     *
     * @return the integer value that gives access to the member,
     *         or -1 if there is no member whose path name is the
     *         specified name
     */
    public virtual int GetAccessor(String name)
    {
       // A null name walks no tokens, so it resolves the root.
       if (name == null)
          name = "";

       // Empty segments are dropped, so "a//b", "/a/b" and "a/b" resolve the same.
       String[] _tokens = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
       IEnumerator _tokenIter = _tokens.GetEnumerator();
       JMFType _curJMFType = GetEffectiveType(jsTypeTree);

       while (_curJMFType != null && _tokenIter.MoveNext())
        {
            String token = (String)_tokenIter.Current;
            _curJMFType = FindChild(GetEffectiveType(_curJMFType), token);
        }
      // A boxed variant has no accessor of its own; the accessor of its box's root is returned
      // instead.
      if(_curJMFType is JSVariant)
        {
            JSVariant _var = (JSVariant) _curJMFType;
            if(_var.Boxed != null)
                return _var.Boxed.GetAccessor("");
        }
      if (_curJMFType is JSField)
      {
        return ((JSField)_curJMFType).Accessor;
      }
      return -1;
    }



    /**
     * Strip off any repetition levels from a type;
     * @param start the type to begin stripping.
     * @return the first non-repeated type if any,
     *         or null if start is a repeated type whose
     *         dimensions are all repeated.
     */
    private JMFType GetEffectiveType(JMFType start)
    {
      // The loop condition uses the updated start, so every nested repetition level is peeled off.
      for(JSRepeated _rep = start as JSRepeated; _rep != null;
          _rep = start as JSRepeated)
        {
            start = _rep.ItemType;
        }
        return start;
    }



    /**
     * Find the immediate descendant of the start node whose position
     * within its repeated parent or containing variant is the position
     * named by the segment, or whose feature name matches the
     * name in the segment.
     *
     * @param start the root node to begin the search from.
     * @param segment a non-empty string representing the feature name of
     *                the field to find, or a bracketed string representing
     *                the position of the field, whichever is available.
     */
    private JMFType FindChild(JMFType start, String segment)
    {
        if (start is JSPrimitive
            || start is JSDynamic
            || start is JSEnum)
        {
            return null;
        }
        // Assumes a bracketed segment ends in ']'. Int32.Parse throws on a non-numeric position
        // rather than returning -1.
        if (segment[0] == '[')
        {
            String _posstr = segment.Substring(1, segment.Length - 2);
            int _pos = Int32.Parse(_posstr);
            return FindChildByIndex(start, _pos);
        }
        if (start is JSVariant)
        {
            return FindVariantChildByName((JSVariant) start, segment);
        }
        // Anything reaching here that is not a tuple fails the cast.
        return FindTupleChildByName((JSTuple) start, segment);
    }



    /**
     * Return a descendant whose <tt>SiblingPosition</tt> overloading
     * positions field-variant-array nodes.
     * @param start the node to locate child nodes under.
     * @param index the index of the child node per the overloaded sibling
     *    position convention.  This is always 0 for array entries.
     */
    private JMFType FindChildByIndex(JMFType start, int index)
    {
            if (index < 0)
                    return null;
        JSVariant _var = start as JSVariant;
        if (_var != null)
        {
            int _caseCount = _var.CaseCount;
            if (index >= _caseCount)
                    return null;
            return GetEffectiveType(_var.GetCase(index));
        }
        JSTuple _tup = (JSTuple) start;
        int _fieldCount = _tup.FieldCount;
        if (index >= _fieldCount)
                return null;
        return GetEffectiveType(_tup.GetField(index));
    }



    private JMFType FindVariantChildByName(JSVariant var, String name)
    {
        for (int i = 0; i < var.CaseCount; i++)
        {
            JMFType node = GetEffectiveType(var.GetCase(i));
            String featureName = node.FeatureName;
            if (featureName != null && featureName.Equals(name))
            {
                return node;
            }
        }
        return null;
    }



    private JMFType FindTupleChildByName(JSTuple tup, String name)
    {
        for (int i = 0; i < tup.FieldCount; i++)
        {
            JMFType node = GetEffectiveType(tup.GetField(i));
            String featureName = node.FeatureName;
            if (featureName != null && featureName.Equals(name))
            {
                return node;
            }
        }
        return null;
    }



    /**
     * @param accessor an accessor for a repeated variant
     * @param name the name of a case of the variant
     * @return the 0-based position of the case with the
     *    specified name
     */
    public virtual int GetCaseIndex(int accessor, String name)
    {
        JMFFieldDef def = GetFieldDef(accessor);
        if (!(def is JSVariant))
        {
            return -1;
        }
        JMFType node = FindVariantChildByName((JSVariant) def, name);
        if (node != null)
        {
            return GetEffectiveSiblingPosition(node);
        }
        return -1;
    }



    public virtual String GetPathName(int accessor)
    {
        JMFFieldDef def = GetFieldDef(accessor);
        if (def == null)
        {
            return null;
        }
        if (def is JSVariant && ((JSVariant) def).Boxed != null)
        {
            return null;
        }
        return GetPathName((JMFType) def);
    }



    /**
     * Calculate the name that a node should have based on its
     * place in a schema.
     *
     * @param type the node whose path we're determining.  If
     *    this is a variant case or the component of a repeated
     *    tuple, this is replaced by its parent node.
     */
    public virtual String GetPathName(JMFType type)
    {
        // A boxed variant is named by the node that boxes it, so its path matches the user-visible
        // field.
        JSVariant _bxVar = type as JSVariant;
        if (_bxVar != null)
        {
            JMFType boxingNode = _bxVar.BoxedBy;
            if (boxingNode != null)
            {
                type = boxingNode;
            }
        }
        JMFType parent = type.Parent;
        while (parent is JSRepeated)
        {
            parent = parent.Parent;
        }
        if (parent == null)
        {
            return "";
        }
        String parentPath = GetPathName(parent);
        if (type is JSRepeated)
        {
            return parentPath;
        }
        String typeName = type.FeatureName;
        if (typeName == null)
        {
            // An unnamed node is named by its position, for example "[2]", counted from above any
            // repetition levels.
            typeName = "[" + GetEffectiveSiblingPosition(type) + "]";
        }
        if (parentPath.Length > 0)
        {
            return parentPath + "/" + typeName;
        }
        return typeName;
    }



    /**
     * Given a node in a schema, determine the position
     * that node would be given if the schema were
     * running-length encoded.
     */
    private int GetEffectiveSiblingPosition(JMFType child)
    {
        // Climbs through repeated wrappers so the position is the one of the outermost repetition
        // in its real parent.
        for (JMFType parent = child.Parent; parent is JSRepeated;
            parent = child.Parent)
        {
            child = parent;
        }
        return child.SiblingPosition;
    }



    private void Initialize(IDictionary context)
    {
      // Registers this schema for its root in context; Number and Box look it up there so shared
      // or recursive types resolve to one schema.
      if(context.Contains(jsTypeTree))
            {
                context[jsTypeTree] = this;
            }
            else
            {
                context.Add(jsTypeTree, this);
            }

            ArrayList tmpFields = new ArrayList();
            ArrayList tmpVariants = new ArrayList();

            // Collects fields and variants in numbering order. Accessors assigned later depend on
            // this order.
            Number(jsTypeTree, context, false, 0, tmpFields, tmpVariants);

            fields = (JSField[]) tmpFields.ToArray(typeof(JSField));
            variants = (JSVariant[]) tmpVariants.ToArray(typeof(JSVariant));

            int boxCount = 0;
            int i;
      JSVariant _fld;
      JSTuple _tup;

            for (i = 0; i < fields.Length; i++)
            {
        _fld = fields[i] as JSVariant;
        if(_fld != null)
                {
          // The first pass only counts, so boxed can be sized exactly.
          boxCount += _fld.Box(context).AccessorCount;
                }
        else
                {
          _tup = fields[i] as JSTuple;
          if(_tup != null)
                    {
            boxCount += _tup.Box(context).AccessorCount;
                    }
                }
            }
            boxed = new int[boxCount][];
            int boxIndex = 0;
            boxTupleMap = new int[fields.Length][];
            for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
            {
               JSVariant fld = fields[fieldIndex] as JSVariant;
               if(fld != null)
               {
                  JSchema box = (JSchema) fld.Boxed;
                  for (i = 0; i < box.AccessorCount; i++)
                  {
                     boxed[boxIndex] = new int[] { fieldIndex, i };
                     boxIndex++;
                  }
               }
               else
               {
                  JSTuple tup = fields[fieldIndex] as JSTuple;
                  if(tup != null)
                  {
                     // Records the half-open range [start, end) of this tuple's entries in boxed.
                     // Tuples with no boxed members get no entry (null).
                     if(tup.Boxed.AccessorCount > 0)
                     {
                        boxTupleMap[fieldIndex] = new int[2];
                        boxTupleMap[fieldIndex][0] = boxIndex;
                        boxTupleMap[fieldIndex][1] = boxIndex
                           + tup.Boxed.AccessorCount;
                     }
                     for (i = 0; i < tup.Boxed.AccessorCount; i++)
                     {
                        boxed[boxIndex] = new int[] { fieldIndex, i };
                        boxIndex++;
                     }
                  }
               }
            }

            // Must follow filling boxed, because the box accessors start after fields and
            // variants.
            SetAccessors(0, this);

            jsTypeTree.SetMultiChoiceCount();

            // We need to do this at the end because FlagConstants
            // might need the MultiChoiceCount.
      if(isDMF)
      {
        ComputeDMFSchemaID();
      }
      else
      {
        ComputeJMFSchemaID();
      }
    }



    private void Number(JSType node,
                        IDictionary context,
                        bool boxVariant,
                        int arrayCount,
                        ArrayList tmpFields,
                        ArrayList tmpVariants)
    {
      // A field under arrayCount levels of repetition gets a list coder of depth arrayCount-1.
      if(node is JSField && arrayCount > 0)
        {
            ((JSField) node).SetCoder(new JSListCoder(arrayCount-1, (JSField) node));
        }
        if (node is JSPrimitive || node is JSEnum)
        {
            InsertField(tmpFields, (JSField) node);
        }
        else if (node is JSDynamic)
        {
      InsertField(tmpFields, (JSField) node);
      ((JSDynamic) node).GetExpectedSchema(context, isDMF);
        }
        else if (node is JSVariant)
        {
            // A variant inside a repetition becomes a single boxed field. Otherwise it is numbered
            // as a variant and its cases are walked.
            if (boxVariant)
            {
        InsertField(tmpFields, (JSField) node);
            }
            else
            {
                JSVariant var = (JSVariant) node;
                var.SetIndex(tmpVariants.Count);
                tmpVariants.Add(var);
                int c = var.CaseCount;
                for (int i = 0; i < c; i++)
                {
                    Number(var.GetCase(i), context, false, arrayCount, tmpFields, tmpVariants);
                }
            }
        }
        else if (node is JSRepeated)
        {
            JSRepeated rep = (JSRepeated) node;
            // for DMF we want to be able to share a list, we'll set up the coder so that the
            // pointer goes at the top of the list
            if(isDMF && (rep.ItemType is JSTuple))
            {
        ((JSField) rep.ItemType).SetCoder(new JSListCoder(arrayCount, (JSField) rep.ItemType));
        InsertField(tmpFields, (JSField) rep.ItemType);
            }
            else
            {
                Number((JSType) rep.ItemType, context, true, arrayCount + 1, tmpFields, tmpVariants);
            }
        }
        else
        {
            JSTuple tup = (JSTuple) node;
            for (int i = 0; i < tup.FieldCount; i++)
            {
                Number((JSType) tup.GetField(i), context, boxVariant, arrayCount, tmpFields, tmpVariants);
            }
        }
    }



    private void InsertField(ArrayList Fields, JSField Field)
    {
      // In JMF, fields are kept sorted by Priority and inserted after any of equal priority, so
      // ties keep walk order. DMF keeps pure walk order.
      if(!isDMF)
      {
        int priority = Field.Priority;
        for (int i = 0; i < Fields.Count; i++)
        {
            if (((JSField) Fields[i]).Priority > priority)
            {
                Fields.Insert(i, Field);
                return;
            }
        }
      }
      Fields.Add(Field);
    }



    private void SetAccessors(int bias, JMFSchema schema)
    {
       // Box accessors for each boxed variant follow all fields and variants, one block per box in
       // field order.
       int nextBias = bias + fields.Length + variants.Length;

         for (int i = 0; i < fields.Length; i++)
            {
                JSField field = fields[i];
                JSVariant fld = field as JSVariant;
		if (fld != null)
                {
                        JSchema box = (JSchema) fld.Boxed;
                        box.SetAccessors(nextBias, schema);
                        JSVariant v = (JSVariant) box.JMFType;
                        // The box's root variant gets an accessor in both the box schema and this
                        // schema.
                        fld.SetAccessor(v.GetAccessor(box), box);
                        fld.SetAccessor(v.GetAccessor(schema), schema);
                        ((JSVariant) field).SetBoxAccessor(i + bias, schema);
                        nextBias += box.AccessorCount;
                }
	        else if (field is JSTuple)
	        {
		        JSTuple tup = (JSTuple) field;
                        tup.SetAccessor(i + bias, schema);
	        }
                else
                {
                    field.SetAccessor(i + bias, schema);
                }
            }

            for (int i = 0; i < variants.Length; i++)
            {
                variants[i].SetAccessor(i + bias + fields.Length, schema);
            }
    }


    private void InitBlock()
    {
        version       = VERSION;
    }



    /**
     * Check to see is this JSchema is a DMF schema.
     *
     * @return whether this is a DMF schema
     */
     public bool IsDMF
     {
        get
        {
          return isDMF;
        }
     }



    /**
     * Return the number of members
     */
    public virtual int AccessorCount
    {
      get
      {
            return fields.Length + variants.Length + boxed.Length;
      }
    }



    internal virtual JSField[] Fields
    {
        get
        {
                return fields;
        }
    }



    internal virtual JSVariant[] Variants
    {
        get
        {
                return variants;
        }
    }



    public virtual int[][] Boxed
    {
        get
        {
                return boxed;
        }
    }
    
    public virtual int[][] BoxTupleMap
    {
        get
        {
                return boxTupleMap;
        }
    }
    
    public virtual JMFType JMFType
    {
        get
        {
            return jsTypeTree;
        }
    }



    public virtual long ID
    {
      get
      {
        return schemaID;
      }
    }



    /// <summary>
    /// The serial form is built only when it was not read from a frame, so a decoded schema hashes
    /// its received bytes unchanged.
    /// </summary>
    private void ComputeJMFSchemaID()
    {
        /*
            Compute the name serial form if necessary
        */
        if (serialForm == null)
        {
            name = jsTypeTree.FeatureName;
            if (name == null)
            {
                name = "";
            }
            try
            {
                int nameBytesLen = utf8Encoding_.GetByteCount(name);
                // The layout is 2 bytes of name length, the name, 2 bytes of version count, then
                // the encoded type. For example, name "ab" with a 10-byte type gives 16 bytes.
                serialForm =
                               new byte[2 + nameBytesLen +
                                               2 + jsTypeTree.EncodedTypeLength()];
                ArrayUtil.WriteShort(serialForm, 0,
                                 (short) nameBytesLen);
                utf8Encoding_.GetBytes(name, 0, name.Length,
                                        serialForm, 2);

                int[] context = new int[2];
                context[0] = 2 + nameBytesLen;
                context[1] = serialForm.Length;
                JSType.SetCount(serialForm, context, version);
                jsTypeTree.EncodeType(serialForm, context);
            }
            catch (Exception ex)
            {
                // FFDC Inserted
                IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSchema.JSchema", "XMS_JMF_4", this);
                throw new ArgumentException(null, ex);
            }
        }
       /**
        * Compute schema ID
        * Note: Current implementations does not take the tag order
        * into consideration.  We will use
        * different ID calculation from tag order-based implementation.
        */
        schemaID = DataHash.Hash(serialForm);
        schemaLongID = schemaID;
    }



    private void ComputeDMFSchemaID()
    {
        /*
             * Compute the name serial form if necessary
             */
        if (serialForm == null)
        {
            name = jsTypeTree.FeatureName;
            if (name == null)
            {
                  name = "";
            }
            try
            {
                  int[] context;

                  int lengthOfSerialForm;
                  // A root variant is stored as a version byte and the case count as SetDMFCount
                  // writes it, followed by each case; no name length is written for DMF.
                  if(jsTypeTree is JSVariant)
                  {
                        JSVariant variant = (JSVariant) jsTypeTree;
                        int numOfCases = variant.CaseCount;
                        lengthOfSerialForm = 1 + JSTuple.DMFCountLength(numOfCases);
                        for (int i = 0;
                             i < numOfCases;
                             i++)
                        {
                              JSType type1 =   variant.GetCase(i);
                              lengthOfSerialForm = lengthOfSerialForm + type1.EncodedDMFTypeLength();
                        }
                  }
                  else
                  {
                        lengthOfSerialForm = jsTypeTree.EncodedDMFTypeLength();
                  }

                  int nameBytesLen = utf8Encoding_.GetByteCount(name);
                  serialForm = new byte[nameBytesLen + lengthOfSerialForm];

                  utf8Encoding_.GetBytes(name, 0, name.Length, serialForm, 0);
                  context = new int[] {nameBytesLen,
                                     serialForm.Length};
                  if(jsTypeTree is JSVariant)
                  {
                        JSType.SetByte(serialForm, context, (byte) version);
                        JSVariant variant = (JSVariant) jsTypeTree;
                        int numOfCases = variant.CaseCount;

                        JSType.SetDMFCount(serialForm, context, numOfCases);

                        for (int i = 0;
                           i < numOfCases;
                           i++)
                        {
                              JSType type1 =   variant.GetCase(i);
                              type1.EncodeDMFType(serialForm, context);
                        }
                  }
                  else
                  {
                        jsTypeTree.EncodeDMFType(serialForm, context);
                  }

            }
            catch (Exception ex)
            {
                // FFDC Inserted
                IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSchema.JSchema", "XMS_JMF_4", this);
                throw new ArgumentException(null, ex);
            }

        }

       /**
        * Compute schema ID
        * Note: Current implementations does not take the tag order
        * into consideration.  We will use
        * different ID calculation from tag order-based implementation.
        */
        schemaID = DataHash.Hash(serialForm);
        schemaLongID = schemaID;
    }

    /**
     * Get the schema ID as an object.
     *
     * @return an Object representing the schemaID associated with
     * this schema.
     */
    public virtual object LongID
    {
      get
      {
        return schemaLongID;
      }
    }



    public virtual long Index
    {
        get
        {
            return schemaID;
        }
    }



    /**
     * This field is not included in the ID.  It is optional.
     */
    public virtual String Name
    {
        get
        {
            return name;
        }
    }
  }
}
