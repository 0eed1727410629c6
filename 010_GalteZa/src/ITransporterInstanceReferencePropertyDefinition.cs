namespace GalteZa
{
    /// <summary>
    /// An object reference property definition limited to transporters.
    /// </summary>
    public interface ITransporterInstanceReferencePropertyDefinition : IObjectInstanceReferencePropertyDefinition
    {
    }
}
