namespace GalteZa
{
    /// <summary>
    /// The results of the targets after a plan run.
    /// </summary>
    public interface ITargetResults : IDorvetecCollection<ITargetResult>
    {
    }
}
