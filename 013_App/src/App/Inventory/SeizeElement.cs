/*
 * Holds the bound properties of a seize element: quantity, maximum makespan, and the activities
 * and activity-resources groups, exposed through getters after binding. Its run space is a
 * StatisticsContainerRunSpace.
 */
namespace App.Inventory;

using App.Elements;
using App.Facility;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using AddInRegistry;
using Dorvetec.DorvetecEnums;


internal class SeizeElement : Element
{
    private ExpressionProperty _quantity;
    private ExpressionProperty _maximumMakespan;
    private RepeatGroup _activities;
    private RepeatGroup _activityResources;

    public ExpressionProperty GetQuantity() => _quantity;

    public ExpressionProperty GetMaximumMakespan() => _maximumMakespan;

    public RepeatGroup GetActivities() => _activities;

    public RepeatGroup GetActivityResources() => _activityResources;

    public SeizeElement(SeizeDefinition model, string modelDefinedName, ElementScope scope)
      : base(model, modelDefinedName, scope)
    {
    }

    /// <summary>
    /// Reads four consecutive slots after the base class's, in the same order as SeizeDefinition's
    /// Bw().Add calls. It returns the next free index, so a subclass binding more properties
    /// continues from there.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index)
    {
        index = base.BindPropertyInstanceReferences(index);
        _quantity = (ExpressionProperty)propertyGroup[index++];
        _maximumMakespan = (ExpressionProperty)propertyGroup[index++];
        _activities = (RepeatGroup)propertyGroup[index++];
        _activityResources = (RepeatGroup)propertyGroup[index++];
        return index;
    }

    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentNode, SimulationRun session)
    {
        return new StatisticsContainerRunSpace(parentNode, session, this);
    }

    /// <summary>
    /// Always returns 6.
    /// </summary>
    public override int IconIndex
    {
        get
        {
            return 6;
        }
    }
}
