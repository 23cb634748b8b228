using System;

using IBM.XMS.Util;

namespace IBM.XMS.Core.Impl
{
    /// <summary>
    /// Class SelectionCriteriaImpl
    /// </summary>
    class SelectionCriteriaImpl : ISelectionCriteria
    {

        /// <summary>
        /// The tc Field
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(SelectionCriteriaImpl), TraceConstants.MSG_GROUP, TraceConstants.MSG_BUNDLE);
        static SelectionCriteriaImpl()
        {
            if(tc.DebugEnabled) Tr.Debug(tc, " @(#)clients/dotnetclient/src/code/Core/Impl/SelectionCriteriaImpl.cs, netClient, nn200, nn200-L140304 1.6.1.1");
        }

        #region Private class members

        /// <summary>
        /// The domain_ Field
        /// </summary>
        private SelectorDomain domain_ = SelectorDomain.Unspecified;

        /// <summary>
        /// The discriminator_ Field
        /// </summary>
        private string discriminator_;
        /// <summary>
        /// The selectionCriteria_ Field
        /// </summary>
        private string selectorString_;
        #endregion


        #region Constructors


        /// <summary>
        /// Creates a SelectionCriteria with the given values
        /// </summary>
        /// <param name="discriminator">The discriminator</param>
        /// <param name="selectorString">The selector string</param>
        /// <param name="selectorDomain">The selector domain</param>
        public SelectionCriteriaImpl( string discriminator,
            string selectorString, 
            SelectorDomain selectorDomain)
        {
            // Stores values with no checks; null selector string and Unspecified domain are both
            // accepted.
            if (tc.EntryEnabled) Tr.Entry(tc, "SelectionCriteriaImpl", new object [2] {selectorString, selectorDomain});
            this.discriminator_ = discriminator;
            this.selectorString_ = selectorString;
            this.domain_ = selectorDomain;
            if (tc.EntryEnabled) Tr.Exit(tc, "SelectionCriteriaImpl");
        }
        #endregion Constructors

        #region Public Methods

        //------------------------------------------------------------------------------
        // Properties: SelectionCriteria.GetSelectorDomain/SetSelectorDomain
        //------------------------------------------------------------------------------
        public virtual SelectorDomain SelectorDomain
        {
            get {return domain_; }
            set {domain_ = value;}
        }

        //------------------------------------------------------------------------------
        // Properties: SelectionCriteria.GetSelectorString/SetSelectorString
        //------------------------------------------------------------------------------
        public virtual string SelectorString
        {
            get { return selectorString_; }
            set { selectorString_ = value; }
        }

        //------------------------------------------------------------------------------
        // Properties: SelectionCriteria.GetDiscriminator/SetDiscriminator
        //------------------------------------------------------------------------------
        public virtual string Discriminator
        {
            get { return discriminator_; }
            set { discriminator_ = value; }
        }


        /// <summary>
        /// Returns string that is a concatenation of the SelectorDomain, and 
        /// selector string.  The purpose is to simplify the serialized form 
        /// so that we do not have to expose the SelectorDomain type to all clients.
        /// 
        /// </summary>
        /// <returns> the selector as string </returns>
        public virtual string SelectorAsString()
        {
            // An Unspecified domain gives "" whatever the selector is, so that criteria serializes
            // the same as no selector.
            string str = "";
            if (domain_ != SelectorDomain.Unspecified)
            {
                // Example: domain SIMessage with selector "a=1" gives "SIMessage:a=1"; a null
                // selector gives "SIMessage:".
                str = domain_.ToString()+":";
                // Check that the selector string is not null. It is possible to get 
                // a domain being set and a null string.
                if (selectorString_ != null)
                {
                    str += selectorString_;
                }
            }
            return str;
        }
        #endregion Public Methods

        #region System.Object


        /// <summary>
        /// Provides an implementation of GetHashCode() for chaining implementations
        /// of Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // Hash is by the discriminator and selector string only, since Equals does not always
            // compare the domain.
            unchecked
            {
                int hash = (discriminator_ == null) ? 0 : discriminator_.GetHashCode();
                return hash * 31 + ((selectorString_ == null) ? 0 : selectorString_.GetHashCode());
            }
        }


        /// <summary>
        /// Chaining Equals should check that both objects are of the same type and then
        /// either continue to test values if appropriate or call base.Equals
        /// </summary>
        /// <param name="other">The reference object with which to compare.</param>
        /// <returns>true if this instance is equal to the specified object, otherwise false.</returns>
        public override bool Equals(object other)
        {
            // Both discriminators must be null or equal. If both selector strings are null the
            // domain is not compared; otherwise the selectors and domains must both match.
            bool equals = false; // pessimistic.

            // Check the object passed in against our type. 
            if (other is SelectionCriteriaImpl)
            {
                SelectionCriteriaImpl otherCr = (SelectionCriteriaImpl)other;
                // Only this side's discriminator is null-checked here; a null on one side only
                // leaves equals false.
                if (otherCr.discriminator_ == null)
                {
                    if (discriminator_ == null)
                    {
                        if (otherCr.selectorString_ == null)
                        {
                            if (selectorString_ == null)
                            {
                                equals = true; // if selector string also null
                            }
                        }
                        else if (selectorString_ != null)
                        {
                            if (selectorString_.Equals(otherCr.selectorString_))
                            {
                                if (domain_.Equals(otherCr.domain_))
                                {
                                    equals = true; // if selectorstring2 not null too
                                }
                            }
                        }
                    }
                }
                else if (discriminator_ != null)
                {
                    if (discriminator_.Equals(otherCr.discriminator_))
                    {
                        if (otherCr.selectorString_ == null)
                        {
                            if (selectorString_ == null)
                            {
                                equals = true;
                            }
                        }
                        else if (selectorString_ != null)
                        {
                            if (selectorString_.Equals(otherCr.selectorString_))
                            {
                                if (domain_.Equals(otherCr.domain_))
                                {
                                    equals = true; // if selectorstring2 not null too
                                }
                            }
                        }
                    }
                }
            }

            return equals;
        }


        #endregion System.Object
    }
}
