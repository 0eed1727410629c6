/*
 * Exposes one RepeatingPropertyDefinition as a string-typed property of ObjectInstance components
 * in the component-model property system. The property is named after the definition plus
 * "_ExperimentControl" and carries a SpecialEditorAttribute. Reading looks the value up in the
 * instance's property group. Writing and resetting leave the component unchanged, and the value is
 * never reported as needing serialization.
 */
using System;
using System.ComponentModel;
using Dorvetec;
using Dorvetec.Containers;
using App.Expressions2;
using App.Model;
using App.Properties;
/////////////////////////////////////////////////////////////////////////////////////////
namespace Constraints
{
    //////////////////////////////////////////////////////////////////////////////////////////
    internal class ExperimentControlDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Source definition. Its Name forms the descriptor name, its DisplayName feeds the shown
        /// label, and its dup member selects the property-group entry.
        /// </summary>
        private RepeatingPropertyDefinition definition;
        //////////////////////////////////////////////////////////////////////////
        public ExperimentControlDescriptor(RepeatingPropertyDefinition source)
            : base(source.Name + "_ExperimentControl", new Attribute[] { new SpecialEditorAttribute(VisitStage.Member11) })
        {
            definition = source;
        }
        //////////////////////////////////////////////////////////////////////////////////
        public RepeatingPropertyDefinition Source()
        {
            return definition;
        }
        //////////////////////////////////////////////////////////////////////////
        public override Type ComponentType => typeof(ObjectInstance);
        //////////////////////////////////////////////////////////////////////////
        public override bool IsReadOnly => false;
        //////////////////////////////////////////////////////////////////////////
        public override Type PropertyType => typeof(System.String);
        //////////////////////////////////////////////////////////////////////////
        public override string DisplayName
        {
            // Falls back to the definition's Name when its DisplayName is null.
            get { return definition.DisplayName ?? definition.Name; }
        }
        //////////////////////////////////////////////////////////////////////////
        public override bool CanResetValue(object component)
        {
            return false;
        }
        //////////////////////////////////////////////////////////////////////////
        public override object GetValue(object component)
        {
            ObjectInstance experiment = component as ObjectInstance;
            // A component that is not an ObjectInstance gives null. Otherwise the definition's dup
            // value indexes propertyGroup and that entry's HXJ member is returned.
            return experiment == null ? null : experiment.propertyGroup[definition.dup].HXJ;
        }
        //////////////////////////////////////////////////////////////////////////
        public override void ResetValue(object component)
        {
        }
        //////////////////////////////////////////////////////////////////////////
        public override void SetValue(object component, object value)
        {
        }
        //////////////////////////////////////////////////////////////////////////
        public override bool ShouldSerializeValue(object component)
        {
            // Returns false for every component, so no value is reported for serialization through
            // this descriptor.
            return false;
        }
    }
}
