/*
 * Presents a list in which entry i is the field at subAccessor inside the i-th box (a native part)
 * of an underlying list, so values spread over many boxes read and write like one list. Create
 * picks the indirect subclass when the underlying list has indirection, and the value-taking
 * constructor fills the boxes from an initial list. Entries can be read and overwritten but not
 * added, removed or cleared, and Count follows the underlying list. The typed getters and setters
 * take the box index as their accessor argument and forward to that box with subAccessor.
 */
using System;
using System.Collections;
using IBM.XMS.Util;


namespace IBM.XMS.Formats.JMF.Impl
{
  internal class JSBoxedListImpl : AbstractList, JMFList, JMFMessageData
  {
    /// <summary>
    /// Underlying list; each of its entries is cast to JMFNativePart on every access.
    /// </summary>
    internal JMFList subList;
    /// <summary>
    /// Field accessor applied inside each box.
    /// </summary>
    internal int subAccessor;

    internal JSBoxedListImpl(JMFList subList, int subAccessor)
    {
      this.subList = subList;
      this.subAccessor = subAccessor;
    }


    internal JSBoxedListImpl(JMFList subList, int subAccessor, object value)
        : this(subList, subAccessor)
    {
        // The size must equal the number of boxes already present; e.g. a 3-entry value against 2
        // boxes throws before any box is written.
        int size = JSListImpl.GetSize(value);
        if(size != subList.Count)
        {
            throw new JMFSchemaViolationException
                ("List value does not match expected box size.");
        }
        IEnumerator enumerator = JSListImpl.GetEnumerator(value);
        for(int i = 0; i < size; i++)
        {
            enumerator.MoveNext();
            object entry = enumerator.Current;
            // Entries equal to MISSING leave that box's field untouched.
            if(entry != JMFList_Fields.MISSING)
            {
                 ((JMFNativePart) subList.GetValue(i))
                    .SetValue(subAccessor, entry);
            }
        }
    }



    internal static JSBoxedListImpl Create(JSVaryingList subList,
                                           int subAccessor,
                                           object val)
    {
        // Both Create overloads use this test to choose the indirect subclass.
        if (subList.Indirection > 0)
        {
            return new JSIndirectBoxedListImpl(subList, subAccessor, val);
        }
        else
        {
            return new JSBoxedListImpl(subList, subAccessor, val);
        }
    }



    internal static JSBoxedListImpl Create(JSVaryingList subList,
                                           int subAccessor)
    {
        if (subList.Indirection > 0)
        {
            return new JSIndirectBoxedListImpl(subList, subAccessor);
        }
        else
        {
            return new JSBoxedListImpl(subList, subAccessor);
        }
    }



    protected override object GetListValue(int index)
    {
        try
        {
            // A JMFException is reported through FFDC and turned into a null entry, so a null read
            // can mean a failed read as well as a null field.
            return ((JMFNativePart) subList.GetValue(index))
                .GetValue(subAccessor);
        }
        catch(JMFException ex)
        {
            // FFDC Inserted
            IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSBoxedListImpl.GetListValue", "XMS_JMF_1", this, new Object[] { index });
        return null;
        }
    }



    protected override void SetListValue(int index, object value)
    {
        try
        {
            // Failures are reported through FFDC and not rethrown, so the caller sees no error.
            JMFNativePart part = (JMFNativePart) subList.GetValue(index);
            part.SetValue(subAccessor, value);
        }
        catch(JMFException ex)
        {
            // FFDC Inserted
            IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSBoxedListImpl.SetListValue", "XMS_JMF_2", this, new Object[] { index, value });
        }
    }



    protected override int AddValueToList(object value)
    {
        // The box count comes from the underlying list, so adding an entry is refused.
        throw new System.InvalidOperationException();
    }



    protected override void RemoveValueFromList(int index)
    {
        throw new System.InvalidOperationException();
    }



    /// <summary>
    /// Removal by value, like removal by index and clearing, is refused for the same reason.
    /// </summary>
    protected override void RemoveValueFromList(object value)
    {
        throw new System.InvalidOperationException();
    }



    protected override void ClearList()
    {
        throw new System.InvalidOperationException();
    }



    public override int Count
    {
        get
        {
            return subList.Count;
        }
    }



    public override bool IsReadOnly
    {
        get
        {
            return true;
        }
    }



    /// <summary>
    /// A fixed size matches the refusal of add, remove and clear above.
    /// </summary>
    public override bool IsFixedSize
    {
        get
        {
            return true;
        }
    }



    /// <summary>
    /// Here accessor is the box index, not a field accessor: e.g. GetValue(2) reads field
    /// subAccessor of the third box.
    /// </summary>
    public virtual object GetValue(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetValue(subAccessor);
    }



    /// <summary>
    /// Each typed getter follows the same two steps, so its conversions and errors are those of the
    /// box's own getter.
    /// </summary>
    public virtual bool GetBoolean(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetBoolean(subAccessor);
    }



    public virtual byte GetByte(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetByte(subAccessor);
    }



    public virtual short GetShort(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetShort(subAccessor);
    }



    public virtual char GetChar(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetChar(subAccessor);
    }



    public virtual int GetInt(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetInt(subAccessor);
    }



    public virtual long GetLong(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetLong(subAccessor);
    }



    public virtual float GetFloat(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetFloat(subAccessor);
    }



    public virtual double GetDouble(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.GetDouble(subAccessor);
    }



    /// <summary>
    /// Reports whether the field is present in the given box, not whether the box exists.
    /// </summary>
    public virtual bool IsPresent(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return theBox.IsPresent(subAccessor);
    }



    /// <summary>
    /// Writes go straight to the box without the try/catch of SetListValue, so a JMFException here
    /// reaches the caller.
    /// </summary>
    public virtual void SetValue(int accessor, object val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetValue(subAccessor, val);
    }



    public virtual void SetBoolean(int accessor, bool val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetBoolean(subAccessor, val);
    }



    public virtual void SetByte(int accessor, byte val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetByte(subAccessor, val);
    }



    public virtual void SetShort(int accessor, short val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetShort(subAccessor, val);
    }



    public virtual void SetChar(int accessor, char val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetChar(subAccessor, val);
    }



    public virtual void SetInt(int accessor, int val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetInt(subAccessor, val);
    }



    public virtual void SetLong(int accessor, long val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetLong(subAccessor, val);
    }



    public virtual void SetFloat(int accessor, float val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetFloat(subAccessor, val);
    }



    public virtual void SetDouble(int accessor, double val)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        theBox.SetDouble(subAccessor, val);
    }



    /// <summary>
    /// Nested parts and encapsulations are resolved by the box at subAccessor with the caller's
    /// schema.
    /// </summary>
    public virtual JMFNativePart GetNativePart(int accessor, JMFSchema schema)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return (theBox.GetNativePart(subAccessor, schema));
    }



    public virtual JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return (theBox.GetEncapsulation(subAccessor, modelID, schema));
    }



    /// <summary>
    /// Returns the model ID of the field at subAccessor in the given box.
    /// </summary>
    public virtual int GetModelID(int accessor)
    {
        JMFNativePart theBox = (JMFNativePart) subList.GetValue(accessor);
        return (theBox.GetModelID(subAccessor));
    }



    public virtual void Unassemble()
    {
        throw new System.NotSupportedException();
    }
  }
}
