/*
 * Stress-tests message encoding. Each iteration clears the registry, generates and registers three
 * random schemas, then builds five random messages over them. Each message is encoded to bytes and
 * decoded through the registry with the same schema, and the formatted text before and after must
 * match. The schemas, current seed, hex dump and both formatted images go to working-directory
 * files that every write overwrites, so after a failure they hold the failing case and replay.cmd
 * names its seed.
 */
using System;
using System.IO;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using Regex = System.Text.RegularExpressions.Regex;

using NUnit.Framework;

namespace IBM.XMS.Formats.JMF.Test
{
	[TestFixture]
	public sealed class JMFMessageTest
	{

		[Test]
		public void SerializeLotsOfSchemas()
		{
			Random rand = new Random();
			
			// Between 50 and 549 outer iterations.
			int numIter = (rand.Next(MAXSCHEMAS) + MINSCHEMAS);
			    
			long timeTicks = System.DateTime.Now.Ticks;
			// Folds the tick count into an int by ORing its high 32 bits into the low ones and
			// keeping the low 32 bits. Only the first iteration's schemas use this value; later
			// iterations reuse the seed of the previous iteration's last message.
			int intForSeed = (int) (timeTicks >> 32 | timeTicks);
			
			for(int i = 0; i < numIter; i++)
			{
				// Resets the registries for each run
				((JSRegistry) JMFRegistryFactory.Instance).Clear();
				
				// Create a bunch of JMFSchemas
				
				JMFSchema[] schemas = new JMFSchema[3];
				
				for(int s = 0; s < 3; s++)
				{
					// Each schema gets a fresh Random with the same seed, so all three start from
					// the same draws. Only the first two may use dynamic types, which changes how
					// Choose spends those draws for the third.
					schemas[s] = RandomSchemaGenerator.RandomSchema(s < 2, new Random(intForSeed));
					
			        StreamWriter streamWriter = new StreamWriter(new FileStream("schema" + s, FileMode.Create));
			        streamWriter.WriteLine(schemas[s].JMFType);
			        streamWriter.Close();
					
					JMFRegistryFactory.Instance.Register(schemas[s]);
				}
				
				// Now create lots and lots of JMFMessages for each schema
				
				for (int m = 0; m < 5; m++)
				{
					// Record a random seed so we can reproduce a bug
					timeTicks = System.DateTime.Now.Ticks;
					intForSeed = (int) (timeTicks >> 32 | timeTicks);
			        StreamWriter streamWriter = new StreamWriter(new FileStream("replay.cmd", FileMode.Create));
			        streamWriter.WriteLine("RandomValueTest " + intForSeed + " schema0 schema1 schema2");
			        streamWriter.Close();
					
					JMFMessage message = RandomValueGenerator.RandomValue(schemas, intForSeed);
					SerializeAndDeserialize(message);
				}
			}
        }
		
		/// <summary>
		/// Encodes into a buffer sized by EncodedLength, then decodes those bytes against the
		/// message's own schema and compares the JSFormatter text of the two. The 10 MiB bound is
		/// checked before the equality check.
		/// </summary>
		private void SerializeAndDeserialize(JMFMessage msg)
		{
		    //Serialize
		    int length = msg.EncodedLength;
		    byte[] array = new byte[length];
		    msg.ToByteArray(array, 0, length);
			
			StreamWriter streamWriter = new StreamWriter(new FileStream("dump", FileMode.Create));
			streamWriter.WriteLine(IBM.XMS.Util.Hex.DumpString(array,0,length));
			streamWriter.Close();
			
			string beforeCycle = JSFormatter.Format(msg);
			
			streamWriter = new StreamWriter(new FileStream("before", FileMode.Create));
			streamWriter.WriteLine(beforeCycle);
			streamWriter.Close();
			// Deserialize
			msg = JMFRegistryFactory.Instance.Decode(msg.JMFSchema, array, 0, length);
			
			string afterCycle = JSFormatter.Format(msg);
			
			streamWriter = new StreamWriter(new FileStream("after", FileMode.Create));
			streamWriter.WriteLine(afterCycle);
			streamWriter.Close();
						
			
			// Compare
			Assert.IsTrue(beforeCycle.Length < 10 * 1024 * 1024, "Very long images.  Investigation needed.");
			Assert.IsTrue(beforeCycle.Equals(afterCycle), "Images are not the same.  Investigation needed.");
        }

		private static readonly int MAXSCHEMAS = 500;
		private static readonly int MINSCHEMAS = 50;
	}

}
