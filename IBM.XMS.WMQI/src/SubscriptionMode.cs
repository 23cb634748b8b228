namespace IBM.XMS.WMQI
{
using System;

    /// <summary>
    /// Enum type defining the subscription mode.
    /// </summary>
    internal enum SubscriptionMode
    {
        /// <summary>
        /// Values start at 1, so default(SubscriptionMode) is not a named mode.
        /// </summary>
        BestEffort = 1 ,
        JmsCompliant = 2 ,
        Guaranteed = 3 ,
        Durable = 4
    }
}
