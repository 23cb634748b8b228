/*
 * Identifies a connection destination by IP endpoint, transport chain and an optional table of
 * string properties, with value equality over all three so targets can be compared or used as
 * keys. Fields are public and mutable, and the copy constructor shares the same property table
 * rather than copying it.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;

namespace IBM.XMS.Comms
{
	public sealed class ConnectionTarget
	{
		public IPEndPoint host;
		public TransportChain chain;
        public Hashtable xmsCommsProps;

        public ConnectionTarget (ConnectionTarget ct)
        {
            host = ct.host;
            chain = ct.chain;
            xmsCommsProps = ct.xmsCommsProps;
        }
        public ConnectionTarget(IPEndPoint host,
								TransportChain chain)
        {
            this.host = host;
            this.chain = chain;
            this.xmsCommsProps = null;
        }

        public ConnectionTarget(IPEndPoint host,
								TransportChain chain,
                                Hashtable xmsCommsProps)
        {
            this.host = host;
            this.chain = chain;
            this.xmsCommsProps = xmsCommsProps;
        }

		public ConnectionTarget()
		{}

		public override int GetHashCode()
		{
            // Hashes only host and chain, so targets that differ just in properties collide, but
            // equal targets always hash alike.
            int hash = this.host.GetHashCode() | 
                       this.chain.GetHashCode();
			return hash;
		}

		public override bool Equals(object o)
		{
			if( this == o )
				return true;

			ConnectionTarget other = o as ConnectionTarget;

			if (other == null)
				return false;

			// The host and chain must be the same.
			if (!other.host.Equals(this.host) ||
				!other.chain.Equals(this.chain) )
				return false;

		    // Two missing tables count as equal; one missing and one present do not, even if the
		    // present table is empty.
		    if (other.xmsCommsProps == null && this.xmsCommsProps == null)
		        return true;

            if (other.xmsCommsProps == null || this.xmsCommsProps == null)
                return false;

            bool failed = false;
            // Each table's entries are looked up in the other, in both directions, so a key
            // present on only one side compares its value against null and fails unless that value
            // is null; values are cast to String.
            IDictionaryEnumerator i = this.xmsCommsProps.GetEnumerator();
            while (i.MoveNext())
            {
                if (!String.Equals((String)other.xmsCommsProps[i.Key], (String)i.Value))
                {
                    failed = true;
                    break;
                }
            }
            if ( failed ) 
                return false;

            i = other.xmsCommsProps.GetEnumerator();
            while (i.MoveNext())
            {
                if ( !String.Equals((String)this.xmsCommsProps[i.Key], (String) i.Value) )
                {
                    failed = true;
                    break;
                }
            }

            return !failed;
		}


		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			b.AppendFormat("({0}, {1})", host, chain);
            if (xmsCommsProps != null)
            {
                IDictionaryEnumerator i = this.xmsCommsProps.GetEnumerator();
                while (i.MoveNext())
                    b.AppendFormat("{0}={1}", i.Key.ToString(), (String)i.Value);
            }
			return b.ToString();
		}
	}
}
