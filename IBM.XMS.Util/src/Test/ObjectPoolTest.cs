using System;

using NUnit.Framework;

namespace IBM.XMS.Util.Test
{
	/// <summary>
	/// Tests for the ObjectPool class.
	/// </summary>
  [TestFixture]
  public class ObjectPoolTest
	{
		public ObjectPoolTest()
		{
		}

    /// <summary>
    /// Some setup required.  None.
    /// </summary>
    [TestFixtureSetUp]
    public void FixtureSetup()
    {
    }

    /// <summary>
    /// No tear down required.
    /// </summary>
    [TestFixtureTearDown]
    public void FixtureTearDown()
    {
    }

    /// <summary>
    /// Test method.
    /// </summary>
    [Test]
    public void TestObjectPool()
    {
      int MAX_CONNECTIONS = 100;
      // The second argument is the greatest number of objects the pool will hold.
      ObjectPool objectPool = new ObjectPool("testPool", MAX_CONNECTIONS);

      // Add objects until the pool is full
      for (int i=0; i<MAX_CONNECTIONS; i++)
      {
        Assert.IsTrue(objectPool.Add(new object()));
        Assert.AreEqual(i + 1, objectPool.Count);
      }

      // Pool should now be full
      Assert.IsFalse(objectPool.Add(new object()));

      // Now remove all the elements
      for (int i=0; i<MAX_CONNECTIONS; i++)
      {
        Assert.IsNotNull(objectPool.Remove());
        Assert.AreEqual(MAX_CONNECTIONS-i-1, objectPool.Count);
      }

      // Nothing left - should get null back on remove
      Assert.IsNull(objectPool.Remove());

      // Try some interleaves
      for (int i=0; i<MAX_CONNECTIONS*2; i++)
      {
        Assert.IsTrue(objectPool.Add(new object()));
        Assert.IsNotNull(objectPool.Remove());
      }
    }

  }
}
