using System.Threading;

namespace IBM.XMS.Util{
	/// <summary>
	/// Types that can be scheduled to execute by a ThreadPool.
	/// </summary>
	public interface IThreadRunnable{
		/// <summary>
		/// Execute the initialization routine of a thread that will in
		/// time run this object.
		/// </summary>
		void Run ();
	}
}
