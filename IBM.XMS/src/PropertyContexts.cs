/*
 * Declares the property-access contracts. IPropertyContext pairs a typed getter and setter for
 * each value type with PropertyExists. XmsReadablePropertyContext and XmsPropertyContext split the
 * same getters and setters into a read-only layer and a writable layer, adding the name list,
 * batch setting and validation. IValidationInterface maps keys and values to and from a canonical
 * form and validates them singly and together. IPropertyCache keeps values by key.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface XmsReadablePropertyContext
  {
    bool GetBooleanProperty(string name);
    byte GetByteProperty(string name);
    byte[] GetBytesProperty(string name);
    char GetCharProperty(string name);
    double GetDoubleProperty(string name);
    float GetFloatProperty(string name);
    int GetIntProperty(string name);
    long GetLongProperty(string name);
    object GetObjectProperty(string name);
    short GetShortProperty(string name);
    short GetSignedByteProperty(string name);
    string GetStringProperty(string name);
    bool PropertyExists(string name);
    /// <summary>
    /// The readable layer lists names, which IPropertyContext does not. IPropertyContext does not
    /// derive from either Xms interface, so implementing one does not give the other.
    /// </summary>
    IEnumerator PropertyNames { get; }
  }
  public interface XmsPropertyContext : XmsReadablePropertyContext
  {
    void SetBooleanProperty(string name, bool value);
    void SetByteProperty(string name, byte value);
    void SetBytesProperty(string name, byte[] value);
    void SetCharProperty(string name, char value);
    void SetDoubleProperty(string name, double value);
    void SetFloatProperty(string name, float value);
    void SetIntProperty(string name, int value);
    void SetLongProperty(string name, long value);
    void SetObjectProperty(string name, object value);
    void SetShortProperty(string name, short value);
    void SetSignedByteProperty(string name, short value);
    void SetStringProperty(string name, string value);
    /// <summary>
    /// This property is set-only: a caller hands over a whole Hashtable at once and cannot read it
    /// back through it.
    /// </summary>
    Hashtable BatchProperties { set; }
    /// <summary>
    /// Takes a name and value before any set, and returns a bool rather than throwing through this
    /// signature.
    /// </summary>
    bool ValidateProperty(string name, object value);
  }
  public interface IPropertyContext
  {
    bool GetBooleanProperty(string name);
    byte GetByteProperty(string name);
    byte[] GetBytesProperty(string name);
    char GetCharProperty(string name);
    double GetDoubleProperty(string name);
    float GetFloatProperty(string name);
    int GetIntProperty(string name);
    long GetLongProperty(string name);
    object GetObjectProperty(string name);
    short GetShortProperty(string name);
    short GetSignedByteProperty(string name);
    string GetStringProperty(string name);
    bool PropertyExists(string name);
    void SetBooleanProperty(string name, bool value);
    void SetByteProperty(string name, byte value);
    void SetBytesProperty(string name, byte[] value);
    void SetCharProperty(string name, char value);
    void SetDoubleProperty(string name, double value);
    void SetFloatProperty(string name, float value);
    void SetIntProperty(string name, int value);
    void SetLongProperty(string name, long value);
    void SetObjectProperty(string name, object value);
    void SetShortProperty(string name, short value);
    void SetSignedByteProperty(string name, short value);
    void SetStringProperty(string name, string value);
  }
  public interface IValidationInterface
  {
    /// <summary>
    /// Returns a list rather than one value, so a single input pair can yield several entries.
    /// </summary>
    ArrayList MapToCanonical(string keyIn, object valueIn);
    string GetCanonicalKey(string keyIn);
    object MapFromCanonical(string keyIn, object valueIn);
    bool ValidateProperty(string name, object value);
    /// <summary>
    /// Takes no arguments and returns a string, so it checks the properties already held as a group
    /// rather than one pair.
    /// </summary>
    string CrossPropertyValidate();
  }
  public interface IPropertyCache
  {
    object GetCachedValue(string key);
    /// <summary>
    /// Fills the Hashtable the caller passes instead of returning a new one.
    /// </summary>
    void GetCachedValueAll(Hashtable props);
    /// <summary>
    /// Returns a bool, while ClearCachedValue returns nothing.
    /// </summary>
    bool SetCachedValue(string key, object value);
    void ClearCachedValue(string key);
    void ClearCachedValueAll();
    bool ContainsCachedValue(string key);
  }
}
