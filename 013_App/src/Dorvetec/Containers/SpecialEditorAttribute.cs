using System;
using App.Expressions2;

namespace Dorvetec.Containers;

/// <summary>
/// Marks a property with the special editor its grid column gets (a combo box, a progress bar,
/// a password text box, ...). Two of these match when they name the same editor, so a grid finds
/// the editor through AttributeCollection.Matches or Contains whatever else the property's
/// attribute carries.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class SpecialEditorAttribute : Attribute
{
    private VisitStage _editor;

    public SpecialEditorAttribute(VisitStage editor)
    {
        _editor = editor;
    }

    /// <summary>
    /// The name of the property that holds the maximum of the progress bar editor.
    /// </summary>
    public string? ProgressBarMaximumFieldName { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is SpecialEditorAttribute other && other._editor == _editor;
    }

    public override int GetHashCode()
    {
        return _editor.GetHashCode();
    }
}
