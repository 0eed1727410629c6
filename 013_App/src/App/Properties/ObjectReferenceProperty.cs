/*
 * Defines a table column whose cells refer to a model object, together with the settings used when
 * a row's object is auto-created: symbol index, Cartesian or geographic location, yaw, size, link
 * end nodes, link vertices and associated node placements. The object type is either a fixed
 * FacilityModel definition or another column whose per-row value names the type. SetObjectTypeName
 * turns the typed text into one of these, and the Is...Enabled predicates and GetCreationState
 * combine that choice with the DefaultValueInstantiation mode. Each setting is a ValueProperty
 * holding either a parsed literal or a link to a column, possibly in a related table reached
 * through a foreign key, resolved per row by ResolveValue or ResolveValues and written back by
 * SetRowValue or SetRowValues. The Refresh and UpdateForParent... overrides re-run name resolution
 * when referenced tables, columns or properties change, and the XML overrides store every setting
 * as text so names can be resolved again after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tables;
using App.Tokens;
using App.Transporters;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using ValueProviders;
using App.Links;

namespace App.Properties {
  /// <summary>
  /// Registered under the definition name "ObjectInstanceProperty", which differs from the class
  /// name and is the name to search for when tracing saved data. Each row cell is an
  /// ObjectNameProperty created by CreateInstance, and the nested classes below hold the
  /// auto-create settings that the grid edits and the XML methods persist.
  /// </summary>
  [Dorvetec.Containers.PropertyDefinitionName( "ObjectInstanceProperty" )]
  internal class ObjectReferenceProperty : PropertyDefinition, GalteZa.IObjectInstanceReferencePropertyDefinition, GalteZa.INodeInstanceReferencePropertyDefinition, GalteZa.IObjectInstanceReferenceTableColumn, GalteZa.INodeInstanceReferenceTableColumn {
    /// <summary>
    /// Restricts which kinds of object may be referenced; IsCompatibleWith, IsValidReferenceTarget,
    /// GetObjectTypeNames, QualifyAsValidReference and ElementReferenceValueTypeCore all read it,
    /// and None accepts every kind.
    /// </summary>
    private Dorvetec.DorvetecEnums.ValidObjectType validObjectType;
    /// <summary>
    /// Saved as FilterMode="Resources" when true and read back by comparing the attribute text with
    /// "Resources"; it is also the only setting that CopyFrom copies before calling the base.
    /// </summary>
    private bool filterToResources = false;
    /// <summary>
    /// Raw object type text as typed or loaded; kept even when nothing resolves so it can be shown,
    /// saved and resolved again later by EnsureObjectTypeResolved or Refresh.
    /// </summary>
    private string objectTypeName;
    /// <summary>
    /// Fixed type shared by every row. SetObjectTypeName leaves at most one of this field and
    /// objectTypeProperty non-null, and several predicates below branch on which one is set.
    /// </summary>
    private FacilityModel objectDefinition;
    /// <summary>
    /// Column whose per-row value names the object type; when set, GetObjectDefinition reads the
    /// type from the row instead of using a fixed definition.
    /// </summary>
    private ObjectTypePropertyDefinition objectTypeProperty;
    /// <summary>
    /// Message shown on the grid's "Object Type" item; set by UpdateObjectTypeError and during XML
    /// loading, and a non-null value makes Refresh re-resolve the type name.
    /// </summary>
    private string objectTypeError;
    /// <summary>
    /// Controls whether and how a default object is supplied; the two auto-create values are what
    /// enable the placement settings and, together with ba(), the Element creation state.
    /// </summary>
    private GalteZa.DefaultValueInstantiation defaultValueInstantiation = GalteZa.DefaultValueInstantiation.None;
    /// <summary>
    /// Symbol index used when auto-creating; resolves to -1 through GetSymbolIndex when unset or in
    /// error.
    /// </summary>
    private readonly DoubleValueProperty symbolIndex;
    /// <summary>
    /// Chooses whether placement uses the offset X/Y/Z triple or the latitude/longitude/elevation
    /// triple; both triples keep their text when this changes, so switching back restores the
    /// earlier values.
    /// </summary>
    private LocationTypeEnum locationType = LocationTypeEnum.Cartesian;
    private readonly DoubleValueProperty offsetX;
    private readonly DoubleValueProperty offsetY;
    private readonly DoubleValueProperty offsetZ;
    private readonly DoubleValueProperty latitude;
    private readonly DoubleValueProperty longitude;
    private readonly DoubleValueProperty elevation;
    private readonly DoubleValueProperty yaw;
    /// <summary>
    /// Length, width and height use the Apply purpose, so editing them raises the duy notification
    /// matched to Apply in ValueProperty.SetText.
    /// </summary>
    private readonly DoubleValueProperty length;
    private readonly DoubleValueProperty width;
    private readonly DoubleValueProperty height;
    /// <summary>
    /// Link end nodes name node-capable columns of the same table; they are resolved by
    /// NodeReferenceProperty and read or written per row through GetNode and SetNode.
    /// </summary>
    private readonly NodeReferenceProperty startingNode;
    private readonly NodeReferenceProperty endingNode;
    /// <summary>
    /// Vertex values are created with related-table links allowed, so each row of a related table
    /// can supply one vertex coordinate; their captions come from methods so they follow the
    /// location type.
    /// </summary>
    private readonly DoubleValueProperty vertexX;
    private readonly DoubleValueProperty vertexY;
    private readonly DoubleValueProperty vertexZ;
    /// <summary>
    /// Placements for associated nodes, each naming one or more nodes and their locations; edited
    /// through the grid's button-edit item and persisted as a child XML element.
    /// </summary>
    private readonly AssociatedNodeCollection associatedNodes;
    /// <summary>
    /// Appended after the yaw value in the read-only placement summary built by
    /// GetInitialPlacementText.
    /// </summary>
    private const string DegreeSymbol = "°";

    /// <summary>
    /// Every setting is created with this instance as owner and a ValuePurpose that decides which
    /// duy notification SetText raises when its text changes; the captions are passed as delegates
    /// so error reports use the current caption text.
    /// </summary>
    public ObjectReferenceProperty( string name, Dorvetec.DorvetecEnums.ValidObjectType validType ) : base( name ) {
      this.symbolIndex = new DoubleValueProperty( this, () => ResourceStrings.ZJ(), DoubleValueProperty.ValuePurpose.Propagate, false, null );
      this.offsetX = new DoubleValueProperty( this, () => ResourceStrings.US(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.offsetY = new DoubleValueProperty( this, () => ResourceStrings.UT(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.offsetZ = new DoubleValueProperty( this, () => ResourceStrings.UU(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.latitude = new DoubleValueProperty( this, () => ResourceStrings.Un(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.longitude = new DoubleValueProperty( this, () => ResourceStrings.Uo(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.elevation = new DoubleValueProperty( this, () => ResourceStrings.Um(), DoubleValueProperty.ValuePurpose.Assign, false, null );
      this.yaw = new DoubleValueProperty( this, () => ResourceStrings.zN(), DoubleValueProperty.ValuePurpose.Reset, false, null );
      this.length = new DoubleValueProperty( this, () => ResourceStrings.ajd(), DoubleValueProperty.ValuePurpose.Apply, false, null );
      this.width = new DoubleValueProperty( this, () => ResourceStrings.aje(), DoubleValueProperty.ValuePurpose.Apply, false, null );
      this.height = new DoubleValueProperty( this, () => ResourceStrings.ajc(), DoubleValueProperty.ValuePurpose.Apply, false, null );
      this.startingNode = new NodeReferenceProperty( this, ResourceStrings.bi() );
      this.endingNode = new NodeReferenceProperty( this, ResourceStrings.bh() );
      // Vertex captions are the GetVertex...Caption methods rather than fixed strings, because the
      // same vertex value is labelled differently under the Cartesian and geographic location
      // types.
      this.vertexX = new DoubleValueProperty( this, GetVertexXCaption, DoubleValueProperty.ValuePurpose.AssignOnCreate, true, null );
      this.vertexY = new DoubleValueProperty( this, GetVertexYCaption, DoubleValueProperty.ValuePurpose.AssignOnCreate, true, null );
      this.vertexZ = new DoubleValueProperty( this, GetVertexZCaption, DoubleValueProperty.ValuePurpose.AssignOnCreate, true, null );
      this.associatedNodes = new AssociatedNodeCollection( this );
      // Cells start with the base class's null text as their default value.
      this.DefaultString = this.NullString;
      this.duY = Dorvetec.DataFormat.List;
      this.validObjectType = validType;
    }

    /// <summary>
    /// Convenience overload with ValidObjectType.None, so IsCompatibleWith accepts every kind; it
    /// chains to the main constructor and sets the same defaults again.
    /// </summary>
    public ObjectReferenceProperty( string name ) : this( name, Dorvetec.DorvetecEnums.ValidObjectType.None ) {
      this.DefaultString = this.NullString;
      this.duY = Dorvetec.DataFormat.List;
    }

    /// <summary>
    /// Name lookups in this column's value list are case-sensitive.
    /// </summary>
    public override bool DataFormatListSearchIsCaseSensitive {
      get { return true; }
    }

    public Dorvetec.DorvetecEnums.ValidObjectType GetValidObjectType() {
      return this.validObjectType;
    }

    /// <summary>
    /// Changes the accepted kind of object and raises the base change notification under the
    /// "ValidObjectType" name; the object type name is not resolved again here, so a definition
    /// already set stays until the next resolution.
    /// </summary>
    public void SetValidObjectType( Dorvetec.DorvetecEnums.ValidObjectType value ) {
      this.validObjectType = value;
      base.A( "ValidObjectType", (PropertyDefinitionSet)null );
    }

    /// <summary>
    /// Wired to the grid's filter item; the setter raises the base change notification under
    /// "FilterToResources" on each assignment, even when the value is unchanged.
    /// </summary>
    public bool FilterToResources {
      get {
        return this.filterToResources;
      }
      set {
        this.filterToResources = value;
        base.A( "FilterToResources", (PropertyDefinitionSet)null );
      }
    }

    /// <summary>
    /// Every row of the table gets an ObjectNameProperty cell bound to this definition and that
    /// row.
    /// </summary>
    public override PropertyInstance CreateInstance( TableRow row ) {
      return new ObjectNameProperty( this, row );
    }

    public override string GetGridObjectClassName() {
      return ResourceStrings.ZC();
    }

    /// <summary>
    /// Adds the base class's choices first, then choices drawn from HXE; the helper's last flag is
    /// true only when HXE is a FacilityModel or a TokenDefinition.
    /// </summary>
    public override void GetAutoCompleteChoices( List<AutoCompleteChoice> choices, AutoCompleteOptions options, FacilityModel model ) {
      base.GetAutoCompleteChoices( choices, options, model );
      var definition = this.HXE;
      AutoCompleteHelper.AddAutoCompleteChoices( definition, choices, options, model, definition is FacilityModel || definition is TokenDefinition );
    }

    /// <summary>
    /// The helper's lookup wins; the base class is asked only when the helper finds nothing for the
    /// name.
    /// </summary>
    public override IAutoCompleteSource GetAutoCompleteObject( string name, AutoCompleteOptions options, FacilityModel model ) {
      var definition = this.HXE;
      var found = AutoCompleteHelper.FindAutoCompleteObject( definition, name, options, model, definition is FacilityModel || definition is TokenDefinition );
      if ( found != null ) return found;
      return base.GetAutoCompleteObject( name, options, model );
    }

    /// <summary>
    /// Tells whether a reference of kind type may be used where this column's kind is required.
    /// Agent accepts Agent, Entity and Transporter; Entity accepts Entity and Transporter; each
    /// other listed kind accepts only itself; None accepts anything; any other value accepts
    /// nothing.
    /// </summary>
    public bool IsCompatibleWith( Dorvetec.DorvetecEnums.ValidObjectType type ) {
      switch ( this.GetValidObjectType() ) {
        case Dorvetec.DorvetecEnums.ValidObjectType.None:
          return true;
        case Dorvetec.DorvetecEnums.ValidObjectType.Fixed:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Fixed;
        case Dorvetec.DorvetecEnums.ValidObjectType.Link:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Link;
        case Dorvetec.DorvetecEnums.ValidObjectType.Node:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Node;
        // For example, a column declared Agent accepts a column declared Entity, but a column
        // declared Entity does not accept one declared Agent.
        case Dorvetec.DorvetecEnums.ValidObjectType.Agent:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Agent
              || type == Dorvetec.DorvetecEnums.ValidObjectType.Entity
              || type == Dorvetec.DorvetecEnums.ValidObjectType.Transporter;
        case Dorvetec.DorvetecEnums.ValidObjectType.Entity:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Entity
              || type == Dorvetec.DorvetecEnums.ValidObjectType.Transporter;
        case Dorvetec.DorvetecEnums.ValidObjectType.Transporter:
          return type == Dorvetec.DorvetecEnums.ValidObjectType.Transporter;
        default:
          return false;
      }
    }

    /// <summary>
    /// A definition qualifies when it is non-null, is valid for this column's kind, and, if a fixed
    /// definition is set, compares to it as relation gMZ under CompareInheritance; with no fixed
    /// definition any valid kind qualifies.
    /// </summary>
    internal bool IsValidReferenceTarget( FacilityModel definition ) {
      if ( definition != null && definition.IsValidObjectType( this.GetValidObjectType() ) )
        if ( this.objectDefinition == null || definition.CompareInheritance( this.objectDefinition ) == FacilityModel.FacilityRelation.gMZ )
          return true;

      return false;
    }

    /// <summary>
    /// Uses the fixed definition for every row when set; otherwise reads the type from the row's
    /// cell at the type column's dup index, returning null when there is no type column, no row, or
    /// the cell is not an ObjectTypePropertyInstance.
    /// </summary>
    public FacilityModel GetObjectDefinition( TableRow row ) {
      if ( this.objectDefinition != null ) return this.objectDefinition;
      if ( this.objectTypeProperty != null && row != null ) if ( row[ this.objectTypeProperty.dup ] is ObjectTypePropertyInstance instance ) return instance.bK();
      return null;
    }

    /// <summary>
    /// Only a per-row type can be changed; with a fixed definition this returns at once. The cell
    /// is written only when its text differs, which avoids raising a change for an identical name.
    /// </summary>
    public void SetObjectDefinitionName( TableRow row, string name ) {
      if ( this.objectDefinition != null ) return;
      if ( this.objectTypeProperty != null && row != null ) if ( row[ this.objectTypeProperty.dup ] is ObjectTypePropertyInstance instance && instance.HXJ != name ) instance.HXJ = name;
    }

    public FacilityModel ObjectDefinition {
      get { return this.objectDefinition; }
    }

    /// <summary>
    /// True only when the type comes from a per-row column, so the type of each row is not known
    /// here; GetVertexColumns and GetNodeColumns treat this case like a link definition.
    /// </summary>
    public bool HasUnresolvedDefinition() {
      if ( this.objectDefinition == null && this.objectTypeProperty != null ) return true;
      return false;
    }

    /// <summary>
    /// Returns the starting node only, or null when the starting node reference has an error or no
    /// resolved column, because null is passed as the fallback.
    /// </summary>
    public FacilityNode GetNodeLocations( TableRow row ) {
      return this.startingNode.GetNode( row, null );
    }

    /// <summary>
    /// Returns null under the same conditions as the starting node lookup.
    /// </summary>
    public FacilityNode GetEndingNodeLocation( TableRow row ) {
      return this.endingNode.GetNode( row, null );
    }

    /// <summary>
    /// Writes both ends; each end is skipped independently when its reference has an error or is
    /// unresolved.
    /// </summary>
    public void SetNodeLocations( TableRow row, FacilityNode start, FacilityNode end ) {
      this.startingNode.SetNode( row, start );
      this.endingNode.SetNode( row, end );
    }

    /// <summary>
    /// Prefers the resolved definition's name, then the type column's name, then the raw stored
    /// text, so the text shown follows renames of whatever was resolved; it is never null.
    /// </summary>
    public string ObjectTypeName {
      get {
        if ( this.objectDefinition != null ) return this.objectDefinition.Name;
        // Returning the resolved name, not the stored text, means that assigning the property to
        // itself re-resolves under the current name; Refresh and the UpdateForParent... methods
        // rely on this.
        if ( this.objectTypeProperty != null ) return this.objectTypeProperty.Name;
        return this.objectTypeName ?? string.Empty;
      }
      set {
        this.SetObjectTypeName( value, null );
      }
    }

    /// <summary>
    /// Resolves a name stored without resolution, such as one read from XML, the first time it is
    /// needed; nothing happens once a definition or type column is set or when the text is blank.
    /// </summary>
    private void EnsureObjectTypeResolved() {
      if ( this.objectTypeProperty == null
      &&   this.objectDefinition == null
      &&   string.IsNullOrWhiteSpace( this.objectTypeName ) == false )
        this.SetObjectTypeName( this.objectTypeName, null );
    }

    /// <summary>
    /// Resolves first so a freshly loaded column answers correctly; without a type column the
    /// answer is always false.
    /// </summary>
    public bool MatchesObjectTypeProperty( PropertyInstance instance ) {
      this.EnsureObjectTypeResolved();
      // Compares by reference the definition behind the cell (from Bv()) with the type column; a
      // null instance yields null and so false.
      if ( this.objectTypeProperty != null ) return ReferenceEquals( instance?.Bv(), this.objectTypeProperty );
      return false;
    }

    // Returns true if the supplied instance handles the given referenced property. Must be reliable
    // even between the supplied instance's constructor and its UserVisibleName assignment.
    public bool MatchesNodeProperty( PropertyInstance instance ) {
      return this.startingNode.IsLinkedTo( instance ) || this.endingNode.IsLinkedTo( instance );
    }

    /// <summary>
    /// Looks a name up three ways: through FindDefinition and the registry's B, then by name in the
    /// registry, then, if still missing and the previous definition has the same name, through B on
    /// that previous definition. Returns null when all three fail.
    /// </summary>
    private static FacilityModel ResolveDefinition( string name, FacilityModel model, FacilityModel previous ) {
      FacilityModel definition = null;
      // The false argument is passed unchanged to FindDefinition.
      var found = model.FindDefinition( name, false );
      if ( found != null )
        definition = model.GetDefinitionRegistry().B( found );

      if ( definition == null )
        definition = model.GetDefinitionRegistry().GetDefinitionByName( name );

      // Keeps the previous definition when only its lookup by name fails, provided the name has
      // not changed; a renamed definition does not match here.
      if ( definition == null && previous != null && previous.Name == name )
        definition = model.GetDefinitionRegistry().B( previous );

      return definition;
    }

    /// <summary>
    /// Resets all resolution state and resolves name again. Returns the result of duy.A when the
    /// resolved definition changed while auto-creating (Element state); otherwise returns null
    /// after raising the duy.A and duy.a notifications only if the definition changed.
    /// </summary>
    public object SetObjectTypeName( string name, object context ) {
      // Captured before the reset so the change test below and the previous-name fallback in
      // ResolveDefinition can compare against it.
      var previous = this.objectDefinition;
      this.objectTypeName = name;
      this.objectDefinition = null;
      this.objectTypeProperty = null;
      this.objectTypeError = null;
      // Read once; without a runtime no definition is looked up, leaving only a type column as a
      // possible result.
      var runtime = HXD.Runtime;
      // When HXD.IsPinned() is true a type column with the name wins over a definition of the same
      // name; otherwise the definition wins. Either way at most one of the two ends up set.
      if ( HXD.IsPinned() ) {
        this.objectTypeProperty = duy.A( this.objectTypeName, RuleOrigin.Cod ) as ObjectTypePropertyDefinition;
        // A definition is looked up only when no type column matched and a runtime exists.
        if ( runtime != null && this.objectTypeProperty == null )
          this.objectDefinition = ResolveDefinition( this.objectTypeName, HXD, previous );
      }
      else {
        // Definition first: a type column is looked up only when no definition was found.
        if ( runtime != null )
          this.objectDefinition = ResolveDefinition( this.objectTypeName, HXD, previous );
        if ( this.objectDefinition == null )
          this.objectTypeProperty = duy.A( this.objectTypeName, RuleOrigin.Cod ) as ObjectTypePropertyDefinition;
      }

      // The error is recomputed before any notification so listeners see the state that matches
      // the new resolution.
      this.UpdateObjectTypeError();
      // Only a change of definition object raises notifications; resolving to the same definition,
      // or from null to null, returns null silently.
      if ( !ReferenceEquals( previous, this.objectDefinition ) ) {
        // In Element state the call's result is returned to the caller, who can pass it back as a
        // change context, and the two notifications below are skipped.
        if ( GetCreationState() == BreakpointScope.Element )
          return duy.A( this, duy, previous, this.objectDefinition, context );
        duy.A( duy, this );
        duy.a( duy, this );
      }
      return null;
    }

    /// <summary>
    /// Recomputes the type error and reports it to HXD under the "Object Type" caption, through B
    /// when there is an error and through b when there is none.
    /// </summary>
    private void UpdateObjectTypeError() {
      this.objectTypeError = null;
      // Auto-create needs a type; this first message applies even when the name is blank.
      if ( this.objectDefinition == null
      &&   this.objectTypeProperty == null
      &&   GetCreationState() == BreakpointScope.Element )
        this.objectTypeError = "A definition or object type property must be provided when the reference type is set to auto-create.";
      // A non-blank name that resolved to nothing replaces the first message. Example: in Element
      // state, a blank name gives the auto-create message, while "Truck" with no such definition
      // or column gives the does-not-exist message.
      if ( this.objectDefinition == null
      &&   this.objectTypeProperty == null
      &&   string.IsNullOrWhiteSpace( this.objectTypeName ) == false )
        this.objectTypeError = "A definition or object type property of that name does not exist.";

      // Skipped when HXD is null, so a column not yet attached keeps its error text without
      // reporting it.
      if ( this.HXD != null ) {
        if ( this.objectTypeError != null )
          this.HXD.B( (IGridObject)this, "Object Type" );
        else
          this.HXD.b( (IGridObject)this, "Object Type" );
      }
    }

    /// <summary>
    /// Builds the choice list for the object type item: type columns first, sorted by name, then
    /// valid definition names, sorted, without duplicates. Example: type column "Kind" and
    /// definitions "Truck" and "Bus" give ["Kind", "Bus", "Truck"]. Returns null when no model can
    /// be found.
    /// </summary>
    public string[] GetObjectTypeNames() {
      // The model is duy.dvG when that is a FacilityModel, or otherwise the parent of the owner
      // table of a TableDefinition's engine.
      var model = this.duy.dvG as FacilityModel;
      if ( model == null )
        if ( this.duy.dvG is TableDefinition tableDefinition )
          model = tableDefinition.Engine.GetOwnerTable().Parent;
      if ( model == null ) return null;

      var names = new List<string>();
      // Adds a definition's name once when the definition is valid for this column's kind,
      // skipping the runtime's own facility model so a model cannot list itself as a type.
      void AddDefinition( FacilityModel definition ) {
        if ( definition.IsValidObjectType( this.GetValidObjectType() )
        && ( !ReferenceEquals( definition, model.Runtime.GetFacilityModel() ) ) ) {
          var name = definition.Name;
          if ( !names.Contains( name ) )
            names.Add( name );
        }
      }

      // Definitions are read only when the runtime, its model and that model's bd() are all
      // present, so AddDefinition may use model.Runtime without a null check.
      if ( model.Runtime?.Model?.bd() != null )
        foreach ( var definition in model.Runtime.Model.bd().ListOfAll<FacilityModel>( false, false ) )
          AddDefinition( definition );

      // Sorted separately because the type column names are ordered on their own and placed ahead
      // of these.
      names.Sort();

      // Distinct drops a definition name equal to a type column name, keeping the column's earlier
      // position.
      return this.duy.OfType<ObjectTypePropertyDefinition>()
        .OrderBy( property => property.Name )
        .Select( property => property.Name )
        .Concat( names )
        .Distinct()
        .ToArray();
    }

    /// <summary>
    /// Choices for the link start and end node items: names of columns in this set that can hold a
    /// node, sorted by name. Returns null when no model can be found, though the model itself is
    /// not used further.
    /// </summary>
    internal string[] GetNodeNames() {
      var model = this.duy.dvG as FacilityModel;
      if ( model == null )
        if ( this.duy.dvG is TableDefinition tableDefinition )
          model = tableDefinition.Engine.GetOwnerTable().Parent;
      if ( model == null ) return null;

      // A column qualifies when it is a ContainerElement, a SequenceDestinationDefinition, or an
      // object reference column that either has a fixed NodeObject definition or a per-row type
      // column.
      return this.duy
        .OfType<PropertyDefinition>()
        .Where( property => property is ContainerElement
                         || property is SequenceDestinationDefinition
                         || ( property is ObjectReferenceProperty reference
                           && ( ( reference.objectDefinition != null && reference.objectDefinition is NodeObject )
                             || reference.objectTypeProperty != null ) ) )
        .OrderBy( property => property.Name )
        .Select( property => property.Name )
        .ToArray();
    }

    /// <summary>
    /// Choices for the vertex items: "Table.Column" names of exact NumericPropertyDefinition
    /// columns in every other table that has a foreign key to this definition's HXb. Example: a
    /// table "Stops" keyed to it with column "X" yields "Stops.X". Returns null without a model or
    /// without HXb.
    /// </summary>
    internal string[] GetAssociatedNodeNames() {
      var model = this.duy.dvG as FacilityModel;
      if ( model == null )
        if ( this.duy.dvG is TableDefinition tableDefinition )
          model = tableDefinition.Engine.GetOwnerTable().Parent;
      if ( model == null ) return null;

      if ( this.HXb == null ) return null;
      // find all tables and their columns that have the same target table definition as ourselves

      var names = new List<string>();
      // HXb itself is skipped: only related tables can feed several values per row.
      foreach ( var table in model.GetTables() ) {
        if ( ReferenceEquals( table, this.HXb ) ) continue;

        var referencesTable = false;
        // First pass only detects whether the table has a foreign key whose parent table is HXb;
        // columns are collected in a second pass so no names are added for unrelated tables.
        table.GetScopeContext().A( new Action<ForeignKeyProperty>( key => {
          if ( ReferenceEquals( key.ParentTable, this.HXb ) ) referencesTable = true;
        } ) );
        if ( referencesTable )
          table.GetScopeContext().A( new Action<PropertyDefinition>( column => {
            // An exact type test, so subclasses of NumericPropertyDefinition are not offered.
            if ( column.GetType() == typeof( NumericPropertyDefinition ) )
              names.Add( table.Name + "." + column.Name );
          } ) );
      }
      // The "Table.Column" form matches LinkedName and the two-member path that
      // ValueProperty.SetText parses for related-table links.
      return names.ToArray();
    }

    /// <summary>
    /// The setter passes a null context and discards the value that SetDefaultValueInstantiation
    /// returns.
    /// </summary>
    public GalteZa.DefaultValueInstantiation DefaultValueInstantiation {
      get {
        return this.defaultValueInstantiation;
      }
      set {
        this.SetDefaultValueInstantiation( value, null );
      }
    }

    /// <summary>
    /// Changes the mode, raises the base change under the Zd resource caption and duy.a, recomputes
    /// the type error (the auto-create message depends on this mode), and returns duy.A's result
    /// for the change from the old to the new creation state.
    /// </summary>
    public object SetDefaultValueInstantiation( GalteZa.DefaultValueInstantiation value, object context ) {
      // Captured before the field changes because GetCreationState reads the field.
      var previousState = this.GetCreationState();
      this.defaultValueInstantiation = value;
      base.A( ResourceStrings.Zd(), (PropertyDefinitionSet)null );
      this.duy.a( this.duy, this );
      this.UpdateObjectTypeError();
      return this.duy.A( this, this.duy, previousState, GetCreationState(), context );
    }

    /// <summary>
    /// Resolves the row's symbol index: -1 when unset or in error, 0 when the linked cell is not
    /// numeric, otherwise the value truncated toward zero, so 2.7 becomes 2.
    /// </summary>
    internal int GetSymbolIndex( TableRow row ) {
      return (int)this.symbolIndex.ResolveValue( row, -1d, 0d );
    }

    /// <summary>
    /// Writes the index into the linked column of the row given by instance.BW(); nothing is
    /// written when the index is a fixed number rather than a link.
    /// </summary>
    internal void SetSymbolIndex( int index, PropertyInstance instance ) {
      this.symbolIndex.SetRowValue( index, instance.BW() );
    }

    public LocationTypeEnum GetLocationType() {
      return this.locationType;
    }

    /// <summary>
    /// Only stores the type and raises duy.A; the values of the unused triple are kept, and the
    /// enabled state of the grid items follows from the stored type.
    /// </summary>
    public void SetLocationType( LocationTypeEnum value ) {
      this.locationType = value;
      this.duy.A( this );
    }

    internal bool IsCartesian() {
      return this.locationType == LocationTypeEnum.Cartesian;
    }

    internal bool IsGeographic() {
      return this.locationType == LocationTypeEnum.Geographic;
    }

    /// <summary>
    /// The same collection instance for the whole life of this column; the grid edits it directly.
    /// </summary>
    public AssociatedNodeCollection GetAssociatedNodes() {
      return this.associatedNodes;
    }

    /// <summary>
    /// Summary text for the associated nodes button, such as "2 Node Locations" for two placements.
    /// </summary>
    private string GetNodeLocationsText() {
      return $"{associatedNodes.Count} Node Locations";
    }

    public string GetSymbolIndexText() {
      return this.symbolIndex.GetText();
    }

    public void SetSymbolIndexText( string value ) {
      this.symbolIndex.SetText( value );
    }

    /// <summary>
    /// The AutoCreatedOffset text properties expose the raw text of each offset; assigning parses a
    /// number or links a column by name and may report an error.
    /// </summary>
    public string AutoCreatedOffsetX {
      get { return this.offsetX.GetText(); }
      set { this.offsetX.SetText( value ); }
    }

    public string AutoCreatedOffsetY {
      get { return this.offsetY.GetText(); }
      set { this.offsetY.SetText( value ); }
    }

    public string AutoCreatedOffsetZ {
      get { return this.offsetZ.GetText(); }
      set { this.offsetZ.SetText( value ); }
    }

    public string GetLatitudeText() {
      return this.latitude.GetText();
    }

    public void SetLatitudeText( string value ) {
      this.latitude.SetText( value );
    }

    public string GetLongitudeText() {
      return this.longitude.GetText();
    }

    public void SetLongitudeText( string value ) {
      this.longitude.SetText( value );
    }

    public string GetElevationText() {
      return this.elevation.GetText();
    }

    public void SetElevationText( string value ) {
      this.elevation.SetText( value );
    }

    public string GetYawText() {
      return this.yaw.GetText();
    }

    public void SetYawText( string value ) {
      this.yaw.SetText( value );
    }

    public string GetLengthText() {
      return this.length.GetText();
    }

    public void SetLengthText( string value ) {
      this.length.SetText( value );
    }

    public string GetWidthText() {
      return this.width.GetText();
    }

    public void SetWidthText( string value ) {
      this.width.SetText( value );
    }

    public string GetHeightText() {
      return this.height.GetText();
    }

    public void SetHeightText( string value ) {
      this.height.SetText( value );
    }

    /// <summary>
    /// Node names read back the resolved column's current name when there is one, otherwise the
    /// text as entered.
    /// </summary>
    public string GetStartingNodeName() {
      return this.startingNode.GetNodeName();
    }

    public void SetStartingNodeName( string value ) {
      this.startingNode.SetNodeName( value );
    }

    public string GetEndingNodeName() {
      return this.endingNode.GetNodeName();
    }

    public void SetEndingNodeName( string value ) {
      this.endingNode.SetNodeName( value );
    }

    /// <summary>
    /// The vertex text accessors expose the raw text, which may be a related-table name such as
    /// "Stops.X".
    /// </summary>
    public string GetVertexXText() {
      return this.vertexX.GetText();
    }

    public void SetVertexXText( string value ) {
      this.vertexX.SetText( value );
    }

    public string GetVertexYText() {
      return this.vertexY.GetText();
    }

    public void SetVertexYText( string value ) {
      this.vertexY.SetText( value );
    }

    public string GetVertexZText() {
      return this.vertexZ.GetText();
    }

    public void SetVertexZText( string value ) {
      this.vertexZ.SetText( value );
    }

    /// <summary>
    /// Read-only placement summary shown on the grid. Link-only placement shows just the size, such
    /// as "(4 x 2 x 3)"; otherwise it shows location, size and yaw, such as "(1, 2, 0), (4 x 2 x
    /// 3), 90°". Blank values show as "0", or as "□" when the owner's ba() is true.
    /// </summary>
    private string GetInitialPlacementText() {
      // A per-row type enables both placement kinds, so the size-only form appears only for a
      // fixed link definition.
      if ( IsLinkPlacementEnabled() && !IsPlacementEnabled() )
        return $"({this.length} x {this.width} x {this.height})";
      var location = IsCartesian()
          ? $"{this.offsetX}, {this.offsetY}, {this.offsetZ}"
          : $"{this.latitude}, {this.longitude}, {this.elevation}";
      return $"({location}), ({this.length} x {this.width} x {this.height}), {this.yaw}" + DegreeSymbol;
    }

    /// <summary>
    /// Null when the index is linked to a column or blank; a fixed value is truncated toward zero.
    /// </summary>
    public int? GetSymbolIndexValue() {
      if ( this.symbolIndex.CurrentValue.HasValue )
        return (int)this.symbolIndex.CurrentValue.Value;
      return null;
    }

    /// <summary>
    /// Requires a value; a null argument throws from .Value before anything is stored. The stored
    /// number replaces any column link.
    /// </summary>
    public void SetSymbolIndexValue( int? value ) {
      this.symbolIndex.SetValue( value.Value );
      base.A( ResourceStrings.ZJ(), (PropertyDefinitionSet)null );
      this.duy.a( duy, this );
    }

    /// <summary>
    /// Returns a vector only under Cartesian placement with all three offsets fixed numbers; a
    /// linked or blank axis gives null, which also selects the long XML form in WriteXmlAttributes.
    /// </summary>
    public DoubleVector3? GetInitialObjectOffset() {
      if ( this.IsCartesian() == false ) return null;
      if ( !this.offsetX.CurrentValue.HasValue ) return null;
      if ( !this.offsetY.CurrentValue.HasValue ) return null;
      if ( !this.offsetZ.CurrentValue.HasValue ) return null;
      return new DoubleVector3( this.offsetX.CurrentValue.Value,
                                this.offsetY.CurrentValue.Value,
                                this.offsetZ.CurrentValue.Value );
    }

    /// <summary>
    /// Requires a value. Under Cartesian the components bGL, bGl and bGM go to X, Y and Z; under
    /// geographic placement the vector is converted to latitude and longitude and its bGl component
    /// becomes the elevation.
    /// </summary>
    public void SetInitialObjectOffset( DoubleVector3? value ) {
      if ( this.IsCartesian() ) {
        this.offsetX.SetValue( value.Value.bGL );
        this.offsetY.SetValue( value.Value.bGl );
        this.offsetZ.SetValue( value.Value.bGM );
      }
      else {
        // Without run settings there is no coordinate system, so nothing is stored and no change
        // is raised.
        var runSetup = this.GetRunSetup( null );
        if ( runSetup == null ) return;
        // The conversion goes through the coordinate system's A method on value.b(), the same
        // projection used by ApplyLocation.
        var point = runSetup.GetCoordinateSystem().A( value.Value.b() );
        this.latitude.SetValue( point.Latitude );
        this.longitude.SetValue( point.Longitude );
        this.elevation.SetValue( value.Value.bGl );
      }
      // Raised under the placement caption (ZG) because the summary text changes with the offset.
      base.A( ResourceStrings.ZG(), (PropertyDefinitionSet)null );
      this.duy.a( duy, this );
    }

    /// <summary>
    /// Null when yaw is linked to a column or blank.
    /// </summary>
    public double? GetInitialYaw() {
      return this.yaw.CurrentValue;
    }

    /// <summary>
    /// Explicitly rejects null, unlike the other setters that fail on .Value; the fixed value
    /// replaces any link.
    /// </summary>
    public void SetInitialYaw( double? value ) {
      if ( value == null ) throw new ArgumentNullException( "value" );
      this.yaw.SetValue( value.Value );
      base.A( ResourceStrings.ZG(), (PropertyDefinitionSet)null );
      this.duy.a( duy, this );
    }

    /// <summary>
    /// Returns a size only when all three dimensions are fixed numbers.
    /// </summary>
    public ObjectSize? GetInitialSize() {
      if ( !this.length.CurrentValue.HasValue ) return null;
      if ( !this.width.CurrentValue.HasValue ) return null;
      if ( !this.height.CurrentValue.HasValue ) return null;
      return new ObjectSize( this.length.CurrentValue.Value,
                     this.width.CurrentValue.Value,
                     this.height.CurrentValue.Value );
    }

    /// <summary>
    /// Requires a value; all three dimensions become fixed numbers and any links are dropped.
    /// </summary>
    public void SetInitialSize( ObjectSize? value ) {
      this.length.SetValue( value.Value.Length );
      this.width.SetValue( value.Value.Width );
      this.height.SetValue( value.Value.Height );
      base.A( ResourceStrings.ZH(), (PropertyDefinitionSet)null );
      this.duy.a( duy, this );
    }

    /// <summary>
    /// Resolves the row's placement. Cartesian: each axis uses its own value or link, or the
    /// matching fallback component when unset or in error. Geographic: missing values become 0, not
    /// the fallback, and latitude and longitude are projected to world X and Z with elevation as Y.
    /// </summary>
    public DoubleVector3 ResolveOffset( TableRow row, DoubleVector3 fallback ) {
      if ( this.IsCartesian() )
        return new DoubleVector3( this.offsetX.ResolveValue( row, fallback.bGL, 0d ),
                                  this.offsetY.ResolveValue( row, fallback.bGl, 0d ),
                                  this.offsetZ.ResolveValue( row, fallback.bGM, 0d ) );

      var runSetup = this.GetRunSetup( null );
      // The second argument 0 replaces the caller's fallback for geographic placement.
      var lat = this.latitude.ResolveValue( row, 0d, 0d );
      var lon = this.longitude.ResolveValue( row, 0d, 0d );
      var elev = this.elevation.ResolveValue( row, 0d, 0d );
      // Needs run settings; the geographic branch calls the coordinate system without a null check
      // on runSetup.
      var position = runSetup.GetCoordinateSystem().GeographicToWorld( new AldaLix.GeographicPoint( lat, lon ) );
      return new DoubleVector3( position.x, elev, position.z );
    }

    /// <summary>
    /// The fallback is used when yaw is unset or in error; a linked cell that is not numeric gives
    /// 0.
    /// </summary>
    public double ResolveYaw( TableRow row, double fallback ) {
      return this.yaw.ResolveValue( row, fallback, 0d );
    }

    /// <summary>
    /// Each dimension falls back to the matching dimension of fallback independently.
    /// </summary>
    public ObjectSize ResolveSize( TableRow row, ObjectSize fallback ) {
      return new ObjectSize( this.length.ResolveValue( row, fallback.Length, 0d ),
                     this.width.ResolveValue( row, fallback.Width, 0d ),
                     this.height.ResolveValue( row, fallback.Height, 0d ) );
    }

    /// <summary>
    /// Copies an existing object's location back into the linked columns of the instance's row, the
    /// reverse of ResolveOffset; fixed values are left alone because SetRowValue ignores unlinked
    /// settings.
    /// </summary>
    internal void ApplyLocation( AttachedObjectType attached, ObjectNameProperty instance ) {
      if ( this.IsCartesian() ) {
        this.offsetX.SetRowValue( attached.Location.X, instance.BW() );
        this.offsetY.SetRowValue( attached.Location.Y, instance.BW() );
        this.offsetZ.SetRowValue( attached.Location.Z, instance.BW() );
      }
      else {
        // The attached object can supply run settings when this column has none.
        var runSetup = this.GetRunSetup( attached );
        if ( runSetup == null ) return;
        // Geographic placement stores the object's GRb position as latitude and longitude and its
        // Location.Y as elevation.
        var point = runSetup.GetCoordinateSystem().A( attached.GRb.ToVector3() );
        this.latitude.SetRowValue( point.Latitude, instance.BW() );
        this.longitude.SetRowValue( point.Longitude, instance.BW() );
        this.elevation.SetRowValue( attached.Location.Y, instance.BW() );
      }
    }

    /// <summary>
    /// Each associated node placement writes the node's location only when it lists that node; see
    /// ApplyNodeLocation.
    /// </summary>
    internal void ApplyNodeLocations( FacilityNode node, ObjectNameProperty instance ) {
      foreach ( var item in this.GetAssociatedNodes() )
        ( (AssociatedNodeAutoCreateDefinition)item ).ApplyNodeLocation( node, instance, this.GetRunSetup( null ) );
    }

    /// <summary>
    /// Only a yaw linked to a column of the row is written.
    /// </summary>
    internal void ApplyYaw( AttachedObjectType attached, ObjectNameProperty instance ) {
      this.yaw.SetRowValue( attached.Yaw, instance.BW() );
    }

    /// <summary>
    /// Copies the object's size into linked columns. For a NetworkLink whose LengthIsFixed text
    /// equals "False" and whose length text parses as a number, that parsed length replaces
    /// Size.Length, for example "12.5" gives 12.5.
    /// </summary>
    internal void ApplySize( AttachedObjectType attached, ObjectNameProperty instance ) {
      var objectLength = attached.Size.Length;
      // double.TryParse here uses the current culture, unlike the invariant parsing of the value
      // properties.
      if ( attached is NetworkLink link
      && NameComparer.A( link.LengthIsFixedProperty().HXJ, "False" )
      && double.TryParse( link.LengthProperty().HXJ, out var linkLength ) )
        objectLength = linkLength;

      // Width and height always come from the object's size.
      this.length.SetRowValue( objectLength, instance.BW() );
      this.width.SetRowValue( attached.Size.Width, instance.BW() );
      this.height.SetRowValue( attached.Size.Height, instance.BW() );
    }

    /// <summary>
    /// Copies a link's interior points into the vertex columns, one related row per point. Under
    /// geographic placement each point becomes (latitude, Y, longitude), matching the vertex X, Y
    /// and Z columns that the grid labels for geographic use.
    /// </summary>
    internal void ApplyNodeCoordinates( NetworkLink link, ObjectNameProperty instance ) {
      IEnumerable<Location2> points = link.InteriorPoints;
      // Without run settings the points are written unconverted even under geographic placement.
      if ( IsGeographic() && points != null ) {
        var runSetup = this.GetRunSetup( link );
        if ( runSetup != null ) {
          var projection = runSetup.GetCoordinateSystem();
          // The projection is deferred; the Select runs once for each of the three column writes
          // below.
          points = points.Select( point => {
            var geographic = projection.A( point.ToVector3() );
            return new Location2( geographic.Latitude, point.bie, geographic.Longitude );
          } );
        }
      }
      // Null points write an empty sequence, which changes no related row because the rows are
      // zipped with the values.
      this.vertexX.SetRowValues( points?.Select( point => point.biE ) ?? Enumerable.Empty<double>(), instance.BW() );
      this.vertexY.SetRowValues( points?.Select( point => point.bie ) ?? Enumerable.Empty<double>(), instance.BW() );
      this.vertexZ.SetRowValues( points?.Select( point => point.biF ) ?? Enumerable.Empty<double>(), instance.BW() );
    }

    /// <summary>
    /// Merges two locations axis by axis: a fixed value takes second's component, a linked axis
    /// takes first's component when mode is the default value and second's otherwise, and an unset
    /// axis takes first's. Example: x fixed, y linked, z blank and mode not default give (second.x,
    /// second.y, first.z).
    /// </summary>
    private static Location2 CombineCoordinates( DoubleValueProperty x, DoubleValueProperty y, DoubleValueProperty z, Location2 first, Location2 second, ValueMode mode ) {
      var linked = new Dictionary<string, double>();

      // The dictionary is keyed by link name, so when two axes link the same column both take the
      // value stored by the later axis.
      if ( x.CurrentValue == null && x.LinkedName != null )
        linked[ x.LinkedName ] = ( mode == default( ValueMode ) ? first : second ).biE;
      if ( y.CurrentValue == null && y.LinkedName != null )
        linked[ y.LinkedName ] = ( mode == default( ValueMode ) ? first : second ).bie;
      if ( z.CurrentValue == null && z.LinkedName != null )
        linked[ z.LinkedName ] = ( mode == default( ValueMode ) ? first : second ).biF;

      // Conditional order mirrors the rule: a fixed value is checked first, then a link, then the
      // unset case.
      return new Location2( x.CurrentValue == null
                              ? (x.LinkedName != null
                                 ? linked[ x.LinkedName ]
                                 : first.biE)
                              : second.biE,
                            y.CurrentValue == null
                              ? (y.LinkedName != null
                                 ? linked[ y.LinkedName ]
                                 : first.bie)
                              : second.bie,
                            z.CurrentValue == null
                              ? (z.LinkedName != null
                                 ? linked[ z.LinkedName ]
                                 : first.biF)
                              : second.biF );
    }

    /// <summary>
    /// Applies the merge rule to the object offset.
    /// </summary>
    internal Location2 CombineOffset( Location2 first, Location2 second, ValueMode mode ) {
      return CombineCoordinates( this.offsetX, this.offsetY, this.offsetZ, first, second, mode );
    }

    /// <summary>
    /// A fixed yaw takes second; a linked or blank yaw keeps first.
    /// </summary>
    internal double CombineYaw( double first, double second ) {
      if ( this.yaw.CurrentValue == null ) return first;
      return second;
    }

    /// <summary>
    /// Sizes reuse the coordinate merge by packing length, width and height into a Location2 and
    /// unpacking them in the same order, with mode Cmy.
    /// </summary>
    internal ObjectSize CombineSize( ObjectSize first, ObjectSize second ) {
      var firstLocation = new Location2( first.Length, first.Width, first.Height );
      var secondLocation = new Location2( second.Length, second.Width, second.Height );
      var combined = ObjectReferenceProperty.CombineCoordinates( this.length, this.width, this.height, firstLocation, secondLocation, ValueMode.Cmy );
      return new ObjectSize( combined.biE, combined.bie, combined.biF );
    }

    /// <summary>
    /// Uses the shared vertex settings for every vertex with mode Cmy; the merge does not vary by
    /// index.
    /// </summary>
    internal Location2 CombineVertex( int index, Location2 first, Location2 second ) {
      return CombineCoordinates( this.vertexX, this.vertexY, this.vertexZ, first, second, ValueMode.Cmy );
    }

    /// <summary>
    /// True when the resolved vertex count equals the array length; a null array counts as zero
    /// vertices.
    /// </summary>
    internal bool HasVertexCount( ObjectNameProperty instance, Location2[] vertices ) {
      return this.GetVertexCount( instance ) == ( vertices?.Length ?? 0 );
    }

    /// <summary>
    /// The first placement that lists the node by name decides the merge; when none lists it, first
    /// is returned unchanged.
    /// </summary>
    internal Location2 CombineAssociatedNodeLocation( ObjectNameProperty instance, ExternalNode node, Location2 first, Location2 second, ValueMode mode ) {
      foreach ( var item in this.GetAssociatedNodes() ) {
        var location = ( (AssociatedNodeAutoCreateDefinition)item ).CombineNodeLocation( instance, node, first, second, mode );
        if ( location != null )
          return location.Value;
      }
      return first;
    }

    /// <summary>
    /// Run settings come from HXb's parent runtime when available, otherwise from the attached
    /// object's HXP runtime; returns null when neither yields settings.
    /// </summary>
    private DateParser GetRunSetup( AttachedObjectType attached ) {
      var runSetup = this.HXb?.Parent?.Runtime?.GetSettings();
      if ( runSetup == null ) {
        if ( attached == null ) return null;
        // Each step may stop the search, so a missing parent or runtime returns null rather than
        // throwing.
        var parent = attached.HXP; if ( parent == null ) return null;
        var runtime = parent.Runtime; if ( runtime == null ) return null;
        runSetup = runtime.GetSettings();
      }
      return runSetup;
    }

    /// <summary>
    /// The vertex count is the longest of the three resolved arrays.
    /// </summary>
    private int GetVertexCount( ObjectNameProperty instance ) { return this.GetVertexValues( instance, out var xs, out var ys, out var zs ); }

    /// <summary>
    /// Builds one vertex per index up to the longest array, filling missing entries with 0.
    /// Example: xs [1,2,3], ys [5], zs [] give (1,5,0), (2,0,0), (3,0,0).
    /// </summary>
    internal Location2[] GetVertices( ObjectNameProperty instance, NetworkLink link ) {
      var vertices = new Location2[ this.GetVertexValues( instance, out var xs, out var ys, out var zs ) ];
      for ( var index = 0; index < vertices.Length; index++ ) {
        // Padding with 0 differs from GetValueAt, which repeats a single or last value.
        var x = index < xs.Length ? xs[ index ] : 0;
        var y = index < ys.Length ? ys[ index ] : 0;
        var z = index < zs.Length ? zs[ index ] : 0;
        var vertex = new Location2( x, y, z );
        // Under geographic placement the first and third slots hold latitude and longitude and are
        // projected to world X and Z while Y is kept; without run settings the vertex stays
        // unconverted.
        if ( IsGeographic() ) {
          var runSetup = this.GetRunSetup( link );
          if ( runSetup != null ) {
            var position = runSetup.GetCoordinateSystem().GeographicToWorld( new AldaLix.GeographicPoint( vertex.biE, vertex.biF ) );
            vertex = new Location2( position.x, vertex.bie, position.z );
          }
        }
        vertices[ index ] = vertex;
      }
      return vertices;
    }

    /// <summary>
    /// Resolves the three vertex columns from the instance's row and returns the longest length;
    /// arrays are empty when a value is in error or unlinked.
    /// </summary>
    private int GetVertexValues( ObjectNameProperty instance, out double[] xs, out double[] ys, out double[] zs ) {
      xs = this.vertexX.ResolveValues( instance.BW() );
      ys = this.vertexY.ResolveValues( instance.BW() );
      zs = this.vertexZ.ResolveValues( instance.BW() );
      return Math.Max( xs.Length,
                       Math.Max( ys.Length,
                                 zs.Length ) );
    }

    /// <summary>
    /// Collects the node locations of every placement. With exactly one placement its results are
    /// returned as they are, duplicates included; with several, results are concatenated and only
    /// the first location per node name is kept.
    /// </summary>
    internal AssociatedNodeLocationResult[] GetAssociatedNodeLocations( ObjectNameProperty instance ) {
      // Empty collection gives an empty array rather than null.
      if ( GetAssociatedNodes().Count == 0 ) return Array.Empty<AssociatedNodeLocationResult>();
      if ( GetAssociatedNodes().Count == 1 ) return ( (AssociatedNodeAutoCreateDefinition)GetAssociatedNodes()[ 0 ] ).GetNodeLocations( instance, this.GetRunSetup( null ) );
      var results = new List<AssociatedNodeLocationResult[]>( GetAssociatedNodes().Count );
      foreach ( var item in GetAssociatedNodes() ) {
        var locations = ( (AssociatedNodeAutoCreateDefinition)item ).GetNodeLocations( instance, this.GetRunSetup( null ) );
        results.Add( locations );
      }
      // Example: placement A lists N1 and N2 and placement B lists N2; the result holds N1 and N2
      // from A, and B's N2 is dropped.
      return results.SelectMany( locations => locations ).GroupBy( location => location.GetNodeName() ).Select( group => group.First() ).ToArray();
    }

    /// <summary>
    /// Returns the vertex columns that live in table, for auto-created links only; any column
    /// elsewhere, or any case outside Element state with a link or per-row type, gives null in that
    /// slot.
    /// </summary>
    public ( NumericPropertyDefinition, NumericPropertyDefinition, NumericPropertyDefinition ) GetVertexColumns( Table2 table ) {
      NumericPropertyDefinition x = null, y = null, z = null;
      if ( this.GetCreationState() == BreakpointScope.Element ) {
        if ( this.objectDefinition is LinkElement
        ||   this.HasUnresolvedDefinition() ) {
          // Each axis is checked on its own, so a table may match some axes and not others.
          if ( ReferenceEquals( this.vertexX.LinkedObject?.HXb, table ) )
            x = this.vertexX.LinkedObject;
          if ( ReferenceEquals( this.vertexY.LinkedObject?.HXb, table ) )
            y = this.vertexY.LinkedObject;
          if ( ReferenceEquals( this.vertexZ.LinkedObject?.HXb, table ) )
            z = this.vertexZ.LinkedObject;
        }
      }
      return ( x, y, z );
    }

    /// <summary>
    /// Alias of GetVertexColumns.
    /// </summary>
    public ( NumericPropertyDefinition, NumericPropertyDefinition, NumericPropertyDefinition ) b( Table2 table ) => GetVertexColumns( table );

    /// <summary>
    /// Same filter as GetVertexColumns, applied to the columns behind the start and end node
    /// references.
    /// </summary>
    public ( PropertyDefinition, PropertyDefinition ) GetNodeColumns( Table2 table ) {
      PropertyDefinition start = null, end = null;
      if ( this.GetCreationState() == BreakpointScope.Element ) {
        if ( this.objectDefinition is LinkElement
        ||   this.HasUnresolvedDefinition() ) {
          if ( ReferenceEquals( this.startingNode.GetNodeObject()?.HXb, table ) )
            start = this.startingNode.GetNodeObject();
          if ( ReferenceEquals( this.endingNode.GetNodeObject()?.HXb, table ) )
            end = this.endingNode.GetNodeObject();
        }
      }
      return ( start, end );
    }

    /// <summary>
    /// Alias of GetNodeColumns.
    /// </summary>
    public ( PropertyDefinition, PropertyDefinition ) C( Table2 table ) => GetNodeColumns( table );

    /// <summary>
    /// Builds the property grid: the base items, a category with filter, object type,
    /// instantiation, symbol index and location type items, a read-only placement item with its
    /// value children and node placements, a link subcategory for end nodes and, when ba() is true,
    /// a vertex subcategory.
    /// </summary>
    public override GridItemList GetGridPropertyItemList( GridItemList items, PropertyGridContext context ) {
      base.GetGridPropertyItemList( items, context );

      // Only the first category is used for the items below.
      var category = items.AddCategory( ResourceStrings.df() );
      items.AddCategory( ResourceStrings.cP() );

      // Default false and a list editor for the boolean filter setting.
      items.Add( new PropertyGridItem( ResourceStrings.Ze(),
                                       category,
                                       this.FilterToResources,
                                       false,
                                       Dorvetec.PropertyGridFeel.list,
                                       ResourceStrings.ZE(),
                                       new GridPropertyBase<bool>( () => this.FilterToResources,
                                                                   value => this.FilterToResources = value,
                                                                   (PropertyValidator<bool>)null,
                                                                   (Func<string[]>)null,
                                                                   (Func<string>)null,
                                                                   (Func<bool>)null,
                                                                   (Func<bool>)null,
                                                                   (Func<IObjectCollection>)null,
                                                                   (Func<System.Drawing.Color>)null ) ) );

      // Offers GetObjectTypeNames as choices and shows objectTypeError as the item's error; the
      // restorable setter routes through SetObjectTypeName so a change context returned by it can
      // be replayed.
      items.Add( new PropertyGridItem( ResourceStrings.ZI(),
                                       category,
                                       this.ObjectTypeName,
                                       string.Empty,
                                       Dorvetec.PropertyGridFeel.list,
                                       ResourceStrings.Zh(),
                                       new RestorableGridProperty<string>( () => this.ObjectTypeName,
                                                       value => this.ObjectTypeName = value,
                                                       null,
                                                       () => this.GetObjectTypeNames(),
                                                       () => this.objectTypeError,
                                                       null,
                                                       null,
                                                       null,
                                                       null,
                                                       ( value, changeContext ) => this.SetObjectTypeName( (string)value, changeContext ) ) ) );

      // The description text depends on ba(), as does the choice list below.
      var instantiationDescription = ResourceStrings.ZD();
      if ( this.ba() )
        instantiationDescription = ResourceStrings.Zc();
      // The mode is shown and edited as its enum name, with None as the default.
      items.Add( new PropertyGridItem( ResourceStrings.Zd(),
                                       category,
                                       this.DefaultValueInstantiation.ToString(),
                                       GalteZa.DefaultValueInstantiation.None.ToString(),
                                       Dorvetec.PropertyGridFeel.list,
                                       instantiationDescription,
                                       new RestorableGridProperty<string>( () => this.DefaultValueInstantiation.ToString(),
                                                       value => {
                                                         // Unparsable text is ignored and the previous mode
                                                         // stays.
                                                         if ( Enum.TryParse( value, out GalteZa.DefaultValueInstantiation parsed ) )
                                                           this.DefaultValueInstantiation = parsed;
                                                       },
                                                       null,
                                                       () => this.ba()
                                                           ? new[] { GalteZa.DefaultValueInstantiation.None.ToString(),
                                                                     GalteZa.DefaultValueInstantiation.AutoCreateInstance.ToString() }
                                                           : new[] { GalteZa.DefaultValueInstantiation.None.ToString(),
                                                                     GalteZa.DefaultValueInstantiation.FirstInstance.ToString(),
                                                                     GalteZa.DefaultValueInstantiation.AutoCreateInstance.ToString(),
                                                                     GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance.ToString() },
                                                       null,
                                                       null,
                                                       null,
                                                       null,
                                                       null,
                                                       ( value, changeContext ) => Enum.TryParse( value.ToString(), out GalteZa.DefaultValueInstantiation parsed )
                                                                                   ? this.SetDefaultValueInstantiation( parsed, changeContext )
                                                                                   : null ) ) );

      // Disabled unless IsSymbolIndexEnabled holds; shows the value's parse error when there is
      // one.
      items.Add( new PropertyGridItem( ResourceStrings.ZJ(),
                                       category,
                                       this.symbolIndex.GetText(),
                                       this.symbolIndex.GetText(),
                                       Dorvetec.PropertyGridFeel.none,
                                       ResourceStrings.Zi(),
                                       new GridPropertyBase<string>( () => this.symbolIndex.GetText(),
                                                                     value => this.symbolIndex.SetText( value ),
                                                                     (PropertyValidator<string>)null,
                                                                     (Func<string[]>)null,
                                                                     () => this.symbolIndex.ValueError,
                                                                     () => this.IsSymbolIndexEnabled(),
                                                                     (Func<bool>)null,
                                                                     (Func<IObjectCollection>)null,
                                                                     (Func<System.Drawing.Color>)null ) ) );

      // Disabled unless IsLocationTypeEnabled holds; Cartesian is the default.
      items.Add( new PropertyGridItem( ResourceStrings.Uq(),
                                       category,
                                       this.locationType,
                                       LocationTypeEnum.Cartesian,
                                       Dorvetec.PropertyGridFeel.list,
                                       ResourceStrings.UR(),
                                       new GridPropertyBase<LocationTypeEnum>( () => this.GetLocationType(),
                                                                               value => this.SetLocationType( value ),
                                                                               (PropertyValidator<LocationTypeEnum>)null,
                                                                               (Func<string[]>)null,
                                                                               (Func<string>)null,
                                                                               () => this.IsLocationTypeEnabled(),
                                                                               (Func<bool>)null,
                                                                               (Func<IObjectCollection>)null,
                                                                               (Func<System.Drawing.Color>)null ) ) );

      // The placement description depends on ba().
      var placementDescription = ResourceStrings.Zf();
      if ( this.ba() )
        placementDescription = ResourceStrings.ZF();

      // Summary item whose children are the placement values; it has no setter and is enabled when
      // either kind of placement is enabled.
      var placement = new PropertyGridItem( ResourceStrings.ZG(),
                                            category,
                                            this.GetInitialPlacementText(),
                                            this.GetInitialPlacementText(),
                                            Dorvetec.PropertyGridFeel.none,
                                            placementDescription,
                                            new GridPropertyBase<string>( () => this.GetInitialPlacementText(),
                                                                          (Action<string>)null,
                                                                          (PropertyValidator<string>)null,
                                                                          (Func<string[]>)null,
                                                                          (Func<string>)null,
                                                                          () => this.IsPlacementEnabled() || this.IsLinkPlacementEnabled(),
                                                                          (Func<bool>)null,
                                                                          (Func<IObjectCollection>)null,
                                                                          (Func<System.Drawing.Color>)null ) );
      // Read-only because the summary is edited only through its children.
      placement.SetReadOnly( true );
      items.Add( placement );

      // Offset rows are enabled only for Cartesian placement and latitude, longitude and elevation
      // rows only for geographic placement, so one triple is editable at a time.
      items.Add( CreateValueItem( ResourceStrings.US(), placement, this.offsetX, this.offsetX.GetText(), ResourceStrings.Us(),
                                  () => this.IsCartesian() && this.IsPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.UT(), placement, this.offsetY, this.offsetY.GetText(), ResourceStrings.Ut(),
                                  () => this.IsCartesian() && this.IsPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.UU(), placement, this.offsetZ, this.offsetZ.GetText(), ResourceStrings.Uu(),
                                  () => this.IsCartesian() && this.IsPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.Un(), placement, this.latitude, this.latitude.GetText(), ResourceStrings.UO(),
                                  () => this.IsGeographic() && this.IsPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.Uo(), placement, this.longitude, this.longitude.GetText(), ResourceStrings.UP(),
                                  () => this.IsGeographic() && this.IsPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.Um(), placement, this.elevation, this.elevation.GetText(), ResourceStrings.UN(),
                                  () => this.IsGeographic() && this.IsPlacementEnabled() ) );
      // Size rows have an empty default and stay enabled for both object and link placement.
      items.Add( CreateValueItem( ResourceStrings.ajd(), placement, this.length, string.Empty, ResourceStrings.ajD(),
                                  () => this.IsPlacementEnabled() || this.IsLinkPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.aje(), placement, this.width, string.Empty, ResourceStrings.ajE(),
                                  () => this.IsPlacementEnabled() || this.IsLinkPlacementEnabled() ) );
      items.Add( CreateValueItem( ResourceStrings.ajc(), placement, this.height, string.Empty, ResourceStrings.ajC(),
                                  () => this.IsPlacementEnabled() || this.IsLinkPlacementEnabled() ) );
      // Yaw applies only to non-link placement.
      items.Add( CreateValueItem( ResourceStrings.zN(), placement, this.yaw, this.yaw.GetText(), ResourceStrings.zn(),
                                  () => this.IsPlacementEnabled() ) );

      // Button-edit item that opens the associatedNodes collection; enabled by
      // IsAssociatedNodesEnabled.
      items.Add( new PropertyGridItem( ResourceStrings.bD(),
                                       placement,
                                       this.GetNodeLocationsText(),
                                       this.GetNodeLocationsText(),
                                       Dorvetec.PropertyGridFeel.buttonedit,
                                       ResourceStrings.bd(),
                                       new GridPropertyBase<string>( () => this.GetNodeLocationsText(),
                                                                     GridPropertyBase<string>.DefaultSetter,
                                                                     (PropertyValidator<string>)null,
                                                                     (Func<string[]>)null,
                                                                     (Func<string>)null,
                                                                     () => this.IsAssociatedNodesEnabled(),
                                                                     (Func<bool>)null,
                                                                     () => this.associatedNodes,
                                                                     (Func<System.Drawing.Color>)null ) ) );

      // A subcategory path formed from the parent category's HtD text, a slash and the Di resource
      // caption.
      var linkCategory = items.AddCategory( category.HtD + "/" + ResourceStrings.Di() );
      items.Add( new PropertyGridItem( ResourceStrings.bi(),
                                       linkCategory,
                                       this.startingNode.GetNodeName(),
                                       this.startingNode.GetNodeName(),
                                       Dorvetec.PropertyGridFeel.editlist,
                                       ResourceStrings.bJ(),
                                       CreateNodeGridProperty( this.startingNode ) ) );

      items.Add( new PropertyGridItem( ResourceStrings.bh(),
                                       linkCategory,
                                       this.endingNode.GetNodeName(),
                                       this.endingNode.GetNodeName(),
                                       Dorvetec.PropertyGridFeel.editlist,
                                       ResourceStrings.bI(),
                                       CreateNodeGridProperty( this.endingNode ) ) );

      // Vertex rows appear only when ba() is true; six rows bind three values, each enabled only
      // when link placement is on and the location type matches.
      if ( this.ba() ) {
        var vertexCategory = items.AddCategory( category.HtD + "/" + ResourceStrings.DJ() );

        items.Add( CreateVertexItem( ResourceStrings.bm(), vertexCategory, this.vertexX, ResourceStrings.bN(), LocationTypeEnum.Cartesian ) );
        items.Add( CreateVertexItem( ResourceStrings.bn(), vertexCategory, this.vertexY, ResourceStrings.bO(), LocationTypeEnum.Cartesian ) );
        items.Add( CreateVertexItem( ResourceStrings.bo(), vertexCategory, this.vertexZ, ResourceStrings.bP(), LocationTypeEnum.Cartesian ) );
        // The geographic rows bind vertexX, vertexZ and vertexY, the same slots
        // ApplyNodeCoordinates and GetVertices use for latitude, longitude and elevation.
        items.Add( CreateVertexItem( ResourceStrings.bk(), vertexCategory, this.vertexX, ResourceStrings.bL(), LocationTypeEnum.Geographic ) );
        items.Add( CreateVertexItem( ResourceStrings.bl(), vertexCategory, this.vertexZ, ResourceStrings.bM(), LocationTypeEnum.Geographic ) );
        items.Add( CreateVertexItem( ResourceStrings.bj(), vertexCategory, this.vertexY, ResourceStrings.bK(), LocationTypeEnum.Geographic ) );
      }
      return items;
    }

    /// <summary>
    /// Plain text row for one value: shows its parse error, writes through SetText and uses the
    /// given enabled test.
    /// </summary>
    private static PropertyGridItem CreateValueItem( string caption, PropertyGridItem parent, DoubleValueProperty value, string defaultValue, string description, Func<bool> enabled ) {
      return new PropertyGridItem( caption,
                                   parent,
                                   value.GetText(),
                                   defaultValue,
                                   Dorvetec.PropertyGridFeel.none,
                                   description,
                                   new GridPropertyBase<string>( () => value.GetText(),
                                                                 text => value.SetText( text ),
                                                                 (PropertyValidator<string>)null,
                                                                 (Func<string[]>)null,
                                                                 () => value.ValueError,
                                                                 enabled,
                                                                 (Func<bool>)null,
                                                                 (Func<IObjectCollection>)null,
                                                                 (Func<System.Drawing.Color>)null ) );
    }

    /// <summary>
    /// Edit-list row whose choices are the related-table "Table.Column" names, and which is enabled
    /// only for link placement under the matching location type.
    /// </summary>
    private PropertyGridItem CreateVertexItem( string caption, PropertyGridItem parent, DoubleValueProperty value, string description, LocationTypeEnum enabledFor ) {
      return new PropertyGridItem( caption,
                                   parent,
                                   value.GetText(),
                                   value.GetText(),
                                   Dorvetec.PropertyGridFeel.editlist,
                                   description,
                                   new GridPropertyBase<string>( () => value.GetText(),
                                                                 text => value.SetText( text ),
                                                                 (PropertyValidator<string>)null,
                                                                 () => this.GetAssociatedNodeNames(),
                                                                 () => value.ValueError,
                                                                 () => this.IsLinkPlacementEnabled() && this.GetLocationType() == enabledFor,
                                                                 (Func<bool>)null,
                                                                 (Func<IObjectCollection>)null,
                                                                 (Func<System.Drawing.Color>)null ) );
    }

    /// <summary>
    /// Node row with choices from GetNodeNames and the node's resolution error; the restorable
    /// setter compares the resolved column before and after the change.
    /// </summary>
    private static IGridProperty CreateNodeGridProperty( NodeReferenceProperty node ) {
      return new RestorableGridProperty<string>( () => node.GetNodeName(),
                             value => node.SetNodeName( value ),
                             null,
                             () => node.GetOwner().GetNodeNames(),
                             () => node.GetNodeError(),
                             () => node.GetOwner().IsLinkPlacementEnabled(),
                             null,
                             null,
                             null,
                             ( value, changeContext ) => {
                               // Captured before the name changes so a change of column can be
                               // detected by reference.
                               var previous = node.GetNodeObject();
                               node.SetNodeName( value.ToString() );
                               var current = node.GetNodeObject();
                               var owner = node.GetOwner();
                               // Only a changed column in Element state returns duy.A's result;
                               // otherwise null is returned and no extra change is raised.
                               if ( !ReferenceEquals( previous, current )
                               &&   owner.GetCreationState() == BreakpointScope.Element )
                                 return owner.duy.A( owner, owner.duy, previous, current, changeContext );
                               return null;
                             } );
    }

    /// <summary>
    /// Needs a known non-node, non-link definition or a per-row type column, plus an auto-create
    /// mode. Example: a fixed NodeObject definition never enables the symbol index.
    /// </summary>
    private bool IsSymbolIndexEnabled() {
      return ( ( this.objectDefinition != null
             && !( this.objectDefinition is NodeObject )
             && !( this.objectDefinition is LinkElement ) )
            ||   this.objectTypeProperty != null )
          && ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
            || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance );
    }

    /// <summary>
    /// Any resolved type, fixed or per row, plus an auto-create mode.
    /// </summary>
    private bool IsLocationTypeEnabled() {
      return ( this.objectDefinition != null
            || this.objectTypeProperty != null )
          && ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
            || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance );
    }

    /// <summary>
    /// Operator precedence groups this as (non-link definition) or (per-row type), then requires an
    /// auto-create mode; a per-row type enables both placement kinds because the row's actual kind
    /// is not known.
    /// </summary>
    private bool IsPlacementEnabled() {
      return ( this.objectDefinition != null
            && !( this.objectDefinition is LinkElement )
            || this.objectTypeProperty != null )
          && ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
            || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance );
    }

    /// <summary>
    /// Same grouping as IsPlacementEnabled, with a link definition required instead.
    /// </summary>
    private bool IsLinkPlacementEnabled() {
      return ( this.objectDefinition != null
            && ( this.objectDefinition is LinkElement )
            || this.objectTypeProperty != null )
          && ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
            || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance );
    }

    /// <summary>
    /// The type test is exact, so subclasses of FixedDefinition do not enable associated nodes; a
    /// per-row type enables them.
    /// </summary>
    private bool IsAssociatedNodesEnabled() {
      return ( this.objectDefinition != null
            && this.objectDefinition.GetType() == typeof( FixedDefinition )
            || this.objectTypeProperty != null )
          && ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
            || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance );
    }

    /// <summary>
    /// A new provider is created on each read.
    /// </summary>
    internal override IValueSource ValueProvider {
      get {
        return new ObjectValueProvider( this, null );
      }
    }

    public override string GetGridObjectDescription() {
      return ResourceStrings.Zb();
    }

    /// <summary>
    /// The base check must pass first; then transporters, containers and sequence destinations are
    /// accepted by kind, and any other property passes only under the rule in the comment below.
    /// </summary>
    public override bool QualifyAsValidReference( PropertyDefinition property ) {
      if ( base.QualifyAsValidReference( property ) ) {
        // A transporter column not accepted here falls through to the final test, which fails
        // because it is not an object reference column.
        if ( property is TransporterPropertyDefinition )
          if ( GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.Transporter
          ||   GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.Entity
          ||   GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.Agent
          ||   GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.None )
            return true;
        // Container and sequence destination columns count as nodes.
        if ( property is ContainerElement
        ||   property is SequenceDestinationDefinition )
          if ( GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.Node
          ||   GetValidObjectType() == Dorvetec.DorvetecEnums.ValidObjectType.None )
            return true;
        // A property of any other type that gets past the base check must be an object reference
        // whose type this one accepts.
        return property is ObjectReferenceProperty reference && this.IsCompatibleWith( reference.GetValidObjectType() );
      }
      return false;
    }

    /// <summary>
    /// Writes settings as attributes, omitting defaults where possible, then calls the base last.
    /// Node names and link names are stored as text so they can be resolved against the loaded
    /// model.
    /// </summary>
    protected override void WriteXmlAttributes( XmlWriter writer, XmlWriteContext context, PropertyDefinitionSet definitions ) {
      // None is the default and is not written.
      if ( GetValidObjectType() != Dorvetec.DorvetecEnums.ValidObjectType.None )
        Parsing.XmlHelper.a( writer, "ValidObjectType", this.GetValidObjectType().ToString() );
      if ( this.FilterToResources )
        Parsing.XmlHelper.B( writer, "FilterMode", "Resources" );

      // The resolved name is written, and the definition hint only when a fixed definition exists;
      // loading uses the hint to find the definition before names are resolved.
      if ( string.IsNullOrWhiteSpace( this.ObjectTypeName ) == false ) {
        Parsing.XmlHelper.B( writer, "ObjectTypeName", this.ObjectTypeName );
        // context.A turns the definition into the hint text written alongside the name.
        if ( this.objectDefinition != null )
          Parsing.XmlHelper.B( writer, "ObjectTypeDefinitionHint", context.A( this.objectDefinition ) );
      }

      // None is not written, so loading keeps the field's initial None.
      if ( this.DefaultValueInstantiation != GalteZa.DefaultValueInstantiation.None )
        Parsing.XmlHelper.A<GalteZa.DefaultValueInstantiation>( writer, "DefaultValueInstantiation", this.DefaultValueInstantiation );

      // The symbol index is written only when enabled, so its text is lost for configurations
      // where it is disabled.
      if ( this.IsSymbolIndexEnabled() )
        Parsing.XmlHelper.B( writer, "SymbolIndex", this.symbolIndex.GetText() );
      // Fully fixed Cartesian offsets are written as one InitialObjectOffset vector; otherwise the
      // location type and both triples are written as text. In the vector case no LocationType is
      // written, which matches the Cartesian default of a new column.
      var offset = this.GetInitialObjectOffset();
      if ( offset != null )
        Parsing.XmlHelper.A( writer, "InitialObjectOffset", offset.Value );
      else {
        Parsing.XmlHelper.A<LocationTypeEnum>( writer, "LocationType", this.locationType );

        Parsing.XmlHelper.B( writer, "InitialOffsetX", this.offsetX.GetText() );
        Parsing.XmlHelper.B( writer, "InitialOffsetY", this.offsetY.GetText() );
        Parsing.XmlHelper.B( writer, "InitialOffsetZ", this.offsetZ.GetText() );

        Parsing.XmlHelper.B( writer, "InitialLatitude", this.latitude.GetText() );
        Parsing.XmlHelper.B( writer, "InitialLongitude", this.longitude.GetText() );
        Parsing.XmlHelper.B( writer, "InitialElevation", this.elevation.GetText() );
      }

      // Yaw, size, end node and vertex texts are always written, even when empty.
      Parsing.XmlHelper.B( writer, "InitialYaw", this.yaw.GetText() );
      Parsing.XmlHelper.B( writer, "InitialLength", this.length.GetText() );
      Parsing.XmlHelper.B( writer, "InitialWidth", this.width.GetText() );
      Parsing.XmlHelper.B( writer, "InitialHeight", this.height.GetText() );

      // End nodes are written by their current resolved names.
      Parsing.XmlHelper.B( writer, "LinkStartingNode", this.startingNode.GetNodeName() );
      Parsing.XmlHelper.B( writer, "LinkEndingNode", this.endingNode.GetNodeName() );

      Parsing.XmlHelper.B( writer, "LinkVertexX", this.vertexX.GetText() );
      Parsing.XmlHelper.B( writer, "LinkVertexY", this.vertexY.GetText() );
      Parsing.XmlHelper.B( writer, "LinkVertexZ", this.vertexZ.GetText() );

      // Base attributes are written after this class's own.
      base.WriteXmlAttributes( writer, context, definitions );
    }

    /// <summary>
    /// The associated node placements element is written before the base body.
    /// </summary>
    protected override void WriteXmlBody( XmlWriter writer, XmlWriteContext context ) {
      GetAssociatedNodes().WriteXml( writer, context );
      base.WriteXmlBody( writer, context );
    }

    /// <summary>
    /// Reads attributes in the order written. Values are applied through SetText, which resolves
    /// column names at once, while the type name is resolved immediately only for the DQw format.
    /// </summary>
    protected override void ReadXmlAttributes( XmlReader reader, LoadContext context, PropertyDefinitionSet definitions ) {
      Parsing.XmlHelper.A<Dorvetec.DorvetecEnums.ValidObjectType>( reader, "ValidObjectType", value => this.validObjectType = value );
      // Any FilterMode other than "Resources" leaves the filter off.
      Parsing.XmlHelper.A( reader, "FilterMode", ( string value ) => this.filterToResources = NameComparer.A( value, "Resources" ) );
      // For this format the name goes through the property setter and resolves immediately.
      if ( context.d() == LoadContext.ExperimentFormat.DQw )
        Parsing.XmlHelper.A( reader, "ObjectTypeName", ( string value ) => this.ObjectTypeName = value );
      else {
        // Other formats store the raw name with a provisional error; the name is resolved later by
        // EnsureObjectTypeResolved, called from NotifyPropertyLoaded.
        Parsing.XmlHelper.A( reader, "ObjectTypeName", ( string value ) => this.objectTypeName = value );
        // The provisional error also makes a later Refresh retry resolution.
        if ( string.IsNullOrWhiteSpace( this.objectTypeName ) == false )
          this.objectTypeError = "Could not find definition";
        // A resolvable hint sets the definition directly and clears the provisional error without
        // raising any change.
        Parsing.XmlHelper.A( reader, "ObjectTypeDefinitionHint", ( string value ) => {
          this.objectDefinition = context.ResolveDefinition( value, context, (AddInDataSource)null, false, true );
          if ( this.objectDefinition != null )
            this.objectTypeError = null;
        } );
      }

      // Goes through the property setter, so it raises the same notifications as an edit.
      Parsing.XmlHelper.A<GalteZa.DefaultValueInstantiation>( reader, "DefaultValueInstantiation", value => this.DefaultValueInstantiation = value );
      Parsing.XmlHelper.A( reader, "SymbolIndex", ( string value ) => this.symbolIndex.SetText( value ) );
      // Applied through SetInitialObjectOffset, which stores X, Y and Z under the location type
      // that is current at that time.
      Parsing.XmlHelper.A( reader, "InitialObjectOffset", ( DoubleVector3 value ) => this.SetInitialObjectOffset( value ) );
      // Written only in the long form, so files with the vector form keep the Cartesian default.
      Parsing.XmlHelper.A<LocationTypeEnum>( reader, "LocationType", value => this.locationType = value );
      Parsing.XmlHelper.A( reader, "InitialOffsetX", ( string value ) => this.offsetX.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialOffsetY", ( string value ) => this.offsetY.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialOffsetZ", ( string value ) => this.offsetZ.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialLatitude", ( string value ) => this.latitude.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialLongitude", ( string value ) => this.longitude.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialElevation", ( string value ) => this.elevation.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialYaw", ( string value ) => this.yaw.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialLength", ( string value ) => this.length.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialWidth", ( string value ) => this.width.SetText( value ) );
      Parsing.XmlHelper.A( reader, "InitialHeight", ( string value ) => this.height.SetText( value ) );
      Parsing.XmlHelper.A( reader, "LinkStartingNode", ( string value ) => this.startingNode.SetNodeName( value ) );
      Parsing.XmlHelper.A( reader, "LinkEndingNode", ( string value ) => this.endingNode.SetNodeName( value ) );
      Parsing.XmlHelper.A( reader, "LinkVertexX", ( string value ) => this.vertexX.SetText( value ) );
      Parsing.XmlHelper.A( reader, "LinkVertexY", ( string value ) => this.vertexY.SetText( value ) );
      Parsing.XmlHelper.A( reader, "LinkVertexZ", ( string value ) => this.vertexZ.SetText( value ) );

      // The base attributes are read last, matching the write order.
      base.ReadXmlAttributes( reader, context, definitions );
    }

    /// <summary>
    /// The associated node collection gets the first chance at each child element; other elements
    /// go to the base.
    /// </summary>
    protected override bool ReadXmlBody( XmlReader reader, LoadContext context, INameValidator validator ) {
      if ( GetAssociatedNodes().ReadXml( reader, context ) ) return true;
      return base.ReadXmlBody( reader, context, validator );
    }

    /// <summary>
    /// Sealed so subclasses can only change the kind-based fallback through
    /// ElementReferenceValueTypeCore; a fixed definition always wins.
    /// </summary>
    public override sealed ElementDefinitionBase ElementReferenceValueType {
      get {
        if ( this.objectDefinition != null ) return this.objectDefinition;
        return this.ElementReferenceValueTypeCore ?? base.ElementReferenceValueType;
      }
    }

    /// <summary>
    /// Maps the valid kind to the generic definition for that kind, taken from the HwY context; an
    /// unmapped kind returns null and the base value is used.
    /// </summary>
    protected virtual ElementDefinitionBase ElementReferenceValueTypeCore {
      get {
        switch ( this.validObjectType ) {
          case Dorvetec.DorvetecEnums.ValidObjectType.None:
            return FacilityModel.Get( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Agent:
            return AgentDefinition.GetFromContext( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Entity:
            return EntityDefinition.GetFromContext( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Transporter:
            return TransporterDefinition.GetFromContext( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Fixed:
            return FixedDefinition.GetFromContext( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Node:
            return NodeObject.GetFromContext( HwY );
          case Dorvetec.DorvetecEnums.ValidObjectType.Link:
            return LinkElement.GetFromContext( HwY );
        }
        return null;
      }
    }

    /// <summary>
    /// Cells of this column are listed as objects.
    /// </summary>
    public override Dorvetec.ListType? TableColumnListType {
      get {
        return Dorvetec.ListType.Object;
      }
    }

    /// <summary>
    /// Only FilterToResources is copied here, through its setter so the change is raised; other
    /// settings come from the base.
    /// </summary>
    public override void CopyFrom( PropertyDefinition source ) {
      if ( source is ObjectReferenceProperty other )
        this.FilterToResources = other.FilterToResources;
      base.CopyFrom( source );
    }

    /// <summary>
    /// True when any setting is linked to a column, an end node name is set, or any associated
    /// placement has a link. Fixed numbers alone do not count.
    /// </summary>
    internal bool HasInitialValues() {
      return this.symbolIndex.HasLinkedObject() || this.offsetX.HasLinkedObject() || this.offsetY.HasLinkedObject() || this.offsetZ.HasLinkedObject()
          || this.latitude.HasLinkedObject() || this.longitude.HasLinkedObject() || this.elevation.HasLinkedObject() || this.yaw.HasLinkedObject()
          || this.length.HasLinkedObject() || this.width.HasLinkedObject() || this.height.HasLinkedObject()
          || !string.IsNullOrEmpty( this.startingNode.GetNodeName() ) || !string.IsNullOrEmpty( this.endingNode.GetNodeName() )
          || this.vertexX.HasLinkedObject() || this.vertexY.HasLinkedObject() || this.vertexZ.HasLinkedObject()
          || GetAssociatedNodes().HasAssociatedNodes();
    }

    /// <summary>
    /// Re-resolves the type name first, so the value settings below see the current resolution,
    /// then refreshes every value, the end nodes and the placements.
    /// </summary>
    public override void Refresh( ReferenceKind kind ) {
      // An indirect refresh or a pending type error causes re-resolution by assigning the current
      // name to itself.
      if ( kind == ReferenceKind.Indirect
        || this.objectTypeError != null )
        this.ObjectTypeName = this.ObjectTypeName;

      // Each value re-resolves only on an indirect refresh or its own error; see
      // ValueProperty.RefreshValue.
      this.symbolIndex.RefreshValue( kind );
      this.offsetX.RefreshValue( kind );
      this.offsetY.RefreshValue( kind );
      this.offsetZ.RefreshValue( kind );
      this.latitude.RefreshValue( kind );
      this.longitude.RefreshValue( kind );
      this.elevation.RefreshValue( kind );
      this.yaw.RefreshValue( kind );
      this.length.RefreshValue( kind );
      this.width.RefreshValue( kind );
      this.height.RefreshValue( kind );
      this.startingNode.Refresh( kind );
      this.endingNode.Refresh( kind );
      this.vertexX.RefreshValue( kind );
      this.vertexY.RefreshValue( kind );
      this.vertexZ.RefreshValue( kind );
      GetAssociatedNodes().Refresh( kind );
      base.Refresh( kind );
    }

    /// <summary>
    /// A change to the fixed definition re-resolves the name, so a rename or replacement is picked
    /// up.
    /// </summary>
    public override void UpdateForParentObjectLibraryDefinitionChange( FacilityModel definition, ChangeKind change ) {
      if ( ReferenceEquals( definition, this.objectDefinition ) )
        this.ObjectTypeName = this.ObjectTypeName;

      base.UpdateForParentObjectLibraryDefinitionChange( definition, change );
    }

    /// <summary>
    /// Only the vertex values and associated placements can link related tables, so only they react
    /// to table changes.
    /// </summary>
    public override void UpdateForParentObjectTableChange( Table2 table, ChangeKind change ) {
      this.vertexX.RefreshForTable( table, change );
      this.vertexY.RefreshForTable( table, change );
      this.vertexZ.RefreshForTable( table, change );
      GetAssociatedNodes().RefreshForTable( table, change );

      base.UpdateForParentObjectTableChange( table, change );
    }

    /// <summary>
    /// Every setting re-resolves when its linked column changes or it holds an error.
    /// </summary>
    public override void UpdateForParentObjectTableColumnChange( Table2 table, PropertyDefinition column, ChangeKind change ) {
      this.symbolIndex.RefreshForTableColumn( table, column, change );
      this.offsetX.RefreshForTableColumn( table, column, change );
      this.offsetY.RefreshForTableColumn( table, column, change );
      this.offsetZ.RefreshForTableColumn( table, column, change );
      this.latitude.RefreshForTableColumn( table, column, change );
      this.longitude.RefreshForTableColumn( table, column, change );
      this.elevation.RefreshForTableColumn( table, column, change );
      this.yaw.RefreshForTableColumn( table, column, change );
      this.length.RefreshForTableColumn( table, column, change );
      this.width.RefreshForTableColumn( table, column, change );
      this.height.RefreshForTableColumn( table, column, change );
      this.startingNode.RefreshForTableColumn( table, column, change );
      this.endingNode.RefreshForTableColumn( table, column, change );
      this.vertexX.RefreshForTableColumn( table, column, change );
      this.vertexY.RefreshForTableColumn( table, column, change );
      this.vertexZ.RefreshForTableColumn( table, column, change );
      GetAssociatedNodes().RefreshForTableColumn( table, column, change );

      // A change to the type column re-resolves the type name.
      if ( ReferenceEquals( column, this.objectTypeProperty ) )
        this.ObjectTypeName = this.ObjectTypeName;

      base.UpdateForParentObjectTableColumnChange( table, column, change );
    }

    /// <summary>
    /// Same pattern as for table columns, applied to properties of the parent object.
    /// </summary>
    public override void UpdateForParentObjectPropertyChange( PropertyDefinition property, ChangeKind change ) {
      this.symbolIndex.RefreshForProperty( property, change );
      this.offsetX.RefreshForProperty( property, change );
      this.offsetY.RefreshForProperty( property, change );
      this.offsetZ.RefreshForProperty( property, change );
      this.latitude.RefreshForProperty( property, change );
      this.longitude.RefreshForProperty( property, change );
      this.elevation.RefreshForProperty( property, change );
      this.yaw.RefreshForProperty( property, change );
      this.length.RefreshForProperty( property, change );
      this.width.RefreshForProperty( property, change );
      this.height.RefreshForProperty( property, change );
      this.startingNode.RefreshForProperty( property, change );
      this.endingNode.RefreshForProperty( property, change );
      this.vertexX.RefreshForProperty( property, change );
      this.vertexY.RefreshForProperty( property, change );
      this.vertexZ.RefreshForProperty( property, change );
      GetAssociatedNodes().RefreshForProperty( property, change );

      if ( ReferenceEquals( property, this.objectTypeProperty ) )
        this.ObjectTypeName = this.ObjectTypeName;

      base.UpdateForParentObjectPropertyChange( property, change );
    }

    /// <summary>
    /// Copies an object's values into instance when a setting's unresolved text equals that
    /// instance's name; see ApplyToProperty. Both the Cartesian and the geographic values are
    /// offered regardless of the location type.
    /// </summary>
    public void ApplyInitialValues( AttachedObjectType attached, TableRow row, PropertyInstance instance ) {
      this.offsetX.ApplyToProperty( instance, attached.Location.X );
      this.offsetY.ApplyToProperty( instance, attached.Location.Y );
      this.offsetZ.ApplyToProperty( instance, attached.Location.Z );

      // Requires run settings from this column or the attached object; the result is used without
      // a null check.
      var point = this.GetRunSetup( attached ).GetCoordinateSystem().A( attached.GRb.ToVector3() );
      this.latitude.ApplyToProperty( instance, point.Latitude );
      this.longitude.ApplyToProperty( instance, point.Longitude );
      this.elevation.ApplyToProperty( instance, attached.Location.Y );

      // Yaw and size are offered the same way as location.
      this.yaw.ApplyToProperty( instance, attached.Yaw );

      this.length.ApplyToProperty( instance, attached.Size.Length );
      this.width.ApplyToProperty( instance, attached.Size.Width );
      this.height.ApplyToProperty( instance, attached.Size.Height );
    }

    /// <summary>
    /// Only a fixed definition is reported; a per-row type column is left to the base.
    /// </summary>
    public override void CollectReferencedObjects( IReferenceCollector collector ) {
      if ( this.objectDefinition != null )
        collector.ObjectReferenced( this.objectDefinition );

      base.CollectReferencedObjects( collector );
    }

    /// <summary>
    /// Resolves a name stored by ReadXmlAttributes before the base completes loading.
    /// </summary>
    public override void NotifyPropertyLoaded() {
      this.EnsureObjectTypeResolved();
      base.NotifyPropertyLoaded();
    }

    /// <summary>
    /// Element when an auto-create mode is selected and ba() is true, Model otherwise; several
    /// methods choose their notification path or linked columns from this result.
    /// </summary>
    public BreakpointScope GetCreationState() {
      if ( ( this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.AutoCreateInstance
          || this.DefaultValueInstantiation == GalteZa.DefaultValueInstantiation.FirstOrAutoCreateInstance )
      &&   this.ba() )
        return BreakpointScope.Element;
      return BreakpointScope.Model;
    }

    /// <summary>
    /// In Element state an edit to a linked vertex or placement cell is claimed here; otherwise the
    /// base decides.
    /// </summary>
    public override bool InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser( PropertyInstance instance ) {
      if ( this.GetCreationState() == BreakpointScope.Element ) {
        if ( this.vertexX.IsLinkedTo( instance )
        ||   this.vertexY.IsLinkedTo( instance )
        ||   this.vertexZ.IsLinkedTo( instance ) )
          return true;

        foreach ( var item in GetAssociatedNodes() )
          if ( ( (AssociatedNodeAutoCreateDefinition)item ).IsLinkedTo( instance ) )
            return true;
      }
      return base.InstanceTakesNotifyCousinDetailTablePropertySetToNewValueByUser( instance );
    }

    /// <summary>
    /// In Element state a row change in a table holding a linked vertex or placement column is
    /// claimed here; otherwise the base decides.
    /// </summary>
    public override bool InstanceTakesNotifyCousinDetailTableRowsChanged( Table2 table ) {
      if ( this.GetCreationState() == BreakpointScope.Element ) {
        if ( this.vertexX.IsInTable( table )
        ||   this.vertexY.IsInTable( table )
        ||   this.vertexZ.IsInTable( table ) )
          return true;

        foreach ( var item in GetAssociatedNodes() )
          if ( ( (AssociatedNodeAutoCreateDefinition)item ).IsInTable( table ) )
            return true;
      }

      return base.InstanceTakesNotifyCousinDetailTableRowsChanged( table );
    }

    /// <summary>
    /// Raises PropertyRemoved, which AssociatedNodeCollection forwards as its Deleted event.
    /// </summary>
    public override void NotifyPropertyRemoved() {
      this.PropertyRemoved?.Invoke( this, EventArgs.Empty );
    }

    /// <summary>
    /// Subscribed by AssociatedNodeCollection whenever a Deleted handler is added.
    /// </summary>
    public event EventHandler PropertyRemoved;

    /// <summary>
    /// Any location type other than Cartesian uses the second caption, matching the grid rows for
    /// geographic vertices; the Y and Z methods below follow the same rule.
    /// </summary>
    private string GetVertexXCaption() {
      if ( this.GetLocationType() != LocationTypeEnum.Cartesian )
        return ResourceStrings.bk();
      return ResourceStrings.bm();
    }

    private string GetVertexYCaption() {
      if ( this.GetLocationType() != LocationTypeEnum.Cartesian )
        return ResourceStrings.bj();
      return ResourceStrings.bn();
    }

    private string GetVertexZCaption() {
      if ( this.GetLocationType() != LocationTypeEnum.Cartesian )
        return ResourceStrings.bl();
      return ResourceStrings.bo();
    }

    /// <summary>
    /// One associated node placement: a node name setting and two location triples, each resolved
    /// per row and allowing related tables, so one related row can describe one node. Errors are
    /// reported against this object rather than the owner.
    /// </summary>
    public class AssociatedNodeAutoCreateDefinition : IGridObject {
      /// <summary>
      /// The owner's duy, HXb and HXD are used by every value setting here.
      /// </summary>
      private readonly ObjectReferenceProperty owner;
      /// <summary>
      /// Node names resolve to one name per related row, or to a single literal name when no column
      /// matches the text.
      /// </summary>
      private readonly StringValueProperty nodeNames;
      private readonly DoubleValueProperty offsetX;
      private readonly DoubleValueProperty offsetY;
      private readonly DoubleValueProperty offsetZ;
      private readonly DoubleValueProperty latitude;
      private readonly DoubleValueProperty longitude;
      private readonly DoubleValueProperty elevation;
      /// <summary>
      /// Starts as Cartesian, the first enum value; it is independent of the owner's location type.
      /// </summary>
      private LocationTypeEnum locationType;
      /// <summary>
      /// Element name used by WriteXml, TryRead and ReadXml.
      /// </summary>
      private const string ElementName = "AssociatedNodeReference";

      /// <summary>
      /// Each setting gets the owner for name resolution and this object for error reports; the
      /// Notify and Assign purposes select the duy notifications raised when their text changes.
      /// </summary>
      public AssociatedNodeAutoCreateDefinition( ObjectReferenceProperty owner ) {
        this.owner = owner;
        this.nodeNames = new StringValueProperty( this.GetOwner(), () => ResourceStrings.bD(), StringValueProperty.ValuePurpose.Notify, true, this );
        this.offsetX = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.US(), DoubleValueProperty.ValuePurpose.Assign, true, this );
        this.offsetY = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.UT(), DoubleValueProperty.ValuePurpose.Assign, true, this );
        this.offsetZ = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.UU(), DoubleValueProperty.ValuePurpose.Assign, true, this );
        this.latitude = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.Un(), DoubleValueProperty.ValuePurpose.Assign, true, this );
        this.longitude = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.Uo(), DoubleValueProperty.ValuePurpose.Assign, true, this );
        this.elevation = new DoubleValueProperty( this.GetOwner(), () => ResourceStrings.Um(), DoubleValueProperty.ValuePurpose.Assign, true, this );
      }

      private ObjectReferenceProperty GetOwner() {
        return this.owner;
      }

      public string GetNodeNamesText() {
        return this.nodeNames.GetText();
      }

      public void SetNodeNamesText( string value ) {
        this.nodeNames.SetText( value );
      }

      public string GetOffsetXText() {
        return this.offsetX.GetText();
      }

      public void SetOffsetXText( string value ) {
        this.offsetX.SetText( value );
      }

      public string GetOffsetYText() {
        return this.offsetY.GetText();
      }

      public void SetOffsetYText( string value ) {
        this.offsetY.SetText( value );
      }

      public string GetOffsetZText() {
        return this.offsetZ.GetText();
      }

      public void SetOffsetZText( string value ) {
        this.offsetZ.SetText( value );
      }

      public string GetLatitudeText() {
        return this.latitude.GetText();
      }

      public void SetLatitudeText( string value ) {
        this.latitude.SetText( value );
      }

      public string GetLongitudeText() {
        return this.longitude.GetText();
      }

      public void SetLongitudeText( string value ) {
        this.longitude.SetText( value );
      }

      public string GetElevationText() {
        return this.elevation.GetText();
      }

      public void SetElevationText( string value ) {
        this.elevation.SetText( value );
      }

      /// <summary>
      /// Builds one location from three arrays using GetValueAt, so a single value applies to every
      /// index.
      /// </summary>
      private static Location2 GetLocationAt( int index, double[] xs, double[] ys, double[] zs ) {
        var x = GetValueAt( index, xs );
        var y = GetValueAt( index, ys );
        var z = GetValueAt( index, zs );
        return new Location2( x, y, z );
      }

      /// <summary>
      /// Returns one result per resolved node name, pairing it with the location at the same index.
      /// Example: names ["N1","N2","N3"] and xs [10] give X = 10 for all three nodes.
      /// </summary>
      internal AssociatedNodeLocationResult[] GetNodeLocations( ObjectNameProperty instance, DateParser runSetup ) {
        // Falls back to the run settings reached through the instance's HXk and HXP chain; null is
        // allowed and skips projection.
        runSetup ??= instance.HXk?.HXP?.Runtime?.GetSettings();
        var names = this.nodeNames.ResolveValues( instance.BW() );
        var results = new AssociatedNodeLocationResult[ names.Length ];
        // Cartesian placements return offsets as they are.
        if ( this.GetLocationType() == LocationTypeEnum.Cartesian ) {
          var xs = this.offsetX.ResolveValues( instance.BW() );
          var ys = this.offsetY.ResolveValues( instance.BW() );
          var zs = this.offsetZ.ResolveValues( instance.BW() );
          for ( var index = 0; index < names.Length; index++ ) {
            var location = GetLocationAt( index, xs, ys, zs );
            results[ index ] = new AssociatedNodeLocationResult( names[ index ], location );
          }
        }
        else {
          // Geographic placements collect latitude, longitude and elevation per index.
          var latitudes = this.latitude.ResolveValues( instance.BW() );
          var longitudes = this.longitude.ResolveValues( instance.BW() );
          var elevations = this.elevation.ResolveValues( instance.BW() );
          for ( var index = 0; index < names.Length; index++ ) {
            // Arrays are passed so the location holds (latitude, elevation, longitude), putting
            // elevation in the Y slot.
            var location = GetLocationAt( index, latitudes, elevations, longitudes );
            // Projects latitude and longitude to world X and Z, keeping elevation as Y; without
            // run settings the geographic values are returned unprojected.
            if ( runSetup != null ) {
              var position = runSetup.GetCoordinateSystem().GeographicToWorld( new AldaLix.GeographicPoint( location.biE, location.biF ) );
              location = new Location2( position.x, location.bie, position.z );
            }
            results[ index ] = new AssociatedNodeLocationResult( names[ index ], location );
          }
        }
        return results;
      }

      /// <summary>
      /// Writes a node's position into the related row at the index where its name is listed;
      /// nothing is written when the node has no HIw or its name is not listed.
      /// </summary>
      internal void ApplyNodeLocation( FacilityNode node, ObjectNameProperty instance, DateParser runSetup ) {
        runSetup ??= instance.HXk?.HXP?.Runtime?.GetSettings();

        // The name comes from HIw, so a node without one cannot be matched.
        if ( node.HIw == null ) return;
        var names = this.nodeNames.ResolveValues( instance.BW() );
        // Array.IndexOf compares names exactly, case included, and takes the first match.
        var index = Array.IndexOf( names, node.HIw.Name );
        if ( index == -1 ) return;

        // Geographic placement stores (latitude, Y, longitude) into the latitude, elevation and
        // longitude rows; without run settings the world coordinates are stored there unconverted.
        if ( this.IsGeographic() ) {
          var location = this.ToGeographic( node.GRb, runSetup );
          this.latitude.SetRowValue( location.biE, instance.BW(), index );
          this.elevation.SetRowValue( location.bie, instance.BW(), index );
          this.longitude.SetRowValue( location.biF, instance.BW(), index );
        }
        else {
          var location = node.GRb;
          this.offsetX.SetRowValue( location.biE, instance.BW(), index );
          this.offsetY.SetRowValue( location.bie, instance.BW(), index );
          this.offsetZ.SetRowValue( location.biF, instance.BW(), index );
        }
      }

      /// <summary>
      /// Converts a world location to (latitude, Y, longitude) only under geographic placement with
      /// run settings; otherwise returns the location unchanged.
      /// </summary>
      private Location2 ToGeographic( Location2 location, DateParser runSetup ) {
        if ( this.IsGeographic()
        &&   runSetup != null ) {
          var point = runSetup.GetCoordinateSystem().A( location.ToVector3() );
          return new Location2( point.Latitude, location.bie, point.Longitude );
        }
        return location;
      }

      /// <summary>
      /// Applies the merge rule to this placement's offset triple when it lists the node, whatever
      /// its location type; returns null so the caller tries the next placement.
      /// </summary>
      internal Location2? CombineNodeLocation( ObjectNameProperty instance, ExternalNode node, Location2 first, Location2 second, ValueMode mode ) {
        var index = Array.IndexOf( this.nodeNames.ResolveValues( instance.BW() ), node.Name );
        if ( index != -1 )
          return ObjectReferenceProperty.CombineCoordinates( this.offsetX, this.offsetY, this.offsetZ, first, second, mode );

        return null;
      }

      /// <summary>
      /// Read by GetNodeLocations and the grid to pick the triple.
      /// </summary>
      public LocationTypeEnum GetLocationType() {
        return this.locationType;
      }

      /// <summary>
      /// Stores the type and raises duy.A on the owner only when the owner's duy is present.
      /// </summary>
      public void SetLocationType( LocationTypeEnum value ) {
        this.locationType = value;
        this.GetOwner().duy?.A( this.GetOwner() );
      }

      private bool IsCartesian() {
        return this.locationType == LocationTypeEnum.Cartesian;
      }

      private bool IsGeographic() {
        return this.locationType == LocationTypeEnum.Geographic;
      }

      /// <summary>
      /// Fixed grid texts rather than resource strings.
      /// </summary>
      public string GetGridObjectClassName() {
        return "Associated Node Auto-Create Definition";
      }

      public string GetGridObjectDescription() {
        return "Parameters to define the location of one or more associated nodes of an auto-create object.";
      }

      public string GetGridObjectInstanceName() {
        return "Associated Node Auto-Create Definition";
      }

      /// <summary>
      /// Grid for one placement: node names, location type, then both triples with only the one
      /// matching the location type enabled.
      /// </summary>
      public GridItemList GetGridPropertyItemList( GridItemList items, PropertyGridContext propertyBagDefinition ) {
        var category = items.AddCategory( ResourceStrings.DE() );

        // Free text edit; its error comes from the names setting.
        items.Add( new PropertyGridItem( ResourceStrings.bE(),
                                         category,
                                         this.nodeNames.GetText(),
                                         this.nodeNames.GetText(),
                                         Dorvetec.PropertyGridFeel.edit,
                                         ResourceStrings.be(),
                                         new GridPropertyBase<string>( () => this.nodeNames.GetText(),
                                                                       value => this.nodeNames.SetText( value ),
                                                                       (PropertyValidator<string>)null,
                                                                       (Func<string[]>)null,
                                                                       () => this.nodeNames.ValueError,
                                                                       (Func<bool>)null,
                                                                       (Func<bool>)null,
                                                                       (Func<IObjectCollection>)null,
                                                                       (Func<System.Drawing.Color>)null ) ) );

        // Always enabled, unlike the owner's location type row.
        items.Add( new PropertyGridItem( ResourceStrings.Uq(),
                                         category,
                                         this.locationType,
                                         LocationTypeEnum.Cartesian,
                                         Dorvetec.PropertyGridFeel.list,
                                         ResourceStrings.UR(),
                                         new GridPropertyBase<LocationTypeEnum>( () => this.GetLocationType(),
                                                                                 value => this.SetLocationType( value ),
                                                                                 (PropertyValidator<LocationTypeEnum>)null,
                                                                                 (Func<string[]>)null,
                                                                                 (Func<string>)null,
                                                                                 (Func<bool>)null,
                                                                                 (Func<bool>)null,
                                                                                 (Func<IObjectCollection>)null,
                                                                                 (Func<System.Drawing.Color>)null ) ) );

        // Enabled tests are evaluated by the grid on demand, so switching the type updates which
        // rows can be edited.
        items.Add( CreateItem( ResourceStrings.US(), category, this.offsetX, ResourceStrings.Us(), () => this.IsCartesian() ) );
        items.Add( CreateItem( ResourceStrings.UT(), category, this.offsetY, ResourceStrings.Ut(), () => this.IsCartesian() ) );
        items.Add( CreateItem( ResourceStrings.UU(), category, this.offsetZ, ResourceStrings.Uu(), () => this.IsCartesian() ) );
        items.Add( CreateItem( ResourceStrings.Un(), category, this.latitude, ResourceStrings.UO(), () => this.IsGeographic() ) );
        items.Add( CreateItem( ResourceStrings.Uo(), category, this.longitude, ResourceStrings.UP(), () => this.IsGeographic() ) );
        items.Add( CreateItem( ResourceStrings.Um(), category, this.elevation, ResourceStrings.UN(), () => this.IsGeographic() ) );
        return items;
      }

      /// <summary>
      /// Row builder with the current text as both value and default.
      /// </summary>
      private static PropertyGridItem CreateItem( string caption, PropertyGridItem category, DoubleValueProperty value, string description, Func<bool> enabled ) {
        return new PropertyGridItem( caption,
                                     category,
                                     value.GetText(),
                                     value.GetText(),
                                     Dorvetec.PropertyGridFeel.edit,
                                     description,
                                     new GridPropertyBase<string>( () => value.GetText(),
                                                                   text => value.SetText( text ),
                                                                   (PropertyValidator<string>)null,
                                                                   (Func<string[]>)null,
                                                                   () => value.ValueError,
                                                                   enabled,
                                                                   (Func<bool>)null,
                                                                   (Func<IObjectCollection>)null,
                                                                   (Func<System.Drawing.Color>)null ) );
      }

      /// <summary>
      /// True when any setting links the instance's column, or the instance is an IGanttRowInfo in
      /// the same table as a link; see ValueProperty.IsLinkedTo.
      /// </summary>
      internal bool IsLinkedTo( PropertyInstance instance ) {
        if ( this.nodeNames.IsLinkedTo( instance )
        ||   this.offsetX.IsLinkedTo( instance )
        ||   this.offsetY.IsLinkedTo( instance )
        ||   this.offsetZ.IsLinkedTo( instance )
        ||   this.latitude.IsLinkedTo( instance )
        ||   this.longitude.IsLinkedTo( instance )
        ||   this.elevation.IsLinkedTo( instance ) )
          return true;

        return false;
      }

      /// <summary>
      /// True when any setting links a column of table.
      /// </summary>
      internal bool IsInTable( Table2 table ) {
        if ( this.nodeNames.IsInTable( table )
        ||   this.offsetX.IsInTable( table )
        ||   this.offsetY.IsInTable( table )
        ||   this.offsetZ.IsInTable( table )
        ||   this.latitude.IsInTable( table )
        ||   this.longitude.IsInTable( table )
        ||   this.elevation.IsInTable( table ) )
          return true;

        return false;
      }

      /// <summary>
      /// Location part of ToString, using the triple for the current type.
      /// </summary>
      private string GetLocationText() {
        string text;
        if ( this.GetLocationType() == LocationTypeEnum.Cartesian )
          text = $"{this.offsetX}, {this.offsetY}, {this.offsetZ}";
        else
          text = $"{this.latitude}, {this.longitude}, {this.elevation}";
        return text;
      }

      /// <summary>
      /// Display text such as "N1 Cartesian (1, 2, 0)", with blank values shown as "0" or "□" by
      /// ValueProperty.ToString.
      /// </summary>
      public override string ToString() {
        return $"{this.nodeNames} {this.GetLocationType()} ({this.GetLocationText()})";
      }

      /// <summary>
      /// Only links count; fixed values alone report false, matching HasInitialValues.
      /// </summary>
      internal bool HasValues() {
        return this.nodeNames.HasLinkedObject()
            || this.offsetX.HasLinkedObject() || this.offsetY.HasLinkedObject() || this.offsetZ.HasLinkedObject()
            || this.latitude.HasLinkedObject() || this.longitude.HasLinkedObject() || this.elevation.HasLinkedObject();
      }

      /// <summary>
      /// Refresh, RefreshForTable, RefreshForTableColumn and RefreshForProperty forward the same
      /// change to each of the seven settings.
      /// </summary>
      internal void Refresh( ReferenceKind kind ) {
        this.nodeNames.RefreshValue( kind );
        this.offsetX.RefreshValue( kind );
        this.offsetY.RefreshValue( kind );
        this.offsetZ.RefreshValue( kind );
        this.latitude.RefreshValue( kind );
        this.longitude.RefreshValue( kind );
        this.elevation.RefreshValue( kind );
      }

      internal void RefreshForTable( Table2 table, ChangeKind change ) {
        this.nodeNames.RefreshForTable( table, change );
        this.offsetX.RefreshForTable( table, change );
        this.offsetY.RefreshForTable( table, change );
        this.offsetZ.RefreshForTable( table, change );
        this.latitude.RefreshForTable( table, change );
        this.longitude.RefreshForTable( table, change );
        this.elevation.RefreshForTable( table, change );
      }

      internal void RefreshForTableColumn( Table2 table, PropertyDefinition column, ChangeKind change ) {
        this.nodeNames.RefreshForTableColumn( table, column, change );
        this.offsetX.RefreshForTableColumn( table, column, change );
        this.offsetY.RefreshForTableColumn( table, column, change );
        this.offsetZ.RefreshForTableColumn( table, column, change );
        this.latitude.RefreshForTableColumn( table, column, change );
        this.longitude.RefreshForTableColumn( table, column, change );
        this.elevation.RefreshForTableColumn( table, column, change );
      }

      internal void RefreshForProperty( PropertyDefinition property, ChangeKind change ) {
        this.nodeNames.RefreshForProperty( property, change );
        this.offsetX.RefreshForProperty( property, change );
        this.offsetY.RefreshForProperty( property, change );
        this.offsetZ.RefreshForProperty( property, change );
        this.latitude.RefreshForProperty( property, change );
        this.longitude.RefreshForProperty( property, change );
        this.elevation.RefreshForProperty( property, change );
      }

      /// <summary>
      /// Writes one element holding the location type and all seven texts as attributes, whatever
      /// the location type.
      /// </summary>
      internal void WriteXml( XmlWriter writer, XmlWriteContext context ) {
        writer.WriteStartElement( ElementName );
        Parsing.XmlHelper.A<LocationTypeEnum>( writer, "LocationType", this.locationType );
        Parsing.XmlHelper.B( writer, "NodeName", this.nodeNames.GetText() );
        Parsing.XmlHelper.B( writer, "X", this.offsetX.GetText() );
        Parsing.XmlHelper.B( writer, "Y", this.offsetY.GetText() );
        Parsing.XmlHelper.B( writer, "Z", this.offsetZ.GetText() );
        Parsing.XmlHelper.B( writer, "Latitude", this.latitude.GetText() );
        Parsing.XmlHelper.B( writer, "Longitude", this.longitude.GetText() );
        Parsing.XmlHelper.B( writer, "Elevation", this.elevation.GetText() );
        writer.WriteEndElement();
      }

      /// <summary>
      /// Reads a placement only when the reader is on its element; any other element returns null
      /// so the collection can reject it.
      /// </summary>
      internal static AssociatedNodeAutoCreateDefinition TryRead( XmlReader reader, LoadContext context, ObjectReferenceProperty owner ) {
        if ( reader.Name == ElementName ) {
          var definition = new ObjectReferenceProperty.AssociatedNodeAutoCreateDefinition( owner );
          definition.ReadXml( reader, context );
          return definition;
        }
        return null;
      }

      /// <summary>
      /// Applies each attribute through the same setters used by editing, so names are resolved
      /// while reading.
      /// </summary>
      internal bool ReadXml( XmlReader reader, LoadContext context ) {
        return Parsing.XmlHelper.A( reader, ElementName,
          new Parsing.XmlHelper.ElementReadAction( element => {
            Parsing.XmlHelper.A<LocationTypeEnum>( reader, "LocationType", value => this.locationType = value );
            Parsing.XmlHelper.A( reader, "NodeName", ( string value ) => this.nodeNames.SetText( value ) );
            Parsing.XmlHelper.A( reader, "X", ( string value ) => this.offsetX.SetText( value ) );
            Parsing.XmlHelper.A( reader, "Y", ( string value ) => this.offsetY.SetText( value ) );
            Parsing.XmlHelper.A( reader, "Z", ( string value ) => this.offsetZ.SetText( value ) );
            Parsing.XmlHelper.A( reader, "Latitude", ( string value ) => this.latitude.SetText( value ) );
            Parsing.XmlHelper.A( reader, "Longitude", ( string value ) => this.longitude.SetText( value ) );
            Parsing.XmlHelper.A( reader, "Elevation", ( string value ) => this.elevation.SetText( value ) );
          } ),
          (Parsing.XmlHelper.ElementHandler)null );
      }

      /// <summary>
      /// One value serves every index; an index past the end repeats the last value; an empty array
      /// gives 0. Example: [3, 5] gives 3 for index 0, 5 for index 1 and 5 for index 4.
      /// </summary>
      internal static double GetValueAt( int index, double[] values ) {
        var value = 0.0;
        // A single value is returned before the index is checked, so it is shared by every node.
        if ( values.Length == 1 )
          return values[ 0 ];
        // Within range returns the value at that index.
        if ( index < values.Length )
          value = values[ index ];
        else if ( values.Length != 0 )
          return values[ values.Length - 1 ];
        return value;
      }
    }

    /// <summary>
    /// Editable list of placements for the grid's collection editor, raising insert, remove and
    /// swap events as rows change.
    /// </summary>
    public class AssociatedNodeCollection : IObjectCollection, IEnumerable<IGridObject> {
      private readonly ObjectReferenceProperty owner;
      /// <summary>
      /// Insertion order is preserved and is the order used in XML and in
      /// GetAssociatedNodeLocations.
      /// </summary>
      private readonly List<AssociatedNodeAutoCreateDefinition> items = new List<AssociatedNodeAutoCreateDefinition>();
      /// <summary>
      /// Wrapper element that holds the placement elements in XML.
      /// </summary>
      private const string CollectionElementName = "AssociatedNodeReferences";

      public AssociatedNodeCollection( ObjectReferenceProperty owner ) {
        this.owner = owner;
      }

      private ObjectReferenceProperty GetOwner() {
        return this.owner;
      }

      private List<AssociatedNodeAutoCreateDefinition> GetItems() {
        return this.items;
      }

      /// <summary>
      /// Appends a placement owned by the same column and reports it at the last index.
      /// </summary>
      public IGridObject AddNew() {
        var item = new AssociatedNodeAutoCreateDefinition( this.GetOwner() );
        this.GetItems().Add( item );
        this.RowInserted?.Invoke( this, new RowInsertedArgs( item, this.Count - 1 ) );
        return item;
      }

      /// <summary>
      /// Requires an AssociatedNodeAutoCreateDefinition; the cast throws InvalidCastException for
      /// any other IGridObject. Returns null as the change context.
      /// </summary>
      public object Insert( int index, IGridObject item, object context ) {
        this.GetItems().Insert( index, (AssociatedNodeAutoCreateDefinition)item );
        this.RowInserted?.Invoke( this, new RowInsertedArgs( item, index ) );
        return null;
      }

      /// <summary>
      /// Requires an AssociatedNodeAutoCreateDefinition; RowRemoved is raised even when the item
      /// was not in the list.
      /// </summary>
      public object Remove( IGridObject item, object context ) {
        this.GetItems().Remove( (AssociatedNodeAutoCreateDefinition)item );
        this.RowRemoved?.Invoke( this, new RowRemovedArgs( item ) );
        return null;
      }

      /// <summary>
      /// Both indexes must be in range; the list indexer throws otherwise, before the event is
      /// raised.
      /// </summary>
      public void Swap( int first, int second ) {
        var item = this.GetItems()[ first ];
        this.GetItems()[ first ] = this.GetItems()[ second ];
        this.GetItems()[ second ] = item;
        this.RowsSwapped?.Invoke( this, new RowsSwappedArgs( first, second ) );
      }

      public int Count {
        get {
          return this.GetItems().Count;
        }
      }

      /// <summary>
      /// Format text with one placeholder for the collection editor.
      /// </summary>
      public string CollectionNameFormat {
        get {
          return "Auto-Created Object Associated Node Placement - {0}";
        }
      }

      /// <summary>
      /// Names never change, so handlers are neither stored nor raised.
      /// </summary>
      public event EventHandler CollectionNameChanged {
        add {
        }
        remove {
        }
      }

      public IGridObject this[ int index ] {
        get {
          return this.GetItems()[ index ];
        }
      }

      public void FinishEdits() {
      }

      public bool CanAdd {
        get {
          return true;
        }
      }

      public bool CanRemove {
        get {
          return true;
        }
      }

      /// <summary>
      /// Identifies the collection by its owning column.
      /// </summary>
      public object KeyObject {
        get {
          return this.GetOwner();
        }
      }

      /// <summary>
      /// Handlers of Deleted, raised when the owning column is removed.
      /// </summary>
      private event EventHandler deleted;

      /// <summary>
      /// Adding a handler also subscribes to the owner's PropertyRemoved event, and removing one
      /// unsubscribes, so Deleted fires when the owner raises that event.
      /// </summary>
      public event EventHandler Deleted {
        add {
          this.GetOwner().PropertyRemoved += this.OnOwnerRemoved;
          this.deleted += value;
        }
        remove {
          this.GetOwner().PropertyRemoved -= this.OnOwnerRemoved;
          this.deleted -= value;
        }
      }

      /// <summary>
      /// Forwards the owner's removal as this collection's Deleted event.
      /// </summary>
      private void OnOwnerRemoved( object sender, EventArgs e ) {
        this.deleted?.Invoke( this, EventArgs.Empty );
      }

      public event EventHandler<RowInsertedArgs> RowInserted;

      public event EventHandler<RowRemovedArgs> RowRemoved;

      public event EventHandler<RowsSwappedArgs> RowsSwapped;

      /// <summary>
      /// The list enumerator is boxed and cast; this works because the enumerator interface is
      /// covariant for reference types.
      /// </summary>
      public IEnumerator<IGridObject> GetEnumerator() {
        return (IEnumerator<IGridObject>)this.GetItems().GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator() {
        return this.GetItems().GetEnumerator();
      }

      /// <summary>
      /// True when any placement has a linked setting.
      /// </summary>
      internal bool HasAssociatedNodes() {
        foreach ( var item in this.GetItems() )
          if ( item.HasValues() )
            return true;

        return false;
      }

      /// <summary>
      /// Forwards to each placement in list order.
      /// </summary>
      internal void Refresh( ReferenceKind kind ) {
        foreach ( var item in this.GetItems() )
          item.Refresh( kind );
      }

      internal void RefreshForTable( Table2 table, ChangeKind change ) {
        foreach ( var item in this.GetItems() )
          item.RefreshForTable( table, change );
      }

      internal void RefreshForTableColumn( Table2 table, PropertyDefinition column, ChangeKind change ) {
        foreach ( var item in this.GetItems() )
          item.RefreshForTableColumn( table, column, change );
      }

      internal void RefreshForProperty( PropertyDefinition property, ChangeKind change ) {
        foreach ( var item in this.GetItems() )
          item.RefreshForProperty( property, change );
      }

      /// <summary>
      /// An empty collection writes nothing, so a file without the element loads as an empty
      /// collection.
      /// </summary>
      internal void WriteXml( XmlWriter writer, XmlWriteContext context ) {
        if ( this.Count == 0 ) return;
        writer.WriteStartElement( CollectionElementName );
        foreach ( var item in this.GetItems() )
          item.WriteXml( writer, context );
        writer.WriteEndElement();
      }

      /// <summary>
      /// Reads children of the wrapper element and appends each recognised placement to the
      /// existing items; the list is not cleared first. Returns the helper's result, which
      /// ReadXmlBody uses to decide whether the element was handled.
      /// </summary>
      internal bool ReadXml( XmlReader reader, LoadContext context ) {
        return Parsing.XmlHelper.A( reader, CollectionElementName, (Parsing.XmlHelper.ElementReadAction)null,
          new Parsing.XmlHelper.ElementHandler( element => {
            var item = AssociatedNodeAutoCreateDefinition.TryRead( reader, context, this.GetOwner() );
            if ( item != null ) {
              this.GetItems().Add( item );
              return true;
            }
            return false;
          } ) );
      }
    }

    /// <summary>
    /// A node name paired with its location; equality compares both, the name by exact string
    /// match.
    /// </summary>
    public struct AssociatedNodeLocationResult : IEquatable<AssociatedNodeLocationResult> {
      private string nodeName;
      private Location2 location;

      public AssociatedNodeLocationResult( string nodeName, Location2 location ) {
        this.nodeName = nodeName;
        this.location = location;
      }

      public string GetNodeName() {
        return this.nodeName;
      }

      public void SetNodeName( string value ) {
        this.nodeName = value;
      }

      public Location2 GetLocation() {
        return this.location;
      }

      public void SetLocation( Location2 value ) {
        this.location = value;
      }

      /// <summary>
      /// Text such as "GetAssociatedNodeLocationsResult { NodeName = N1, Location = ... }".
      /// </summary>
      public override string ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append( "GetAssociatedNodeLocationsResult" );
        builder.Append( " { " );
        if ( this.AppendMembers( builder ) )
          builder.Append( ' ' );
        builder.Append( '}' );
        return builder.ToString();
      }

      private bool AppendMembers( StringBuilder builder ) {
        builder.Append( "NodeName = " );
        builder.Append( this.GetNodeName() );
        builder.Append( ", Location = " );
        builder.Append( this.GetLocation().ToString() );
        return true;
      }

      public static bool operator !=( AssociatedNodeLocationResult left, AssociatedNodeLocationResult right ) {
        return !( left == right );
      }

      public static bool operator ==( AssociatedNodeLocationResult left, AssociatedNodeLocationResult right ) {
        return left.Equals( right );
      }

      /// <summary>
      /// Combines both hashes with a fixed multiplier so equal values hash alike; a null name
      /// hashes through the default comparer.
      /// </summary>
      public override int GetHashCode() {
        return EqualityComparer<string>.Default.GetHashCode( this.nodeName ) * -1521134295
            + EqualityComparer<Location2>.Default.GetHashCode( this.location );
      }

      /// <summary>
      /// Only boxed results of this struct can be equal.
      /// </summary>
      public override bool Equals( object obj ) {
        return obj is AssociatedNodeLocationResult && this.Equals( (AssociatedNodeLocationResult)obj );
      }

      /// <summary>
      /// Both the name and the location must match.
      /// </summary>
      public bool Equals( AssociatedNodeLocationResult other ) {
        return (EqualityComparer<string>.Default.Equals( this.nodeName, other.nodeName )
            && (EqualityComparer<Location2>.Default.Equals( this.location, other.location )));
      }

      /// <summary>
      /// Allows tuple-style deconstruction into name and location.
      /// </summary>
      public void Deconstruct( out string nodeName, out Location2 location ) {
        nodeName = this.GetNodeName();
        location = this.GetLocation();
      }
    }

    /// <summary>
    /// Reference from the owner to a node-capable column of the same set, held both as a resolved
    /// column and as its name so that unresolved text can be shown, saved and retried.
    /// </summary>
    private class NodeReferenceProperty {
      private readonly string caption;
      private readonly ObjectReferenceProperty owner;
      /// <summary>
      /// Resolved column, or null when the name is blank or unknown.
      /// </summary>
      private PropertyDefinition nodeProperty;
      /// <summary>
      /// Name as entered; the resolved column's name takes over in GetNodeName.
      /// </summary>
      private string nodeName;
      /// <summary>
      /// Resolution error text, reported to the owner's HXD under this reference's caption.
      /// </summary>
      private string error;

      public NodeReferenceProperty( ObjectReferenceProperty owner, string caption ) {
        this.owner = owner;
        this.caption = caption;
      }

      public ObjectReferenceProperty GetOwner() {
        return this.owner;
      }

      public PropertyDefinition GetNodeObject() {
        return this.nodeProperty;
      }

      private void SetNodeObject( PropertyDefinition property ) {
        this.nodeProperty = property;
      }

      /// <summary>
      /// Sets the column directly and takes its name; a null property throws at .Name.
      /// </summary>
      public void SetNodeReference( PropertyDefinition property ) {
        this.SetNodeObject( property );
        this.nodeName = this.GetNodeObject().Name;
        this.error = null;
      }

      /// <summary>
      /// Resolves the stored name on first use when no column is held yet.
      /// </summary>
      private void EnsureResolved() {
        if ( this.GetNodeObject() == null
        &&   string.IsNullOrWhiteSpace( this.nodeName ) == false )
          this.Resolve( this.nodeName );
      }

      /// <summary>
      /// Resolves first, then compares the instance's definition from Bv() with the column by
      /// reference.
      /// </summary>
      public bool IsLinkedTo( PropertyInstance instance ) {
        this.EnsureResolved();
        return this.GetNodeObject() != null && ReferenceEquals( instance.Bv(), this.GetNodeObject() );
      }

      /// <summary>
      /// Prefers the column's current name, so renames show through; never null.
      /// </summary>
      public string GetNodeName() {
        if ( this.GetNodeObject() != null )
          return this.GetNodeObject().Name;
        return this.nodeName ?? string.Empty;
      }

      public void SetNodeName( string value ) {
        this.Resolve( value );
      }

      private void Reresolve() {
        this.Resolve( this.GetNodeName() );
      }

      /// <summary>
      /// Clears the column and error, stores name, and looks the name up in the owner's duy; only
      /// the exact types ObjectReferenceProperty, ContainerElement and
      /// SequenceDestinationDefinition are accepted.
      /// </summary>
      private void Resolve( string name ) {
        this.SetNodeObject( null );
        this.error = null;
        this.nodeName = name;

        // A blank name is valid and leaves no column and no error.
        if ( string.IsNullOrWhiteSpace( this.nodeName ) == false ) {
          var property = this.GetOwner().duy.A( this.nodeName, RuleOrigin.Cod );
          // Exact type tests, so subclasses of these column types are rejected.
          if ( property != null )
            if ( property.GetType() == typeof( ObjectReferenceProperty )
            ||   property.GetType() == typeof( ContainerElement )
            ||   property.GetType() == typeof( SequenceDestinationDefinition ) )
              this.SetNodeObject( property );

          // A non-blank name that is unknown or has another type gives the "not recognized" error,
          // for example "'Dock' not recognized as a valid node property name."
          if ( this.GetNodeObject() == null )
            this.error = string.Format( "'{0}' not recognized as a valid node property name.", this.nodeName );
        }

        // Reported only when the owner is attached to an HXD; B marks the error, b clears it.
        if ( this.GetOwner().HXD != null ) {
          if ( this.error != null )
            this.GetOwner().HXD.B( (IGridObject)this.GetOwner(), this.caption );
          else
            this.GetOwner().HXD.b( (IGridObject)this.GetOwner(), this.caption );
        }
      }

      public string GetNodeError() {
        return this.error;
      }

      /// <summary>
      /// Reads the row's node: from an ObjectNameProperty cell through HzA when it is a
      /// FacilityNode, or from a NodeProperty cell through bK(); an error, no column or any other
      /// cell type gives fallback.
      /// </summary>
      public FacilityNode GetNode( TableRow row, FacilityNode fallback ) {
        if ( this.error != null ) return fallback;
        if ( this.GetNodeObject() != null ) {
          // The column's dup value indexes the row's cells.
          var instance = row[ this.GetNodeObject().dup ];
          if ( instance is ObjectNameProperty nameProperty )
            return nameProperty.HzA as FacilityNode;
          if ( instance is NodeProperty nodeProperty )
            return nodeProperty.bK();
        }
        return fallback;
      }

      /// <summary>
      /// Writes the node's InstanceName into the row's cell only when the cell does not already
      /// hold that node; an error or missing column does nothing.
      /// </summary>
      public void SetNode( TableRow row, FacilityNode node ) {
        if ( this.error != null ) return;
        if ( this.GetNodeObject() != null ) {
          var instance = row[ this.GetNodeObject().dup ];
          // An ObjectNameProperty cell is compared through bL() and handled before the
          // NodeProperty case.
          if ( instance is ObjectNameProperty nameProperty && !ReferenceEquals( nameProperty.bL(), node ) ) {
            nameProperty.HXJ = node.InstanceName;
            return;
          }
          if ( instance is NodeProperty nodeProperty && !ReferenceEquals( nodeProperty.bK(), node ) )
            nodeProperty.HXJ = node.InstanceName;
        }
      }

      public override string ToString() {
        return this.GetNodeName();
      }

      /// <summary>
      /// Re-resolves by current name on an indirect refresh or while in error; a resolved column
      /// renamed elsewhere is found again under its new name.
      /// </summary>
      public void Refresh( ReferenceKind kind ) {
        if ( kind == ReferenceKind.Indirect
        ||   this.error != null )
          this.Reresolve();
      }

      /// <summary>
      /// Both column and property changes re-resolve when they concern the held column or while in
      /// error.
      /// </summary>
      public void RefreshForTableColumn( Table2 table, PropertyDefinition column, ChangeKind change ) {
        if ( ReferenceEquals( this.GetNodeObject(), column )
        ||   this.error != null )
          this.Reresolve();
      }

      public void RefreshForProperty( PropertyDefinition property, ChangeKind change ) {
        if ( ReferenceEquals( this.GetNodeObject(), property )
        ||   this.error != null )
          this.Reresolve();
      }
    }

    /// <summary>
    /// Numeric setting: literals are parsed with the invariant culture, unparsed text never falls
    /// back to a value, and linked cells are read as real numbers.
    /// </summary>
    private sealed class DoubleValueProperty : ValueProperty<NumericPropertyDefinition, NumericProperty, double?, double> {
      public DoubleValueProperty( ObjectReferenceProperty owner, Func<string> caption, ValuePurpose purpose, bool allowsRelatedTable = false, IGridObject errorNotificationObject = null ) : base( owner, caption, purpose, allowsRelatedTable, errorNotificationObject ) { }
      /// <summary>
      /// A null value formats as null so GetText falls through to the linked name or raw text.
      /// </summary>
      protected override string FormatNullableValue( double? value ) { return value?.ToString( CultureInfo.InvariantCulture ); }
      protected override string FormatValue( double value ) { return value.ToString( CultureInfo.InvariantCulture ); }
      /// <summary>
      /// An unset value converts to 0.
      /// </summary>
      protected override double Convert( double? value ) { return value ?? 0; }
      /// <summary>
      /// NumberStyles.Any with the invariant culture accepts forms such as "1.5", "1,000" (as 1000)
      /// and "2e3"; anything else is tried as a column name.
      /// </summary>
      protected override bool TryParse( string text, out double? value ) { value = null; if ( double.TryParse( text, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsed ) ) { value = parsed; return true; } return false; }
      /// <summary>
      /// Unparsable text that names no column stays an error.
      /// </summary>
      protected override bool FallbackToDefaultValue { get { return false; } }
      protected override double? FallbackValueFrom( string text ) { return null; }
      /// <summary>
      /// A cell that is not a NumericProperty yields the fallback.
      /// </summary>
      protected override double GetValueFromProperty( PropertyInstance instance, double fallback ) { return ( instance as NumericProperty )?.GetRealValue() ?? fallback; }
    }

    /// <summary>
    /// Text setting: nothing parses, so text is first tried as a column name and otherwise kept as
    /// a literal string.
    /// </summary>
    private sealed class StringValueProperty : ValueProperty<PropertyDefinition, PropertyInstance, string, string> {
      public StringValueProperty( ObjectReferenceProperty owner, Func<string> caption, ValuePurpose purpose, bool allowsRelatedTable = false, IGridObject errorNotificationObject = null ) : base( owner, caption, purpose, allowsRelatedTable, errorNotificationObject ) { }
      protected override string FormatNullableValue( string value ) { return value; }
      protected override string FormatValue( string value ) { return value; }
      /// <summary>
      /// Null converts to the empty string.
      /// </summary>
      protected override string Convert( string value ) { return value ?? string.Empty; }
      /// <summary>
      /// Always fails so every non-blank text goes through name lookup.
      /// </summary>
      protected override bool TryParse( string text, out string value ) { value = null; return false; }
      /// <summary>
      /// Text that names no column becomes the literal value, so this setting never reports the
      /// "not recognized" error. Example: "Dock" with no "Dock" column resolves to the single value
      /// "Dock".
      /// </summary>
      protected override bool FallbackToDefaultValue { get { return true; } }
      protected override string FallbackValueFrom( string text ) { return text; }
      /// <summary>
      /// A linked cell's text, or the fallback when that text is null.
      /// </summary>
      protected override string GetValueFromProperty( PropertyInstance instance, string fallback ) { return instance.HXJ ?? fallback; }
    }

    /// <summary>
    /// A setting that holds either a parsed literal or a link to a column, resolved per row. When
    /// allowsRelatedTable is true and the owner's ba() holds, a "Table.Column" text links a column
    /// of a related table, and each related row supplies one value.
    /// </summary>
    private abstract class ValueProperty<TDefinition, TInstance, TValue, TResult>
      where TDefinition : PropertyDefinition
      where TInstance : PropertyInstance {
      private readonly ObjectReferenceProperty owner;
      private readonly Func<string> caption;
      private readonly bool allowsRelatedTable;
      private readonly ValuePurpose purpose;
      private readonly IGridObject errorNotificationObject;
      /// <summary>
      /// Parsed literal; default when the setting is blank, linked or in error.
      /// </summary>
      private TValue value;
      /// <summary>
      /// Values returned directly by ResolveValues; null when the setting is linked, blank or in
      /// error.
      /// </summary>
      private TResult[] values;
      /// <summary>
      /// Linked column, or null when the text is a literal or unknown.
      /// </summary>
      private TDefinition linkedProperty;
      /// <summary>
      /// Text as last set, kept even when it resolves to nothing.
      /// </summary>
      private string text;
      /// <summary>
      /// Error text, reported through the owner's HXD under the current caption.
      /// </summary>
      private string error;
      /// <summary>
      /// Shown by ToString for blank values when the owner's ba() is true.
      /// </summary>
      private const string BlankSymbol = "□";

      protected abstract string FormatNullableValue( TValue value );
      protected abstract string FormatValue( TResult value );
      protected abstract TResult Convert( TValue value );
      protected abstract bool TryParse( string text, out TValue value );
      protected abstract TValue FallbackValueFrom( string text );
      protected abstract TResult GetValueFromProperty( PropertyInstance instance, TResult fallback );

      public ValueProperty( ObjectReferenceProperty owner, Func<string> caption, ValuePurpose purpose, bool allowsRelatedTable = false, IGridObject errorNotificationObject = null ) {
        this.owner = owner;
        this.caption = caption;
        this.purpose = purpose;
        this.allowsRelatedTable = allowsRelatedTable;
        this.errorNotificationObject = errorNotificationObject;
        this.value = default( TValue );
      }

      /// <summary>
      /// Stores a literal directly, dropping any link and error, without reporting to HXD or
      /// raising a notification.
      /// </summary>
      public void SetValue( TValue newValue ) {
        this.value = newValue;
        this.values = new TResult[] { Convert( newValue ) };
        this.text = FormatNullableValue( this.value );
        this.linkedProperty = default( TDefinition );
        this.error = null;
      }

      /// <summary>
      /// Non-default only for a literal, so callers use it to tell fixed values from links.
      /// </summary>
      public TValue CurrentValue {
        get { return this.value; }
      }

      internal TDefinition LinkedObject {
        get { return this.linkedProperty; }
      }

      /// <summary>
      /// Null without a link; "Table.Column" when related tables are allowed, the owner and column
      /// both report ba() and the column has an HXb; otherwise the bare column name. SetText
      /// accepts both forms back.
      /// </summary>
      internal string LinkedName {
        get {
          if ( this.linkedProperty == null ) return null;
          // The qualified form lets RefreshValue re-resolve a related-table link through SetText's
          // path parsing.
          if ( this.allowsRelatedTable && this.owner.ba() && this.linkedProperty.ba() && this.linkedProperty.HXb != null )
            return this.linkedProperty.HXb.Name + "." + this.linkedProperty.Name;
          return this.linkedProperty.Name;
        }
      }

      /// <summary>
      /// True for any resolved link, literal values excluded.
      /// </summary>
      public bool HasLinkedObject() {
        return this.linkedProperty != null;
      }

      protected virtual bool FallbackToDefaultValue {
        get { return false; }
      }

      /// <summary>
      /// Precedence: formatted literal, then linked name, then raw text, then empty. Example: 2.5
      /// gives "2.5"; an unknown "Speed" gives "Speed".
      /// </summary>
      public string GetText() {
        return FormatNullableValue( this.value ) ?? this.LinkedName ?? this.text ?? string.Empty;
      }

      /// <summary>
      /// Resets all state and resolves newText as a literal, a column of the same set, or a
      /// related-table column, in that order, then reports the error state to HXD and raises the
      /// duy notification for this setting's purpose.
      /// </summary>
      public void SetText( string newText ) {
        // Previous text and error are kept for the notification and for suppressing a repeated
        // error.
        var previousText = this.text;
        var previousError = this.error;
        this.value = default( TValue );
        this.values = null;
        this.linkedProperty = default( TDefinition );
        this.error = null;
        this.text = newText;

        // Blank text leaves the setting empty and without error.
        if ( !string.IsNullOrWhiteSpace( this.text ) ) {
          // A parsed literal skips name lookup entirely.
          if ( TryParse( this.text, out var parsed ) ) {
            this.value = parsed;
            this.values = new TResult[] { Convert( parsed ) };
          }
          else {
            this.value = default( TValue );
            this.values = null;
            // The owner's duy looks up the name; only a column of exactly TDefinition is accepted.
            var candidate = this.owner.duy?.A( this.text, RuleOrigin.Cod ) as TDefinition;
            if ( candidate != null && candidate.GetType() == typeof( TDefinition ) )
              this.linkedProperty = candidate;

            // A two-member path such as "Stops.X" finds table "Stops" among the owner's parent
            // tables and column "X" in it, replacing any same-set match; any other path shape or a
            // parse error (a() not null) is ignored.
            if ( this.allowsRelatedTable && this.owner.ba() ) {
              var path = ExpressionParser.A( this.text, (List<Token2>)null );
              if ( path.a() == null ) {
                // Both path items must be of kind Member1.
                if ( path.A()?.Length == 2 && path.A()[ 0 ].Kind == ItemState.Member1 && path.A()[ 1 ].Kind == ItemState.Member1 ) {
                  var table = this.owner.HXb?.Parent.GetTables().FindTable( path.A()[ 0 ].Text );
                  if ( table != null )
                    this.linkedProperty = table.GetScopeContext().GetPropertyColumns().A( path.A()[ 1 ].Text, RuleOrigin.Cod ) as TDefinition;
                }
              }
            }

            // Only settings that fall back to a default keep unknown text as a literal; see
            // StringValueProperty.
            if ( this.linkedProperty == null && this.FallbackToDefaultValue ) {
              this.value = FallbackValueFrom( this.text );
              this.values = new TResult[] { Convert( this.value ) };
            }
          }

          // An unset value and no link means the text was not understood. A parsed 0 is a non-null
          // double? and does not count as unset.
          if ( EqualityComparer<TValue>.Default.Equals( this.value, default( TValue ) ) && this.linkedProperty == null )
            this.error = string.Format( "'{0}' not recognized as a valid number or numeric property name.", this.text );
        }

        // Nothing is reported or raised while the owner is not attached to an HXD.
        if ( this.owner.HXD != null ) {
          if ( this.error != null )
            this.owner.HXD.B( this.errorNotificationObject ?? (IGridObject)this.owner, this.caption() );
          else
            this.owner.HXD.b( this.errorNotificationObject ?? (IGridObject)this.owner, this.caption() );

          // Notifications are raised with a null context.
          object context = null;
          // Skipped only when the same error text repeats, so editing one bad value into another
          // equally bad value raises nothing, while a change into or out of error always notifies.
          if ( !( this.error != null && previousError != null && string.Equals( this.error, previousError ) ) ) {
            // Each purpose maps to a different duy method; the constructor's choice of purpose
            // therefore decides which notification an edit raises.
            switch ( this.purpose ) {
              case ValuePurpose.Propagate:
                this.owner.duy?.A( this.owner, this.owner.duy, previousText, this.text, context );
                break;
              case ValuePurpose.Assign:
                this.owner.duy?.a( this.owner, this.owner.duy, previousText, this.text, context );
                break;
              case ValuePurpose.Reset:
                this.owner.duy?.B( this.owner, this.owner.duy, previousText, this.text, context );
                break;
              case ValuePurpose.Apply:
                this.owner.duy?.b( this.owner, this.owner.duy, previousText, this.text, context );
                break;
              case ValuePurpose.AssignOnCreate:
                this.owner.duy?.C( this.owner, this.owner.duy, previousText, this.text, context );
                break;
              case ValuePurpose.Notify:
                this.owner.duy?.c( this.owner, this.owner.duy, previousText, this.text, context );
                break;
            }
          }
        }
      }

      /// <summary>
      /// Parse or lookup error, shown on grid rows.
      /// </summary>
      public string ValueError {
        get { return this.error; }
      }

      /// <summary>
      /// Resolves one value for row: fallback when in error or unresolved, the converted literal
      /// when fixed, or the linked cell's value (propertyFallback if not convertible). The link is
      /// read only when it is in the owner's own table and its dup index is within the row.
      /// </summary>
      public TResult ResolveValue( TableRow row, TResult fallback, TResult propertyFallback ) {
        if ( this.error != null ) return fallback;
        // A literal wins over any row data.
        if ( this.value != null ) return Convert( this.value );
        // Related-table links are not read here; they resolve only through ResolveValues.
        if ( this.linkedProperty != null
        &&   ReferenceEquals( this.owner.HXb, this.linkedProperty.HXb )
        &&   this.linkedProperty.dup >= 0
        &&   this.linkedProperty.dup < row.Count ) {
          var instance = row[ this.linkedProperty.dup ];
          if ( ReferenceEquals( instance.Bv(), this.linkedProperty ) )
            return GetValueFromProperty( instance, propertyFallback );
        }
        return fallback;
      }

      /// <summary>
      /// Resolves all values for row: empty when in error, the single literal when fixed, one value
      /// from the row for a same-table link, or one value per related row for a related-table link;
      /// otherwise empty.
      /// </summary>
      public TResult[] ResolveValues( TableRow row ) {
        if ( this.error != null ) return Array.Empty<TResult>();
        if ( this.values != null ) return this.values;
        // Also matches when neither the owner nor the link has an HXb, giving a single default
        // value.
        if ( ReferenceEquals( this.owner.HXb, this.linkedProperty?.HXb ) )
          return new TResult[] { this.ResolveValue( row, default( TResult ), default( TResult ) ) };

        // Related rows are found through the first foreign key in the linked table whose parent
        // table is the owner's and which has a parent column; the rows come from the row's
        // TableEditor in its order.
        if ( this.allowsRelatedTable && this.owner.ba() && this.linkedProperty != null ) {
          var ownerTable = this.owner.HXb;
          var linkedTable = this.linkedProperty.HXb;
          if ( ownerTable != null && linkedTable != null ) {
            foreach ( var column in linkedTable.GetScopeContext().GetPropertyColumns() ) {
              if ( column is ForeignKeyProperty key && ReferenceEquals( key.ParentTable, ownerTable ) && key.ParentColumn != null ) {
                // A row whose dvn is not a TableEditor yields no related rows, so the search
                // continues with the next key.
                var rows = ( row.dvn as TableEditor )?.GetEditor( row, key );
                if ( rows != null ) {
                  var results = new TResult[ rows.Count ];
                  var index = 0;
                  foreach ( TableRow relatedRow in rows ) {
                    results[ index ] = GetValueFromProperty( relatedRow[ this.linkedProperty.dup ], default( TResult ) );
                    index++;
                  }
                  return results;
                }
              }
            }
          }
        }
        return Array.Empty<TResult>();
      }

      /// <summary>
      /// Writes a value back into a linked column; a literal or unset setting writes nothing. With
      /// index and a related-table link, the related row at that index is written; otherwise the
      /// row's own cell is written when it is numeric.
      /// </summary>
      public void SetRowValue( TValue newValue, TableRow row, int? index = default ) {
        // Only links can be written back.
        if ( this.linkedProperty == null ) return;

        // Requires an index; without one the same-table path below is taken even for a
        // related-table link.
        if ( this.allowsRelatedTable && this.owner.ba() && index.HasValue ) {
          var ownerTable = this.owner.HXb;
          var linkedTable = this.linkedProperty.HXb;
          if ( ownerTable != null && linkedTable != null && !ReferenceEquals( ownerTable, linkedTable ) ) {
            foreach ( var column in linkedTable.GetScopeContext().GetPropertyColumns() ) {
              if ( column is ForeignKeyProperty key && ReferenceEquals( key.ParentTable, ownerTable ) && key.ParentColumn != null ) {
                var rows = ( row.dvn as TableEditor )?.GetEditor( row, key );
                if ( rows != null && index.Value >= 0 && index.Value < rows.Count ) {
                  var instance = rows[ index.Value ][ this.linkedProperty.dup ] as TInstance;
                  if ( instance != null )
                    instance.HXJ = FormatNullableValue( newValue );
                }
              }
            }
            // Returns after the related-table search even when no key matched or the index was out
            // of range, so a related link never writes to the owner's own row.
            return;
          }
        }

        // The cell is updated only when its text differs, so unchanged values raise no edit.
        var numeric = row[ this.linkedProperty.dup ] as NumericProperty;
        if ( numeric != null ) {
          var formatted = FormatNullableValue( newValue );
          if ( numeric.HXJ != formatted )
            numeric.HXJ = formatted;
        }
      }

      /// <summary>
      /// Writes one value per related row in order for a related-table link; pairs are zipped, so
      /// surplus values or rows are ignored. Example: three rows and two values update the first
      /// two rows.
      /// </summary>
      public void SetRowValues( IEnumerable<TResult> newValues, TableRow row ) {
        if ( this.allowsRelatedTable && this.owner.ba() ) {
          var ownerTable = this.owner.HXb;
          var linkedTable = this.linkedProperty?.HXb;
          if ( ownerTable != null && linkedTable != null && this.linkedProperty != null ) {
            foreach ( var column in linkedTable.GetScopeContext().GetPropertyColumns() ) {
              if ( column is ForeignKeyProperty key && ReferenceEquals( key.ParentTable, ownerTable ) && key.ParentColumn != null ) {
                var rows = ( row.dvn as TableEditor )?.GetEditor( row, key );
                if ( rows != null ) {
                  // Values are formatted by FormatValue, for doubles with the invariant culture.
                  foreach ( var (relatedRow, item) in ( (IEnumerable<TableRow>)rows ).Zip( newValues, ( r, v ) => ( r, v ) ) ) {
                    var instance = relatedRow[ this.linkedProperty.dup ] as TInstance;
                    if ( instance != null )
                      instance.HXJ = FormatValue( item );
                  }
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// True when the instance's definition is the linked column, or the instance is an
      /// IGanttRowInfo whose definition lives in the linked column's table.
      /// </summary>
      public bool IsLinkedTo( PropertyInstance instance ) {
        if ( instance != null && this.linkedProperty != null ) {
          if ( ReferenceEquals( instance.Bv(), this.linkedProperty ) )
            return true;
          // The second test matches by table, so any such row info of that table counts.
          if ( instance is IGanttRowInfo && ReferenceEquals( instance.Bv().HXb, this.linkedProperty.HXb ) )
            return true;
        }
        return false;
      }

      /// <summary>
      /// True only for a resolved link whose column belongs to table.
      /// </summary>
      public bool IsInTable( Table2 table ) {
        return this.linkedProperty != null && table != null && ReferenceEquals( this.linkedProperty.HXb, table );
      }

      /// <summary>
      /// Placement summaries use this: non-blank text as is, otherwise "0", or "□" when the owner
      /// reports ba().
      /// </summary>
      public override string ToString() {
        if ( !string.IsNullOrWhiteSpace( this.GetText() ) )
          return this.GetText();
        if ( !( this.owner?.ba() ?? false ) )
          return "0";
        return BlankSymbol;
      }

      /// <summary>
      /// Re-sets the current text, which re-resolves a link under its current name; only indirect
      /// refreshes or errors trigger it.
      /// </summary>
      public void RefreshValue( ReferenceKind kind ) {
        if ( kind == ReferenceKind.Indirect || this.error != null )
          this.SetText( this.GetText() );
      }

      /// <summary>
      /// Re-resolves on a default-kind change to the table of a related-table link or while in
      /// error; an unlinked setting also re-resolves on a CmE change, so a table that now supplies
      /// its name can be found.
      /// </summary>
      public void RefreshForTable( Table2 table, ChangeKind change ) {
        if ( ( change == default( ChangeKind ) && this.allowsRelatedTable && ReferenceEquals( this.linkedProperty?.HXb, table ) )
        ||   this.error != null ) {
          this.SetText( this.GetText() );
          return;
        }
        // Settings holding a link are not re-resolved by CmE changes.
        if ( change == ChangeKind.CmE && this.linkedProperty == null )
          this.SetText( this.GetText() );
      }

      /// <summary>
      /// Re-resolves when the changed column is the link or while in error; the property version
      /// below uses the same test.
      /// </summary>
      public void RefreshForTableColumn( Table2 table, PropertyDefinition column, ChangeKind change ) {
        if ( ReferenceEquals( this.linkedProperty, column ) || this.error != null )
          this.SetText( this.GetText() );
      }

      public void RefreshForProperty( PropertyDefinition property, ChangeKind change ) {
        if ( ReferenceEquals( this.linkedProperty, property ) || this.error != null )
          this.SetText( this.GetText() );
      }

      /// <summary>
      /// Writes newValue as invariant text into instance only when this setting is in error and its
      /// text equals the instance's name, letting an object supply values for columns named before
      /// they could be resolved.
      /// </summary>
      public void ApplyToProperty( PropertyInstance instance, double newValue ) {
        if ( this.ValueError != null && this.GetText() == instance.Name )
          instance.HXJ = newValue.ToString( CultureInfo.InvariantCulture );
      }

      /// <summary>
      /// Selects the duy notification that SetText raises; the constructors pass the purpose for
      /// each setting.
      /// </summary>
      public enum ValuePurpose {
        Assign = 0,
        AssignOnCreate = 1,
        Reset = 2,
        Apply = 3,
        Propagate = 4,
        Notify = 5,
      }
    }

    /// <summary>
    /// Placement coordinate system. Cartesian is value 0, so it is the initial type for columns and
    /// placements and the type assumed when no LocationType attribute is read.
    /// </summary>
    [System.Reflection.Obfuscation( Exclude = true )]
    public enum LocationTypeEnum {
      Cartesian = 0,
      Geographic = 1,
    }
  }
}
