/*
 * Builds a BradanexApiInstance for the given serial number, wired to a new controller wrapper
 * mapper.
 */
using JalriNor.Api;

namespace LanroTor
{
    public static class BradanexApiInstanceFactory
    {
        public static BradanexApiInstance CreateBradanexApiInstance(string serialNumber)
        {
            return new BradanexApiInstance(serialNumber, new BradanexApiControllerWrapperMapper());
        }
    }
}
