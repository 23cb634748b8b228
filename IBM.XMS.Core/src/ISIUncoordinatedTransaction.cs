namespace IBM.XMS.Core
{
  /// <summary>
  /// A local transaction, created by ISICoreConnection.CreateUncoordinatedTransaction, that is
  /// completed by the application itself.
  /// </summary>
  public interface ISIUncoordinatedTransaction : ISITransaction
  {
    /// <summary>
    /// Commits the work done under the transaction.
    /// </summary>
    void Commit();

    /// <summary>
    /// Backs out the work done under the transaction.
    /// </summary>
    void Rollback();

    /// <summary>
    /// False once the transaction has been committed or rolled back.
    /// </summary>
    bool IsValid { get; }
  }
}
