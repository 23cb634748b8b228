/*
 * Adds one private constant to the partial WMQ connection factory, which inherits
 * WmqPropertyContext and implements ProviderConnectionFactory.
 */
namespace IBM.XMS.Client.WMQ
{
    using IBM.XMS.Client.Impl;
    using IBM.XMS.Admin.Objects;
    using IBM.XMS.Provider;
    using IBM.XMS.Util;
    using IBM.WMQ.Nmqi;
    using IBM.XMS;
    using System;
    using System.Collections;
    using System.Web;

    /// <summary>
    /// Connection factory for WebSphere MQ.
    /// </summary>
    public partial class WmqConnectionFactory :
        WmqPropertyContext,
        IBM.XMS.Provider.ProviderConnectionFactory
    {
        /// <summary>
        /// Being private, it can be read only inside WmqConnectionFactory's own partial parts.
        /// </summary>
        private const int INITIAL_CAPACITY = 48;
    }
}
