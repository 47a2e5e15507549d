/*
 * Temporarily swaps a grid content's client object and later puts the saved one back; one static
 * slot holds it, so calls must pair.
 */
using SelroNor;

namespace NaviModel.Perio
{
    public static class DynamicClientObject
    {
        private static object tempClientObject; 
        public static void SetClientObject(dynamicGridContent dgc, object newClientObject)
        {
            tempClientObject = dgc.currentClientObject;
            dgc.currentClientObject = newClientObject;
        }
        public static void RestoreClientObject(dynamicGridContent dgc)
        {
            dgc.currentClientObject = tempClientObject;
        }
    }
}
