namespace Alvetro.Common.ESerializer
{
  /// <summary>
  /// This is the factory which is used to created serializable objects of specific types described
  /// by strings.
  /// </summary>
  public interface IObjectFactory
  {
    /// <summary>
    /// Creates an object of the spcific type (sTypeName) and optionaly initializes it with the given guid.
    /// 
    /// This process might be externalized by being passed through to a plugin.
    /// </summary>
    /// <param name="sTypeName"></param>
    /// <param name="guid"></param>
    /// <returns></returns>
    ESerializable CreateSerializable(string sTypeName, string guid = null);
  }
}
