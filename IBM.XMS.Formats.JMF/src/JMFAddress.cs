namespace IBM.XMS.Formats.JMF
{
    /// 
    /// The base class for all addresses which do not include a detailed schema
    /// definition. As this class is used to wrap a byte[], equality is that
    /// of reference equality, not value equality.
    /// 
    public class JMFAddress {
    
        private byte[] content_;

        // public constructors

        /// 
        /// Constructs a JMFAddress from a given byte[] content. 
        /// This object is intended to be immutable, thus the causal 
        /// operations should copy the contents when returning 
        /// a different value
        /// 
        public JMFAddress(byte[] content) { content_ = content; }

        /// 
        /// Constructs a copy of another JMFAddress.
        /// 
        public JMFAddress(JMFAddress toCopy) { content_ = (byte[]) toCopy.Content.Clone(); }

        /// 
        /// Returns the underlying byte[] content of this address, 
        /// and reference held
        /// @returns  Answer the byte[] containing the binary contents 
        ///           of this address, should never return null ... unless
        ///           of course what comprises an address in the future
        ///           can be null.
        /// 
        public byte[] Content { get { return content_; } }
    }
}
