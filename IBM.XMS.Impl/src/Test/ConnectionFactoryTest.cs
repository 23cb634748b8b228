using System;

using IBM.XMS;

using NUnit.Framework;
	
namespace IBM.XMS.Impl.Test
{
	/// <summary>
	/// One factory instance is shared by every test in this fixture, so properties set by one test
	/// stay set for the next. Each test therefore writes a property before reading it back.
	/// </summary>
	[TestFixture]
	public class ConnectionFactoryTest
	{
		private ConnectionFactory connectionFactory;
		private Random rand;
		
		
		
		#region Constructors
		public ConnectionFactoryTest()
		{
			
		}
		#endregion
		#region Fixture set up and tear down
		
		[TestFixtureSetUp]
		public void TestFixtureSetUp()
		{
			rand = new Random();
			
			// Create a connection factory for the set-up is is all
			// done on one connection
	
			XMSFactoryFactory fact = XMSFactoryFactory.GetInstance(3);
		
			// The cast to the concrete ConnectionFactory type is needed for the tests below. If
			// GetInstance hands back a different factory type, the cast throws here and every test
			// in the fixture fails at set-up.
			connectionFactory = (ConnectionFactory) fact.CreateConnectionFactory();
		}

				
		[TestFixtureTearDown]
		public void TestFixtureTearDown()
		{
		
		}

		#endregion

		#region Tests
		[Test]
		public void SetAndGetClientID()
		{
			// An int is written to a string-typed property. The factory is expected to convert it,
			// so 1234 is read back as the string "1234".
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_CLIENT_ID", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_CLIENT_ID");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			// The exact type check comes first, so an int stored unconverted fails as "Wrong type"
			// rather than failing in the cast.
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
			
		}
		
		[Test]
		public void SetAndGetBusName()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("busName", testInt);
			
			Object result = connectionFactory.GetObjectProperty("busName");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
			
			// Only XMSException counts as rejection. Any other exception type escapes the catch
			// and fails the test as an error instead.
			bool exceptionThrown = false;
			// Try and send it a null string and check it cannot be set
			try
			{
				// A null value must be refused for this property even though an int was just
				// accepted.
				connectionFactory.SetStringProperty("busName", null);
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void SetAndGetUserName()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_USERID", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_USERID");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
		}
		
		[Test]
		public void SetAndGetTempQueueNamePrefix()
		{
			int testInt = 1234;

			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_WPM_TEMP_Q_PREFIX", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TEMP_Q_PREFIX");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
			
			bool exceptionThrown = false;
			// Try and send it a string over 12 chars and check it cannot be set
			try
			{
				// This string is 13 characters, one more than the 12 allowed, so the factory must
				// refuse it.
				connectionFactory.SetStringProperty("XMSC_WPM_TEMP_Q_PREFIX", "123456789ABCD");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void SetAndGetTempTopicNamePrefix()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_WPM_TEMP_TOPIC_PREFIX", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TEMP_TOPIC_PREFIX");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
						
			bool exceptionThrown = false;
			// Try and send it a string over 12 chars and check it cannot be set
			try
			{
				// The topic prefix has the same 12 character limit as the queue prefix, and 13
				// characters must be refused.
				connectionFactory.SetStringProperty("XMSC_WPM_TEMP_TOPIC_PREFIX", "123456789ABCD");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}

		[Test]
		public void SetAndGetDurableSubscriptionHome()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("durableSubscriptionHome", testInt);
			
			Object result = connectionFactory.GetObjectProperty("durableSubscriptionHome");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
		}

		[Test]
		public void SetAndGetNonPersistentMapping()
		{
			short testShort = 45;
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetShortProperty("XMSC_WPM_NON_PERSISTENT_MAP", testShort);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_NON_PERSISTENT_MAP");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (int), "Wrong type");			
			// NUnit compares the numbers by value, so short 45 equals int 45.
			Assert.AreEqual(testShort, (int)result, "Bad prop value");

			bool exceptionThrown = false;
			// Try and set an out of range value and check it cannot be set
			try
			{
				// 45 was accepted above and 60 must be refused. The allowed range therefore
				// includes 45 but not 60.
				connectionFactory.SetIntProperty("XMSC_WPM_NON_PERSISTENT_MAP", 60);
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void SetAndGetPersistentMapping()
		{
			short testShort = 45;
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetShortProperty("XMSC_WPM_PERSISTENT_MAP", testShort);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_PERSISTENT_MAP");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (int), "Wrong type");			
			Assert.AreEqual(testShort, (int)result, "Bad prop value");

			bool exceptionThrown = false;
			// Try and set an out of range value and check it cannot be set
			try
			{
				// This uses the same 45 accepted and 60 refused boundary as the non-persistent
				// mapping.
				connectionFactory.SetIntProperty("XMSC_WPM_PERSISTENT_MAP", 60);
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}

		
		
		[Test]
		public void SetAndGetPassword()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_PASSWORD", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_PASSWORD");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
		}
		
		[Test]
		public void SetAndGetTarget()
		{
			int testInt = 1234;
			
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_WPM_TARGET_GROUP", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TARGET_GROUP");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
		}
		
		
		[Test]
		public void SetAndGetTargetType()
		{
			// Only listed words are accepted. "BusMember" must round-trip unchanged and "BadValue"
			// must be refused.
			string testString = "BusMember";
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetStringProperty("XMSC_WPM_TARGET_TYPE", testString);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TARGET_TYPE");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testString,  (string)result, "Bad prop value");
			
			bool exceptionThrown = false;
			// Try and send it an invalid value and check it cannot be set
			try
			{
				connectionFactory.SetStringProperty("XMSC_WPM_TARGET_TYPE", "BadValue");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void SetAndGetTargetSignificance()
		{
			// "Preferred" must be accepted as it is, and an unknown word must be refused.
			string testString = "Preferred";
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetStringProperty("XMSC_WPM_TARGET_SIGNIFICANCE", testString);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TARGET_SIGNIFICANCE");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testString,  (string)result, "Bad prop value");
			
			bool exceptionThrown = false;
			// Try and send it an invalid value and check it cannot be set
			try
			{
				connectionFactory.SetStringProperty("XMSC_WPM_TARGET_SIGNIFICANCE", "BadValue");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		
		[Test]
		public void SetAndGetTargetTransportChain()
		{
			int testInt = 1234;
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("XMSC_WPM_TARGET_TRANSPORT_CHAIN", testInt);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_TARGET_TRANSPORT_CHAIN");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testInt.ToString(),  (string)result, "Bad prop value");
		}
		
		
		[Test]
		public void SetAndGetProviderEndpoints()
		{
			// The value is read back as the identical string, with no normalising of host, port or
			// chain.
			string testString = "testhost.example:7276:BootstrapBasicMessaging";
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetStringProperty("XMSC_WPM_PROVIDER_ENDPOINTS", testString);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_PROVIDER_ENDPOINTS");
			
			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testString,  (string)result, "Bad prop value");
			
			bool exceptionThrown = false;
			// Try and send it a malformed value and check it cannot be set
			try
			{
				// Empty host and port fields with extra separators must be refused as malformed.
				connectionFactory.SetStringProperty("XMSC_WPM_PROVIDER_ENDPOINTS", ":TGTG::::");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		
		[Test]
		public void SetAndGetConnectionProximity()
		{
			// "Bus" is an accepted proximity value and "BadValue" is not.
			string testString = "Bus";
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetStringProperty("XMSC_WPM_CONNECTION_PROXIMITY", testString);
			
			Object result = connectionFactory.GetObjectProperty("XMSC_WPM_CONNECTION_PROXIMITY");
			
			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (string), "Wrong type");			
			Assert.AreEqual(testString,  (string)result, "Bad prop value");	
			
			bool exceptionThrown = false;
			// Try and send it an invalid value and check it cannot be set
			try
			{
				connectionFactory.SetStringProperty("XMSC_WPM_CONNECTION_PROXIMITY", "BadValue");
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void SetAndGetMulticast()
		{
			int testVal = 1;
			
			// Set the property and retreive the value just to check it is
			// accessible.
			
			connectionFactory.SetIntProperty("multicast", testVal);
			
			Object result = connectionFactory.GetObjectProperty("multicast");
			

			// Check that the val of the tag was returned correctly and equal to the original value
			Assert.IsTrue(result.GetType() == typeof (Int32), "Wrong type");			
			Assert.AreEqual(testVal,  (Int32)result, "Bad prop value");
			
			bool exceptionThrown = false;
			// Try and set an invalid val and check it cannot be set
			try
			{
				// 1 was accepted above and 999 must be refused.
				connectionFactory.SetIntProperty("multicast", 999);
			}
			catch (XMSException)
			{
				exceptionThrown = true;
			}
			
			// The test fails if we didnt get an exception
			Assert.IsTrue(exceptionThrown,  "Validation failed");
		}
		
		[Test]
		public void ConvertTextMessageKeepsText()
		{
			// The producer converts a message this way before sending it; the text must come across.
			IMessage converted = Message.IMessageToXMSMessage(new TextMessage(IBM.XMS.Core.ConnectionType.WPM, "hello"));
			Assert.AreEqual("hello", ((ITextMessage)converted).Text, "Text lost");
		}

		#endregion
		
	}
}
