using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// A class representing a message instance
    /// </summary>
    internal sealed class JSMessageImpl : JSMessageData, JMFMessage
    {
    private JSchema schema;
    private JSField[] fields;
    private JSVariant[] variants;
    private int firstBoxed;
    private int accessorLimit;
    private JSBoxManager boxManager;
    private int messageOffset;
    private int tableOffset;
    private int dataOffset;
    private bool reallocated;
    private int length;
    private JMFSchema[] schemata;
    private MessageMap map;
    private int[] oTable;
    private int[] choiceCache;
    private int[][] boxTupleMap;
    private bool isBox;

    /// <summary>
    /// Creates a new schemaless message that can be populated.
    /// </summary>
    /// <remarks>A schemaless message is rarely required; you
    /// almost always need a schema-based message.</remarks>
    ///
    public JSMessageImpl(JSchema schema)
    {
      this.schema = schema;

      fields = schema.Fields;
      cacheSize = fields.Length;
      cache = new Object[cacheSize];

      variants = schema.Variants;

      // Accessors are laid out as fields [0, cacheSize), then one per variant up to firstBoxed,
      // then one per boxed entry up to accessorLimit. GetValue and SetValue dispatch on these
      // ranges.
      firstBoxed = cacheSize + variants.Length;

      int[][] boxed = schema.Boxed;
      if (boxed.Length > 0)
        boxManager = new JSBoxManager(this, boxed);

      boxTupleMap = schema.BoxTupleMap;

      accessorLimit = firstBoxed + boxed.Length;

      // A message built without contents has nothing encoded, so it starts as its own master and
      // marked as changed.
      master = this;
      changes = atypicalChanges = true;
    }

    /// <summary>
    /// Creates a new instance of <code>JSMessageImpl</code>.
    /// </summary>
    /// <remarks>We assume that parameter checking has taken place
    /// so that no checks are necessary here.</remarks>
    ///
    public JSMessageImpl(
      JSchema schema,
      byte[] contents,
      int offset,
      int length,
      bool readSchemata)
      : this(schema, contents, offset, length, readSchemata, false)
    {
    }

    /// <summary>
    /// Creates a new instance of <code>JSMessageImpl</code>.
    /// </summary>
    /// <remarks>We assume that parameter checking has taken place
    /// so that no checks are necessary here.</remarks>
    ///
    public JSMessageImpl(
      JSchema schema,
      byte[] contents,
      int offset,
      int length,
      bool readSchemata,
      bool isBox)
      : this(schema)
    {
      this.contents = contents;
      this.messageOffset = offset;
      this.length = length;
      this.IsBox = isBox;
      try
      {
        if (readSchemata)
        {
          // The framed layout is a 2-byte schema count, then 8 bytes per schema ID, then the
          // choice info, then the offset table of 4-byte ints, then the data. The bounds check
          // below covers only the schema ID block.
          int schemataToRead = ArrayUtil.ReadShort(contents, offset);

          if (schemataToRead < 0 ||
            offset + 2 + (schemataToRead * 8) > contents.Length)
            throw new JMFMessageCorruptionException(
              "Bad schemata length: " + schemataToRead +
              "at offset " + offset);

          offset += 2;

          // Slot 0 always holds this message's own schema. Only the extra schemata are stored in
          // the buffer, which is why the count written by ToByteArray is schemata.Length - 1.
          schemata = new JMFSchema[schemataToRead + 1];
          schemata[0] = schema;
          for (int i = 0; i < schemataToRead; i++)
          {
            long schemaID = ArrayUtil.ReadLong(contents, offset);
            offset += 8;
            schemata[i + 1] = JMFRegistryFactory.Instance.Retrieve(schemaID);
          }

        }
        int csLength;
        BigInteger multiChoice;
        // The non-DMF form stores the choice value as a length-prefixed byte array. The DMF form
        // stores it as a fixed 8-byte long, and the length calculations rely on the same split.
        if (!schema.IsDMF)
        {
          csLength = ArrayUtil.ReadShort(contents, offset);
          offset += 2;
          byte[] bytes = ArrayUtil.ReadBytes(contents, offset, csLength);
          offset += csLength;

          multiChoice = new BigInteger(bytes);
        }
        else
        {
          long lcs  = ArrayUtil.ReadLong(contents, offset);
          offset += 8;

          multiChoice = BigInteger.ValueOf(lcs);
        }
        map = JSchemaInterpreterImpl.GetMessageMap(schema, multiChoice, isBox);

        tableOffset = offset;
        oTable = new int[map.offsetsNeeded];
        for (int i = 0; i < oTable.Length; i++)
        {
          oTable[i] = ArrayUtil.ReadInt(contents, offset);
          offset += 4;
        }
        dataOffset = offset;
      }
      catch (IndexOutOfRangeException e)
      {
        FFDCFilter.ProcessException(e, GetType().FullName 
          + ".JSMessageImpl", "XMS_JMF_9", this);
        throw new JMFMessageCorruptionException("Attempt" +
          " to read beyond end of data buffer", e);
      }

      // The constructor chained above set both flags to true. A freshly decoded message reflects
      // its buffer exactly, so they are cleared.
      atypicalChanges = changes = false;
    }

    #region Copy ctor

    private JSMessageImpl(JSMessageImpl original)
    {
      this.schema = original.schema;
      this.fields = original.fields;
      this.variants = original.variants;
      this.firstBoxed = original.firstBoxed;
      this.boxTupleMap = original.boxTupleMap;
      this.accessorLimit = original.accessorLimit;

      if (original.boxManager != null)
        boxManager = new JSBoxManager(this, schema.Boxed);

      this.schemata = original.schemata; // Could always be recalculated
      this.messageOffset = original.messageOffset;
      this.tableOffset = original.tableOffset;
      this.dataOffset = original.dataOffset;
      this.reallocated = original.reallocated;
      this.length = original.length;
      this.isBox = original.isBox;

      this.map = original.map;
      if (original.oTable != null)
      {
        // The offset and choice tables are copied because reallocation and case changes alter them
        // in place. The map and schemata are shared between the copies.
        oTable = new int[original.oTable.Length];
        Array.Copy(original.oTable, 0, oTable, 0, oTable.Length);
      }
      if (original.choiceCache != null)
      {
        choiceCache = new int[original.choiceCache.Length];
        Array.Copy(original.choiceCache, 0,
          choiceCache, 0, choiceCache.Length);
      }

      this.atypicalChanges = original.atypicalChanges;
      this.changes = original.changes;

      if (boxManager != null)
        boxManager.Reset();
    }

    #endregion
    #region Basic operations on indexes
    override protected int GetAbsoluteOffsetInternal(int index)
    {
      MessageMap.Remap fieldLoc = map.fields[index];
      if (fieldLoc == null)
        throw new JMFUninitializedAccessException(
          schema.GetPathName(fields[index]) + " Schema: " + schema.Name);
      int offsetIndex = fieldLoc.offsetIndex;
      if (offsetIndex < 0)
      {
        // If there are no lengths, we must be at the first field
        offsetIndex = 0;
      }
      else
      {
        // oTable holds the end of each varying field relative to dataOffset. A field's position is
        // the end of the varying field before it, plus the fixed-size bytes between them.
        offsetIndex = oTable[offsetIndex];
      }
      // For example, with dataOffset 40, an oTable entry of 12 and fixedIncr 4, the field starts
      // at 56.
      return dataOffset + offsetIndex + fieldLoc.fixedIncr;
    }

    override protected JSField GetFieldDefInternal(int accessor, bool mustBePresent)
    {
      if (mustBePresent)
        if (map == null || map.fields[accessor] == null)
          return null;
      return fields[accessor];
    }

    override protected bool AssembledForFieldInternal(int index)
    {
      if (contents != null)
      {
        if (map.fields[index] != null)
          return true;
        // A field absent from the current map means a different case is being selected. The
        // message must become unassembled before the choices can change.
        Unassemble();
      }
      else
      {
        if (choiceCache == null)
          MakeChoiceCache();
        // A choice cache is built before the map is dropped, so the choices already made survive.
        // Otherwise they would be lost, since no field records them.
        map = null;  // We know we're setting something here, so the map
        // is invalid
      }
      // Selecting a field forces the cases that lead to it. If any choice changed, cached values
      // from the other branches become invalid.
      if (SetDominatingCases(fields[index]))
        UnsetCachesByCases();

      // WE do _not_ change choiceCache if accessed.
      // We _can_ change it if changed. Why? Because we can clean it up
      // later if necessary.
      // Why can't we clean it on accesses?
      // Because, otherwise, assembly is not discovered.
      // In boxing, assembly is not discovered because the constructors are
      // "normal" (Mode != initialConstruction): attributes are still set to
      // null if appopriate,
      // but assembly is not discovered.
      // In JMFUNMarshaller, the order of construction/assembly is unpredictable.
      // The choice caching system acts by side effect: see SetCaseChain.

      return false;
    }

    private void UnsetCachesByCases()
    {
      // A cache shared with a copy must be copied before entries are cleared, or the other message
      // would lose its values.
      if (sharedCache)
        CopyCache();
      // Although all other caches may depend on choice variables,
      // cache entries never do.

      int limit = choiceCache.Length;
      for (int i = 0; i < limit; i++)
      {
        if (choiceCache[i] != -1 && !ConsistentChoice(i))
          choiceCache[i] = -1;
      }
      limit = cache.Length;
      for (int i = 0; i < limit; i++)
      {
        if (cache[i] != null && !ConsistentCache(i))
        {
          cache[i] = null;
          // if the field is a variant and the cache is null, then the corresponding
          // box entry must be nulled.
          if ( fields[i] is JSVariant)
          {
            // A variant's cleared cache entry leaves its boxed view stale, so the box manager
            // drops it too.
            boxManager.CleanupBoxedCache(i);
          }
        }
      }

    }

    // Determine whether a future case value exists for a specified choice.
    // If so, we should actively clear the choice;
    // otherwise, the correct absence of a value might not be discovered.
    internal bool ConsistentChoice(int varIndex)
    {
      // Find the most specific case at the next higher level of the tree;
      // this will represent our common ancestor.  We are then sure that
      // any other choice point that has that case can encompass this choice
      // point.  Our job is to perpetuate the "no case" marker until that
      // alternative case has been selected.
      JSType c = FindDominatingCase(variants[varIndex]);
      JSVariant dominated = c == null ? null : (JSVariant)c.Parent;

      if (dominated == null)
        return true;
      else
      {
        int aci = dominated.Index;
        if (choiceCache[aci] != c.SiblingPosition)
          return false;
        else
        {
          // We're still OK, but our ancestors may not be...
          if (!ConsistentChoice(aci))
          {
            // An ancestor whose own choice is inconsistent is reset to -1 as well, so the clearing
            // spreads up to the root.
            choiceCache[aci] = -1;  // Ripple up the tree
            return false;
          }
        }
      }
      return true;
    }

    private JSType FindDominatingCase(JSType field)
    {
      // This walks up through non-variant parents until the parent is a variant. The node reached
      // is the case under that variant. Reaching the schema root means no case dominates, and null
      // is returned.
      for (
        JSType up = (JSType)field.Parent;
        up != null && !(up is JSVariant);
        up = (JSType)field.Parent)
      {
        // In DMF schemas the root is a variant itself, so the walk stops at the root instead of
        // treating it as a case.
        if (schema.IsDMF && field == schema.JMFType)
          break;

        field = up;
      }
      if (!(field is JSVariant) && field == schema.JMFType)
        field = null;

      return field;
    }

    // Determine if the current case value makes it possible to know
    // the value of a specified field.
    private bool ConsistentCache(int accessor)
    {
      // Implemented in a way very similar to ConsistentChoice.
      JSType c = FindDominatingCase(fields[accessor]);
      JSVariant dominated = c == null ? null : (JSVariant)c.Parent;

      // A cache entry is kept only while the case above it is still the selected one, or when no
      // case dominates it.
      return dominated == null ||
        choiceCache[dominated.Index] == c.SiblingPosition;

    }

    override protected bool IsFieldVaryingInternal(int index)
    {
      return (map.fields[index]).varying;
    }

    #endregion
    #region IDMF methods

    /// <summary>
    /// Returns the schema with which this native part is to be registered and/or
    /// will use to encode itself.
    /// </summary>
    public JMFSchema JMFSchema
    {
      get
      {
        return schema;
      }
    }

    /// <summary>
    /// Returns 0 for model 0; that's the only model we implement.
    /// </summary>
    public int ModelID
    {
      get
      {
        return 0;
      }
    }

    /// <summary>
    /// Returns the schema for encoding; for the non-DMF model, this is the schema that was
    /// used in construction ("default" encoding). For the DMF model, this is the most
    /// compatible schema in terms of field membership.
    /// </summary>
    public JMFSchema EncodingSchema
    {
      get
      {
        return schema;
      }
    }

    /// <summary>
    /// Gets the encoding version that was used to encode this object.
    /// </summary>
    public short JMFEncodingVersion
    {
      get
      {
        return (short)JMFRegistryFactory.JMFEncodingVersion;
      }
    }

    /// <summary>
    /// Supplies the number of bytes that this object occupied in its original external
    /// representation, or else supplies -1.
    /// </summary>
    public int OriginalFrame
    {
      get
      {
        if (contents == null || reallocated)
          return -1;
        return length;
      }
    }

    /// <summary>
    /// Returns a list of non-JMFNative schemata that are in use by this message
    /// (including possibly internally nested ones).  
    /// </summary>
    /// <remarks>Only the field names are compared; type conflicts and name conflicts must have
    /// already been resolved.</remarks>
    public JMFSchema[] Schemata
    {
      get
      {
        if (schemata == null)
        {
          // Gather access to various schemata needed for compression
          HashSet schemataCollector = new HashSet();
          // The collection also includes schemata of nested dynamic parts and variant contents.
          // Nested messages report their own schema only when reached through a dynamic field.
          GetSchemata(schemataCollector, false); //Mutates schemata
          schemata = new JMFSchema[1 + schemataCollector.Count];
          schemata[0] = schema;
          IEnumerator schemataIntern = schemataCollector.GetEnumerator();
          int j = 1;
          while (schemataIntern.MoveNext())
          {
            schemata[j] = (JMFSchema)schemataIntern.Current;
            j++;
          }
        }
        return schemata;
      }
    }

    private void GetSchemata(
      /* of JMFSchema */ISet accum,
      bool addThis)
    {
      if (addThis)
        accum.Add(schema);
      if (map != null)
      {
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            JSField field = fields[i];
            // Dynamic fields carry a message of another schema, so that schema is added. Variant
            // contents share this schema, so only their nested parts are searched.
            if (field is JSDynamic)
              GetSchemata(accum, true, GetInternal(i));
            else if (field is JSVariant)
              GetSchemata(accum, false, GetInternal(i));
          }
        }
      }
      else
      {
        for (int i = 0; i < fields.Length; i++)
        {
          if (cache[i] != null)
          {
            if (fields[i] is JSDynamic)
              GetSchemata(accum, true, cache[i]);
            else if (fields[i] is JSVariant)
              GetSchemata(accum, false, cache[i]);
          }
        }
      }
    }

    private void GetSchemata(
      /* of JMFSchema */ISet accum,
      bool addThis,
      object obj)
    {
      // Absent values add nothing. Lists are searched element by element, and anything that is
      // neither a list nor a message is treated as an encapsulation.
      if (obj == null)
        return;

      if (obj is JMFList)
      {
        IList list = (IList)obj;
        for (int i = 0; i < ((ICollection)obj).Count; i++)
          GetSchemata(accum, addThis, list[i]);
        return;
      }

      JSMessageImpl msg = obj as JSMessageImpl;
      if (msg != null)
      {
        // We do not need to compensate for reporting a dynamic subtree
        // which is not actually used, since we need to handle this at
        // transmission time anyway.
        msg.GetSchemata(accum, addThis);
        return;
      }
     
      JMFEncapsulation enc = (JMFEncapsulation)obj;
      enc.GetSchemata(accum);
    }

    /// <summary>
    /// Supplies notification that <see cref="Schemata"/> should be reported anew.
    /// </summary>
    public void InvalidateSchemaCache()
    {
      schemata = null;
    }

    #endregion
    #region JMF native part implementation

    /// <summary>
    /// Supplies the length in bytes that ToByteArray will require (using the JMF model).
    /// </summary>
    public override int EncodedLength
    {
      get
      {
        if (contents != null)
          return length;
        else
        {
          if (map == null)
            map = JSchemaInterpreterImpl.GetMessageMap(schema, choiceCache, isBox);

          // The length adds 4 bytes per offset-table entry, every present field's encoded value,
          // the choice bytes with their 2-byte length, and for the master the 2-byte schema count
          // plus 8 bytes per extra schema.
          int sz = map.offsetsNeeded * 4;
          for (int i = 0; i < fields.Length; i++)
          {
            if (map.fields[i] != null)
              sz =
                 GetLength(cache[i], fields[i]) + sz;
          }

          sz =
          EncodedMultiChoice.ToByteArray().Length + 2 + sz;

          if (master == this)
          {
            sz = sz + 2;
            if (schemata == null)
            {
              //Mutates schemata
              //Used just to calculate the length of the PT
              JMFSchema[] collected = Schemata;
            }
            sz = sz + 8 * (schemata.Length - 1);
          }

          return sz;
        }
      }
    }

    /// <summary>
    /// Supplies the length in bytes that ToDMFByteArray will require (using the DMF model).
    /// </summary>
    public override int DMFEncodedLength
    {
      get
      {
        if (contents != null)
          return length;
        else
        {
          if (map == null)
            map = JSchemaInterpreterImpl.GetMessageMap(schema, choiceCache, isBox);

          int sz = map.offsetsNeeded * 4;
          for (int i = 0; i < fields.Length; i++)
          {
            if (map.fields[i] != null)
            {
              object val;
              // A field mapped into a boxed tuple takes its value from the box manager rather than
              // from the cache.
              if (boxTupleMap[i] == null)
                val = cache[i];
              else
                val = boxManager.GetBoxedTupleLValue(boxTupleMap[i][0]);

              sz =
                 GetDMFLength(val, fields[i]) + sz;
            }
          }

          // In DMF the choice value is always a fixed 8-byte long, with no length prefix.
          sz = sz + 8; // For serialisation of the long

          if (master == this)
          {
            sz = sz + 2;
            if (schemata == null)
            {
              //Mutates schemata
              //Used just to calculate the length of the PT
              JMFSchema[] collected = Schemata;
            }
            sz = sz +
              8 * (schemata.Length - 1);
          }

          return sz;
        }
      }
    }

    /// <summary>
    /// The choice code written in the JMF model: a box writes its code plus one, as in the DMF
    /// model (MessageMap.MultiChoice), because decoding a box takes one off.
    /// </summary>
    private BigInteger EncodedMultiChoice
    {
      get
      {
        return isBox ? map.multiChoice.Add(BigInteger.One) : map.multiChoice;
      }
    }

    internal bool IsBox
    {
      get
      {
        return isBox;
      }
      set
      {
        isBox = value;
      }
    }

    #endregion
    #region Value encoding/decoding methods

    private int GetLength(object val, JSField fieldDef)
    {
      if (val == null)
        throw new JMFUninitializedAccessException(
          schema.GetPathName(fieldDef) + " Schema: " + schema.Name);
      else if (val == JSMessageData.nullIndicator)
        return fieldDef.GetEncodedValueLength(null, indirect, master);
      else
        return fieldDef.GetEncodedValueLength(val, indirect, master);
    }

    private int GetDMFLength(object val, JSField fieldDef)
    {
      if (val == null)
        throw new JMFUninitializedAccessException(
          schema.GetPathName(fieldDef) + " Schema: " + schema.Name);
      else if (val == JSMessageData.nullIndicator)
        return fieldDef.GetDMFEncodedValueLength(null, indirect, master);
      else
        return fieldDef.GetDMFEncodedValueLength(val, indirect, master);
    }

    /// <summary>
    /// Stores this string into the given byte array, encoded using the JMF model. Caller must check that model
    /// is 0 and that assembly cannot occur during store. Returns the length of the "body" of the
    /// string (the length of the length may be inferred and is not supplied to this call),
    /// or -1 if the message was already encoded in its internal format at a different offset in the array.
    /// </summary>
    public int ToByteArray(byte[] buffer, int offset, int length)
    {
      if (this.contents != null)
      {
        // An encoded message is copied as raw bytes. The target must hold its whole frame.
        if (length < this.length)
          throw new InvalidOperationException();
        Array.Copy(contents, messageOffset, buffer, offset, this.length);
      }
      else
      {
        // Message is in original transmittable form, enclosed in a schema-compatible frame

        int start = offset;
        // Only the master writes the schema list. Nested messages rely on the outermost frame for
        // it.
        if (master == this)
        {
          // Write schemata up front
          if (schemata == null)
          {
            //Mutates schemata
            JMFSchema[] collected = Schemata;
          }
          ArrayUtil.WriteShort(buffer, offset, (short)(schemata.Length - 1));
          offset += 2;
          for (int i = 1; i < schemata.Length; i++)
          {
            ArrayUtil.WriteLong(buffer, offset, schemata[i].ID);
            offset += 8;
          }
        }

        // Write multiple-case info
        byte[] multiChoiceArr = EncodedMultiChoice.ToByteArray();
        ArrayUtil.WriteShort(buffer, offset, (short)multiChoiceArr.Length);
        offset += 2;
        ArrayUtil.WriteBytes(buffer, offset, multiChoiceArr);
        offset += multiChoiceArr.Length;

        // Save place, allocate and skip index table
        int tableStart = offset;
        // The table space is skipped now and filled after the data, because the offsets are only
        // known once each value has been written.
        offset += map.offsetsNeeded * 4;

        // Write data
        int dataStart = offset;
        int[] newTable = new int[map.offsetsNeeded];
        int tablePtr = 0;
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            Object val = cache[i];
            if (val == null)
              throw new JMFUninitializedAccessException(
                schema.GetPathName(fields[i]) + " Schema: " + schema.Name);
            offset = WriteObject(val, fields[i], buffer, offset);
            // Each varying field records where it ends relative to the start of the data. tablePtr
            // is bounded so that extra varying fields cannot overrun the table.
            if (map.fields[i].varying && tablePtr < newTable.Length)
              newTable[tablePtr++] = offset - dataStart;
          }
        }

        // Fill index table
        int p = tableStart;
        for (int i = 0; i < newTable.Length; i++)
        {
          ArrayUtil.WriteInt(buffer, p, newTable[i]);
          p += 4;
        }

        // Set up for future transmission
        // If any exceptions above, do not modify the SI

        lock(this) 
        {
          contents = buffer;
          messageOffset = start;
          tableOffset = tableStart;
          dataOffset = dataStart;
          this.length = offset - start;
          oTable = newTable;
          // With contents present, the map holds the choices, so the choice cache is dropped.
          choiceCache = null;
          sharedContents = false;
          changes = atypicalChanges = false;
        }
      }

      // if first ordinary field is really assembled, calculate offset
      if (map.firstOrdinary == -1)
        return offset - messageOffset;
      else
        return GetAbsoluteOffset(map.firstOrdinary) - messageOffset;

    }

    /// <summary>
    /// Stores this string into the given byte array, encoded using the DMF model (JMF model 1). 
    /// Caller must check that model
    /// is 1 and that assembly cannot occur during store. Returns the length of the "body" of the
    /// string (the length of the length may be inferred and is not supplied to this call),
    /// or -1 if the message was already encoded in its internal format at a different offset in the array.
    /// </summary>
    public int ToDMFByteArray(byte[] buffer, int offset, int length)
    {
      if (this.contents != null)
      {
        if (length < this.length)
          throw new InvalidOperationException();
        Array.Copy(this.contents, messageOffset, buffer, offset, this.length);
      }
      else
      {
        // Message is in original transmittable form, enclosed in a schema-compatible frame

        int start = offset;
        if (master == this)
        {
          // Write schemata up front
          if (schemata == null)
          {
            //Mutates schemata
            JMFSchema[] collected = Schemata;
          }
          ArrayUtil.WriteShort(buffer, offset, (short)(schemata.Length - 1));
          offset += 2;
          for (int i = 1; i < schemata.Length; i++)
          {
            ArrayUtil.WriteLong(buffer, offset, schemata[i].ID);
            offset += 8;
          }
        }

        // Write multiple-case info
        long multiChoice = map.MultiChoice;
        ArrayUtil.WriteLong(buffer, offset, multiChoice);
        offset += 8;
        // Save place, allocate and skip index table
        int tableStart = offset;
        offset += map.offsetsNeeded * 4;

        // Write data
        int dataStart = offset;
        int[] newTable = new int[map.offsetsNeeded];
        int tablePtr = 0;
        for (int i = 0; i < fields.Length; i++)
        {
          if (map.fields[i] != null)
          {
            object val = null;
            if (boxTupleMap[i] == null)
              val = cache[i];
            
            if (boxTupleMap[i] != null)
            {
              val = boxManager.GetBoxedTupleLValue(boxTupleMap[i][0]);
              if (val == null)
                throw new JMFUninitializedAccessException(
                  schema.GetPathName(fields[i]) + " Schema: " + schema.Name);
            }

            offset = WriteDMFObject(val, fields[i], buffer, offset);
            if (map.fields[i].varying && tablePtr < newTable.Length)
              newTable[tablePtr++] = offset - dataStart;
          }
        }

        // Fill index table
        int p = tableStart;
        for (int i = 0; i < newTable.Length; i++)
        {
          ArrayUtil.WriteInt(buffer, p, newTable[i]);
          p += 4;
        }

        // Set up for future transmission
        // If any exceptions above, do not modify the SI

        lock(this)
        {
          contents = buffer;
          messageOffset = start;
          tableOffset = tableStart;
          dataOffset = dataStart;
          this.length = offset - start;
          oTable = newTable;
          choiceCache = null;
          sharedContents = false;
          changes = atypicalChanges = false;
        }
      }

      // if first ordinary field is really assembled, calculate offset
      if (map.firstOrdinary == -1)
        return offset - messageOffset;
      else
        return GetAbsoluteOffset(map.firstOrdinary) - messageOffset;

    }

    /// <summary>
    /// Creates a JMF-model byte array containing this encoded string at exactly the beginning,
    /// with the given length. Caller must check that model
    /// is 0 and that assembly cannot occur during this call. length must be >= to EncodedLength. 
    /// Once this method is called, the caller must not modify the resulting array.
    /// The object must not be further changed. Messages are not normally encoded.
    /// </summary>
    public byte[] ToByteArray(int length)
    {
      byte[] res = null;
      if (contents != null)
      {
        if (length < this.length)
          throw new InvalidOperationException();
        lock(this)
        {
          // The returned array must begin with this message, so a buffer with a nonzero offset is
          // compacted first. The result is then marked shared so that later writes copy it before
          // changing it.
          if (messageOffset != 0)
            ReallocateInternal(0);
        }
        sharedContents = true;
        res = contents;
      }
      else
      {
        res = new byte[length];
        if (schema.IsDMF)
          ToDMFByteArray(res, 0, length);
        else
          ToByteArray(res, 0, length);
      }
      return res;
    }

    private int WriteObject(Object val, JSField fieldDef, byte[] buffer, int offset)
    {
      if (val == JSMessageData.nullIndicator)
        return fieldDef.EncodeValue(buffer, offset, null, indirect, master);
      else
        return fieldDef.EncodeValue(buffer, offset, val, indirect, master);
    }

    private int WriteDMFObject(object val, JSField fieldDef, byte[] buffer, int offset)
    {
      if (val == JSMessageData.nullIndicator)
        return fieldDef.EncodeDMFValue(buffer, offset, null, indirect, master);
      else
        return fieldDef.EncodeDMFValue(buffer, offset, val, indirect, master);
    }

    #endregion
    #region JMF Native value accessing (note "native" as opposed to boxed)

    /// <summary>
    /// Create a native part of either this schema or some
    /// other schema.
    /// </summary>
    /// <param name="schema">Schema or null to use this schema</param>
    public JMFNativePart NewNativePart(JMFSchema schema)
    {
      return new JSMessageImpl((JSchema)schema);
    }

    public override Object GetValue(int accessor)
    {
      if (accessor < cacheSize)
      {
        // A field mapped into a boxed tuple is read through the box manager, so the box and the
        // field stay as one value.
        if (boxTupleMap[accessor] != null)
          return boxManager.GetBoxedTupleLValue(boxTupleMap[accessor][0]);
        return base.GetValue(accessor);
      }

      if (accessor < firstBoxed)
        return GetCase(accessor - cacheSize);
      else if (accessor < accessorLimit)
        return boxManager.GetBoxedLValue(accessor - firstBoxed);
      else
        throw new IndexOutOfRangeException();
    }

    public override void SetValue(int accessor, Object val)
    {
      if (accessor < cacheSize)
      {
        if (boxTupleMap[accessor] != null)
          boxManager.SetBoxedTupleValue(boxTupleMap[accessor][0], val);
        else
          base.SetValue(accessor, val);
      }
      else if (accessor < firstBoxed)
        SetCase(accessor - cacheSize, ((IConvertible)val).ToInt32(null));
      else if (accessor < accessorLimit)
        boxManager.SetBoxedValue(accessor - firstBoxed, val);
      else
        throw new IndexOutOfRangeException();
    }

    public override int GetInt(int accessor)
    {
      if (accessor >= cacheSize && accessor < firstBoxed)
        return GetCase(accessor - cacheSize);
      return base.GetInt(accessor);
    }

    public override void SetInt(int accessor, int val)
    {
      if (accessor >= cacheSize && accessor < firstBoxed)
        SetCase(accessor - cacheSize, val);
      else
        base.SetInt(accessor, val);
    }

    public override bool IsPresent(int accessor)
    {
      if (accessor < cacheSize) 
        return base.IsPresent(accessor);
      else if (accessor < firstBoxed) 
        return GetCase(accessor - cacheSize) > -1;

      // We expect only Box access here.
      if (accessor >= accessorLimit)
        throw new IndexOutOfRangeException();
      // A box accessor reports presence through the underlying field it maps to.
      return base.IsPresent(boxManager.GetBoxAccessor(accessor - firstBoxed));
    }

    public JMFList CreateBoxList(int accessor, Object val)
    {
      JSVariant v = (JSVariant)fields[accessor];
      JSVaryingListImpl list =
        new JSVaryingListImpl(
        v,
        val,
        v.Indirection,
        this);
      SetValue(accessor, list);
      return list;
    }

    public JMFList CreateTupleBox(int accessor, Object val)
    {
      JSTuple tuple = (JSTuple)fields[accessor];

      JSVaryingListImpl list =
        new JSVaryingListImpl(
        tuple,
        val,
        tuple.Indirection,
        this);

      // Setting a tuple box bypasses the overridden SetValue, so the message is unassembled here
      // by hand.
      base.Unassemble();
      base.SetValue(accessor, list);
      return list;
    }

    #endregion
    #region Reallocation

    // Realloc needed to shrink down to one parent/refcount and so on

    /// <summary>
    /// Guarantees that no other objects share the buffer containing this message,
    /// or the homogenous list containing it. Also sets the offset of the message to 0.
    /// </summary>
    /// <param name="offset">the offset of this string within the reallocated buffer</param>
    /// <returns>The amount that the actual offset should be changed by as a result of this method.</returns>
    protected override int ReallocateInternal(int offset)
    {
      byte[] oldContents = contents;
      int oldOffset = messageOffset;
      contents = new byte[length];
      Array.Copy(oldContents, messageOffset, contents, 0, length);
      // Table and data offsets are absolute positions in the buffer, so they are rebased against
      // the old message offset before that offset becomes 0.
      tableOffset = tableOffset - messageOffset;
      dataOffset = dataOffset - messageOffset;
      messageOffset = 0;
      reallocated = true;
      ReallocatedInternal(contents, -1);
      // The size is unchanged, so only the start moves, and the caller adjusts its offset by the
      // distance the message moved.
      return offset - oldOffset; // Sizes have not changed
    }

    /// <summary>
    /// Guarantees that no other objects share the buffer containing this message,
    /// or the homogenous list containing it. Also sets the offset of the message to 0.
    /// Called by strings that contain messages to realloc when their child
    /// logically grows or shrinks.
    /// </summary>
    /// <param name="index">the accessor of the offending field</param>
    /// <param name="offset">the offset of this string within the reallocated buffer</param>
    /// <param name="oldLen">The old length of the field whose length is being changed</param>
    /// <param name="newLen">The new length of the field whose length is being changed</param>
    /// <returns>The amount that the actual offset should be changed by as a result of this method.</returns>
    protected override int ReallocateInternal(
      int index,
      int offset,
      int oldLen,
      int newLen)
    { // offset within this buffer
      // Only the table entries after this field's own slot record offsets that lie past the
      // resized field, so adjustment starts at offsetIndex + 1. An offsetIndex of -1 (the first
      // field) makes every entry shift.
      int fix = map.fields[index].offsetIndex + 1;
      while (fix < oTable.Length)
        oTable[fix++] += newLen - oldLen;

      // The tail is everything after this field's data, assuming a 4-byte length prefix sits at
      // offset followed by oldLen bytes of value. For example, with messageOffset 0, length 100,
      // offset 60 and oldLen 10, the tail is 100 - 60 - 4 - 10 = 26 bytes, and it is copied to end
      // at the new length.
      int tailLen = messageOffset + length - offset - 4 - oldLen;

      // Params we need to know for copy operations
      byte[] oldContents = contents;
      int oldMessageOffset = messageOffset;
      int oldDataOffset = dataOffset;
      int oldTableOffset = tableOffset;

      length = length + newLen - oldLen;
      contents = new byte[length];
      messageOffset = 0;
      // The rebuilt buffer starts at 0, so the table keeps its distance from the message start.
      // dataOffset starts equal to tableOffset and is moved past the rewritten table by the loop
      // below.
      tableOffset = dataOffset = oldTableOffset - oldMessageOffset;

      // Copy the start of data up through the index table and reallocate the index table
      Array.Copy(oldContents, oldMessageOffset, contents, 0, tableOffset);
      for (int i = 0; i < oTable.Length; i++)
      {
        ArrayUtil.WriteInt(contents, dataOffset, oTable[i]);
        dataOffset += 4;
      }

      // Copy any middle area of data (middle = data before the length being updated)
      Array.Copy(oldContents, oldDataOffset, contents, dataOffset, offset - oldDataOffset);

      // Copy any remaining buffer.  
      // Since this is at the end, calculate accordingly
      if (tailLen > 0)
        Array.Copy(oldContents, offset + 4 + oldLen, contents, length - tailLen, tailLen);

      reallocated = true;
      sharedContents = false;
      //EncodedLength cache need not to be invalidated
      ReallocatedInternal(contents, -1);
      // The returned value is the change in this message's own start offset. The buffer now begins
      // at 0, so the caller shifts by the old message offset.
      return offset - oldMessageOffset;
    }

    /// <summary>
    /// Called by containing structures to notify this object that they
    /// have moved the buffer and changed the offset.
    /// Because NativeParts are referenced directly from user variables, complete
    /// buffer reallocation must not be done in the case where they
    /// are the top-level variable of a buffer.
    /// </summary>
    /// <param name="newContents">The new buffer location</param>
    /// <param name="newOffset">The new string offset, or -1 to keep the
    /// current offset</param>
    protected internal override void
      ReallocatedInternal(byte[] newContents, int newOffset)
    {
      if (newOffset != -1 && contents != null)
      {
        int oldOffset = messageOffset;
        contents = newContents;
        // The 16 is added to the caller's offset to reach this message's start inside the moved
        // buffer. The table and data offsets keep their distances from the message start.
        messageOffset = newOffset + 16;
        tableOffset = messageOffset + tableOffset - oldOffset;
        dataOffset = messageOffset + dataOffset - oldOffset;
        reallocated = true;
        sharedContents = false;
        //EncodedLength cache need not to be invalidated
      }
      // Nested messages hold their own offsets into the same buffer, so each one is told its new
      // absolute position. Fields outside the current case selection throw and are skipped.
      if (cache != null)
      {
        for (int i = 0; i < cache.Length; i++)
          try 
          {
            object val = cache[i];
            if (val != null && val is JSMessageData)
              ((JSMessageData)val).Reallocated(
                newContents,
                GetAbsoluteOffset(i));
          } catch (JMFUninitializedAccessException)
          {
            // The field is not present in the current case selection; skip it
          }
      }
    }

    #endregion
    #region Case (variant type) support

    private void SetCase(int varIndex, int choice)
    {
      if (contents != null)
      {
        // Setting the case that is already encoded is a no-op and keeps the buffer assembled.
        if (map.choiceCodes[varIndex] == choice)
          return;
        Unassemble();
      }
      else
      {
        if (choiceCache == null)
          MakeChoiceCache();  // Avoid losing variant since no fields are there.
        map = null;  // We know we're setting something here, so the map
        // is invalid
      }

      if (SetCaseChain(varIndex, choice))
        UnsetCachesByCases();
    }

    // Return whether ripple is required
    private bool SetCaseChain(int varIndex, int choiceIndex)
    {
      if (choiceCache[varIndex] == choiceIndex)
        return false;

      // When the old choice was -1, nothing has been cached under it yet. Any other old choice
      // makes the caches under it stale, and this is reported by the return value.
      int oldChoiceIndex = choiceCache[varIndex];
      // Set choice cache -- for now, assume this choice actually makes
      // usable alternative decisions
      choiceCache[varIndex] = choiceIndex;
      // Choosing a case forces the cases above it, up to the root, so the cached choices never
      // contradict each other.
      bool next = SetDominatingCases(variants[varIndex]);
      // When choice cache moves from -1, we must always ripple
      return next || oldChoiceIndex != -1;
    }


    private bool SetDominatingCases(JSType field)
    {
      field = FindDominatingCase(field);
      JSVariant dominated = field == null ? null : (JSVariant)field.Parent;

      if (dominated == null)
        return false;
      else
        return SetCaseChain(dominated.Index, field.SiblingPosition);
    }

    override public void Unassemble()
    {
      if (contents == null)
        return;
      base.Unassemble();
      // Once unassembled, values live only in the cache. The choices are captured from the map
      // before the map is dropped, and the master's schema list is rebuilt on the next request.
      oTable = null;
      MakeChoiceCache();
      map = null;
      master.InvalidateSchemaCache();
      changes = atypicalChanges = true;
    }

    private void MakeChoiceCache()
    {
      choiceCache = new int[variants.Length];
      if (map == null)
      {
        // Without a map no choice is known, and -1 marks "no case".
        for (int i = 0; i < choiceCache.Length; i++)
          choiceCache[i] = -1;
      }
      else
      {
        for (int i = 0; i < choiceCache.Length; i++)
          choiceCache[i] = map.choiceCodes[i];
      }
    }

    private int GetCase(int varIndex)
    {
      // While assembled, the map is the authority on the choices. Otherwise the cache is used, and
      // -1 means no case has been chosen.
      if (map != null)
        return map.choiceCodes[varIndex];

      if (choiceCache == null)
        return -1;

      return choiceCache[varIndex];
    }
    #endregion
    #region Copying

    /// <summary>
    /// Rather than recreating this message from scratch from the externalised data,
    /// create a new instance which also holds this encoded data. This is possible because
    /// we do not change variables unless they were not assembled (see SetValue for exceptions
    /// to rule that we do not change variables). So, if we need to mutate them, we can just
    /// create a copy of the whole contents array, and the setting of varibales will then
    /// proceed in an unassembled message. 
    /// 
    /// So, when the cache is shared, we simply encode the message, mark it as shared
    /// and from then on a copy will be marked as shared too: Encoding will be the same.
    /// On a write operation, unassemble, on a not-unassemble, copy.
    /// </summary>
    /// <remarks>We pay the penalty in one case: if a message is encoded, it will henceforth use
    /// slightly more memory than necessary, because we need to store the whole message, even
    /// if all accesses are get-accesses. We could optimize this by storing the offsets, but
    /// we can't store the values because they will never be updated...</remarks>
    /// <returns>A copy of this message</returns>
    public JMFMessage Copy()
    {
      return (JSMessageImpl)GetCopy();
    }

    protected override JSMessageData GetCopyInternal()
    {
      JSMessageImpl res;
      lock(this)
      {
        // Under the lock the copy shares the encoded state and then takes the cache lazily. It
        // becomes its own master, so change notices stop at the copy.
        res = new JSMessageImpl(this);
        res.LazyCopy(this);
        res.master = res;

        if (boxManager != null)
          boxManager.Reset();
      }
      return res;
    }
    #endregion
    #region Changes

    public bool ATypicalChanges
    {
      get
      {
        return atypicalChanges;
      }
    }

    // Changes: Never use getters for the real implementation

    public bool IsChanged
    {
      get
      {
        return changes;
      }
    }

    protected internal override void SetChanged()
    {
      parent.Changed(this); 
      //parent == this in messages, by definition
      //of JSchemaInterpreterImpl#GetDecodedMessage
    }

    public override void Changed(JSMessageData child)
    {
      if (master != this)
      {
        // Should only happen in non-top-level case.  The protocol stipulates that
        // change notification must go only to master, so this is an error.
        // However, we're also being very lazy and allowing propagation upwards
        // in this non-typical case.
        base.Changed(child);
        return;
      }

      changes = true;

      // After an atypical change has been recorded, nothing more needs checking. An ordinary
      // element is one before firstOrdinary, or any element when there is no such limit.
      if (!atypicalChanges)
      {
        // Something has changed.  Find out what it is.
        int limit = map.firstOrdinary;
        if (limit == -1)
          limit = cache.Length;

        for (int i = 0; i < limit; i++)
        {
          if (child == cache[i])
          {
            // It's just an ordinary changed element; unassembly not needed so far.
            return;
          }
        }
        // Something has changed outside the range of ordinary elements; i.e. we had a heterogenous contents in a list.
        atypicalChanges = true; // Protection for unimpl.change.detection
      }

    }

    #endregion

  }

  /// <summary>
  /// Interface for object that copies JMF native part
  /// </summary>
  public class JSNativePartCopier
  {
    /// <summary>
    /// Thsi is a customiser method for end users
    /// A customised copier can override this, or specialised methods
    /// below, to provide their own customised copying logic
    /// </summary>
    /// <param name="source">The source native part</param>
    /// <param name="target">The tagret native part</param>
    /// <param name="deep">Use deep copy semantic?</param>
    public virtual void Copy(JMFNativePart source,
      JMFNativePart target,
      bool deep)
    {
      JMFSchema schema = source.JMFSchema;
      JMFType type = schema.JMFType;

      Copy(type, source, target, null, -1, deep);
    }

    /// <summary>
    /// Default inner copying method for copying contents from
    /// source to target based on a field
    /// </summary>
    /// <param name="type">JMFType to copy</param>
    /// <param name="source">Source native part</param>
    /// <param name="target">Target native part</param>
    /// <param name="targetParent">Target's parent</param>
    /// <param name="accessor">Accessor for field being copied</param>
    /// <param name="deep">Deep copy and follow references?</param>
    public virtual void Copy(JMFType type,
      JMFNativePart source,
      JMFNativePart target,
      JMFNativePart targetParent,
      int accessor,
      bool deep)
    {
      bool isReference = false;
      // An encapsulated target is replaced by a fresh native part for a deep copy. For a shallow
      // copy only the reference is kept, and nothing below is copied.
      if (target is JMFEncapsulation)
      {
        if (deep)
        {
          // deep copying enabled, then allocate instance
          JMFSchema eSchema = source.EncodingSchema;
          targetParent.SetValue(accessor,
            JSRegistry.Instance.NewNativePart(eSchema));
          target = (JMFNativePart)targetParent.GetValue(accessor);
        }
        else
        {
          // Shallow copy, then copy reference only
          isReference = true;
        }
      }

      if (!isReference)
      {
        // when dealing with reference, we only care about the case above.

        if (type is JMFDynamicType)
        {
          CopyDynamic((JMFDynamicType)type, source, target,
            targetParent, accessor, deep);
        }
        else if (type is JMFTupleType)
        {
          CopyTuple((JMFTupleType)type, source, target,
            targetParent, accessor, deep);
        }
        else if (type is JMFRepeatedType)
        {
          CopyRepeated((JMFRepeatedType)type, source, target,
            targetParent, accessor, deep);
        }
        else if (type is JMFEnumType)
        {
          CopyEnum((JMFEnumType)type, source, target,
            targetParent, accessor, deep);
        }
        else if (type is JMFVariantType)
        {
          CopyVariant((JMFVariantType)type, source, target,
          targetParent, accessor, deep);
        }
        else
        {
          CopyPrimitive((JMFPrimitiveType)type, source, target);
        }
      }
    }

    /// <summary>
    /// Special copying mechanism for tuple.
    /// </summary>
    public virtual void CopyTuple(JMFTupleType type,
      JMFNativePart source, JMFNativePart target,
      JMFNativePart targetParent, int accessor, bool deep)
    {
      int n = type.FieldCount;
      for (int i = 0; i < n; i++)
      {
        JMFType field = type.GetField(i);
        Copy(field, source, target, targetParent, accessor, deep);
      }
    }

    /// <summary>
    /// Special copying mechanism for repeated.
    /// </summary>
    public virtual void CopyRepeated(JMFRepeatedType type,
      JMFNativePart source, JMFNativePart target,
      JMFNativePart targetParent, int accessor, bool deep)
    {
      JMFType item = type.ItemType;
      Copy(item, source, target, targetParent, accessor, deep);
    }

    /// <summary>
    /// Special copying mechanism for dynamic.
    /// </summary>
    public virtual void CopyDynamic(JMFDynamicType type,
      JMFNativePart source, JMFNativePart target,
      JMFNativePart targetParent, int accessor, bool deep)
    {
      // Dynamic and variant copies use the type's own accessor, so the passed accessor is ignored.
      accessor = type.Accessor;
      JMFNativePart s = (JMFNativePart)source.GetValue(accessor);
      JMFNativePart t = (JMFNativePart)target.GetValue(accessor);

      JMFSchema schema = s.JMFSchema;
      JMFType jmfType = schema.JMFType;
      Copy(jmfType, s, t, target, accessor, deep);
    }

    /// <summary>
    /// Special copying mechanism for variant.
    /// </summary>
    public virtual void CopyVariant(JMFVariantType type,
      JMFNativePart source, JMFNativePart target,
      JMFNativePart targetParent, int accessor, bool deep)
    {
      accessor = type.Accessor;
      // The case is set on the target before the case's fields are copied, so those fields belong
      // to the chosen branch.
      int choice = (int)source.GetValue(accessor);
      target.SetInt(accessor, choice);

      JMFType subType = type.GetCase(choice);
      Copy(subType, source, target, target, accessor, deep);
    }

    /// <summary>
    /// Special copying mechanism for enumerated.
    /// </summary>
    public virtual void CopyEnum(JMFEnumType type,
      JMFNativePart source, JMFNativePart target,
      JMFNativePart targetParent, int accessor, bool deep)
    {
    }

    /// <summary>
    /// Special copying mechanism for primitive.
    /// </summary>
    public virtual void CopyPrimitive(JMFPrimitiveType type,
      JMFNativePart source, JMFNativePart target)
    {
      int accessor = type.Accessor;
      object val = source.GetValue(accessor);
      target.SetValue(accessor, val);
    }

  }
}
