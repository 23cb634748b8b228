/*
 * Checks a repeated type from the shared registry: its defaults, setting its item type and bounds,
 * and the inputs its setters must reject. One object is reused throughout, so each step starts
 * from the state the previous one left.
 */
using System;
using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	/// <summary>
	/// Summary description for Test_JMFRepeatedType.
	/// </summary>
	[TestFixture]
	public class Test_JMFRepeatedType
	{
		private JMFRegistry registry_ = null;

		public Test_JMFRepeatedType()
		{
		}

		// Tests the JMFRepeatedType.

		[TestFixtureSetUp]
		public void Setup()
		{
			registry_ = JMFRegistryFactory.Instance;
		}

		[TestFixtureTearDown]
		public void TearDown()
		{
			registry_ = null;
		}

		public string Name
		{
			get { return "Test_JMFRepeatedType"; }
		}

		[Test]
		public void Run()
		{
			JMFRepeatedType r1 = registry_.CreateJMFRepeatedType();
			Assert.AreEqual(r1.ItemType, null);
			Assert.AreEqual(r1.MinOccurs, 0);
			// -1 is the default MaxOccurs. Below, SetBounds(10, -1) is accepted while
			// SetBounds(10, 1) and SetBounds(1, -2) are rejected, so -1 alone is exempt from the
			// MinOccurs ≤ MaxOccurs rule.
			Assert.AreEqual(r1.MaxOccurs, -1);

			JMFType t1 = registry_.CreateJMFPrimitiveType();
			r1.ItemType = t1;
			Assert.AreEqual(r1.ItemType, t1);

			r1.SetBounds(1, 10);
			Assert.AreEqual(r1.MinOccurs, 1);
			Assert.AreEqual(r1.MaxOccurs, 10);

			r1.SetBounds(10, -1);
			Assert.AreEqual(r1.MinOccurs, 10);
			Assert.AreEqual(r1.MaxOccurs, -1);

			try
			{
				// A null item type must throw ArgumentNullException or a type derived from it; a
				// plain ArgumentException would escape this catch.
				r1.ItemType = null;
				Assert.Fail("Added null repeated type");
			}
			catch (ArgumentNullException e)
			{
				// Caught.
			}

			try
			{
				r1.SetBounds(10, 1);
				Assert.Fail("Set MinOccurs > MaxOccurs");
			}
			catch (ArgumentException e)
			{
				// Caught.
			}

			try
			{
				r1.SetBounds(-1, -1);
				Assert.Fail("Set MinOccurs negative");
			}
			catch (ArgumentException e)
			{
				// Caught.
			}

			try
			{
				r1.SetBounds(1, -2);
				Assert.Fail("Set MaxOccurs negative");
			}
			catch (ArgumentException e)
			{
				// Caught.
			}
		}
	}
}
