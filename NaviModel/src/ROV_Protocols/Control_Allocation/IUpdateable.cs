/*
 * Objects that accept an untyped update object and return an untyped result.
 */
namespace NaviModel.ROV_Protocols.Control_Allocation
{
   interface IUpdateable
    {
        object Update(object updates);
    }
}
