namespace GalteZa
{
    /// <summary>
    /// The errors found in a model.
    /// </summary>
    public interface IErrors : IDorvetecCollection<IError>
    {
    }
}
