/*
 * Defines the "Create" step and its runtime instance, which either makes objects of an entity type
 * (fresh, or copied from a parent, associated or specific object) or starts new tokens, as chosen
 * by the CreateType property. CreateStep2 builds the property definitions once, and
 * CreateStepInstance looks up the matching property instances by name in BindToPropertyInstances,
 * keeps them in fields and reads them per token in Execute. Execute hands the work to
 * CreateObjects or CreateTokens. Each of those evaluates NumberToCreate, may start one new token
 * per created item on AlternateExit according to TokenWaitAction, and calls PrimaryExit.A on every
 * path. GetPropertyForLoad maps legacy property names, and DoVersionUpgrade adjusts EntityType for
 * some loads.
 */
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Csv;
using Engine;
using ValueProviders;

namespace StepDefinitions;

[Dorvetec.Containers.StepCategory("Common Steps", typeof(DestroyStepDefinition))]
internal class CreateStep2 : TypedStep<CreateStep2>
{
    /// <summary>
    /// The three strings in the tuple ("Created" plus two resource strings) follow the same name,
    /// display name and description pattern that the lines below set on ExitPointItem, whose name
    /// is "Original".
    /// </summary>
    public CreateStep2(ModelContext context) : base("Create", context, new System.Nullable<System.ValueTuple<string, string, string>>(new System.ValueTuple<string, string, string>("Created", ResourceStrings.fT(), ResourceStrings.fs())))
    {
        this.n(ResourceStrings.aLN());
        base.ExitPointItem().Name = "Original";
        base.ExitPointItem().DisplayName = ResourceStrings.fY();
        base.ExitPointItem().Description = ResourceStrings.fx();
        // CreateType defaults to NewObject, so a freshly placed step takes the CreateObjects path
        // with no source object. The same definition object is assigned to HXa on most of the
        // properties below, so those properties are tied to this one instance rather than to a
        // copy.
        EnumPropertyDefinition createType = new EnumPropertyDefinition("CreateType", typeof(Dorvetec.DorvetecEnums.CreateType))
        {
            DisplayName = ResourceStrings.fU(),
            Description = ResourceStrings.ft(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = Dorvetec.DorvetecEnums.CreateType.NewObject.ToString()
        };
        // OriginalEntityObject is only resolved at run time when CreateType is CopySpecificObject;
        // the other copy types find their source from the token instead.
        ElementReferenceProperty originalEntityObject = new ElementReferenceProperty("OriginalEntityObject")
        {
            DisplayName = ResourceStrings.fX(),
            Description = ResourceStrings.fw(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        originalEntityObject.HXa = createType;
        originalEntityObject.d(3.0);
        // EntityType is optional (RequiredValue false): for the copy types an unresolved entity
        // type falls back to the source object in CreateObjects, while for NewObject it ends the
        // step without creating anything.
        ObjectInstanceReferenceProperty entityType = new ObjectInstanceReferenceProperty("EntityType")
        {
            DisplayName = ResourceStrings.fV(),
            Description = ResourceStrings.fu(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false,
            UseDefaultEntity = false
        };
        entityType.HXa = createType;
        entityType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
        entityType.d(4.0);
        // TokenAssociatedObject and TokenContextObject are used only by CreateTokens, which falls
        // back to the token's ParentLink and Parent when they do not resolve.
        App.Properties.ObjectReferenceProperty tokenAssociatedObject = new App.Properties.ObjectReferenceProperty("TokenAssociatedObject")
        {
            DisplayName = ResourceStrings.GF(),
            Description = ResourceStrings.Ge(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        tokenAssociatedObject.HXa = createType;
        tokenAssociatedObject.d(4.0);
        App.Properties.ObjectReferenceProperty tokenContextObject = new App.Properties.ObjectReferenceProperty("TokenContextObject")
        {
            DisplayName = ResourceStrings.GG(),
            Description = ResourceStrings.Gf(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        tokenContextObject.HXa = createType;
        tokenContextObject.d(4.0);
        // NumberToCreate is floored at run time, so "1" creates one item, 2.7 creates two, and
        // anything below 1 creates none and only traces.
        ExpressionPropertyDefinition numberToCreate = new ExpressionPropertyDefinition("NumberToCreate")
        {
            DisplayName = ResourceStrings.fW(),
            Description = ResourceStrings.fv(),
            CategoryName = ResourceStrings.cs(),
            DefaultString = "1"
        };
        // Each row of StockRequirements becomes one requirement on a newly created TravelingEntity
        // in ApplyStockRequirements; the rows are ignored for the copy types and for new tokens.
        RepeatingPropertyDefinition stockRequirements = new RepeatingPropertyDefinition("StockRequirements", this)
        {
            DisplayName = ResourceStrings.GE(),
            Description = ResourceStrings.Gd(),
            CategoryName = ResourceStrings.cP(),
            RequiredValue = false
        };
        stockRequirements.HXa = createType;
        stockRequirements.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
        stockRequirements.d(0.0);
        PropertyGroup basicGroup = new PropertyGroup();
        basicGroup.Name = ResourceStrings.Dy();
        basicGroup.Description = ResourceStrings.Dy();
        basicGroup.InitiallyExpanded = true;
        stockRequirements.ChildDefinitions.A(basicGroup);
        PropertyGroup advancedGroup = new PropertyGroup();
        advancedGroup.Name = ResourceStrings.cP();
        advancedGroup.Description = ResourceStrings.cP();
        advancedGroup.InitiallyExpanded = false;
        stockRequirements.ChildDefinitions.A(advancedGroup);
        ExpressionPropertyDefinition stockRequirementIdNumber = new ExpressionPropertyDefinition("StockRequirementIDNumber")
        {
            DisplayName = ResourceStrings.GB(),
            Description = ResourceStrings.Ga(),
            CategoryName = basicGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        stockRequirementIdNumber.e(false);
        ElementReferenceProperty stockRequirementMaterialName = new ElementReferenceProperty("StockRequirementMaterialName", typeof(InventoryElement3))
        {
            DisplayName = ResourceStrings.GC(),
            Description = ResourceStrings.Gb(),
            CategoryName = basicGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        ExpressionPropertyDefinition stockRequirementQuantity = new ExpressionPropertyDefinition("StockRequirementQuantity")
        {
            DisplayName = ResourceStrings.GD(),
            Description = ResourceStrings.Gc(),
            CategoryName = basicGroup.Name,
            DefaultString = "1.0"
        };
        // A row is skipped when this expression evaluates above zero; zero, negatives and NaN keep
        // the row.
        ExpressionPropertyDefinition skipStockRequirementCondition = new ExpressionPropertyDefinition("SkipStockRequirementCondition")
        {
            DisplayName = ResourceStrings.GA(),
            Description = ResourceStrings.fz(),
            CategoryName = advancedGroup.Name,
            DefaultString = string.Empty,
            RequiredValue = false
        };
        // ApplyStockRequirements reads slots 0 to 3 as ID number, material, quantity and skip
        // condition, which is the order of these four Add calls.
        stockRequirements.ChildDefinitions.Add(stockRequirementIdNumber);
        stockRequirements.ChildDefinitions.Add(stockRequirementMaterialName);
        stockRequirements.ChildDefinitions.Add(stockRequirementQuantity);
        stockRequirements.ChildDefinitions.Add(skipStockRequirementCondition);
        // This state receives only the last object created in a run of CreateObjects, and only
        // when the resolved state's Kind is 0.
        StateReferenceProperty saveCreatedEntityReference = new StateReferenceProperty("SaveCreatedEntityReference")
        {
            DisplayName = ResourceStrings.fZ(),
            Description = ResourceStrings.fy(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = string.Empty,
            RequiredValue = false
        };
        saveCreatedEntityReference.SetReferenceType(Dorvetec.DorvetecEnums.StateReferenceType.ObjectOrElementReferenceState);
        saveCreatedEntityReference.SetIsAssignable(true);
        saveCreatedEntityReference.HXa = createType;
        saveCreatedEntityReference.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
        saveCreatedEntityReference.d(4.0);
        // The default is named from SearchTokenWaitAction while the enum type is
        // CreateTokenWaitAction, so the default relies on both enums sharing the member name
        // WaitUntilNewTokenProcessingCompleted.
        EnumPropertyDefinition tokenWaitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(Dorvetec.DorvetecEnums.CreateTokenWaitAction))
        {
            DisplayName = ResourceStrings.GH(),
            Description = ResourceStrings.Gg(),
            CategoryName = ResourceStrings.cP(),
            DefaultString = Dorvetec.DorvetecEnums.SearchTokenWaitAction.WaitUntilNewTokenProcessingCompleted.ToString()
        };
        base.Bw().Add(createType);
        base.Bw().Add(originalEntityObject);
        base.Bw().Add(entityType);
        base.Bw().Add(tokenAssociatedObject);
        base.Bw().Add(tokenContextObject);
        base.Bw().Add(numberToCreate);
        base.Bw().Add(stockRequirements);
        base.Bw().Add(saveCreatedEntityReference);
        base.Bw().Add(tokenWaitAction);
    }

    /// <summary>
    /// Each instance is built with the context held in HXo rather than with a context passed to
    /// this method.
    /// </summary>
    public override ObjectInstance CreateInstance(string name)
    {
        return new CreateStepInstance(name, HXo);
    }
}

internal class CreateStepInstance : DefinitionBase<CreateStep2>
{
    /// <summary>
    /// Each field holds a property instance set only in BindToPropertyInstances. They stay null
    /// until that method runs, so the getters below return null before binding.
    /// </summary>
    private EnumPropertyItem createTypeProperty;

    private App.Elements.ObjectReferenceProperty originalEntityObjectProperty;

    private EntityTypeProperty entityTypeProperty;

    private ObjectNameProperty tokenAssociatedObjectProperty;

    private ObjectNameProperty tokenContextObjectProperty;

    private ExpressionProperty numberToCreateProperty;

    private RepeatGroup stockRequirementsProperty;

    private StateReference saveCreatedEntityReferenceProperty;

    private EnumPropertyItem tokenWaitActionProperty;

    public CreateStepInstance(string name, ModelContext context)
        : base(name, context)
    {
    }

    /// <summary>
    /// Each lookup must use exactly the name given to the definition in the CreateStep2
    /// constructor. If the lookup returns null the cast succeeds and the field stays null, but a
    /// property of another type makes the cast throw InvalidCastException. The fields are assigned
    /// before the base binding runs.
    /// </summary>
    protected override void BindToPropertyInstances()
    {
        SetCreateTypeProperty((EnumPropertyItem)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "CreateType"), RuleOrigin.Cod));
        SetOriginalEntityObjectProperty((App.Elements.ObjectReferenceProperty)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "OriginalEntityObject"), RuleOrigin.Cod));
        SetEntityTypeProperty((EntityTypeProperty)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "EntityType"), RuleOrigin.Cod));
        SetTokenAssociatedObjectProperty((ObjectNameProperty)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "TokenAssociatedObject"), RuleOrigin.Cod));
        SetTokenContextObjectProperty((ObjectNameProperty)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "TokenContextObject"), RuleOrigin.Cod));
        SetNumberToCreateProperty((ExpressionProperty)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "NumberToCreate"), RuleOrigin.Cod));
        SetStockRequirementsProperty((RepeatGroup)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "StockRequirements"), RuleOrigin.Cod));
        SetSaveCreatedEntityReferenceProperty((StateReference)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "SaveCreatedEntityReference"), RuleOrigin.Cod));
        SetTokenWaitActionProperty((EnumPropertyItem)propertyGroup.A((System.Predicate<PropertyInstance>)((PropertyInstance property) => property.Name == "TokenWaitAction"), RuleOrigin.Cod));
        base.BindToPropertyInstances();
    }

    public EnumPropertyItem CreateTypeProperty()
    {
        return createTypeProperty;
    }

    private void SetCreateTypeProperty(EnumPropertyItem value)
    {
        createTypeProperty = value;
    }

    public App.Elements.ObjectReferenceProperty OriginalEntityObjectProperty()
    {
        return originalEntityObjectProperty;
    }

    private void SetOriginalEntityObjectProperty(App.Elements.ObjectReferenceProperty value)
    {
        originalEntityObjectProperty = value;
    }

    public EntityTypeProperty EntityTypeProperty()
    {
        return entityTypeProperty;
    }

    private void SetEntityTypeProperty(EntityTypeProperty value)
    {
        entityTypeProperty = value;
    }

    public ObjectNameProperty TokenAssociatedObjectProperty()
    {
        return tokenAssociatedObjectProperty;
    }

    private void SetTokenAssociatedObjectProperty(ObjectNameProperty value)
    {
        tokenAssociatedObjectProperty = value;
    }

    public ObjectNameProperty TokenContextObjectProperty()
    {
        return tokenContextObjectProperty;
    }

    private void SetTokenContextObjectProperty(ObjectNameProperty value)
    {
        tokenContextObjectProperty = value;
    }

    public ExpressionProperty NumberToCreateProperty()
    {
        return numberToCreateProperty;
    }

    private void SetNumberToCreateProperty(ExpressionProperty value)
    {
        numberToCreateProperty = value;
    }

    public RepeatGroup StockRequirementsProperty()
    {
        return stockRequirementsProperty;
    }

    private void SetStockRequirementsProperty(RepeatGroup value)
    {
        stockRequirementsProperty = value;
    }

    public StateReference SaveCreatedEntityReferenceProperty()
    {
        return saveCreatedEntityReferenceProperty;
    }

    private void SetSaveCreatedEntityReferenceProperty(StateReference value)
    {
        saveCreatedEntityReferenceProperty = value;
    }

    public EnumPropertyItem TokenWaitActionProperty()
    {
        return tokenWaitActionProperty;
    }

    private void SetTokenWaitActionProperty(EnumPropertyItem value)
    {
        tokenWaitActionProperty = value;
    }

    /// <summary>
    /// Only loads where context.L() is below 33 are touched. The base upgrade runs afterwards in
    /// every case, including when the adjustment throws.
    /// </summary>
    public override void DoVersionUpgrade(LoadContext context)
    {
        if (context.L() < 33)
        {
            try
            {
                // When CreateType is a literal value rather than a reference and its HXF text is
                // not "NEWOBJECT" in any letter case, EntityType's HXJ is cleared. For example
                // "CopyParentObject" clears it, while "newobject" leaves it as it is.
                if (!CreateTypeProperty().IsAReference() && !string.Equals(CreateTypeProperty().HXF, "NEWOBJECT", System.StringComparison.OrdinalIgnoreCase))
                {
                    EntityTypeProperty().HXJ = string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is traced and swallowed so that a failed adjustment does not stop
                // the rest of the load.
                System.Diagnostics.Trace.TraceError("Exception doing version upgrade for create step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }
        base.DoVersionUpgrade(context);
    }

    /// <summary>
    /// Legacy names are redirected to current properties according to context.L(). At L() = 50 all
    /// three old names map; at L() = 150 only SourceEntityObject and NumberOfObjects map; at 191 or
    /// above every name goes to the base lookup.
    /// </summary>
    public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
    {
        if (context.L() < 102 && NameComparer.a(name, "ObjectInstanceName"))
        {
            return EntityTypeProperty();
        }
        if (context.L() < 191)
        {
            if (NameComparer.a(name, "SourceEntityObject"))
            {
                return OriginalEntityObjectProperty();
            }
            if (NameComparer.a(name, "NumberOfObjects"))
            {
                return NumberToCreateProperty();
            }
        }
        return base.GetPropertyForLoad(name, context);
    }

    /// <summary>
    /// CreateType is evaluated per token, so a referenced value can send different tokens down
    /// different paths. A value outside the five listed cases does nothing in this method.
    /// </summary>
    public override void Execute(TokenRunSpace token)
    {
        Dorvetec.DorvetecEnums.CreateType createType = (Dorvetec.DorvetecEnums.CreateType)CreateTypeProperty().GetEnumValue(token, token.ParentObjectRunSpace2);
        switch (createType)
        {
            case Dorvetec.DorvetecEnums.CreateType.NewObject:
            case Dorvetec.DorvetecEnums.CreateType.CopyParentObject:
            case Dorvetec.DorvetecEnums.CreateType.CopyAssociatedObject:
            case Dorvetec.DorvetecEnums.CreateType.CopySpecificObject:
                CreateObjects(token, createType);
                break;
            case Dorvetec.DorvetecEnums.CreateType.NewToken:
                CreateTokens(token);
                break;
        }
    }

    /// <summary>
    /// Resolves an optional source object and the entity type, works out the count, facility,
    /// location and table rows, then creates count objects in a loop. Every early return and the
    /// normal end call PrimaryExit.A(token, false).
    /// </summary>
    private void CreateObjects(TokenRunSpace token, Dorvetec.DorvetecEnums.CreateType createType)
    {
        Agent2 source = null;
        // NewObject needs no source. Each copy type resolves its source differently, and an
        // unresolved source traces and leaves through PrimaryExit before anything is created.
        if (createType != Dorvetec.DorvetecEnums.CreateType.NewObject)
        {
            if (createType == Dorvetec.DorvetecEnums.CreateType.CopyParentObject)
            {
                source = ElementResolver.ResolveElement<Agent2>(token, ElementResolver.ObjectType.ParentObject, CreateTypeProperty(), false, false);
            }
            else if (createType == Dorvetec.DorvetecEnums.CreateType.CopyAssociatedObject)
            {
                source = ElementResolver.ResolveElement<Agent2>(token, ElementResolver.ObjectType.AssociatedObject, CreateTypeProperty(), false, false);
            }
            else if (createType == Dorvetec.DorvetecEnums.CreateType.CopySpecificObject)
            {
                source = ElementResolver.ResolveSpecificElement<Agent2>(token, OriginalEntityObjectProperty(), false, false);
            }
            if (source == null)
            {
                if (token.TraceFlag)
                {
                    token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.aRj());
                }
                PrimaryExit.A(token, false);
                return;
            }
        }
        // The entity type is the entity object the property names (the static parent of its
        // population); a population member is replaced by its defining type, so the new objects
        // are of the type rather than copies of that one member.
        Agent2 entityType = ElementResolver.ResolveSpecificElement<Agent2>(token, EntityTypeProperty(), true, true);
        if (entityType != null && entityType.IsAgentPopulationMember)
        {
            entityType = entityType.GetHierarchicalDisplayName().A();
        }
        // For the copy types, an EntityType that does not resolve falls back to the source object,
        // passed through the same GetHierarchicalDisplayName().A() call used for population
        // members.
        if (entityType == null && createType != Dorvetec.DorvetecEnums.CreateType.NewObject && source != null)
        {
            entityType = source.GetHierarchicalDisplayName().A();
        }
        if (entityType == null)
        {
            if (token.TraceFlag)
            {
                token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.aRI());
            }
            PrimaryExit.A(token, false);
            return;
        }
        // The expression value is floored before the int cast, so -0.5 becomes -1 and 0.99 becomes
        // 0, and both end in the count < 1 branch.
        int count = (int)System.Math.Floor((double)NumberToCreateProperty().F(token, token.ParentObjectRunSpace2));
        if (count < 1)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aRi(), count.ToString(), entityType.HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            PrimaryExit.A(token, false);
            return;
        }
        // The facility, location and table rows are worked out once and reused for every object in
        // the loop; location keeps Location2.bif unless one of the branches below replaces it.
        ObjectRunSpace facility = null;
        Location2 location = Location2.bif;
        RefSetCache tableRows = null;
        if (createType == Dorvetec.DorvetecEnums.CreateType.NewObject)
        {
            // When the parent object itself supports a facility view it becomes the facility.
            // Otherwise its current facility is used, and the logical location's Location is taken
            // only when that object sits in the very same facility run space (reference equality).
            if (token.ParentObjectRunSpace2.GetSupportsFacilityView())
            {
                facility = token.ParentObjectRunSpace2;
            }
            else
            {
                facility = token.ParentObjectRunSpace2.CurrentFacilityRunSpace;
                ObjectRunSpace logicalLocation = token.ParentObjectRunSpace2.ObjectUsedAsMyLogicalLocation;
                if (object.ReferenceEquals(logicalLocation.CurrentFacilityRunSpace, facility))
                {
                    location = logicalLocation.Location;
                }
            }
            // Table rows on the token win when present and non-empty; otherwise those of the
            // entity type are used.
            if (token.TableRows != null && !token.TableRows.IsEmpty)
            {
                tableRows = token.TableRows;
            }
            else
            {
                tableRows = entityType.TableRows;
            }
        }
        else if (source != null)
        {
            // Copies take their facility, location and table rows from the source object.
            facility = source.CurrentFacilityRunSpace;
            location = source.Location;
            tableRows = source.TableRows;
        }
        // The wait action is evaluated once, before the loop, so every token started in this call
        // uses the same action.
        Dorvetec.DorvetecEnums.CreateTokenWaitAction waitAction = (Dorvetec.DorvetecEnums.CreateTokenWaitAction)TokenWaitActionProperty().GetEnumValue(token, token.ParentObjectRunSpace2);
        if (token.TraceFlag)
        {
            if (createType == Dorvetec.DorvetecEnums.CreateType.NewObject)
            {
                string message = string.Format(ResourceStrings.aRH(), count.ToString(), entityType.HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            else
            {
                string format = ResourceStrings.aRg();
                string countText = count.ToString();
                string entityName = entityType.HierarchicalName;
                // The copy trace message includes the source name, with an empty string when it is
                // null.
                string sourceName = source?.HierarchicalName;
                if (sourceName == null)
                {
                    sourceName = string.Empty;
                }
                string message = string.Format(format, countText, entityName, sourceName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
        }
        for (int i = 0; i < count; i++)
        {
            // Every object is created from the same entity type with the same facility, location
            // and table rows.
            Agent2 created = entityType.GetHierarchicalDisplayName().A(token, facility, location, tableRows, Dorvetec.ObjectCreationReason.CreateStep);
            // For the copy types the new object copies the source's state through CopyFrom; stock
            // requirements are applied only to NewObject creations that are TravelingEntity
            // instances.
            if (createType != Dorvetec.DorvetecEnums.CreateType.NewObject && source != null)
            {
                created.CopyFrom(source);
            }
            if (createType == Dorvetec.DorvetecEnums.CreateType.NewObject && created is TravelingEntity entity)
            {
                ApplyStockRequirements(token, entity);
            }
            // Only the last iteration writes the saved reference. With count 3, only the third
            // created object is stored, and this happens before that object's token is started
            // below.
            if (i == count - 1)
            {
                App.Expressions3.StateReference state = ElementResolver.ResolveStateOfType(token, SaveCreatedEntityReferenceProperty(), ElementResolver.StateValueDataType.ObjectOrElementReference);
                if ((int)state.Kind == 0)
                {
                    if (token.TraceFlag)
                    {
                        token.traceMethod(token, ExperimentPhase.Member0, ResourceStrings.aRK());
                    }
                    StateVariableAssigner.Assign(token, new ResolvedSlot<StateReference>(SaveCreatedEntityReferenceProperty()), state, (ExpressionValue)(ElementRunSpace)created);
                }
            }
            // A new token is started for each created object only when AlternateExit.bI() is true.
            // It gets the created object and token.ParentLink in the two object positions, plus
            // the current token's entity, active resource and table rows.
            if (AlternateExit.bI())
            {
                TokenRunSpace newToken = token.GetProcessFlow().A(token, this, (ObjectRunSpace)created, token.ParentLink, token.GetEntity(), token.ActiveResource, token.TableRows);
                switch (waitAction)
                {
                    // NewTokensExitFirst passes the new token to AlternateExit.A with no second
                    // argument and without the run space check used by the other two cases.
                    case Dorvetec.DorvetecEnums.CreateTokenWaitAction.NewTokensExitFirst:
                        if (token.TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.aRk(), newToken.HierarchicalName, created.HierarchicalName);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        AlternateExit.A(newToken);
                        break;
                    // NoWait releases the new token only when there is no run space context or the
                    // context reports CanContinue.
                    case Dorvetec.DorvetecEnums.CreateTokenWaitAction.NoWait:
                        if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
                        {
                            AlternateExit.A(newToken, true);
                        }
                        break;
                    // The current token subscribes to the new one before it is released, under the
                    // same CanContinue check as NoWait.
                    case Dorvetec.DorvetecEnums.CreateTokenWaitAction.WaitUntilNewTokenProcessingCompleted:
                        if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
                        {
                            token.Subscribe(newToken, (System.EventHandler<AddInLoader.ElementEventArgs>)null);
                            AlternateExit.A(newToken, true);
                        }
                        break;
                }
            }
        }
        // PrimaryExit is reached once, after the loop has handled every created object.
        PrimaryExit.A(token, false);
    }

    /// <summary>
    /// Turns each usable StockRequirements row into one AddRequirement call on the entity. Rows are
    /// dropped when their skip condition is above zero, when the material does not resolve (with no
    /// trace), or when the quantity is NaN or not positive (traced).
    /// </summary>
    private void ApplyStockRequirements(TokenRunSpace token, TravelingEntity entity)
    {
        int rowCount = StockRequirementsProperty().A(token, token.ParentObjectRunSpace2, null);
        for (int i = 0; i < rowCount; i++)
        {
            using TableCellCursor cursor = StockRequirementsProperty().A(i, token, token.ParentObjectRunSpace2, null, DefinitionKind.CRg);
            // The using declaration disposes the cursor at the end of each iteration, including
            // iterations left early by continue.
            ResolvedSlot<ExpressionProperty> skipCondition = cursor.GetSlot<ExpressionProperty>(3);
            if ((double)skipCondition.Evaluate(token, token.ParentObjectRunSpace2, i) > 0.0)
            {
                continue;
            }
            // The ID is floored and then clamped to the int range, so 4.8 gives 4, 3e9 gives
            // int.MaxValue and -3e9 gives int.MinValue.
            double idNumber = System.Math.Floor((double)cursor.GetSlot<NumericProperty>(0).Evaluate(token, token.ParentObjectRunSpace2, i));
            int id = ((idNumber > 2147483647.0) ? int.MaxValue : ((idNumber < -2147483648.0) ? int.MinValue : ((int)idNumber)));
            InventoryElementRunSpace material = ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, App.Elements.ObjectReferenceProperty>(token, cursor.GetSlot<App.Elements.ObjectReferenceProperty>(1), i, false, false);
            ResolvedSlot<ExpressionProperty> quantitySlot = cursor.GetSlot<ExpressionProperty>(2);
            // The quantity is evaluated before the material null check, so its expression runs
            // even for rows that are then dropped.
            double quantity = (double)quantitySlot.Evaluate(token, token.ParentObjectRunSpace2, i);
            if (material == null)
            {
                continue;
            }
            if (double.IsNaN(quantity) || quantity <= 0.0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRf(), entity.HierarchicalName, id.ToString(), quantity.ToString(), material.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                continue;
            }
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aRF(), entity.HierarchicalName, id.ToString(), quantity.ToString(), material.HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // The requirements holder is created lazily from the run space context's factory on
            // the first valid row; an entity with no valid rows keeps whatever ElementData it
            // already had.
            if (entity.ElementData == null)
            {
                entity.ElementData = ((ElementRunSpace)entity).GetRunSpaceContext().GetStockRequirementsFactory().Create(entity);
            }
            entity.ElementData.AddRequirement(id, material, quantity);
        }
    }

    /// <summary>
    /// Starts count new tokens that share one associated object and one context object. No objects
    /// are created, and every path ends in PrimaryExit.A(token, false).
    /// </summary>
    private void CreateTokens(TokenRunSpace token)
    {
        // If the associated object does not resolve, the token's ParentLink is used; if the
        // context object does not resolve, the token's Parent is used.
        ObjectRunSpace associatedObject = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(token, TokenAssociatedObjectProperty(), false, false);
        if (associatedObject == null)
        {
            associatedObject = token.ParentLink;
        }
        ObjectRunSpace contextObject = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(token, TokenContextObjectProperty(), false, false);
        if (contextObject == null)
        {
            contextObject = token.Parent;
        }
        // The count is derived exactly as in CreateObjects, so 2.7 gives two tokens and 0.5 gives
        // none.
        int count = (int)System.Math.Floor((double)NumberToCreateProperty().F(token, token.ParentObjectRunSpace2));
        if (count >= 1)
        {
            // When AlternateExit.bI() is false, no tokens are started even with a positive count;
            // the step traces and leaves through PrimaryExit.
            if (!AlternateExit.bI())
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRL(), count.ToString(), associatedObject?.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                PrimaryExit.A(token, false);
            }
            else
            {
                // The wait action is read once and applied to every new token in the loop.
                Dorvetec.DorvetecEnums.CreateTokenWaitAction createTokenWaitAction = (Dorvetec.DorvetecEnums.CreateTokenWaitAction)TokenWaitActionProperty().GetEnumValue(token, token.ParentObjectRunSpace2);
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.aRh(), count.ToString(), associatedObject?.HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                for (int i = 0; i < count; i++)
                {
                    // Unlike CreateObjects, the new token gets the resolved associated and context
                    // objects in the two object positions.
                    TokenRunSpace newToken = token.GetProcessFlow().A(token, this, associatedObject, contextObject, token.GetEntity(), token.ActiveResource, token.TableRows);
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.aRG(), newToken.HierarchicalName, associatedObject?.HierarchicalName);
                        token.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                    // The three cases release each token the same way as in CreateObjects: without
                    // a check, or only when the run space context is absent or can continue, with
                    // a subscription first for the waiting case.
                    switch (createTokenWaitAction)
                    {
                        case Dorvetec.DorvetecEnums.CreateTokenWaitAction.NewTokensExitFirst:
                            if (token.TraceFlag)
                            {
                                string message = string.Format(ResourceStrings.aRk(), newToken.HierarchicalName, associatedObject?.HierarchicalName);
                                token.traceMethod(token, ExperimentPhase.Member0, message);
                            }
                            AlternateExit.A(newToken);
                            break;
                        case Dorvetec.DorvetecEnums.CreateTokenWaitAction.NoWait:
                            if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
                            {
                                AlternateExit.A(newToken, true);
                            }
                            break;
                        case Dorvetec.DorvetecEnums.CreateTokenWaitAction.WaitUntilNewTokenProcessingCompleted:
                            if (((ElementRunSpace)token).GetRunSpaceContext() == null || ((ElementRunSpace)token).GetRunSpaceContext().CanContinue())
                            {
                                token.Subscribe(newToken, (System.EventHandler<AddInLoader.ElementEventArgs>)null);
                                AlternateExit.A(newToken, true);
                            }
                            break;
                    }
                }
                PrimaryExit.A(token, false);
            }
        }
        else
        {
            // Counts below 1 only trace and leave through PrimaryExit.
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.aRJ(), count.ToString(), associatedObject?.HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            PrimaryExit.A(token, false);
        }
    }
}
