using System;
using System.Collections;

namespace IBM.XMS.Match.Selector.Impl
{
	
	/// <summary> Implementation of the <code>PositionAssigner</code> that simply
	/// assigns positions in the order that identifiers are discovered.
	/// 
	/// This strategy has nothing to do with field or index tie-ins.
	/// Provided merely for unit tests of selector-related functionality.
	/// </summary>
	internal sealed class PositionAssignerImpl : IPositionAssigner
	{
		
		/// <see cref="IPositionAssigner.Assign"/>
		public void  Assign(Identifier id)
		{
			String name = null;
			// The type code selects a prefix, so the same name under different codes gets separate
			// positions. Codes OBJECT and UNTYPED share the U prefix.
			switch (id.Type)
			{
				
				case IIdentifier_Fields.BOOLEAN:
					name = "B:" + id.Name;
					break;
				
				case IIdentifier_Fields.STRING:
					name = "S:" + id.Name;
					break;
				
				case IIdentifier_Fields.TOPIC:
					name = "T:" + id.Name;
					break;
				
				case IIdentifier_Fields.OBJECT:
				case IIdentifier_Fields.UNTYPED:
					name = "U:" + id.Name;
					break;
				
				default: 
					name = "N:" + id.Name;
					break;				
			}
			
			if (name != null)
			{
				// Positions start at 0 and grow by one per new key. A key seen before reuses its
				// number.
				if (positions.Contains(name))
				{
					id.OrdinalPosition = (int) positions[name];
				}
				else
				{
					int position = nextPosition++;
					positions[name] = position;
					id.OrdinalPosition = position;
				}
			}
		}
		private IDictionary positions = new Hashtable();
		private int nextPosition = 0;
	}
}
