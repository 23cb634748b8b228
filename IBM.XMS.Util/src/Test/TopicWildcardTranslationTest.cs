using NUnit.Framework;

namespace IBM.XMS.Util.Test
{
	/// <summary>
	/// Tests the TopicWildcardTranslation class.
	/// </summary>

	[TestFixture]
	public class TopicWildcardTranslationTest
	{
		/// <summary>
		/// Tests the Instance method.
		/// </summary>
		[Test]
		public void GetInstance()
		{
			// Only checks that Instance returns an object; no translation is tested.
			TopicWildcardTranslation instance = TopicWildcardTranslation.Instance;
			Assert.IsNotNull(instance, "The TopicWildcardTranslation returned by the Instance method is null.");
		}
	}
}
