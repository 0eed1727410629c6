/*
 * Draws a random sample as a double from a numbered stream.
 */
namespace GalteZa
{
	public interface IRandom
	{
		double GetRandomSample(int stream);
	}
}
