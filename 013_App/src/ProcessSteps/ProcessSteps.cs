/*
 * Declares three token-driven process steps: stock reservation, run restart, and resume. Each step
 * class builds its editable property definitions in its constructor and returns a separate
 * instance object from CreateInstance. For the reserve and restart steps, that instance binds the
 * named properties in BindToPropertyInstances and acts on an arriving token in Execute. For
 * reservation, Execute resolves the entity, rents a stock reserver from the run's pool and
 * repeatedly tries each requirement. It saves every reservation through SaveReservation, returns
 * the reserver and sends the token on. The name strings given to definitions in the constructors
 * are the keys the instances use when binding.
 */
using System;
using System.Linq;
using Dorvetec.DorvetecEnums;
using GalteZa.Extensions;
using Dorvetec;

namespace ProcessSteps {
	/// <summary>
	/// Definition side of stock reservation: the constructor declares the properties a user edits,
	/// and CreateInstance yields the ReserveStockStepInstance that reads them at run time.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	internal class ReserveStockStep: global::App.Facility.TypedStep<ReserveStockStep> {
		/// <summary>
		/// Registers the step as ReserveStock and passes a tuple whose first entry is Reserved,
		/// whereas RestartRun and Resume pass a null tuple for the same argument.
		/// </summary>
		public ReserveStockStep(AgentStatistics.ModelContext context): base("ReserveStock", context, new System.ValueTuple<string, string, string>("Reserved", "", "")) {
			n(AddInContexts.ResourceStrings.alD());
			ExitPointItem().Name = "Original";
			// SelectionRules is a repeating group whose rows each carry the ten child definitions
			// added further down. Execute hands the whole group to the stock reserver when renting
			// it, so the rows are read by the reserver rather than by code in this step.
			global::App.Properties.RepeatingPropertyDefinition selectionRules = new global::App.Properties.RepeatingPropertyDefinition("SelectionRules", this) {
				DisplayName = AddInContexts.ResourceStrings.afB(),
				Description = AddInContexts.ResourceStrings.afa(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				RequiredValue = false
			};
			// Rule rows are split into two groups: the main group starts expanded and the advanced
			// group starts collapsed. The children below copy one of these group names into
			// CategoryName.
			ValueProviders.PropertyGroup mainGroupInit = new ValueProviders.PropertyGroup();
			mainGroupInit.Name = AddInContexts.ResourceStrings.Dv();
			mainGroupInit.Description = AddInContexts.ResourceStrings.Dv();
			mainGroupInit.InitiallyExpanded = true;
			ValueProviders.PropertyGroup mainGroup = mainGroupInit;
			selectionRules.ChildDefinitions.A(mainGroup);
			ValueProviders.PropertyGroup advancedGroupInit = new ValueProviders.PropertyGroup();
			advancedGroupInit.Name = AddInContexts.ResourceStrings.cP();
			advancedGroupInit.Description = AddInContexts.ResourceStrings.cP();
			advancedGroupInit.InitiallyExpanded = false;
			ValueProviders.PropertyGroup advancedGroup = advancedGroupInit;
			selectionRules.ChildDefinitions.A(advancedGroup);
			// PhaseNumber defaults to the expression text 1 and, like the rest of the main-group
			// children, takes mainGroup.Name as its category.
			global::App.Storage.ExpressionPropertyDefinition phaseNumber = new global::App.Storage.ExpressionPropertyDefinition("PhaseNumber") {
				DisplayName = AddInContexts.ResourceStrings.aFV(),
				Description = AddInContexts.ResourceStrings.aFu(),
				CategoryName = mainGroup.Name,
				DefaultString = "1"
			};
			// Accepts only elements of type ChildStorageLocation, is optional, and is empty by
			// default.
			global::App.Elements.ElementReferenceProperty startingStorageAreaName = new global::App.Elements.ElementReferenceProperty("StartingStorageAreaName", typeof(global::App.Storage.ChildStorageLocation)) {
				DisplayName = AddInContexts.ResourceStrings.afF(),
				Description = AddInContexts.ResourceStrings.afe(),
				CategoryName = mainGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Defaults are stored as text: the StockSelectionRuleType member with value 2 is
			// converted to its name by ToString.
			global::App.Storage.EnumPropertyDefinition ruleType = new global::App.Storage.EnumPropertyDefinition("RuleType", typeof(Dorvetec.DorvetecEnums.StockSelectionRuleType)) {
				DisplayName = AddInContexts.ResourceStrings.aFW(),
				Description = AddInContexts.ResourceStrings.aFv(),
				CategoryName = mainGroup.Name,
				DefaultString = ((Dorvetec.DorvetecEnums.StockSelectionRuleType)2).ToString()
			};
			// SubRuleType is the controlling property for SelectionCondition, SortValueExpression
			// and SortOrder, each of which has HXa set to it. Its default is the member with value
			// 0.
			global::App.Storage.EnumPropertyDefinition subRuleType = new global::App.Storage.EnumPropertyDefinition("SubRuleType", typeof(Dorvetec.DorvetecEnums.StockSelectionSubRuleType)) {
				DisplayName = AddInContexts.ResourceStrings.afH(),
				Description = AddInContexts.ResourceStrings.afg(),
				CategoryName = mainGroup.Name,
				DefaultString = ((Dorvetec.DorvetecEnums.StockSelectionSubRuleType)0).ToString()
			};
			// SupportForeignStates is switched on here, on SortValueExpression and on
			// ParentStorageAreaCondition, but not on the other expressions in the row.
			global::App.Storage.ExpressionPropertyDefinition selectionConditionInit = new global::App.Storage.ExpressionPropertyDefinition("SelectionCondition") {
				DisplayName = AddInContexts.ResourceStrings.afA(),
				Description = AddInContexts.ResourceStrings.aFz(),
				CategoryName = mainGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			((App.Model.PropertyDefinition)selectionConditionInit).HXa = (global::App.Properties.NumericPropertyDefinition)subRuleType;
			// All three SubRuleType dependants use SwitchNumericConditions value 0.
			// SelectionCondition receives 0 through d, while the two sort properties below receive
			// 1.
			selectionConditionInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)selectionConditionInit).d(0d);
			global::App.Storage.ExpressionPropertyDefinition selectionCondition = selectionConditionInit;
			// SortValueExpression defaults to the expression text 0.0.
			global::App.Storage.ExpressionPropertyDefinition sortValueExpressionInit = new global::App.Storage.ExpressionPropertyDefinition("SortValueExpression") {
				DisplayName = AddInContexts.ResourceStrings.afE(),
				Description = AddInContexts.ResourceStrings.afd(),
				CategoryName = mainGroup.Name,
				DefaultString = "0.0",
				RequiredValue = false,
				SupportForeignStates = true
			};
			((App.Model.PropertyDefinition)sortValueExpressionInit).HXa = (global::App.Properties.NumericPropertyDefinition)subRuleType;
			sortValueExpressionInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)sortValueExpressionInit).d(1d);
			global::App.Storage.ExpressionPropertyDefinition sortValueExpression = sortValueExpressionInit;
			global::App.Storage.EnumPropertyDefinition sortOrderInit = new global::App.Storage.EnumPropertyDefinition("SortOrder", typeof(Dorvetec.DorvetecEnums.SortOrder)) {
				DisplayName = AddInContexts.ResourceStrings.afD(),
				Description = AddInContexts.ResourceStrings.afc(),
				CategoryName = mainGroup.Name,
				DefaultString = ((Dorvetec.DorvetecEnums.SortOrder)0).ToString()
			};
			((App.Model.PropertyDefinition)sortOrderInit).HXa = (global::App.Properties.NumericPropertyDefinition)subRuleType;
			sortOrderInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)sortOrderInit).d(1d);
			global::App.Storage.EnumPropertyDefinition sortOrder = sortOrderInit;
			// This condition and the two that follow belong to the advanced group, are optional,
			// and start as empty expression text.
			global::App.Storage.ExpressionPropertyDefinition skipSelectionRuleCondition = new global::App.Storage.ExpressionPropertyDefinition("SkipSelectionRuleCondition") {
				DisplayName = AddInContexts.ResourceStrings.aFK(),
				Description = AddInContexts.ResourceStrings.aFj(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			global::App.Storage.ExpressionPropertyDefinition stockRequirementCondition = new global::App.Storage.ExpressionPropertyDefinition("StockRequirementCondition") {
				DisplayName = AddInContexts.ResourceStrings.afG(),
				Description = AddInContexts.ResourceStrings.aff(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			global::App.Storage.ExpressionPropertyDefinition parentStorageAreaCondition = new global::App.Storage.ExpressionPropertyDefinition("ParentStorageAreaCondition") {
				DisplayName = AddInContexts.ResourceStrings.aFU(),
				Description = AddInContexts.ResourceStrings.aFt(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			// Attaches all ten row definitions to SelectionRules, in the order they were created;
			// the two groups were attached earlier through A.
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)phaseNumber);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)startingStorageAreaName);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)ruleType);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)subRuleType);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)selectionCondition);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)sortValueExpression);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)sortOrder);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)skipSelectionRuleCondition);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)stockRequirementCondition);
			selectionRules.ChildDefinitions.Add((App.Model.PropertyDefinition)parentStorageAreaCondition);
			// Three assignable state references let the step write results back.
			// SaveStockReservationReference receives each reservation in SaveReservation.
			// SavePhaseNumber and SaveStartingStorageAreaReference are passed to TryReserve in
			// Execute. Each reference gets its own reference type number through SetReferenceType.
			global::App.Facility.StateReferenceProperty saveReservationReferenceInit = new global::App.Facility.StateReferenceProperty("SaveStockReservationReference") {
				DisplayName = AddInContexts.ResourceStrings.aFZ(),
				Description = AddInContexts.ResourceStrings.aFy(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			saveReservationReferenceInit.SetReferenceType((Dorvetec.DorvetecEnums.StateReferenceType)10);
			// Must stay assignable, because SaveReservation writes the reservation into this
			// reference through StateVariableAssigner.
			saveReservationReferenceInit.SetIsAssignable(true);
			global::App.Facility.StateReferenceProperty saveReservationReference = saveReservationReferenceInit;
			// Unlike the reservation reference, this one and the properties after it use the
			// category string from ResourceStrings.cP.
			global::App.Facility.StateReferenceProperty savePhaseNumberInit = new global::App.Facility.StateReferenceProperty("SavePhaseNumber") {
				DisplayName = AddInContexts.ResourceStrings.aFX(),
				Description = AddInContexts.ResourceStrings.aFw(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			savePhaseNumberInit.SetReferenceType((Dorvetec.DorvetecEnums.StateReferenceType)1);
			savePhaseNumberInit.SetIsAssignable(true);
			global::App.Facility.StateReferenceProperty savePhaseNumber = savePhaseNumberInit;
			global::App.Facility.StateReferenceProperty saveStartingAreaInit = new global::App.Facility.StateReferenceProperty("SaveStartingStorageAreaReference") {
				DisplayName = AddInContexts.ResourceStrings.aFG(),
				Description = AddInContexts.ResourceStrings.aFf(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			saveStartingAreaInit.SetReferenceType((Dorvetec.DorvetecEnums.StateReferenceType)8);
			saveStartingAreaInit.SetIsAssignable(true);
			global::App.Facility.StateReferenceProperty saveStartingArea = saveStartingAreaInit;
			// The minimum and maximum quantities are expressions defaulting to 0 and Infinity.
			// Execute passes both property objects, not evaluated numbers, to TryReserve for every
			// requirement it tries.
			global::App.Storage.ExpressionPropertyDefinition minimumQuantity = new global::App.Storage.ExpressionPropertyDefinition("MinimumStockReservationQuantity") {
				DisplayName = AddInContexts.ResourceStrings.aFT(),
				Description = AddInContexts.ResourceStrings.aFs(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = "0"
			};
			global::App.Storage.ExpressionPropertyDefinition maximumQuantity = new global::App.Storage.ExpressionPropertyDefinition("MaximumStockReservationQuantity") {
				DisplayName = AddInContexts.ResourceStrings.aFS(),
				Description = AddInContexts.ResourceStrings.aFr(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = "Infinity"
			};
			// EntityType defaults to the StockEntityType member with value 1. Execute passes it
			// together with EntityObject, which names it as HXa with d(2), to
			// ResolveElementFromObject.
			global::App.Storage.EnumPropertyDefinition entityType = new global::App.Storage.EnumPropertyDefinition("EntityType", typeof(Dorvetec.DorvetecEnums.StockEntityType)) {
				DisplayName = AddInContexts.ResourceStrings.aFR(),
				Description = AddInContexts.ResourceStrings.aFq(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = ((Dorvetec.DorvetecEnums.StockEntityType)1).ToString()
			};
			global::App.Elements.ElementReferenceProperty entityObjectInit = new global::App.Elements.ElementReferenceProperty("EntityObject") {
				DisplayName = AddInContexts.ResourceStrings.aFQ(),
				Description = AddInContexts.ResourceStrings.aFp(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)entityObjectInit).HXa = (global::App.Properties.NumericPropertyDefinition)entityType;
			entityObjectInit.d(2d);
			global::App.Elements.ElementReferenceProperty entityObject = entityObjectInit;
			// Registers the eight top-level definitions through Bw; the ten row definitions are
			// not added here because they are reached only through SelectionRules.
			Bw().Add((App.Model.PropertyDefinition)selectionRules);
			Bw().Add((App.Model.PropertyDefinition)saveReservationReference);
			Bw().Add((App.Model.PropertyDefinition)savePhaseNumber);
			Bw().Add((App.Model.PropertyDefinition)saveStartingArea);
			Bw().Add((App.Model.PropertyDefinition)minimumQuantity);
			Bw().Add((App.Model.PropertyDefinition)maximumQuantity);
			Bw().Add((App.Model.PropertyDefinition)entityType);
			Bw().Add((App.Model.PropertyDefinition)entityObject);
		}
		/// <summary>
		/// Each placed step gets its own instance, built from the given name and HXo.
		/// </summary>
		public override App.Model.ObjectInstance CreateInstance(string name) {
			return new ReserveStockStepInstance(name, HXo);
		}
	}
	/// <summary>
	/// Run-time side of ReserveStockStep: it keeps the bound property objects and performs
	/// reservations when a token executes the step.
	/// </summary>
	internal class ReserveStockStepInstance: App.Facility.DefinitionBase<ReserveStockStep> {
		/// <summary>
		/// These fields are filled once in BindToPropertyInstances and are read elsewhere only
		/// through the getter methods below.
		/// </summary>
		private App.Properties.RepeatGroup selectionRules;
		private App.Facility.StateReference saveReservationReference;
		private App.Facility.StateReference savePhaseNumber;
		private App.Facility.StateReference saveStartingAreaReference;
		private App.Storage.ExpressionProperty minimumReservationQuantity;
		private App.Storage.ExpressionProperty maximumReservationQuantity;
		private App.Storage.EnumPropertyItem entityType;
		private App.Elements.ObjectReferenceProperty entityObject;
		public ReserveStockStepInstance(string name, AgentStatistics.ModelContext context): base(name, context) {
		}
		protected override void BindToPropertyInstances() {
			// Each lookup matches a property by the exact name string declared in the
			// ReserveStockStep constructor and casts it to the expected type. A definition renamed
			// there without the same change here no longer binds.
			SetSelectionRules((App.Properties.RepeatGroup) propertyGroup.A(ass => ass.Name == "SelectionRules", App.Bindings.RuleOrigin.Cod));
			SetSaveReservationReference((App.Facility.StateReference) propertyGroup.A(ass => ass.Name == "SaveStockReservationReference", App.Bindings.RuleOrigin.Cod));
			SetSavePhaseNumber((App.Facility.StateReference) propertyGroup.A(ass => ass.Name == "SavePhaseNumber", App.Bindings.RuleOrigin.Cod));
			SetSaveStartingAreaReference((App.Facility.StateReference) propertyGroup.A(ass => ass.Name == "SaveStartingStorageAreaReference", App.Bindings.RuleOrigin.Cod));
			SetMinimumReservationQuantity((App.Storage.ExpressionProperty) propertyGroup.A(ass => ass.Name == "MinimumStockReservationQuantity", App.Bindings.RuleOrigin.Cod));
			SetMaximumReservationQuantity((App.Storage.ExpressionProperty) propertyGroup.A(ass => ass.Name == "MaximumStockReservationQuantity", App.Bindings.RuleOrigin.Cod));
			SetEntityType((App.Storage.EnumPropertyItem) propertyGroup.A(ass => ass.Name == "EntityType", App.Bindings.RuleOrigin.Cod));
			SetEntityObject((App.Elements.ObjectReferenceProperty) propertyGroup.A(ass => ass.Name == "EntityObject", App.Bindings.RuleOrigin.Cod));
			// The base binding runs only after this step's own eight properties are stored.
			base.BindToPropertyInstances();
		}
		/// <summary>
		/// The getters are methods, not properties, and return whatever binding stored, so they
		/// yield null until BindToPropertyInstances has run.
		/// </summary>
		public App.Properties.RepeatGroup SelectionRules() {
			return selectionRules;
		}
		/// <summary>
		/// The private setters are called only from BindToPropertyInstances.
		/// </summary>
		private void SetSelectionRules(App.Properties.RepeatGroup value) {
			selectionRules = value;
		}
		public App.Facility.StateReference SaveReservationReference() {
			return saveReservationReference;
		}
		private void SetSaveReservationReference(App.Facility.StateReference value) {
			saveReservationReference = value;
		}
		public App.Facility.StateReference SavePhaseNumber() {
			return savePhaseNumber;
		}
		private void SetSavePhaseNumber(App.Facility.StateReference value) {
			savePhaseNumber = value;
		}
		public App.Facility.StateReference SaveStartingAreaReference() {
			return saveStartingAreaReference;
		}
		private void SetSaveStartingAreaReference(App.Facility.StateReference value) {
			saveStartingAreaReference = value;
		}
		public App.Storage.ExpressionProperty MinimumReservationQuantity() {
			return minimumReservationQuantity;
		}
		private void SetMinimumReservationQuantity(App.Storage.ExpressionProperty value) {
			minimumReservationQuantity = value;
		}
		public App.Storage.ExpressionProperty MaximumReservationQuantity() {
			return maximumReservationQuantity;
		}
		private void SetMaximumReservationQuantity(App.Storage.ExpressionProperty value) {
			maximumReservationQuantity = value;
		}
		public App.Storage.EnumPropertyItem EntityType() {
			return entityType;
		}
		private void SetEntityType(App.Storage.EnumPropertyItem value) {
			entityType = value;
		}
		public App.Elements.ObjectReferenceProperty EntityObject() {
			return entityObject;
		}
		private void SetEntityObject(App.Elements.ObjectReferenceProperty value) {
			entityObject = value;
		}
		/// <summary>
		/// Reserves stock for every requirement of the resolved entity that still has unreserved
		/// quantity. It then sends the token on through PrimaryExit whether or not an entity was
		/// found or anything was reserved.
		/// </summary>
		public override void Execute(App.Tokens.TokenRunSpace token) {
			// Resolves the entity from EntityType and EntityObject, with both flags false. A null
			// entity, or one without ElementData, skips the reserver and the loop entirely.
			App.Containers.TravelingEntity entity = App.Bindings.ElementResolver.ResolveElementFromObject<App.Containers.TravelingEntity>(token, EntityType(), EntityObject(), false, false);
			if(entity?.ElementData != null) {
				// The reserver is rented from the run-space context's pool and set up with the
				// entity, the token and the SelectionRules group. The same pool takes it back
				// after the loop.
				Logs.StockReserver reserver = (((App.Elements.ElementRunSpace) token).GetRunSpaceContext().GetStockReserverPool()).Rent(entity, token, SelectionRules());
				int index = 0;
				// Loops while the reserver's Storage is the very same object as the entity and
				// index is inside the requirement list, which is re-read each pass. Example with
				// three requirements: index 0 has nothing unreserved and advances. Index 1
				// reserves and resets to 0, then index 0 advances again. Index 1, now fully
				// reserved, advances; index 2 fails; index 3 ends the loop.
				while((object) entity == (object) reserver.Storage && index < entity.ElementData.GetRequirements().Count) {
					App.Collections.Marker reservation;
					// A requirement counts only if its unreserved quantity is above zero,
					// TryReserve returns true and the reservation is non-null. Short-circuit
					// evaluation keeps TryReserve from being called for fully reserved
					// requirements.
					if(entity.ElementData.GetRequirements()[index].GetUnreservedQuantity() > 0d && reserver.TryReserve(entity.ElementData.GetRequirements()[index], SavePhaseNumber(), SaveStartingAreaReference(), MinimumReservationQuantity(), MaximumReservationQuantity(), out reservation) && reservation != null) {
						SaveReservation(token, reservation);
						// After every success the scan restarts from the first requirement, so a
						// partly reserved requirement is tried again and earlier ones are
						// rechecked.
						index = 0;
					}
					else {
						// A skipped or failed requirement moves the scan on; once index reaches
						// the count, the loop ends.
						index++;
					}
				}
				((App.Elements.ElementRunSpace) token).GetRunSpaceContext().GetStockReserverPool().Return(reserver);
			}
			// Reached after the reserver is returned, or straight away when no usable entity was
			// resolved.
			PrimaryExit.A(token, true);
		}
		/// <summary>
		/// Called once per successful reservation, so a single token passing through the step can
		/// cause several assignments and several alternate-exit tokens.
		/// </summary>
		private void SaveReservation(App.Tokens.TokenRunSpace token, App.Collections.Marker reservation) {
			// Resolves the state behind SaveStockReservationReference, requesting the
			// StorageStockReservationReference data type.
			App.Expressions3.StateReference state = App.Bindings.ElementResolver.ResolveStateOfType(token, SaveReservationReference(), App.Bindings.ElementResolver.StateValueDataType.StorageStockReservationReference);
			// The reservation is stored only when the resolved state's Kind is 0. For any other
			// Kind nothing is assigned, but the alternate-exit check below still runs.
			if((int) state.Kind == 0) {
				App.Bindings.StateVariableAssigner.Assign(token, new App.Bindings.ResolvedSlot<App.Facility.StateReference>(SaveReservationReference()), state, (Engine.ExpressionValue) reservation);
			}
			// When AlternateExit.bI() is true, the token's process flow is asked through A for a
			// token, given this step and the current token's parent link, parent, entity, active
			// resource and table rows. That returned token, not the original, goes out the
			// alternate exit.
			if(AlternateExit.bI()) {
				App.Tokens.TokenRunSpace clone = token.GetProcessFlow().A(token, this, token.ParentLink, token.Parent, token.GetEntity(), token.ActiveResource, token.TableRows);
				AlternateExit.A(clone, true);
			}
		}
	}
	/// <summary>
	/// Run-restart step with no properties of its own. Its instance either stops and suspends the
	/// run or raises a runtime warning, depending on the run context.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	internal class RestartRunStep: global::App.Facility.TypedStep<RestartRunStep> {
		/// <summary>
		/// Passes a null tuple to the base, unlike ReserveStock's Reserved tuple.
		/// </summary>
		public RestartRunStep(AgentStatistics.ModelContext context): base("RestartRun", context, default(System.ValueTuple<string, string, string>?)) {
			n(AddInContexts.ResourceStrings.ald());
		}
		public override App.Model.ObjectInstance CreateInstance(string name) {
			return new RestartRunStepInstance(name, HXo);
		}
	}
	/// <summary>
	/// Instance with nothing to bind; its BindToPropertyInstances only defers to the base.
	/// </summary>
	internal class RestartRunStepInstance: App.Facility.DefinitionBase<RestartRunStep> {
		public RestartRunStepInstance(string name, AgentStatistics.ModelContext context): base(name, context) {
		}
		protected override void BindToPropertyInstances() {
			base.BindToPropertyInstances();
		}
		/// <summary>
		/// Both branches finish by sending the token through PrimaryExit with false, where
		/// ReserveStock passes true.
		/// </summary>
		public override void Execute(App.Tokens.TokenRunSpace token) {
			// The branch depends only on ReportsWarningsAsErrors. When it is true, the end time is
			// set and the run is suspended. Otherwise a RuntimeWarning named
			// NotLicensedToUseRestartRunStep is raised.
			if(((App.Elements.ElementRunSpace) token).GetRunSpaceContext().ReportsWarningsAsErrors()) {
				if(token.TraceFlag) {
					// The trace text fills a format string with three values: the time-source
					// value converted to UnitType 1, that unit's label, and the execution number
					// plus one. An execution number of 0 is therefore shown as 1.
					string message = string.Format(AddInContexts.ResourceStrings.aTO(), ((App.Elements.ElementRunSpace) token).GetRunSpaceContext().ConvertUnits(token.GetTimeSource().d(), (Dorvetec.DorvetecEnums.UnitType) 1).ToString(), ((App.Elements.ElementRunSpace) token).GetRunSpaceContext().GetUnitLabel((Dorvetec.DorvetecEnums.UnitType) 1), (((App.Elements.ElementRunSpace) token).GetRunSpaceContext().GetExecutionNumber() + 1).ToString());
					token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, message);
					// In interactive run mode, a second trace line taken from ResourceStrings.aTo
					// is written.
					if(((App.Elements.ElementRunSpace) token).GetRunSpaceContext().GetRunMode() == AddInRegistry.ExperimentRunner.RunMode.InteractiveMode) {
						token.traceMethod(token, App.Diagnostics.ExperimentPhase.Member0, AddInContexts.ResourceStrings.aTo());
					}
				}
				// The end time is set to the same time-source value that the trace reports, and
				// SetInfinite(false) follows before the context is marked suspended.
				token.GetTimeSource().SetEndTime(token.GetTimeSource().d());
				token.GetTimeSource().SetInfinite(false);
				((App.Elements.ElementRunSpace) token).GetRunSpaceContext().SetIsSuspended(true);
			}
			else {
				// Nothing is suspended on this branch; the warning goes through the token's
				// runtimeWarningHandler with ParentObjectRunSpace2, the token, two resource
				// strings and null.
				token.runtimeWarningHandler(token.ParentObjectRunSpace2, new App.Diagnostics.RuntimeWarning("NotLicensedToUseRestartRunStep"), token, AddInContexts.ResourceStrings.aYW(), AddInContexts.ResourceStrings.aYv(), null);
			}
			PrimaryExit.A(token, false);
		}
	}
	/// <summary>
	/// Resume step definition: top-level properties describe one resume target. The ResumeActions
	/// repeating group repeats that set per row under prefixed names and adds a skip condition.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular")]
	internal class ResumeStep: global::App.Facility.TypedStep<ResumeStep> {
		public ResumeStep(AgentStatistics.ModelContext context): base("Resume", context, default(System.ValueTuple<string, string, string>?)) {
			n(AddInContexts.ResourceStrings.alE());
			// ResumeType is required and defaults to the SuspendResumeType member with value 0.
			// ProcessName, TokenMatchCondition, ObjectType, FlowRegulatorName and BatchLogicName
			// all have HXa set to it.
			global::App.Storage.EnumPropertyDefinition resumeType = new global::App.Storage.EnumPropertyDefinition("ResumeType", typeof(Dorvetec.DorvetecEnums.SuspendResumeType)) {
				DisplayName = AddInContexts.ResourceStrings.afY(),
				Description = AddInContexts.ResourceStrings.afx(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = ((Dorvetec.DorvetecEnums.SuspendResumeType)0).ToString(),
				RequiredValue = true
			};
			// Against ResumeType, ProcessName and TokenMatchCondition both receive d(0),
			// ObjectType d(1), FlowRegulatorName d(2) and BatchLogicName d(3). ProcessName accepts
			// only ProcessElement.
			global::App.Elements.ElementReferenceProperty processNameInit = new global::App.Elements.ElementReferenceProperty("ProcessName", typeof(global::App.Facility.ProcessElement)) {
				DisplayName = AddInContexts.ResourceStrings.afW(),
				Description = AddInContexts.ResourceStrings.afv(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)processNameInit).A((Dorvetec.DorvetecEnums.PropertyValueListFilterType)0);
			((App.Model.PropertyDefinition)processNameInit).HXa = (global::App.Properties.NumericPropertyDefinition)resumeType;
			processNameInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			processNameInit.d(0d);
			// Process input arguments and return values are disabled for this reference, as they
			// are for ResumeActionsProcessName in the rows.
			processNameInit.AllowProcessInputArguments = false;
			processNameInit.AllowProcessReturnValues = false;
			global::App.Elements.ElementReferenceProperty processName = processNameInit;
			global::App.Storage.ExpressionPropertyDefinition tokenMatchConditionInit = new global::App.Storage.ExpressionPropertyDefinition("TokenMatchCondition") {
				DisplayName = AddInContexts.ResourceStrings.aGA(),
				Description = AddInContexts.ResourceStrings.afz(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			((App.Model.PropertyDefinition)tokenMatchConditionInit).HXa = (global::App.Properties.NumericPropertyDefinition)resumeType;
			tokenMatchConditionInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)tokenMatchConditionInit).d(0d);
			global::App.Storage.ExpressionPropertyDefinition tokenMatchCondition = tokenMatchConditionInit;
			global::App.Storage.EnumPropertyDefinition objectTypeInit = new global::App.Storage.EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.SuspendResumeObjectType)) {
				DisplayName = AddInContexts.ResourceStrings.afV(),
				Description = AddInContexts.ResourceStrings.afu(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = ((Dorvetec.DorvetecEnums.SuspendResumeObjectType)1).ToString()
			};
			((App.Model.PropertyDefinition)objectTypeInit).HXa = (global::App.Properties.NumericPropertyDefinition)resumeType;
			objectTypeInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)objectTypeInit).d(1d);
			global::App.Storage.EnumPropertyDefinition objectType = objectTypeInit;
			// Object takes ObjectType, not ResumeType, as its HXa with d(2). Like EntityObject in
			// ReserveStockStep, it sets no SwitchNumericConditions value.
			global::App.Elements.ElementReferenceProperty objectReferenceInit = new global::App.Elements.ElementReferenceProperty("Object") {
				DisplayName = AddInContexts.ResourceStrings.afU(),
				Description = AddInContexts.ResourceStrings.aft(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)objectReferenceInit).HXa = (global::App.Properties.NumericPropertyDefinition)objectType;
			objectReferenceInit.d(2d);
			global::App.Elements.ElementReferenceProperty objectReference = objectReferenceInit;
			// FlowRegulatorName accepts only RegulatorElement2 elements, and BatchLogicName below
			// only BatchLogicElement.
			global::App.Elements.ElementReferenceProperty flowRegulatorInit = new global::App.Elements.ElementReferenceProperty("FlowRegulatorName", typeof(global::App.Facility.RegulatorElement2)) {
				DisplayName = AddInContexts.ResourceStrings.afT(),
				Description = AddInContexts.ResourceStrings.afs(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)flowRegulatorInit).HXa = (global::App.Properties.NumericPropertyDefinition)resumeType;
			flowRegulatorInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			flowRegulatorInit.d(2d);
			global::App.Elements.ElementReferenceProperty flowRegulator = flowRegulatorInit;
			global::App.Elements.ElementReferenceProperty batchLogicInit = new global::App.Elements.ElementReferenceProperty("BatchLogicName", typeof(global::App.Inventory.BatchLogicElement)) {
				DisplayName = AddInContexts.ResourceStrings.afS(),
				Description = AddInContexts.ResourceStrings.afr(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)batchLogicInit).HXa = (global::App.Properties.NumericPropertyDefinition)resumeType;
			batchLogicInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			batchLogicInit.d(3d);
			global::App.Elements.ElementReferenceProperty batchLogic = batchLogicInit;
			// Each ResumeActions row carries the top-level set again under ResumeActions-prefixed
			// names, plus ResumeActionsSkipResumeCondition.
			global::App.Properties.RepeatingPropertyDefinition resumeActions = new global::App.Properties.RepeatingPropertyDefinition("ResumeActions", this) {
				DisplayName = AddInContexts.ResourceStrings.afX(),
				Description = AddInContexts.ResourceStrings.afw(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				RequiredValue = false
			};
			// Here the main group is named with ResourceStrings.cs, the same string the row
			// properties use as CategoryName. The advanced group uses cP, which only the skip
			// condition shares.
			ValueProviders.PropertyGroup mainGroupInit = new ValueProviders.PropertyGroup();
			mainGroupInit.Name = AddInContexts.ResourceStrings.cs();
			mainGroupInit.Description = AddInContexts.ResourceStrings.cs();
			mainGroupInit.InitiallyExpanded = true;
			ValueProviders.PropertyGroup mainGroup = mainGroupInit;
			ValueProviders.PropertyGroup advancedGroupInit = new ValueProviders.PropertyGroup();
			advancedGroupInit.Name = AddInContexts.ResourceStrings.cP();
			advancedGroupInit.Description = AddInContexts.ResourceStrings.cP();
			advancedGroupInit.InitiallyExpanded = false;
			ValueProviders.PropertyGroup advancedGroup = advancedGroupInit;
			resumeActions.ChildDefinitions.A(mainGroup);
			resumeActions.ChildDefinitions.A(advancedGroup);
			// The row-level ResumeType is required and has the same default, display name and
			// description as the top-level one.
			global::App.Storage.EnumPropertyDefinition actionResumeType = new global::App.Storage.EnumPropertyDefinition("ResumeActionsResumeType", typeof(Dorvetec.DorvetecEnums.SuspendResumeType)) {
				DisplayName = AddInContexts.ResourceStrings.afY(),
				Description = AddInContexts.ResourceStrings.afx(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = ((Dorvetec.DorvetecEnums.SuspendResumeType)0).ToString(),
				RequiredValue = true
			};
			// Row properties repeat the top-level HXa links but point at ResumeActionsResumeType
			// and ResumeActionsObjectType, so each row refers to its own controlling properties.
			global::App.Elements.ElementReferenceProperty actionProcessNameInit = new global::App.Elements.ElementReferenceProperty("ResumeActionsProcessName", typeof(global::App.Facility.ProcessElement)) {
				DisplayName = AddInContexts.ResourceStrings.afW(),
				Description = AddInContexts.ResourceStrings.afv(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)actionProcessNameInit).A((Dorvetec.DorvetecEnums.PropertyValueListFilterType)0);
			((App.Model.PropertyDefinition)actionProcessNameInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionResumeType;
			actionProcessNameInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			actionProcessNameInit.d(0d);
			actionProcessNameInit.AllowProcessInputArguments = false;
			actionProcessNameInit.AllowProcessReturnValues = false;
			global::App.Elements.ElementReferenceProperty actionProcessName = actionProcessNameInit;
			global::App.Storage.ExpressionPropertyDefinition actionTokenMatchConditionInit = new global::App.Storage.ExpressionPropertyDefinition("ResumeActionsTokenMatchCondition") {
				DisplayName = AddInContexts.ResourceStrings.aGA(),
				Description = AddInContexts.ResourceStrings.afz(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false,
				SupportForeignStates = true
			};
			((App.Model.PropertyDefinition)actionTokenMatchConditionInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionResumeType;
			actionTokenMatchConditionInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)actionTokenMatchConditionInit).d(0d);
			global::App.Storage.ExpressionPropertyDefinition actionTokenMatchCondition = actionTokenMatchConditionInit;
			global::App.Storage.EnumPropertyDefinition actionObjectTypeInit = new global::App.Storage.EnumPropertyDefinition("ResumeActionsObjectType", typeof(Dorvetec.DorvetecEnums.SuspendResumeObjectType)) {
				DisplayName = AddInContexts.ResourceStrings.afV(),
				Description = AddInContexts.ResourceStrings.afu(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = ((Dorvetec.DorvetecEnums.SuspendResumeObjectType)1).ToString()
			};
			((App.Model.PropertyDefinition)actionObjectTypeInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionResumeType;
			actionObjectTypeInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			((App.Model.PropertyDefinition)actionObjectTypeInit).d(1d);
			global::App.Storage.EnumPropertyDefinition actionObjectType = actionObjectTypeInit;
			global::App.Elements.ElementReferenceProperty actionObjectInit = new global::App.Elements.ElementReferenceProperty("ResumeActionsObject") {
				DisplayName = AddInContexts.ResourceStrings.afU(),
				Description = AddInContexts.ResourceStrings.aft(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)actionObjectInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionObjectType;
			actionObjectInit.d(2d);
			global::App.Elements.ElementReferenceProperty actionObject = actionObjectInit;
			global::App.Elements.ElementReferenceProperty actionFlowRegulatorInit = new global::App.Elements.ElementReferenceProperty("ResumeActionsFlowRegulatorName", typeof(global::App.Facility.RegulatorElement2)) {
				DisplayName = AddInContexts.ResourceStrings.afT(),
				Description = AddInContexts.ResourceStrings.afs(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)actionFlowRegulatorInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionResumeType;
			actionFlowRegulatorInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			actionFlowRegulatorInit.d(2d);
			global::App.Elements.ElementReferenceProperty actionFlowRegulator = actionFlowRegulatorInit;
			global::App.Elements.ElementReferenceProperty actionBatchLogicInit = new global::App.Elements.ElementReferenceProperty("BatchLogicName", typeof(global::App.Inventory.BatchLogicElement)) {
				DisplayName = AddInContexts.ResourceStrings.afS(),
				Description = AddInContexts.ResourceStrings.afr(),
				CategoryName = AddInContexts.ResourceStrings.cs(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((App.Model.PropertyDefinition)actionBatchLogicInit).HXa = (global::App.Properties.NumericPropertyDefinition)actionResumeType;
			actionBatchLogicInit.SwitchNumericCondition = (Dorvetec.DorvetecEnums.SwitchNumericConditions)0;
			actionBatchLogicInit.d(3d);
			global::App.Elements.ElementReferenceProperty actionBatchLogic = actionBatchLogicInit;
			// The only row property in the advanced group, with no top-level counterpart.
			global::App.Storage.ExpressionPropertyDefinition actionSkipResumeCondition = new global::App.Storage.ExpressionPropertyDefinition("ResumeActionsSkipResumeCondition") {
				DisplayName = AddInContexts.ResourceStrings.afZ(),
				Description = AddInContexts.ResourceStrings.afy(),
				CategoryName = AddInContexts.ResourceStrings.cP(),
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Attaches all eight row definitions to ResumeActions in creation order, after the two
			// groups.
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionResumeType);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionProcessName);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionTokenMatchCondition);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionObjectType);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionObject);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionFlowRegulator);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionBatchLogic);
			resumeActions.ChildDefinitions.Add((App.Model.PropertyDefinition)actionSkipResumeCondition);
			// Registers the seven top-level definitions and then the repeating group through Bw;
			// the row definitions reach the step only through ResumeActions.
			Bw().Add((App.Model.PropertyDefinition)resumeType);
			Bw().Add((App.Model.PropertyDefinition)processName);
			Bw().Add((App.Model.PropertyDefinition)tokenMatchCondition);
			Bw().Add((App.Model.PropertyDefinition)objectType);
			Bw().Add((App.Model.PropertyDefinition)objectReference);
			Bw().Add((App.Model.PropertyDefinition)flowRegulator);
			Bw().Add((App.Model.PropertyDefinition)batchLogic);
			Bw().Add((App.Model.PropertyDefinition)resumeActions);
		}
		/// <summary>
		/// The instance type here is ResumeStep2, built from the given name and HXo.
		/// </summary>
		public override App.Model.ObjectInstance CreateInstance(string name) {
			return new ResumeStep2(name, HXo);
		}
	}
}
