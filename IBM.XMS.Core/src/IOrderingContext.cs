namespace IBM.XMS.Core
{
  /// <summary>
  /// Groups producer and consumer sessions whose messages must be processed in order. Callers
  /// only pass it from ISICoreConnection.CreateOrderingContext back to the same connection.
  /// </summary>
  public interface IOrderingContext
  {
  }
}
