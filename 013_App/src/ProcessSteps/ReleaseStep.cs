/*
 * Defines the Release step. The ReleaseStep constructor builds the property schema that users fill
 * in, and ReleaseStepInstance reads those properties when a token executes the step, so it can
 * give back units the owner has seized. The schema has three parts: a top-level owner choice, a
 * seized-resources filter, and a ResourceReleases repeating group whose twelve child definitions
 * make up each row. BindToPropertyInstances finds properties by the names the constructor gives
 * them, and Execute reads row cells by position. Both the names and the order of the
 * ChildDefinitions.Add calls therefore tie the two classes together.
 */
using App;
using App.Elements;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using AddInContexts;
using AgentStatistics;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using App.Definitions;

namespace ProcessSteps
{
  /// <summary>
  /// Step definition that declares the Release step's properties, groups and switch links, and
  /// hands out a ReleaseStepInstance for each placed step.
  /// </summary>
  [StepCategory("Common Steps")]
  internal class ReleaseStep : TypedStep<ReleaseStep>
  {

    /// <summary>
    /// Each definition is built as a local and takes part only once it is added, either to
    /// GetProperties() or to ResourceReleasesProperty.ChildDefinitions. The Add calls at the end
    /// fix the order of both collections.
    /// </summary>
    public ReleaseStep(ModelContext baseDefinition) : base("Release", baseDefinition)
    {
      this.SetCategory(ResourceStrings.ReleaseStepCategory());

      // The top-level owner choice. It defaults to AssociatedObject, and OwnerObject below
      // switches on its value.
      EnumPropertyDefinition ReleaseTypeProperty = new EnumPropertyDefinition("OwnerType", typeof(OwnerType))
      {
        DisplayName = ResourceStrings.ReleaseOwnerTypeDisplayName(),
        Description = ResourceStrings.ReleaseOwnerTypeDescription(),
        CategoryName = ResourceStrings.GeneralCategory(),
        DefaultString = OwnerType.AssociatedObject.ToString()
      };

      ElementReferenceProperty OwnerObjectProperty = new ElementReferenceProperty("OwnerObject")
      {
        DisplayName = ResourceStrings.ReleaseOwnerObjectDisplayName(),
        Description = ResourceStrings.ReleaseOwnerObjectDescription(),
        CategoryName = ResourceStrings.GeneralCategory(),
        DefaultString = string.Empty,
        RequiredValue = false,
      };

      // The switch value of 2 is set without an explicit SwitchNumericCondition, unlike the row
      // properties further down that set Equal or NotEqual.
      OwnerObjectProperty.SwitchProperty = ReleaseTypeProperty;
      OwnerObjectProperty.SetSwitchNumericValue(2);

      // Each row of this repeating property holds one instance of every child definition added
      // below. Execute reads a row's cells as slots 0 to 11 in the order of those Add calls.
      RepeatingPropertyDefinition ResourceReleasesProperty = new RepeatingPropertyDefinition("ResourceReleases", this)
      {
        DisplayName = ResourceStrings.ReleaseResourceReleasesDisplayName(),
        Description = ResourceStrings.ReleaseResourceReleasesDescription(),
        CategoryName = ResourceStrings.ReleasesCategory(),
        RequiredValue = false,
      };

      // Row children whose CategoryName is this group's Name fall into it. The resource choice
      // starts expanded, while ReleaseDetailsGroup below starts collapsed.
      PropertyGroup ObjectResourcesGroup = new PropertyGroup()
      {
        Name = ResourceStrings.ObjectResourcesCategory(),
        Description = ResourceStrings.ObjectResourcesCategory(),
        InitiallyExpanded = true
      };
      PropertyGroup ReleaseDetailsGroup = new PropertyGroup()
      {
        Name = ResourceStrings.GeneralCategory(),
        Description = ResourceStrings.GeneralCategory(),
        InitiallyExpanded = false
      };
      ResourceReleasesProperty.ChildDefinitions.AddGroup(ObjectResourcesGroup);
      ResourceReleasesProperty.ChildDefinitions.AddGroup(ReleaseDetailsGroup);

      // Row slot 0. ResourceName, ResourceListName, ReleaseOrder and SelectionCondition all switch
      // on this value.
      EnumPropertyDefinition ResourceType = new EnumPropertyDefinition("ResourceType", typeof(ObjectSeizeType))
      {
        DisplayName = ResourceStrings.ReleaseResourceTypeDisplayName(),
        Description = ResourceStrings.ReleaseResourceTypeDescription(),
        CategoryName = ObjectResourcesGroup.Name,
        DefaultString = ObjectSeizeType.Specific.ToString()
      };

      // Row slot 1. FilterToResources limits the reference to resources, and the property is
      // linked to ResourceType with switch value 0.
      ObjectReferenceProperty ResourceName = new ObjectReferenceProperty("ResourceName")
      {
        DisplayName = ResourceStrings.ReleaseResourceNameDisplayName(),
        Description = ResourceStrings.ReleaseResourceNameDescription(),
        CategoryName = ObjectResourcesGroup.Name,
        DefaultString = string.Empty,
        FilterToResources = true,
        RequiredValue = false
      };
      ResourceName.SwitchProperty = ResourceType;
      ResourceName.SetSwitchNumericValue(0);

      // Row slot 2: an object list linked to ResourceType with switch value 1.
      ListProperty ResourceListName = new ListProperty("ResourceListName", ListType.Object)
      {
        DisplayName = ResourceStrings.ReleaseResourceListNameDisplayName(),
        Description = ResourceStrings.ReleaseResourceListNameDescription(),
        CategoryName = ObjectResourcesGroup.Name,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ResourceListName.SwitchProperty = ResourceType;
      ResourceListName.SetSwitchNumericValue(1);

      // Row slot 3. NumberOfResources and UnitsPerResource both switch on it, and it defaults to
      // PerNode.
      EnumPropertyDefinition QuantityType = new EnumPropertyDefinition("QuantityType", typeof(ReleaseQuantityType))
      {
        DisplayName = ResourceStrings.ReleaseQuantityTypeDisplayName(),
        Description = ResourceStrings.ReleaseQuantityTypeDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = ReleaseQuantityType.PerNode.ToString()
      };

      // Row slot 4. The local UnitsPerResource defines the property named NumberOfResources, and
      // the next local defines the one named UnitsPerResource. Match on the property name strings,
      // not on the variable names.
      ExpressionPropertyDefinition UnitsPerResource = new ExpressionPropertyDefinition("NumberOfResources")
      {
        DisplayName = ResourceStrings.ReleaseNumberOfResourcesDisplayName(),
        Description = ResourceStrings.ReleaseNumberOfResourcesDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = "1"
      };
      UnitsPerResource.SwitchProperty = QuantityType;
      UnitsPerResource.SwitchNumericCondition = SwitchNumericConditions.Equal;
      UnitsPerResource.SetSwitchNumericValue(1);

      // Row slot 5: the units per resource expression, defaulting to "1". It uses the same
      // QuantityType switch value as slot 4, so both appear together.
      ExpressionPropertyDefinition UnitsPerUnitResource = new ExpressionPropertyDefinition("UnitsPerResource")
      {
        DisplayName = ResourceStrings.ReleaseUnitsPerResourceDisplayName(),
        Description = ResourceStrings.ReleaseUnitsPerResourceDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = "1",
        SupportForeignStates = true
      };
      UnitsPerUnitResource.SwitchProperty = QuantityType;
      UnitsPerUnitResource.SwitchNumericCondition = SwitchNumericConditions.Equal;
      UnitsPerUnitResource.SetSwitchNumericValue(1);

      // Row slot 6. It defaults to FirstSeizedFirst, which in Execute picks held objects from the
      // front of the list instead of the back.
      EnumPropertyDefinition UnitReleaseOrder = new EnumPropertyDefinition("ReleaseOrder", typeof(ObjectReleaseOrder))
      {
        DisplayName = ResourceStrings.ReleaseOrderDisplayName(),
        Description = ResourceStrings.ReleaseOrderDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = ObjectReleaseOrder.FirstSeizedFirst.ToString()
      };
      // Unlike the Equal links above, this link uses NotEqual, so the link applies when
      // ResourceType differs from 2. SelectionCondition repeats the same setup.
      UnitReleaseOrder.SwitchProperty = ResourceType;
      UnitReleaseOrder.SetSwitchNumericValue(2);
      UnitReleaseOrder.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

      // Row slot 7: an optional expression with no default text.
      ExpressionPropertyDefinition SelectionProperty = new ExpressionPropertyDefinition("SelectionCondition")
      {
        DisplayName = ResourceStrings.ReleaseSelectionConditionDisplayName(),
        Description = ResourceStrings.ReleaseSelectionConditionDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = string.Empty,
        SupportForeignStates = true,
        RequiredValue = false
      };
      SelectionProperty.SetInfinityInList(false);
      SelectionProperty.SwitchProperty = ResourceType;
      SelectionProperty.SetSwitchNumericValue(2);
      SelectionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

      // Row slot 8, with no switch, so it is independent of ResourceType and QuantityType.
      ExpressionPropertyDefinition KeepReservedCondition = new ExpressionPropertyDefinition("KeepReservedCondition")
      {
        DisplayName = ResourceStrings.ReleaseKeepReservedConditionDisplayName(),
        Description = ResourceStrings.ReleaseKeepReservedConditionDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = string.Empty,
        SupportForeignStates = true,
        RequiredValue = false
      };

      // Row slot 9, an optional expression measured in time units through the SetUnitType call
      // below.
      ExpressionPropertyDefinition UnitReleaseTimeOut = new ExpressionPropertyDefinition("ReservationTimeout")
      {
        DisplayName = ResourceStrings.ReleaseReservationTimeoutDisplayName(),
        Description = ResourceStrings.ReleaseReservationTimeoutDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = string.Empty,
        SupportForeignStates = true,
        RequiredValue = false
      };

      UnitReleaseTimeOut.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);

      // Row slot 10. It is limited to ProcessElement references and allows no input arguments or
      // return values.
      ElementReferenceProperty UnitReleasedProcessProperty = new ElementReferenceProperty("OnReleasedProcess", typeof(ProcessElement))
      {
        DisplayName = ResourceStrings.ReleaseOnReleasedProcessDisplayName(),
        Description = ResourceStrings.ReleaseOnReleasedProcessDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = string.Empty,
        AllowProcessInputArguments = false,
        AllowProcessReturnValues = false,
        RequiredValue = false
      };

      // Row slot 11, the last child added and the last slot Execute reads.
      ExpressionPropertyDefinition SkipReleaseConditionProperty = new ExpressionPropertyDefinition("SkipReleaseCondition")
      {
        DisplayName = ResourceStrings.ReleaseSkipReleaseConditionDisplayName(),
        Description = ResourceStrings.ReleaseSkipReleaseConditionDescription(),
        CategoryName = ReleaseDetailsGroup.Name,
        DefaultString = string.Empty,
        RequiredValue = false
      };

      {
        // Inserting, removing or reordering any of these Add calls shifts the slot numbers that
        // Execute passes to TryEnqueueFromProperties. Both places must change together.
        ResourceReleasesProperty.ChildDefinitions.Add(ResourceType);
        ResourceReleasesProperty.ChildDefinitions.Add(ResourceName);
        ResourceReleasesProperty.ChildDefinitions.Add(ResourceListName);
        ResourceReleasesProperty.ChildDefinitions.Add(QuantityType);
        ResourceReleasesProperty.ChildDefinitions.Add(UnitsPerResource);
        ResourceReleasesProperty.ChildDefinitions.Add(UnitsPerUnitResource);
        ResourceReleasesProperty.ChildDefinitions.Add(UnitReleaseOrder);
        ResourceReleasesProperty.ChildDefinitions.Add(SelectionProperty);
        ResourceReleasesProperty.ChildDefinitions.Add(KeepReservedCondition);
        ResourceReleasesProperty.ChildDefinitions.Add(UnitReleaseTimeOut);
        ResourceReleasesProperty.ChildDefinitions.Add(UnitReleasedProcessProperty);
        ResourceReleasesProperty.ChildDefinitions.Add(SkipReleaseConditionProperty);
      }
      // nameof gives the name "SeizedResourcesFilterType", which is the exact string
      // BindToPropertyInstances searches for.
      EnumPropertyDefinition SeizedResourcesFilterType = new EnumPropertyDefinition(nameof(SeizedResourcesFilterType), typeof(ResourcesFilterType))
      {
        DisplayName = ResourceStrings.ReleaseSeizedResourcesFilterTypeDisplayName(),
        Description = ResourceStrings.ReleaseSeizedResourcesFilterTypeDescription(),
        CategoryName = ResourceStrings.GeneralCategory(),
        DefaultString = ResourcesFilterType.None.ToString()
      };

      // The local named StationName defines the property "SeizedResourcesFilterToken". It nests
      // under the filter type through ParentProperty and is linked with Equal 1, while the task
      // property below uses Equal 2.
      ExpressionPropertyDefinition SeizedResourcesFilterStationName = new ExpressionPropertyDefinition("SeizedResourcesFilterToken")
      {
        DisplayName = ResourceStrings.ReleaseSeizedResourcesFilterTokenDisplayName(),
        Description = ResourceStrings.ReleaseSeizedResourcesFilterTokenDescription(),
        ParentProperty = SeizedResourcesFilterType,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      SeizedResourcesFilterStationName.SwitchProperty = SeizedResourcesFilterType;
      SeizedResourcesFilterStationName.SwitchNumericCondition = SwitchNumericConditions.Equal;
      SeizedResourcesFilterStationName.SetSwitchNumericValue(1);

      ExpressionPropertyDefinition SeizedResourcesFilterTaskTokenIndex = new ExpressionPropertyDefinition("SeizedResourcesFilterTask")
      {
        DisplayName = ResourceStrings.ReleaseSeizedResourcesFilterTaskDisplayName(),
        Description = ResourceStrings.ReleaseSeizedResourcesFilterTaskDescription(),
        ParentProperty = SeizedResourcesFilterType,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      SeizedResourcesFilterTaskTokenIndex.SwitchProperty = SeizedResourcesFilterType;
      SeizedResourcesFilterTaskTokenIndex.SwitchNumericCondition = SwitchNumericConditions.Equal;
      SeizedResourcesFilterTaskTokenIndex.SetSwitchNumericValue(2);

      // Strict object list
      BooleanPropertyDefinition StrictObjectLists = new BooleanPropertyDefinition("UseStrictListReferencing")
      {
        DisplayName = ResourceStrings.ReleaseUseStrictListReferencingDisplayName(),
        Description = ResourceStrings.ReleaseUseStrictListReferencingDescription(),
        CategoryName = ResourceStrings.GeneralCategory(),
        DefaultString = "False"
      };

      // Bound as immediatelyTryAllocate and evaluated once per Execute call; the resulting flag is
      // passed into every ReleaseSeizedUnits call.
      BooleanPropertyDefinition OverrideImmediatConnectionProcessingProperty = new BooleanPropertyDefinition("ImmediatelyTryAllocate")
      {
        DisplayName = ResourceStrings.ReleaseImmediatelyTryAllocateDisplayName(),
        Description = ResourceStrings.ReleaseImmediatelyTryAllocateDescription(),
        CategoryName = ResourceStrings.GeneralCategory(),
        DefaultString = "True"
      };

      // A BooleanType enumeration, not a BooleanPropertyDefinition, with the text "False" as its
      // default. It is placed under the operations category.
      EnumPropertyDefinition ReleaseOperationResources = new EnumPropertyDefinition("ReleaseOperationResources", typeof(BooleanType))
      {
        DisplayName = ResourceStrings.ReleaseOperationResourcesDisplayName(),
        Description = ResourceStrings.ReleaseOperationResourcesDescription(),
        CategoryName = ResourceStrings.OperationsCategory(),
        DefaultString = "False"
      };

      ReleaseOperationResources.SetFlag(true);

      // Top-level properties are registered in this order, and ImmediatelyTryAllocate is added
      // last.
      GetProperties().Add(ReleaseTypeProperty);
      GetProperties().Add(OwnerObjectProperty);
      GetProperties().Add(ResourceReleasesProperty);
      GetProperties().Add(SeizedResourcesFilterType);
      GetProperties().Add(SeizedResourcesFilterStationName);
      GetProperties().Add(SeizedResourcesFilterTaskTokenIndex);
      GetProperties().Add(StrictObjectLists);
      GetProperties().Add(ReleaseOperationResources);

      GetProperties().Add(OverrideImmediatConnectionProcessingProperty);
    }

    /// <summary>
    /// Each placed step gets its own instance, sharing this step's Context. Binding and execution
    /// happen on that instance.
    /// </summary>
    public override ObjectInstance CreateInstance(string name)
    {
      return new ReleaseStepInstance(name, Context);
    }
  }

  /// <summary>
  /// A placed Release step: the owner gives back what it seized from the resources each row of
  /// ResourceReleases names. The rows are read as the seize requirements are (one requirement per
  /// row, matched against the owner's seize records, filtered by token or task as the step's
  /// filter says); each held resource the requirement matches gives back the units the row asks
  /// for (all units for the All quantity), up to the row's number of resources, then the token
  /// goes on.
  /// </summary>
  internal class ReleaseStepInstance : App.Facility.DefinitionBase<ReleaseStep>
  {
    /// <summary>
    /// These fields are filled by BindToPropertyInstances. Because it uses `as`, any field stays
    /// null when no property has the name or the property is of another type.
    /// </summary>
    private EnumPropertyItem ownerType;
    private App.Elements.ObjectReferenceProperty ownerObject;
    private App.Properties.RepeatGroup resourceReleases;
    private EnumPropertyItem seizedResourcesFilterType;
    private App.Storage.ExpressionProperty seizedResourcesFilterToken;
    private App.Storage.ExpressionProperty seizedResourcesFilterTask;
    private BooleanProperty immediatelyTryAllocate;

    public ReleaseStepInstance(string name, ModelContext context) : base(name, context)
    {
    }

    /// <summary>
    /// Every lookup uses the definition name set in the ReleaseStep constructor, so renaming a
    /// property there means changing its string here too. The base binding runs only after these
    /// fields are set.
    /// </summary>
    protected override void BindToPropertyInstances()
    {
      ownerType = propertyGroup.FindProperty(p => p.Name == "OwnerType", App.Bindings.RuleOrigin.Definition) as EnumPropertyItem;
      ownerObject = propertyGroup.FindProperty(p => p.Name == "OwnerObject", App.Bindings.RuleOrigin.Definition) as App.Elements.ObjectReferenceProperty;
      resourceReleases = propertyGroup.FindProperty(p => p.Name == "ResourceReleases", App.Bindings.RuleOrigin.Definition) as App.Properties.RepeatGroup;
      seizedResourcesFilterType = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterType", App.Bindings.RuleOrigin.Definition) as EnumPropertyItem;
      seizedResourcesFilterToken = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterToken", App.Bindings.RuleOrigin.Definition) as App.Storage.ExpressionProperty;
      seizedResourcesFilterTask = propertyGroup.FindProperty(p => p.Name == "SeizedResourcesFilterTask", App.Bindings.RuleOrigin.Definition) as App.Storage.ExpressionProperty;
      immediatelyTryAllocate = propertyGroup.FindProperty(p => p.Name == "ImmediatelyTryAllocate", App.Bindings.RuleOrigin.Definition) as BooleanProperty;
      base.BindToPropertyInstances();
    }

    /// <summary>The OwnerType property, whose text StepBuilder.AddRelease sets.</summary>
    public EnumPropertyItem GetOwnerType() => ownerType;

    /// <summary>The ResourceReleases rows, which StepBuilder.AddRelease fills.</summary>
    public App.Properties.RepeatGroup GetResourceReleases() => resourceReleases;

    /// <summary>
    /// Resolves the owner, builds a release request from the filter properties, offers it every
    /// ResourceReleases row, then releases units requirement by requirement. The same exit call
    /// ends both the no-owner path and the normal path.
    /// </summary>
    public override void Execute(App.Tokens.TokenRunSpace token)
    {
      // The owner comes from the OwnerType choice together with OwnerObject, evaluated for this
      // token.
      ObjectRunSpace owner = App.Bindings.ElementResolver.ResolveElementFromObject<ObjectRunSpace>(token, ownerType, ownerObject, false, false);
      // Without an owner there is nothing to release from, so no request is built and the step
      // leaves at once.
      if (owner == null)
      {
        PrimaryExit.A(token, false);
        return;
      }

      // A missing ImmediatelyTryAllocate property counts as true; otherwise the expression is
      // evaluated once here for the whole step.
      bool tryAllocate = immediatelyTryAllocate == null || immediatelyTryAllocate.EvaluateBoolean(token, token.ParentObjectRunSpace2);
      // The request carries the seized-resources filter type, token and task. The using block
      // disposes it after all rows are released, including when a release throws.
      using (global::Containers.SeizeRequest request = ((App.Elements.ElementRunSpace)token).GetRunSpaceContext().GetReleaseHandler().CreateRequest(token, owner, seizedResourcesFilterType, seizedResourcesFilterToken, seizedResourcesFilterTask, false))
      {
        // The row count is evaluated for this token. With zero rows nothing is enqueued, so the
        // loop over PoolIndex below does no work.
        int rowCount = resourceReleases.GetRowCount(token, token.ParentObjectRunSpace2, (App.Elements.ElementRunSpace)null);
        for (int row = 0; row < rowCount; row++)
        {
          // The slot indexes follow the order the step adds the row's properties.
          using (App.Bindings.TableCellCursor cursor = resourceReleases.GetRow(row, token, token.ParentObjectRunSpace2, (App.Elements.ElementRunSpace)null, DefinitionKind.Instance))
          {
            // Argument order differs from slot order: slot 7 comes before slot 6, and Empty fills
            // every parameter that has no release-side property. The row index goes last, so each
            // requirement can be traced to its row.
            request.TryEnqueueFromProperties(null,
              cursor.GetSlot<EnumPropertyItem>(0),
              cursor.GetSlot<ObjectNameProperty>(1),
              cursor.GetSlot<App.Expressions2.ViewBinding>(2),
              cursor.GetSlot<EnumPropertyItem>(3),
              cursor.GetSlot<App.Storage.ExpressionProperty>(4),
              cursor.GetSlot<App.Storage.ExpressionProperty>(5),
              App.Bindings.ResolvedSlot<EnumPropertyItem>.Empty,
              App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty,
              cursor.GetSlot<App.Storage.ExpressionProperty>(7),
              App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty,
              cursor.GetSlot<EnumPropertyItem>(6),
              cursor.GetSlot<App.Storage.ExpressionProperty>(8),
              cursor.GetSlot<App.Storage.ExpressionProperty>(9),
              App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty>.Empty,
              cursor.GetSlot<App.Elements.ObjectReferenceProperty>(10),
              App.Bindings.ResolvedSlot<EnumPropertyItem>.Empty,
              App.Bindings.ResolvedSlot<NodeNameProperty>.Empty,
              App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty,
              App.Bindings.ResolvedSlot<EnumPropertyItem>.Empty,
              App.Bindings.ResolvedSlot<EnumPropertyItem>.Empty,
              App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty>.Empty,
              App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty>.Empty,
              cursor.GetSlot<App.Storage.ExpressionProperty>(11),
              row);
          }
        }

        // Only the first PoolIndex entries of Requests are read, so any later entries in the array
        // are ignored.
        for (int index = 0; index < request.PoolIndex; index++)
        {
          global::Containers.SeizeResourceRequirement requirement = request.Requests[index];
          // This is the number of held resources that must give back units before the requirement
          // counts as done.
          int resourcesToRelease = requirement.GetResourceCount();
          int resourcesReleased = 0;
          // As the Move step takes the held objects: the selection condition is not checked for
          // the parent object, and FirstSeizedFirst takes them from the front, any other order
          // from the back.
          System.Collections.Generic.List<ObjectRunSpace> held = requirement.GetHeldObjects(requirement.SeizeType() != ObjectSeizeType.ParentObject);
          // The loop ends when the held list runs out or enough resources have released, whichever
          // comes first. A requirement with fewer held objects than its count releases what it can
          // and stops.
          for (int heldIndex = 0; heldIndex < held.Count && resourcesReleased < resourcesToRelease; heldIndex++)
          {
            // With 3 held objects, FirstSeizedFirst visits indexes 0, 1, 2, and any other order
            // visits 2, 1, 0.
            ObjectRunSpace resource = held[requirement.ReleaseOrder() == ObjectReleaseOrder.FirstSeizedFirst ? heldIndex : held.Count - 1 - heldIndex];
            App.Expressions2.ConstraintFilter item;
            requirement.TryGetResourceItem(resource, out item);
            // The resource item from TryGetResourceItem is passed on whether or not the lookup
            // succeeded.
            int units = requirement.GetUnitsPerResource(resource, item);
            // Zero or negative units skip this resource without counting it, so the next held
            // object is tried toward the same target.
            if (units <= 0)
            {
              continue;
            }
            // A resource counts only when ReleaseSeizedUnits returns more than zero. For example,
            // with a target of 2, where the first held object returns 0 and the next two return 1,
            // the third object brings resourcesReleased to 2 and the loop stops.
            if (owner.ReleaseSeizedUnits(token, resource, units, requirement, requirement.ReleaseOrder(), requirement.OnReleasedProcess(), requirement.ResourceList(), true, double.NaN, tryAllocate) > 0)
            {
              resourcesReleased++;
            }
          }
        }
      }

      // Reached after the request has been disposed, whether or not any unit was released.
      PrimaryExit.A(token, false);
    }
  }
}
