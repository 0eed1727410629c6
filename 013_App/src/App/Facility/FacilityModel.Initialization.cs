/*
 * Gives the facility model its fixed type identity, creates each instance's empty collections and
 * helper lists, and passes schema edits on to the models in ChildModels. The static constructor
 * sets the GUID arrays and factory delegates once. Initialize must run on an instance before any
 * enumeration member, because those members iterate the lists it creates without null tests. Most
 * Notify overrides run the base logic, keep the name registry in step where names change, tell
 * grid listeners, and hand a notifier to each direct child model. Most property notifications end
 * with Update(glt) when the changed set belongs to this instance, then call F(). Handler lists are
 * changed through compare-and-swap loops, so concurrent adds and removes are not lost.
 */
namespace App.Facility
{
    internal partial class FacilityModel : App.Elements.ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
    {
        /// <summary>
        /// Runs once, before any static member of FacilityModel is first used. The assignments run
        /// in the order written, so BuildInterfaceProcessOffsets runs after every GUID array and
        /// factory delegate is already set.
        /// </summary>
        static FacilityModel()
        {
            // A fixed literal, so every run of the program gets the same TypeGuid value.
            TypeGuid = new System.Guid("{9990707F-BF75-4dd6-A150-A814B74A0EB0}");
            DefinitionName = "IntelligentObject";
            // Both delegates come from the shared DelegateCache instance. Get below hands Factory
            // to ModelContext.A along with the lookup key.
            Factory = DelegateCache.Instance.CreateFacility;
            TypeMapFactory = DelegateCache.Instance.CreateTypeMap;
            // Holds fifteen entries. ExtraGuids below holds eleven and AdditionalGuids seventeen.
            // Each array is rebuilt only here, so editing an entry changes it for every instance.
            ImplicitRootGuids = new System.Guid[]
            {
                new System.Guid("{585953CA-C744-444b-92D9-8AF032F3E9A1}"),
                new System.Guid("{0D40FBF0-8206-443f-B771-65F85633A2F6}"),
                new System.Guid("{1D0CCF22-61F9-4fc0-9B3C-01D17E71402D}"),
                new System.Guid("{5F44138F-A5F7-40d1-AB9A-EEA7C5F0254E}"),
                new System.Guid("{1BC342DC-9D96-49f2-AE4A-AF8F05416564}"),
                new System.Guid("{35BA214C-D634-4a12-BA95-572F131B3BAB}"),
                new System.Guid("{6DF5A963-685F-49fb-901C-3683E5D8C754}"),
                new System.Guid("{91316EC9-4805-41e3-A4FF-DBEFFE5BC1EE}"),
                new System.Guid("{4AD0D0CE-2B18-4968-BC54-562ED46AC8A5}"),
                new System.Guid("{840E1952-0A07-4fce-AE96-9D4DDAA9E1EF}"),
                new System.Guid("{5F89278E-BFE6-4867-97C5-3C24C83C5DA7}"),
                new System.Guid("{078E9330-0F90-4770-A474-3CB06FAE1DB5}"),
                new System.Guid("{93D39DA5-5BA1-4ae1-A526-15BDB27D48E4}"),
                new System.Guid("{FF39356C-A4F9-412c-BB3D-14BAF4DC5D11}"),
                new System.Guid("{205487E1-5E9E-4b70-B80B-A6C333F7F872}")
            };
            ExtraGuids = new System.Guid[]
            {
                new System.Guid("{61B3CF47-28E9-4D9B-8405-6ED671E44AB0}"),
                new System.Guid("{4F421110-A261-458B-852C-02D74E2647A8}"),
                new System.Guid("{739855FE-A2A5-45B1-84EB-0A33E2385D2E}"),
                new System.Guid("{33612660-55EE-45BF-AD65-85B5124C9C04}"),
                new System.Guid("{A2FCF176-D85E-4C19-BE9B-AC4C53021D0F}"),
                new System.Guid("{B6D12DBB-F320-4352-A596-5977D4B1E80D}"),
                new System.Guid("{C444ADD7-FB57-4511-84E9-B12C2111AB57}"),
                new System.Guid("{6CD8D676-FCAF-461E-BB3D-21584FBDB368}"),
                new System.Guid("{4282A743-03DC-4D26-9934-C697BF232435}"),
                new System.Guid("{0BCE0296-AA3F-43DE-8186-AC134A46588F}"),
                new System.Guid("{684860AE-DAE1-4F44-B182-41F2895B984E}")
            };
            // These literals use lowercase hex while the arrays above use uppercase. System.Guid
            // parses both to the same value, so the casing has no effect.
            AdditionalGuids = new System.Guid[]
            {
                new System.Guid("{9f03c63a-37fc-40c7-b19e-cacc916f9ee9}"),
                new System.Guid("{d272f7ff-9ecf-4b3f-b6ec-e43e0537dd71}"),
                new System.Guid("{55492d1b-cd92-46c9-befa-10b08a814ba4}"),
                new System.Guid("{ac31d50b-5446-4aa4-a841-6bd126b5e36d}"),
                new System.Guid("{aa60368f-1cf6-4647-9bdc-2e10673cd7ef}"),
                new System.Guid("{b9e4bb45-cf87-4cc3-a9f6-1574a9a0e63a}"),
                new System.Guid("{deb828dc-8422-43ac-b0ac-b131bc42c9fd}"),
                new System.Guid("{ff5f61d2-1816-48b1-a579-702b40d08642}"),
                new System.Guid("{255a2fd2-c57a-488e-b929-9f369d2faf92}"),
                new System.Guid("{53e4406f-c22f-4a9e-86bf-394b98dbf078}"),
                new System.Guid("{e0294ed6-c94a-4f5f-8cbb-6a3a2447153d}"),
                new System.Guid("{0442830b-eec1-491c-8fc8-8ac8afe6a38a}"),
                new System.Guid("{f46cd2a7-297b-4dfa-9b98-1ac430ecc75f}"),
                new System.Guid("{db8a2da6-d9f3-4d28-9d8b-b23f2cc12d64}"),
                new System.Guid("{85637e2e-6833-4505-b4ec-1acbcf60a0d4}"),
                new System.Guid("{d5b56f09-fef9-461c-80c3-c99e869d4086}"),
                new System.Guid("{7ed0b2e4-6781-4e13-b65a-46c3a90b38a4}")
            };
            // Assigned last, after the arrays it sits beside are already filled.
            InterfaceProcessOffsets = BuildInterfaceProcessOffsets();
        }
        /// <summary>
        /// Looks the model up in the given context under the key dQK and passes Factory along. Two
        /// calls on the same context use the same key.
        /// </summary>
        public static App.Facility.FacilityModel Get(AgentStatistics.ModelContext ec)
        {
            return ec.A<App.Facility.FacilityModel>(AgentStatistics.ModelContext.ModelKeys.dQK, Factory);
        }
        /// <summary>
        /// A short alias with the same result as Get.
        /// </summary>
        public static App.Facility.FacilityModel a(AgentStatistics.ModelContext ec) => Get(ec);

        /// <summary>
        /// The flag lives on the context as switch dqe, not on a model instance. Every caller that
        /// shares a context therefore sees the same value, and GetFlag reads back whatever SetFlag
        /// stored last.
        /// </summary>
        public static void SetFlag(AgentStatistics.ModelContext ec, bool ed)
        {
            ec.SetSwitch(AgentStatistics.ModelContext.Switch.dqe, ed);
        }
        public static bool GetFlag(AgentStatistics.ModelContext ec)
        {
            return ec.IsOn(AgentStatistics.ModelContext.Switch.dqe);
        }
        /// <summary>
        /// A constant false for every FacilityModel, returned to the base class.
        /// </summary>
        protected override bool DefineSchemaInConstructor => false;
        /// <summary>
        /// Returns false unless a subclass overrides it. DefaultResourceLogic below follows the
        /// same pattern.
        /// </summary>
        public virtual bool DefaultRunnable
        {
            get
            {
                return false;
            }
        }
        public virtual bool DefaultResourceLogic
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// An empty hook: by default it adds no grid items to ec, and subclasses add theirs by
        /// overriding it.
        /// </summary>
        public virtual void GetAdditionalProperties(PropertyGrid.GridItemList ec, App.Model.PropertyGridContext propertyBagDefinition)
        {
        }
        /// <summary>
        /// Stores the runtime, the identity and the parent, and replaces every collection with a
        /// new empty one. If an instance is initialized again, its earlier contents are dropped,
        /// not merged. The isDestroying argument is stored as IsTemplate.
        /// </summary>
        private void Initialize(AddInRegistry.ExperimentRunner model, System.Guid id, bool isDestroying, App.Facility.FacilityModel parentPropertyBag)
        {
            this.Runtime = model;
            this.InstanceGuid = id;
            // GetElementObjects, GetChildFacilities and ForEachObject iterate these lists with
            // foreach and no null test. A foreach over a null list throws NullReferenceException,
            // so these lists must exist before any of those methods runs.
            this.Elements2 = new System.Collections.Generic.List<App.Facility.AttachedObjectType>();
            this.Connectors = new System.Collections.Generic.List<App.Containers.FacilityNode>();
            this.Links = new System.Collections.Generic.List<App.Containers.NetworkLink>();
            this.Elements3 = new AgentStatistics.ElementList();
            // A capacity of 2 only sizes the first internal array; the list still grows past two
            // entries. Later code tests ChildModels for null even though this line always sets it.
            this.ChildModels = new System.Collections.Generic.List<App.Facility.FacilityModel>(2);
            this.Experiments2 = new System.Collections.Generic.List<App.Facility.ProcessElement>(2);
            this.Resources = new System.Collections.Generic.List<App.Tokens.TokenInstance>(2);
            this.ParentFacility = parentPropertyBag;
            this.Attachments = new System.Collections.Generic.List<App.Inventory.NetworkElementInstance>();
            // Each helper collection gets this model in its constructor, so the helpers are bound
            // to the instance being initialized and must be created after the lists above.
            this.ElementPropertyHelper = new Constraints.ChangeoverMatrixCollection(this);
            this.ObjectInstanceHelper = new Engine.UserFunctionTableCollection(this);
            this.StateHelper = new App.Bindings.ResourceLogExpressionList(this);
            this.ScheduleHelper = new App.Bindings.ResourceStateExpressionList(this);
            this.TokenHelper = new App.Bindings.CapacityLogExpressionCollection(this);
            this.LinkHelper = new Logs.TaskLogExpressionCollection(this);
            this.ResourceHelper = new Constraints.TaskStateLogExpressionCollection(this);
            this.ConnectorHelper = new App.Bindings.InfoLogExpressionCollection(this);
            this.NodeHelper = new Logs.ConstraintExpressionList(this);
            this.ExperimentHelper = new App.Definitions.TransporterUsageLogExpressionList(this);
            this.ViewHelper = new Logs.MaterialUsageLogExpressionCollection(this);
            this.RunHelper = new Logs.InventoryReviewExpressions(this);
            this.ReportHelper = new Logs.StateObservationLogExpressionList(this);
            this.ConstraintHelper = new Logs.TallyObservationLogExpressionList(this);
            this.ProcessHelper = new Logs.PeriodicOutputStatisticLogExpressionCollection(this);
            this.DisplayHelper = new Logs.PeriodicStateLogExpressions(this);
            this.EventHelper = new Logs.PeriodicTallyLogExpressions(this);
            this.IsTemplate = isDestroying;
        }
        /// <summary>
        /// Looks up fifteen properties by name in the set returned by Bw(), using origin Cod, and
        /// sets each one's local visibility to false. ShowResourceProperties sets the same fifteen
        /// to true. The two name lists must stay identical, or a property hidden here could never
        /// be shown again.
        /// </summary>
        private void HideResourceProperties()
        {
            App.Model.PropertyDefinitionSet propertyBags = this.Bw();
            propertyBags.A("ResourceIdleCostRate", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("ResourceCostPerUse", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("ResourceUsageCostRate", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("LogResourceUsage", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("DisplayCategory", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("DisplayColor", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("IncludeInPlanResourceConstraints", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("CapacityType", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            // The only entry given by the InitialCapacity member instead of a string literal.
            // ShowResourceProperties uses the same member, so both methods reach the same
            // property.
            propertyBags.A(InitialCapacity, App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("InitialWorkSchedule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("WorkDayExceptions", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("WorkPeriodExceptions", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("RankingRule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("RankingExpression", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
            propertyBags.A("DynamicSelectionRule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (false), propertyBags);
        }
        /// <summary>
        /// Mirrors HideResourceProperties entry for entry, passing true in place of false.
        /// </summary>
        private void ShowResourceProperties()
        {
            App.Model.PropertyDefinitionSet propertyBags = this.Bw();
            propertyBags.A("ResourceIdleCostRate", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("ResourceCostPerUse", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("ResourceUsageCostRate", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("LogResourceUsage", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("DisplayCategory", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("DisplayColor", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("IncludeInPlanResourceConstraints", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("CapacityType", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A(InitialCapacity, App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("InitialWorkSchedule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("WorkDayExceptions", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("WorkPeriodExceptions", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("RankingRule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("RankingExpression", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
            propertyBags.A("DynamicSelectionRule", App.Bindings.RuleOrigin.Cod).SetLocalVisible(new bool? (true), propertyBags);
        }
        /// <summary>
        /// True exactly when IsRootClass() is true for this instance.
        /// </summary>
        public override bool IsJustAFactory
        {
            get
            {
                return this.IsRootClass();
            }
        }
        /// <summary>
        /// Builds a new list on every read: a copy of this model's own instances from BX(),
        /// followed by each child model's full list, fetched recursively. Duplicates are kept. For
        /// example, three own instances plus children with one and two instances give a list of
        /// six.
        /// </summary>
        public override System.Collections.Generic.List<App.Model.ObjectInstance> AllAssociatedInstancesOfThisPropertyBagList
        {
            get
            {
                // The List constructor copies the elements, so callers can change the result
                // without changing what BX() holds.
                System.Collections.Generic.List<App.Model.ObjectInstance> allAssociatedPropertyBagList = new System.Collections.Generic.List<App.Model.ObjectInstance>(this.BX());
                if (this.ChildModels != null)
                {
                    foreach (App.Facility.FacilityModel childPropertyBag in this.ChildModels)
                    {
                        allAssociatedPropertyBagList.AddRange(childPropertyBag.AllAssociatedInstancesOfThisPropertyBagList);
                    }
                }
                return allAssociatedPropertyBagList;
            }
        }
        /// <summary>
        /// Works like AllAssociatedInstancesOfThisPropertyBagList but drops ParentElement from each
        /// level's own list before adding the children. List.Remove takes out only the first match
        /// and does nothing when there is none. With own instances [P, X, Y], where P is
        /// ParentElement, and one child giving [Z], the result is [X, Y, Z].
        /// </summary>
        public System.Collections.Generic.List<App.Model.ObjectInstance> GetAllAssociatedInstances()
        {
            System.Collections.Generic.List<App.Model.ObjectInstance> allAssociatedPropertyBagList = new System.Collections.Generic.List<App.Model.ObjectInstance>(this.BX());
            allAssociatedPropertyBagList.Remove(this.ParentElement);
            if (this.ChildModels != null)
            {
                foreach (App.Facility.FacilityModel childPropertyBag in this.ChildModels)
                {
                    allAssociatedPropertyBagList.AddRange(childPropertyBag.GetAllAssociatedInstances());
                }
            }
            return allAssociatedPropertyBagList;
        }
        /// <summary>
        /// Visits each distinct definition of type T found on the elements from GetElements, in
        /// element order. A visitor result of true ends the whole walk at once. If three elements
        /// share one definition D, the visitor runs once for D.
        /// </summary>
        public void ForEachOfType<T>(ItemVisitor<T> visitor)
            where T : App.Facility.FacilityModel
        {
            System.Collections.Generic.List<T> visitedList = new System.Collections.Generic.List<T>();
            foreach (App.Facility.AttachedObjectType propertyBag in this.GetElements())
            {
                // visitedList.Contains is a linear scan using Equals, so the cost grows with the
                // number of distinct definitions already visited.
                if (propertyBag.definition is T && !visitedList.Contains((T)propertyBag.definition))
                {
                    visitedList.Add((T)propertyBag.definition);
                    bool stopVisiting = visitor((T)propertyBag.definition);
                    if (stopVisiting)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike ForEachOfType, it tests the element itself against T rather than its definition,
        /// and it does not skip repeats. Each matching element is passed in order until the visitor
        /// returns true.
        /// </summary>
        public void ForEachPropertyBagOfType<T>(ItemVisitor<T> visitor)
            where T : App.Facility.AttachedObjectType
        {
            foreach (App.Facility.AttachedObjectType propertyBag in this.GetElements())
            {
                if (propertyBag is T)
                {
                    bool stopVisiting = visitor((T)propertyBag);
                    if (stopVisiting)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// The attached objects, then the connector nodes, in the order the model's intelligent
        /// objects are enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<App.Facility.AttachedObjectType> GetElementObjects()
        {
            // The iterator is lazy: the lists are read only while the caller enumerates. Adding to
            // or removing from Elements2 or Connectors during enumeration makes List raise
            // InvalidOperationException.
            foreach (App.Facility.AttachedObjectType element in this.Elements2)
            {
                yield return element;
            }
            foreach (App.Containers.FacilityNode node in this.Connectors)
            {
                yield return node;
            }
        }
        /// <summary>
        /// Collects the definitions of all attached objects and connectors as a set, so a
        /// definition shared by several objects appears once. A definition that is not a
        /// FacilityModel becomes null through the as cast, and the HashSet then holds a single null
        /// entry.
        /// </summary>
        public System.Collections.Generic.HashSet<App.Facility.FacilityModel> GetChildFacilities()
        {
            System.Collections.Generic.HashSet<App.Facility.FacilityModel> namePropCollection = new System.Collections.Generic.HashSet<App.Facility.FacilityModel>();
            foreach (App.Facility.AttachedObjectType property in this.Elements2)
            {
                namePropCollection.Add(property.definition as App.Facility.FacilityModel);
            }
            foreach (App.Containers.FacilityNode property in this.Connectors)
            {
                namePropCollection.Add(property.definition as App.Facility.FacilityModel);
            }
            return namePropCollection;
        }
        /// <summary>
        /// An alias that forwards to ForEachObject with the same visitor.
        /// </summary>
        public void A(System.Action<App.Elements.Element> visit) => this.ForEachObject(visit);

        /// <summary>
        /// Visits, in this order, Experiments2, Elements2, Elements3 and Connectors, all from this
        /// model only. Objects inside child models are not visited. A handler that changes one of
        /// these lists while it runs makes the foreach throw.
        /// </summary>
        public void ForEachObject(System.Action<App.Elements.Element> visit)
        {
            foreach (App.Facility.ProcessElement property in this.Experiments2)
            {
                visit(property);
            }
            foreach (App.Facility.AttachedObjectType property in this.Elements2)
            {
                visit(property);
            }
            foreach (App.Elements.Element property in this.Elements3)
            {
                visit(property);
            }
            foreach (App.Containers.FacilityNode property in this.Connectors)
            {
                visit(property);
            }
        }
        /// <summary>
        /// An alias for the model-visitor overload below.
        /// </summary>
        internal void A(System.Action<App.Facility.FacilityModel> visitor) => this.ForEachObject(visitor);

        /// <summary>
        /// Visits direct ChildModels only, in list order. Every notifier's Apply reaches child
        /// models through this overload. EnumerateSubFacilities is the walk that goes further down.
        /// </summary>
        internal void ForEachObject(System.Action<App.Facility.FacilityModel> visitor)
        {
            if (this.ChildModels != null)
            {
                foreach (App.Facility.FacilityModel childPropertyBag in this.ChildModels)
                {
                    visitor(childPropertyBag);
                }
            }
        }
        /// <summary>
        /// Each derived model, followed by the models derived from it in turn.
        /// </summary>
        private System.Collections.Generic.IEnumerable<App.Facility.FacilityModel> EnumerateSubFacilities()
        {
            // Walks depth-first, yielding each child before that child's own children. Children A,
            // with child A1, and B yield A, A1, B.
            if (this.ChildModels == null)
            {
                yield break;
            }
            foreach (App.Facility.FacilityModel childPropertyBag in this.ChildModels)
            {
                yield return childPropertyBag;
                foreach (App.Facility.FacilityModel nestedPropertyBag in childPropertyBag.EnumerateSubFacilities())
                {
                    yield return nestedPropertyBag;
                }
            }
        }
        /// <summary>
        /// Skips the validation refresh when DeferIfSuspended(null) is true. Runtime may be null, in which case
        /// nothing is refreshed.
        /// </summary>
        private void RefreshOwner(PropertyGrid.IGridObject ec)
        {
            if (this.DeferIfSuspended(default(bool?)))
            {
                return;
            }
            this.Runtime?.GetValidationErrors().A(ec, true, true);
        }
        /// <summary>
        /// An editor raises (B) or withdraws (b) an error on a grid object under its label; either
        /// way the object's errors are checked again, which takes up or drops the entry.
        /// </summary>
        public void B(PropertyGrid.IGridObject item, string label) => this.RefreshOwner(item);
        public void b(PropertyGrid.IGridObject item, string label) => this.RefreshOwner(item);
        /// <summary>
        /// Adds value to PropertyInsertedHandlers without a lock. The loop reads the current
        /// delegate and builds a combined one, since delegates are immutable. CompareExchange then
        /// stores the combined delegate only if the field still holds what was read. If another
        /// thread changed it first, CompareExchange returns the newer value and the loop combines
        /// again, so neither handler is lost. Combining with a null field yields value itself.
        /// </summary>
        public void ForEachObject(System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> value)
        {
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> original;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> comparand;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> action;
            original = this.PropertyInsertedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>)System.Delegate.Combine(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>>(ref this.PropertyInsertedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Uses the same compare-and-swap loop as the add above, but with Delegate.Remove, which
        /// drops the last occurrence of value's invocation list. If value was never added, the
        /// field stays as it was. Removing the only handler leaves null, which the ?.Invoke in
        /// NotifyPropertyInserted skips.
        /// </summary>
        public void DetachListenerSource(System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> value)
        {
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> original;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> comparand;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> action;

            original = this.PropertyInsertedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>)System.Delegate.Remove(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>>(ref this.PropertyInsertedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Runs the base first, then registers the name, revalidates, requests an update, fires the
        /// insert handlers and reaches the child models. It ends with the Update and F() steps
        /// shared by the other property notifications. The handlers therefore see the state the
        /// base call left.
        /// </summary>
        public override void NotifyPropertyInserted(App.Model.PropertyDefinitionSet propertyDefinition, App.Model.PropertyDefinition propertyHolder, int insertedIndex, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource> insertedCategories)
        {
            // The notifier carries the index, the property and the category values, so each child
            // model's Apply gets the same data.
            PropertyInsertNotifier notifier = new PropertyInsertNotifier();
            notifier.index = insertedIndex;
            notifier.property = propertyHolder;
            notifier.values = insertedCategories;
            base.NotifyPropertyInserted(propertyDefinition, propertyHolder, insertedIndex, insertedCategories);
            // When ba() is true the name is not registered. NotifyPropertyRemoved and
            // NotifyPropertyReplaced use the same test before unregistering, which keeps the
            // registry symmetric.
            if (!propertyHolder.ba())
            {
                this.RegisterName(propertyHolder.Name, propertyHolder);
            }
            // The inserted property itself is passed as the grid object whose errors are checked
            // again.
            this.RefreshOwner(propertyHolder);
            this.RequestUpdate();
            // Handlers run synchronously on the calling thread with the same index and categories.
            // A null field means no handler is attached.
            this.PropertyInsertedHandlers?.Invoke(propertyHolder, insertedIndex, insertedCategories);
            if (propertyDefinition.C())
            {
                // The notifier is given two entry points, and which one is used depends on whether
                // category data came with the insert. A null insertedCategories goes through
                // notifier.InsertProperty instead of notifier.RestoreWithValues.
                if (insertedCategories != null)
                {
                    this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.RestoreWithValues));
                }
                else
                {
                    this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.InsertProperty));
                }
            }
            // An update is requested again, now after the child models have also been notified.
            this.RequestUpdate();
            // A reference comparison: Update(glt) runs only when dvG is this very instance, not
            // just an equal object.
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            // F() is the last call on the set, made whether or not the branches above ran.
            propertyDefinition.F();
        }
        /// <summary>
        /// Adds to PropertyRemovedHandlers, the list NotifyPropertyRemoved invokes. It uses the
        /// same lock-free loop as the insert handlers.
        /// </summary>
        public void AddItemUpdated(System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> value)
        {
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> original;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> comparand;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> action;

            original = this.PropertyRemovedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>)System.Delegate.Combine(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>>(ref this.PropertyRemovedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Takes value back out of PropertyRemovedHandlers. It does nothing if value was never
        /// added.
        /// </summary>
        public void RemoveItemUpdated(System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> value)
        {
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> original;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> comparand;
            System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> action;

            original = this.PropertyRemovedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>)System.Delegate.Remove(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>>>(ref this.PropertyRemovedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Runs in nearly the reverse order of an insert. The name is unregistered and listeners
        /// and child models are told first, then the base runs, then the handlers fire. After that,
        /// the property's validation entries are cleared and each runner in the model's DXe is
        /// revalidated.
        /// </summary>
        public override void NotifyPropertyRemoved(App.Model.PropertyDefinitionSet propertyDefinition, App.Model.PropertyDefinition propertyHolder, int removedIndex, System.Collections.Generic.Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource> removedCategories)
        {
            // The notifier keeps the removed property, its old index and its categories, so
            // listeners and child models get the same data.
            PropertyChangeNotifier notifier = new PropertyChangeNotifier();
            notifier.property = propertyHolder;
            notifier.index = removedIndex;
            notifier.values = removedCategories;
            if (!propertyHolder.ba())
            {
                this.UnregisterName(propertyHolder.Name, propertyHolder);
            }
            // Each listener that ProcessListeners selects is passed to notifier.NotifyListener.
            // The flags IncludingInherited and IncludeOwn decide which listeners qualify.
            this.ProcessListeners(new System.Action<PropertyGrid.IParentObjectListener>(notifier.NotifyListener), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            // Child models hear of the removal only when C() is true for the set.
            if (propertyDefinition.C())
            {
                this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            }
            base.NotifyPropertyRemoved(propertyDefinition, propertyHolder, removedIndex, removedCategories);
            this.PropertyRemovedHandlers?.Invoke(propertyHolder, removedIndex, removedCategories);
            // Validation errors recorded against the removed property are dropped, so none remain
            // that point to it.
            this.Runtime.GetValidationErrors().RemoveEntries(propertyHolder);
            if (this.Runtime.Model != null)
            {
                // Skipped when the runtime has no Model. Otherwise ClearObjectClass runs once for
                // each runner in DXe.
                this.Runtime.Model.DXe.ForEach(DelegateCache.Instance.ClearObjectClass);
            }
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            propertyDefinition.F();
        }
        /// <summary>
        /// Adds value to PropertyMovedHandlers with the same compare-and-swap loop as the insert
        /// handlers.
        /// </summary>
        public void ForEachObject(System.Action<App.Model.PropertyDefinitionSet, int, int> value)
        {
            System.Action<App.Model.PropertyDefinitionSet, int, int> original;
            System.Action<App.Model.PropertyDefinitionSet, int, int> comparand;
            System.Action<App.Model.PropertyDefinitionSet, int, int> action;
            original = this.PropertyMovedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinitionSet, int, int>)System.Delegate.Combine(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinitionSet, int, int>>(ref this.PropertyMovedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Removes value from PropertyMovedHandlers. When the last handler goes the field is null
        /// and NotifyPropertyMoved skips the invoke.
        /// </summary>
        public void DetachListenerSource(System.Action<App.Model.PropertyDefinitionSet, int, int> value)
        {
            System.Action<App.Model.PropertyDefinitionSet, int, int> original;
            System.Action<App.Model.PropertyDefinitionSet, int, int> comparand;
            System.Action<App.Model.PropertyDefinitionSet, int, int> action;
            original = this.PropertyMovedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Model.PropertyDefinitionSet, int, int>)System.Delegate.Remove(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Model.PropertyDefinitionSet, int, int>>(ref this.PropertyMovedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// No name changes here, since only a position moves. The base runs first, then the
        /// handlers, then the child models if C() holds. A move from index 2 to index 0 reaches the
        /// handlers and the notifier as (2, 0).
        /// </summary>
        public override void NotifyPropertyMoved(App.Model.PropertyDefinitionSet propertyDefinition, int originalIndex, int destinationIndex)
        {
            PropertyIndexNotifier notifier = new PropertyIndexNotifier();
            notifier.fromIndex = originalIndex;
            notifier.toIndex = destinationIndex;
            base.NotifyPropertyMoved(propertyDefinition, originalIndex, destinationIndex);
            this.PropertyMovedHandlers?.Invoke(propertyDefinition, originalIndex, destinationIndex);
            if (propertyDefinition.C())
            {
                this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            }
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            propertyDefinition.F();
        }
        /// <summary>
        /// Swaps the name registration, tells listeners, revalidates the new property, requests an
        /// update and passes the notifier to child models. Unlike the other property notifications,
        /// the base runs last, after F().
        /// </summary>
        public override void NotifyPropertyReplaced(App.Model.PropertyDefinitionSet propertyDefinition, int replaceIndex, App.Model.PropertyDefinition originalPropertyHolder, App.Model.PropertyDefinition propertyHolder, App.Model.PropertyDefinition.ReplacedValueHandler customPropHandler)
        {
            PropertyRemoveNotifier notifier = new PropertyRemoveNotifier();
            notifier.oldProperty = originalPropertyHolder;
            notifier.index = replaceIndex;
            notifier.newProperty = propertyHolder;
            notifier.state = customPropHandler;
            // Only the original property is tested with ba(). If it passes, the old name is
            // removed and the new one added, so replacing a property named Speed with one named
            // Rate moves the entry from Speed to Rate.
            if (!originalPropertyHolder.ba())
            {
                this.UnregisterName(originalPropertyHolder.Name, originalPropertyHolder);
                this.RegisterName(propertyHolder.Name, propertyHolder);
            }
            this.ProcessListeners(new System.Action<PropertyGrid.IParentObjectListener>(notifier.NotifyListener), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.RefreshOwner(propertyHolder);
            this.RequestUpdate();
            if (propertyDefinition.C())
            {
                this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            }
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            propertyDefinition.F();
            base.NotifyPropertyReplaced(propertyDefinition, replaceIndex, originalPropertyHolder, propertyHolder, customPropHandler);
        }
        /// <summary>
        /// Besides the usual propagation, it carries the new default into the parent element's
        /// stored value, but only when that value still matches the old default. For an old default
        /// "5" and a new one "7", a value equivalent to "5" takes the form K("7"), while a value of
        /// "9" is left as it is.
        /// </summary>
        public override void NotifyPropertyDefaultChanged(App.Model.PropertyDefinitionSet propertyDefinition, App.Model.PropertyDefinition property, string originalDefaultValue, string value)
        {
            PropertyUpdateNotifier notifier = new PropertyUpdateNotifier();
            notifier.property = property;
            notifier.definitions = propertyDefinition;
            notifier.firstText = originalDefaultValue;
            notifier.secondText = value;
            base.NotifyPropertyDefaultChanged(propertyDefinition, property, originalDefaultValue, value);
            // Runs only when there is a ParentElement, the changed set is this model's own Bw()
            // set, and ReadOnlyGuard.A() is false.
            if (this.ParentElement != null && ReferenceEquals(propertyDefinition, this.Bw()) && !this.ReadOnlyGuard.A())
            {
                // The instance's value is found in propertyGroup under the property's dup key.
                App.Model.PropertyInstance valueString = this.ParentElement.propertyGroup[property.dup];
                if (valueString.HasEquivalentStringValueToDefaultString(originalDefaultValue))
                {
                    valueString.HXJ = valueString.K(value);
                }
            }
            if (propertyDefinition.C())
            {
                this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            }
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            propertyDefinition.F();
        }
        /// <summary>
        /// When a numeric property's default unit subtype changes, stored values still set to the
        /// old subtype are moved to the new one. This covers the parent element and, if a runtime
        /// exists, every instance from each experiment. With an old subtype of 1 and a new one of
        /// 3, a value at 1 becomes 3 and a value at 2 stays at 2.
        /// </summary>
        public override void NotifyNumericPropertyDefaultUnitSubTypeChanged(App.Properties.NumericPropertyDefinition unitReferenceType, App.Model.PropertyDefinitionSet propertyDefinition, int originalUnitSubtype, int value)
        {
            PropertyMoveNotifier notifier = new PropertyMoveNotifier();
            notifier.definitions = propertyDefinition;
            notifier.sourceModel = this;
            notifier.numericProperty = unitReferenceType;
            notifier.firstIndex = originalUnitSubtype;
            notifier.secondIndex = value;
            base.NotifyNumericPropertyDefaultUnitSubTypeChanged(unitReferenceType, propertyDefinition, originalUnitSubtype, value);
            if (this.ParentElement != null && ReferenceEquals(propertyDefinition, this.Bw()))
            {
                // The is pattern fails when the entry is null or not a NumericProperty, so such
                // entries are skipped, not cast.
                if (this.ParentElement.propertyGroup[unitReferenceType.dup] is App.Properties.NumericProperty objectTypeNumericReference && (objectTypeNumericReference.GetIntegerValue() == originalUnitSubtype))
                {
                    objectTypeNumericReference.SetIntegerValue(value);
                }
                // Without a runtime only the parent element is updated; the experiment instances
                // are not reached.
                if (this.Runtime != null)
                {
                    foreach (App.Experimentation.Experiment2 g in this.Runtime.GetExperiments())
                    {
                        foreach (App.Model.ObjectInstance associatedPropertyBag in g.BX())
                        {
                            if (associatedPropertyBag.propertyGroup[unitReferenceType.dup] is App.Properties.NumericProperty objectTypeNumericReference2 && (objectTypeNumericReference2.GetIntegerValue() == originalUnitSubtype))
                            {
                                objectTypeNumericReference2.SetIntegerValue(value);
                            }
                        }
                    }
                }
            }
            if (propertyDefinition.C())
            {
                this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            }
            if (ReferenceEquals(propertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            propertyDefinition.F();
        }
        /// <summary>
        /// Unlike the property notifications, child models are always passed the notifier here,
        /// with no C() test. An update is requested on every call.
        /// </summary>
        public override void NotifyObjectInstanceObjectTypeChanged(App.Properties.ObjectReferenceProperty instance, App.Model.PropertyDefinitionSet hostPropertyDefinition)
        {
            InstanceTypeNotifier notifier = new InstanceTypeNotifier();
            notifier.property = instance;
            notifier.definitions = hostPropertyDefinition;
            base.NotifyObjectInstanceObjectTypeChanged(instance, hostPropertyDefinition);
            this.ProcessListeners(new System.Action<PropertyGrid.IParentObjectListener>(notifier.NotifyListener), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            this.RequestUpdate();
            if (ReferenceEquals(hostPropertyDefinition.dvG, this))
            {
                this.Update(ChangeKind.glt);
            }
            hostPropertyDefinition.F();
        }
        /// <summary>
        /// Adds value to ObjectTypeChangedHandlers. This list is invoked by
        /// NotifyObjectInstanceAutoCreateParametersChanged, not by
        /// NotifyObjectInstanceObjectTypeChanged.
        /// </summary>
        public void ForEachObject(System.Action<App.Properties.ObjectReferenceProperty> value)
        {
            System.Action<App.Properties.ObjectReferenceProperty> original;
            System.Action<App.Properties.ObjectReferenceProperty> comparand;
            System.Action<App.Properties.ObjectReferenceProperty> action;

            original = this.ObjectTypeChangedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Properties.ObjectReferenceProperty>)System.Delegate.Combine(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Properties.ObjectReferenceProperty>>(ref this.ObjectTypeChangedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Removes value from ObjectTypeChangedHandlers with the same compare-and-swap loop.
        /// </summary>
        public void DetachListenerSource(System.Action<App.Properties.ObjectReferenceProperty> value)
        {
            System.Action<App.Properties.ObjectReferenceProperty> original;
            System.Action<App.Properties.ObjectReferenceProperty> comparand;
            System.Action<App.Properties.ObjectReferenceProperty> action;

            original = this.ObjectTypeChangedHandlers;
            do
            {
                comparand = original;
                action = (System.Action<App.Properties.ObjectReferenceProperty>)System.Delegate.Remove(comparand, value);
                original = System.Threading.Interlocked.CompareExchange<System.Action<App.Properties.ObjectReferenceProperty>>(ref this.ObjectTypeChangedHandlers, action, comparand);
            }
            while (original != comparand);
        }
        /// <summary>
        /// Only the base logic and the ObjectTypeChangedHandlers run. No listeners, child models,
        /// Update or F() are involved.
        /// </summary>
        public override void NotifyObjectInstanceAutoCreateParametersChanged(App.Properties.ObjectReferenceProperty instance, App.Model.PropertyDefinitionSet hostPropertyDefinition)
        {
            base.NotifyObjectInstanceAutoCreateParametersChanged(instance, hostPropertyDefinition);
            this.ObjectTypeChangedHandlers?.Invoke(instance);
        }
        /// <summary>
        /// Registers the state's name with no ba() test, unlike properties, then tells every child
        /// model and requests an update. The index is carried by the notifier.
        /// </summary>
        public override void NotifyStateAdded(App.Model.StateCollection hostEntity, App.Model.StateVariable2 state, int insertedIndex)
        {
            StateInsertNotifier notifier = new StateInsertNotifier();
            notifier.index = insertedIndex;
            notifier.state = state;
            base.NotifyStateAdded(hostEntity, state, insertedIndex);
            this.RegisterName(state.Name, state);
            this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            this.RequestUpdate();
            // A null hostEntity, or one whose Model is another model, skips Update(glt).
            if (hostEntity != null && ReferenceEquals(hostEntity.Model, this))
            {
                this.Update(ChangeKind.glt);
            }
        }
        /// <summary>
        /// Unregisters the name, tells listeners and child models, runs the base, then drops
        /// validation entries recorded against the state. No RequestUpdate is made here.
        /// </summary>
        public override void NotifyStateRemoved(App.Model.StateCollection hostEntity, App.Model.StateVariable2 state)
        {
            StateRemoveOnlyNotifier notifier = new StateRemoveOnlyNotifier();
            notifier.state = state;
            this.UnregisterName(state.Name, state);
            this.ProcessListeners(new System.Action<PropertyGrid.IParentObjectListener>(notifier.NotifyListener), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            base.NotifyStateRemoved(hostEntity, state);
            this.Runtime.GetValidationErrors().RemoveEntries(state);
            if (hostEntity != null && ReferenceEquals(hostEntity.Model, this))
            {
                this.Update(ChangeKind.glt);
            }
        }
        /// <summary>
        /// Only the child models and the base are told, in that order. No name change, listener
        /// call, update request or Update(glt) happens.
        /// </summary>
        public override void NotifyStateMoved(App.Model.StateCollection hostEntity, App.Model.StateVariable2 state, int originalIndex, int destinationIndex)
        {
            StateIndexNotifier notifier = new StateIndexNotifier();
            notifier.fromIndex = originalIndex;
            notifier.toIndex = destinationIndex;
            this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            base.NotifyStateMoved(hostEntity, state, originalIndex, destinationIndex);
        }
        /// <summary>
        /// Always swaps the name registration, from the old state's name to the new one's.
        /// Listeners are told before the update request and the child models, and the base runs
        /// last. No Update(glt) is issued.
        /// </summary>
        public override void NotifyStateReplaced(App.Model.StateCollection hostEntity, int replaceIndex, App.Model.StateVariable2 originalState, App.Model.StateVariable2 state)
        {
            StateReplaceNotifier notifier = new StateReplaceNotifier();
            notifier.oldState = originalState;
            notifier.index = replaceIndex;
            notifier.newState = state;
            this.UnregisterName(originalState.Name, originalState);
            this.RegisterName(state.Name, state);
            this.ProcessListeners(new System.Action<PropertyGrid.IParentObjectListener>(notifier.NotifyListener), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
            this.RequestUpdate();
            this.ForEachObject(new System.Action<App.Facility.FacilityModel>(notifier.Apply));
            base.NotifyStateReplaced(hostEntity, replaceIndex, originalState, state);
        }

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// A property was removed from a model: each model of the project is validated again,
            /// since objects made from the model may have used the property.
            /// </summary>
            internal void ClearObjectClass(AddInRegistry.ExperimentRunner runner)
            {
                // Called once for each runner in DXe by NotifyPropertyRemoved.
                runner.GetFacilityModel().ClearValidation();
            }
        }
    }
}
