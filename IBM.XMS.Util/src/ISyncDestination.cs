/*
 * Declares a readable and writable SynchronisedDestination property of type IDestination.
 */
namespace IBM.XMS.Util
{
    public interface ISyncDestination 
    {
          IDestination SynchronisedDestination {
            get; set;
           }
    }
}
