/*
 * Keeps one lazily built boxed-list view for each entry of boxed_, where each entry holds a field
 * accessor of the part and an inner accessor used within each box. Reads build the view from the
 * part's varying list and cache it. Writes replace the cached view, creating the list in the part
 * when it is absent. CleanupBoxedCache drops the views that depend on one field, so they are
 * rebuilt on their next use.
 */
namespace IBM.XMS.Formats.JMF.Impl
{
  internal class JSBoxManager
  {
    private JMFNativePart part_;
    private int[][]       boxed_;
    private object[]      boxedCache_;

    internal JSBoxManager(JMFNativePart part, int[][] boxed)
    {
      part_  = part;
      boxed_ = boxed;
      Reset();
    }



    internal void Reset()
    {
      // The cache is indexed like boxed_; a null slot means no view has been built yet.
      boxedCache_ = new object[boxed_.Length];
    }



    internal void CleanupBoxedCache(int boxedAccessor)
    {
      // Clears every view over the same part field; e.g. with boxed_ {{3,0},{3,1}},
      // CleanupBoxedCache(3) clears both slots.
      for (int i = 0; i < boxedCache_.Length; i++)
      {
        if (boxed_[i][0] == boxedAccessor)
        {
          boxedCache_[i] = null;
        }
      }
    }



    internal int GetBoxAccessor(int boxedIndex)
    {
      return (boxed_[boxedIndex][0]);
    }



    internal bool IsPresent(int[] accessor)
    {
      return (boxedCache_[accessor[0]] != null);
    }



    internal object GetBoxedLValue(int accessor)
    {
      JSBoxedListImpl _boxList =  (JSBoxedListImpl) boxedCache_[accessor];
      if (_boxList != null)
        return _boxList;
      JSVaryingList _vryList= (JSVaryingList) part_.GetValue(boxed_[accessor][0]);
      boxedCache_[accessor] = _boxList = JSBoxedListImpl.Create(_vryList, boxed_[accessor][1]);
      return (_boxList);
    }



    internal object GetBoxedTupleLValue(int accessor)
    {
      JSBoxedListImpl _boxList = (JSBoxedListImpl) boxedCache_[accessor];
      if(_boxList != null)
      {
        // Tuple reads return the underlying list of boxes rather than the view itself.
        return _boxList.subList;
      }
      JSVaryingListImpl _vryListImpl
          = (JSVaryingListImpl)((JSMessageData) part_).GetInternal(boxed_[accessor][0]);
      boxedCache_[accessor] = _boxList
          = JSBoxedListImpl.Create(_vryListImpl, boxed_[accessor][1]);
      return _boxList.subList;
    }




    internal void SetBoxedValue(int accessor, object val)
    {
      // Reference equality: assigning the cached view back to its own slot changes nothing.
      if (val == boxedCache_[accessor])
      {
        return;
      }
      int _part = boxed_[accessor][0];
      JSVaryingList _vryList;
      if (part_.IsPresent(_part))
      {
        _vryList = (JSVaryingList) part_.GetValue(_part);
      }
      else
      {
        _vryList = (JSVaryingList) part_.CreateBoxList(_part, val);
      }
      boxedCache_[accessor] = JSBoxedListImpl.Create(_vryList, boxed_[accessor][1], val);
    }



    internal void SetBoxedTupleValue(int accessor, object val)
    {
      if (val == boxedCache_[accessor])
      {
        return;
      }
      int _part = boxed_[accessor][0];
      JSVaryingList _vryList = null;
      if (part_.IsPresent(_part))
      {
        _vryList = (JSVaryingList) part_.GetValue(_part);
        // A list of a different length is not reused; a new tuple box sized from val is created
        // instead.
        if (_vryList.Count != JSListImpl.GetSize(val))
        {
          _vryList = null;
        }
      }
      if (_vryList == null)
      {
        _vryList = (JSVaryingList) part_.CreateTupleBox(_part, val);
      }
      boxedCache_[accessor]
          = JSBoxedListImpl.Create(_vryList, boxed_[accessor][1], val);
    }
  }
}
