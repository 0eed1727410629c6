namespace App.Inventory {
    /// <summary>
    /// Builds a state reference property for each row. The type never changes, so
    /// NeedsDifferentType is always false.
    /// </summary>
    internal class TextPropertyDefinitionProvider : global::App.Properties.DefinitionListSync {
        
        private readonly global::App.Facility.ProcessElement  ownerProcess;
        
        public TextPropertyDefinitionProvider(global::App.Facility.ProcessElement process, global::App.Properties.RepeatGroup repeatGroup) : 
                base(process.Name, repeatGroup, process.definition.HXo) {
            this.ownerProcess = process;
        }
        
        protected override global::App.Model.PropertyDefinition CreateDefinition(global::App.Model.TableRow row) {
            global::App.Facility.StateReferenceProperty stateReferenceProperty = new global::App.Facility.StateReferenceProperty(row[0].HXJ);
            this.ApplyDisplayText(stateReferenceProperty, row);
            // An empty default and null string, with no value required, let the row stay unset.
            stateReferenceProperty.DefaultString = "";
            stateReferenceProperty.NullString = "";
            stateReferenceProperty.RequiredValue = false;
            // Notifications are suppressed on each newly created definition.
            stateReferenceProperty.SetSuppressNotification(true);
            return stateReferenceProperty;
        }
        
        private void ApplyDisplayText(global::App.Model.PropertyDefinition definition, global::App.Model.TableRow row) {
            definition.DisplayName = global::App.ResourceLocations.CsvEscaping.A(definition.Name);
            definition.Description = string.Format(global::AddInContexts.ResourceStrings.abm(), row[0].HXJ, row[1].HXJ);
        }
        
        /// <summary>
        /// Only the name and texts are refreshed here; defaults set at creation are left alone.
        /// </summary>
        protected override void UpdateDefinition(global::App.Model.PropertyDefinition definition, global::App.Model.TableRow row) {
            definition.Name = row[0].HXJ;
            this.ApplyDisplayText(definition, row);
        }
        
        protected override bool NeedsDifferentType(global::App.Model.TableRow row, global::App.Model.PropertyDefinition definition) {
            return false;
        }
        
        internal global::App.Facility.ProcessElement GetOwner() {
            return this .ownerProcess ;
        }

        public override global::App.Model.ObjectInstance CreateInstance(string name) {
            return new global::App.Experimentation.TextPropertyInstance(this, name);
        }
    }
}

namespace App.Experimentation {
    /// <summary>
    /// The object a process's TextPropertyDefinitionProvider makes: the state references of a process's reference list (one property per row), read and edited as an object's properties.
    /// </summary>
    internal class TextPropertyInstance : global::App.Model.ObjectInstance {
        public TextPropertyInstance(global::App.Inventory.TextPropertyDefinitionProvider definition, string name) : base(definition, name) {
        }
    }
}
