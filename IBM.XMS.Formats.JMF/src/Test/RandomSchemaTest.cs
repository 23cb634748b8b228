using System;
using System.IO;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	/// <summary>
	/// Writes random schemas to a file, parses them back and checks the resulting schema ID
	/// matches.
	/// </summary>
	[TestFixture]
	public sealed class RandomSchemaTest
	{
		private static readonly int MAXSCHEMAS = 500;
		private static readonly int MINSCHEMAS = 50;

		/// <summary>
		/// Create lots of schemas and verify that we can parse them correctly.
		/// </summary>
		[Test]
		public void TestSomething()
		{
			Random rand = new Random();
			
			int numIter = (rand.Next(MAXSCHEMAS) + MINSCHEMAS);

			for (int i = 0; i < numIter; i++)
			{
				// Generate and write out our random schema
				long timeTicks = DateTime.Now.Ticks;
				// Seed is taken from the clock each iteration and written to the replay file so a
				// failing schema can be regenerated.
				int intForSeed = (int) (timeTicks >> 32 | timeTicks);

				// Resets the registries for each run
				((JSRegistry) JMFRegistryFactory.Instance).Clear();

				// Dynamic types are included about one time in three, when seed mod 3 is 1; a
				// negative seed gives a negative remainder, so it never matches.
				JMFSchema schema = RandomSchemaGenerator.RandomSchema(intForSeed % 3 == 1, new Random(intForSeed));

				StreamWriter streamWriter = new StreamWriter(new FileStream("randomschema", FileMode.Create));
				streamWriter.WriteLine(schema.JMFType);
				streamWriter.Close();

				// Now print out a replay file
				streamWriter = new StreamWriter(new FileStream("RandomSchemaReplay.cmd", FileMode.Create));
				streamWriter.WriteLine("RandomSchemaTest " + intForSeed);
				streamWriter.Close();

				// Parse the schema
				JMFRegistryFactory.Instance.Register(schema);
				// Parse reads the file written above, so the write must finish and close first.
				Parse(schema);
			}
		}
		
		/// <summary>
		/// Parses the schema from file and compares to the schema that was written
		/// </summary>
		/// <param name="schema">The schema that was written</param>
		private void Parse(JMFSchema schema)
		{
			JMFSchema parsedSchema = JMFRegistryFactory.Instance.CreateJMFSchema(JSParser.Parse("randomschema"));
			// Only the schema IDs are compared, not the full type trees.
			Assert.IsTrue(parsedSchema.ID == schema.ID, "Images are not the same.  Investigation needed.");
		}
	}
}
