using System.Reflection;
using System.Resources;

namespace IBM.XMS.NLS {
public class ResourceHelper 
{
  // Obtain a ResourceManager for a given base name (i.e. for a given resource set), using the executing assembly
  public static ResourceManager GetResourceManager(string baseName)
  {
    // GetExecutingAssembly names the assembly holding this code, so the first overload always
    // reads resources embedded in this library, never the caller's.
    return GetResourceManager(baseName, Assembly.GetExecutingAssembly());
  }

  // Obtain a ResourceManager for a given base name (i.e. for a given resource set), using a given assembly
  public static ResourceManager GetResourceManager(string baseName, Assembly assembly)
  {
    // A new manager is built on every call, so callers who want cached lookups must keep the
    // returned instance.
    return new ResourceManager(baseName, assembly);
  }
}

}
