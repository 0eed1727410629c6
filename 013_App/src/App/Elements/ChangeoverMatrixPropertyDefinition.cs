/*
 * Describes a property whose value is a list choice naming a changeover matrix. Each row gets a
 * ChangeoverMatrixReference instance, the choices come from a ValueListProvider headed by
 * NullString, and autocomplete offers two extra keywords ahead of the base choices.
 */
namespace App.Elements;

using System.Collections.Generic;
using GalteZa;
using Dorvetec;
using Dorvetec.Containers;
using App.Model;
using App.Expressions2;
using App.Facility;
using App.Memory;
using AddInContexts;
using AutoCompleteProviders;
using Csv;
using Engine;
using ValueProviders;

[PropertyDefinitionName("ChangeoverMatrixProperty")]
class ChangeoverMatrixPropertyDefinition : PropertyDefinition, IChangeoverMatrixReferencePropertyDefinition, GalteZa.IChangeoverMatrixReferenceTableColumn
{
    public ChangeoverMatrixPropertyDefinition(string name) : base (name)
    {
        DataFormat = DataFormat.List;
        // The default equals the blank entry that ValueListProvider puts first, so a new row
        // starts with no matrix chosen.
        DefaultString = NullString;
    }

    public override PropertyInstance CreateInstance(TableRow provider)
    {
        return new ChangeoverMatrixReference(this, provider);
    }

   internal override IValueSource ValueProvider
    {
        // A new provider is built on each read, and passing NullString makes it put the blank
        // choice above the sorted names.
        get { return new ValueListProvider(NullString); }
    }
    public override string GetGridObjectClassName()
    {
        return ResourceStrings.ChangeoverMatrixClassName;
    }

    public override string GetGridObjectDescription()
    {
        return ResourceStrings.ChangeoverMatrixDescription();
    }

    public override void GetAutoCompleteChoices(List<AutoCompleteChoice> autoCompleteChoices, AutoCompleteOptions flags, FacilityModel mvd)
    {
        // With Member10 set, both keywords are skipped, but the base choices are still added.
        if (!flags.HasFlag(AutoCompleteOptions.Member10))
        {
            autoCompleteChoices.Add(new AutoCompleteChoice(NamedValueProvider.GetInstance().GetName(), AutoCompleteChoiceType.Keyword, 24, NamedValueProvider.GetInstance().GetDescription(), null) { CreatesSelfReferenceLoop = true});
            // The row,col cell form does not create a self-reference loop and is kept out of the
            // public interface.
            autoCompleteChoices.Add(new AutoCompleteChoice(PropertyNames.MatrixName + "[row,col]", AutoCompleteChoiceType.Keyword, 24, ResourceStrings.MatrixCellArgumentsDescription, null) { CreatesSelfReferenceLoop = false, ExcludeFromPublicInterface = true });
        }

        base.GetAutoCompleteChoices(autoCompleteChoices, flags, mvd);
    }

    public override IAutoCompleteSource GetAutoCompleteObject(string name, AutoCompleteOptions flags, FacilityModel mvd)
    {
        // Only the named-value keyword resolves to an object here; any other name, including the
        // cell form, yields null.
        if (NameComparer.AreEqual(NamedValueProvider.GetInstance().GetName(), name))
            return NamedValueProvider.GetInstance();

        return null;
    }
}
