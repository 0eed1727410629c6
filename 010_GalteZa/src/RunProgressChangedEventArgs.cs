/*
 * Progress report for a run that carries a percentage and a null user state.
 */
namespace GalteZa
{
    public class RunProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
    {
        public RunProgressChangedEventArgs(int progressPercentage)
            : base(progressPercentage, null)
        {
        }
    }
}
