namespace GalteZa
{
    /// <summary>
    /// An object list reference property definition limited to transporters.
    /// </summary>
    public interface ITransporterInstanceListReferencePropertyDefinition : IObjectInstanceListReferencePropertyDefinition
    {
    }
}
