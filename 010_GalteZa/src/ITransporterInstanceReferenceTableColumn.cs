namespace GalteZa
{
    /// <summary>
    /// A table column of transporter references.
    /// </summary>
    public interface ITransporterInstanceReferenceTableColumn : IObjectInstanceReferenceTableColumn, ITransporterInstanceReferencePropertyDefinition
    {
    }
}
