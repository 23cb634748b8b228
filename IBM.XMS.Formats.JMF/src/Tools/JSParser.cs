using System;
using System.Collections;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
	public class JSParser
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Formats.JMF.Tools.JSParser), TraceConstants.MSG_GROUP, TraceConstants.MSG_BUNDLE);
		
		private static JMFRegistry jmfRegistry = JMFRegistryFactory.Instance;
		
		private SymbolReader symbolReader;
		
		private IDictionary dangleRefs;
		
		private JSParser(System.IO.TextReader rdr)
		{
			symbolReader = new SymbolReader(rdr);
			this.dangleRefs = new System.Collections.Hashtable();
		}
		
		public static JMFType Parse(string filename)
		{
			JMFType schema;
			
			if (tc.EntryEnabled) Tr.Entry(tc, "Parse", new object[]{filename});
			
			System.IO.FileStream input = null;
			try
			{
				// OpenRead throws instead of returning null, and its IO exceptions derive from
				// SystemException, so the catch below reports them.
				input = System.IO.File.OpenRead(filename);
				if (input == null)
				{
					throw new JMFSchemaFormatException("Unable to open schema file " + filename + ".");
				}
				System.IO.StreamReader reader = new System.IO.StreamReader(input);
				schema = Parse(reader);
			}
			catch (System.SystemException e)
			{
				// Only the message of the cause is kept; the original exception is not chained.
				throw new JMFSchemaFormatException("Unable to open schema file " + filename + ". The cause was " + e.Message);
			}
			finally
			{
				// The stream is closed whether parsing succeeds or fails.
				if (input != null)
					input.Close();
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "Parse", new object[]{schema});
			
			return schema;
		}
		
		public static JMFType Parse(System.IO.TextReader rdr)
		{
			JMFType current;
			if (tc.EntryEnabled) Tr.Entry(tc, "Parse", new object[]{rdr});
			
			// Only a null reader is rejected here; an empty reader fails later, when the first
			// type is expected.
			if (rdr == null)
			{
				throw new JMFSchemaFormatException("Schema text should not be empty.");
			}
			JSParser parser = new JSParser(rdr);
			current = parser.ParseSchema();
			
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Parse", new object[]{current});
			return current;
		}
		
		/*JMFType
		ParseSchema
		
		Desc :	start point for parsing a schema
		Arg :	none
		Ret  :	the schema and all defined fields
		*/
		private JMFType ParseSchema()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseSchema");
			JMFType outerSchema = null;
			JMFType innerSchema = null;
			IDictionary produced = new System.Collections.Hashtable();
			
			// The first declaration is the one returned; any later comma-separated declarations
			// only serve as targets for named references.
			outerSchema = ParseTypeDecl();
			// Declarations are keyed by feature name, so two declarations with the same name,
			// including two unnamed ones, make Add throw.
			produced.Add(outerSchema.FeatureName, outerSchema);
			
			Symbol theSymbol = symbolReader.GrabSymbol();
			while (theSymbol == Symbol.COMMA)
			{
				innerSchema = ParseTypeDecl();
				produced.Add(innerSchema.FeatureName, innerSchema);
				theSymbol = symbolReader.GrabSymbol();
			}
			// Anything left after the last declaration other than end of input is a syntax error.
			if (theSymbol != Symbol.EOF)
			{
				throw new JMFSchemaFormatException("Expecting ',' to separate type declarations or end of input source but was " + theSymbol.Name);
			}
			
			// References are resolved only after every declaration is read, so a reference may
			// name a type declared later in the text.
			System.Collections.IDictionaryEnumerator cursor = dangleRefs.GetEnumerator();
			while (cursor.MoveNext())
			{
				System.String refname = (System.String) cursor.Key;
				JMFType target = (JMFType) produced[refname];
				if (target != null)
				{
					foreach (JMFDynamicType dynamicRef in (ArrayList) cursor.Value)
						dynamicRef.ExpectedType = target;
				}
				else
				{
					// An unresolved reference fails the whole parse instead of leaving a dynamic
					// type with no expected type.
					throw new JMFSchemaFormatException("Unable to resolve reference type" + refname + ".");
				}
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseSchema", new object[]{outerSchema});
			return outerSchema;
		}
		
		/*
		JMFType
		 ParseTypeDecl()
		Desc :	defines either types that need a name and
		those that an be either named or not.
		Arg :	none
		Ret  :	the last parsed field
		*/
		private JMFType ParseTypeDecl()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseTypeDecl");
			JMFType fieldBlock = null;
			System.String featureName = "";
			
			// parse the header info.
			int thePriority = - 1;
			
			Symbol theSymbol = symbolReader.PeekSymbol();
			IdentifierSymbol theIdentifierSymbol = theSymbol as IdentifierSymbol;
			if (theIdentifierSymbol != null)
			{
				TypeCodeType typeCode = PrimitiveTypeMapping.GetCode(theIdentifierSymbol.Name);
				// A known primitive name or the dynamic keyword starts a type directly; any other
				// identifier is read as a field name followed by ':'.
				if (typeCode != (TypeCodeType) (- 1) || theIdentifierSymbol.IsDynamicType())
				{
					fieldBlock = ParseType();
				}
				else
				{
					featureName = ParseName();
				}
			}
			
			// Reached when no name was read, or when the declaration starts with a bracket, brace,
			// angle or array symbol rather than an identifier.
			if (fieldBlock == null)
				fieldBlock = ParseType();
			
			// A priority is optional and follows the type, as in "name: int(3)".
			theSymbol = symbolReader.PeekSymbol();
			if (theSymbol == Symbol.LPAREN)
			{
				thePriority = ParsePriority();
			}
			
			// An empty name means the declaration was unnamed, so the type keeps whatever feature
			// name it already has.
			if (featureName.Length > 0)
			{
				fieldBlock.FeatureName = featureName;
			}
			// Minus one marks "no priority given", so the type keeps its default priority.
			if (thePriority != - 1)
			{
				fieldBlock.SetPriority(thePriority);
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseTypeDecl", new object[]{fieldBlock});
			return fieldBlock;
		}
		
		/*
		String
		ParseName()
		
		Desc :		parsing a box record field name followed by a psuedocolon
		Arg :		none
		Ret  :		the box record field name
		*/
		private System.String ParseName()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseName");
			Symbol theSymbol;
			
			System.String result = ParseIdentifier(); 
			
			theSymbol = symbolReader.GrabSymbol();
			if (theSymbol != Symbol.COLON)
			{
				throw new JMFSchemaFormatException("Expecting ':' to terminate a field name but was " + theSymbol.Name + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseName", new object[]{result});
			return result;
		}
		
		/*
		Field
		
		ParseType()
		
		Desc :		analyzes the first section of a field definition
		and based on that value calls the proper routine
		Arg :		none
		Ret  :		an outermost field block.
		*/
		private JMFType ParseType()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseType");
			JMFType result = null;
			Symbol theSymbol;
			
			theSymbol = symbolReader.PeekSymbol();
			
			if (theSymbol == Symbol.LARRAY)
			{
				result = ParseArray();
			}
			else if (theSymbol == Symbol.LBRACE)
			{
				result = ParseVariant();
			}
			else if (theSymbol == Symbol.LBRACKET)
			{
				result = ParseTuple();
			}
			else if (theSymbol == Symbol.LANGLE)
			{
				result = ParseRef();
			}
			else
			{
				// We need to know the first primitive type symbol of the message if it exists.
				
				IdentifierSymbol identifierSymbol = theSymbol as IdentifierSymbol;
				if (identifierSymbol != null)
				{
					if (identifierSymbol.IsDynamicType())
					{
						result = ParseDynamic();
					}
					else
					{
						result = ParsePrimitive(identifierSymbol);
					}
				}
				else
				{
					throw new JMFSchemaFormatException("Expecting a field type descriptor: " + theSymbol + ".");
				}
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseType", new object[]{result});
			return result;
		}
		
		private JMFType ParseTuple()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseTuple", null);
			
			// Throw away the LBRACKET symbol.
			symbolReader.GrabSymbol();
			
			JMFTupleType result = jmfRegistry.CreateJMFTupleType();
			
			JMFType fieldBlock;
			
			Symbol theSymbol = symbolReader.PeekSymbol();
			// An empty tuple "[]" is allowed; its closing bracket is consumed here, and theSymbol
			// still holds RBRACKET for the check below.
			if (theSymbol != Symbol.RBRACKET)
			{
				do 
				{
					fieldBlock = ParseTypeDecl();
					result.AddField(fieldBlock);
					// Fields are separated by commas, and the first symbol that is not a comma
					// must close the tuple.
					theSymbol = symbolReader.GrabSymbol();
				}
				while (theSymbol == Symbol.COMMA);
			}
			else
			{
				// consume the "]"
				symbolReader.GrabSymbol();
			}
			if (theSymbol != Symbol.RBRACKET)
			{
				throw new JMFSchemaFormatException("Expecting ']' to terminate a tuple type  but was " + theSymbol.Name + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseTuple", new object[]{result});
			return result;
		}
		
		/*
		JMFType
		
		ParseArray() *
		Desc :	analyzes an array type definition.
		Arg :	none
		Ret  :	the array type definition parsed.
		*/ 
		private JMFType ParseArray()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseArray");
			
			// Throw away the LARRAY token.
			symbolReader.GrabSymbol();
			
			JMFRepeatedType result = jmfRegistry.CreateJMFRepeatedType();
			
			Symbol theSymbol;
			
			// The array item is a full declaration, so it may carry its own name and priority.
			JMFType field = ParseTypeDecl();
			
			result.ItemType = field;
			
			theSymbol = symbolReader.GrabSymbol();
			if (theSymbol != Symbol.RARRAY)
			{
				throw new JMFSchemaFormatException("Expecting ')*' to terminate array type but was " + theSymbol.Name + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseArray", new object[]{result});
			return result;
		}
		
		/*
		int
		
		parsePriority()
		
		Arg :	none
		Ret  :	Priority definition.
		*/
		private int ParsePriority()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParsePriority");
			Symbol theSymbol;
			int result;
			
			// Throw away LPAREN symbol.
			symbolReader.GrabSymbol();
			
			theSymbol = symbolReader.GrabSymbol();
			
			NumericSymbol numericSymbol = theSymbol as NumericSymbol;
			if (numericSymbol == null)
			{
				throw new JMFSchemaFormatException("Expecting numeric field priority value but was " + theSymbol + ".");
			}
			theSymbol = symbolReader.GrabSymbol();
			if (theSymbol != Symbol.RPAREN)
			{
				throw new JMFSchemaFormatException("Expecting ')' to terminate a field priority but was " + theSymbol.Name + ".");
			}
			else
			{        
				result = numericSymbol.Number;
			}
			// Only the upper bound needs checking, because the reader builds numbers from digits
			// alone and cannot yield a negative value.
			if (result > 9)
			{
				throw new JMFSchemaFormatException("Field priority must be from 0 to 9 only not" + result + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParsePriority", new object[]{result});
			return result;
		}
		
		/*
		String
		
		parseIdentifier()
		
		Arg :	none
		Ret  :	the identifier name.
		*/
		private System.String ParseIdentifier()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseIdentifier");
			Symbol symbol = symbolReader.GrabSymbol();
			IdentifierSymbol identifierSymbol = symbol as IdentifierSymbol;
			if (identifierSymbol == null)
			{
				throw new JMFSchemaFormatException("Expecting an identifier name not " + symbol + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseIdentifier", new object[]{identifierSymbol.Name});
			return identifierSymbol.Name;
		}
		
		/*
		*
		* A new dynamic jmf type.
		*/
		private JMF.JMFType ParseDynamic()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseDynamic");
			
			// Throw away the symbol.
			symbolReader.GrabSymbol();
			
			JMFType result = jmfRegistry.CreateJMFDynamicType();
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseDynamic", new object[]{result});
			return result;
		}
		
		/*
		*
		* A reference type.
		*/
		private JMF.JMFType ParseRef()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseRef");
			
			// Throw away the symbol.
			symbolReader.GrabSymbol();
			
			JMFDynamicType result = jmfRegistry.CreateJMFDynamicType();
			System.String refName = ParseIdentifier();
			// A reference name may appear more than once in a schema, so every reference to the
			// same name is kept in one list.
			ArrayList refs = (ArrayList) dangleRefs[refName];
			if (refs == null)
			{
				refs = new ArrayList();
				dangleRefs.Add(refName, refs);
			}
			refs.Add(result);
			
			Symbol theSymbol = symbolReader.GrabSymbol();
			if (theSymbol != Symbol.RANGLE)
			{
				throw new JMFSchemaFormatException("Expecting '>' to terminate a reference type but was " + theSymbol.Name + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseRef", new object[]{result});
			return result;
		}
		
		/// Description : Analyzes a primitive field definition and returns it as
		/// something so that further processing can happen on it.
		/// Arg         : symbol to use as field definition
		/// Ret          : primitive field object as an extended Element
		private JMF.JMFType ParsePrimitive(IdentifierSymbol symbol)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParsePrimitive");
			System.String typeName = symbol.Name;
			// Throw away the type symbol.
			symbolReader.GrabSymbol();
			
			JMFPrimitiveType primitiveType = jmfRegistry.CreateJMFPrimitiveType();
			
			TypeCodeType typeCode = PrimitiveTypeMapping.GetCode(typeName);
			if (typeCode != (TypeCodeType) (- 1))
			{
				primitiveType.TypeCode = typeCode;
			}
			else
			{
				throw new JMFSchemaFormatException("Expected a primitive type but was " + typeName);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "ParsePrimitive");
			return primitiveType;
		}
		
		/*
		*	Analyzes a variant field definition and returns it as
		*	something so that further processing can happen on it.
		*	Arg			:	none
		*	Ret  :	An Variant field definition
		*/
		private JMF.JMFType ParseVariant()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseVariant");
			
			// Throw away LBRACE symbol
			symbolReader.GrabSymbol();
			
			JMFVariantType result = jmfRegistry.CreateJMFVariantType();
			
			JMFType theFieldDef;
			
			Symbol theSymbol;
			do 
			{
				// A case may be empty, so "{}" and "{a|}" are accepted, and no case is added for
				// the empty slot.
				if (symbolReader.PeekSymbol() != Symbol.RBRACE)
				{
					theFieldDef = ParseTypeDecl();
					result.AddCase(theFieldDef);
				}
				// Cases are separated by '|'; the loop stops at the first symbol that is anything
				// else.
				theSymbol = symbolReader.GrabSymbol();
			}
			while (theSymbol == Symbol.VBAR);
			if (theSymbol != Symbol.RBRACE)
			{
				throw new JMFSchemaFormatException("Expecting '}' to terminate a variant type but was " + theSymbol.Name + ".");
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ParseVariant");
			return result;
		}
	}
}
