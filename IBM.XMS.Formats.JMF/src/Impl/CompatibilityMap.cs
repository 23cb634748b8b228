/*
 * Builds and serializes a translation table between two schemas. For each accessor of an access
 * schema, it records the matching accessor of an encoding schema. It also keeps per-variant tables
 * that translate case numbers in each direction. One constructor walks both type trees in parallel
 * through the overloaded RecordCompatibilityInfo methods, which throw JMFSchemaViolationException
 * wherever the shapes cannot be matched; the other constructor rebuilds the same fields from
 * bytes. ToEncodedForm writes the fields in the exact order the byte constructor reads them back,
 * and keeps the result in encodedForm so a map is serialized at most once.
 */
using System;
using IBM.XMS.Util;
using static IBM.XMS.Util.HashedArray;

namespace IBM.XMS.Formats.JMF.Impl
{
    /// <summary>
    /// Summary description for JSCompatibilityMap.
    /// </summary>
    internal sealed class CompatibilityMap : Element {
        /// <summary>
        /// Identifier of the access schema; it is the 8-byte long at the start of the encoded form
        /// and is also returned by Index.
        /// </summary>
        public long accessSchemaId;
        /// <summary>
        /// Indexed by access-schema accessor; each entry holds the encoding-schema accessor that
        /// answers it, or -1 when the schema constructor found no match for it.
        /// </summary>
        public int[] indices;
        /// <summary>
        /// Number of fields in the encoding schema; subtracting it from an encoding variant's
        /// accessor gives that variant's slot in setCases and getCases, so with 5 encoding fields a
        /// variant whose accessor is 7 uses slot 2.
        /// </summary>
        public int varBias;
        /// <summary>
        /// Per encoding variant slot, setCases maps access case numbers to encoding case numbers
        /// and getCases maps them back; a slot that no variant pair filled stays null and is
        /// written as -1.
        /// </summary>
        public int[][] setCases, getCases;
        public int firstBoxed = -1;
        /// <summary>
        /// Cached serialized bytes: taken from the input by the byte constructor, or built on the
        /// first call to ToEncodedForm.
        /// </summary>
        private byte[] encodedForm;

        public long Index { get { return accessSchemaId; } }
        /// <summary>
        /// Decodes a map from length bytes of frame starting at offset: the bytes are kept as the
        /// cached encoded form, the first 8 give the schema id, and the rest is a sequence of
        /// counts read by JSType.GetCount with limits passed to every read as the current position
        /// and end. The read order has to match Encode exactly.
        /// </summary>
        public CompatibilityMap(byte[] frame, int offset, int length, bool isDMF) {
            encodedForm = new byte[length];
            Array.Copy(frame, offset, encodedForm, 0, length);
            accessSchemaId = ArrayUtil.ReadLong(frame, offset);
            int[] limits = new int[]{offset + 8, offset + length};
            // Each array length read from the frame is checked against the bytes left before the
            // array is allocated, so a corrupt count raises JMFMessageCorruptionException.
            indices = new int[CheckLength(JSType.GetCount(frame, limits, isDMF), limits)];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = JSType.GetCount(frame, limits, isDMF);
            varBias = JSType.GetCount(frame, limits, isDMF);
            setCases = new int[CheckLength(JSType.GetCount(frame, limits, isDMF), limits)][];
            for (int i = 0; i < setCases.Length; i++) {
                int setCaseslen = JSType.GetCount(frame, limits, isDMF);
                // A length of -1 marks a null case table and must be tested before CheckLength,
                // which rejects any negative count.
                if (setCaseslen == -1)
                    continue;
                int[] tmp = new int[CheckLength(setCaseslen, limits)];
                for (int j = 0; j < setCaseslen; j++) tmp[j] = JSType.GetCount(frame, limits, isDMF);
                setCases[i] = tmp;
            }
            getCases = new int[CheckLength(JSType.GetCount(frame, limits, isDMF), limits)][];
            for (int i = 0; i < getCases.Length; i++) {
                int getCaseslen = JSType.GetCount(frame, limits, isDMF);
                if (getCaseslen == -1)
                    continue;
                int[] tmp = new int[CheckLength(getCaseslen, limits)];
                for (int j = 0; j < getCaseslen; j++) tmp[j] = JSType.GetCount(frame, limits, isDMF);
                getCases[i] = tmp;
            }
        }

        /// <summary>
        /// Accepts a count only from 0 up to the number of bytes remaining between limits[0] and
        /// limits[1], and throws for anything else.
        /// </summary>
        private static int CheckLength(int count, int[] limits) {
            if (count < 0 || count > limits[1] - limits[0])
                throw new JMFMessageCorruptionException("Invalid count " + count);
            return count;
        }

        /// <summary>
        /// Returns the cached bytes, building them only when none are cached; the same array is
        /// returned on every call, so a caller that changes it changes the map's encoded form.
        /// </summary>
        public byte[] ToEncodedForm() {
            if (encodedForm == null) {
                encodedForm = new byte[EncodedSize()];
                ArrayUtil.WriteLong(encodedForm, 0, accessSchemaId);
                // Counts start after the 8-byte id, so the limits pair begins at 8 and ends at the
                // buffer length, mirroring the offset plus 8 start used when decoding.
                Encode(encodedForm, new int[]{8, encodedForm.Length});
            }
            return encodedForm;
        }

        /// <summary>
        /// Writes every count in the order the byte constructor reads them: the indices length and
        /// entries, varBias, then setCases and getCases, each as a table length followed by each
        /// slot's length and entries, with -1 for a null slot.
        /// </summary>
        private void Encode(byte[] frame, int[] limits) {
            JSType.SetCount(frame, limits, indices.Length);
            for (int i = 0; i < indices.Length; i++)
                JSType.SetCount(frame, limits, indices[i]);
            JSType.SetCount(frame, limits, varBias);
            JSType.SetCount(frame, limits, setCases.Length);
            for (int i = 0; i < setCases.Length; i++) {
                int[] tmp = setCases[i];
                if (tmp == null)
                    JSType.SetCount(frame, limits, -1);
                else {
                    JSType.SetCount(frame, limits, tmp.Length);
                    for (int j = 0; j < tmp.Length; j++) JSType.SetCount(frame, limits, tmp[j]);
                }
            }
            JSType.SetCount(frame, limits, getCases.Length);
            for (int i = 0; i < getCases.Length; i++) {
                int[] tmp = getCases[i];
                if (tmp == null)
                    JSType.SetCount(frame, limits, -1);
                else { 
                    JSType.SetCount(frame, limits, tmp.Length);
                    for (int j = 0; j < tmp.Length; j++) JSType.SetCount(frame, limits, tmp[j]);
                }
            }
        }

        /// <summary>
        /// Sizes the buffer at two bytes per count: 16 covers the 8-byte id plus the four fixed
        /// counts (indices length, varBias and the two table lengths), then two bytes per index,
        /// per slot length and per case entry. For example, 3 indices, one set slot of 2 entries
        /// and one null get slot give 16+6+6+2 = 30.
        /// </summary>
        private int EncodedSize() {
            int result = 16 + 2 * indices.Length;
            for (int i = 0; i < setCases.Length; i++) {
                int[] tmp = setCases[i];
                result += 2;
                if (tmp != null)
                    result += 2 * tmp.Length;
            }
            for (int i = 0; i < getCases.Length; i++) {
                int[] tmp = getCases[i];
                result += 2;
                if (tmp != null)
                    result += 2 * tmp.Length;
            }
            return result;
        }

        /// <summary>
        /// Builds the map by comparing the two schemas' type trees from their roots. Every index
        /// starts at -1 so that access accessors with no counterpart stay unmapped, and one set
        /// slot and one get slot are reserved per encoding variant.
        /// </summary>
        public CompatibilityMap(JSchema access, JSchema encoding) {
            accessSchemaId = access.ID;
            indices = new int[access.Fields.Length + access.Variants.Length];
            varBias = encoding.Fields.Length;
            setCases = new int[encoding.Variants.Length][];
            getCases = new int[setCases.Length][];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = -1;
            RecordCompatibilityInfo(access.JMFType, access,
                                    encoding.JMFType, encoding);
        }

        /// <summary>
        /// Always throws, naming the access side first and the encoding side second.
        /// </summary>
        private static void Violation(JMFType from, JMFType to) {
            throw new JMFSchemaViolationException(
                from.FeatureName + " not compatible with " + to.FeatureName);
        }

        /// <summary>
        /// Dispatches on the access type's kind. Each kind pairs only with the same kind in the
        /// encoding, an encoding variant is tried as a deleting variant, and anything else is a
        /// violation. An access variant facing a non-variant is tried the same way with the roles
        /// swapped, and an access type of any other kind is passed over without recording or
        /// throwing.
        /// </summary>
        private void RecordCompatibilityInfo(JMFType access, JSchema accSchema,
                                             JMFType encoding, JSchema encSchema) {
            if (access is JSPrimitive) {
                if (encoding is JSPrimitive)
                    RecordCompatibilityInfo((JSPrimitive) access, accSchema,
                                            (JSPrimitive) encoding, encSchema);
                else if (encoding is JSVariant)
                    CheckForDeletingVariant(access, (JSVariant) encoding, false, accSchema, encSchema);
                else
                    Violation(access, encoding);
            } else if (access is JSEnum) {
                if (encoding is JSEnum)
                    RecordCompatibilityInfo((JSEnum) access, accSchema,
                                            (JSEnum) encoding, encSchema);
                else if (encoding is JSVariant)
                    CheckForDeletingVariant(access, (JSVariant) encoding, false, accSchema, encSchema);
                else
                    Violation(access, encoding);
            } else if (access is JSDynamic) {
                // Dynamic fields get no further structural check; only their accessors are paired.
                if (encoding is JSDynamic) 
                    RecordOnePair((JSField) access, accSchema,
                                  (JSField) encoding, encSchema);
                else if (encoding is JSVariant)
                    CheckForDeletingVariant(access, (JSVariant) encoding, false, accSchema, encSchema);
                else
                    Violation(access, encoding);
            } else if (access is JSRepeated) {
                // Repeated types match through their item types; the repeated wrapper itself gets
                // no entry of its own here.
                if (encoding is JSRepeated) 
                    RecordCompatibilityInfo(((JSRepeated) access).ItemType, accSchema,
                                            ((JSRepeated) encoding).ItemType, encSchema);
                else if (encoding is JSVariant)
                    CheckForDeletingVariant(access, (JSVariant) encoding, false, accSchema, encSchema);
                else
                    Violation(access, encoding);
            } else if (access is JSTuple) {
                if (encoding is JSTuple)
                    RecordCompatibilityInfo((JSTuple) access, accSchema,
                                            (JSTuple) encoding, encSchema);
                else if (encoding is JSVariant)
                    CheckForDeletingVariant(access, (JSVariant) encoding, false, accSchema, encSchema);
                else
                    Violation(access, encoding);
            } else if (access is JSVariant) {
                JSVariant aVar = (JSVariant) access;
                if (encoding is JSVariant) {
                    JSVariant eVar = (JSVariant) encoding;
                    RecordCompatibilityInfo(aVar, accSchema,
                                            eVar, encSchema);
                } else
                    CheckForDeletingVariant(encoding, aVar, true, accSchema, encSchema);
            }
        }

        private void RecordCompatibilityInfo(JSPrimitive access, JSchema accSchema,
                                             JSPrimitive encoding, JSchema encSchema) {
            // Primitives are compatible only when their type codes are equal.
            if (access.TypeCode == (encoding.TypeCode))
                RecordOnePair(access, accSchema, encoding, encSchema);
            else
                Violation(access, encoding);
        }

        private void RecordCompatibilityInfo(JSEnum access, JSchema accSchema,
                                             JSEnum encoding, JSchema encSchema) {
            // Enums are compatible only when they have the same number of enumerators; nothing
            // else about them is compared here.
            if (access.EnumeratorCount == (encoding.EnumeratorCount))
                RecordOnePair(access, accSchema, encoding, encSchema);
            else
                Violation(access, encoding);
        }

        /// <summary>
        /// Records that the access field's accessor is served by the encoding field's accessor; an
        /// access accessor at or beyond indices.Length is skipped and nothing is stored for it.
        /// </summary>
        private void RecordOnePair(JSField access, JSchema accSchema,
                                   JSField encoding, JSchema encSchema) {
            int accAcc = access.GetAccessor(accSchema);
            if (accAcc >= indices.Length) return;
            indices[accAcc] = encoding.GetAccessor(encSchema);
        }

        /// <summary>
        /// True only for a tuple with zero fields; any other type, including a variant, counts as
        /// not empty.
        /// </summary>
        private bool IsEmpty(JMFType toTest) {
            return ((toTest is JSTuple) && (((JSTuple) toTest).FieldCount == 0));
        }

        /// <summary>
        /// Lets a non-variant match a variant of exactly two cases whose case 1 is an empty tuple,
        /// by matching the non-variant against case 0 with the access and encoding roles kept in
        /// place. Any other variant shape throws, with the arguments ordered so the access side is
        /// named first.
        /// </summary>
        private void CheckForDeletingVariant(JMFType nonVar, JSVariant var, bool varIsAccess,
                                             JSchema accSchema, JSchema encSchema) {
            if (var.CaseCount != 2) { 
                // deleting variant shows up in the guise of a two variant
                if (varIsAccess) {
                    Violation(var, nonVar);
                } else {
                    Violation(nonVar, var);
                }
            } else {
                if (IsEmpty(var.GetCase(1))) { 
                    // this is the other part of the two variant deal
                    JMFType type1 = var.GetCase(0);
                    if (varIsAccess) {
                        RecordCompatibilityInfo(type1, accSchema, nonVar, encSchema);
                    } else {
                        RecordCompatibilityInfo(nonVar, accSchema, type1, encSchema);
                    }
                } else {
                    if (varIsAccess) {
                        Violation(var, nonVar);
                    } else {
                        Violation(nonVar, var);
                    }
                }
            }
        }

        private void RecordCompatibilityInfo(JSVariant access, JSchema accSchema,
                                             JSVariant encoding, JSchema encSchema) {
            // Box accessors must agree. When both are present, the access box accessor maps to the
            // encoding one; exactly one present is a violation; when neither is present, the
            // variants' own accessors are paired.
            int accBoxAcc = access.GetBoxAccessor(accSchema);
            int encBoxAcc = encoding.GetBoxAccessor(encSchema);
            if ((accBoxAcc != -1) && (encBoxAcc != -1)) {
                if (accBoxAcc < indices.Length)
                    indices[accBoxAcc] = encBoxAcc;
            } else if ((accBoxAcc != -1) || (encBoxAcc != -1)) {
                Violation(access, encoding);
            } else {
                RecordOnePair(access, accSchema,
                              encoding, encSchema);
            }

            int accCases = access.CaseCount;
            int encCases = encoding.CaseCount;
            // Differing case counts are allowed only when case 0 of both variants is an empty
            // tuple.
            if ((accCases != encCases)) {
                if (!IsEmpty(access.GetCase(0)) || !IsEmpty(encoding.GetCase(0))) {
                    Violation(access, encoding);
                }
            }
            // Slot of the encoding variant in the case tables; a slot at or beyond getCases.Length
            // is not recorded, and trIndices then stays null.
            int bias = encoding.GetAccessor(encSchema) - varBias;
            int[] trIndices = null;
            int[] revTrIndices = null;
            if (bias < getCases.Length) {
                getCases[bias] = revTrIndices = new int[encCases];
                setCases[bias] = trIndices    = new int[accCases];
            }
            // Only the common prefix of cases is mapped, each case number to itself, and each pair
            // is compared recursively; entries past the prefix keep the default 0. For example, 3
            // access cases against 2 encoding cases give setCases [0,1,0] and getCases [0,1].
            for (int i = 0; i < ((accCases>encCases)?encCases:accCases); i++) {
                if (trIndices != null) {
                    trIndices[i] = i;
                    revTrIndices[i] = i;
                }
                RecordCompatibilityInfo(access.GetCase(i), accSchema,
                                        encoding.GetCase(i), encSchema);
            }
        }

        /// <summary>
        /// Pairs fields position by position up to the shorter tuple's length; the longer tuple's
        /// extra fields must each pass CheckExtraFields, or the schemas are incompatible.
        /// </summary>
        private void RecordCompatibilityInfo(JSTuple access, JSchema accSchema,
                                             JSTuple encoding, JSchema encSchema) {
            int accFC = access.FieldCount;
            int encFC = encoding.FieldCount;
            int fieldCount = accFC<encFC?accFC:encFC;
            if (accFC > fieldCount) {
                CheckExtraFields(access, fieldCount, accFC);
            } else if (encFC > fieldCount) {
                CheckExtraFields(encoding, fieldCount, encFC);
            }
            for (int i = 0; i < fieldCount; i++) {
                RecordCompatibilityInfo(access.GetField(i), accSchema,
                                        encoding.GetField(i), encSchema);
            }
        }
        /// <summary>
        /// Checks fields from startCol up to count, exclusive, and throws for the first one that is
        /// not a variant whose case 0 is an empty tuple.
        /// </summary>
        private static void CheckExtraFields(JSTuple tuple, int startCol, int count) {
            for (int i=startCol; i<count; i++) {
                JMFType type = tuple.GetField(i);
                if (type is JSVariant) {
                    JMFType type0 = ((JSVariant)type).GetCase(0);
                    if (type0 is JSTuple && ((JSTuple)type0).FieldCount == 0) {
                        continue;
                    }
                }
                throw new JMFSchemaViolationException(type.FeatureName + " not defaulting variant");
            }
        }
    }

}
