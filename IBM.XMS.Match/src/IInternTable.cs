/*
 * Declares a keyed table for interning selector nodes, with an element count and the next unique
 * id.
 */
namespace IBM.XMS.Match
{
	public interface IInternTable
	{
		int NextUniqueId
		{
			get;
		}
		System.Object this[System.Object key]
		{
			get;
		}
		
		void  Add(System.Object key, System.Object element);
		void  Remove(System.Object key);
		
		int  Count
		{
			get;
			
		}
	}
}
