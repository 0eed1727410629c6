/*
 * Empty event data that marks the start of a run.
 */
namespace GalteZa
{
    public class RunStartedEventArgs : System.EventArgs
    {
    }
}
