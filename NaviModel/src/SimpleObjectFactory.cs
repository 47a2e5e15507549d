/*
 * Delegates creation by type name to the global data model, always passing a null guid.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel
{
	class SimpleObjectFactory : IObjectFactory
	{
		public ESerializable CreateSerializable(string sTypeName, string guid = null)
		{
			return GlobalSingleton.DataModel.CreateSerializable(sTypeName, null);
		}
	}
}
