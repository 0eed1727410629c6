/*
 * Marks a step class once with its category name, read by Step2.GetStepCategory, and optionally a
 * paired step type, read by HasPairedStep and IsPairedWith.
 */
using System;

namespace Dorvetec.Containers;

[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class StepCategoryAttribute : Attribute
{
    private string _category;
    private Type? _pairedStep;

    public StepCategoryAttribute(string category) : this( category, null ) {}

    public StepCategoryAttribute(string category, Type? pairedStep )
    {
        _category = category;
        _pairedStep = pairedStep;
    }

    public string Category
    {
        get { return _category; }
    }

    public Type? PairedStep
    {
        get { return _pairedStep; }
    }
}
