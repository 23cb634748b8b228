using IBM.XMS.Formats.JMF.Impl;

namespace IBM.XMS.Formats.JMF
{
    /// 
    /// The registryFactory provides access to a class which implements
    /// <code>JMFRegistry</code>
    /// 
    public class JMFRegistryFactory
    {
        /// <summary>
        /// While there is only one encoding version, return the static value, otherwise, 
        /// call the instance factory's method (which will vary on env.)
        /// 
        ///</summary>
        public static int JMFEncodingVersion
        {
            // Only one encoding version exists, so this is fixed at 1.
            get { return 1; }
        }
        /// <summary>
        /// Created once when the class is initialised and shared by every caller. Instance always
        /// returns this same registry.
        /// </summary>
        private static JMFRegistry instance_ = new JSRegistry();

        /// <summary>
        /// Separated from the rest so that subclasses may override
        /// ONLY hi version behavior
        /// 
        ///</summary>
        public static JMFRegistry Instance
        {
            get { return instance_; }
        }
    }
}
