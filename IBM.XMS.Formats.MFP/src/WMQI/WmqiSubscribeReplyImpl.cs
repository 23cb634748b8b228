/*
 * Exposes a control message as typed properties over the inherited message object jmo_, with three
 * tables read lazily into cached WmqiMsgTable fields. Two choice fields gate the optional parts:
 * choice 165 guards ReconnId and the tables at fields 56 and 57, while choice 168 guards
 * MulticastEnabled and the eight-column table at field 59. A getter returns null or false when its
 * choice is not 1, and UpdateDataFields writes back any cached table that reports a change.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiSubscribeReplyImpl : WmqiControlMessageImpl,
	IWmqiSubscribeReply
	{
		/// <summary>
		/// Caches for fields 56, 57 and 59; each stays null until it is read with its guarding
		/// choice at 1, or until it is assigned.
		/// </summary>
		private WmqiMsgTable tminsTable = null;
		private WmqiMsgTable startTimeTable = null;
		private WmqiMsgTable topicsTable = null;

		internal WmqiSubscribeReplyImpl() : base()
		{
		}

		internal WmqiSubscribeReplyImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(162, 2);
			Id = 0;
			// Sets both optional branches off, so a new message reads ReconnId and all three
			// tables as null and MulticastEnabled as false.
			jmo_.SetChoiceField(165, 0);
			jmo_.SetChoiceField(168, 0);
		}

		internal WmqiSubscribeReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength
		{
			get
			{
				// WmqiControlMessageImpl.ApproximateLength adds this fixed 100 to the base length.
				return 100;
			}
		}

		public int Id {
			get {
				return jmo_.GetIntField(54);
			}
			set {
				jmo_.SetIntField(54, value);
			}
		}

		public string ReconnId {
			get {
				string result = null;
				if (jmo_.GetChoiceField(165) == 1)
				{
					result = (string)jmo_.GetField(55);
				}
				return result;
			}
			set {
				jmo_.SetField(55, value);
			}
		}

		public bool MulticastEnabled {
			get {
				bool result = false;
				if (jmo_.GetChoiceField(168) == 1)
				{
					result = jmo_.GetBooleanField(58);
				}
				return result;
			}
			set {
				jmo_.SetBooleanField(58, value);
			}
		}

		public IWmqiTable TminsTable {
			get {
				// A cached table is returned even if choice 165 is no longer 1; only the first
				// read checks the choice.
				if (tminsTable != null)
					return tminsTable;
								
				// if this field wasn't here before, don't go looking for it now
				if (jmo_.GetChoiceField(165) != 1)
					return null;

				tminsTable = jmo_.GetTableField(56,
					// columns
					new int[] { 0, 1 });

				return tminsTable;
			}
			set {
				// A null value becomes a new two-column WmqiMsgTable, so field 56 and the cache
				// always receive a table; the setter does not set choice 165 itself.
				if (value == null) value = new WmqiMsgTable(null, 2);

				jmo_.SetTableField(value,
					// tmins table 
					56,
					// columns
					new int[] { 0, 1 });
				
				// update the reference to the tmins table
				tminsTable = (WmqiMsgTable)value;
			}
		}

		public IWmqiTable StartTimeTable {
			get {
				if (startTimeTable != null)
					return startTimeTable;
								
				if (jmo_.GetChoiceField(165) != 1)
					return null;

				startTimeTable = jmo_.GetTableField(57,
					// columns
					new int[] { 0, 1 });

				return startTimeTable;
			}
			set {
				if (value == null) value = new WmqiMsgTable(null, 2);

				jmo_.SetTableField(value,
					// start time table
					57,
					// columns
					new int[] { 0, 1 });
				
				// update the reference to the start time table
				startTimeTable = (WmqiMsgTable)value;
			}
		}

		public IWmqiTable TopicsTable {
			get {
				if (topicsTable != null)
					return topicsTable;
								
				// if this field wasn't here before, don't go looking for it now
				if (jmo_.GetChoiceField(168) != 1)
					return null;

				topicsTable = jmo_.GetTableField(59,
					// columns
					new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }); 

				return topicsTable;
			}
			set {
				// A null value becomes a new eight-column table, matching the eight column indexes
				// passed below.
				if (value == null) value = new WmqiMsgTable(null, 8);

				jmo_.SetTableField(value,
					// topics table
					59,
					// columns
					new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }); 

				// update the reference to the topics table
				topicsTable = (WmqiMsgTable)value;
			}
		}

		protected internal override void UpdateDataFields()
		{
			// The base update runs first, then each cached table whose IsChanged is true is
			// written back, so edits made through the table objects reach jmo_.
			base.UpdateDataFields();
			// this object could have been messed up with
			if (tminsTable != null && tminsTable.IsChanged)
				TminsTable = tminsTable;
			if (startTimeTable != null && startTimeTable.IsChanged)
				StartTimeTable = startTimeTable;
			if (topicsTable != null && topicsTable.IsChanged)
				TopicsTable = topicsTable;
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiSubscribeReplyImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
