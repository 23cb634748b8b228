/*
 * Declares a store of match targets that are added and removed per conjunction, searched against a
 * message key into a results collector, and checked for topic syntax.
 */
namespace IBM.XMS.Match
{
	public interface IMatchSpace
	{
		void AddTarget(IConjunction conjunction, MatchTarget obj);
		bool CheckTopicSyntax(System.String topic);
		void CheckEventTopicSyntax(System.String topic);
		void Search(System.Object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result);
		void RemoveTarget(IConjunction conjunction, MatchTarget target);
		void Statistics(System.IO.StreamWriter wtr); 
		void Clear();
	}
}
