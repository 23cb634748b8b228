namespace IBM.XMS.Formats.MFP
{
	/// <summary>
	///  SIApiConstants contains constants which are used in the XMS API implemntation of
	///  JMS messages
	/// </summary>
	
	public class SIApiConstants
	{
	  
	  /// <summary>
	  /// This constant contains the JMS prefix format
	  /// </summary>
	  public const string JMS_FORMAT = @"JMS:";
	  /// <summary>
	  /// This constant contains the JMS bytes message format used for setting the JMS format field
	  /// </summary>
	  public const string JMS_FORMAT_BYTES = @"JMS:bytes";
	  /// <summary>
	  /// This constant contains the JMS text message format used for setting the JMS format field
	  /// </summary>
	  public const string JMS_FORMAT_TEXT = @"JMS:text";
	  /// <summary>
	  /// This constant contains the JMS object message format used for setting the JMS format field
	  /// </summary>
	  public const string JMS_FORMAT_OBJECT = @"JMS:object";
	  /// <summary>
	  /// This constant contains the JMS stream message format used for setting the JMS format field
	  /// </summary>
	  public const string JMS_FORMAT_STREAM = @"JMS:stream";
	  /// <summary>
	  /// This constant contains the JMS map message format used for setting the JMS format field
	  /// </summary>
	  public const string JMS_FORMAT_MAP = @"JMS:map";
	  
	}
}
