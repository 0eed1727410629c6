namespace GalteZa
{
    /// <summary>
    /// Read-only constraint values keyed by name.
    /// </summary>
    public interface IConstraintValues
    {
        // The double returned below is intentional -- constraint sets do not require identification via reference
        // to some explicitly defined element; elements names are sufficient (this contrasts with user experiment controls)
        //
        double this[string constraintName] { get; }
    }
}
