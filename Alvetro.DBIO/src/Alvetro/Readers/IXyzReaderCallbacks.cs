/*
 * Declares the callbacks a point reader uses to report progress, poll for a stop request, deliver
 * scans and transform coordinates.
 */
namespace Alvetro.Readers
{
	public interface IXyzReaderCallbacks
	{
		void progress(double frac);

		bool shouldstop();

		void addScan(int beams, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered);

		void transform(double ix, double iy, double iz, out double e_m, out double n_m, out double z_m);
	}
}
