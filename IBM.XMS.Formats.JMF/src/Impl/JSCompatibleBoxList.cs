/*
 * Presents a list of boxed variant values, read from an underlying varying list, as a read-only
 * view in the accessing schema's terms. GetValue wraps each element afresh: a message becomes a
 * JSCompatibleMessageImpl over the variant's boxed schema, and any other value is cast to a
 * varying list and wrapped as another JSCompatibleBoxList, so nested levels keep their depth.
 * Count, presence, indirection and Unassemble pass straight to the wrapped list, while every
 * mutating or typed primitive access throws.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
	class JSCompatibleBoxList:AbstractList, JSVaryingList, JMFList
	{
		public int Indirection => boxList_.Indirection;

		public JSField ElementType => element_;

		public override bool IsReadOnly => true;

		/// <summary>
		/// Underlying list in the encoding's layout; this class only reads from it and never writes
		/// to it.
		/// </summary>
		private JSVaryingListImpl boxList_;
		/// <summary>
		/// Variant of the accessing schema; its Boxed schema is the one applied to every message
		/// element that GetValue wraps.
		/// </summary>
		private JSVariant element_;

		public JSCompatibleBoxList(JSVariant element, JSVaryingListImpl boxList)
		{
			element_ = element;
			boxList_ = boxList;
		}

		/// <summary>
		/// IList indexer path: a JMFException raised by GetValue is reported through FFDCFilter
		/// along with the index, and the element then reads as null instead of the exception
		/// propagating.
		/// </summary>
		protected override object? GetListValue(int index)
		{
			try
			{
				return GetValue(index);
			}
			catch (JMFException e)
			{
				const string METHOD = "IBM.XMS.Formats.JMF.Impl.JSCompatibleBoxList.GetListValue",
					PROBEID = "XMS_JMF_5";
				FFDCFilter.ProcessException(e, METHOD, PROBEID, this, new object[] { index });
				return null;
			}
		}

		/// <summary>
		/// IList mutations are rejected with NotSupportedException, in line with IsReadOnly and
		/// IsFixedSize both being true.
		/// </summary>
		protected override void SetListValue(int index, object? value) => throw new NotSupportedException();

		protected override void RemoveValueFromList(int index) => throw new NotSupportedException();

		protected override void RemoveValueFromList(object? val) => throw new NotSupportedException();

		protected override void ClearList() => throw new NotSupportedException();

		protected override int AddValueToList(object? val) => throw new NotSupportedException();

		public override bool IsFixedSize => true;

		public override int Count => boxList_.Count;

		/// <summary>
		/// A new wrapper is built on every call, so two reads of the same index return distinct
		/// objects over the same underlying data.
		/// </summary>
		public object? GetValue(int accessor)
		{
			object? val = boxList_.GetValue(accessor);
			if (val is JSMessageImpl impl)
				return new JSCompatibleMessageImpl((JSchema) element_.Boxed, impl);
			else
				return new JSCompatibleBoxList(element_, (JSVaryingListImpl) val);
		}

		/// <summary>
		/// Boxed elements are messages or lists rather than primitives, so every typed getter and
		/// setter below throws JMFSchemaViolationException.
		/// </summary>
		public bool GetBoolean(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public byte GetByte(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public short GetShort(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public char GetChar(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public int GetInt(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public long GetLong(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public float GetFloat(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public double GetDouble(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		/// <summary>
		/// Presence is answered by the wrapped list directly, without building an element.
		/// </summary>
		public bool IsPresent(int accessor) => boxList_.IsPresent(accessor);

		public void SetValue(int accessor, object? val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetBoolean(int accessor, bool val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetByte(int accessor, byte val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetShort(int accessor, short val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetChar(int accessor, char val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetInt(int accessor, int val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetLong(int accessor, long val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetFloat(int accessor, float val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void SetDouble(int accessor, double val) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public JMFNativePart GetNativePart(int accessor, JMFSchema schema) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public int GetModelID(int accessor) => throw new JMFSchemaViolationException("Operation not supported for boxed variants.");

		public void Unassemble() => boxList_.Unassemble();
	}
}
