/*
 * Two values, One (0) and All (1); PointToPoint and Multicast alias them.
 */
namespace IBM.XMS.Core
{
  public enum Distribution
  {
    One,
    All,
    PointToPoint = One,
    Multicast = All,
  }
}
