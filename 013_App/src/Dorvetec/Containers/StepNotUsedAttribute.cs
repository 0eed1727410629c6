/*
 * Marker attribute: Step2.IsStepUsed reports any class carrying it as unused, so CollectSteps
 * skips it.
 */
using System;

namespace Dorvetec.Containers;

[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class StepNotUsedAttribute : Attribute
{
    public StepNotUsedAttribute()
    {
        
    }
}
