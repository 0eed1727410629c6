/*
 * Holds a minimum and maximum; nothing checks that minimum ≤ maximum.
 */
using System.Web;

namespace ScriptHost;


internal class LogRange
{
	public double Minimum { get; set; }

	public double Maximum { get; set; }
}
