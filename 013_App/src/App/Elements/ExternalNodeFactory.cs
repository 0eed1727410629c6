/*
 * Builds the property definitions that every external node shares and creates ExternalNode
 * instances from them. Create passes the key dQf and the static createFactory delegate to
 * context.A, and the constructor adds five definitions to dVV in the order ExternalNode's
 * constructor reads them back by index.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Containers;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using Dorvetec.DorvetecEnums;

namespace App.Elements
{
    class ExternalNodeFactory : PropertyGridContext
    {
        /// <summary>
        /// Being static readonly, the delegate is allocated once and handed to every Create call.
        /// </summary>
        static private readonly Func<ModelContext, ExternalNodeFactory> createFactory = context => new(context);

        public static ExternalNodeFactory Create(ModelContext context)
        {
            return context.A(ModelContext.ModelKeys.dQf, createFactory);
        }

        protected ExternalNodeFactory(ModelContext context)
            : base("ExternalNode", context)
        {
            //Add fields to the definition that will be required at all instances.
            TransferNodeClassProperty nodeClassProperty = new("NodeClassName"); //NodeClass
            nodeClassProperty.DisplayName = ResourceStrings.Pw();
            nodeClassProperty.Description = ResourceStrings.PW();
            nodeClassProperty.CategoryName = ResourceStrings.cs();
            // The null and default strings both use the name of this context's NodeObject, the
            // same object ExternalNode.CreateInitialValues falls back to when no class is
            // selected.
            nodeClassProperty.NullString = NodeObject.GetFromContext(HXo).Name;
            nodeClassProperty.DefaultString = NodeObject.GetFromContext(HXo).Name;
            nodeClassProperty.RequiredValue = false;

            EnumPropertyDefinition inputLogicTypeProperty = new("InputLocationType", typeof(NodeInputLogicType));
            inputLogicTypeProperty.DisplayName = ResourceStrings.Pv();
            inputLogicTypeProperty.Description = ResourceStrings.PV();
            inputLogicTypeProperty.CategoryName = ResourceStrings.cs();
            // default(NodeInputLogicType) is the enum's zero value, stored by name so it matches
            // SetInputLogicType.
            inputLogicTypeProperty.DefaultString = default(NodeInputLogicType).ToString();

            SequenceDestinationDefinition nodeProperty = new("NodeName"); //Node
            nodeProperty.DisplayName = ResourceStrings.Px();
            nodeProperty.Description = ResourceStrings.PX();
            nodeProperty.CategoryName = ResourceStrings.cs();
            nodeProperty.DefaultString = string.Empty;
            // The node, station and container definitions all get the input-logic-type definition
            // in HXa, each with its own value of 1, 2 or 3 passed to d.
            nodeProperty.HXa = inputLogicTypeProperty;
            nodeProperty.d(1);
            nodeProperty.RequiredValue = false;

            ElementReferenceProperty stationProperty = new ElementReferenceProperty("StationName", typeof(StationElement)); //Station
            stationProperty.SetRequiredValue(true);
            stationProperty.DisplayName = ResourceStrings.Py();
            stationProperty.Description = ResourceStrings.PY();
            stationProperty.CategoryName = ResourceStrings.cs();
            stationProperty.DefaultString = string.Empty;
            ((PropertyDefinition)stationProperty).HXa = inputLogicTypeProperty;
            stationProperty.d(2);
            stationProperty.RequiredValue = false;

            ElementReferenceProperty containerProperty = new("ContainerName", typeof(Container2));
            containerProperty.SetRequiredValue(true);
            containerProperty.DisplayName = ResourceStrings.Pt();
            containerProperty.Description = ResourceStrings.PT();
            containerProperty.CategoryName = ResourceStrings.cs();
            containerProperty.DefaultString = string.Empty;
            ((PropertyDefinition)containerProperty).HXa = inputLogicTypeProperty;
            containerProperty.d(3);
            containerProperty.RequiredValue = false;

            // The order of these Add calls must match the propertyGroup indexes 0 to 4 that
            // ExternalNode's constructor casts.
            dVV.Add(nodeClassProperty);
            dVV.Add(inputLogicTypeProperty);
            dVV.Add(nodeProperty);
            dVV.Add(stationProperty);
            dVV.Add(containerProperty);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each instance is bound to this factory, which supplies the definitions its property
            // group is read from.
            return new ExternalNode(this, name);
        }

        public override bool IsJustAFactory
        {
            get { return true; }
        }
    }
}
