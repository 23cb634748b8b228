using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using IBM.XMS.NLS;

namespace IBM.XMS.Util {
  /// <summary>
  /// Implements similar functionality as the Java DataOutputStream class.
  /// </summary>
  public sealed class DataWriter : IDisposable {
    /// <summary>Trace component associated with this class.</summary>
    private static readonly TraceComponent tc = Tr.Register(
        typeof(DataWriter),
        "XmsUtil",
        "IBM.XMS.NLS.CWSIUMessages");

    /// <summary>Internal output/sink Stream this DataWriter wraps.</summary>
    private Stream output_;
    /// <summary>
    /// Created on first string write and then reused.
    /// </summary>
    private System.Text.UTF8Encoding encoder = null;
    /// <summary>Temporary buffer used for writing bool/short/int/float/long/double/string.</summary>
    private byte[] temp_ = new byte[8];
    /// <summary>Flag which indicates whether this DataWriter has been disposed off.</summary>
    private bool disposed_ = false;

    /// <summary>
    /// Constructs a new DataWriter given the underlying stream to wrap.
    /// The stream parameter must not be null, must be writeable.
    /// </summary>
    public DataWriter(Stream output) {
      if (tc.EntryEnabled) Tr.Entry(tc, "DataWriter");
      if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): output = " + output);

      // Guard input parameter
      try {
        if (output == null) {
          if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): output == null.");
          throw new ArgumentNullException("output");
        }
        if (!output.CanWrite) {
          if (tc.DebugEnabled) Tr.Debug(tc, "ctor(): output not writeable!");
          // A non-writable stream is rejected at construction, so later writes never fail for that
          // reason.
          throw new ArgumentException();
        }
        this.output_ = output;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "DataWriter");
      }
    }

    //
    // Internal
    //

    /// <summary>Throws ObjectDisposedException if this DataWriter has been disposed.</summary>
    private void ThrowIfDisposed() {
      if (disposed_) {
        if (tc.EventEnabled) Tr.Event(tc, "ThrowIfDisposed():  Object is diposed, throwing exception.");
        throw new ObjectDisposedException(GetType().FullName);
      }
    }

    /// <summary>Disposes associated resources, if invoked by Dispose(true).</summary>
    private void Dispose(bool disposing) {
      if (!disposed_) {
        if (disposing) {
          output_.Dispose();
        }
      }
      // Dispose can be called repeatedly, and the wrapped stream is disposed only the first time.
      disposed_ = true;
    }

    //
    // System.IO.Stream methods and properties
    //

    /// <summary>Gets the underlying Stream of this DataWriter.</summary>
    public Stream BaseStream {
      get {
        ThrowIfDisposed();
        return output_;
      }
    }

    /// <summary>Closes the DataWriter and the associated Stream.</summary>
    public void Close() { 
      Dispose();
    }

    /// <summary>Clears all buffers for the current writer and causes any buffered data to be written to the underlying device. See Stream.Flush().</summary>
    public void Flush() {
      ThrowIfDisposed();
      output_.Flush();
    }

    /// <summary>See Stream.WriteByte(byte).</summary>
    public void Write(byte value) {
      ThrowIfDisposed();
      output_.WriteByte(value);
    }

    /// <summary>See Stream.Write(byte[], int, int).</summary>
    /// <remarks>This method is not in Java, so we should not use it to exchange data with Java</remarks>
    public void Write(byte[] value, int offset, int length) {
      ThrowIfDisposed();
      output_.Write(value, offset, length);
    }
    /// <summary>Writes 1-byte boolean true (non-zero), false (zero) to the stream.</summary>
    public void Write(Boolean value) {
      ThrowIfDisposed();
      Write((byte)(value == true ? 1 : 0));
    }

    /// <summary>
    /// Writes 2-byte Unicode char to the stream, by converting it to a short
    /// and then delegating to Write(Int16).
    /// </summary>
    public void Write(Char value) {
      ThrowIfDisposed();
      Write((Int16)value);
    }
    /// <summary>Writes a 2-byte length, then writes out the bytes of value
    /// in UTF-8 format to the stream.</summary>
    /// <param name="value">String to write</param>
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown if the String
    /// is too long ( &gt; 32767 bytes).</exception>
    public void Write(String value) {
      ThrowIfDisposed();
      // Need to encode the String into a UTF-8 encoding of bytes
      if (encoder == null) {
        encoder = new UTF8Encoding(false, true);
      }
      byte[] tbytes = encoder.GetBytes(value);
      // The cast is done before the range check, but it is only used once the length is known to
      // be at most 32767.
      short tlen = (short)tbytes.Length;
      if (tbytes.Length > 32767) {
        throw new ArgumentOutOfRangeException("value");
      }
      // The string length prefix is explicitly big-endian, high byte first, whatever the
      // platform's byte order.
      temp_[0] = (byte)(tlen >> 8);
      temp_[1] = (byte)tlen;
      Write(temp_, 0, 2);
      Write(tbytes, 0, tbytes.Length);
    }

    /// <summary>Writes 4-byte int to the stream.</summary>
    public void Write(Int32 value) {
      ThrowIfDisposed();
      // BitConverter uses machine byte order, which is little-endian on usual .NET platforms, so
      // this writes the low byte first, unlike the string length prefix.
      temp_ = BitConverter.GetBytes(value); // Assume BigEndian-ness of Int32.
      Write(temp_, 0, 4);
    }

    /// <summary>Writes 2-byte short to the stream.</summary>
    public void Write(Int16 value) {
      ThrowIfDisposed();
      temp_ = BitConverter.GetBytes(value); // Assume BigEndian-ness of Int16.
      Write(temp_, 0, 2);
    }

    /// <summary>Writes 8-byte long to the stream.</summary>
    public void Write(Int64 value) {
      ThrowIfDisposed();
      temp_ = BitConverter.GetBytes(value); // Assume BigEndian-ness of long.
      Write(temp_, 0, 8);
    }

    /// <summary>
    /// Writes 4-byte float to the stream, by making internal calls to
    /// Write(Int32) - no custom formatting is performed by this method.
    /// </summary>
    public void Write(Single value) {
      ThrowIfDisposed();
      // This reinterprets the IEEE bits as an Int32 rather than converting the numeric value, so
      // 1.0f is written as the integer 0x3F800000.
      Write(BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
    }

    /// <summary>
    /// Writes 8-byte double to the stream, by making internal calls to
    /// Write(Int64) - no custom formatting is performed by this method.
    /// </summary>
    public void Write(Double value) {
      ThrowIfDisposed();
      Write(BitConverter.ToInt64(BitConverter.GetBytes(value), 0));
    }

    /// <summary>Seek to given byte location from the SeekOrigin. See Stream.Seek(long, SeekOrigin).</summary>
    public Int64 Seek(int offset, SeekOrigin origin) {
      ThrowIfDisposed();
      return output_.Seek((long)offset, origin);
    }

    //
    // System.IDisposable methods
    //

    /// <summary>See System.IDisposable.Dispose().</summary>
    public void Dispose() {
      Dispose(true);
    }
  }
}
