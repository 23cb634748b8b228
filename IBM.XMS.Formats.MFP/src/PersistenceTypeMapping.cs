using IBM.XMS.Core;
namespace IBM.XMS.Formats.MFP
{
	/// <summary>
	/// This class has methods to map a reliability type and persistence type
	/// </summary>
	
	internal class PersistenceTypeMapping
	{
		/// <summary>
		/// This function returns persistence for a reliability passed
		/// </summary>
		
		internal static PersistenceType ReliabilityToPersistence(Reliability reliability)
		{
			// Reliability levels are grouped by whether they survive a restart. The three
			// NonPersistent levels map to NonPersistent and the two Persistent levels map to
			// Persistent.
			switch (reliability)
			{
				case Reliability.Unknown:
					return PersistenceType.Unknown;
				case Reliability.BestEffortNonPersistent:
				case Reliability.ExpressNonPersistent:
				case Reliability.ReliableNonPersistent:
					return PersistenceType.NonPersistent;
				case Reliability.ReliablePersistent:
				case Reliability.AssuredPersistent:
					return PersistenceType.Persistent;
				// A reliability value not listed above maps to Unknown instead of throwing.
				default:
					return PersistenceType.Unknown;
			}
		}
	}
}
