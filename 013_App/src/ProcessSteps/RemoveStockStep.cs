/*
 * Defines a stock removal step and its run-time logic. RemoveStockStep registers a repeating list
 * of removals, each with a type, bin, material, quantity, quant selection condition, reservation
 * reference and skip condition, plus a state for a removed quant. RemoveStockLogic.Execute walks
 * the rows in order and ignores a row whose skip condition is above zero. For each other row it
 * either releases material from a bin or returns a removal reservation's allocation, and the
 * original token then leaves. ContinueWithStockReference saves a quant and may start another token
 * on the alternate exit.
 */
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;
using Engine;
using ValueProviders;

namespace ProcessSteps
{
    /// <summary>
    /// Definition class that is used to create RemoveStockLogic objects at run time.
    /// </summary>

    [StepCategory("Regular")]
    class RemoveStockStep : TypedStep<RemoveStockStep>
    {
        /// <summary>
        /// Construct a new step definition.
        /// </summary>
        public RemoveStockStep(ModelContext context) : base("RemoveStock", context, ("Removed", "", ""))
        {
            base.n(ResourceStrings.RemoveStepStockElementDefinitionDescription);

            // Only the name Original is set on this exit; unlike the queue step, it gets no
            // display name or description, and the Removed tuple passes empty texts.
            ExitPointItem().Name = "Original";

            // Optional and repeating: each row is one removal, and Execute processes the rows in
            // index order.
            RepeatingPropertyDefinition stockRemovals = new("StockRemovals", this)
            {
                DisplayName = ResourceStrings.StockRemovalsPropertyDisplayName,
                Description = ResourceStrings.StockRemovalsPropertyDescription,
                CategoryName = ResourceStrings.DorvetecGeneralName,
                RequiredValue = false
            };
            // The two groups are attached with ChildDefinitions.A, while the seven property
            // definitions use Add. The basic group opens expanded, the step logic group starts
            // collapsed, and each property names its group through CategoryName.
            PropertyGroup basicGroup = new()
            {
                Name = ResourceStrings.BasicSection,
                Description = ResourceStrings.BasicSection,
                InitiallyExpanded = true,
            };
            stockRemovals.ChildDefinitions.A(basicGroup);

            PropertyGroup stepLogicGroup = new()
            {
                Name = ResourceStrings.DorvetecStepLogicName,
                Description = ResourceStrings.DorvetecStepLogicName,
                InitiallyExpanded = false,
            };
            stockRemovals.ChildDefinitions.A(stepLogicGroup);

            // Default Specific. Execute treats Specific as a bin-and-material release and treats
            // every other value as a reservation return.
            EnumPropertyDefinition stockRemovalType = new EnumPropertyDefinition("StockRemovalType", typeof(StockRemovalType))
            {
                DisplayName = ResourceStrings.StockRemovalTypePropertyDisplayName,
                Description = ResourceStrings.StockRemovalTypePropertyDescription,
                CategoryName = basicGroup.Name,
                DefaultString = StockRemovalType.Specific.ToString()
            };
            ElementReferenceProperty storageBinName = new("StorageBinName", typeof(StorageBinInstance))
            {
                DisplayName = ResourceStrings.StorageBinNamePropertyDisplayName,
                Description = ResourceStrings.StorageBinNamePropertyDescription,
                CategoryName = basicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The bin, material, quantity and selection condition all use stockRemovalType with an
            // Equal condition and d(0.0), and these are the four slots Execute reads in its
            // Specific branch. The reservation reference uses d(1.0) and is read only in the other
            // branch.
            storageBinName.HXa = stockRemovalType;
            storageBinName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            storageBinName.d(0.0);

            ElementReferenceProperty materialName = new("MaterialName", typeof(InventoryElement3))
            {
                DisplayName = ResourceStrings.MaterialNamePropertyDisplayName,
                Description = ResourceStrings.MaterialNamePropertyDescription(),
                CategoryName = basicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            materialName.HXa = stockRemovalType;
            materialName.SwitchNumericCondition = SwitchNumericConditions.Equal;
            materialName.d(0.0);

            // Default 1.0. Execute passes the evaluated value to ReleaseStock unchanged, with no
            // range check here.
            ExpressionPropertyDefinition quantity = new("Quantity")
            {
                DisplayName = ResourceStrings.QuantityPropertyDisplayName,
                Description = ResourceStrings.QuantityPropertyDescription,
                CategoryName = basicGroup.Name,
                DefaultString = "1.0"
            };
            quantity.HXa = stockRemovalType;
            quantity.SwitchNumericCondition = SwitchNumericConditions.Equal;
            quantity.d(0.0);

            // Execute does not evaluate this condition itself; the resolved slot goes to
            // ReleaseStock together with the row index.
            ExpressionPropertyDefinition stockQuantSelection = new("StockQuantSelectionCondition")
            {
                DisplayName = ResourceStrings.StockQuantSelectionPropertyDisplayName,
                Description = ResourceStrings.StockQuantSelectionPropertyDescription,
                CategoryName = basicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
                SupportForeignStates = true
            };
            stockQuantSelection.HXa = stockRemovalType;
            stockQuantSelection.SwitchNumericCondition = SwitchNumericConditions.Equal;
            stockQuantSelection.d(0.0);

            // Read as a MarkerProperty slot in Execute, which returns the reservation's allocation
            // only when the reservation type is Removal.
            ContextEntry stockReservationReference = new("StockReservationReference")
            {
                DisplayName = ResourceStrings.StockReservationReferencePropertyDisplayName,
                Description = ResourceStrings.StockReservationReferencePropertyDescription,
                CategoryName = basicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
                HXa = stockRemovalType,
                SwitchNumericCondition = SwitchNumericConditions.Equal
            };
            stockReservationReference.d(1.0);

            // In Execute a value above 0.0 skips the whole row, so 1 skips it while 0 or a
            // negative value lets it run.
            ExpressionPropertyDefinition skipCondition = new("SkipStockRemovalCondition")
            {
                DisplayName = ResourceStrings.SkipStockRemovalConditionPropertyDisplayName,
                Description = ResourceStrings.SkipStockRemovalConditionPropertyDescription,
                CategoryName = stepLogicGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // Execute reads each row by position: 0 type, 1 bin, 2 material, 3 quantity, 4
            // selection condition, 5 reservation reference, 6 skip condition. This matches the
            // order of these Add calls, so the two must change together.
            stockRemovals.ChildDefinitions.Add(stockRemovalType);
            stockRemovals.ChildDefinitions.Add(storageBinName);
            stockRemovals.ChildDefinitions.Add(materialName);
            stockRemovals.ChildDefinitions.Add(quantity);
            stockRemovals.ChildDefinitions.Add(stockQuantSelection);
            stockRemovals.ChildDefinitions.Add(stockReservationReference);
            stockRemovals.ChildDefinitions.Add(skipCondition);

            // Written only by ContinueWithStockReference, which resolves it as an object or
            // element reference state.
            StateReferenceProperty saveStockQuantReference = new("SaveStockQuantReference")
            {
                DisplayName = ResourceStrings.SaveStockQuantReferencePropertyDisplayName,
                Description = ResourceStrings.SaveStockQuantReferencePropertyDescription,
                CategoryName = ResourceStrings.DorvetecGeneralName,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            saveStockQuantReference.SetReferenceType(StateReferenceType.StockQuantReferenceState);
            saveStockQuantReference.SetIsAssignable(true);

            Bw().Add(stockRemovals);
            Bw().Add(saveStockQuantReference);
        }

        /// <summary>
        /// Construct a new element instance.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            // Each call builds a separate RemoveStockLogic carrying the given name.
            return new RemoveStockLogic(name, HXo);
        }
    }


    internal class RemoveStockLogic : DefinitionBase<RemoveStockStep>
    {
        /// <summary>
        /// Both fields are set only in BindToPropertyInstances. There direct casts are used, unlike
        /// the as casts in the queue step, so an instance of another type throws
        /// InvalidCastException instead of giving null.
        /// </summary>
        private RepeatGroup StockRemovals;
        private StateReference saveStockQuantReference;

        /// <summary>
        /// Create an instance for a specified process.
        /// </summary>
        public RemoveStockLogic(string name, ModelContext context)
            : base(name, context)
        {
        }

        public RepeatGroup StockRemovalsProperty
        {
            get { return StockRemovals; }
            private set { StockRemovals = value; }
        }

        public StateReference SaveStockQuantReferenceProperty
        {
            get { return saveStockQuantReference; }
            private set { saveStockQuantReference = value; }
        }

        protected override void BindToPropertyInstances()
        {
            StockRemovalsProperty = (RepeatGroup)propertyGroup.A((PropertyInstance property) => property.Name == "StockRemovals", RuleOrigin.Cod);
            SaveStockQuantReferenceProperty = (StateReference)propertyGroup.A((PropertyInstance property) => property.Name == "SaveStockQuantReference", RuleOrigin.Cod);
            base.BindToPropertyInstances();
        }

        #region Execution Methods

        /// <summary>
        /// The original token always leaves with PrimaryExit.A(token, true); tokens for removed
        /// quants are started separately through ContinueWithStockReference.
        /// </summary>
        public override void Execute(TokenRunSpace token)
        {
            //Get how many removals there are
            int count = StockRemovalsProperty.A(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);

            for (int i = 0; i < count; i++)
            {
                // The cursor is disposed at the end of each iteration, including rows left early
                // through continue.
                using (TableCellCursor cursor = StockRemovalsProperty.A(i, token, token.ParentObjectRunSpace2, null, DefinitionKind.CRg))
                {
                    ResolvedSlot<ExpressionProperty> skip = cursor.GetSlot<ExpressionProperty>(6);
                    if ((double)skip.Evaluate(token, token.ParentObjectRunSpace2, i) > 0.0)
                    {
                        //the skip condition is true - don't do anything
                        continue;
                    }

                    ResolvedSlot<EnumPropertyItem> removalType = cursor.GetSlot<EnumPropertyItem>(0);
                    // Any removal type other than Specific takes the reservation branch below.
                    if ((StockRemovalType)removalType.EvaluateEnum(token, token.ParentObjectRunSpace2, i) == StockRemovalType.Specific)
                    {
                        //use the positions

                        //find the storage bin
                        StorageRunSpaceBase storage = ElementResolver.ResolveSpecificElementProperty<StorageRunSpaceBase, ObjectReferenceProperty>(token, cursor.GetSlot<ObjectReferenceProperty>(1), i, false, false);

                        //find the material
                        InventoryElementRunSpace material = ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(token, cursor.GetSlot<ObjectReferenceProperty>(2), i, false, false);

                        //get the quantity
                        ResolvedSlot<ExpressionProperty> quantitySlot = cursor.GetSlot<ExpressionProperty>(3);
                        // The quantity is evaluated even when the bin or material turns out null;
                        // in that case the row releases nothing and reports nothing.
                        double quantity = (double)quantitySlot.Evaluate(token, token.ParentObjectRunSpace2, i);

                        ResolvedSlot<ExpressionProperty> stockQuantSelectionCondition = cursor.GetSlot<ExpressionProperty>(4);


                        if (storage != null && material != null)
                        {

                            //remove the stock
                            storage.ReleaseStock(token, material, quantity, stockQuantSelectionCondition, i);
                        }
                    }
                    else
                    {
                        //see if the record has a reservation reference
                        ResolvedSlot<MarkerProperty> reservationSlot = cursor.GetSlot<MarkerProperty>(5);
                        // A null reservation ends the row quietly. A reservation of any other type
                        // is reported with its id and left unchanged.
                        Marker reservation = reservationSlot.ResolveItem(token, token.ParentObjectRunSpace2, i);
                        if (reservation != null)
                        {
                            if (reservation.GetReservationType() == StockReservationType.Removal)
                            {

                                reservation.c().aB().ReturnAllocation(token, reservation);
                            }
                            else
                            {
                                //write a warning
                                ErrorReporter.Report(token, reservationSlot.GetValue(), string.Format(ResourceStrings.TheElementStepWasAskedToRemoveStockFromItsAssignedStockReservationReferenceButTheReservationsTypeWasNotRemoval, reservation.GetId()));
                            }
                        }
                    }
                }
            }

            // This step passes true here, whereas the queue and row steps pass false. Skipped rows
            // and rows that released nothing do not change this call.
            PrimaryExit.A(token, true);
        }

        /// <summary>
        /// This saves the reference to the removed stock quant and lets a new token continue.
        /// </summary>
        internal void ContinueWithStockReference(TokenRunSpace token, StockQuant2 quant)
        {
            //save the state
            App.Expressions3.StateReference state = ElementResolver.ResolveStateOfType(token, SaveStockQuantReferenceProperty, ElementResolver.StateValueDataType.ObjectOrElementReference);
            // The quant is written only when the resolved state's Kind is 0, and it is cast to
            // ElementRunSpace to form the stored value.
            if ((int)state.Kind == 0)
            {
                StateVariableAssigner.Assign(token, new ResolvedSlot<StateReference>(SaveStockQuantReferenceProperty), state, (ExpressionValue)(ElementRunSpace)quant);
            }

            if (AlternateExit.bI())
            {
                // The new token takes the original token's link, parent, entity, active resource
                // and table rows. It is created only when AlternateExit.bI() holds, while the
                // state write above happens either way.
                TokenRunSpace next = token.GetProcessFlow().A(token, this, token.ParentLink, token.Parent, token.GetEntity(), token.ActiveResource, token.TableRows);
                AlternateExit.A(next, true);
            }
        }

        #endregion
    }
}

namespace App.Facility
{
    /// <summary>
    /// The value of a ContextEntry: the name of the state that holds a stock reservation reference.
    /// </summary>
    internal class MarkerProperty : StateReference
    {
        /// <summary>
        /// Built from a definition and a table row like any StateReference; the only thing this
        /// class adds is GetMarker.
        /// </summary>
        public MarkerProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>The reservation the named state holds while a model runs; null when it holds none.</summary>
        public App.Collections.Marker GetMarker(AutoCompleteProviders.IRunSpaceContext context, ObjectRunSpace objectRunSpace, int index)
        {
            // A new expression StateReference is built on every call and its Value is returned, so
            // nothing is cached between calls.
            return new App.Expressions3.StateReference(this, context, objectRunSpace, index, null).Value;
        }
    }
}
