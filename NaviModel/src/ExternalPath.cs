/*
 * Declares ExternalPath, an empty public class with no members.
 */
namespace NaviModel
{
	public class ExternalPath
	{
	}
}
