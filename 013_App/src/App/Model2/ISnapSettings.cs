/*
 * Exposes a single read-only flag, SnapPointCollection, to its consumers.
 */
namespace App.Model2
{
	internal interface ISnapSettings
	{
		bool SnapPointCollection { get; }
	}
}
