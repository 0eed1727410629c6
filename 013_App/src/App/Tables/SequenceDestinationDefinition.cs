/*
 * Defines the column whose value picks a destination node, held by a NodeProperty. Its one
 * setting, AcceptsAnyNode, decides which connectors the NodeNameValueProvider offers. The setting
 * is shown in the grid under its own category, written to XML only when it differs from true, and
 * read back through the same setter. DestinationPropertyDefinitions builds this definition for two
 * keys.
 */
using AddInContexts;
using App.Containers;
using App.Expressions2;
using App.Model;
using Parsing;
using PropertyGrid;
using System;
using System.Xml;
using ValueProviders;

namespace App.Tables
{
    [Dorvetec.Containers.PropertyDefinitionName( "SequenceDestinationProperty" )]
    [Dorvetec.Containers.PropertyDefinitionFactory( typeof( DestinationPropertyDefinitions ) )]
    internal class SequenceDestinationDefinition : PropertyDefinition, GalteZa.ISequenceDestinationTableColumn
    {
        private const string AcceptsAnyNodeAttribute = "AcceptsAnyNode";

        /// <summary>
        /// Starting value of the flag, and also the value that WriteXmlAttributes leaves out.
        /// </summary>
        private const bool DefaultAcceptsAnyNode = true;

        private bool _acceptsAnyNode = DefaultAcceptsAnyNode;

        public SequenceDestinationDefinition( string nullString )
         : base( nullString )
        {
            DefaultString = NullString;
            duY = Dorvetec.DataFormat.List;
        }

        public override PropertyInstance CreateInstance( TableRow instance )
        {
            return new NodeProperty( this , instance );
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.aJB();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.aJa();
        }

        /// <summary>
        /// Built on each read with the flag's current value, so a change shows in the next list of
        /// choices.
        /// </summary>
        internal override IValueSource ValueProvider
        {
            get { return new NodeNameValueProvider( NullString , GetAcceptsAnyNode() ); }
        }

        public override GridItemList GetGridPropertyItemList(
         GridItemList listToAddTo ,
         PropertyGridContext pic )
        {
            this.a(
             listToAddTo ,
             pic );

            // After the base items, the flag gets its own category with a True/False choice wired
            // to the getter and setter.
            var acceptsAny =  listToAddTo.AddCategory( ResourceStrings.df() );
            listToAddTo.Add(
             new PropertyGridItem(
              ResourceStrings.aJA() ,
              acceptsAny ,
              GetAcceptsAnyNode() ,true ,
              Dorvetec.PropertyGridFeel.none ,
              ResourceStrings.aiz() ,
 new GridPropertyBase<bool>(
                 () => GetAcceptsAnyNode() ,
                 value => SetAcceptsAnyNode( value ) ,
                 () => new[ ] { "True" , "False" } ) ) );

            return listToAddTo;
        }

        public bool AcceptsAnyNode
        {
            get { return GetAcceptsAnyNode(); }
            set { SetAcceptsAnyNode( value ); }
        }

        public bool GetAcceptsAnyNode()
        {
            return _acceptsAnyNode;
        }

        /// <summary>
        /// Every change, including one read from XML, goes through here, so the A call follows each
        /// new value.
        /// </summary>
        public void SetAcceptsAnyNode( bool value )
        {
            _acceptsAnyNode = value;
            A( AcceptsAnyNodeAttribute , (PropertyDefinitionSet) null );
        }

        public override App.Elements.ElementDefinitionBase ElementReferenceValueType
        {
            get { return NodeObject.GetFromContext( HwY ); }
        }

        protected override void WriteXmlAttributes( XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet gridObjectTag)
        {
            base.WriteXmlAttributes( writer, context, gridObjectTag);

            // Skipping the default keeps XML for the usual case free of the attribute.
            if ( GetAcceptsAnyNode() != DefaultAcceptsAnyNode )
            {
                XmlHelper.a( writer, AcceptsAnyNodeAttribute, GetAcceptsAnyNode()) ;
            }
        }

        protected override void ReadXmlAttributes( XmlReader reader, LoadContext loader, PropertyDefinitionSet gridObjectTag)
        {
            base.ReadXmlAttributes( reader, loader, gridObjectTag);

            XmlHelper.A( reader , AcceptsAnyNodeAttribute , new Action<bool>( ReadAcceptsAnyNode ) );
        }
        /// <summary>
        /// Routes the value read from XML through SetAcceptsAnyNode.
        /// </summary>
        private void ReadAcceptsAnyNode( bool value )
        {
            SetAcceptsAnyNode( value );
        }
    }
}
