namespace IBM.XMS.SIB.Trm
{

	using System;
	using System.Collections;
	using IBM.XMS.Util;
	using IBM.XMS.Core;
	
	/// <summary>
	/// Connection settings for attaching: the bus name is required, and endpoints come either from
	/// one given endpoint or from the provider endpoint list in the bootstrap parameters.
	/// </summary>
	class ClientAttachProperties
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(ClientAttachProperties),
			  "XmsSibTRM",
			  "IBM.XMS.NLS.CWSITMessages");

		private static NLSHelper nls_ = tc.NLSHelper;

		// This one is mutable
		private String multicastInterface_ = "none";

		// The three immutable fields
		private String busName_;
		private String meName_;
		private String subnet_;

		private SubscriptionProtocol subscriptionProtocol_;

		// Parameters used for connecting or bootstrapping
		private BootstrapParameters bootstrapParameters_;

		// Optional, nullable TRM endpoint to connect to.
		private TrmEndPoint[] trmEndpoints_;
		private bool userDefinedEPs_ = false;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="siProps"></param>
		/// <param name="attachEndPoint"></param>
		public ClientAttachProperties(	SICoreConnectionProperties siProps,
			                            TrmEndPoint attachEndPoint)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ClientAttachProperties");

			// For the moment just copy references
			subnet_ = siProps.Subnet;

			// Error check busName. We must have one.
			busName_ = siProps.BusName;
			if (busName_ == null)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): Bus name is null.");
				throw new SIException(nls_.FormatResString("NULL_PROPERTY_CWSIT0003", new object[] { "BusName", null }));
			}

			meName_ = siProps.MEName;

			bootstrapParameters_ = siProps.BootstrapParameters;

            if (attachEndPoint != null)
			{
				this.AttachEndpoint = attachEndPoint;
			}
            else
            {
                // We're not getting our trmEndpoints from an ME target,
                // so they must be in the bootstrap parameters.
				if ((bootstrapParameters_ == null))
				{
					throw new SIException(nls_.FormatResString("NULL_PROPERTY_CWSIT0003", new object[] { "BootstrapParameters", null }));
				}

                // Pick up the providerEndpoints which the caller passed on
                // connection factory create.
                string providerEndpoints = bootstrapParameters_.ProviderEndpoints;

                if (providerEndpoints == null || providerEndpoints.Length == 0)
                {
                    throw new SIException(nls_.FormatResString("NULL_PROPERTY_CWSIT0003", new object[] { "providerEndpoints", null }));
                }

                // Each entry must have the form host:port:chain. For example "a:7276:c,b:7277:c"
                // gives two endpoints; an entry with fewer than three parts, or a port that is not
                // a number, throws here.
                string[] endpoints = providerEndpoints.Split(',');
                this.trmEndpoints_ = new TrmEndPoint[endpoints.Length];
                for (int i = 0; i < endpoints.Length; i++)
                {
                    string endpoint = endpoints[i];
                    string[] result = endpoint.Split(':');

                    string host = result[0];
                    string port = result[1];
                    string transportChain = result[2];
                    trmEndpoints_[i] = new TrmEndPoint(host, Convert.ToInt32(port), transportChain);
                }
            }

			if (siProps.MulticastInterface != null)
			{
				multicastInterface_ = siProps.MulticastInterface;
			}

			this.subscriptionProtocol_ = siProps.SubscriptionProtocol;
			
			if (tc.EntryEnabled) Tr.Exit(tc, "ClientAttachProperties");
		}

		public String BusName
		{
			get
			{
				return this.busName_;
			}
		}

		public String MEName
		{
			get
			{
				return this.meName_;
			}
		}

		public String Subnet
		{
			get
			{
				return this.subnet_;
			}
		}

		/// <summary>
		/// Access the trm endpoint(s)
		/// </summary>
		public ICollection TrmEndpoints
		{
			get
			{
				return this.trmEndpoints_;
			}
		}

		public TrmEndPoint AttachEndpoint
		{
			get
			{
				// Returns the first endpoint, which with a parsed list is the first provider
				// endpoint.
				return this.trmEndpoints_[0];
			}
			set
			{
				// Setting an attach endpoint replaces any parsed list with that single endpoint.
				this.trmEndpoints_ = new TrmEndPoint[1];
				this.trmEndpoints_[0] = value;
			}
		}

		public bool UserDefinedProviderEPs
		{
			get
			{
				return this.userDefinedEPs_;
			}
		}
		
		public BootstrapParameters BootstrapParameters
		{
			get
			{
				return this.bootstrapParameters_;
			}
		}
	}
}
