using System;

namespace IBM.XMS.Formats.JMF
{
    /// 
    /// JMFException.cs - the base class for all JMF-specific exceptions
    ///
    /// IBM XMS.Jms-like .NET Format and Utility Library
    /// 
    public class JMFException : Exception
    {
        
        // constructors
        /// 
        /// Construct a new exception with no reason
        /// 
        public JMFException()
        {
           // contents inherited from Exception
        }

        /// 
        /// Constructs a new exception with a reason, which is an error message
        /// 
        public JMFException(string reason) : base(reason)
        {
           // contents inherited from Exception
        }

        /// 
        /// Construct a new exception with the reason being the string of the root exception
        /// 
        public JMFException(string reason, Exception exception) : base(reason, exception)
        {
           // contents inherited from Exception
        }
    }
}
