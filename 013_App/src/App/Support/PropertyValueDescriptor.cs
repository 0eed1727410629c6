/*
 * Describes one schema property definition as a PropertyDescriptor, so a property grid can show
 * and edit values held by PropertyValueContainer objects. The name and value type come from the
 * definition, and reads and writes are forwarded to the container. The Attributes getter picks a
 * special editor based on the definition's kind. Reset and serialization are always declined.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Dorvetec.Containers;
using App.Expressions2;

namespace App.Support
{
    internal class PropertyValueDescriptor : PropertyDescriptor
    {
        readonly App.Model.PropertyDefinition sourceProperty;

        public App.Model.PropertyDefinition SourceProperty()
        {
            return sourceProperty;
        }

        /// <summary>
        /// Set only by the constructor; IsReadOnly reports it unchanged.
        /// </summary>
        bool isReadOnly;

        public override Type ComponentType { get { return typeof(global::ValueProviders.PropertyValueContainer); } }
        public override bool IsReadOnly { get { return this.isReadOnly; } }
        public override Type PropertyType
        {
            get { return this.SourceProperty().GetValueType(); }
        }

        public PropertyValueDescriptor(App.Model.PropertyDefinition schemaProperty, bool isReadOnly)
            : base(schemaProperty.Name, null)
        {
            sourceProperty = schemaProperty;
            this.isReadOnly = isReadOnly;
        }

        public override AttributeCollection Attributes
        {
            // Checks run in a fixed order and the first match wins, so a definition that matches
            // several kinds gets the earlier editor. File properties split on IsSaveFile, text
            // properties get an editor only when multi-line, and anything else falls back to the
            // base attributes. A new collection is built on each read.
            get
            {
                if (this.SourceProperty() is global::App.Facility.ListProperty)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member0) });
                }

                var sp = this.SourceProperty() as global::Targets.FileSchemaProperty;
                if (sp != null)
                {
                    if (sp.IsSaveFile)
                    {
                        return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member8) });
                    }

                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member9) });
                }

                if (this.SourceProperty() is global::Targets.DirectorySchemaProperty)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member10) });
                }

                if (this.SourceProperty() is global::Targets.CollectionSchemaProperty)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member11) });
                }

                if (this.SourceProperty() is global::Targets.StringListSchemaProperty)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member12) });
                }

                if (this.SourceProperty() is global::Targets.TextProperty pt3 && pt3.IsMultiLine)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member13) });
                }

                if (this.SourceProperty() is global::Targets.CredentialProperty)
                {
                    return new AttributeCollection(new Attribute[] { new SpecialEditorAttribute(VisitStage.Member14) });
                }

                return base.Attributes;
            }
        }

        public override object GetValue(object component)
        {
            // This allows us to do a virtual property-grid that can show many different kinds of objects as long as they implement a common feature-set
            var customPropertiesView = component as global::ValueProviders.PropertyValueContainer;
            // A component that is not a PropertyValueContainer yields null instead of throwing.
            return customPropertiesView?.GetPropertyValue(this.SourceProperty());
        }

        public override void SetValue(object component, object value)
        {
            var customPropertiesView = component as global::ValueProviders.PropertyValueContainer;
            // Likewise, setting a value on any other component is silently ignored.
            customPropertiesView?.SetPropertyValue(this.SourceProperty(), value);
        }

        public override Boolean CanResetValue(Object component)
        {
            // Returning false here and in ShouldSerializeValue means no reset is offered and no
            // value is reported as needing serialization, so ResetValue is never expected to do
            // anything.
            return false;
        }

        public override void ResetValue(Object component)
        {
        }

        public override Boolean ShouldSerializeValue(Object component)
        {
            return false;
        }
    }
}
