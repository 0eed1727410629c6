/*
 * Defines a table-column property whose values reference entity instances, and adds a
 * UseDefaultEntity flag on top of the inherited object-reference behaviour. The flag starts as
 * true, can be edited through a property-grid item, and is saved to and loaded from the
 * definition's XML attributes.
 */
using AddInContexts;
using AgentModel;
using App.Elements;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using System.Xml;
using ValueProviders;

namespace App.Storage
{
    /// <summary>
    /// The definition name given by the attribute differs from the class name.
    /// </summary>
    [PropertyDefinitionName("DynamicObjectInstanceProperty")]
    internal class ObjectInstanceReferenceProperty : ObjectReferenceProperty, IEntityInstanceReferencePropertyDefinition, IObjectInstanceReferencePropertyDefinition, IPropertyDefinition, GalteZa.IEntityInstanceReferenceTableColumn
    {
        private bool useDefaultEntity;
        /// <summary>
        /// Passing ValidObjectType.Entity to the base limits the referenced object type to
        /// entities.
        /// </summary>
        public ObjectInstanceReferenceProperty(string name) : base(name, ValidObjectType.Entity) => UseDefaultEntity = true;

        public bool UseDefaultEntity
        {
            get => useDefaultEntity;
            set => useDefaultEntity = value;
        }

        /// <summary>
        /// Each table row gets its own EntityTypeProperty instance tied to this definition.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow row) => new EntityTypeProperty(this, row);

        public override string GetGridObjectClassName() => ResourceStrings.iJ();

        public override string GetGridObjectDescription() => ResourceStrings.ii();

        protected override ElementDefinitionBase ElementReferenceValueTypeCore => AgentDefinition.GetFromContext(HwY);

        public override bool ElementReferenceValueIsIndexed => true;

        public override GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
        {
            base.GetGridPropertyItemList(items, context);
            PropertyGridItem category = items.AddCategory(ResourceStrings.df());
            // The getter and setter delegates route grid edits straight back to UseDefaultEntity.
            items.Add(new PropertyGridItem(ResourceStrings.iK(), category, UseDefaultEntity, true, PropertyGridFeel.list, ResourceStrings.ij(),
                new GridPropertyBase<bool>(GetUseDefaultEntity, SetUseDefaultEntity)));
            return items;
        }

        protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet definitions)
        {
            // The attribute is written only when the flag is false, so the constructor default of
            // true is never stored.
            if (!UseDefaultEntity) XmlHelper.a(writer, "UseDefaultEntity", UseDefaultEntity);
            base.WriteXmlAttributes(writer, context, definitions);
        }

        protected override void ReadXmlAttributes(XmlReader reader, LoadContext context, PropertyDefinitionSet definitions)
        {
            // ReadUseDefaultEntity is handed over as a callback, so the constructor's true remains
            // unless that callback runs.
            XmlHelper.A(reader, "UseDefaultEntity", ReadUseDefaultEntity);
            base.ReadXmlAttributes(reader, context, definitions);
        }

        private bool GetUseDefaultEntity() => UseDefaultEntity;

        private void SetUseDefaultEntity(bool value) => UseDefaultEntity = value;

        private void ReadUseDefaultEntity(bool value) => UseDefaultEntity = value;
    }
}
