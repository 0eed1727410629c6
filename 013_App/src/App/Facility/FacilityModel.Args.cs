using System;

namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// Raised after a model is renamed: the model and the name it had before.
    /// </summary>
    internal sealed class NameChangedArgs : EventArgs
    {
        public readonly FacilityModel Definition;

        public readonly string OldName;

        public NameChangedArgs(FacilityModel definition, string oldName)
        {
            Definition = definition;
            OldName = oldName;
        }
    }

    /// <summary>
    /// Raised when a model's base (parent) facility changes: the old one and the new one.
    /// </summary>
    internal sealed class StateChangedArgs : EventArgs
    {
        public readonly FacilityModel OldFacility;

        public readonly FacilityModel NewFacility;

        public StateChangedArgs(FacilityModel oldFacility, FacilityModel newFacility)
        {
            OldFacility = oldFacility;
            NewFacility = newFacility;
        }
    }
}
