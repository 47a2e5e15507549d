/*
 * Declares an Execute step whose result is read through CellGuess.
 */
namespace Alvetro.DBIO
{
	public interface IAutoCellSizeGuess
	{
		void Execute();

		int CellGuess { get; }
	}
}
