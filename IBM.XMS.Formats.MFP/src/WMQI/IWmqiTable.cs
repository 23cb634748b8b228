using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A table field of a broker message: a list of rows, each an array of column values.
  /// </summary>
  public interface IWmqiTable : IList
  {
    /// <summary>
    /// The value in column col of row row.
    /// </summary>
    object this[int row, int col] { get; set; }

    /// <summary>
    /// Adds a row with the given column values and returns its index.
    /// </summary>
    int AddRow(params object[] values);

    void InsertRow(int index, params object[] values);
  }
}
