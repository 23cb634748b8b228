using System;
using System.IO;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Tools
{
	/// <summary>
    /// A parser the DMF schema.
    /// Since this is part of a higher layer product, one would expect there to
    /// have been some amount of consideration and time "designing for
    /// extension". This parser fills that expectation and should provide
    /// ample means for extending the DMF schema format. There are methods for
    /// each non-terminal in the grammar. Each method has a comment pointing to
    /// the production that it implements. So, should this area need extending,
    /// it only makes sense to start by adding a production to the grammar for this feature
    /// and adding a matching method here in the parser.
    /// 
	/// Since this is license-guarded, it is assumed that obfuscators will eventually touch this class.
	/// Therefore, we explicitly declare the JMFRegistry as a field rather than depending on it being
	/// declared in the base class
	/// </summary>
	public class DMFParser 
	{
		// <summary> the JMF Registry. If you create a new instance of one of the JMF classes,
		// you should use this registry rather than the new operator in order to get a
		// obfuscation-proof object. 
		// </summary>
		private static JMFRegistry jmfRegistry = JMFRegistryFactory.Instance;
		
		//	 The trace component for this class.
		readonly private static TraceComponent tc = Tr.Register(
			typeof(DMFParser), 
			"XmsFormats",
			"IBM.XMS.NLS.CWSIFMessages"
			);

		private SymbolReader symbolReader;
		private IDictionary  dangleRefs;

		private DMFParser(TextReader rdr) 
		{
			symbolReader = new SymbolReader(rdr);
			dangleRefs = new Hashtable();
		}

		/// <summary>
		/// Parses the given DMF file, building a DMF tree structure of
		/// JSType instances. The tree's root is returned.
		/// </summary>
		/// <param name="filename">the file to parse</param>
		/// <returns>a tree of JSType instances</returns>
		public static JMFType Parse(string filename) 
		{
			// Any SystemException raised while opening or parsing becomes a
			// JMFSchemaFormatException; the stream is always closed in finally.
			if (tc.EntryEnabled) 
				Tr.Entry(tc, "Parse", filename);
			FileStream fis = null;
			JMFType root;
			try 
			{
				fis = File.OpenRead(filename);
                if(fis == null) 
				{
                    throw new JMFSchemaFormatException(
                        "Unable to open schema file " + filename + ".");
                }
				TextReader rdr = new StreamReader(fis);
				root = Parse(rdr);
            } 
			catch (SystemException e) 
			{
                throw new JMFSchemaFormatException(
                    "Unable to open schema file " + filename +
                        ". The cause was " + e.Message);
            }
			finally 
			{
				if (fis != null) fis.Close();
			}

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = root;
				Tr.Exit(tc, "Parse", parms);
			}
			return root;
		}

		/// <summary>
		/// Parses DMF from the given reader. A tree of JMFType instances is built
		/// and its root is returned.
		/// </summary>
		/// <param name="rdr">supplies DMF text</param>
		/// <returns>a DMF JMFType tree</returns>
		public static JMFType Parse(TextReader rdr) 
		{
			if (tc.EntryEnabled) 
				Tr.Entry(tc, "Parse", rdr);
			if(rdr == null) 
			{
				throw new JMFSchemaFormatException(
					"Schema text should not be empty.");
			}
			JMFType root = new DMFParser(rdr).ParseSchema();

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = root;
				Tr.Exit(tc, "Parse", parms);
			}
			return root;
		}

		/// <pre>
		/// &lt;schema> ::= &lt;typeDecl> [ ',' ] [ empty | '}' | ']' ]
		/// </pre>
		private JMFType ParseSchema() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseSchema");
			}

			JMFType jsType = ParseTypeDecl();
			// A single type declaration must use up all of the input.
			Symbol nextSymbol = this.symbolReader.GrabSymbol();
			if(nextSymbol != Symbol.EOF) 
			{
				throw new JMFSchemaFormatException(
					"Expecting ',' to separate type declarations or end of input source " +
					"but was " + nextSymbol.Name);
			}

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = jsType;
				Tr.Exit(tc, "ParseSchema", parms);
			}
			return jsType;
		}

		/// <pre>
		/// &lt;typeDecl> ::= [ empty | &lt;name>] &lt;type> [ &lt;priority> ]
		/// </pre>
		private JMFType ParseTypeDecl() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseTypeDecl");
			}

            JMFType jsType = null;
            String name = "";

            Symbol symbol = symbolReader.PeekSymbol();
            IdentifierSymbol identifierSymbol = symbol as IdentifierSymbol;
            if(identifierSymbol != null) 
			{
				TypeCodeType typeCode = 
					PrimitiveTypeMapping.GetDMFCode(
					identifierSymbol.Name);
				// An identifier that is a primitive or dynamic type name begins the type itself;
				// any other identifier is read as a field name.
				if(typeCode != TypeCodeType.NOT_SET || 
					identifierSymbol.IsDynamicType()) 
				{
                    // Primitive or dynamic type
					jsType = ParseType(name);
				} 
				else 
				{
					name = ParseName();
				}
			}

			if(jsType == null) 
			{
				jsType = ParseType(name);
			}

			// -1 means no priority was given, and the type keeps its default.
			int priority = -1;
			symbol = symbolReader.PeekSymbol();
			if (symbol == Symbol.LPAREN)
			{
				priority = ParsePriority();
			}

            if (name.Length > 0) 
			{
                jsType.FeatureName = name;
            }

            if (priority != -1)
            {
                jsType.SetPriority(priority);
            }
            jsType.IsDMF = true;

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = jsType;
				Tr.Exit(tc, "ParseTypeDecl", parms);
			}
			return jsType;
		}

		/// <pre>
		/// &lt;name> ::= &lt;identifier> [ ':' ]
		/// </pre>
		private string ParseName() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseName");
			}

			string name = ParseIdentifier();
			Symbol symbol = symbolReader.PeekSymbol();
            if(symbol == Symbol.COLON) 
			{
                symbol = symbolReader.GrabSymbol();
			}

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = name;
				Tr.Exit(tc, "ParseName", parms);
			}
			return name;
		}

		/// <pre>
		/// &lt;type> ::= &lt;primitive>
		///           |  &lt;dynamicType>
		///           |  &lt;variantType>
		///           |  &lt;tupleType>
		/// </pre>
		private JMFType ParseType(string name) 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseType");
			}

			JMFType jsType = null;
			Symbol symbol = symbolReader.PeekSymbol();
			
			if(symbol == Symbol.LBRACE) 
			{
				jsType = ParseVariant(name);
			} 
			else if(symbol == Symbol.LBRACKET) 
			{
				jsType = ParseTuple(name);
			} 
			else 
			{
				IdentifierSymbol identifierSymbol =
					symbol as IdentifierSymbol;
				if (identifierSymbol != null) 
				{
					if(identifierSymbol.IsDynamicType()) 
					{
						jsType = ParseDynamic();
					} else 
					{
						jsType = ParsePrimitive(identifierSymbol);
					}
				} 
				else 
				{
					 throw new JMFSchemaFormatException(
                         "Expecting a field type descriptor: " + symbol + ".");
				}
			}
            jsType.IsDMF = true;

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = jsType;
				Tr.Exit(tc, "ParseType", parms);
			}
			return jsType;
		}

		/// <pre>
        /// &lt;tuple> ::+ '[' &lt;typeDecl> *
        ///             ( &lt;typeDecl> | empty ) ']'.
        /// </pre>
		private JMFType ParseTuple(string name) 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseTuple");
			}

			symbolReader.GrabSymbol();
			JMFType jmfType;
			JMFTupleType jmfTuple = jmfRegistry.CreateJMFTupleType();
			Symbol symbol = symbolReader.PeekSymbol();
			while (symbol != Symbol.RBRACKET && symbol != Symbol.EOF) 
			{
				JMFType jmfDecl = ParseTypeDecl();
				jmfTuple.AddField(jmfDecl);
				// A tuple field without a name gets the name "value".
				if(jmfDecl.FeatureName == null) jmfDecl.FeatureName = "value";
				symbol = symbolReader.PeekSymbol();
			}

			if(symbol == Symbol.RBRACKET) 
			{
		        symbolReader.GrabSymbol();
			} 
			else 
			{
		        throw new JMFSchemaFormatException(
			        "Expecting ']' to terminate a tuple type " +
			        " but was " + symbol.Name + ".");
			}
			jmfType = jmfTuple;
            jmfTuple.IsDMF = true;

			symbol = symbolReader.PeekSymbol();
			// A trailing '*' wraps the tuple in a repeated type, and the name moves to the inner
			// tuple.
			if(symbol == Symbol.STAR)
			{
				symbolReader.GrabSymbol();
				JMFRepeatedType jmfRep = jmfRegistry.CreateJMFRepeatedType();
				jmfRep.ItemType = jmfTuple;
				jmfType = jmfRep;
				jmfTuple.FeatureName = name;
			}
			jmfType.IsDMF = true;

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = jmfTuple;
				Tr.Exit(tc, "ParseTuple", parms);
			}
			return jmfType;
		}

		// <pre>
		// &lt;priority> ::= '(' [ 'h' | 'a' ] ')'
		// </pre>
		private int ParsePriority() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParsePriority");
			}

			symbolReader.GrabSymbol();
		    Symbol symbol = symbolReader.GrabSymbol();
            IdentifierSymbol priority = symbol as IdentifierSymbol;
			if(priority == null ||
                (priority.Name != "h" && priority.Name != "a"))
            {
                throw new JMFSchemaFormatException(
                    "Expecting field priority value but was " +
                        symbol + ".");
			}
            symbol = symbolReader.GrabSymbol();
			if(symbol != Symbol.RPAREN) 
			{
                throw new JMFSchemaFormatException(
                    "Expecting ')' to terminate a field priority" +
		            " but was " + symbol.Name + ".");
            }

            // ok, now encode the priority
            int priorityValue = 2;  // normal is the default
            if (priority.Name == "a") priorityValue = 3; 		// ALWAYS
            else if (priority.Name == "h") priorityValue = 4; 	// NOT_IN_PAYLOAD

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ParsePriority");
            }

            return priorityValue;
		}

		// <pre>
		// &lt;identifier> ::= &lt;identifier_start> *
		//              &lt;identifier_character>
		// </pre>
		private string ParseIdentifier() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseIdentifier");
			}

			Symbol symbol = symbolReader.GrabSymbol();
			IdentifierSymbol identifier = symbol as IdentifierSymbol;
            if(identifier == null) 
			{
                throw new JMFSchemaFormatException(
                    "Expecting an identifier name not " + symbol + ".");
			}

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = identifier.Name;
				Tr.Exit(tc, "ParseIdentifier", parms);
			}
			return identifier.Name;
		}

		// <pre>
		// &lt;dynamicType> ::= &lt;dynamictypeName>
		// </pre>
		private JMFType ParseDynamic() 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseDynamic");
			}

			symbolReader.GrabSymbol();
			JMFType jmfType = jmfRegistry.CreateJMFDynamicType();
            jmfType.IsDMF = true;

			if (tc.EntryEnabled) 
			{
				Object[] parms = new Object[1];
				parms[0] = jmfType;
				Tr.Exit(tc, "ParseDynamic", parms);
			}
			return jmfType;
		}

		// <pre>
		// &lt;primitive> ::= &lt;identifier> * '#'
		//              &lt;identifier_character> *
		// </pre>
		private JMFType ParsePrimitive(IdentifierSymbol symbol) 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParsePrimitive");
			}

			string typeName = symbol.Name;
			symbolReader.GrabSymbol();
			
			JMFPrimitiveType jmfType;
			jmfType = jmfRegistry.CreateJMFPrimitiveType();
			TypeCodeType typeCode = PrimitiveTypeMapping.GetDMFCode(typeName);
			if(typeCode != TypeCodeType.NOT_SET) 
			{
				jmfType.TypeCode = typeCode;
			} else 
			{
				throw new JMFSchemaFormatException("Expected a primitive type but was " + 
					typeName);
			}
			
            jmfType.IsDMF = true;
            
			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc, "ParsePrimitive");
			}
			return jmfType;
		}

        /// <pre>
		/// &lt;variant> ::= '{' &lt;typeDecl> *
		///            ( &lt;typeDecl> | empty ) '}'
		/// </pre>
		private JMFType ParseVariant(string name) 
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc, "ParseVariant");
			}

			symbolReader.GrabSymbol();
			JMFVariantType jmfVar = jmfRegistry.CreateJMFVariantType();
			Symbol symbol = symbolReader.PeekSymbol();
			while (symbol != Symbol.RBRACE && symbol != Symbol.EOF) 
			{
				JMFType jmfDecl = ParseTypeDecl();
				jmfVar.AddCase(jmfDecl);
                // A case without a name takes the name of the variant.
                if (jmfDecl.FeatureName == null) jmfDecl.FeatureName = name;
				symbol = symbolReader.PeekSymbol();
			}

	        if(symbol == Symbol.RBRACE) 
			{
		        symbol = symbolReader.GrabSymbol();
			} 
			else 
			{
		        throw new JMFSchemaFormatException(
					"Expecting '}' to terminate a variant type " +
					"but was " + symbol.Name + ".");
			}
            jmfVar.IsDMF = true;

			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc, "ParseVariant");
			}
			return jmfVar;
		}
	}
}
