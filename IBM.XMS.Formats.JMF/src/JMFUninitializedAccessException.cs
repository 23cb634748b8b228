using System;

namespace IBM.XMS.Formats.JMF
{
    /// 
    /// This exception is thrown if a value of a JMFMessage has not been
    /// set, and its current value is required.
    /// 
    public class JMFUninitializedAccessException : JMFException {

        // constructors

        /// 
        /// Constructs an exception with no reason.
        /// 
        public JMFUninitializedAccessException() : base() {
            // contents inherited from Exception
        }

        /// 
        /// Constructs an exception with a reason, which is an error message.
        /// 
        public JMFUninitializedAccessException(String reason) : base(reason)
        {
            // contents inherited from Exception
        }
    }
}
