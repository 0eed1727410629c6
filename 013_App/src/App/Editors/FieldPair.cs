namespace App.Editors;

/// <summary>
/// A field as it was before a change, paired with the field that now stands for it (null or
/// default when none does).
/// </summary>
internal sealed class FieldPair<TOld, TField>
{
    public FieldPair(TOld oldValue, TField field)
    {
        OldValue = oldValue;
        Field = field;
    }

    public TOld OldValue { get; }

    public TField Field { get; }
}
