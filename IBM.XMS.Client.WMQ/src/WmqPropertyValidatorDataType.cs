namespace IBM.XMS.Client.WMQ
{
	using System;
	using IBM.XMS;
	using IBM.XMS.Util;

	/// <summary>
	/// WmqPropertyValidatorDataType holds the name and value of a property to validate.
	/// </summary>
	public class WmqPropertyValidatorDataType
	{
		static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyValidatorDataType), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		// Domain types.
		/// <summary>Administrative domain</summary>
		public static readonly int MQXMS_PROPERTY_DOMAIN_ADMIN     = 1;
		/// <summary>Short Administrative domain</summary>
		public static readonly int MQXMS_PROPERTY_DOMAIN_SHORTADMIN = 2;
		/// <summary>URI domain</summary>
		public static readonly int MQXMS_PROPERTY_DOMAIN_URI       = 3;
		/// <summary>Canonical domain</summary>
		public static readonly int MQXMS_PROPERTY_DOMAIN_CANONICAL = 4;

		/// <summary>
		/// The name of the property.
		/// </summary>
		private string name;
      
		/// <summary>
		/// The value of the property. 
		/// </summary>
		private Object  value;

		/// <summary>
		/// Create a WmqPropertyValidatorDataType
		/// </summary>
		/// <param name="name_">
		/// name of property to validate.
		/// </param>
		/// <param name="value_">
		/// value of property to validate.
		/// </param>
		public WmqPropertyValidatorDataType(string name_, Object value_)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqPropertyValidatorDataType_ctor(String, Object)");

			name = name_;
			value = value_;

			if (tc.EntryEnabled) Tr.Exit(tc, "WmqPropertyValidatorDataType_ctor(String, Object)");
		}

        /// <summary>
        /// Get/set the name
        /// </summary>
        public string Name
        {
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Name.get(), value = " + name);
				return name;
			}
    
			set
			{
				// Inside the setter, the trace reads the field 'value' and not the incoming name,
				// because the field hides nothing here.
				if (tc.DebugEnabled) Tr.Debug(tc, "Name.set(), value = " + value);
				name = value;
			}
        }

        /// <summary>
        /// Get/set the value
        /// </summary>
        public Object Value
        {
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Value.get(), value = " + value);
				return value;
			}

			set
			{
				// Inside this setter, 'value' is the incoming argument, so the trace shows the new
				// value before it is stored.
				if (tc.DebugEnabled) Tr.Debug(tc, "Value.set(), value = " + value);
				this.value = value;
			}
        }

	}
}
