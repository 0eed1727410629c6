/*
 * Defines a step that removes storage locations. Its only property is an optional repeating list.
 * Each row names a parent storage area, a child location type that defaults to Bin, a child area
 * or child bin linked to that type, and a skip condition. CreateInstance produces
 * StorageLocationRemover objects for use at run time.
 */
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using ValueProviders;

namespace ProcessSteps
{
    /// <summary>
    /// Definition class that is used to create StorageLocationRemover objects at run time.
    /// </summary>

    [StepCategory("Regular")]
    class RemoveStorageLocationsStep : TypedStep<RemoveStorageLocationsStep>
    {
        /// <summary>
        /// Unlike the queue and stock steps, null is passed in place of the exit tuple, and no exit
        /// is renamed.
        /// </summary>
        public RemoveStorageLocationsStep(ModelContext context)
             : base("RemoveStorageLocations", context, null)
        {
            base.n(ResourceStrings.RemoveStorageLocationsStepElementDefinitionDescription);

            RepeatingPropertyDefinition storageLocationRemovals = new("StorageLocationRemovals", this)
            {
                DisplayName = ResourceStrings.StorageLocationRemovalsPropertyDisplayName,
                Description = ResourceStrings.StorageLocationRemovalsPropertyDescription,
                CategoryName = ResourceStrings.DorvetecGeneralName,
                RequiredValue = false
            };
            // The locations group opens expanded and the step logic group below starts collapsed;
            // each property names its group through CategoryName.
            PropertyGroup locationsGroup = new()
            {
                Name = ResourceStrings.LocationsSection,
                Description = ResourceStrings.LocationsSection,
                InitiallyExpanded = true,
            };
            storageLocationRemovals.ChildDefinitions.A(locationsGroup);

            PropertyGroup stepLogicGroup = new()
            {
                Name = ResourceStrings.DorvetecStepLogicName,
                Description = ResourceStrings.DorvetecStepLogicName,
                InitiallyExpanded = false,
            };
            storageLocationRemovals.ChildDefinitions.A(stepLogicGroup);

            // The parent area is not linked to the location type, so unlike the two child
            // references it gets no HXa or switch settings.
            ElementReferenceProperty parentStorageAreaName = new("ParentStorageAreaName", typeof(ChildStorageLocation))
            {
                DisplayName = ResourceStrings.ParentStorageAreaNamePropertyDisplayName,
                Description = ResourceStrings.ParentStorageAreaNamePropertyDescription,
                CategoryName = locationsGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // Default Bin; the two child references below both use this property as their HXa.
            EnumPropertyDefinition childStorageLocationType = new("ChildStorageLocationType", typeof(StorageLocationType))
            {
                DisplayName = ResourceStrings.ChildStorageLocationTypePropertyDisplayName,
                Description = ResourceStrings.ChildStorageLocationTypePropertyDescription,
                CategoryName = locationsGroup.Name,
                DefaultString = StorageLocationType.Bin.ToString()
            };

            ElementReferenceProperty childStorageAreaName = new("ChildStorageAreaName", typeof(ChildStorageLocation))
            {
                DisplayName = ResourceStrings.ChildStorageAreaNamePropertyDisplayName,
                Description = ResourceStrings.ChildStorageAreaNamePropertyDescription,
                CategoryName = locationsGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The child area and child bin both use childStorageLocationType with an Equal
            // condition, the area with d(0.0) and the bin with d(1.0). This is the same pairing
            // RemoveStockStep uses between its Specific-branch properties and its reservation
            // reference.
            childStorageAreaName.HXa = childStorageLocationType;
            childStorageAreaName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            childStorageAreaName.d(0.0);

            ElementReferenceProperty childStorageBinName = new("ChildStorageBinName", typeof(StorageBinInstance))
            {
                DisplayName = ResourceStrings.ChildStorageBinNamePropertyDisplayName,
                Description = ResourceStrings.ChildStorageBinNamePropertyDescription,
                CategoryName = locationsGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            childStorageBinName.HXa = childStorageLocationType;
            childStorageBinName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            childStorageBinName.d(1.0);

            // Optional, and placed in the step logic group, apart from the four location
            // properties.
            ExpressionPropertyDefinition skipCondition = new("SkipStorageLocationRemovalCondition")
            {
                DisplayName = ResourceStrings.SkipStorageLocationRemovalConditionPropertyDisplayName,
                Description = ResourceStrings.SkipStorageLocationRemovalConditionPropertyDescription,
                CategoryName = stepLogicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // Five definitions are added as row children with Add, after the two groups that were
            // attached with A.
            storageLocationRemovals.ChildDefinitions.Add(parentStorageAreaName);
            storageLocationRemovals.ChildDefinitions.Add(childStorageLocationType);
            storageLocationRemovals.ChildDefinitions.Add(childStorageAreaName);
            storageLocationRemovals.ChildDefinitions.Add(childStorageBinName);
            storageLocationRemovals.ChildDefinitions.Add(skipCondition);

            // The repeating list is the only property this step registers.
            Bw().Add(storageLocationRemovals);
        }

        /// <summary>
        /// This method is called to create a new instance of your custom element.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            // Each call builds a separate StorageLocationRemover carrying the given name.
            return new StorageLocationRemover(name, HXo);
        }
    }
}
