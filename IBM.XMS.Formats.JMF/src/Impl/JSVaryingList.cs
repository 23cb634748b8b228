using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>  Extends the java.util.List with methods that work in parallel to the JMFNativePart */
	/// style get* set* methods of accessing the list.
	/// Also a couple of JMF implementation specific accessors.
	/// </summary>
	internal interface JSVaryingList : JMFList
	{
		/* *
		* For Box Lists (and encapsulated array lists) the indirection of the list
		* elements.                             
		*/
		int Indirection
		{
			get;

		}

		/* *
		* For Box Lists (and encapsulated array lists) the definition of the list element.
		*/
		JSField ElementType
		{
			get;

		}
	}
}
