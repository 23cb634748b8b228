/*
 * Holds an object message's body as opaque serialized bytes, with no encoding or character-set
 * conversion. ImportBody stores the slice from startIndex to endIndex, ExportBody and
 * SerializedObject hand the bytes back, and ClearBody or the setter replace them. dataStart and
 * dataEnd describe a window into objBytes, where 0 and -1 mean the whole array. Every method that
 * changes objBytes resets them to that.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;

namespace IBM.XMS.Client.WMQ
{
 internal class WmqObjectMessage : WmqMessage, ProviderObjectMessage
 {
  static readonly TraceComponent tc =
   Tr.Register(typeof(WmqObjectMessage), 
   "XmsCommon",
   "IBM.XMS.NLS.CWSMQMessages");

  /// <summary>
  /// Start of the window into objBytes; together with dataEnd at -1, a value of 0 means no window.
  /// </summary>
  private int dataStart = 0;

  private int dataEnd = -1;

  public WmqObjectMessage():
    base()
  {
   if(tc.EntryEnabled)Tr.Entry(tc,"ctor()");
   // Tags this instance with the object class in messageClass_, which is inherited from
   // WmqMessage.
   messageClass_ = WmqMessage.CLASS_OBJECT;
   if(tc.EntryEnabled)Tr.Exit(tc,"ctor()");
  }

  byte[] objBytes = null;

  public byte[] SerializedObject
  {
   get
   {
    try
    {
     if(tc.EntryEnabled)Tr.Entry(tc, "SerializedObject.get()");

     // With no window the stored array is returned as is. Otherwise ExportBody trims objBytes to
     // the window, stores the result and returns it.
     if(dataStart == 0 && dataEnd == -1)
     {
      // The entire byte array is to be returned
      if(tc.EntryEnabled)Tr.Exit(tc, "SerializedObject.get()");
      return objBytes;
     }
     else
     {
      byte[] returnBytes = this.ExportBody(0, 0);
      if(tc.EntryEnabled)Tr.Exit(tc, "SerializedObject.get()");
      return returnBytes;
     }
    }
    finally
    {
     if(tc.EntryEnabled)Tr.Exit(tc, "SerializedObject.get()");
    }
   }
    
   set
   {
    if(tc.EntryEnabled)Tr.Entry(tc, "SerializedObject.set()");
    // Stores the caller's array reference and clears any window, so the next get returns this same
    // array.
    this.objBytes = value; 
    this.dataStart = 0;
    this.dataEnd = -1;
    if(tc.EntryEnabled)Tr.Exit(tc, "SerializedObject.set()");
   }
  }


  public override byte[] ExportBody(
    int encoding,
    int characterSet)
  {
    if(tc.EntryEnabled)Tr.Entry(tc, "ExportBody()");
    try
      {
      if(this.objBytes == null)
      {
        if(tc.DebugEnabled)Tr.Debug(tc,"ExportBody() : messageBytes_ is null. Returning null for byte[].");
        return null;
      }
      else if(this.dataStart != 0 || this.dataEnd != -1)
      {
      
        // Replaces objBytes with the windowed bytes and resets the window, so later exports and
        // gets return that array directly.
        byte[] returnBytes =
         WmqXmsUtils.ComputeNewBytesFromBytes(this.objBytes,
                                              dataStart,
                                              dataEnd);    

        this.dataStart = 0;
        this.dataEnd = -1;
        this.objBytes = returnBytes;
      }
    }
    catch(Exception outerE){
      if(tc.EntryEnabled)Tr.Exit(tc, "ExportBody() via Exception");
      throw outerE;
    }
    finally
    {
      if(tc.EntryEnabled)Tr.Exit(tc, "ExportBody()");
    }  
    return this.objBytes;
  }

  public override void ImportBody(
    byte[] input,
    int startIndex,
    int endIndex,
    int encoding,
    int cSet)
  {
   if(tc.EntryEnabled)Tr.Entry(tc, "ImportBody()");
   try
   {
    // A null or empty body is rejected, so an imported object message always has at least one
    // byte.
    if(input == null || input.Length == 0)
                throw XMSErrUtils.NewException(typeof(System.Exception),
                    "NULL_ARGUMENT_CWSMQ0310",
                    new object[] { "input", "ImportBody(byte[], int, int, int)" }, 
                    null, this, tc);

   if(tc.DebugEnabled)
   {
    Tr.Debug(tc, "ImportBody() : Encoding = " + encoding);
    Tr.Debug(tc, "ImportBody() : CharacterSet = " + cSet);
    Tr.Bytes(tc, input, startIndex, endIndex - startIndex, "ImportBody() input byte[]");
   }

        // Only the bytes between startIndex and endIndex are kept, via ComputeNewBytesFromBytes;
        // encoding and cSet are used for tracing only.
        this.objBytes = WmqXmsUtils.ComputeNewBytesFromBytes(input,startIndex,endIndex);
        this.dataStart = 0;
        this.dataEnd = -1;
   }
   finally
   {
    if(tc.EntryEnabled)Tr.Exit(tc, "ImportBody()");
   }
  }

  public override void ClearBody()
  {
   if(tc.EntryEnabled)Tr.Entry(tc, "ClearBody()");
    // A cleared body exports as null.
    this.objBytes = null; 
    this.dataStart = 0;
    this.dataEnd = -1;
   if(tc.EntryEnabled)Tr.Exit(tc, "ClearBody()");
  }

 }
}
