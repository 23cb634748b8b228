using System ;

using IBM.XMS.Admin ;

using NUnit.Framework ;

namespace IBM.XMS.Admin.Test
{
  /// <summary>
  /// Test fixture exercising Reference.Lookup directly against an in-memory table, without a file
  /// or directory behind it.
  /// </summary>
  [TestFixture()]
  public class ReferenceTest
  {
    [TestFixtureSetUp()]
    public void Setup()
    {
      
    }

    [TestFixtureTearDown()]
    public void FixtureTearDown() 
    {
   
    }
    
    [Test()]
    public void TestXMSReference()
    {
      // example usage to get an XMSObject using the Reference interface
      // no checked exception needed to be handled except the NPE 

      System.Collections.Hashtable env = new System.Collections.Hashtable() ;
      // The key is the lookup name followed by "/ClassName", which is the shape Reference.Lookup
      // is handed here.
      env["testMQQueueConnectionFactory/ClassName"] = "com.ibm.mq.jms.MQQueueConnectionFactory" ;
      Reference r = Reference.Lookup("testMQQueueConnectionFactory", env) ;
      // Only printed; the test passes as long as lookup and dereference throw nothing.
      Object xmsObj = r.Dereference() ;
      Console.WriteLine("xmsObj = " + xmsObj);
    }

  }
}
