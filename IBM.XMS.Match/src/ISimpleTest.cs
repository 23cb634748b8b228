using System;

namespace IBM.XMS.Match
{
	/// <summary>
	/// One indexable test on a single identifier: an equality value or a range bounded by Lower and
	/// Upper, each of which may be inclusive.
	/// </summary>
	public interface ISimpleTest
	{
		System.Object Value
		{
			get;
			
		}
		int Kind
		{
			get;
			
		}
		System.ValueType Lower
		{
			get;
			
		}
		bool LowIncl
		{
			get;
			
		}
		ISelector[] Tests
		{
			get;
			
		}
		bool UpIncl
		{
			get;
			
		}
		System.ValueType Upper
		{
			get;
			
		}
		Identifier Identifier
		{
			get;
			
		}
		/// <summary>
		/// Merges another test on the same identifier into this one. The bool result reports
		/// whether the merged test can still be satisfied.
		/// </summary>
		bool Combine(ISimpleTest other);
		ISelector ToSelector();
	}

	/// <summary>
	/// The simple test kinds as the conjunctions name them. BOOLEAN is the test whose identifier
	/// is equated to null (IS NULL), which is why the conjunctions record it with a null value.
	/// </summary>
	internal class SimpleTest_Fields : SimpleTestConstants
	{
		public const int BOOLEAN = NULL;
	}
}
