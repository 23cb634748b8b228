namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Accessors of the typed values inside one entry of the property list of a broker JMS message
  /// (name 0, then one value per type, then the choice of type at 9).
  /// </summary>
  internal sealed class WAIMT
  {
    internal const int WBoolean = 1;
    internal const int WByte = 2;
    internal const int WShort = 3;
    internal const int WInt = 4;
    internal const int WLong = 5;
    internal const int WFloat = 6;
    internal const int WDouble = 7;
    internal const int WString = 8;
  }
}
