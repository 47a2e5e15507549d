/*
 * Enumerates data kinds numbered from 0 in declaration order, so UT_LASERSCAN has the value 6.
 */
namespace Alvetro.DBIO.Uniform
{
	public enum uniformtype
	{
		UT_SSWATERFALL = 0,
		UT_SSDTM,
		UT_MBESCAN1,
		UT_MBESCAN2,
		UT_MBESCAN3,
		UT_MBESCAN4,
		UT_LASERSCAN,
	}
}
