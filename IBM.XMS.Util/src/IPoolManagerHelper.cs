using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Used to record which pool an object is added to for later re-use 
    /// </summary>
    public interface IPoolManagerHelper
    {
        /// <summary>
        /// Gets or sets a short that can be used to record which pool an object
        /// is added to.
        /// </summary>
        /// <value>The id of the pool.</value>
        Int16 PoolId { get; set; }
    }
}
