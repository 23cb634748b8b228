using System;

using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Holds the delivery mode, priority and time-to-live for the current destination, and lets
    /// values set on the destination override the ones passed in.
    /// </summary>
    class ProducerProperties
    {
        /// <summary>
        /// Trace 
        /// </summary>
        private static readonly TraceComponent tc =
                Tr.Register(typeof(ProducerProperties),
                            "XmsClientImpl",
                            "IBM.XMS.NLS.CWSMQMessages");

        // Enclosing object
        private XmsMessageProducerImpl enclosingInstance_;

        // Destination to be used for send
        private IDestination dest_;

        // Stored values of delivery mode, priority and TTL of the destination
        private int inDeliveryMode_;
        private int inPriority_;
        private long inTTL_;

        // Stored override values of delivery mode, priority and TTL of messages
        // if set on a Destination
        private int inDeliveryModeOverride_;
        private int inPriorityOverride_;
        private long inTTLOverride_;

        // What is there in here is a number that is most unlikely to be a valid
        // default value on any property
        private int unsetDeliveryMode = Int32.MinValue;
        /// <summary>
        /// Int32.MinValue, the same value as unsetDeliveryMode.
        /// </summary>
        private int unsetPriority = Int32.MinValue;
        /// <summary>
        /// Int32.MinValue widened to long, not Int64.MinValue; an override of exactly this value
        /// would be read as unset.
        /// </summary>
        private long unsetTTL = Int32.MinValue;

        //Construct a producer properties object.
        internal ProducerProperties(XmsMessageProducerImpl myInstance)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ProducerProperties_ctor()");

            enclosingInstance_ = myInstance;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ProducerProperties_ctor()");
        }

        // Return effective delivery mode depending on override existance
        internal virtual int EffectiveDeliveryMode
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "EffectiveDeliveryMode.get()");

                int effectiveValue = unsetDeliveryMode;

                // Before the first Update the override fields are 0, not the unset marker, so 0 is
                // returned as if it were an override.
                if (inDeliveryModeOverride_ != unsetDeliveryMode)
                    effectiveValue = inDeliveryModeOverride_;
                else
                    effectiveValue = inDeliveryMode_;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "EffectiveDeliveryMode.get()");

                return effectiveValue;
            }  
        }

        // Return effective priority depending on override existance
        internal virtual int EffectivePriority
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "EffectivePriority.get()");

                int effectiveValue = unsetPriority;

                if (inPriorityOverride_ != unsetPriority)
                    effectiveValue = inPriorityOverride_;
                else
                    effectiveValue = inPriority_;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "EffectivePriority.get()");

                return effectiveValue;
            }    
        }

        // Return effective TTL depending on override existance
        internal virtual long EffectiveTTL
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "EffectiveTTL.get()");

                long effectiveValue = unsetTTL;

                if (inTTLOverride_ != unsetTTL)
                    effectiveValue = inTTLOverride_;
                else
                    effectiveValue = inTTL_;

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "EffectiveTTL.get()");

                return effectiveValue;
            }    
        }

        // Method filling in destination-dependent data
        internal void Update(
            IDestination dest, 
            int deliveryMode, 
            int priority, 
            long ttl)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Update(IDestination, int, int, long)", new Object[] {dest, deliveryMode, priority, ttl});

            // The cast throws InvalidCastException for a destination that is not an
            // XmsDestinationImpl, and also happens before any field changes.
            dest_ = (XmsDestinationImpl)dest;
            inDeliveryMode_ = deliveryMode;
            inPriority_ = priority;
            inTTL_ = ttl;

            // Clear "Override" values to signify that there isn't any at this moment
            inDeliveryModeOverride_ = unsetDeliveryMode;
            inPriorityOverride_ = unsetPriority;
            inTTLOverride_ = unsetTTL;

            CalcOverrides();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Update(IDestination, int, int, long)");
        }

        // Check for presence of "Override" values on the destination
        private void CalcOverrides()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CalcOverrides()");

            // First delivery mode
            int DMvalue = dest_.GetIntProperty("deliveryMode");

            // Only delivery modes 1 and 2 count as overrides; any other value keeps the value
            // passed to Update.
            if (DMvalue == XMSC.DELIVERY_NOT_PERSISTENT ||
                 DMvalue == XMSC.DELIVERY_PERSISTENT)
            {
                if (XMSC.DELIVERY_PERSISTENT == DMvalue)
                    inDeliveryModeOverride_ = XMSC.DELIVERY_PERSISTENT;
                else if (XMSC.DELIVERY_NOT_PERSISTENT == DMvalue)
                    inDeliveryModeOverride_ = XMSC.DELIVERY_NOT_PERSISTENT;
            }

            // Now priority
            int priority = dest_.GetIntProperty("priority");

            // -2 on the destination means no override; any other value, even one outside 0..9,
            // replaces the value passed to Update.
            if (priority != -2) // since valid priorities are 0..9
                inPriorityOverride_ = priority;

            // and eventually, TTL
            long TTLvalue = dest_.GetLongProperty("timeToLive");

            if (TTLvalue != -2L) // since valid TTL values are >= 0
                inTTLOverride_ = TTLvalue;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CalcOverrides()");
        }
    }
}
