using System;
using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
	/// <summary>
	/// Manages the relationship between types and accessor numbers
	/// for an underlying list of variant types.
	/// 
	/// An any simple type is the equivalent of an XSD sequence (list), where each
	/// element of the list is a choice.  Each element of the list can have a different
	/// type associated with it; the GetAccessor method exists to determine which
	/// type is used by a particular element in a list of choices.  This method
	/// expects to be given an object (or its type) and will respond with the array
	/// element number which accesses the element.
	///
	/// The choice to accessor number mapping can be queried with the
	/// ChoiceToAccessor method.  This is called with a choice value, and it will
	/// respond with the array element number which accesses the chosen element.
	/// </summary>

	internal class AnySimpleType
	{
		/* --------------------------------------------------------- */
		// Cases of the typed value choice of a property list entry in the envelope schema.
		internal const int BooleanType = 1;
		internal const int ByteType = 2;
		internal const int ShortType = 3;
		internal const int IntType = 4;
		internal const int LongType = 5;
		internal const int FloatType = 6;
		internal const int DoubleType = 7;
		internal const int StringType = 8;

		/* --------------------------------------------------------- */

        private Hashtable typeToAccessor = new Hashtable();

        /// <summary>
        /// Indexed by choice value, holding the accessor for that choice; sized maxChoice + 1 so
        /// choice values 0 to maxChoice fit.
        /// </summary>
        private int [] choiceToAccessor;
		
		/* --------------------------------------------------------- */

		/// <summary>
		/// Create a new empty AnySimpleType
		/// </summary>
		/// <param name="maxChoice">the maximum value which will be used in a choice field</param>
		
		internal AnySimpleType(int maxChoice)
		{
			// For example maxChoice 5 gives six slots, for choices 0 to 5; unmapped slots stay 0.
			choiceToAccessor = new int[maxChoice + 1];
		}
		
		/* --------------------------------------------------------- */
		
		/// <summary>
		/// Add a mapping, mapping a type to one array element number,
		/// and also mapping a choice value to that array element number.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="choice"></param>
		/// <param name="accessor"></param>
		
		internal void AddMapping(Type type, 
		                       int choice, 
		                       int accessor)
		{
			// Hashtable.Add throws on a duplicate type, so each type may be mapped only once; a
			// choice above maxChoice throws IndexOutOfRangeException after the type is already
			// added.
			typeToAccessor.Add(type, accessor);		
			choiceToAccessor[choice] = accessor;
		}
		
		/* --------------------------------------------------------- */
		
		/// <summary>
		/// Get an array accessor for a particular choice value
		/// </summary>
						
		internal int ChoiceToAccessor(int choice)
		{
			// An out of range choice throws; an unmapped in-range choice returns 0, not -1.
			return choiceToAccessor[choice];
		}
		
		/* --------------------------------------------------------- */
		
		/// <summary>
		/// Determine which accessor to use based on an object.
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>

		internal int GetAccessor(Object val)
		{
            // Hashtable key order is unspecified, so if the value fits more than one mapped type,
            // for example a base and a derived type, which accessor wins is not fixed.
            foreach (Type type in typeToAccessor.Keys )
            {
                // A null val throws here on GetType.
                if (type.IsAssignableFrom(val.GetType()))
                {
                    return (int)typeToAccessor[type];
                }
            }
            // -1 means no mapped type accepts this value.
            return -1;
		}

		/* --------------------------------------------------------- */
		
		/// <summary>
		/// Given a type, determine the array element number.
		/// </summary>
		/// <param name="obType"></param>
		/// <returns></returns>

		internal int GetAccessor(Type obType)
		{
            foreach (Type type in typeToAccessor.Keys)
            {
                if (type.IsAssignableFrom(obType))
                {
                    return (int)typeToAccessor[type];
                }
            }
            // -1 means no mapped type accepts this type.
            return -1;           
		}
		
		/* --------------------------------------------------------- */
	}
}
