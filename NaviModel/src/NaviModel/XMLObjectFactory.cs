using Alvetro.Common.ESerializer;

namespace NaviModel
{
    /// <summary>
    /// The data model's own factory for the objects a project file names: the types the program registers
    /// (and the known selectable for a GUID already loaded), made the way DataModel.CreateSerializable does
    /// with no factory set. Loaders that need other objects (ObjFac) put theirs in its place for a while.
    /// </summary>
    public class XMLObjectFactory : IObjectFactory
    {
        public ESerializable CreateSerializable(string sTypeName, string guid = null)
        {
            var dataModel = GlobalSingleton.DataModel;
            var own = dataModel.objfac;
            dataModel.objfac = null;
            try
            {
                return dataModel.CreateSerializable(sTypeName, guid);
            }
            finally
            {
                dataModel.objfac = own;
            }
        }
    }
}
