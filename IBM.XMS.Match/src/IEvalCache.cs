/*
 * Declares a cache of expression values keyed by integer id and sized by PrepareCache.
 */
namespace IBM.XMS.Match
{
	public interface IEvalCache
	{
		void PrepareCache(int size);
		System.Object GetExprValue(int id);
		void SaveExprValue(int id, System.Object val);
	}
}
