/*
 * Exposes an admin message holding a bool at field 42 and a three-column table at field 43. The
 * table is read lazily into a cached WmqiMsgTable, and UpdateDataFields writes that cache back
 * when it reports changes, so edits made on the table object reach jmo_.
 */
namespace IBM.XMS.Formats.MFP.WMQI {
	using System.Collections;
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	internal class WmqiFeatureExchangeMessageImpl : WmqiAdminMessageImpl,
	IWmqiFeatureExchangeMessage
	{
		/// <summary>
		/// Cached view of field 43; it stays null until the first read or set.
		/// </summary>
		private WmqiMsgTable featureTable = null;

		internal WmqiFeatureExchangeMessageImpl() : base()
		{
		}

		internal WmqiFeatureExchangeMessageImpl(int flag) : base (flag)
		{
			jmo_.SetChoiceField(149, 7);
			Query = false;
			Features = null;
		}

		internal WmqiFeatureExchangeMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		protected override int GuessPayloadLength 
		{
			get
			{
				// The estimate is 4 plus 100 for each table row, so 3 rows give 304 and an empty
				// table gives 4.
				int result = 4;
				IList t = (IList)jmo_.GetField(43);
				result += (t.Count * 100);
				return result;
			}
		}

		public bool Query {
			get {
				return jmo_.GetBooleanField(42);
			}
			set {
				jmo_.SetBooleanField(42, value);
			}
		}

		public IWmqiTable Features {
			get {
				if (featureTable == null) {
					featureTable = jmo_.GetTableField(43,
						// columns
						new int[] { 0, 1, 2 });
				}
				return featureTable;
			}
			set {
				// A null value becomes a new three-column WmqiMsgTable, so the cache is never null
				// after a set; a value of another IWmqiTable type fails the cast below.
				if (value == null) value = new WmqiMsgTable(null, 3);

				jmo_.SetTableField(value,
					// feature table
					43,
					// columns
					new int[] { 0, 1, 2 });
				// update the reference to the features table
				featureTable = (WmqiMsgTable)value;
			}
		}

		protected internal override void UpdateDataFields()
		{
			// The base update runs first, then the cached table is written back only if IsChanged
			// is true.
			base.UpdateDataFields();
			// this object could have been messed up with
			if (featureTable != null && featureTable.IsChanged)
				Features = featureTable;
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiFeatureExchangeMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}
