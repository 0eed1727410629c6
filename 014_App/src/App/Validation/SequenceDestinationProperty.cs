/*
 * Defines a list-format property whose value names a node, with one extra setting, AcceptsAnyNode,
 * defaulting to true. The setting is edited as a True/False grid row and passed to
 * NodeNameValueProvider to choose which names are offered. It round-trips through XML as an
 * attribute written only when false. Instances are created as TZ, and
 * SequenceDestinationPropertyFactory builds this class under two keys.
 */
using AgentStatistics;
using Bindings2;
using GalteZa;
using System;
using System.Collections.Generic;
using Harvesting;
using x;
using System.Xml;
using Packaging;
using XmlHelper = Parsing.XmlHelper;
using Shapes;
using Elements;
using Dorvetec;
using Factories;
using EntityBehaviors;
using GridDataImport;
using Dorvetec.Containers;
using s;
using ElementContext = App.Model.PropertyGridContext;

namespace App.Validation
{
    [PropertyDefinitionName("SequenceDestinationProperty")]
    [PropertyDefinitionFactory(typeof(SequenceDestinationPropertyFactory))]
    public class SequenceDestinationProperty : pr
    {
        private const string AcceptsAnyNodeName = "AcceptsAnyNode";

        /// <summary>
        /// WriteXmlAttributes compares against this default, so a true value never reaches the XML.
        /// </summary>
        private const bool DefaultAcceptsAnyNode = true;

        private bool acceptsAnyNode = DefaultAcceptsAnyNode;

        public SequenceDestinationProperty(string name) : base(name)
        {
            DefaultString = NullString;
            CTU = DataFormat.List;
        }

        public override ErrorDetail CreateInstance(pw owner)
        {
            return new TZ(this, owner);
        }

        public override string GetGridObjectClassName()
        {
            return global::ModelDefinitions.ErrorMessages.aJB();
        }

        public override string GetGridObjectDescription()
        {
            return global::ModelDefinitions.ErrorMessages.aJa();
        }

        /// <summary>
        /// A new provider is built on each read, so it always carries the current AcceptsAnyNode
        /// value.
        /// </summary>
        internal override IValueLookup ValueProvider
        {
            get
            {
                return new NodeNameValueProvider(NullString, GetEnabled());
            }
        }

        /// <summary>
        /// After the base rows from a(items, context), adds the AcceptsAnyNode row under the df
        /// category, bound through GetEnabledValue and SetEnabledValue with True and False as the
        /// choices.
        /// </summary>
        public override PropertyItemList GetGridPropertyItemList(PropertyItemList items, ElementContext context)
        {
            a(items, context);

            var category = items.A(global::ModelDefinitions.ErrorMessages.df());
            items.Add(new PropertyGridItem(global::ModelDefinitions.ErrorMessages.aJA(),
                category,
                GetEnabled(),
                true,
                PropertyGridFeel.none,
                global::ModelDefinitions.ErrorMessages.aiz(),
                new PropertyBinding<bool>(new Func<bool>(GetEnabledValue), new Action<bool>(SetEnabledValue), new Func<string[]>(() => new string[] { "True", "False" }))));

            return items;
        }

        public bool GetEnabled()
        {
            return acceptsAnyNode;
        }

        /// <summary>
        /// Grid edits and XML reading both arrive here, so each change also calls A with
        /// AcceptsAnyNodeName.
        /// </summary>
        public void SetEnabled(bool value)
        {
            acceptsAnyNode = value;
            A(AcceptsAnyNodeName, (pW)null);
        }

        public override ModelContext ElementReferenceValueType
        {
            get
            {
                return xH.B(eeE);
            }
        }

        protected override void WriteXmlAttributes(XmlWriter writer, ItemWriterBase context, pW scope)
        {
            base.WriteXmlAttributes(writer, context, scope);
            // Only false is written; the default true is never stored.
            if (!GetEnabled())
            {
                XmlHelper.a(writer, AcceptsAnyNodeName, GetEnabled());
            }
        }

        protected override void ReadXmlAttributes(XmlReader reader, ItemReaderBase context, pW scope)
        {
            base.ReadXmlAttributes(reader, context, scope);
            XmlHelper.A(reader, AcceptsAnyNodeName, new Action<bool>(this.ReadEnabledAttribute));
        }

        private bool GetEnabledValue()
        {
            return GetEnabled();
        }

        private void SetEnabledValue(bool value)
        {
            SetEnabled(value);
        }

        private void ReadEnabledAttribute(bool value)
        {
            SetEnabled(value);
        }
    }
}
