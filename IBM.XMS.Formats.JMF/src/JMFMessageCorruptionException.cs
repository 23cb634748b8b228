namespace IBM.XMS.Formats.JMF
{
    /// 
    /// An exception thrown if the contents of a message received violates
    /// the message proroocol. 
    /// 
    public class JMFMessageCorruptionException : JMFException {

        // constructors

        /// 
        /// Construct a new exception with no reason.
        /// 
        public JMFMessageCorruptionException() {
            // contents inherited from JMFException
        }
    
        /// 
        /// Constructs a new exception with a reason, which is an error message.
        /// 
        public JMFMessageCorruptionException(string message) : base(message) {
            // contents inherited from JMFException.
        }

        /// 
        /// Constructs a new exception with the reason being the string 
        /// version of the root exception.
        /// 
        public JMFMessageCorruptionException(string message, System.Exception exception) : base(message, exception) {
            // contents inherited from JMFException
        }
    
    }
}
