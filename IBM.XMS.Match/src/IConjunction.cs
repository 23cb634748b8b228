/*
 * Declares a conjunction of simple tests plus a residual selector, extended through And.
 */
namespace IBM.XMS.Match
{
	public interface IConjunction
	{
		ISimpleTest[] SimpleTests
		{
			get;
			
		}
		ISelector Residual
		{
			get;
			
		}
		bool And(ISimpleTest newTest);
		void And(ISelector newResid);
		bool Organize();
	}
}
