/*
 * A map message type with the common headers, whose body holds named values: the typed setters
 * store one value per name, GetObject returns a value as object, ItemExists tests a name and
 * MapNames enumerates the names.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace IBM.XMS.Formats.MFP
{
  public interface IJsJmsMapMessage : IJsJmsMessage, ICommonMessageHeaders
  {
    object GetObject(string name);
    void SetBoolean(string name, bool value);
    void SetByte(string name, byte value);
    void SetShort(string name, Int16 value);
    void SetChar(string name, char value);
    void SetInt(string name, Int32 value);
    void SetLong(string name, Int64 value);
    void SetFloat(string name, float value);
    void SetDouble(string name, double value);
    void SetString(string name, string value);
    void SetBytes(string name, byte[] value);
    void SetObject(string name, object value);
    IEnumerator MapNames
    {
        get;
    }
    bool ItemExists(string name);
  }
}
