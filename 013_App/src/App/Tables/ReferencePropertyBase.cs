/*
 * Holds a table row's value that names a definition, together with an instance (_rule) built from
 * that definition. CompileValue resolves the text through FindByName, creates the instance and
 * hands it to SetNewRule. SetNewRule attaches the instance to the facility, merges default outputs
 * from the nearest default bag and restores saved value texts; ClearRule undoes this. The
 * instance's property group is then driven from this property: initial values are forwarded with a
 * dotted prefix, and XML stores the instance's Guid as an attribute and its group as the body. The
 * grid shows one drop-down whose nested items are the instance's properties.
 */
using AddInContexts;
using App.Bindings;
using App.Facility;
using App.Model;
using App.Properties;
using Csv;
using Parsing;
using PropertyGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ValueProviders;

namespace App.Tables
{
    /// <summary>
    /// T0 is the instance type held, T1 the definition type that FindByName returns and
    /// CreateInstance is called on, and T2 is only the type argument of the A check in
    /// CompileValue.
    /// </summary>
    internal abstract class ReferencePropertyBase<T0,T1,T2> : PropertyInstance, IGridItemProvider, IListenerSource , IRulePropertySource where
    T0 : RulePropertyBase where
    T1 : PropertyGridContext where
    T2 : PropertyDefinition
    {
        /// <summary>
        /// Name of the XML attribute under which WriteAttributesToXML stores GuidOf(_rule).
        /// </summary>
        protected abstract string RuleGuidAttributeName { get; }

        /// <summary>
        /// Null until CompileValue resolves the text, and null again after each ClearRule.
        /// </summary>
        private T0 _rule;
        protected abstract Guid GuidOf( T0 currentPropertyOptions );

        /// <summary>
        /// Names of the properties AddOutputs added to the instance's property group from the
        /// default bag, so later calls skip them; cleared along with the rule.
        /// </summary>
        readonly HashSet<string> _outputProperties = new HashSet<string>();

        public ReferencePropertyBase( GridPropertyDefinitionBase<T1> area , TableRow instance ) : base( area , instance ) { }

        public T0 GetCurrentItem() { return _rule; }

        /// <summary>
        /// The rule this value stands for in a run, as GetElementProperty finds the property: its own,
        /// or, when the value names a property of the model the object stands in, that property's rule
        /// on the object, followed up through the objects above while each names another. The run space
        /// is set to the object whose model gives the rule found, the one its parameters are read for.
        /// </summary>
        public object GetReferencedItem(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, ref ObjectRunSpace ownerRunSpace)
        {
            return A(context, objectRunSpace, ref ownerRunSpace).GetObjectValue;
        }

        public ObjectInstance InnerRulePropertyBag
        {
            get { return GetCurrentItem(); }
        }

        public override string StringValue
        {
            // Shows the resolved definition's name when there is an instance, otherwise the raw
            // text. The setter only stores text.
            get { return _rule != null ? _rule.definition.Name : HXJ; }
            set { HXJ = value; }
        }

        public override PropertyGridItem GetGridItemProperties(
            PropertyDefinitionSet gridObjectTag )
        {
            //because this  whole class is really not part of the normal list (it is displayed inside the drop down actually)
            // we don't want this base method to create the standard PropertyGridItem display (which would create a nested list)
            return null;
        }

        public override void AlternateGetGridItemProperties(
            PropertyDefinitionSet gridObjectTag ,
            GridItemList listToAddTo )
        {
            // The value object reads and writes HXJ through the two lambdas, so a choice in the
            // drop-down replaces the same stored text that StringValue's setter writes.
            var propertyChoices = new PropertyGridItem(
             Bv().Name ,
             Bv().GetCategory( gridObjectTag ) ,
             HXJ ,
             this.b( gridObjectTag ) ,
             Dorvetec.PropertyGridFeel.list ,
             Bv().GetDisplayName( gridObjectTag ) ,
                            Bv().GetDescription( gridObjectTag , false ) ,
                            new ReferencePropertyGridObject(
                             this ,
                             () => HXJ ,
                             value => HXJ = value ) );
            propertyChoices.A( true );
            listToAddTo.Add( propertyChoices );
        }

        /// <summary>
        /// Listeners hear of the removal before the instance is detached from its parent. The
        /// output names are dropped because they belonged to that instance's group.
        /// </summary>
        void ClearRule()
        {
            if ( _rule != null )
            {
                HXm.RaiseElementRemovedNotify( (IGridObject) _rule );
                _rule.Parent = null; // this was set on creation.
            }
            _rule = default(T0);
            _outputProperties.Clear();
        }

        void SetNewRule(
         T0 newPropertyOptions ,
         object restoremetoken = null )
        {
            // A null instance is ignored and leaves the current rule in place.
            if ( newPropertyOptions == null )
                return;
            // Setting the same instance again raises no removal notice.
            if ( _rule != null && _rule != newPropertyOptions )
                HXm.RaiseElementRemovedNotify( (IGridObject) _rule );

            this._rule =  newPropertyOptions;
            var facility = this.HXm;
            _rule.Parent = facility; // this was set on creation.

            // AddOutputs runs before the restore, so the new group already holds the default
            // outputs when the previous rule's saved texts are applied.
            AddOutputs();
            if ( restoremetoken != null )
                _rule.propertyGroup.RestoreValueTexts( restoremetoken );

            _rule.propertyGroup.Bz();
            if ( _rule != null )
                HXm.RaiseElementRemoved( (IGridObject) _rule );
        }

        void AddOutputs()
        {
            // When no default bag is found, nothing is added and the names tracked so far stay as
            // they are.
            DynamicPropertyDefaultValueList covenant = ( (DynamicRuleBase) (object) ( Bv() as GridPropertyDefinitionBase<T1> ) ).FindNearestBag( BW()?.dvo );
            if ( covenant != null )
            {
                // The defaults are gathered into a separate PendingOperation so they pass through
                // MergeValues before being applied to the group.
                var ruleTree = new PendingOperation( null , false , null , null );
                NameValueProperty[ ] results = covenant.Select<DefaultSubPropertyValue, NameValueProperty>(
                 output =>
                 {
                     var property = new NameValueProperty( ruleTree );
                     property.SetPropertyName( output.Name );
                     property.PropertyValue = output.Value;
                     return property;
                 } ).ToArray();

                ruleTree.MergeValues( results );

                // Remove any properties that were in the default argument list but are not in the output arguments.
                foreach ( var prop in _outputProperties.ToArray() )
                {
                    if ( _rule.propertyGroup.b( prop , (string) null ) == null )
                        _outputProperties.Remove( prop );
                }

                // Now add any args that were in the output but not in the arguments.
                foreach ( NameValueProperty output in ruleTree.GetValues() )
                {
                    if ( !_outputProperties.Contains( output.GetPropertyName() ) )
                    {
                        // Only names that the group call accepts (returns true for) are tracked,
                        // so a rejected default is tried again on the next call.
                        if ( _rule.propertyGroup.A( output , (string) null , TableRow.ApplyMode.fDA ) )
                            _outputProperties.Add( output.GetPropertyName() );
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the value is set or cleared without error, and an error text when the
        /// trimmed text names no definition or no instance can be made. For " Pump " it looks up
        /// "Pump". If the current instance already came from that definition, nothing changes.
        /// Otherwise the old instance's value texts are saved, the old instance is cleared, and a
        /// new instance named after this property is created and set with those texts.
        /// </summary>
        public override string CompileValue()
        {
            bc();
            if ( this.n( null ) )
            {
                ClearRule();
                return null;
            }

            string entryName = HXF.Trim();

            if ( this.A<T2>( entryName , PropertyFlags.fbF ) )
            {
                ClearRule();
                return null;
            }

            var area = Bv() as GridPropertyDefinitionBase<T1>;
            T1 newPropertyOptions = area.FindByName( entryName );

            if ( newPropertyOptions != null )
            {
                // Same definition as before: the existing instance and its values are kept.
                if ( _rule != null && (object) _rule.definition == newPropertyOptions )
                    return null;

                object restoreToken = null;
                if ( _rule != null )
                {
                    // Taken before ClearRule, which drops _rule.
                    restoreToken = _rule.propertyGroup.SaveValueTexts();
                    ClearRule();
                }
                var newS = (T0) (object) newPropertyOptions.CreateInstance( Name );
                // A null instance falls through to ClearRule and the error text below.
                if ( newS != null )
                {
                    newS.IsPropertyIncluded( this );

                    SetNewRule(
                     newS , restoreToken );
                    return null;
                }
            }

            ClearRule();
            return ResourceStrings.nx();
        }

        /// <summary>
        /// The value as a number, as the run's rule bindings test it (SelectionRuleEntry,
        /// SteeringBinding): 1 when the text names a rule (or a property giving one), so a rule that
        /// does not resolve is reported; 0 when it names none (empty or the null string).
        /// </summary>
        protected override Engine.ExpressionValue GetValueCore( AutoCompleteProviders.IRunSpaceContext context , ObjectRunSpace objectRunSpace , App.Elements.ElementRunSpace element , App.Elements.ElementRunSpace otherElement , bool strict )
        {
            // Example: with null string "None", the text " None " gives 0 and "Pump" gives 1,
            // whether or not Pump resolves.
            return new Engine.ExpressionValue( this.n( null ) || NameComparer.AreEqual( HXF.Trim(), Bv().NullString ) ? 0.0 : 1.0 );
        }

        /// <summary>
        /// The resolved instance, or null when the text has not resolved.
        /// </summary>
        public override object GetObjectValue
        {
            get { return _rule; }
        }

        public override void LoadInitialPropertyValue(
         PendingOperation arguments ,
         string parentName ,
         InitialValueSource context )
        {
            base.LoadInitialPropertyValue(
             arguments ,
             parentName ,
             context );

            // Without an instance there are no sub-properties to load.
            if ( _rule == null )
                return;

            // Each sub-property receives this property's dotted path as its parent: parent "Outer"
            // and name "Rule" give "Outer.Rule", and a blank parent gives just "Rule".
            foreach ( PropertyInstance argument in _rule.propertyGroup.BY() )
            {
                argument.LoadInitialPropertyValue(
                 arguments ,
                 String.IsNullOrWhiteSpace( parentName ) ? Name : parentName + "." + Name ,
                 context );
            }
        }

        public override void GetDefaultInitialPropertyValue(
         PendingOperation xmlToAddTo ,
         string parentName )
        {
            base.GetDefaultInitialPropertyValue(
             xmlToAddTo ,
             parentName );

            // Writes every default from the nearest bag under this property's dotted key, even
            // when no instance exists yet.
            DynamicPropertyDefaultValueList covenant = ( (DynamicRuleBase) (object) ( Bv() as GridPropertyDefinitionBase<T1> ) ).FindNearestBag( BW()?.dvo );
            if ( covenant != null )
            {
                foreach ( DefaultSubPropertyValue output in covenant )
                {
                    string key = String.IsNullOrWhiteSpace( parentName ) ? Name : parentName + "." + Name;

                    PropertyInstance.AddInitialValue( xmlToAddTo , key , output.Name , output.Value );
                }
            }
        }

        public override void ApplyInitialPropertyValue(
         NameValueProperty argument ,
         string parentName ,
         TableRow.ApplyMode source )
        {
            // Strips the parent prefix and its dot: parent "Outer" and "Outer.Rule.Speed" leave
            // "Rule.Speed". A null parent gives -1 + 1 = 0 and keeps the whole name.
            string nodeArgumentName = argument.GetPropertyName().Substring( ( parentName?.Length ?? -1 ) + 1 );

            if ( NameComparer.a( nodeArgumentName , Name ) )
            {
                base.ApplyInitialPropertyValue(
                 argument ,
                 parentName ,
                 source );
            }
            else if ( nodeArgumentName.Length > Name.Length )
            {
                // A longer name is treated as belonging to the instance's group and is forwarded
                // with this property's path as parent. With no instance, the value is dropped.
                string newParentName = ( !String.IsNullOrWhiteSpace( parentName ) ? parentName + "." : String.Empty ) + Name;
                ( (ObjectInstance) _rule )?.propertyGroup.A( argument , newParentName , source );
            }
        }

        /// <summary>
        /// Looks up the default for one sub-property in the nearest bag. Repeat-group members are
        /// keyed as group name, dvP in brackets, then argument name, e.g. "Steps[2].Speed". Returns
        /// the first exact match, or null when there is no bag or no match.
        /// </summary>
        public string GetDefaultValueOverrideForRuleProperty(
         PropertyInstance arg )
        {
            DynamicPropertyDefaultValueList covenant = ( (DynamicRuleBase) (object) ( Bv() as GridPropertyDefinitionBase<T1> ) ).FindNearestBag( BW()?.dvo );
            if ( covenant != null )
            {
                string name = arg.Name;
                RepeatGroup rule = arg.BW().dvO;
                if ( rule != null )
                {
                    name = $"{rule.Name}[{arg.BW().dvP}].{arg.Name}";
                }

                foreach ( DefaultSubPropertyValue output in covenant )
                {
                    // Plain == is an ordinal, case-sensitive comparison.
                    if ( output.Name == name )
                    {
                        return output.Value;
                    }
                }
            }
            return null;
        }

        protected override PropertyInstance.XmlBodyHandler CreateXMLBodyHandler( LoadContext loader )
        {
            // The XML body of this property is the instance's property group, read and written by
            // the handler below.
            return new ReferenceBodyHandler( this );
        }

        protected override void WriteAttributesToXML( XmlWriter writer )
        {
            base.WriteAttributesToXML( writer );

            // The Guid attribute is written only when an instance exists.
            if ( _rule != null )
            {
                XmlHelper.A( writer , RuleGuidAttributeName , GuidOf( _rule ) );
            }
        }

        public override bool ShouldWriteOutToXMLUnder(
         PropertyDefinitionSet gridObjectTag ,
         XmlWriteContext context )
        {
            // Written for every tag and context.
            return true;
        }

        public IEnumerable<IParentObjectListener> Listeners
        {
            get
            {
                // Listeners come from the instance's group; with no instance or no group, the
                // sequence is empty.
                if ( _rule != null && _rule.propertyGroup != null )
                {
                    return _rule.propertyGroup.By();
                }
                return Enumerable.Empty<IParentObjectListener>();
            }
        }

        private class ReferenceBodyHandler : PropertyInstance.XmlBodyHandler
        {
            private readonly ReferencePropertyBase<T0,T1,T2> m_owner;

            public ReferenceBodyHandler(
             ReferencePropertyBase<T0,T1,T2> owner )
            {
                m_owner = owner;
            }

            public void WriteBodyToXML( XmlWriter writer , XmlWriteContext context )
            {
                if ( m_owner._rule != null )
                {
                    m_owner._rule.propertyGroup.C( writer , context );
                }
            }

            public bool ReadBodyFromXML( XmlReader reader , LoadContext loader )
            {
                // With no instance, ReadXml is not called and the handler reports false.
                if ( m_owner._rule != null && m_owner._rule.propertyGroup.ReadXml( reader , loader ) )
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Drop-down value object for the grid: it edits the text through the getter and setter and
        /// exposes the instance's properties as nested items.
        /// </summary>
        private class ReferencePropertyGridObject : ReferencePropertyItem<string>, IGridItemListProvider, IRestorableProperty, ISubordinateObjects
        {
            public ReferencePropertyGridObject(
             ReferencePropertyBase<T0,T1, T2> q
             , Func<string> getter
             , Action<string> setter )
             : base( q , getter , setter ){}

            public override PropertyReference[] ReferenceValuesNeeded()
            {
                return GetShowErrors().GetCandidatePropertyReferences();
            }

            public IGridObject[] SubordinatePropertyGridObjects
            {
                get
                {
                    // The instance is the only subordinate object; null when there is none.
                    var owner = GetShowErrors() as ReferencePropertyBase<T0,T1, T2> ; return owner?._rule != null ? new[ ] { (IGridObject) owner._rule } : null;
                }
            }

            // this looks for the "gridItemList" and filters it down to the ones we like and do some 
            // hierarcy work between parent properties
            public GridItemList GetGridPropertyItemList(
             GridItemList gridItemList ,
             PropertyGridContext pic )
            {
                ReferencePropertyBase<T0,T1, T2> owner = GetShowErrors() as ReferencePropertyBase<T0,T1, T2>;
                // Two passes run over the same arguments. The first adds every item, plus a
                // category for top-level ones. The second attaches each item to its parent item or
                // category, which needs the parent's item to exist even when it comes later in the
                // order.
                if ( owner._rule != null )
                {
                    foreach ( var argument in
                     owner._rule.propertyGroup.BY() )
                    {
                        if ( argument.Bv().c( owner._rule.propertyGroup.dvo ) )
                        {
                            //get all of those args properties, which are set in an inner rule
                            PropertyGridItem singleItem = argument.GetGridItemProperties(
                             owner._rule.definition?.Bw() );
                            if ( singleItem != null )
                            {
                                if ( argument.Bv().ParentProperty == null )
                                {
                                    gridItemList.AddCategory( singleItem.B() );
                                }
                                gridItemList.Add( singleItem );
                            }
                            else
                            {
                                // An argument that gives no single item adds its own items to the
                                // list.
                                argument.AlternateGetGridItemProperties(
                                 owner._rule.definition?.Bw() ,
                                 gridItemList );
                            }
                        }
                    }

                      //new we've added all the properties. lets put em in all together and order em correctly againt cardinatiy
                      foreach ( var argument in
                     owner._rule.propertyGroup.BY() )
                    {
                        if ( argument.Bv().c( owner._rule.propertyGroup.dvo ) )
                        {
                            // Items are matched to arguments by Cmf equal to the argument name.
                            PropertyGridItem foundItem = gridItemList.Find(
                             aa =>
                                      {
                                          return aa.Cmf == argument.Name;
                                      } );

                            if ( foundItem != null )
                            {
                                //line them up appropriately into a heirarchy
                                if ( argument.Bv().ParentProperty != null )
                                {
                                    foundItem.A(
                                     gridItemList.Find(
                                      aa =>
                                               {
                                                   return aa.Cmf == argument.Bv().ParentProperty.Name;
                                               } ) );
                                }
                                else
                                {
                                    // this puts the found item into the right order in the list
                                    foundItem.A( gridItemList.AddCategory( foundItem.B() ) );
                                             foundItem.SetHeader( foundItem.d() != null );
                                }
                            }
                        }
                    }

                }

                return gridItemList;
            }



            /// <summary>
            /// Stores the new text and returns the previous instance as the token for a later undo.
            /// A token that is a T0 is set back directly through SetNewRule without going through
            /// CompileValue; any other token becomes null there and is ignored.
            /// </summary>
            public object SetRestorableProperty( object value , object restorableToken )
            {
                // set the value
                // return the old rules token 
                ReferencePropertyBase<T0,T1,T2> owner = GetShowErrors() as ReferencePropertyBase<T0,T1,T2> ;
                object retVal = owner._rule;
                owner.HXJ =value.ToString();

                if ( restorableToken != null )
                    owner.SetNewRule( restorableToken as T0 , null );
                return retVal;
            }
        }
    }
}
