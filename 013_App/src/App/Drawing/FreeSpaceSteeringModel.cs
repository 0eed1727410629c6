/*
 * Keeps a project's symbols, path decorators, materials and sky box materials beside what the base
 * data source holds. It writes them after the base body in that order, and when reading it offers
 * each element the base leaves unclaimed to them in the same order. Passive notifications sent
 * while nobody listens are kept, one per sender, and replayed to the first handler that
 * subscribes; links opened with no listener are dropped. Items a ModelReader produced are
 * remembered so that Dispose can release those the lists no longer hold. The default entity gets
 * two states, three free space steering properties in five new categories, a token class and a
 * token process. LoadableLibrary reads a saved project's id at once and the rest of it on a
 * background task, and answers for the project's models only after that read has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Presentation;

using App.Adapters;
using App.Elements;
using App.Tables;
using App.Properties;
using App.Storage;
using App.Tokens;
using App.Containers;
using App.Facility;

using Parsing;

using AddInContexts;

using StepDefinitions;
using Steps;

using AgentStatistics;

using Containers;

using App.Bindings;

using AutoCompleteProviders;
using App.Model;

using AddInRegistry;

using PropertyGrid;

using ValueProviders;

using Displays;
using Dorvetec;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using App.Links;
using NamedItemList = Presentation.NamedItemList;

namespace App.Drawing
{
    /// <summary>
    /// Model data source that adds free space steering to the default entity.
    /// </summary>
    internal sealed class FreeSpaceSteeringModel : AddInDataSource, IDisposable, IGridObject
    {
        /// <summary>The project as the property grid shows it (ReloadModels): its class and its name.</summary>
        public string GetGridObjectClassName() => "Project";

        public string GetGridObjectDescription() => string.Empty;

        public string GetGridObjectInstanceName() => Name;

        /// <summary>The project adds no items of its own to the grid's list.</summary>
        public GridItemList GetGridPropertyItemList(GridItemList initialList, PropertyGridContext propertyBagDefinition) => initialList;

        /// <summary>
        /// The symbols of this model
        /// </summary>
        public SymbolList ExtensionStore
        {
            get { return this.symbols; }
        }

        /// <summary>
        /// The path decorators of this model
        /// </summary>
        public PathDecoratorList SharedStore
        {
            get { return this.pathDecorators; }
        }

        /// <summary>
        /// The materials of this model
        /// </summary>
        public NamedItemList MaterialSet
        {
            get { return this.materials; }
        }
        /// <summary>
        /// The sky box materials of this model
        /// </summary>
        public NamedItemList SkyBoxMaterialSet
        {
            get { return this.skyBoxMaterials; }
        }

        private readonly SymbolList symbols;
        private PathDecoratorList pathDecorators;
        /// <summary>
        /// Created by field initializers, so both material lists already exist when the constructor
        /// calls BJ to subscribe to their Inserted and Removed events.
        /// </summary>
        private NamedItemList materials = new NamedItemList("Materials");
        private NamedItemList skyBoxMaterials = new NamedItemList("SkyBoxMaterials");

        /// <summary>
        /// Keyed by sender, so while no handler is subscribed only the latest message of each
        /// sender is kept; the tuple holds the message, the error flag and the click action.
        /// </summary>
        private readonly Dictionary<object, Tuple<string, bool, Action<object>>> pendingNotifications = new Dictionary<object, Tuple<string, bool, Action<object>>>();

		/// <summary>
		/// Subscribers of PassiveNotification, in subscription order; while this list is non-empty,
		/// messages go straight to them and nothing is queued.
		/// </summary>
		private readonly List<Action<object, string, bool, Action<object>>> notificationHandlers = new List<Action<object, string, bool, Action<object>>>();

        /// <summary>
        /// Everything a ModelReader produced during reads, appended by FinishedReading; Dispose
        /// compares these with the live lists, disposes only the items the lists no longer hold,
        /// then sets these to null.
        /// </summary>
        private List<SymbolDefinition> loadedSymbols = new List<SymbolDefinition>();
        private List<MaterialBase> loadedMaterials = new List<MaterialBase>();
        private List<PathDecorator> loadedDecorators = new List<PathDecorator>();

        public FreeSpaceSteeringModel(ModelContext context)
            : base(context)
        {
            // The decorator list is built from the context passed in, and the symbol list from the
            // value of ay(). Both raise Changed into handlers that call Bi, and BJ does the same
            // for the two material lists, so any later change to one of the four lists reaches Bi.
            pathDecorators = new PathDecoratorList(context);
            symbols = new SymbolList(this.ay());
            symbols.Changed += OnSymbolsChanged;
            pathDecorators.Changed += OnPathDecoratorsChanged;
            BJ();
        }

        public ModelContext GetModelContext() => this.ay();

        // Callers reach the symbol list and the model lookup under short names as well.
        public SymbolList bz() => this.ExtensionStore;

        public ExperimentRunner n(string name) => this.FindModel(name);

        // The view lists the definitions of the project's libraries through this name as well.
        public global::App.FunctionBases.LibraryManager GetProject() => this.GetModel();

        /// <summary>
        /// The separator written between the fields of the project's CSV exports: the current
        /// culture's list separator, or a comma where the culture gives none.
        /// </summary>
        public char GetListSeparator()
        {
            // Only the first character is kept: a culture whose list separator is ";" yields ';',
            // a two-character separator yields its first character, and an empty one yields ','.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            return string.IsNullOrEmpty(separator) ? ',' : separator[0];
        }

        // Callers reach the separator under these names as well.
        public char GetCsvDelimiter() => this.GetListSeparator();

        public char CsvDelimiter() => this.GetListSeparator();

        public char GetCharSeparatorCharacter() => this.GetListSeparator();

        public char bB() => this.GetListSeparator();

        /// <summary>
        /// Whether the licence lets the project's views show a pane of the project (models,
        /// experiments, symbols, textures, sky boxes, path decorators) or let a model's views keep
        /// a tracker (state monitor, geographic view, owners, resources, capacities, resource
        /// Gantt, resource information): none without a licence, as the program's other view
        /// gates (ExportSettings) decide.
        /// </summary>
        internal bool IsViewFeatureLicensed() => global::Engine.ExportSettings.GetInstance(this.ay()).IsLicenseValid();

        /// <summary>
        /// This and the twelve short-named members after it all return the one licence check above;
        /// none of them tests anything of its own.
        /// </summary>
        public bool aJ() => IsViewFeatureLicensed();

        public bool aj() => IsViewFeatureLicensed();

        public bool aK() => IsViewFeatureLicensed();

        public bool ak() => IsViewFeatureLicensed();

        public bool aL() => IsViewFeatureLicensed();

        public bool al() => IsViewFeatureLicensed();

        public bool ae() => IsViewFeatureLicensed();

        public bool aF() => IsViewFeatureLicensed();

        public bool aG() => IsViewFeatureLicensed();

        public bool ag() => IsViewFeatureLicensed();

        public bool aH() => IsViewFeatureLicensed();

        public bool ah() => IsViewFeatureLicensed();

        public bool aI() => IsViewFeatureLicensed();

        /// <summary>
        /// True once the project has a file, so it can be packaged.
        /// </summary>
        public bool IsSaved() => !string.IsNullOrEmpty(this.FilePath);

        public bool ContainsRun(ExperimentRunner run) => this.Models.Contains(run);

        public bool F(ExperimentRunner run) => this.ContainsRun(run);

        /// <summary>
        /// Finds a model by name; false when no model has that name.
        /// </summary>
        public bool TryGetRunner(string name, out ExperimentRunner runner)
        {
            // True exactly when FindModel gives a runner; otherwise the out value is null.
            runner = this.FindModel(name);
            return runner != null;
        }

        public event Action<object, string, bool, Action<object>> PassiveNotification
        {
            add
            {
                // The count is taken before adding, so only a subscriber that joins an empty list
                // triggers the replay; later subscribers receive only messages sent after they
                // join.
                var fCount = this.notificationHandlers.Count;
                this.notificationHandlers.Add(value);

                if (fCount != 0)
                {
                    return;
                }

                // Now that a handler exists, OtherDispatch passes each queued message straight to
                // it without touching the queue, which is why the dictionary can be enumerated
                // here and cleared only afterwards. For example, with message A queued for sender
                // S, the new handler receives S and A once.
                foreach (var entry in this.pendingNotifications)
                {
                    this.OtherDispatch(entry.Key, entry.Value.Item1, entry.Value.Item2, entry.Value.Item3);
                }

                this.pendingNotifications.Clear();
            }
			// Once the last handler is removed, later messages queue again.
			remove { this.notificationHandlers.Remove(value); }
        }

		/// <summary>
		/// With no handlers, a message replaces any queued message from the same sender, and a null
		/// message drops it. For example, if S sends A and then B, only B is kept; a later null
		/// from S leaves nothing; a null from a sender with no entry changes nothing. With
		/// handlers, every message, null included, goes to each handler in order.
		/// </summary>
		private void OtherDispatch(object sender, string message, bool isError, Action<object> whenClicked = null)
        {
            if (this.notificationHandlers.Count == 0)
            {
                if (this.pendingNotifications.TryGetValue(sender, out var oldValue))
                {
                    if (message == null)
                    {
                        this.pendingNotifications.Remove(sender);
                    }
                }

                if (message != null)
                {
                    this.pendingNotifications[sender] = Tuple.Create(message, isError, whenClicked);
                }

                return;
            }


            foreach (var entry in this.notificationHandlers)
            {
                entry.Invoke(sender, message, isError, whenClicked);
            }
        }

        // The project's controller subscribes to the messages and to the links opened under these names.
        public void A(Action<object, string, bool, Action<object>> handler) => this.PassiveNotification += handler;

        /// <inheritdoc />
		public override void PassivelyNotify(object sender, string message, bool isError, Action<object> whenClicked = null)
        {
			this.OtherDispatch(sender, message, isError, whenClicked);
        }

        public event Action<string> LinkOpened;

        /// <inheritdoc />
        public override void OpenLink(string linkRepresentation)
        {
            // Unlike passive notifications, links opened while nothing subscribes are not kept.
            LinkOpened?.Invoke(linkRepresentation);
        }

        public void A(Action<string> handler) => this.LinkOpened += handler;

        public event Action EnvironmentChanged;

        public void InitializeEnvironment(ModelAddInEnvironment environment)
        {
            // Registers the environment on each runner DXe yields and raises EnvironmentChanged
            // once, after the last registration, even when DXe yields none.
            foreach (ExperimentRunner runner in this.DXe)
            {
                runner.RegisterEnvironment(environment);
            }

            this.EnvironmentChanged?.Invoke();
        }

        /// <summary>
        /// Disposes the loaded items and the lists of this model.
        /// </summary>
        public override void Dispose()
        {
            // Base disposal runs first. Then, for symbols, materials and path decorators, the
            // loaded items are disposed before their list, and the sky box list, which has no
            // loaded set, is disposed last.
            base.Dispose();

            if (loadedSymbols != null)
            {
                // Except yields each item once, so an item read twice is disposed once. It also
                // leaves out the items the symbol list still holds, so only loaded symbols the
                // list no longer holds are disposed here.
                foreach (var child in loadedSymbols.Except(this.symbols.GetItems()))
                {
                    child.Dispose();
                }

                // Nulling the loaded sets makes a second Dispose skip these loops.
                loadedSymbols = null;
            }

			if (symbols != null)
            {
                symbols.Dispose();
            }

            if (loadedMaterials != null)
            {
                foreach (var child in loadedMaterials.Except(this.materials.Items))
                {
                    child.Dispose();
                }

                loadedMaterials = null;
            }

            if (this.materials != null)
            {
                this.materials.Dispose();
                // After this, MaterialSet returns null; the same follows below for SharedStore and
                // SkyBoxMaterialSet.
                this.materials = null;
            }

            if (loadedDecorators != null)
            {
                foreach (var child in loadedDecorators.Except(this.pathDecorators.Decorators))
                {
                    child.Dispose();
                }

                loadedDecorators = null;
            }

            if (pathDecorators != null)
            {
                pathDecorators.Dispose();
                pathDecorators = null;
            }

            if (this.skyBoxMaterials != null)
            {
                this.skyBoxMaterials.Dispose();
                this.skyBoxMaterials = null;
            }
        }

        /// <inheritdoc />
        public override AddInDataSource CreateNew(ModelContext context)
        {
            // The new model starts from the given context alone; nothing of this instance is
            // carried over.
            return new FreeSpaceSteeringModel(context);
        }

        #region Serialization

        /// <inheritdoc />
        public override AddInDataSource.ProjectReadResult ReadFromXml(string path)
        {
            // The package format is picked from the path's file name. A name no factory claims
            // throws ArgumentException, with the path given as the exception's parameter name.
            IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(path);
            if (factory == null)
            {
                throw new ArgumentException("Unknown file type", path);
            }

            using (var stream = File.OpenRead(path))
            {
                // The file is opened read-only and closed when the read call returns; every
                // optional argument is passed as null, false or default.
                return this.A(stream, factory, (AddInDataSource.ProjectReadOptions)null, (AddInDataSource.CustomReaderHandler)null, false, false, false, default(ModelAddInEnvironment));
            }
        }

        /// <inheritdoc />
        public override LoadContext CreateReadingContext()
        {
            // FinishedReading collects symbols, materials and decorators only from a ModelReader,
            // so the context made here is one.
            return new ModelReader(this.ay());
        }

        /// <inheritdoc />
        public override void FinishedReading(LoadContext context, ModelAddInEnvironment env)
        {
            if (context is ModelReader modelReader)
            {
                // AddRange appends, so after several reads the items of every read are kept until
                // Dispose.
                this.loadedSymbols.AddRange(modelReader.Symbols);
                this.loadedMaterials.AddRange(modelReader.Materials);
                this.loadedDecorators.AddRange(modelReader.PathDecorators);
            }
            // The base step runs after the items are recorded, and for every kind of context.
            base.FinishedReading(context, env);
        }

        /// <inheritdoc />
        protected override global::Parsing.XmlWriteContext CreateWritingContext(global::Parsing.XmlWriteContext.XmlWriteModes mode = global::Parsing.XmlWriteContext.XmlWriteModes.DQn)
        {
            return new ModelWriter(mode);
        }

        /// <inheritdoc />
        protected override void WriteBodyToXml(XmlWriter writer, global::Parsing.XmlWriteContext context)
        {
            // The four lists follow the base body in a fixed order; a writing context that is not
            // a ModelWriter gets only the base body.
            base.WriteBodyToXml(writer, context);

            if (!(context is ModelWriter modelWriter))
            {
                return;
            }

            this.symbols.WriteXml(writer, modelWriter);
            this.materials.A(writer, modelWriter);
            this.skyBoxMaterials.A(writer, modelWriter);
            this.pathDecorators.A(writer, modelWriter);
        }

        /// <inheritdoc />
        protected override bool ReadBodyFromXml(XmlReader reader, LoadContext context)
        {
            // Each element goes first to the base, then to symbols, materials, sky box materials
            // and path decorators. The first one that reports it read the element ends the search;
            // false means none did.
            if (base.ReadBodyFromXml(reader, context))
            {
                return true;
            }

            // Null for a context that is not a ModelReader, and passed to the lists as it is.
            var modelReader = context as ModelReader;

            // ReSharper disable ConvertIfStatementToReturnStatement
            if (this.symbols.ReadXml(reader, modelReader))
            {
                return true;
            }

            if (this.materials.A(reader, modelReader))
            {
                return true;
            }

            if (this.skyBoxMaterials.A(reader, modelReader))
            {
                return true;
            }
            if (this.pathDecorators.A(reader, modelReader))
            {
                return true;
            }

            // ReSharper restore ConvertIfStatementToReturnStatement

            return false;
        }

        #endregion

        #region Overrides

        /// <summary>The state the default entity keeps its size index in (the CurrentSizeIndex property's default refers to it).</summary>
        private const string DXK = "SizeIndex";

        /// <summary>The text state the default entity keeps beside its size index.</summary>
        private const string DXk = "Text";

        /// <inheritdoc />
        protected override void SetupDefaultEntityDefinition(EntityDefinition entity)
        {
            // The base setup runs first, and the rest adds to the entity it prepared; the
            // CurrentSizeIndex and InitialDesiredSpeed lookups below change nothing when those
            // properties are not found.
            base.SetupDefaultEntityDefinition(entity);

            StateVariable2 sizeIndexState = new StateVariable2(DXK, false, false);
            sizeIndexState.Description = BitmapFactory.z();

            // The size index state's name is also the suffix of the CurrentSizeIndex default set
            // below.
            entity.GetStates().b(sizeIndexState);

            StringStateDefinition textState = new StringStateDefinition(DXk, false, false);
            textState.Description = BitmapFactory.B();

            entity.GetStates().b(textState);

            var sizeProperty = entity.Bw().A("CurrentSizeIndex", RuleOrigin.Cod);
            // The default becomes the text $(DefinitionName).SizeIndex, which points the property
            // at the state just added.
            sizeProperty?.SetLocalDefaultString($"$(DefinitionName).{DXK}", entity.Bw());

            var speedProperty = entity.Bw().A("InitialDesiredSpeed", RuleOrigin.Cod) as ExpressionPropertyDefinition;
            // Set only when the property is found and is an ExpressionPropertyDefinition;
            // otherwise the as cast gives null and the default stays.
            speedProperty?.SetLocalDefaultString("1.4", entity.Bw());

            // Create custom property categories
            entity.Bw().A().Clear();

        	// Every category the entity had is removed before these five are added. Only the
        	// behaviour and movement categories start expanded, and each category takes one
        	// resource string as both its name and its description.
        	var behaviorCategory = new PropertyGroup {Name = BitmapFactory.I(), Description = BitmapFactory.I(), InitiallyExpanded = true};
            var movementCategory = new PropertyGroup {Name = BitmapFactory.h(), Description = BitmapFactory.h(), InitiallyExpanded = true};
        	var displayCategory = new PropertyGroup {Name = BitmapFactory.G(), Description = BitmapFactory.G(), InitiallyExpanded = false};
        	var movementDisplayCategory = new PropertyGroup {Name = BitmapFactory.H(), Description = BitmapFactory.H(), InitiallyExpanded = false};
        	var advancedCategory = new PropertyGroup {Name = BitmapFactory.F(), Description = BitmapFactory.F(), InitiallyExpanded = false};

            entity.Bw().A().Add(behaviorCategory);
            entity.Bw().A().Add(movementCategory);
            entity.Bw().A().Add(displayCategory);
            entity.Bw().A().Add(movementDisplayCategory);
            entity.Bw().A().Add(advancedCategory);

            // Add custom properties
            var behaviorTypeList = entity.CreateStringList((string)null);
            // The list values are the identifiers the process's decide expression tests, as in
            // List.FreeSpaceSteeringBehaviorType.DirectToDestination, while the property's default
            // string uses the spaced form.
            behaviorTypeList.InstanceName ="FreeSpaceSteeringBehaviorType";
            behaviorTypeList.SetItemValues(new[] {"DirectToDestination", "FollowNetworkPathIfPossible"});
            var FreeSpaceSteeringBehaviorProperty = new ListPropertyDefinition("FreeSpaceSteeringBehavior", behaviorTypeList) {
                DisplayName = ResourceStrings.jc(),
                Description = ResourceStrings.jC(),
                CategoryName = behaviorCategory.Name,
                DefaultString = "Direct To Destination",
                Gro = new[] {"Direct To Destination", "Follow Network Path If Possible"}
            };
            // The update interval and the collision flag both name the behaviour property as their
            // parent, and both get the same HXa, SwitchNumericCondition and HXB settings with
            // FollowNetworkPathIfPossible. The interval defaults to 0.1 with a time unit, and the
            // flag defaults to False.
            var FreeSpaceSteeringUpdateIntervalProperty = new ExpressionPropertyDefinition("FreeSpaceSteeringUpdateInterval")
            {
                DisplayName = ResourceStrings.jd(),
                Description = ResourceStrings.jD(),
                CategoryName = behaviorCategory.Name,
                ParentProperty = FreeSpaceSteeringBehaviorProperty,
                DefaultString = "0.1"
            };
            FreeSpaceSteeringUpdateIntervalProperty.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            FreeSpaceSteeringUpdateIntervalProperty.SetDefaultUnitSubType(2);
            ((PropertyDefinition)FreeSpaceSteeringUpdateIntervalProperty).HXa = (NumericPropertyDefinition)FreeSpaceSteeringBehaviorProperty;
            FreeSpaceSteeringUpdateIntervalProperty.SwitchNumericCondition = default(SwitchNumericConditions);
            FreeSpaceSteeringUpdateIntervalProperty.HXB = "FollowNetworkPathIfPossible";
            var FreeSpaceSteeringAvoidCollisionsProperty = new BooleanPropertyDefinition("FreeSpaceSteeringAvoidCollisions")
            {
                DisplayName = ResourceStrings.jb(),
                Description = ResourceStrings.jB(),
                CategoryName = behaviorCategory.Name,
                ParentProperty = FreeSpaceSteeringBehaviorProperty,
                DefaultString = "False"
            };
            ((PropertyDefinition)FreeSpaceSteeringAvoidCollisionsProperty).HXa = (NumericPropertyDefinition)FreeSpaceSteeringBehaviorProperty;
            FreeSpaceSteeringAvoidCollisionsProperty.SwitchNumericCondition = default(SwitchNumericConditions);
            FreeSpaceSteeringAvoidCollisionsProperty.HXB = "FollowNetworkPathIfPossible";
            // The behaviour property is added before its two dependents.
            entity.Bw().Add(FreeSpaceSteeringBehaviorProperty);
            entity.Bw().Add(FreeSpaceSteeringUpdateIntervalProperty);
            entity.Bw().Add(FreeSpaceSteeringAvoidCollisionsProperty);

            // Add custom entity tokens
            
            var tokenClassDefinition = entity.GetTokenDefinitions().AddNew();
            // The process expressions reach this class's four states through the
            // FreeSpaceSteeringToken prefix: a Boolean for entry from a node, and element
            // references to a link and two nodes, typed from this context.
            tokenClassDefinition.Name = "FreeSpaceSteeringToken";
            // Create the Token state variables
            var token_EnteredFreeSpaceState = new StateVariable2("EnteredFreeSpaceFromNode", false, false, NumericDataType.Boolean);
            var token_NetworkPathNextLinkState = new ElementReferenceProperty2("NetworkPathNextLink", false, false, LinkElement.GetFromContext(this.ay()));
            var token_NetworkPathNextNodeState = new ElementReferenceProperty2("NetworkPathNextNode", false, false, NodeObject.GetFromContext(this.ay()));
            var token_DestinationNodeState = new ElementReferenceProperty2("DestinationNode", false, false, NodeObject.GetFromContext(this.ay()));
            tokenClassDefinition.GetStates().b(token_EnteredFreeSpaceState);
            tokenClassDefinition.GetStates().b(token_NetworkPathNextLinkState);
            tokenClassDefinition.GetStates().b(token_NetworkPathNextNodeState);
            tokenClassDefinition.GetStates().b(token_DestinationNodeState);

            // Create the token process
            var tokenProcess = FlowBuilder.StartBuilder
            (
                entity,
                ObjectClass.Entity,
                4,
                ElementScope.Private,
                "FreeSpaceSteeringToken"
            ).Begin
                .Step<AssignStepInstance, AssignStep>(assign =>
                {
                    // The process runs the assignments, the destination check, set node and the
                    // behaviour check, then either network-path travel or direct travel. Both
                    // travels end at the TransferToDestinationNode label and its transfer step.
                    assign.InstanceName = "OnEnteredFreeSpaceAssignments";
                    assign.StateVariableName.HXJ = "FreeSpaceSteeringToken.EnteredFreeSpaceFromNode";
                    // True only when there is a previous node at a distance of exactly 0.0: an
                    // entity standing on its previous node gets True, while one slightly away from
                    // it, or one with no previous node, gets False.
                    assign.NewValue.HXJ = "Math.If(PreviousNode != Nothing, DirectDistanceTo.Object(PreviousNode) == 0.0, False)";
                    // The next node is the far end of the next link: if PreviousNode is the link's
                    // starting node, it is the ending node, otherwise the starting node; with no
                    // link it is Nothing. The token's destination is the entity's DestinationNode
                    // if set. Otherwise it is Nothing when the entity did not enter from a node,
                    // and then the next node, PreviousNode's nearest input node, or its nearest
                    // node, whichever is found first.
                    assign.Assignments.A(new[,] {
                        {"FreeSpaceSteeringToken.NetworkPathNextLink", "PreviousNode.OutboundLinks.SelectItemFor(Entity)", "(DestinationNode != Nothing) || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode"},
                        {"FreeSpaceSteeringToken.NetworkPathNextNode", "Math.If(FreeSpaceSteeringToken.NetworkPathNextLink != Nothing, Math.If(PreviousNode == FreeSpaceSteeringToken.NetworkPathNextLink.StartingNode, FreeSpaceSteeringToken.NetworkPathNextLink.EndingNode, FreeSpaceSteeringToken.NetworkPathNextLink.StartingNode), Nothing)", "(DestinationNode != Nothing) || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode"},
                        {"FreeSpaceSteeringToken.DestinationNode", "Math.If(DestinationNode != Nothing, DestinationNode, !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode, Nothing, FreeSpaceSteeringToken.NetworkPathNextLink != Nothing, FreeSpaceSteeringToken.NetworkPathNextNode, PreviousNode.Nearest.InputNode != Nothing, PreviousNode.Nearest.InputNode, PreviousNode.Nearest.Node != Nothing, PreviousNode.Nearest.Node, Nothing)", string.Empty},
                        {"Movement.Rate", "0.0", "FreeSpaceSteeringToken.DestinationNode != Nothing"}
                    });
                })
                .Step<DecideStep2, DecideStep>(decide =>
                {
                    decide.InstanceName = "IfDestinationNode";
                    decide.DecideTypeProperty.HXJ = DecideType.ConditionBased.ToString();
                    // Tests the token destination just assigned; the set node step after it names
                    // that same node.
                    decide.ConditionOrProbabilityProperty.HXJ = "FreeSpaceSteeringToken.DestinationNode != Nothing";
                })
                .Step<SetNodeInstance, SetNodeStep>(setNode =>
                {
                    setNode.InstanceName = "NextDestination";
                    setNode.DestinationTypeProperty.HXJ = default(DestinationModes).ToString();
                    setNode.NodeNameProperty.HXJ = "FreeSpaceSteeringToken.DestinationNode";
                    setNode.AutoClearIfVisitDifferentNodeProperty.HXJ = "True";
                })
                .Step<DecideStep2, DecideStep>(decide =>
                {
                    decide.InstanceName = "IfDirectToDestination";
                    decide.DecideTypeProperty.HXJ = DecideType.ConditionBased.ToString();
                    // Direct travel is chosen when the behaviour is DirectToDestination, there is
                    // no current network, or the entity did not enter from a node; otherwise it is
                    // chosen only when CurrentNetwork has no path from PreviousNode to
                    // DestinationNode. For example, FollowNetworkPathIfPossible on a network,
                    // entered from a node, with a path present, gives false.
                    decide.ConditionOrProbabilityProperty.HXJ = "Math.If(FreeSpaceSteeringBehavior == List.FreeSpaceSteeringBehaviorType.DirectToDestination || CurrentNetwork == Nothing || !FreeSpaceSteeringToken.EnteredFreeSpaceFromNode, True, !CurrentNetwork.PathExists(PreviousNode, DestinationNode))";
                })
                // Branch for following the network path
                .BranchTo(branch => branch.Step<TravelInstance, TravelStep>(travel =>
                {
                    travel.InstanceName = "FollowNetworkPath";
                    // The network-path travel takes its network, start and end from
                    // CurrentNetwork, PreviousNode and DestinationNode, and its update interval
                    // and collision flag from the two properties added above.
                    travel.GetSteeringBehavior().SetStringValue("Follow Network Path", null, PropertyInstance.ChangeArgs.A());
                    travel.GetSteeringBehavior().c().SetStringValue("NetworkName", "CurrentNetwork");
                    travel.GetSteeringBehavior().c().SetStringValue("StartingNode", "PreviousNode");
                    travel.GetSteeringBehavior().c().SetStringValue("EndingNode", "DestinationNode");
                    travel.GetSteeringBehavior().c().SetStringValue("UpdateTimeInterval", "FreeSpaceSteeringUpdateInterval");
                    travel.GetSteeringBehavior().c().SetStringValue("AvoidCollisions", "FreeSpaceSteeringAvoidCollisions");
                }).GoTo("TransferToDestinationNode"))
                // Otherwise travel directly to the destination
                .Step<TravelInstance, TravelStep>(travel =>
                {
                    travel.InstanceName = "DirectToDestination";
                    travel.GetSteeringBehavior().StringValue = "Direct To Destination";
                    // The direct travel heads for DestinationNode at the entity's DesiredSpeed,
                    // using the default destination type.
                    travel.GetDestinationType().StringValue = default(TravelDestinationType).ToString();
                    travel.GetDestinationObject().StringValue = "DestinationNode";
                    travel.GetDesiredSpeed().StringValue = "DesiredSpeed";
                })
                .Label("TransferToDestinationNode")
                .Step<TransferStep2, TransferStep>(transfer =>
                {
                    transfer.InstanceName = "ToDestinationNode";
                    transfer.GetFromType().HXJ = default(TransferFromType).ToString();
                    transfer.GetToType().HXJ = TransferToType.Node.ToString();
                    // Both travel paths end here, moving the entity to the node held in the
                    // token's DestinationNode.
                    transfer.GetNodeName().HXJ = "FreeSpaceSteeringToken.DestinationNode";
                })
                .End();
            // TokenAction and StartExpression both get the EndProcess value, and the process is
            // then marked as having changed steps.
            tokenProcess.TokenAction().HXJ = TokenProcessingAction.EndProcess.ToString();
            tokenProcess.StartExpression().HXJ = TokenProcessingAction.EndProcess.ToString();
            tokenProcess.SetStepsChanged(true);

            // A direct cast, so an existing secondary context of another type throws
            // InvalidCastException. A missing one is created for the entity and attached before
            // the flow graphics are drawn into it.
            var fragment = (ExternalInfo)entity.GetSecondaryContext();
            if (fragment == null)
            {
                fragment = new ExternalInfo(entity, null);
                ((FacilityModel)entity).SetSecondaryContext((IErrorTracker)fragment);
            }
            SymbolDefinition.DrawFlowGraphics(fragment);
        }

        /// <inheritdoc />
        protected override void BootstrapModel(ExperimentRunner runner, AddInDataSource.ModelSetupOptions options)
        {
            // Runs only when the parent facility's secondary context is an ExternalInfo; otherwise
            // only the base setup below runs.
            if (runner.GetFacilityModel().ParentFacility?.GetSecondaryContext() is ExternalInfo source)
            {
                var target = runner.GetFacilityModel().GetSecondaryContext() as ExternalInfo;
                // The model gets its own ExternalInfo if it has none, even when FPg then skips the
                // copy.
                if (target == null)
                {
                    target = new ExternalInfo(runner.GetFacilityModel(), null);
                    runner.GetFacilityModel().SetSecondaryContext((IErrorTracker)target);
                }

                if (options.HasFlag(AddInDataSource.ModelSetupOptions.FPg))
                {
                    // Returning here keeps the base setup from running twice.
                    base.BootstrapModel(runner, options);
                    return;
                }

                // The parent's graphics are copied by writing them as a string inside a Fragment
                // element; whatever modelWriter.A writes follows the graphics inside the same
                // element.
                var modelWriter = new ModelWriter();
                var builder = new StringBuilder();
                using (var writer = XmlWriter.Create(builder, XmlSettings.FragmentWriterSettings))
                {
                    writer.WriteStartElement("Fragment");
                    ((GraphicsContainer)source).WriteXml(writer, modelWriter);
                    modelWriter.A(writer);
                    writer.WriteEndElement();
                }
                
                var fragmentXml = builder.ToString();

                // The string is read twice with one ModelReader. ReadItems first gathers items
                // into the reading context; the second pass then reads the graphics into the
                // target, and any element the target does not read is offered to the context's c.
                var readingContext = new ModelReader(this.ay());
                using (var reader = XmlReader.Create(new StringReader(fragmentXml), XmlSettings.ReaderSettings))
                {
                    reader.MoveToContent();
                    readingContext.ReadItems(reader);
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(fragmentXml), XmlSettings.ReaderSettings))
                {
                    reader.MoveToContent();
                    XmlHelper.A(reader, "Fragment", null, element => (((GraphicsContainer)target).ReadXml(reader, readingContext) || readingContext.c(element)));
                }
            }

            // Reached after the copy, or at once when the parent has no ExternalInfo.
            base.BootstrapModel(runner, options);
        }

        #endregion

        private void OnSymbolsChanged(object sender, EventArgs args)
        {
            Bi();
        }

        private void OnPathDecoratorsChanged(object sender, EventArgs args)
        {
            Bi();
        }

        /// <summary>
        /// Changes to the material lists trigger the same refresh as the symbols and path
        /// decorators (wired in the constructor beside them).
        /// </summary>
        private void BJ()
        {
            // Only insertions and removals in the material lists are handled, each by a call to
            // Bi.
            materials.Inserted += (sender, args) => Bi();
            materials.Removed += (sender, args) => Bi();
            skyBoxMaterials.Inserted += (sender, args) => Bi();
            skyBoxMaterials.Removed += (sender, args) => Bi();
        }
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// A library read from a project file the program saved: its id is read from the file's
    /// project element when the library is made (so the manager can refuse a second copy of a
    /// project at once), the project itself is read in the background the same way a project is
    /// opened, and the library describes the project's models and resolves their definitions.
    /// A project refers to it by its id, name and path.
    /// </summary>
    internal sealed class LoadableLibrary : LibraryBase, IDisposable, GalteZa.ILibrary
    {
        /// <summary>
        /// Shared by the reference writer and the reader A; the reader accepts no other element
        /// name.
        /// </summary>
        private const string LibraryElementName = "Library";

        private readonly global::Publishing.IResourceFile source;
        private readonly IContainerFactory factory;
        private readonly global::App.Drawing.FreeSpaceSteeringModel project;
        /// <summary>
        /// Null when no factory matched the file or its project element has no valid Id; then no
        /// load runs, and the library never counts as fully loaded.
        /// </summary>
        private readonly Guid? projectId;
        private readonly System.Threading.Tasks.Task loadTask;
        /// <summary>
        /// Set by Load on the background task; IsFullyLoaded reads it only together with the task's
        /// completion.
        /// </summary>
        private bool loaded;

        public LoadableLibrary(global::Publishing.IResourceFile source, IContainerFactoryResolver loadOptions, LibraryManager manager, ModelContext context)
            : base(manager, context)
        {
            this.source = source;
            // A null resolver, or a file name no factory claims, leaves the factory null, and
            // ReadProjectId is then not called.
            factory = loadOptions?.GetFactoryForFileName(source.FullyQualifiedPathName);
            project = new global::App.Drawing.FreeSpaceSteeringModel(context);
            project.FileName = source.FullyQualifiedPathName;
            // The id is read on the caller's thread before the constructor returns. The full read
            // starts on a background task only when an id was found; otherwise the load task is
            // already complete.
            projectId = factory != null ? ReadProjectId() : null;
            loadTask = projectId.HasValue ? System.Threading.Tasks.Task.Run(new Action(Load)) : System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>The project's id from the attributes of the file's project element; null when the file holds none.</summary>
        private Guid? ReadProjectId()
        {
            // Only the root element of the container's main stream is read. A missing Id attribute
            // passes null to TryParse, and a value that is not a GUID fails to parse; both return
            // null.
            using (System.IO.Stream stream = source.OpenReadStream())
            using (IContainerStore container = factory.OpenContainerForQuery(stream))
            using (System.IO.Stream mainStream = container.OpenMainStream())
            using (XmlReader reader = XmlReader.Create(mainStream, XmlSettings.ReaderSettings))
            {
                reader.MoveToContent();
                Guid id;
                return Guid.TryParse(reader.GetAttribute("Id"), out id) ? id : (Guid?)null;
            }
        }

        private void Load()
        {
            using (System.IO.Stream stream = source.OpenReadStream())
            {
                // True only if the read reports success; an exception here faults the load task
                // and leaves this false.
                loaded = project.A(stream, factory, (AddInDataSource.ProjectReadOptions)null, (AddInDataSource.CustomReaderHandler)null, false, false, false, default(ModelAddInEnvironment)).Succeeded();
            }
        }

        /// <summary>
        /// Null until SetName is called, so Name falls back to the file's name.
        /// </summary>
        private string name;

        /// <summary>The name the library goes by: the one it was loaded under (see SetName), else its file's.</summary>
        public override string Name => name ?? AddInDataSource.l(source.Name);

        /// <summary>Names the library as the window names the libraries it loads (Standard Library for StandardLibrary.spfx).</summary>
        public void SetName(string value) => name = value;

        /// <summary>The path of the file the library was read from.</summary>
        public string FileName => source.FullyQualifiedPathName;

        /// <summary>Makes each object of the model whose definition the library holds in a later update an instance of the library's.</summary>
        public void Update(GalteZa.IModel model)
        {
            // The elements are copied to a list before the loop. Each object's definition is
            // looked up by model id without waiting for the read, and the object is switched when
            // IsCompatibleWith accepts the result.
            foreach (AttachedObjectType instance in ((FacilityModel)model).Elements2.ToList())
            {
                FacilityModel definition = TryResolveToObject(instance.Definition.GetModelId());
                if (instance.Definition.IsCompatibleWith(definition))
                    instance.ChangeDefinition(definition);
            }
        }

        public override Guid? ProjectID => projectId;

        public override System.Drawing.Image Icon => project.Bc();

        public override bool IsInternal => false;

        /// <summary>
        /// Both are needed: a completed task whose read failed or threw still leaves the library
        /// not fully loaded.
        /// </summary>
        public override bool IsFullyLoaded => loadTask.IsCompleted && loaded;

        public override System.Threading.Tasks.Task LoadTask => loadTask;

        /// <summary>The project's models, once the project has been read.</summary>
        protected override IEnumerable<LibraryObjectInfo> GetObjectInfos()
        {
            // Before the read has succeeded the result is empty; afterwards ToList fixes one entry
            // per model as of the call.
            if (!IsFullyLoaded)
                return Enumerable.Empty<LibraryObjectInfo>();
            return project.DXe.Select(delegate (ExperimentRunner runner)
            {
                LibraryObjectInfo info = new LibraryObjectInfo();
                info.SetName(runner.Name);
                info.SetDescription(runner.Description);
                info.SetIcon(runner.Icon);
                info.SetIconBytes(runner.IconBytes);
                info.SetModelId(runner.GetFacilityModel().GetModelId());
                info.SetUpdateCount(runner.GetFacilityModel().GetUpdateCount());
                info.SetVisibility(runner.GetFacilityModel().GetVisibility());
                return info;
            }).ToList();
        }

        /// <summary>The definition of the project's model of the id, once the project has been read (waiting for the read); null for an unknown id.</summary>
        protected internal override FacilityModel ResolveToObject(Guid id)
        {
            // Blocks the caller until the background read ends. A read that failed then gives
            // null, and one that threw makes Wait throw an AggregateException.
            loadTask.Wait();
            return TryResolveToObject(id);
        }

        /// <summary>The definition of the project's model of the id, without waiting for the read; null while it is not read or for an unknown id.</summary>
        protected internal override FacilityModel TryResolveToObject(Guid id)
        {
            if (!IsFullyLoaded)
                return null;
            // Returns the first model whose id matches.
            foreach (ExperimentRunner runner in project.DXe)
            {
                if (runner.GetFacilityModel().GetModelId() == id)
                    return runner.GetFacilityModel();
            }
            return null;
        }

        /// <summary>Writes the project's reference to the library: its id, name and path.</summary>
        public void A(XmlWriter writer, Parsing.XmlWriteContext context)
        {
            writer.WriteStartElement(LibraryElementName);
            // A library without an id writes an empty Id, which the reader below turns into
            // Guid.Empty.
            XmlHelper.WriteAttribute(writer, "Id", projectId.HasValue ? projectId.Value.ToString() : string.Empty);
            XmlHelper.WriteAttribute(writer, "Name", Name);
            // The path relative to the load location is preferred; the full path is written only
            // when there is none.
            XmlHelper.WriteAttribute(writer, "PathHint", source.RelativePathFromLoadLocation ?? source.FullyQualifiedPathName);
            writer.WriteEndElement();
        }

        /// <summary>Reads a reference A wrote and gives it to the callback; false for another element.</summary>
        public static bool A(XmlReader reader, LoadContext context, Action<LibraryReference> callback)
        {
            // The reader must be on a Library element; anything else is left untouched and
            // reported as false.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != LibraryElementName)
                return false;
            Guid id;
            // A missing or malformed Id leaves Guid.Empty in id, and the reference is still passed
            // on.
            Guid.TryParse(reader.GetAttribute("Id"), out id);
            callback(new LibraryReference(id, reader.GetAttribute("Name"), reader.GetAttribute("PathHint")));
            // Skip moves past the element and anything inside it, so the caller continues at the
            // next node.
            reader.Skip();
            return true;
        }

        public void Dispose()
        {
            // The source is disposed only if it implements IDisposable.
            project.Dispose();
            (source as IDisposable)?.Dispose();
        }
    }
}
