/*
 * Factory contract that names a filter type and creates instances.
 */
#nullable disable
namespace NaviModel.Equalization;

public abstract class FilterHead
{
  public abstract string getname();

  public abstract BsFilter createInstance();
}
