using System;
using Tr = IBM.XMS.Util.Tr;
using TraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Match.Impl
{
	
	/// <summary> Factory for creating <code>IContentMatcher</code> instances.
	/// 
	/// </summary>
	/// <seealso cref="IBM.XMS.Match.Impl.ContentMatcher">
	/// </seealso>
	internal sealed class Factory
	{
		/// <summary> Constructor.  Private to prevent unauthorized instances.</summary>
		
		private Factory()
		{
		}
		
		/// <summary> Creates a new matcher for the given ordinal position <code>lastOrdinalPosition</code>
		/// and selector <code>selector</code>.
		/// 
		/// </summary>
		/// <param name="lastOrdinalPosition">The ordinal position of the last
		/// added <code>IMatchTarget</code> that has tests.
		/// </param>
		/// <param name="selector">The selector indicating which tests are
		/// being registered at this node in the search structure.
		/// </param>
		/// <param name="oldMatcher">Either null, an existing ContentMatcher, or
		/// one for which an unused parent node exists.  In the second case,
		/// (oldMatcher not null), create a new matcher for this node and
		/// attach the unused node as a successor.  (This allows us to go
		/// from a ContentMatcher graph to
		/// <code>entryPoint ContentMatcher vacancy</code>.
		/// </param>
		internal static ContentMatcher CreateMatcher(int lastOrdinalPosition, IConjunction selector, ContentMatcher oldMatcher)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "CreateMatcher", new object[]{"lastOrdinalPosition: " + lastOrdinalPosition + ", selector: " + selector + ", oldmatcher: " + oldMatcher});
			}

			// A DifficultMatcher already accepts any remaining selector, so it is reused at any
			// position.
			if (oldMatcher is DifficultMatcher)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateMatcher", new object[]{"Reusing old DifficultMatcher with position: " + oldMatcher.ordinalPosition + " for position " + lastOrdinalPosition});
				}
				if (tc.EntryEnabled)
				{
					Tr.Exit(tc, "CreateMatcher");
				}
				return oldMatcher;
			}
			
			// A successor must never lie before the position being created.
			if (oldMatcher != null && oldMatcher.ordinalPosition < lastOrdinalPosition)
			{
				throw new System.InvalidOperationException();
			}
			
			if (selector != null)
			{
				for (int i = 0; i < selector.SimpleTests.Length; i++)
				{
					int pos = selector.SimpleTests[i].Identifier.OrdinalPosition;
					// The first test at or beyond the old matcher's position means the old matcher
					// can take this selector itself.
					if (oldMatcher != null && pos >= oldMatcher.ordinalPosition)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CreateMatcher", new object[]{"Reusing " + oldMatcher.GetType().FullName + " for position: " + lastOrdinalPosition + "; next test is at: " + pos});
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "CreateMatcher");
						}
						return oldMatcher;
					}
					
					// Tests are scanned in order; the first one past lastOrdinalPosition decides
					// the new node type.
					if (pos > lastOrdinalPosition)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CreateMatcher", new object[]{"Creating new matcher at position " + pos});
						}
						if (tc.EntryEnabled)
						{
							Tr.Exit(tc, "CreateMatcher");
						}
						return CreateMatcher(selector.SimpleTests[i], oldMatcher);
					}
				}
			}
			
			// With no later simple test, only a DifficultMatcher can hold the selector; the old
			// matcher becomes its vacant child so existing entries stay reachable.
			ContentMatcher moreIn = new DifficultMatcher(lastOrdinalPosition);

			if (tc.DebugEnabled)
			{
				if (oldMatcher != null)
				{
					Tr.Debug(tc, "CreateMatcher", new object[]{"New DifficultMatcher at position " + lastOrdinalPosition + " with successor " + oldMatcher.GetType().FullName + " at position " + oldMatcher.ordinalPosition});
				}
				else
				{
					Tr.Debug(tc, "CreateMatcher", new object[]{"New DifficultMatcher at position " + lastOrdinalPosition + " with null successor."});
				}
			}
			moreIn.vacantChild = oldMatcher;
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "CreateMatcher");
			}
			return moreIn;
		}
		
		/// <summary> Creates a new, intialized <code>IContentMatcher</code> for the given
		/// simple test.
		/// 
		/// </summary>
		/// <param name="test"></param>
		/// <param name="oldMatcher"></param>
		private static ContentMatcher CreateMatcher(ISimpleTest test, ContentMatcher oldMatcher)
		{
			if (tc.EntryEnabled)
			{
				Tr.Entry(tc, "CreateMatcher", new object[]{"test: " + test + ", oldmatcher: " + oldMatcher});
			}
			ContentMatcher result = null;
			Identifier id = test.Identifier;
			
			// The identifier type selects the matcher kind; any unlisted type falls to
			// NumericMatcher.
			switch (id.Type)
			{
				
				case IIdentifier_Fields.BOOLEAN: 
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CreateMatcher", new object[]{"New BooleanMatcher for id " + id.Name});
					}
					result = new BooleanMatcher(id);
					break;
					
				
				case IIdentifier_Fields.OBJECT: 
				case IIdentifier_Fields.UNTYPED: 
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CreateMatcher", new object[]{"New EqualityMatcher for id " + id.Name});
					}
					result = new EqualityMatcher(id);
					break;
					
				
				case IIdentifier_Fields.STRING: 
				case IIdentifier_Fields.TOPIC: 
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CreateMatcher", new object[]{"New StringMatcher for id " + id.Name});
					}
					result = new StringMatcher(id);
					break;
					
				
				default: 
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "CreateMatcher", new object[]{"New NumericMatcher for id " + id.Name});
					}
					result = new NumericMatcher(id);
					break;
				
			}
			
			// The new node keeps the old subtree as its vacant child, so it is inserted in front
			// of that subtree rather than replacing it.
			result.vacantChild = oldMatcher;
			
			if (tc.EntryEnabled)
			{
				Tr.Exit(tc, "CreateMatcher");
			}
			return result;
		}
		
		/// <summary> Gets the simple test, if there is one at the given
		/// ordinal position in the selector.
		/// 
		/// </summary>
		/// <param name="ordinalPosition">The ordinal position at which to find
		/// a simple test.
		/// </param>
		/// <param name="selector">The selector in which to find the simple test.
		/// </param>
		/// <returns> The simple test at the given ordinal position in the selector.
		/// </returns>
		internal static ISimpleTest FindTest(int ordinalPosition, IConjunction selector)
		{
			if (selector == null)
			{
				return null;
			}
			
			for (int i = 0; i < selector.SimpleTests.Length; i++)
			{
				ISimpleTest test = selector.SimpleTests[i];
				if (test.Identifier.OrdinalPosition == ordinalPosition)
				{
					return test;
				}
			}
			
			return null;
		}
		
		private static readonly TraceComponent tc = Tr.Register(typeof(Factory), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");
	}
}
