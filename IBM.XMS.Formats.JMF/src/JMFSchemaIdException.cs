using System;

namespace IBM.XMS.Formats.JMF
{
    /// 
    /// An exception raised when a message is received with an unknown
    /// schema identifier.
    /// 
    public class JMFSchemaIdException : JMFException {

        // constructors

        /// 
        /// Construct a new exception with no reason.
        /// 
        public JMFSchemaIdException() : base()
        {
            // contents inherited from Exception
        }
    
        /// 
        /// Constructs a new exception with a reason, which is an error message.
        /// 
        public JMFSchemaIdException(string message) : base(message)
        {
            // contents inherited from Exception
        }
    }
}
