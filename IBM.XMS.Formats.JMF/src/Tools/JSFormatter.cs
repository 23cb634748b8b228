/*
 * Produces plain-text diagnostic dumps of JMF schemas and of messages encoded with them. For a
 * schema, a multiChoice value is turned into a MessageMap, and the map's variant choices and field
 * offsets are printed. SchemaBook repeats this for every multiChoice value of the schema and of
 * each boxed variant's schema. For a message or native part, the text comes from a recursive walk:
 * Format(builder, part) prints variants and then fields. FormatValue goes back into parts and
 * lists, adding two spaces of indent at each level. Entry and exit are traced through the shared
 * trace component only when entry tracing is enabled.
 */
using System;
using System.IO;					   
using System.Text;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF.Tools
{
	using SupportClass = IBM.XMS.Util.SupportClass;
	using JMFNativePart = IBM.XMS.Formats.JMF.JMFNativePart;
	using JMFSchema = IBM.XMS.Formats.JMF.JMFSchema;
	using JMFMessage = IBM.XMS.Formats.JMF.JMFMessage;
	using TraceComponent = IBM.XMS.Util.TraceComponent;
	using Tr = IBM.XMS.Util.Tr;
	
	
	//
	// This static textual JMF formatter turns variants and messages into textual
	// dumps, for diagnostic purposes.
	//
	public sealed class JSFormatter
	{
		/// <summary>
		/// Shared trace component for this class; every Tr.Entry/Tr.Exit call below is guarded by
		/// its EntryEnabled flag, so tracing costs nothing when it is off.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(JSFormatter), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
		public JSFormatter()
		{
		}
		
		/// <summary>
		/// Writes a header with the map's multiChoice code and offset-table size, then one line per
		/// variant that has a selected case, then one line per field that has a remap;
		/// map.choiceCodes parallels the schema's Variants and map.fields parallels its Fields,
		/// index for index.
		/// </summary>
		internal static String Format(MessageMap map, JMFSchema schema)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Format");
			StringBuilder ans = new StringBuilder();
			JSVariant[] vs = ((JSchema) schema).Variants;
			JSField[] fs = ((JSchema) schema).Fields;
			
			ans.Append("MultiChoice Code=").Append(map.multiChoice);
			ans.Append(", Offset Table Size=").Append(map.offsetsNeeded);
			ans.Append("\nVariant settings:\n");
			for (int i = 0; i < map.choiceCodes.Length; i++)
			{
				int selectedChoice = map.choiceCodes[i];
				// A choice code of -1 marks a variant with no selected case in this map, so it
				// gets no line.
				if (selectedChoice == -1)
					continue;
				JSVariant v = vs[i];
				String cName = v.GetCase(selectedChoice).FeatureName;
				// A case without a feature name is shown by its index, so selected case 2 prints
				// as "[2]".
				if (cName == null || cName.Length == 0)
				{
					cName = "[" + selectedChoice + "]";
				}
				ans.Append(" ").Append(GetUsefulName((JSchema) schema, v)).Append("=").Append(cName).Append("\n");
			}
			
			ans.Append("Field offsets:\n");
			for (int i = 0; i < map.fields.Length; i++)
			{
				MessageMap.Remap r = map.fields[i];
				// A null remap means the field has no offset entry in this map, so it is left out
				// of the listing.
				if (r == null)
				{
					continue;
				}
				JSField f = fs[i];
				ans.Append(" ");
				ans.Append(GetUsefulName((JSchema) schema, f));
				ans.Append("(").Append(GetUsefulType(f)).Append(")");
				ans.Append(": ").Append(Format(r));
				ans.Append("\n");
			}
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Format");
			return ans.ToString();
		}
		
		/// <summary>
		/// An empty path name is shown as "&lt;root&gt;".
		/// </summary>
		private static String GetUsefulName(JSchema schema, JSField field)
		{
			String nm = schema.GetPathName(field);
			if (nm.Length == 0)
            {
                nm = "<root>";
            }
            return nm;
        }
		
		/// <summary>
		/// The loop runs Indirection + 1 times, so Indirection 0 gives "List of " once, Indirection
		/// 1 gives it twice, and -1 gives no prefix.
		/// </summary>
		private static String GetUsefulType(JSField field)
		{
			String assorter = "";
			for (int i = 0; i < field.Indirection + 1; i++)
			{
				assorter += "List of ";
			}
			if (field is JSEnum)
			{
				return assorter + "Enum";
			}
			if (field is JSDynamic)
			{
				return assorter + "Dynamic";
			}
			if (field is JSVariant)
			{
				return assorter + "Variant Box";
			}
			// Any field that is not an enum, dynamic or variant is cast to JSPrimitive and
			// described by its XSD type name.
			return assorter + ((JSPrimitive) field).XSDTypeName;
		}
		
		/// <summary>
		/// Renders a remap as an optional offset-table index plus a fixed increment: offsetIndex 3
		/// and fixedIncr 8 give "[3]+8", while offsetIndex -1 and fixedIncr 4 give just "+4".
		/// </summary>
		private static String Format(MessageMap.Remap remap)
		{
			String result = "";
			if (remap.offsetIndex > - 1)
			{
				result = result + "[" + remap.offsetIndex + "]";
			}
			result = result + "+" + remap.fixedIncr;
			return result;
		}

        //
        // Given the schema, this formats the variants in the message bodymap.
        // Return a text representation of the message.
	    public static String Format(JMFSchema schema, BigInteger multiChoice)
        {
            // Builds the map for this one multiChoice value and formats it against the same
            // schema.
            return Format(new MessageMap((JSchema) schema, multiChoice), schema);
        }

        //
        // Given a schema and a bodymap, we will find the view that matches and
        // format the schema.  "box" should be the name of a variant that is
        // unique in this schema.  The variant gives us the selector for 
        // formatting the multiChoice as a tree.
	    public static String Format(
	        JMFSchema schema, 
	        String box, 
	        BigInteger multiChoice)
	    {
	        // Each lookup step returns null when it fails: the name has no accessor, its field is
	        // not a variant, the variant has no BoxedBy, or that has no boxed schema.
	        int accessor = schema.GetAccessor(box);
	        if (accessor == -1)
            {
                return null;
            }
            JMFFieldDef def = schema.GetFieldDef(accessor);
	        if (!(def is JSVariant))
            {
                return null;
            }
            // The schema printed is the one boxed by the variant's BoxedBy, not the top-level
            // schema.
            JSVariant variant = ((JSVariant) def).BoxedBy;
	        if (variant == null)
            {
                return null;
            }
            JSchema vus = (JSchema) variant.Boxed;
	        if (vus == null)
            {
                return null;
            }
            return Format(vus, multiChoice);
	    }

        //
        // Formats all the variants in the schema
	    public static void SchemaBook(JMFSchema schema, System.IO.StreamWriter wtr)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SchemaBook");
            // The header names the schema via the private Format(JMFSchema), which gives its name
            // and its ID in hex.
            wtr.WriteLine("Schema Book for " + Format(schema));
            wtr.WriteLine();
            PrintBook((JSchema) schema, wtr);
            JSField[] bx = ((JSchema) schema).Fields;
            // After the top-level maps, each variant field in the schema adds a section with all
            // maps of its boxed schema.
            for (int i =0; i < bx.Length; i++)
                {
                    if (bx[i] is JSVariant)
                        {
                            JSVariant box = (JSVariant) bx[i];
                            wtr.WriteLine("Maps for boxed variant " 
                                + schema.GetPathName(box));
                            wtr.WriteLine();
                            PrintBook((JSchema) box.Boxed, wtr);
                        }
                }
            if (tc.EntryEnabled) Tr.Exit(tc, "SchemaBook");
        }

        //
        // For all the variants of this schema, create the offset table
        // and print an explanation.
	    private static void PrintBook(JSchema schema, System.IO.StreamWriter wtr)
	    {
	        // Enumerates every multiChoice value from zero up to MultiChoiceCount - 1 as a
	        // BigInteger, so the output has one map per value and grows with that count.
	        for (BigInteger j = BigInteger.Zero; 
	            j < ((JSType) schema.JMFType).MultiChoiceCount;
	            j++)
            {
                MessageMap map = new MessageMap(schema, j);
                wtr.WriteLine(Format(map, schema));
                wtr.WriteLine();
            }
	    }

	    // Try to format message, catch JMFException and return string of it
	    public static String Format(JMFMessage msg)
	    {
            // Returns text in all cases: a JMFException anywhere in the walk appends the exception
            // to whatever text was already built.
            if (tc.EntryEnabled) Tr.Entry(tc, "Format(JMFMessage)");
	        StringBuilder builder = new StringBuilder();
	        try
	        {
	            builder.Append("JMFMessage: JMF version=" + msg.JMFEncodingVersion);
	            JMFSchema[] schemata = msg.Schemata;
	            JMFSchema eSchema = msg.EncodingSchema;
	            // The first schema is reported as the message's own schema; any further schemata
	            // are listed on an "Also uses" line.
	            builder.Append(", Schema=" + Format(schemata[0]) + "\n");

	            if (schemata.Length > 1)
	            {
	                builder.Append("Also uses:");
	                for (int i = 1; i < schemata.Length; i++)
	                {
	                    builder.Append(" " + Format(schemata[i]));
	                }
	                builder.Append("\n");
	            }

	            builder.Append("Length=");
	            // Any exception from EncodedLength is written into the text rather than rethrown,
	            // so the variant and field dump still follows.
	            try
	            {
	                builder.Append(msg.EncodedLength + "\n");
	            }
	            catch (Exception t)
	            {
	                builder.Append("EncodedLength.get failed, Exception: ");
	                builder.Append(t.ToString() + "\n");
	            }

	            Format(builder, msg, "  ");

	            return builder.ToString();
	        }
	        catch (JMFException e)
	        {
	            builder.Append("\nMessage probably corrupted. Exception: ");
	            builder.Append(e.ToString());
	            return builder.ToString();
	        }
            finally
            {
                // Runs on both the normal and the exception return, so exit tracing always pairs
                // with the entry above.
                if (tc.EntryEnabled) Tr.Exit(tc, "Format(JMFMessage)");
	        }
	    }

	    public static String Format(JMFNativePart part)
	    {
	        StringBuilder builder = new StringBuilder();
	        builder.Append("JMFNativePart: Schema="
	                       + Format(part.EncodingSchema) + "\n");

	        Format(builder, part, "  ");

	        return builder.ToString();
	    }

	    private static String Format(JMFSchema schema)
	    {
	        // The 64-bit schema ID is written into 8 bytes and shown in hex after the name, as
	        // Name(hex).
	        byte[] bytes = new byte[8];
	        ArrayUtil.WriteLong(bytes, 0, schema.ID);
	        return schema.Name + "(" + Hex.ToString(bytes) + ")";
	    }

	    private static void Format(StringBuilder ans, JMFNativePart part, String indent)
	    {
	        JSchema schema = (JSchema) part.JMFSchema;
	        JSField[] fields = schema.Fields;

	        // Variant values are stored in the part after the fields, so variant i is read at
	        // index fields.Length + i; that count is passed as the bias.
	        FormatVariants(ans, part, fields.Length, schema.Variants, indent);
	        FormatFields(ans, part, fields, indent);
	    }

	    private static void FormatVariants(StringBuilder ans, JMFNativePart part, 
	                                       int bias, JSVariant[] vars, String indent)
	    {
            if (tc.EntryEnabled) Tr.Entry(tc, "FormatVariants");
	        JSchema schema = (JSchema) part.JMFSchema;
	        ans.Append(indent).Append("Variants:\n");
	        for (int i = 0; i < vars.Length; i++)
	        {
	            if (part.IsPresent(bias + i))
	            {
	                JSVariant var = vars[i];
	                String name = schema.GetPathName(var);
	                if (name == null || name.Length == 0) name = "<unnamed>";
	                ans.Append(indent).Append(name).Append("=");
	                // The variant's stored int selects the case; its feature name is printed if it
	                // has one, otherwise the raw stored value is printed.
	                String cName = var.GetCase(part.GetInt(bias + i)).FeatureName; 
	                if (cName != null && cName.Length > 0)
	                {
	                    ans.Append(cName);
	                }
	                else {
	                    ans.Append(part.GetValue(bias + i));
	                }
	                ans.Append("\n");
	            }
	        }
            if (tc.EntryEnabled) Tr.Exit(tc, "FormatVariants");
	    }

	    private static void FormatFields(StringBuilder ans, JMFNativePart part, 
	                                     JSField[] fields, String indent)
	    {
            if (tc.EntryEnabled) Tr.Entry(tc, "FormatFields");
	        JSchema schema = (JSchema) part.JMFSchema;
	        ans.Append(indent).Append("Fields:\n");
	        for (int i = 0; i < fields.Length; i++)
	        {
	            if (part.IsPresent(i))
	            {
	                String name = schema.GetPathName(fields[i]);
	                if (name == null || name.Length == 0) name = "<unnamed>";
	                ans.Append(indent).Append(name).Append("=");
	                // FormatValue ends the line itself, and nested parts or lists continue on the
	                // following lines.
	                FormatValue(ans, part.GetValue(i), indent);
	            }
	        }
            if (tc.EntryEnabled) Tr.Exit(tc, "FormatFields");
	    }

	    private static void FormatValue(StringBuilder ans, Object val, String indent) 
	    {
            if (tc.EntryEnabled) Tr.Entry(tc, "FormatValue");
	        // Nested parts and lists get a header line and recurse two spaces deeper; every other
	        // value is written on the current line followed by a newline.
	        if (val is JMFNativePart)
	        {
	            JMFNativePart vans = (JMFNativePart) val;
	            ans.Append("JMFNativePart, Schema=")
	                .Append(Format(vans.EncodingSchema))
	                .Append(":\n");

	            Format(ans, vans, indent + "  ");
	        }
	        else if (val is JMFList) 
	        {
	            JMFList list = (JMFList) val;
	            ans.Append("JSList, size=").Append(list.Count).Append(":\n");

	            Format(ans, list, indent + "  ");
	        }
	        else 
	        {
	            if (val is DateTime)
	            {
	                // Dates use SupportClass's date/time formatting in the current culture, so the
	                // output depends on the machine's locale.
	                ans.Append(SupportClass.FormatDateTime(SupportClass.GetDateTimeFormatInstance(2, 2, System.Globalization.CultureInfo.CurrentCulture), (DateTime)val));
	            }

	            else if (val is byte[])
	            {
	                // Byte arrays are rendered in hex rather than through their type name.
	                ans.Append(Hex.ToString((byte[])val));
	            }
	            else
	            {
	                ans.Append(val);
	            }
	            ans.Append("\n");
	        }
            if (tc.EntryEnabled) Tr.Exit(tc, "FormatValue");
	    }
	    
	    /// <summary>
	    /// Prints each element on its own line prefixed with its index, such as "[0] ", and marks
	    /// absent elements with "&lt;missing&gt;".
	    /// </summary>
	    private static void Format(StringBuilder ans, JMFList list, String indent)
	    {
	        if (tc.EntryEnabled) Tr.Entry(tc, "Format(StringBuilder,JMFList,String)");
	        for (int i = 0; i < list.Count; i++)
	        {
	            ans.Append(indent).Append("[").Append(i).Append("] ");
	            if (list.IsPresent(i)) 
	            {
	                FormatValue(ans, list[i], indent);
	            }
	            else
	            {
	                ans.Append("<missing>\n");
	            }
	        }
	        if (tc.EntryEnabled) Tr.Exit(tc, "Format(StringBuilder,JMFList,String)");
	    }
	}
}
