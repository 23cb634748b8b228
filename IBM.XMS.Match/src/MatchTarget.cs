using System;
using System.Collections.Generic;
using IBM.XMS.Util;

namespace IBM.XMS.Match
{
	/// <summary>
	/// This class provides a general interface for subscribing to the
	/// message arbitration system. It consists of a message consumer
	/// (such as a Queue) which can be associated with a query at
	/// registration time, and an index used to identify the source of
	/// messages matched by that query.
	/// </summary>
	public abstract class MatchTarget : ICloneable
	{
		/// <summary>
		/// This provides a hint about the class type of consumers.
		/// </summary>
		private int type;
		private int index;

		public abstract object Clone();

		/// <summary>
		/// The constructor is internal, so only this assembly can derive new kinds of target. Type
		/// is fixed for the target's whole life.
		/// </summary>
		internal MatchTarget(int type)
		{
			this.type = type;
		}

		public virtual int Index
		{
            get { return index; }
            set { index = value; }
		}

		public int Type
		{
            get { return type;}
		}

		/// <summary>
		/// Any failure in Clone is logged first and then rethrown. Because "throw ex" is used, the
		/// original stack trace is lost.
		/// </summary>
		public virtual MatchTarget Duplicate()
		{
			try
			{
				return (MatchTarget)Clone();
			}
			catch(Exception ex)
			{
			   FFDCFilter.ProcessException( ex,
                "IBM.XMS.Match.MatchTarget",
                "XMS_MATCH_1",
                this);
				throw ex;
			}
		}
	}
}
