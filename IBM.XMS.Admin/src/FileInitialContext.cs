namespace IBM.XMS.Admin
{
  using System;
  using System.Collections;
  using System.IO;

  using IBM.XMS.Util;

  /**
   * This class provides a simple file-based naming service used to
   * lookup remote administered objects (XMSObject instances on the
   * client side).  The intended use for this class is for testing and 
   * API development; it is not intended for production use.
   */
  public class FileInitialContext : InitialContext
  {
    // Tracing
    private static readonly TraceComponent tc = Tr.Register(typeof(FileInitialContext), "XmsAdmin", "IBM.XMS.NLS.XMSAOMessages");

    /// <summary>
    /// Filled once by ProcessContext; Lookup hands this whole table to Reference.Lookup, so keys
    /// are the raw text left of the first '='.
    /// </summary>
    private Hashtable properties = new Hashtable() ;

    /**
     * Construct a FileInitialContext and initialize it with the given
     * environment and parse the properties from the backing file system
     * context.
     * 
     * @param env
     *          the environment to initialize this context with
     */
    public FileInitialContext(Hashtable env) : base()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "FileInitialContext");
      try
      {
        // save the environment
        this.env = env ;

        // Get the file name from the mandatory URL property
        string fileName = (string)env["XMSC_IC_URL"];

        // Checked before any string handling, so a missing URL fails with the required-property
        // message rather than a NullReferenceException.
        if (fileName == null) {
          throw ExceptionHelper.Create(typeof(ArgumentNullException), "REQUIRED_PROP_VALUE_XMSAO0001", new object[]{"XMSC_IC_URL"}, tc.NLSHelper, this);
        }

        // Remove any URL scheme prefix we might have
        if (fileName.IndexOf("://") >0 ) {
          fileName = fileName.Substring(fileName.IndexOf("://") + 3);
        }
        
        // Parse the file
        ProcessContext(fileName);
      }
      finally
      {
        if (tc.EntryEnabled) {
          Tr.Exit(tc, "FileInitialContext");
        }
      }
    }

    /**
     * Parse the file that contains the administration data.
     * 
     * The file contains lines of key value pairs where key (aka Binding) is the
     * name used to lookup the administered object within this particular
     * administration file.
     * 
     * Format of key value pairs: Xms.<name>=<implementation type>
     * 
     * @param fileName
     *          the file name to load
     * 
     * @throws IOException
     *           if something nasty happens when reading the file
     * @throws FormatException
     *           if the file is not in the name=java_type format
     */
    private void ProcessContext(string fileName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ProcessContext", new Object[] {fileName});
      try
      {
        FileStream fileStream;
        Byte[] buffer ;
        int len;
        string str;
        string[] keyVals;

        // Checked for the file and bail if it doesn't exist
        fileStream = File.OpenRead(fileName);

        // File.OpenRead throws rather than returning null, so a missing file surfaces as its own
        // FileNotFoundException before this check.
        if (fileStream == null) {
          throw ExceptionHelper.Create(typeof(FileNotFoundException), "UNABLE_TO_OPEN_FILE_XMSAO0002", new object[]{fileName}, tc.NLSHelper, this);
        }

        // Copy the contents to our internal Byte[] buffer
        buffer = new Byte[fileStream.Length];
        // A single Read is trusted to fill the buffer; len, not the buffer length, bounds the
        // decoded text.
        len = fileStream.Read(buffer, 0, buffer.Length);

        // Convert UTF-8 encoded bytes into a sring
        str = UTF.UTFToString(buffer, 0, len);

        // Split the string into lines based on carriage return
        keyVals = str.Split(new char[]{'\r', '\n'});

        // Splitting on both '\r' and '\n' turns each CRLF into a line plus an empty entry, which
        // the blank-line check drops; the index i in errors therefore counts split entries, not
        // file lines.
        for (int i = 0; i < keyVals.Length; i++)
        {

          // Skip blank lines
          if (keyVals[i].Length == 0)
          {
            continue;
          }

          // Skip comment lines
          if (keyVals[i].StartsWith("#"))
          {
            continue;
          }

          // Else, split lines by equal (=) char
          int index = keyVals[i].IndexOf('=');

          // A line with no '=' or with '=' first has no key and aborts the whole load; only the
          // first '=' splits, so values may contain '='.
          if (index <= 0)
          {
            throw ExceptionHelper.Create(typeof(FormatException), "BAD_FILE_FORMAT_XMSAO0003", new Object[]{keyVals[i], i, fileName}, tc.NLSHelper, this);            
          }

          // Save the key value pair in a properties list
          String key = keyVals[i].Substring(0, index);
          // Neither key nor value is trimmed, so spaces around '=' stay part of them.
          String val = keyVals[i].Substring(index + 1);

          // Hashtable.Add throws ArgumentException on a repeated key, so a duplicate binding
          // aborts the load.
          properties.Add(key, val);
        }

        // Reached only when parsing succeeds; an exception leaves the stream to be closed by
        // finalization.
        fileStream.Close();
      }
      finally
      {
        if (tc.EntryEnabled) {
          Tr.Exit(tc, "ProcessContext");
        }
      }
    }


    /**
     * Retrieves the named object.
     * 
     * @param name
     *          the name of the object to look for
     * @return the object bound to name
     */
    public override Object Lookup(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Lookup", new Object[] {name});

      Object lookupObj = null;

      try
      {
        // Create a reference 
        Reference reference = Reference.Lookup(name, properties);

        // Dereference it to get the object that was bound
        if (reference != null) {
          // Set before Dereference so the reference knows it came from a file context.
          reference.InstanceType = Reference.AdminInstanceType.FileContext;
          lookupObj = reference.Dereference();
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "Object " + (lookupObj == null ? "not found" : "found"));
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Lookup");
      }
      return lookupObj;
    }
  } // end class FileInitialContext
}
