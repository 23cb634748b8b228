/*
 * Lets a message encoded under one schema be read and written through a different, compatible
 * schema. A CompatibilityMap translates each accessor of the accessing schema into the encoding's
 * accessor, where -1 means there is no counterpart. Accessors at or past varBias carry variant
 * case numbers, which are translated through getCases on reads and setCases on writes. Accessors
 * beyond the map's range, up to AccessorCount, are boxed accessors handled by a JSBoxManager. When
 * a write cannot be mapped, or leaves the encoding without contents, BecomeDelegator transcribes
 * the data into a fresh part laid out by the accessing schema and drops the map. From then on,
 * every call delegates unchanged.
 */
using System;
using System.Collections;

namespace IBM.XMS.Formats.JMF.Impl
{
	sealed class JSCompatibleMessageImpl:JMFMessage, JMFNativePart, JMFPart, JMFMessageData
	{
		public short JMFEncodingVersion => ((JMFMessage) encoding).JMFEncodingVersion;

		public JMFSchema[] Schemata => ((JMFMessage) encoding).Schemata;

		public int EncodedLength => ((JMFMessage) encoding).EncodedLength;

		public int DMFEncodedLength => ((JMFMessage) encoding).DMFEncodedLength;

		public JMFSchema EncodingSchema => encoding.EncodingSchema;

		/// <summary>
		/// Always zero, whatever the model of the wrapped encoding.
		/// </summary>
		public int ModelID => 0;

		public bool ATypicalChanges => ((JMFMessage) encoding).ATypicalChanges;

		public bool IsChanged => ((JMFMessage) encoding).IsChanged;

		/// <summary>
		/// Reports the accessing schema, not the schema the data is actually encoded in.
		/// </summary>
		public JMFSchema JMFSchema => access;

		public int OriginalFrame => ((JMFMessage) encoding).OriginalFrame;

		/// <summary>
		/// Schema through which callers see the message.
		/// </summary>
		JSchema access;
		/// <summary>
		/// Holds the data: first in the original encoding, and after BecomeDelegator in a part laid
		/// out by access.
		/// </summary>
		JMFNativePart encoding;
		/// <summary>
		/// Non-null while translating; null once the message has become a plain delegator, and each
		/// method tests this first.
		/// </summary>
		CompatibilityMap? map;
		/// <summary>
		/// Present only when the accessing schema declares box tables.
		/// </summary>
		JSBoxManager? boxManager;

		/// <summary>
		/// Does nothing if the message already delegates. Otherwise it copies all mapped data into
		/// a new native part of the access schema and resets the box manager. If the new part has a
		/// parent, which Transcribe copied from the old one, it swaps the parent's cache entry from
		/// the old part to the new one. Only then does it replace encoding and clear map, so the
		/// map is still in use while the transcription runs.
		/// </summary>
		private void BecomeDelegator()
		{
			if (map == null)
				return;
			JMFNativePart encoding = JMFRegistryFactory.Instance.NewNativePart(access);
			Transcribe(access, map, this.encoding, encoding);
			boxManager?.Reset();
			if (((JSMessageData) encoding).Parent != null)
				((JSMessageData) encoding).Parent.UpdateCacheEntry(this.encoding, encoding);
			this.encoding = encoding;
			map = null;
		}

		/// <summary>
		/// Copies mapped data from one part to another in three passes: variant cases first, then
		/// fields (recursing into boxed variant lists), and finally defaults for cases left unset.
		/// Accessors with no source mapping (-1) or no present source value are skipped.
		/// </summary>
		internal static void Transcribe(JSchema toSchema, CompatibilityMap map, JMFNativePart from, JMFNativePart to)
		{
			if (((JSMessageData) from).Parent != null)
				((JSMessageData) to).Parent = ((JSMessageData) from).Parent;

			JSVariant[] variants = toSchema.Variants;
			for (int i = 0; i < variants.Length; i++)
			{
				JSVariant lv = variants[i];
				// Each case number is translated by the table for the source accessor; for
				// example, varBias 5 and source accessor 7 select getCases[2].
				int acc = lv.GetAccessor(toSchema), i0 = map.indices[acc];
				if (i0 != -1 && from.IsPresent(i0))
					to.SetInt(acc, map.getCases[i0 - map.varBias][from.GetInt(i0)]);
			}

			JSField[] fields = toSchema.Fields;
			for (int i = 0; i < fields.Length; i++)
			{
				JSField field = fields[i];
				if (field is JSVariant lv)
				{
					// Boxed variants are addressed by their box accessor, so a target list is
					// created shaped after the source list and then filled element by element,
					// using the compatibility map between the two boxed schemas.
					int acc = lv.GetBoxAccessor(toSchema), i0 = map.indices[acc];
					if (i0 != -1 && from.IsPresent(i0))
					{
						IList fromList = (IList) from.GetValue(i0);
						IList toList = to.CreateBoxList(acc, fromList);
						JSchema toInner = (JSchema) lv.Boxed;
						JSchema fromInner = (JSchema) ((JSVariant) from.JMFSchema.GetFieldDef(i0)).Boxed;
						CompatibilityMap mapInner = fromInner.GetCompatibility(toInner);
						TranscribeList(toInner, mapInner, fromList, toList);
					}
				}
				else
				{
					int acc = field.GetAccessor(toSchema), i0 = map.indices[acc];
					if (i0 != -1 && from.IsPresent(i0))
						to.SetValue(acc, from.GetValue(i0));
				}
			}

			// A variant that is still unset (-1), has no source counterpart, and passes
			// ConsistentChoice, given the accessor offset by the field count, is given case 0.
			for (int i = 0; i < variants.Length; i++)
			{
				JSVariant lv = variants[i];
				int acc = lv.GetAccessor(toSchema);
				if (to.GetInt(acc) == -1 && map.indices[acc] == -1
				    && ((JSMessageImpl) to).ConsistentChoice(acc - fields.Length))
				{
					to.SetInt(acc, 0);
				}
			}
		}

		/// <summary>
		/// Walks the source and target lists in step: message elements are transcribed, and nested
		/// lists are handled by recursion. The target list is expected to have the same shape as
		/// the source.
		/// </summary>
		private static void TranscribeList(JSchema toSchema, CompatibilityMap map, IList fromList, IList toList)
		{
			for (int i = 0; i < fromList.Count; i++)
			{
				object fromOne = fromList[i], toOne = toList[i];
				if (fromOne is JMFNativePart part)
					Transcribe(toSchema, map, part, (JMFNativePart) toOne);
				else
					TranscribeList(toSchema, map, (IList) fromOne, (IList) toOne);
			}
		}

		public JSCompatibleMessageImpl(JSchema access, JMFNativePart encoding)
		{
			this.access = access;
			this.encoding = encoding;
			// Map from the encoding's own schema to the accessing schema, which selects the
			// translating mode.
			this.map = ((JSchema) encoding.EncodingSchema).GetCompatibility(access);
			int[][] tables = access.Boxed;
			if (0 < tables.Length)
				boxManager = new JSBoxManager(this, tables);
		}

		/// <summary>
		/// Used only by Copy: it shares the schema and map and gives the copy its own box manager,
		/// and it leaves encoding for Copy to set.
		/// </summary>
		JSCompatibleMessageImpl(JSCompatibleMessageImpl original)
		{
			access = original.access;
			map = original.map;
			if (original.boxManager != null)
				boxManager = new JSBoxManager(this, access.Boxed);
		}

		public int ToByteArray(byte[] buffer, int offset, int length) => ((JMFMessage) encoding).ToByteArray(buffer, offset, length);

		public int ToDMFByteArray(byte[] buffer, int offset, int length) => ((JMFMessage) encoding).ToDMFByteArray(buffer, offset, length);

		public byte[] ToByteArray(int length) => ((JMFMessage) encoding).ToByteArray(length);

		public JMFNativePart NewNativePart(JMFSchema schema) => encoding.NewNativePart(schema);

		/// <summary>
		/// A delegating message copies as its underlying message with no wrapper; a translating one
		/// gets a new wrapper around a copy of the encoding.
		/// </summary>
		public JMFMessage Copy()
		{
			if (map == null)
				return ((JMFMessage) encoding).Copy();
			JSCompatibleMessageImpl copy = new JSCompatibleMessageImpl(this);
			copy.encoding = ((JMFMessage) encoding).Copy();
			return copy;
		}

		public object? GetValue(int accessor)
		{
			if (map == null)
				return encoding.GetValue(accessor);
			// Boxed accessor: for example, with 10 mapped accessors, accessor 12 asks the box
			// manager for box 2.
			if (accessor >= map.indices.Length)
			{
				if (accessor >= access.AccessorCount)
					throw new IndexOutOfRangeException(nameof(accessor));
				return boxManager.GetBoxedLValue(accessor - map.indices.Length);
			}

			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			object? val = encoding.GetValue(i0);
			// Case accessors return the case number translated into the accessing schema's
			// numbering.
			if (i0 >= map.varBias)
				return map.getCases[i0 - map.varBias][(int) val];
			// Lists of boxed variants are wrapped so that their elements are also seen through the
			// accessing schema.
			if (val is JSVaryingListImpl impl
				&& impl.element is JSVariant)
			{
				return new JSCompatibleBoxList((JSVariant) access.GetFieldDef(accessor), impl);
			}
			return val;
		}

		public int GetInt(int accessor)
		{
			if (map == null)
				return encoding.GetInt(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			int val = encoding.GetInt(i0);
			if (i0 < map.varBias)
				return val;
			return map.getCases[i0 - map.varBias][val];
		}

		public bool IsPresent(int accessor)
		{
			if (map == null)
				return encoding.IsPresent(accessor);
			if (accessor >= map.indices.Length)
			{
				if (accessor >= access.AccessorCount)
					throw new IndexOutOfRangeException(nameof(accessor));
				// A boxed accessor is converted to its box accessor, whose presence is then
				// checked through the map.
				accessor = boxManager.GetBoxAccessor(accessor - map.indices.Length);
			}
			int i0 = map.indices[accessor];
			return i0 != -1 && encoding.IsPresent(i0);
		}

		public void SetValue(int accessor, object? val)
		{
			if (map == null)
				encoding.SetValue(accessor, val);
			else
			{
				if (accessor >= map.indices.Length)
				{
					if (accessor >= access.AccessorCount)
						throw new IndexOutOfRangeException(nameof(accessor));
					boxManager.SetBoxedValue(accessor - map.indices.Length, val);
				}
				else
				{
					int i0 = map.indices[accessor];

					// A value the encoding has no slot for forces a switch to delegation, after
					// which the original accessor is valid on the new part.
					if (i0 == -1)
					{
						BecomeDelegator();
						encoding.SetValue(accessor, val);
						return;
					}

					// Case numbers go the other way through setCases; for example, if
					// setCases[k][1] is 3, case 1 is stored as 3.
					if (i0 >= map.varBias)
						val = map.setCases[i0 - map.varBias][(int) val];
					encoding.SetValue(i0, val);
				}
				// If the write leaves the encoding without contents, the message switches to
				// delegation.
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetInt(int accessor, int val)
		{
			if (map == null)
				encoding.SetInt(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetInt(accessor, val);
					return;
				}

				if (i0 >= map.varBias)
					val = map.setCases[i0 - map.varBias][val];
				encoding.SetInt(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}

		public bool GetBoolean(int accessor)
		{
			if (map == null)
				return encoding.GetBoolean(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetBoolean(i0);
		}


		public byte GetByte(int accessor)
		{
			if (map == null)
				return encoding.GetByte(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetByte(i0);
		}


		public short GetShort(int accessor)
		{
			if (map == null)
				return encoding.GetShort(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetShort(i0);
		}


		public char GetChar(int accessor)
		{
			if (map == null)
				return encoding.GetChar(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetChar(i0);
		}


		public long GetLong(int accessor)
		{
			if (map == null)
				return encoding.GetLong(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetLong(i0);
		}


		public float GetFloat(int accessor)
		{
			if (map == null)
				return encoding.GetFloat(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetFloat(i0);
		}


		public double GetDouble(int accessor)
		{
			if (map == null)
				return encoding.GetDouble(accessor);
			int i0 = map.indices[accessor];
			if (i0 == -1)
				throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
			return encoding.GetDouble(i0);
		}


		public void SetBoolean(int accessor, bool val)
		{
			if (map == null)
				encoding.SetBoolean(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetBoolean(accessor, val);
					return;
				}
				encoding.SetBoolean(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetByte(int accessor, byte val)
		{
			if (map == null)
				encoding.SetByte(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetByte(accessor, val);
					return;
				}
				encoding.SetByte(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetShort(int accessor, short val)
		{
			if (map == null)
				encoding.SetShort(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetShort(accessor, val);
					return;
				}
				encoding.SetShort(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetChar(int accessor, char val)
		{
			if (map == null)
				encoding.SetChar(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetChar(accessor, val);
					return;
				}
				encoding.SetChar(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetLong(int accessor, long val)
		{
			if (map == null)
				encoding.SetLong(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetLong(accessor, val);
					return;
				}
				encoding.SetLong(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetFloat(int accessor, float val)
		{
			if (map == null)
				encoding.SetFloat(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetFloat(accessor, val);
					return;
				}
				encoding.SetFloat(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		public void SetDouble(int accessor, double val)
		{
			if (map == null)
				encoding.SetDouble(accessor, val);
			else
			{
				int i0 = map.indices[accessor];

				if (i0 == -1)
				{
					BecomeDelegator();
					encoding.SetDouble(accessor, val);
					return;
				}
				encoding.SetDouble(i0, val);
				if (((JSMessageData) encoding).contents == null)
					BecomeDelegator();
			}
		}


		/// <summary>
		/// Nested parts are fetched through the mapped accessor, with the caller's schema passed on
		/// unchanged.
		/// </summary>
		public JMFNativePart GetNativePart(int accessor, JMFSchema schema)
		{
			if (map == null)
				return encoding.GetNativePart(accessor, schema);
			else
			{
				int i0 = map.indices[accessor];
				if (i0 == -1)
					throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
				return encoding.GetNativePart(map.indices[accessor], schema);
			}
		}


		public JMFEncapsulation GetEncapsulation(int accessor, int modelID, JMFSchema schema)
		{
			if (map == null)
				return encoding.GetEncapsulation(accessor, modelID, schema);
			else
			{
				int i0 = map.indices[accessor];
				if (i0 == -1)
					throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
				return encoding.GetEncapsulation(i0, modelID, schema);
			}
		}


		public int GetModelID(int accessor)
		{
			if (map == null)
				return encoding.GetModelID(accessor);
			else
			{
				int i0 = map.indices[accessor];
				if (i0 == -1)
					throw new JMFUninitializedAccessException("Invalid accessor: " + accessor);
				return encoding.GetModelID(i0);
			}
		}


		/// <summary>
		/// Unassembling always converts to delegation, as long as a map remains.
		/// </summary>
		public void Unassemble()
		{
			BecomeDelegator();
		}

		/// <summary>
		/// New boxes are always created after switching to delegation, so they are created in the
		/// accessing schema's layout.
		/// </summary>
		public JMFList CreateBoxList(int accessor, object val)
		{
			if (map != null)
				BecomeDelegator();
			return encoding.CreateBoxList(accessor, val);
		}

		public JMFList CreateTupleBox(int accessor, object val)
		{
			if (map != null)
				BecomeDelegator();
			return encoding.CreateTupleBox(accessor, val);
		}
	}
}
