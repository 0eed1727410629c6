/*
 * Defines an entity element with two physical characteristics on top of the agent instance it
 * extends: an optional explicit volume and a density. Both feed two run-time statistics held in
 * the States collection. The volume statistic holds the explicit volume when one is set, otherwise
 * the volume of the element's size, and the density statistic holds that volume times the density.
 * SetVolume, SetDensity and size changes all recompute both statistics through
 * RefreshVolumeStatistics, so they stay consistent whether values come from XML, the property grid
 * or code. At run time the element is represented by a TravelingEntity, and a small SizeChange
 * value carries the old and new size to the size-change handler.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Storage;
using App.Tables;
using Parsing;
using PropertyGrid;
using ValueProviders;
using XmlHelper = Parsing.XmlHelper;
namespace App.Containers;

class VolumetricEntityElement : AgentInstance
{
    #region Element definition properties and variables (including shortcuts to property instances)

    //the following declarations represent the PropertyInstance object associated with each
    //property of this DorvetecElement, and are declared to allow quick indexing without looking up each
    //in the PropertyInstances collection.

    #region Property Instance shortcut references and Get Methods

    private EnumPropertyItem parentCostCenterProperty;
    [System.Runtime.CompilerServices.SpecialName]
    public EnumPropertyItem ParentCostCenterProperty()
    {
        return parentCostCenterProperty;
    }

    private ObjectReferenceProperty initialCostProperty;
    [System.Runtime.CompilerServices.SpecialName]
    public ObjectReferenceProperty InitialCostProperty()
    {
        return initialCostProperty;
    }

    private EnumPropertyItem initialCostRateProperty;
    [System.Runtime.CompilerServices.SpecialName]
    public EnumPropertyItem InitialCostRateProperty()
    {
        return initialCostRateProperty;
    }

    private ExpressionProperty limitProperty;
    [System.Runtime.CompilerServices.SpecialName]
    public ExpressionProperty LimitProperty()
    {
        return limitProperty;
    }

    private ElementFlow flowRef;
    [System.Runtime.CompilerServices.SpecialName]
    public ElementFlow GetFlowRef()
    {
        return flowRef;
    }

    private BooleanProperty attributeRef;
    [System.Runtime.CompilerServices.SpecialName]
    public BooleanProperty GetAttributeRef()
    {
        return attributeRef;
    }

    private ExpressionProperty startNodeRef;
    [System.Runtime.CompilerServices.SpecialName]
    public ExpressionProperty GetStartNodeRef()
    {
        return startNodeRef;
    }

    private ExpressionProperty endNodeRef;
    [System.Runtime.CompilerServices.SpecialName]
    public ExpressionProperty GetEndNodeRef()
    {
        return endNodeRef;
    }
    #endregion

    #endregion

    #region Run-time Switches and properties

    /// <summary>
    /// True only while an explicit volume is set; when false, GetVolume returns null and the volume
    /// statistic mirrors the volume the size gives.
    /// </summary>
    private bool volumeSpecified;
    public const double DefaultScale = 1d;

    [System.Runtime.CompilerServices.SpecialName]
    public VolumeStatistic GetVolumeStatistic() { return (VolumeStatistic)States[11]; }
    [System.Runtime.CompilerServices.SpecialName]
    public DensityStatistic GetDensityStatistic() { return (DensityStatistic)States[12]; }

    #endregion

    #region PropertyValue and Associated Methods For Storage

    /// <summary>
    /// Multiplier from volume to the density statistic; 1.0 is the starting value, and the XML
    /// writer omits the attribute at that value.
    /// </summary>
    private double density = 1.0;

    [System.Runtime.CompilerServices.SpecialName]
    public double? GetVolume()
    {
        if (volumeSpecified)
            return ((StateValueProperty)GetVolumeStatistic()).GetNumericValue();
        return null;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetVolume(double? volume)
    {
        // A null clears the explicit volume; the refresh that follows then overwrites the
        // statistic with the size-derived volume, so no earlier explicit value lingers in it.
        if (!volume.HasValue)
        {
            volumeSpecified = false;
        }
        else
        {
            volumeSpecified = true;
            GetVolumeStatistic().SetNumericValue(volume.Value);
        }
        RefreshVolumeStatistics();
    }

    /// <summary>
    /// The quantity a new piece of this entity starts with: its volume, the explicit one or else
    /// the one its size gives (the volume statistic holds either).
    /// </summary>
    public double GetDefaultSize()
    {
        return ((StateValueProperty)GetVolumeStatistic()).GetNumericValue();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public double GetNormalizedVolume()
    {
        // Ratio of the explicit volume to the volume the size gives, or 1.0 when none is set; for
        // example, an explicit volume of 4 on a size whose volume is 2 gives 2.
        if (!volumeSpecified)
            return 1.0;
        return GetVolume().Value / GetSizeState().GetVolume();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public double GetDensity() { return density; }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetDensity(double value)
    {
        density = value;
        RefreshVolumeStatistics();
    }

    #endregion

    #region XML Methods

    protected override void ReadAttributesFromXml(XmlReader reader, LoadContext context, Dictionary<string, string> attributes)
    {
        base.ReadAttributesFromXml(reader, context, attributes);
        // An element read with DefaultEntity true becomes its FixedDefinition's fixed instance;
        // the writer emits the attribute only for that instance, so the setting round-trips.
        XmlHelper.ReadAttribute(reader, "DefaultEntity", (bool isDefault) => { if (isDefault && ParentDefinition is FixedDefinition definition) definition.SetFixedInstance(this); });
        // Volume and Density go through the setters, so each read refreshes the statistics, and
        // once both are read the density statistic reflects both values.
        XmlHelper.ReadAttribute(reader, "Volume", (double value) => SetVolume(value));
        XmlHelper.ReadAttribute(reader, "Density", (double value) => SetDensity(value));
    }

    protected override void WriteAttributesToXml(XmlWriter writer, XmlWriteContext context)
    {
        base.WriteAttributesToXml(writer, context);
        if (ParentDefinition is FixedDefinition definition && definition.IsFixedInstance(this)) XmlHelper.WriteAttribute(writer, "DefaultEntity", "True");
        // Volume is written only when explicit and Density only when not 1.0. Both use the
        // invariant culture, so the decimal separator does not depend on the machine's locale.
        if (GetVolume() is double volume) XmlHelper.WriteAttribute(writer, "Volume", volume.ToString(CultureInfo.InvariantCulture));
        if (GetDensity() != 1.0) XmlHelper.WriteAttribute(writer, "Density", GetDensity().ToString(CultureInfo.InvariantCulture));
    }

    public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
    {
        // Files older than version 126 get this value on the parent cost center property before
        // the base class applies its own old defaults.
        if (context.GetFileVersion() < 126)
        {
            ParentCostCenterProperty().ValueString = EntityTravelMode.FreeSpaceOnly.ToString();
        }
        base.LoadOldDefaultValuesForLoadFrom(context);
    }
    #endregion

    public VolumetricEntityElement(EntityDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
    {
    }

    protected override int BindPropertyInstanceReferences(int index)
    {
        // Binding continues at the index where the base class stopped. The eight casts assume the
        // property group lists these properties in exactly this order, and a mismatch fails with
        // an InvalidCastException. The returned index lets a subclass bind after these.
        index = base.BindPropertyInstanceReferences(index);
        parentCostCenterProperty = (EnumPropertyItem)propertyGroup[index++];
        initialCostProperty = (ObjectReferenceProperty)propertyGroup[index++];
        initialCostRateProperty = (EnumPropertyItem)propertyGroup[index++];
        limitProperty = (ExpressionProperty)propertyGroup[index++];
        flowRef = (ElementFlow)propertyGroup[index++];
        attributeRef = (BooleanProperty)propertyGroup[index++];
        startNodeRef = (ExpressionProperty)propertyGroup[index++];
        endNodeRef = (ExpressionProperty)propertyGroup[index++];
        return index;
    }

    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
    {
        // Both run-space factories create a TravelingEntity; this one passes no run-space manager,
        // while the dynamic one passes the manager it is given.
        return new TravelingEntity(parent, run, this, null);
    }

    public override Agent2 CreateDynamicRunSpace(ObjectRunSpace parent, SimulationRun run, RunSpaceManager manager)
    {
        return new TravelingEntity(parent, run, this, manager);
    }

    public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.EntityTypeInstance;
    public override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member9;

    #region IScenarioEditable and related methods
    public override GridItemList GetGridPropertyItemList(GridItemList list, PropertyGridContext ctx)
    {
        _ = base.GetGridPropertyItemList(list, ctx);
        var category = list.AddCategory(ResourceStrings.PhysicalCharacteristicsCategory());
        // The null and 1.0 passed after each current value match the values the XML writer omits.
        // Edits go through SetVolume and SetDensity, so the statistics refresh on every change.
        var volumeItem = new PropertyGridItem(ResourceStrings.VolumeDisplayName(), category, GetVolume(), null, PropertyGridFeel.edit, ResourceStrings.VolumeDescription(), new GridPropertyBase<double?>(() => GetVolume(), value => SetVolume(value)));
        list.Add(volumeItem);
        var densityItem = new PropertyGridItem(ResourceStrings.WeightDensityDisplayName(), category, GetDensity(), 1.0, PropertyGridFeel.edit, ResourceStrings.WeightDensityDescription(), new GridPropertyBase<double>(() => GetDensity(), value => SetDensity(value)));
        list.Add(densityItem);
        return list;
    }
    #endregion

    #region Helpers and overrides

    protected override void HandleSizeChanged(SizeChange change, bool notify)
    {
        // Without an explicit volume, the volume statistic follows the new size; with one, only
        // the density statistic is recomputed, from the unchanged explicit volume.
        RefreshVolumeStatistics();
        base.HandleSizeChanged(change, notify);
    }

    private void RefreshVolumeStatistics()
    {
        if (!volumeSpecified)
        {
            // The size-derived volume is stored only when no explicit volume is set, so an
            // explicit volume is never overwritten here.
            GetVolumeStatistic().SetNumericValue(GetSizeState().GetVolume());
        }
        // The density statistic is volume times density; for example, volume 2 and density 3 give
        // 6. It reads the volume statistic, so it works for both explicit and size-derived volume.
        GetDensityStatistic().SetNumericValue(((StateValueProperty)GetVolumeStatistic()).GetNumericValue() * GetDensity());
    }

    #endregion
}

/// <summary>
/// A change of an object's size, as a size-changed handler is given it: the length, width and
/// height the object had and those it has now.
/// </summary>
internal readonly struct SizeChange
{
    /// <summary>
    /// As a readonly struct, the two sizes cannot change after construction, so a handler receiving
    /// a copy sees exactly the sizes it was built with.
    /// </summary>
    public SizeChange(GalteZa.FacilitySize previous, GalteZa.FacilitySize current)
    {
        Previous = previous;
        Current = current;
    }

    /// <summary>The size before the change.</summary>
    public GalteZa.FacilitySize Previous { get; }

    /// <summary>The size after the change.</summary>
    public GalteZa.FacilitySize Current { get; }
}
