using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
  internal sealed class JSchemaInterpreterImpl : JSchemaInterpreter
  {
    private static readonly object syncLock_ = new object();

    public JMFMessage Decode(JSchema schema, byte[] contents, int offset,
                           int length)
    {
      return (new JSMessageImpl(schema, contents, offset, length, true));
    }



    public long[] CheckSchemata(byte[] contents, int offset)
    {
      int count = 0;
      long[] check = null;
      try
      {
        int schemaCount = ArrayUtil.ReadShort(contents, offset);
        // The header is a 2-byte count followed by 8 bytes per id; the whole list must fit in
        // contents.
        if (schemaCount < 0 || offset + 2 + schemaCount * 8 >
            contents.Length)
        {
          throw new JMFMessageCorruptionException
            ("Bad schemata length: " + schemaCount + " at offset " + offset);
        }
        offset += 2;
        check = new long[schemaCount];
        for (int i = 0; i < schemaCount; i++)
        {
          long schemaID = ArrayUtil.ReadLong(contents, offset);
          offset += 8;
          JMFSchema schema = JSRegistry.Instance.Retrieve(schemaID);
          if (schema == null)
          {
              // Only ids the registry does not know are kept, packed at the front of check.
              check[count] = schemaID;
              count++;
          }
        }
      }
      catch (IndexOutOfRangeException ex)
      {
        // FFDC Inserted
        IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.Formats.JMF.Impl.JSchemaInterpreterImpl.CheckSchemata", "XMS_JMF_10", contents, new Object[] { offset });
        throw new JMFMessageCorruptionException("Attempt to read beyond end of data buffer", ex);
      }

      if (count > 0)
      {
        long[] mismatched = new long[count];
        Array.Copy(check, 0, mismatched, 0, count);
        return mismatched;
      }

      // When nothing is missing, the result is empty, never null.
      return (new long[0]);
    }



    public JMFMessage NewMessage(JSchema schema)
    {
      return new JSMessageImpl(schema);
    }



    public JMFMessage ReEncode(JMFMessage currMessage)
    {
      return currMessage;
    }



    /**
     * Retrieves (or creates if it is not found) a MessageMap containing a
     * message for the schema and the given code.
     *
     * @param sfs the schema for the message
     * @param code holds the message number to be used for the new map
     * @param isTupleBox whether the map is for a tuple box;
     *
     * @return the new map
     */
    public static MessageMap GetMessageMap(JSchema sfs, BigInteger code, bool isTupleBox)
    {
      MessageMap map = null;
      // One lock guards creating the cache tables and the maps, so each code of each kind gets a
      // single map.
      lock (syncLock_)
      {
        MessageMapTable[] tables
          = (MessageMapTable[]) sfs.GetInterpreterCache(JMFRegistryFactory.JMFEncodingVersion);
        if (tables == null)
        {
          BigInteger max = ((JSType)sfs.JMFType).MultiChoiceCount;
          // Ordinary and tuple-box maps of one code differ, so each kind has a table of its own.
          tables = new MessageMapTable[] { new MessageMapTable(max), new MessageMapTable(max) };
          sfs.SetInterpreterCache
            (JMFRegistryFactory.JMFEncodingVersion, tables);
        }
        MessageMapTable table = tables[isTupleBox ? 1 : 0];
        if (isTupleBox)
        {
          // Undoes the +1 that the choices overload adds for tuple boxes. For example, choices
          // giving 5 produce code 6, which is stored back under 5.
          code = code.Subtract(BigInteger.One);
        }
        map = table.GetMap(code);
        if (map == null)
        {
          table.Set(map = new MessageMap(sfs, code, isTupleBox));
        }
      }
      return (map);
    }

    /**
     * Retrieves (or creates if it is not found) a MessageMap containing a
     * message for the schema and the given array of choices.
     *
     * @param sfs the schema for the message
     * @param choices an array of choices corresponding to the message number which can be
     *   reproduced given the choices
     * @param isTupleBox whether the map is for a tuple box;
     *
     * @return the new map
     */
    public static MessageMap GetMessageMap(JSchema sfs, Int32[] choices, bool isTupleBox)
    {
      BigInteger code = null;
      lock (syncLock_)
      {
        code = MessageMap.GetMultiChoice(choices, sfs);
        if (isTupleBox)
        {
          code = code.Add(BigInteger.One);
        }
      }
      return GetMessageMap(sfs, code, isTupleBox);
    }
  }
}
