using System;

namespace IBM.XMS.Formats.JMF
{
    /// 
    /// This exception is thrown if an attempt is made to use a function which
    /// has not yet been implemented.
    /// 
    public class JMFModelNotImplementedException : JMFException {

        // constructors

        /// 
        /// Construct a new exception with no detail.
        /// 
        public JMFModelNotImplementedException() : base()
        {
            // contents inherited
        }
    
        /// 
        /// Constructs a new exception with a detail message.
        /// 
        public JMFModelNotImplementedException(String message) : base(message)
        {
            // contents inherited
        }

    }

}
