namespace IBM.XMS.Formats.JMF
{
    /// 
    /// An exception thrown when a type error is discovered
    /// when setting a value of an accessed through a particular
    /// accessor.
    /// 
    public class JMFSchemaViolationException : JMFException {

        // constructors

        /// 
        /// Construct a new exception with no reason.
        /// 
        public JMFSchemaViolationException() {
            // contents inherited from JMFException
        }
    
        /// 
        /// Constructs a new exception with a reason, which is an error message.
        /// 
        public JMFSchemaViolationException(string message) : base(message) {
            // contents inherited from JMFException.
        }

    }
}
