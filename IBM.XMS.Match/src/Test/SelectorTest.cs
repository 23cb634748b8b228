using System;
using System.Collections;
using NUnit.Framework;

namespace IBM.XMS.Match.Test
{
	/// <summary>
	/// Selectors the way the RTT match maker and the queue provider use them: parsed through
	/// Matching.PrimeMatchParser, resolved, then evaluated against a message's properties.
	/// </summary>
	[TestFixture]
	public class SelectorTest
	{
		/// <summary>Message properties by name, as a message gives them to the evaluator.</summary>
		private sealed class Props : IMatchSpaceKey
		{
			private readonly Hashtable values = new Hashtable();

			internal Props(params object[] nameValues)
			{
				for (int i = 0; i < nameValues.Length; i += 2) values[nameValues[i]] = nameValues[i + 1];
			}

			public object GetIdentifierValue(Identifier id, bool ignoreType)
			{
				return values[id.Name];
			}
		}

		private static ISelector Parse(string selector, bool strict)
		{
			return Matching.Instance.PrimeMatchParser(null, selector, strict).Selector;
		}

		/// <summary>Parse, resolve and evaluate as MinimalMatchMaker.AddMatchTarget and DoesThisMatch do.</summary>
		private static object Eval(string selector, Props msg)
		{
			Matching matching = Matching.Instance;
			ISelector sel = Parse(selector, false);
			Assert.AreNotEqual(SelectorConstants.INVALID, sel.Type, selector);
			sel = Matching.Transformer.Resolve(sel, matching.CreateMinimalResolver(), matching.CreatePositionAssigner());
			return Matching.Evaluator.Eval(sel, msg, matching.CreateEvalCache(), false);
		}

		[Test]
		public void SelectorMatchesOrNot()
		{
			string sel = "color = 'red' AND weight BETWEEN 2 AND 5 AND size NOT IN ('S', 'M')"
				+ " AND price * 2 > 9.5 AND note IS NULL";
			Assert.AreEqual(true, Eval(sel, new Props("color", "red", "weight", 3, "size", "L", "price", 5.0)));
			Assert.AreEqual(false, Eval(sel, new Props("color", "red", "weight", 7, "size", "L", "price", 5.0)));
			Assert.AreEqual(false, Eval(sel, new Props("color", "red", "weight", 3, "size", "M", "price", 5.0)));
			// A missing property makes the comparison unknown: the match maker takes null as no match.
			Assert.IsNull(Eval(sel, new Props("weight", 3, "size", "L", "price", 5.0)));
			Assert.AreEqual(true, Eval("NOT (weight < 2 OR -weight + 10 >= 8)", new Props("weight", 3)));
		}

		[Test]
		public void LikeWithEscape()
		{
			string sel = "code LIKE 'A!_%' ESCAPE '!'";
			Assert.AreEqual(true, Eval(sel, new Props("code", "A_12")));
			Assert.AreEqual(false, Eval(sel, new Props("code", "AB12")));
			Assert.AreEqual(false, Eval("code NOT LIKE '_B%'", new Props("code", "AB12")));
			Assert.AreEqual(true, Eval("code NOT LIKE '_B%'", new Props("code", "BA")));
		}

		[Test]
		public void NumericLiterals()
		{
			Assert.AreEqual(true, Eval("n = 0x1F AND m = 017 AND f = 1.5f AND d = 2.5d AND big = 3000000000",
				new Props("n", 31, "m", 15, "f", 1.5f, "d", 2.5, "big", 3000000000L)));
			// Short and byte properties are worked as ints.
			Assert.AreEqual(true, Eval("s * b = 6", new Props("s", (short)2, "b", (byte)3)));
		}

		/// <summary>Both callers test for type INVALID (2) to refuse a selector.</summary>
		[Test]
		public void BadSelectorsAreInvalid()
		{
			string[] bad = { "color = ", "color = 'red' AND", "a = 'open", "a LIKE 'x' ESCAPE 'ab'",
				"a + 'x' > 3", "weight + 1", "(a = 1", "a IS NOT 3", "a BETWEEN 1 OR 2" };
			foreach (string sel in bad)
				Assert.AreEqual(SelectorConstants.INVALID, Parse(sel, false).Type, sel);
			// A double-quoted name is outside the strict grammar.
			Assert.AreEqual(SelectorConstants.INVALID, Parse("\"my prop\" = 1", true).Type);
			Assert.AreEqual(true, Eval("\"my prop\" = 1", new Props("my prop", 1)));
		}

		/// <summary>
		/// The tree prints back as a selector (the queue provider sends it as the broker filter),
		/// and DNF pushes a NOT down through OR and the comparisons.
		/// </summary>
		[Test]
		public void PrintAndNormalise()
		{
			Assert.AreEqual("color='red' AND weight>3", Parse("color = 'red' and weight > 3", true).ToString());
			Assert.AreEqual("a<=1 AND NOT b LIKE 'x%'",
				Matching.Transformer.DNF(Parse("NOT (a > 1 OR b LIKE 'x%')", true)).ToString());
		}

		/// <summary>DNF keeps a text inequality as one: text has no order for less-than or greater-than.</summary>
		[Test]
		public void TextInequalityAfterNormalise()
		{
			ISelector sel = Matching.Transformer.DNF(Parse("color <> 'red'", true));
			Matching matching = Matching.Instance;
			sel = Matching.Transformer.Resolve(sel, matching.CreateMinimalResolver(), matching.CreatePositionAssigner());
			Assert.AreEqual(true, Matching.Evaluator.Eval(sel, new Props("color", "blue"), matching.CreateEvalCache(), false));
		}

		/// <summary>The topic check the RTT match maker makes before it adds a subscription.</summary>
		[Test]
		public void TopicSyntax()
		{
			Identifier root = Matching.Instance.CreateIdentifier("topic");
			root.Type = SelectorConstants.TOPIC;
			IMatchSpace space = Matching.Instance.CreateMatchSpace(root, true);
			Assert.IsTrue(space.CheckTopicSyntax("sport/*/results"));
			Assert.IsFalse(space.CheckTopicSyntax("sport/football"));
			try
			{
				space.CheckTopicSyntax("sport:football");
				Assert.Fail("a ':' is refused");
			}
			catch (InvalidTopicSyntaxException)
			{
			}
		}
	}
}
