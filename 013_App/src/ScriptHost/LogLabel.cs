/*
 * Pairs a label's display text with its tooltip text.
 */
using System.Web;

namespace ScriptHost;


internal class LogLabel
{
	public string Text { get; set; }

	public string Tooltip { get; set; }
}
