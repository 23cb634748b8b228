namespace IBM.XMS.Formats.JMF.Impl {
    using System;
	using IBM.XMS.Util;

   /// <summary>
   /// Base for lazily decoded message data. A field lives either in the encoded contents array or
   /// in the cache; a null cache slot means the field is not yet decoded, and nullIndicator marks a
   /// field whose decoded or assigned value is null.
   /// </summary>
   internal abstract class JSMessageData : JMFMessageData {
      protected internal JSMessageData parent;       // Containing structure in which this data is contained
      internal JSMessageImpl master;    // Master aggregate carrying unassembly status
      internal int indirect = -1;       // Maybe -1 = omnibus, 0 = direct OR 1 = indirect.

      internal bool atypicalChanges;    // Set true when a priority field has changed (master only)
      internal bool changes = false;    // Set true when master has changed (master only)

      internal object[] cache;
      internal int cacheSize;
      internal byte[] contents;
      protected internal bool sharedCache;
      protected internal bool sharedContents;

      /// <summary>
      /// Sentinel stored in the cache so a present-but-null field can be told apart from an empty,
      /// undecoded slot. It is only compared by reference and never handed out to callers.
      /// </summary>
      internal static readonly object nullIndicator = new Object();

      protected JSMessageData() {}

      // Called to retrieve the absolute offset of a data field within a byte[]
      internal int GetAbsoluteOffset(int Accessor) { return GetAbsoluteOffsetInternal(Accessor); }
      protected abstract int GetAbsoluteOffsetInternal(int accessor) ;

      // Called to retrieve the field definition associated with a field at Accessor.
      internal JSField GetFieldDef(int accessor, bool mustBePresent) { return GetFieldDefInternal(accessor, mustBePresent); }
      protected abstract JSField GetFieldDefInternal(int accessor, bool mustBePresent);

      // Called to check whether a field is encoded into the byte[] directly.
      internal bool AssembledForField(int accessor) { return AssembledForFieldInternal(accessor); }
      protected abstract bool AssembledForFieldInternal(int accessor);

      // Called to check whether a field is varying
      internal bool IsFieldVarying(int accessor) { return IsFieldVaryingInternal(accessor); }
      protected abstract bool IsFieldVaryingInternal(int accessor);

      // Get an unassembled copy of this message data.
      // Child messages are initially shared and only copies when their value
      // is changed.
      internal JSMessageData GetCopy() { return GetCopyInternal(); }
      protected abstract JSMessageData GetCopyInternal();

      // Called to reallocate and unassemble this message to account for the 
      // growth of a variable length field (EG: Adding to a list).
      internal int Reallocate(int offset) { return ReallocateInternal(offset); }
      protected abstract int ReallocateInternal(int offset);

      // Called to tell this message data that its containing region has been
      // re-assembled due to a reallocate on a parent.
      internal void Reallocated(byte[] newContents, int newOffset) {
         ReallocatedInternal(newContents,newOffset);
      }
      protected internal abstract void ReallocatedInternal(byte[] newContents, int newOffset);

      // Called to Unassemble In order to replace an assembled byte array with 
      // unassembled field values so that a part of one message data can be copied
      // into a structure within another message data.
      public virtual void Unassemble() {
         if (parent != null) {
            parent.Unassemble();   // Chain calls to ensure all parents are unassembled
         }

         // The cache is copied before filling it in, so a copy that shares this cache never sees
         // values written here.
         if (sharedCache) { // If the cache is shared then so is the contents
            CopyCache();    // Both contents and cache are going to be replaced so don't copy them.
         }

         // Fill field cache from encoding.
         for (int t = 0; t < cacheSize; t++) {
            if (cache[t] == null) {
               JSField field = GetFieldDef(t, true);

               if (field != null) {
                  Object val = Ownership(field.DecodeValue(contents,
                     GetAbsoluteOffset(t),indirect,master),sharedContents);

                  if (val == null) {
                     val = nullIndicator;
                  }

                  cache[t] = val;
               }
            }
         }

         // From here on the cache is the only source of field values, and IsUnassembled reports
         // true.
         contents = null;     // No longer assembled, but cache is valid.
         sharedContents = false;
      }

      public bool IsUnassembled { get { return contents == null; } }

      // Set the Ownership of obj to be this aggregate.
      private Object Ownership(Object val,bool forceShared) {
         if (val is JSMessageData) {
            JSMessageData child = (JSMessageData)val;
            child.Parent = this;              // If child is JMF part then take ownership

            if (forceShared) {
               child.sharedContents = true;   // Parent is shared so mark child as shared.
            }
         } else if (val is JMFEncapsulation) {
            // LHS is JMFEncapsulation
            JMFEncapsulation encapsulation = (JMFEncapsulation)val;
            encapsulation.ContainingMessageData = this;
         }
         return val;
      } // Ownership

      internal int Reallocate(int index, int offset, int oldLen, int newLen) {
         return ReallocateInternal(index, offset, oldLen, newLen);
      }

      protected virtual int ReallocateInternal(int index, int offset, int oldLen, int newLen) {
         throw new System.InvalidOperationException();
      }

      /// <summary>
      /// A null cache slot raises an exception because the field is missing. A nullIndicator comes
      /// back as a plain null.
      /// </summary>
      public virtual Object GetValue(int index) {
         CheckIndex(index);
         Object value = GetInternal(index);

         if (value == null) {
            throw new JMFUninitializedAccessException("Field at index " + index + "is missing.");
         }

         if (value == JSMessageData.nullIndicator) {
            value = null;
         }

         return value;
      }

      internal Object GetInternal(int index) { return GetInternalInternal(index); }
      /// <summary>
      /// Decodes the field on first read and caches it. If the cache is shared, a part value causes
      /// the cache to be copied first, so the caller gets a private copy it may change.
      /// </summary>
      protected virtual Object GetInternalInternal(int index) {
         Object value = cache[index];

         if (value == null && contents != null) {
            JSField field = GetFieldDef(index,true);

            // The field is absent in the encoding, for example an unchosen variant case, so null
            // is returned and GetValue reports it missing.
            if (field == null) {
               return null;
            }

            // Get out of encoding and into value.
            value = Ownership(field.DecodeValue(contents,GetAbsoluteOffset(index),
                  indirect,master),sharedContents);

            if (value == null) {
               value = JSMessageData.nullIndicator;
            }

            cache[index] = value;
         }

         if (sharedCache) {
            if (value is JSMessageData ||
                  value is JMFEncapsulation) {
               CopyCache();
               value = cache[index];
            }
         }

         return value;
      }

      internal void CheckIndex(int index) { CheckIndexInternal(index); }

      // Check if given index is within the bounds of our message.
      protected virtual void CheckIndexInternal(int index) {
         if ((index < 0) || (index >= cacheSize)) {
            throw new IndexOutOfRangeException(index.ToString());
         }
      }

      private bool IsNumber(Object o) {
         if (o == null) {
            return false;
         }
         if (o is System.Byte) {
            return true;
         }
         if (o is System.Int16) {
            return true;
         }
         if (o is System.Int32) {
            return true;
         }
         if (o is System.Int64) {
            return true;
         }
         if (o is System.Single) {
            return true;
         }
         if (o is System.Double) {
            return true;
         }
         if (o is BigDecimalHolder) {
            return true;
         }
         if (o is BigInteger) {
            return true;
         }
         return false;
      } // IsNumber

      /// <summary>
      /// Equal values return early with no change notice. Numbers and bools compare with Equals
      /// because boxed copies are never the same reference; other values compare by reference.
      /// </summary>
      public virtual void SetValue(int index,Object value) {
         CheckIndex(index);

         if (value == null) {
            if (cache[index] == JSMessageData.nullIndicator) {
               return;
            }
            // No Else
         } else if (IsNumber(value) || value is bool) {
            if (value.Equals(cache[index])) {
               return;
            }
         } else {
            if (cache[index] == value) {
            return;
            }
         }

         JSField field = GetFieldDef(index,false);

         // ValidateValue checks the value against the schema and may convert it. A value taken in
         // here is always owned and never marked shared.
         value = Ownership(field.ValidateValue(value,indirect),false);

         // A new part can change the set of schemas this message refers to, so the master's schema
         // cache is dropped.
         if (value is JMFPart &&
               master != null) {
            master.InvalidateSchemaCache();
         }

         if (sharedCache) {
            CopyCache();
         }

         if (value == null) {
            cache[index] = JSMessageData.nullIndicator;
         } else {
            cache[index] = value;
         }

         // While the data is still assembled, the value is also written into contents, so the
         // encoding and the cache stay in step.
         if (AssembledForField(index)) {
            int offset = GetAbsoluteOffset(index);

            if (IsFieldVarying(index)) {
               int valueLength;
               if(!field.IsDMF) {
                  // The encoded length includes a 4-byte length prefix. For example, an encoded
                  // length of 20 gives 16 bytes of data, which is compared with the stored length.
                  valueLength = field.GetEncodedValueLength(value,indirect,master) - 4;   // Length minus varying length field
                } else {
                  if(this is JSVaryingListImpl) {
                     valueLength = field.GetDMFEncodedValueLength(value,indirect,master) - 4;
                     // In DMF a varying list keeps its length word 8 bytes before the list data
                     // offset, before the size word.
                     offset = ((JSVaryingListImpl)this).offset - 8;
                  } else {
                     valueLength = field.GetDMFEncodedValueLength(value,indirect,master) - 4;
                  }
               }

               int existing = ArrayUtil.ReadInt(contents,offset);

               // A stored length of -1 counts as 0 bytes for the comparison.
               if(existing == -1) {
                  existing = 0;
               }

               JSListCoder.SanityCheck(existing,contents,offset);

               // A change in length can't be written in place. A nested part unassembles the whole
               // chain and keeps the value only in the cache; the root reallocates its buffer to
               // the new length.
               if(valueLength != existing) {
                  if (parent != null) {
                     // Go to just before contents and force full reunassemble.
                     Unassemble();
                     Changed(field);
                     return;
                  }

                  offset = Reallocate(index,offset,existing,valueLength);    // Reallocate to try to account for change in length.
               }
            }

            // Shared contents must be copied before the write. CopyContents returns -1 when it
            // unassembles instead, and then nothing is encoded.
            if (sharedContents) {
               offset = CopyContents(offset);
            }

            if (offset != -1) {
               if(!field.IsDMF) {
                  field.EncodeValue(contents,offset,value, indirect, master);
               } else {
                  field.EncodeDMFValue(contents,offset,value,indirect,master);
               }
            }
         }

         // The change notice climbs to the master, which records that the message changed and
         // whether a field with priority above zero was touched.
         Changed(field);
      } // SetValue


      internal void Changed(JSField field) {
         if (ReferenceEquals(master,this)) {
            // We are the root.
            atypicalChanges |= (field.Priority > 0);
            changes = true;
         } else {
            SetChanged();
         }
      }

      public virtual void Changed(JSMessageData child) {
         parent.Changed(this);
      }

      public virtual bool IsPresent(int accessor) {
         CheckIndex(accessor);

         if (cache[accessor] != null) {
            return true;
         }

         if (contents == null) {
            return false;
         }

         return (GetFieldDef(accessor,true) != null);
      } // IsPresent

      /// <summary>
      /// While assembled, typed getters read straight from the bytes once the schema type is
      /// checked, and no object is cached. Unassembled, they convert the cached value.
      /// </summary>
      public virtual bool GetBoolean(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.BOOLEAN);

            return (contents[GetAbsoluteOffset(accessor)] != 0);
         }

         return ((IConvertible)GetValue(accessor)).ToBoolean(null);
      }

      public virtual byte GetByte(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.BYTE);

            return contents[GetAbsoluteOffset(accessor)];
         }

         return ((IConvertible)GetValue(accessor)).ToByte(null);
      }

      public virtual short GetShort(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.SHORT);

            return ArrayUtil.ReadShort(contents,GetAbsoluteOffset(accessor));
         }

         return ((IConvertible)GetValue(accessor)).ToInt16(null);
      }

      public virtual char GetChar(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.CHAR);

            return (char)ArrayUtil.ReadShort(contents,GetAbsoluteOffset(accessor));
         }

         return ((IConvertible)GetValue(accessor)).ToChar(null);
      }

      public virtual int GetInt(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.INT);

            return ArrayUtil.ReadInt(contents,GetAbsoluteOffset(accessor));
         }

         return ((IConvertible)GetValue(accessor)).ToInt32(null);
      }

      public virtual long GetLong(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.LONG);

            return ArrayUtil.ReadLong(contents,GetAbsoluteOffset(accessor));
         }

         return ((IConvertible)GetValue(accessor)).ToInt64(null);
      }

      public virtual float GetFloat(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.FLOAT);

            // The float is stored as its 32 IEEE bits in an int, which are converted back here
            // with BitConverter.
            return BitConverter.ToSingle(BitConverter.GetBytes(
                  ArrayUtil.ReadInt(contents,GetAbsoluteOffset(accessor))),0);
         }

         return ((IConvertible)GetValue(accessor)).ToSingle(null);
      }

      public virtual double GetDouble(int accessor) {
         if (contents != null) {
            CheckIndex(accessor);
            CheckPrimitiveType(accessor,TypeCodeType.DOUBLE);

            return BitConverter.Int64BitsToDouble(
                  ArrayUtil.ReadLong(contents,GetAbsoluteOffset(accessor)));
         }

         return ((IConvertible)GetValue(accessor)).ToDouble(null);
      }

      private void CheckPrimitiveType(int accessor,TypeCodeType typeCode) {
         JSField field = GetFieldDef(accessor,true);

         if (field == null) {
            throw new JMFUninitializedAccessException("Value at accessor " + accessor + " should not be present.");
         }

         if (field is JSPrimitive) {
            if (((JSPrimitive)field).TypeCode != typeCode) {
               throw new JMFSchemaViolationException("Value at accessor " +
                     accessor + " is incorrect type.\nExpected type " + typeCode + " found " +
                     ((JSPrimitive)field).TypeCode);
            }
         } else if (field is JSEnum && typeCode == TypeCodeType.INT) {
            // Ok may have gotten primitive of same encode length
         } else {
            throw new JMFSchemaViolationException("Value at accessor " + accessor + " is incorrect type.");
         }
      }

      public virtual void SetBoolean(int index,bool val) {
         SetValue(index,val);
      }

      public virtual void SetByte(int index,byte val) {
         SetValue(index,val);
      }

      public virtual void SetShort(int index,short val) {
         SetValue(index,val);
      }

      public virtual void SetChar(int index,char val) {
         SetValue(index,val);
      }

      public virtual void SetInt(int index,int val) {
         SetValue(index,val);
      }

      public virtual void SetLong(int index,long val) {
         SetValue(index,val);
      }

      public virtual void SetFloat(int index,float val) {
         SetValue(index,val);
      }

      public virtual void SetDouble(int index,double val) {
         SetValue(index,val);
      }

      public virtual JMFNativePart GetNativePart(int accessor,JMFSchema schema) {
         CheckIndex(accessor);

         JMFPart val = GetDynamic(accessor);

         JMFNativePart np;
         if (val is JMFEncapsulation) {
            np = ((JMFEncapsulation)val).NativePart;
         } else {
            np = (JMFNativePart)val;
         }

         if (schema == null) {
            return np;
         }

         JMFSchema valSchema = np.JMFSchema;
         // Schemas with the same ID need no wrapper. Otherwise the native part is viewed through
         // the schema asked for.
         if (valSchema.ID == schema.ID) {
            return np;
         }

         return new JSCompatibleMessageImpl((JSchema)schema,np);
      }       // GetNativePart

      public virtual JMFEncapsulation GetEncapsulation(int accessor,int modelID,JMFSchema schema) {
         // Model ID 0 is rejected here because that call cannot return an encapsulation.
         if (modelID == 0) {
            throw new JMFSchemaViolationException("Field at accessor " +
                  accessor + " is not an encapsulation.");
         }

         CheckIndex(accessor);

         JMFPart val = GetDynamic(accessor);

         // Ok need to check schema
         if (schema != null) { // & schema not already okay
            if (schema.ID != val.JMFSchema.ID) {
               JMFNativePart valaNP = val as JMFNativePart;
               if (valaNP == null) {
                  valaNP = ((JMFEncapsulation)val).NativePart;
               }

               val = new JSCompatibleMessageImpl((JSchema)schema,valaNP);
            }
         }

         // The part is already in the model asked for. Otherwise the registered manager wraps it,
         // and a missing manager raises an exception.
         if (val.ModelID == modelID) {
            return (JMFEncapsulation)val;
         }

         // Okay not of message's native model so try from original model

         JMFEncapsulationManager manager =
            JMFRegistryFactory.Instance.Retrieve(modelID);

         if (manager == null) {
            throw new JMFModelNotImplementedException(
                  "Not encapsulation manager for model: " + modelID);
         }

         JMFEncapsulation enc = manager.GetEncapsulation(val,master);
         enc.ContainingMessageData = this;

         return enc;
      }       // GetJMFEncapsulation

      private JMFPart GetDynamic(int accessor) {
         CheckDynamic(accessor);

         JMFPart part = (JMFPart)GetInternal(accessor);

         if (part == null) {
            throw new JMFUninitializedAccessException("Dynamic value at accessor " +
                  accessor + " is missing.");
         }
         return part;
      }

      public virtual int GetModelID(int accessor) {
         CheckIndex(accessor);
         CheckDynamic(accessor);

         if (cache[accessor] != null) {
            return ((JMFPart)cache[accessor]).ModelID;
         }

         if (contents == null) {
            throw new JMFUninitializedAccessException("Dynamic value at accessor " +
                  accessor + " is missing.");
         }

         int offset = GetAbsoluteOffset(accessor);
         // While assembled, the model ID is read without decoding the part. It is the int 4 bytes
         // past the field's offset.
         return ArrayUtil.ReadInt(contents,offset + 4);
      }

      private void CheckDynamic(int accessor) {
         JSField field = GetFieldDef(accessor,false);

         if (field is JSDynamic) {
            return;
         }

         throw new JMFSchemaViolationException("Field type at accessor " +
               accessor + " is not Dynamic.");
      }

      // Called to copy backing array.  New backing array is returned and members updated
      // appropriately.  The old backing array is left unchanged.  If the message is of
      // unaligned type then the backing array is preserved unchanged.
      internal int CopyContents(int offset) {
         // Returns the offset at which to write in the new private buffer, or -1 when the data was
         // unassembled instead and the caller must not encode.
         if (sharedContents) {
            int result = -1;

            // If we don't have a parent we must be the root.
            // In this case we only want to copy contents for encodings we are reasonably comfortable with.
            // Unoptimal encodings can be very large and we don't want to copy
            // around the full encoding.
            if (parent == null &&
                  EncodedLength < 4096) {
               result = Reallocate(offset);
            } else {
               Unassemble();
            }

            sharedContents = false;

            return result;
         }

         // No Else
         return offset;
      }

      // Called to share cache, iterates through cached values and replicates any
      // parts.
      internal void CopyCache() {
         if (sharedCache) {
            Object[] replacement = new Object[cacheSize];

            for (int t = 0; t < cacheSize; t++) {
               object val = cache[t];
               if (val != null &&
                      val != JSMessageData.nullIndicator) {
                  // Every part value in the cache is replaced by a copy, so the two sides that
                  // shared the cache no longer share mutable children.
                  Object replicant = GetFieldDef(t,false).CopyValue(val,indirect);

                  if (val is JMFEncapsulation &&
                         ((JMFEncapsulation)val).ContainingMessageData == this) {
                     // We are only containing messagedata so we don't care that the copy is shared.
                     cache[t] = replicant;
                  } else {
                     val = Ownership(GetFieldDef(t,false).CopyValue(val,indirect),false);
                  }
               }
               replacement[t] = val;
            }

            cache = replacement;
            sharedCache = false;
         }
      }

      // Called to copy minimal elements of a message's state into the copy.
      // If sharing is used the uncached parts of the message are shared.  The
      // cache is always replicated.
      internal void LazyCopy(JSMessageData original) {
         cacheSize = original.cacheSize;
         indirect  = original.indirect;

         // When the original is unassembled, the two share its cache. When assembled, they share
         // the bytes and each gets its own empty cache. Both sides are flagged shared, so
         // whichever writes first copies.
         if (original.contents == null) {
            contents = null;
            cache = original.cache;
            sharedCache = original.sharedCache = true;
         } else {
            contents = original.contents;
            cache = new Object[cacheSize];
            sharedContents = original.sharedContents = true;
         }
      }

      // Called when an entry is moved and the cached value requires updating.
      internal void UpdateCacheEntry(Object from,Object to) {
         for (int index = 0; index < cache.Length; index++) {
            if (cache[index] == from) {
               cache[index] = to;
            }
         }
      }

      protected internal abstract void SetChanged();
      internal JSMessageData Parent {
         get {
            return parent;
         }

         set {
            SetParentInternal(value);
         }
      }

      /// <summary>
      /// The master is taken from the new parent. This throws when the parent is null.
      /// </summary>
      protected virtual void SetParentInternal(JSMessageData Parent) {
         parent = Parent;
         master = Parent.master;
      }

      public abstract int EncodedLength { get; }

      public abstract int DMFEncodedLength { get; }
   } // JMSMessageData
}   // namespace
