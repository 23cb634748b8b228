using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF
{
	/// <summary> A field definition within a schema, reachable through an accessor.
	/// </summary>
	public interface JMFFieldDef:JMFType
	{
		/// <summary> The accessor of this field</summary>
		int Accessor
		{
			get;
		}

		/// <summary> The priority of this field</summary>
		int Priority
		{
			get;
		}
	}
}
