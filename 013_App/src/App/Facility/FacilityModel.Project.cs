using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AldaLix;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Memory;
using App.Model;
using App.ModelHelper;
using App.ResourceLocations;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using App.Links;
using TransformScopes;
using ExportResult = PropertyGrid.ExportResult;

namespace App.Facility
{
	internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
	{
		private const TableExportReason SaveExportReason = (TableExportReason)6;

		internal void OnItemChanged(TableRow row, Table2 table)
		{
			if (table.IsOwnedBy(this))
			{
				Update(ChangeKind.Modified);
			}
		}

		internal void OnItemUpdated(TableRow row, Table2 table)
		{
			if (table.IsOwnedBy(this))
			{
				Update(ChangeKind.Modified);
			}
		}

		internal void OnItemAdded(Table2 table)
		{
			if (table.IsOwnedBy(this))
			{
				Update(ChangeKind.Modified);
			}
		}

		internal void BroadcastToItems()
		{
			foreach (Table2 table in GetTables())
			{
				table.GetScopeContext().ForEach(property => property.Refresh());
			}
		}

		/// <summary>
		/// The folder of the project file this model's runtime belongs to, the same folder a
		/// simulation run of the model reports; null when it cannot be found.
		/// </summary>
		internal string GetProjectFolder()
		{
			try
			{
				return Path.GetDirectoryName(Runtime.Model.FilePath);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Whether the model's project is open: its runner holds the project the model belongs to.
		/// </summary>
		public bool IsProjectOpen() => Runtime?.Model != null;

		private EventHandler projectOpened;

		/// <summary>Adds a handler told when the model's runner is given its project.</summary>
		public void AddProjectOpened(EventHandler handler) => projectOpened += handler;

		internal void OnProjectOpened() => projectOpened?.Invoke(this, EventArgs.Empty);

		public string GetImportDirectory()
		{
			// The folder is built and created on first use and then cached. Later calls do not
			// check that it still exists.
			if (importDirectory == null)
			{
				importDirectory = Path.Combine(new string[] { GetProjectFolder(), "Imports", "Interactive" });
				Directory.CreateDirectory(importDirectory);
			}
			return importDirectory;
		}

		public string GetExportDirectory()
		{
			if (exportDirectory == null)
			{
				exportDirectory = Path.Combine(new string[] { GetProjectFolder(), "Exports", "Interactive" });
				Directory.CreateDirectory(exportDirectory);
			}
			return exportDirectory;
		}

		/// <summary>The folders the import and export scripts get for their data.</summary>
		public string GetImportScriptDataFolder() => GetImportDirectory();

		public string GetExportScriptDataFolder() => GetExportDirectory();

		private global::App.EditHelpers.TempDirectory scriptsDirectories;

		private string scriptDirectory;

		/// <summary>
		/// The folder the model's scripts are written to and run from: made on first use, one per
		/// model, among the temporary PythonScripts folders.
		/// </summary>
		public string GetScriptDirectory()
		{
			if (scriptDirectory == null)
			{
				scriptsDirectories ??= DelegateCache.Instance.CreateScriptsDirectory(HXo);
				scriptDirectory = scriptsDirectories.CreateTempFile(null);
			}
			return scriptDirectory;
		}

		public string GetScriptsFolderPath() => GetScriptDirectory();

		private HostEnvironment scriptEnvironment;

		/// <summary>
		/// What the model's script hosts are started with, made on first use and kept, so its hosts
		/// share one sandbox pool: sandboxed, on the Python debugging port of the settings (forwarded
		/// into the sandbox while the model's scripts are debugged), the host program beside the
		/// application, the Python library of the settings (the embedded runtime when none is set),
		/// the model's scripts folder, and the model's own Python environment among the temporary
		/// PythonEnvironments folders. Its log goes to the trace (no log sink).
		/// </summary>
		public HostEnvironment GetScriptEnvironment()
		{
			if (scriptEnvironment == null)
			{
				string pythonLibrary = Dorvetec.Settings.Default.PythonDirectory;
				if (string.IsNullOrWhiteSpace(pythonLibrary))
				{
					pythonLibrary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EmbeddedPython.GetRuntimeDirectory());
				}
				scriptEnvironment = new HostEnvironment(
					new HostOptions(Dorvetec.Settings.Default.PythonDebuggingPort, true, false, IsDebuggingEnabled()),
					new HostPaths(AppDomain.CurrentDomain.BaseDirectory, pythonLibrary),
					null,
					GetScriptDirectory(),
					Path.Combine(Path.GetTempPath(), "PythonEnvironments", GetModelId().ToString("N")));
			}
			return scriptEnvironment;
		}

		/// <summary>
		/// Lets go of what the model holds outside itself when its run is disposed: the table
		/// state store and the scripts folder.
		/// </summary>
		public void Release()
		{
			tableStateStore?.Dispose();
			tableStateStore = null;
			scriptsDirectories?.Dispose();
			scriptsDirectories = null;
			scriptDirectory = null;
			scriptEnvironment = null;
		}

		public IPropertyDefinitions PropertyDefinitions
		{
			get { return GetPropertyDefinitions(); }
		}

		IProperties IModel.Properties
		{
			get { return ((IPropertyObject)ParentElement).Properties; }
		}

		public IStateDefinitions StateDefinitions
		{
			get { return this.GetStates(); }
		}

		public IEventDefinitions EventDefinitions
		{
			get { return this.GetEvents(); }
		}

		public IElementObjects Elements
		{
			get { return this; }
		}

		public INamedLists NamedLists
		{
			get { return this.GetNamedLists(); }
		}

		public IFacility Facility
		{
			get { return this; }
		}

		ITables IModel.Tables
		{
			get { return this.GetTables(); }
		}

		public IFunctionTables FunctionTables
		{
			get { return this.GetFunctionTables(); }
		}

		IRateTables IModel.RateTables
		{
			get { return this.GetRateTables(); }
		}

		INeuralNetworkModels IModel.NeuralNetworkModels
		{
			get { return this.GetNeuralNetworkModels(); }
		}

		IChangeoverMatrices IModel.ChangeoverMatrices
		{
			get { return this.GetChangeoverMatrices(); }
		}

		public IExperiments Experiments
		{
			get { return this; }
		}

		public IDayPatterns DayPatterns
		{
			get { return this.GetEnvironment().DayPatterns(); }
		}

		public IWorkSchedules WorkSchedules
		{
			get { return this.GetEnvironment().WorkSchedules(); }
		}

		public IExternalNodes ExternalNodes
		{
			get { return this.Nodes; }
		}

		public IErrors Errors
		{
			get { return this.Runtime.GetValidationErrors(); }
		}

		public IRunSetup RunSetup
		{
			get { return this; }
		}

		public IPlan Plan
		{
			// Plan returns null when the default author does not include a plan. Export connectors
			// below follow the same rule for grid data export.
			get { return CreateDefaultAuthor().IncludesPlan() ? this.GetPlan() : null; }
		}

		/// <summary>The plan of the model's run, over the run's plan logs.</summary>
		public IPlan GetPlan() => new ModelPlan(this.Runtime);

		public IImportDataConnectors ImportDataConnectors
		{
			get { return this.GetImportDataConnectors(); }
		}

		public IExportDataConnectors ExportDataConnectors
		{
			get { return CreateDefaultAuthor().CanExportGridData() ? this.GetExportDataConnectors() : null; }
		}

		public ModelHelperAddInManager GetProjectSaver()
		{
			return ModelMonitor;
		}

		public void AddModifiedHandler(EventHandler handler)
		{
			EventHandler tempHandler = modifiedHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Combine(assumedHandler, handler);
				// Lock-free add: if another thread changed the field between the read and the
				// exchange, the loop retries against the newer delegate.
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref modifiedHandler, combinedHandler, assumedHandler);	//thread-safe delegate adder
				if (tempHandler == assumedHandler)
					break;
			}
		}

		public void RemoveModifiedHandler(EventHandler handler)
		{
			EventHandler tempHandler = modifiedHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Remove(assumedHandler, handler);
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref modifiedHandler, combinedHandler, assumedHandler);	//thread-safe delegate remover
				if (tempHandler == assumedHandler)
					break;
			}
		}

		private void RaiseModified()
		{
			// The field is read twice, so a handler removed by another thread between the check
			// and the call can leave a null invocation.
			if (modifiedHandler != null)
			{
				modifiedHandler(this, EventArgs.Empty);
			}
		}

		public void AddRefreshedHandler(EventHandler handler)
		{
			EventHandler tempHandler = refreshedHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Combine(assumedHandler, handler);
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref refreshedHandler, combinedHandler, assumedHandler);	//thread-safe delegate adder
				if (tempHandler == assumedHandler)
					break;
			}
		}

		public void RemoveRefreshedHandler(EventHandler handler)
		{
			EventHandler tempHandler = refreshedHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Remove(assumedHandler, handler);
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref refreshedHandler, combinedHandler, assumedHandler);	//thread-safe delegate remover
				if (tempHandler == assumedHandler)
					break;
			}
		}

		private void RaiseRefreshed()
		{
			if (refreshedHandler != null)
			{
				refreshedHandler(this, EventArgs.Empty);
			}
		}

		public IDisposable BeginBulkUpdate()
		{
			// Modified is raised only when the outermost nest opens, so nested bulk updates do not
			// notify listeners again.
			if (!RefreshResources.IsNested())
			{
				RaiseModified();
			}
			return RefreshResources.CreateNest();
		}

		/// <summary>
		/// Performs multiple, related updates to the model using a single bulk update.
		/// The supplied Action delegate is evaluated to perform any updates to the model.
		/// </summary>
		/// <param name="action">An Action that peforms modifications to the model.</param>
		public void BulkUpdate(Action<IModel> action)
		{
			// A nested call runs the action directly, so the suspend scopes and the single
			// modified notification belong only to the outermost bulk update.
			if (this.IsBulkUpdating())
			{
				if (action != null)
				{
					action(this);
				}
				return;
			}

			// The scopes are disposed in reverse order: table index reloads resume first, and the
			// bulk nest closes last.
			using (BeginBulkUpdate())
			{
				using (Runtime?.GetValidationErrors()?.CreateEditNest())
				{
					using (BeginBatch())
					{
						using (SuspendScope())
						{
							// Table indexes are kept from reloading their tables on each edit
							// while the action runs. The group restores them all when disposed,
							// even if the action throws.
							using (new DisposableGroup(this.GetTables().Cast<Table2>().Select(t => t.StopTableIndexesFromTriggeringReloadOfTable()).ToArray()))
							{
								if (action != null)
								{
									action(this);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Indicates whether the BulkUpdate method is being evaluated.
		/// </summary>
		public bool IsBulkUpdating()
		{
			return RefreshResources.IsNested();
		}

		/// <summary>
		/// Table data is exported only when bound logs are set to be exported. A runtime or
		/// data-not-ready failure is returned as an error message and not thrown.
		/// </summary>
		public ExportOutcome ExportTables(AddInDataSource project, Action<String> onProgress)
		{
			if (ShouldExportBoundLogs())
			{
				onProgress("Exporting table data...");
				try
				{
					ExportResult result = ExportTables(SaveExportReason, null, null, null, default(int?), null, null, null, null, null, null, null);
					// A message is returned only for a complete export that has non-blank text.
					// Any other result falls through to an outcome with no error and no message.
					if (result.Complete && !string.IsNullOrWhiteSpace(result.Message))
					{
						return new ExportOutcome(null, result.Message);
					}
				}
				catch (DorvetecRuntimeException ex)
				{
					return new ExportOutcome(ex.Message, null);
				}
				catch (DorvetecGridDataExporterDataNotReadyException ex)
				{
					return new ExportOutcome(ex.Message, null);
				}
			}
			return new ExportOutcome(null, null);
		}

		public void SaveProject(AddInDataSource project)
		{
			GetProjectSaver().RaiseModelOpened(project, this);
		}

		IElementObject IElementObjects.CreateElement(string typeName)
		{
			if (typeName == null)
				throw new ArgumentNullException("typeName");

			// A GUID type name skips name validation, so definitions can also be looked up by
			// identifier.
			if (!Guid.TryParse(typeName, out Guid _))
			{
				string errorDetails = null;
				if (!NameValidator.TryValidateName(typeName, ref errorDetails))
				{
					throw new ArgumentException(errorDetails, "typeName");
				}
			}

			ElementDefinitionBase e = ElementDefinitionBase.FindDefinition(typeName, this.DefinitionContext);
			// A "Process" definition is rejected as if it did not exist, so this method never
			// creates process elements.
			if (e == null || e == ElementDefinitionBase.FindDefinition("Process", this.DefinitionContext))
			{
				throw new ArgumentException(string.Format("No element definition found for type '{0}'.", typeName), "typeName");
			}

			return CreateElement(e, GetUniqueName(typeName, true), Dorvetec.DorvetecEnums.ElementScope.Public, false);
		}

		IElementObject IMutableDorvetecCollection<IElementObject>.Create()
		{
			throw new NotImplementedException("Create is not implemented for IElementObjects collection. Use CreateElement instead");
		}

		bool IMutableDorvetecCollection<IElementObject>.Remove(IElementObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException();
			}

			Element element = obj as Element;
			if (element == null)
			{
				throw new InvalidOperationException();
			}

			// Process elements, tokens and attached objects cannot be removed through this
			// collection.
			if (element is ProcessElement || element is TokenInstance || element is AttachedObjectType)
			{
				throw new InvalidOperationException();
			}

			return (RemoveElementForRestore(element) != null);
		}

		void IMutableDorvetecCollection<IElementObject>.RemoveAt(int index)
		{
			if (index < 0 || index >= this.Elements3.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			this.Elements3.RemoveAt(index);
		}

		void IMutableDorvetecCollection<IElementObject>.RemoveRange(int index, int count)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			if (index + count > this.Elements3.Count)
			{
				throw new ArgumentException("index and count do not denote a valid range within the collection");
			}

			// Every pass removes at the same index, because each removal shifts the later items
			// down. For example, index 2 with count 3 removes the items that started at 2, 3 and
			// 4.
			for (int i = 0; i < count; i++)
			{
				this.Elements3.RemoveAt(index);
			}
		}

		void IMutableDorvetecCollection<IElementObject>.Clear()
		{
			this.Elements3.Clear();
		}

		IElementObject INamedDorvetecCollection<IElementObject>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
				}

				// The same name can be shared by several registered items, so process elements are
				// filtered out and the first remaining element is returned.
				return GetNameRegistry().GetItemsWithName(name).OfType<Element>().Where(item => !(item is ProcessElement)).FirstOrDefault();
			}
		}

		int IDorvetecCollection<IElementObject>.Count
		{
			get { return this.Elements3.Count; }
		}

		IElementObject IDorvetecCollection<IElementObject>.this[int index]
		{
			get
			{
				if ((index < 0) || (index >= Elements3.Count))
				{
					throw new ArgumentOutOfRangeException("index");
				}

				return this.Elements3[index];
			}
		}

		IEnumerator<IElementObject> IEnumerable<IElementObject>.GetEnumerator()
		{
			return new CastEnumerator<Element, IElementObject>(this.Elements3);
		}

		IExperiment INamedDorvetecCollection<IExperiment>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
				}

				if (Runtime == null)
				{
					throw new InvalidOperationException();
				}

				return Runtime.GetExperiments().FirstOrDefault(e => e.Name == name);
			}
		}

		int IDorvetecCollection<IExperiment>.Count
		{
			get
			{
				if (Runtime == null)
				{
					throw new InvalidOperationException();
				}

				return Runtime.GetExperiments().Count;
			}
		}

		IExperiment IDorvetecCollection<IExperiment>.this[int index]
		{
			get
			{
				if (Runtime == null)
				{
					throw new InvalidOperationException();
				}

				if (index < 0 || index >= Runtime.GetExperiments().Count)
				{
					throw new ArgumentOutOfRangeException("index");
				}

				return Runtime.GetExperiments()[index];
			}
		}

		IEnumerator<IExperiment> IEnumerable<IExperiment>.GetEnumerator()
		{
			if (Runtime == null)
			{
				throw new InvalidOperationException();
			}

			return Runtime.GetExperiments().GetEnumerator();
		}

		/// <summary>
		/// Create a model scenario/experiment with the specified name.
		/// </summary>
		/// <param name="name">The name to give the new Experiment</param>
		/// <returns>The new experiment</returns>
		public IExperiment Create(string name)
		{
			if (Runtime == null)
			{
				throw new InvalidOperationException();
			}

			// A null or empty name skips the duplicate check and keeps the name the runtime
			// assigns.
			if (!string.IsNullOrEmpty(name) && Experiments[name] != null)
			{
				throw new ArgumentException("Collection already contains an item with the specified name");
			}

			Experiment2 experiment = Runtime.AddExperiment();

			if (!string.IsNullOrEmpty(name))
			{
				experiment.Name = name;
			}

			return experiment;
		}

		/// <summary>
		/// Create a model scenario/experiment.
		/// </summary>
		/// <returns>The new experiment.</returns>
		public IExperiment Create()
		{
			return Create((string)null);
		}

		/// <summary>
		/// Delete the specified scenario/experiment.
		/// </summary>
		/// <param name="item">Experiment to remove.</param>
		/// <returns>True if experiment removed; false otherwise.</returns>
		public bool Remove(IExperiment item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (Runtime == null || Runtime.Model == null)
			{
				throw new InvalidOperationException();
			}

			Experiment2 experiment = item as Experiment2;
			if (experiment == null)
			{
				throw new InvalidOperationException();
			}

			// Only experiments belonging to this model's runtime can be removed here.
			if (experiment.ModelDocument() != Runtime)
			{
				throw new InvalidOperationException();
			}

			// An ArgumentException from the runtime is reported as "not removed" and is not
			// thrown.
			try
			{
				return Runtime.RemoveExperiment(experiment) != null;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Remove the item at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			Runtime.GetExperiments().RemoveAt(index);
		}

		/// <summary>
		/// Remove a specified number of objects starting at the given index.
		/// </summary>
		/// <param name="index">The starting index of the items to delete.</param>
		/// <param name="count">The number of items to delete.</param>
		public void RemoveRange(int index, int count)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			if (index + count > Runtime.GetExperiments().Count)
			{
				throw new ArgumentException("index and count do not denote a valid range within the collection");
			}

			for (int i = 0; i < count; i++)
			{
				Runtime.GetExperiments().RemoveAt(index);
			}
		}

		/// <summary>
		/// Delete all model scenarios/experiments.
		/// </summary>
		public void Clear()
		{
			Runtime.GetExperiments().Clear();
		}

		/// <summary>
		/// Gets all the intelligent objects in the model.
		/// </summary>
		public IIntelligentObjects IntelligentObjects
		{
			get { return this; }
		}

		/// <summary>
		/// Converts the specified geographic location (latitude and longitude) to a facility location.
		/// </summary>
		/// <param name="latitude">The latitude of the geographic location.</param>
		/// <param name="longitude">The longitude of the geographic location.</param>
		/// <returns>The equivalent facility location.</returns>
		public FacilityLocation LocationAtGeographic(double latitude, double longitude)
		{
			// Latitude must be within plus or minus 90 degrees and longitude within plus or minus
			// 180 degrees. The boundary values themselves are accepted.
			if (Math.Abs(latitude) > 90.0)
			{
				throw new ArgumentOutOfRangeException("latitude");
			}

			if (Math.Abs(longitude) > 180.0)
			{
				throw new ArgumentOutOfRangeException("longitude");
			}

			Vector3 point = Runtime.GetSettings().GetCoordinateSystem().OffsetOfPoint(new GeographicPoint(latitude, longitude));
			return new FacilityLocation(point.x, point.y, point.z);
		}

		/// <summary>
		/// Get an object definition by name.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		/// <returns>The first object definition with the specified name or null if not found.</returns>
		public FacilityModel FindDefinition(string name, bool includeReferenced = false)
		{
			// The registry is checked first. Only when it has no match does the search scan every
			// model definition, including referenced ones if requested, and take the first exact
			// name match.
			FacilityModel definition = GetDefinitionRegistry().GetDefinitionByName(name);
			if (definition == null &&
				Runtime != null &&
				Runtime.Model != null &&
				Runtime.Model.GetModel() != null)
			{
				foreach (FacilityModel curObj in Runtime.Model.GetModel().ListOfAll<FacilityModel>(false, includeReferenced))
				{
					if (curObj.Name == name)
					{
						definition = curObj;
						break;
					}
				}
			}

			return definition;
		}

		/// <summary>
		/// Create a new intelligent object in the model.
		/// </summary>
		/// <param name="name">The name of the definition that specifies the type of object to create.</param>
		/// <param name="location">The location in the facility for the new object.</param>
		/// <returns>The new object.</returns>
		public IIntelligentObject CreateObject(string name, FacilityLocation location)
		{
			FacilityModel obj = FindDefinition(name, true);

			if (obj == null)
			{
				return null;
			}

			if (obj is LinkElement)
			{
				return null;
			}

			AttachedObjectType instance = PlaceObject(obj, Dorvetec.DorvetecEnums.ElementScope.Public, new Location2(location.X, location.Y, location.Z), null);
			// A fixed-class object is returned through its facility object, and not as the raw
			// instance.
			if (obj.MyObjectClass == Dorvetec.ObjectClass.Fixed)
			{
				return (instance as BreakpointElement).GetFacilityObject();
			}

			return instance;
		}

		/// <summary>
		/// Create a link in the model.
		/// </summary>
		/// <param name="name">The name of the definition for the link</param>
		/// <param name="fromNode">The from node</param>
		/// <param name="toNode">The to node</param>
		/// <param name="controlPoints">A list of control points for the link</param>
		/// <returns>The new link</returns>
		public IIntelligentObject CreateLink(string name, INodeObject fromNode, INodeObject toNode, IEnumerable<FacilityLocation> controlPoints)
		{
			FacilityNode fn = fromNode as FacilityNode;
			if (fn == null)
			{
				return null;
			}

			FacilityNode tn = toNode as FacilityNode;
			if (tn == null)
			{
				return null;
			}

			LinkElement definition = FindDefinition(name, true) as LinkElement;
			if (definition != null)
			{
				NetworkLink linkObject = AddConnector(definition, fn, tn, Dorvetec.DorvetecEnums.ElementScope.Public, null);

				if (controlPoints != null)
				{
					List<Location2> controlPointList = new List<Location2>();

					foreach (FacilityLocation fl in controlPoints)
					{
						controlPointList.Add(new Location2(fl.X, fl.Y, fl.Z));
					}

					Location2[] points = controlPointList.ToArray();
					// An empty control point sequence leaves the link's default path unchanged.
					if (points.Length > 0)
					{
						linkObject.SetControlPoints(points);
					}
				}

				return linkObject;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Deletes an object instance of the model.
		/// </summary>
		/// <param name="obj">The object instance to destroy.</param>
		public void Remove(IIntelligentObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("facilityObject");
			}

			AttachedObjectType modelElement;

			ElementObjectAdapter adapter = obj as ElementObjectAdapter;
			if (adapter != null)
			{
				modelElement = adapter.GetElement();
			}
			else
			{
				modelElement = obj as AttachedObjectType;
			}

			FacilityNode node = modelElement as FacilityNode;
			// Nodes must be in Connectors and other objects in Elements2. Anything else, including
			// an adapter with no element, is rejected as outside this model.
			if (	(node == null && !this.Elements2.Contains(modelElement))
				|| 	(node != null && !this.Connectors.Contains(node))	)
			{
				throw new ArgumentOutOfRangeException("facilityObject");
			}

			DestroyObjectInstance(modelElement, true);
		}

		/// <summary>
		/// Gets or sets the run option for the starting time.
		/// </summary>
		public RunStartingTimeType StartingTimeType
		{
			// When there is no runtime, the getters return fixed defaults and the setters are
			// ignored.
			get { return this.Runtime != null ? this.Runtime.GetSettings().GetStartingTimeType() : default(RunStartingTimeType); }
			set
			{
				if (this.Runtime != null)
				{
					this.Runtime.GetSettings().SetStartingTimeType(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a specific date and time for the run option for the starting time.
		/// </summary>
		public DateTime StartingTime
		{
			get { return this.Runtime != null ? this.Runtime.GetSettings().StartTime : DateTime.MinValue; }
			set { if (this.Runtime != null) this.Runtime.GetSettings().StartTime = value; }
		}

		/// <summary>
		/// Gets or sets the run option for the run ending limit based on a calendar time or a simulated time.
		/// </summary>
		public RunEndingTimeType EndingTimeType
		{
			get { return this.Runtime != null ? (RunEndingTimeType)this.Runtime.GetSettings().RunEndType : RunEndingTimeType.LimitedByRunLength; }
			set { if (this.Runtime != null) this.Runtime.GetSettings().RunEndType = (Dorvetec.RunEndType)value; }
		}

		/// <summary>
		/// Gets or sets the run ending limit where run ending is based on a calendar time.
		/// </summary>
		public DateTime EndingTime
		{
			get { return this.Runtime != null ? this.Runtime.GetSettings().EndTime : DateTime.MaxValue; }
			set { if (this.Runtime != null) this.Runtime.GetSettings().EndTime = value; }
		}

		/// <summary>
		/// The warmup period is always zero here, and any value set is discarded.
		/// </summary>
		TimeSpan IRunSetup.WarmupPeriod
		{
			get { return TimeSpanConverter.ToTimeSpan(0); }
			set { }
		}

		IIntelligentObject INamedDorvetecCollection<IIntelligentObject>.this[string name]
		{
			get
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}
				if (name.Length == 0)
				{
					throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
				}

				return GetNameRegistry().GetItemsWithName(name).OfType<AttachedObjectType>().Select<AttachedObjectType, IIntelligentObject>(item => item).FirstOrDefault();
			}
		}

		/// <summary>
		/// The index runs over objects first and then links. With 3 objects and 2 links, index 4
		/// gives Connectors[1].
		/// </summary>
		int IDorvetecCollection<IIntelligentObject>.Count
		{
			get { return Elements2.Count + Connectors.Count; }
		}

		IIntelligentObject IDorvetecCollection<IIntelligentObject>.this[int index]
		{
			get
			{
				int totalObjects = Elements2.Count;
				int totalLinks = Connectors.Count;
				if (index < 0 || index >= totalObjects+totalLinks)
				{
					throw new ArgumentOutOfRangeException("index");
				}

				if (index < totalObjects)
				{
					var anObj = Elements2[index];
					if ((anObj.definition as FacilityModel).MyObjectClass == Dorvetec.ObjectClass.Fixed)
						return (anObj as BreakpointElement).GetFacilityObject();
					else
						return anObj;
				}

				return Connectors[index - totalObjects];
			}
		}

		/// <summary>
		/// Gets an enumerator to iterate through all intelligent objects (both objects and links).
		/// </summary>
		/// <returns>Enumerator to iterate through the objects.</returns>
		public IEnumerator<IIntelligentObject> GetEnumerator()
		{
			return new ObjectEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new ObjectEnumerator(this);
		}

		public ModelValidator GetDataStore()
		{
			if (bridge == null)
				bridge = new ModelValidator(this);
			return bridge;
		}

		public bool HasPendingName()
		{
			return pendingName != null;
		}

		public void SetPendingName(string name)
		{
			pendingName = name;
		}

		public string TakePendingName()
		{
			string name = pendingName;
			pendingName = null;
			return name;
		}

		public bool IsPendingName(string name)
		{
			// The pending name matches only when the value decrypted with the given name equals
			// this model's identifier.
			return ExperimentRunner.Decrypt(pendingName, name) == GetModelId().ToString();
		}

		public RuleStats GetDataView()
		{
			return GetDataStore().CreateSnapshot();
		}

		public string GetPendingPath()
		{
			return pendingPath;
		}

		public void SetPendingPath(string path)
		{
			// The pending path is stored only when the default author allows interactive paths.
			// Otherwise the call does nothing.
			if (CreateDefaultAuthor().AllowsInteractivePaths())
			{
				pendingPath = path;
			}
		}

		internal PropertyDefinition ResolveProperty(string specifier, PropertyDefinitionSet defaultPropertyDefinitions, LoadContext context)
		{
			PropertyDefinition pd = GetPropertyForLoad(specifier, context);
			if (pd != null)
				return pd;

			return defaultPropertyDefinitions.FindPropertyDefinition(specifier, RuleOrigin.UsePropertyName);
		}

		/// <summary>
		/// Property names from older saved files are mapped to current definitions by the file's
		/// folder version. A name with no matching rule goes to the base lookup.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad(String propertyName, LoadContext folderVersion)
		{
			// Files saved before folder version 14 used "ReportGantt" and files before version 87
			// used "ResourceLogging" for the property now named "LogResourceUsage". A file at
			// version 50 matches only the "ResourceLogging" rule.
			if (folderVersion.GetFolderVersion() < 14 && NameComparer.MatchEqual(propertyName, "ReportGantt"))
				return this.GetPropertyDefinitions().FindPropertyDefinition("LogResourceUsage", RuleOrigin.UsePropertyName);

			if (folderVersion.GetFolderVersion() < 87 && NameComparer.MatchEqual(propertyName, "ResourceLogging"))
				return this.GetPropertyDefinitions().FindPropertyDefinition("LogResourceUsage", RuleOrigin.UsePropertyName);

			// Files saved before folder version 226 stored this property as "WorkSchedule"; it is
			// mapped to "InitialWorkSchedule" so the old value still loads.
			if (folderVersion.GetFolderVersion() < 226 && NameComparer.MatchEqual(propertyName, "WorkSchedule"))
				return this.GetPropertyDefinitions().FindPropertyDefinition("InitialWorkSchedule", RuleOrigin.UsePropertyName);

			return base.GetPropertyForLoad(propertyName, folderVersion);
		}

		/// <summary>
		/// Only display names exactly equal to the old event name are renamed. The first rule that
		/// matches returns at once, so at most one rename is applied per call.
		/// </summary>
		internal virtual void DoInterfaceProcessNameFixup(LoadContext folderVersion, ref String processName, ref String processNameAsSetByUserInDisplay)
		{
			if ( folderVersion.GetFolderVersion() < 21 &&
				!String.IsNullOrEmpty(processNameAsSetByUserInDisplay) &&
				NameComparer.MatchEqual(processNameAsSetByUserInDisplay, "Object.OnInitialized") )
			{
				processName = "OnRunInitialized";
				processNameAsSetByUserInDisplay = "Object.OnRunInitialized";
				return;
			}
			if (folderVersion.GetFolderVersion() < 23 &&
				!String.IsNullOrEmpty(processNameAsSetByUserInDisplay) &&
				NameComparer.MatchEqual(processNameAsSetByUserInDisplay, "Object.OnEvaluatingAllocation"))
			{
				processName = "OnEvaluatingSeizeRequest";
				processNameAsSetByUserInDisplay = "Object.OnEvaluatingSeizeRequest";
				return;
			}
		}

		/// <summary>
		/// Rewrites old event names inside a loaded property value text. The incoming value must
		/// not be null, because Regex.Replace throws on null input.
		/// </summary>
		internal virtual String GetPropertyValueFixup(LoadContext folderVersion, String incomingValue)
		{
			if (folderVersion.GetFolderVersion() < 21)
			{
				// A version 20 file holding "x.OnInitialized" becomes "x.OnRunInitialized", but
				// "MyOnInitialized" is left unchanged, because the match needs a non-word
				// character or a string boundary on each side. The five-second timeout bounds the
				// work on very large values.
				incomingValue = System.Text.RegularExpressions.Regex.Replace(
					incomingValue,
					@"(^|[^\w_])(?i:OnInitialized)([^\w_]|$)",
					@"$1OnRunInitialized$2",
					System.Text.RegularExpressions.RegexOptions.None,
					TimeSpan.FromSeconds(5));
			}
			// This runs after the version 21 rewrite, so a file older than version 21 gets both
			// renames applied in turn.
			if (folderVersion.GetFolderVersion() < 23)
			{
				incomingValue = System.Text.RegularExpressions.Regex.Replace(
					incomingValue,
					@"(^|[^\w_])(?i:OnEvaluatingAllocation)([^\w_]|$)",
					@"$1OnEvaluatingSeizeRequest$2",
					System.Text.RegularExpressions.RegexOptions.None,
					TimeSpan.FromSeconds(5));
			}
			return incomingValue;
		}

		public virtual void DoVersionUpgradeAfterReadFromXML(LoadContext folderVersion)
		{ }

		/// <summary>
		/// Clears runtime warnings on all elements and processes and marks the model as having no
		/// changes.
		/// </summary>
		internal void ResetChangeFlags()
		{
			foreach (AttachedObjectType element in GetElements())
			{
				element.ClearRuntimeWarnings();
			}

			foreach (FacilityNode node in GetProcesses())
			{
				node.ClearRuntimeWarnings();
			}

			IsDirty = false;
		}

		internal void ApplyChangeByName(RuntimeWarning warning)
		{
			string instanceName = warning.GetObjectName();
			if (instanceName != null)
			{
				// An element name is tried first and a node name second. A warning whose object is
				// unknown is dropped without marking the model changed.
				AttachedObjectType modelElement = FindUniqueElement(instanceName);

				if (modelElement == null)
					modelElement = FindNodeByName(instanceName);

				if (modelElement != null)
					ApplyChangeToItem(warning, modelElement);
			}
		}

		internal void ApplyChangeToItem(RuntimeWarning warning, AttachedObjectType modelElement)
		{
			modelElement.AddRuntimeWarning(warning);
			IsDirty = true;
		}

		public void AddFunctionChoices(List<RuntimeWarning> warnings)
		{
			foreach (AttachedObjectType element in GetElements())
			{
				element.CollectRuntimeWarnings(warnings);
			}

			foreach (FacilityNode node in GetProcesses())
			{
				((AttachedObjectType)node).CollectRuntimeWarnings(warnings);
			}
		}

		public bool HasChanges()
		{
			return IsDirty;
		}

		public UnitFilter GetEventHub()
		{
			return ChangeTracker;
		}

		public void AddResetHandler(EventHandler handler)
		{
			EventHandler tempHandler = resetHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Combine(assumedHandler, handler);
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref resetHandler, combinedHandler, assumedHandler);	//thread-safe delegate adder
				if (tempHandler == assumedHandler)
					break;
			}
		}

		public void RemoveResetHandler(EventHandler handler)
		{
			EventHandler tempHandler = resetHandler;
			while (true)
			{
				EventHandler assumedHandler = tempHandler;
				EventHandler combinedHandler = (EventHandler)Delegate.Remove(assumedHandler, handler);
				tempHandler = Interlocked.CompareExchange<EventHandler>(ref resetHandler, combinedHandler, assumedHandler);	//thread-safe delegate remover
				if (tempHandler == assumedHandler)
					break;
			}
		}

		private void RaiseReset()
		{
			if (resetHandler != null)
			{
				resetHandler(this, EventArgs.Empty);
			}
		}

		internal void ResetNow()
		{
			RaiseReset();
		}

		public bool IsFrozen()
		{
			return isFrozen;
		}

		public void SetFrozen(bool value)
		{
			isFrozen = value;
			// Freeze, visibility, lock and enabled changes report LibraryChanged. Read-only,
			// hidden, pinned and sealed changes report only Modified.
			Update(ChangeKind.LibraryChanged);
		}

		private int ResolveVersion()
		{
			if (CreateDefaultAuthor().IgnoresExpressRevision())
			{
				return GetUpdateCount();
			}
			return availableForExpressRevision;
		}

		private bool IsCurrentVersion()
		{
			// This is current only when the model is frozen and its stored revision equals the
			// live update count.
			return isFrozen && availableForExpressRevision == GetUpdateCount();
		}

		public Dorvetec.Containers.LibraryVisibility GetVisibility()
		{
			return visibility;
		}

		public void SetVisibility(Dorvetec.Containers.LibraryVisibility value)
		{
			visibility = value;
			Update(ChangeKind.LibraryChanged);
		}

		public bool IsLocked()
		{
			return isLocked;
		}

		public void SetLocked(bool value)
		{
			isLocked = value;
			Update(ChangeKind.LibraryChanged);
		}

		public bool IsReadOnly()
		{
			return isReadOnly;
		}

		public void SetReadOnly(bool value)
		{
			isReadOnly = value;
			Update(ChangeKind.Modified);
		}

		public bool IsHidden()
		{
			return isHidden;
		}

		public void SetHidden(bool value)
		{
			isHidden = value;
			Update(ChangeKind.Modified);
		}

		public bool IsEnabled()
		{
			return IsLocked2;
		}

		public void SetEnabled(bool value)
		{
			IsLocked2 = value;
			Update(ChangeKind.LibraryChanged);
		}

		public bool IsPinned()
		{
			return isPinned;
		}

		public void SetPinned(bool value)
		{
			isPinned = value;
			Update(ChangeKind.Modified);
		}

		/// <summary>
		/// Whether objects of this definition are a facility that holds objects of their own: run
		/// spaces place, search and transfer into the nearest enclosing object for which this holds.
		/// </summary>
		public virtual bool SupportsFacilityView
		{
			get => supportsFacilityView;
			set
			{
				supportsFacilityView = value;
				Update(ChangeKind.Structure);
			}
		}

		/// <summary>
		/// The process selection that the model's list views share: the first view to open stores
		/// it here and later views reuse it.
		/// </summary>
		public object ProcessSelection { get; set; }

		public bool IsSealed()
		{
			return isSealed;
		}

		public void SetSealed(bool value)
		{
			isSealed = value;
			Update(ChangeKind.Modified);
		}

		protected override Type AdditionalPropertiesForSpreadsheetInstanceType
		{
			get { return typeof(AttachedObjectType); }
		}
	}

	/// <summary>
	/// The plan of a model's run: runs the plan or a risk analysis on the run and gives the logs
	/// the plan run fills.
	/// </summary>
	internal sealed class ModelPlan : IPlan
	{
		private readonly AddInRegistry.ExperimentRunner runner;

		public ModelPlan(AddInRegistry.ExperimentRunner runner)
		{
			this.runner = runner;
		}

		private App.Diagnostics.IModelLogs Logs => runner.PlanResultsWriter();

		public void RunPlan() => RunPlan(null);

		public void RunPlan(RunPlanOptions options) => runner.RunPlanning(null, options);

		public void RunRiskAnalysis() => runner.RunAnalysisAsync(null);

		public IResourceStateLog ResourceStateLog => Logs.c();
		public IResourceCapacityLog ResourceCapacityLog => Logs.D();
		public IResourceUsageLog ResourceUsageLog => Logs.C();
		public IResourceInfoLog ResourceInfoLog => Logs.h();
		public IConstraintLog ConstraintLog => Logs.d();
		public ITransporterUsageLog TransporterUsageLog => Logs.E();
		public IMaterialUsageLog MaterialUsageLog => Logs.f();
		public IInventoryReviewLog InventoryReviewLog => Logs.G();
		public ITaskLog TaskLog => Logs.g();
		public ITaskStateLog TaskStateLog => Logs.H();
		public IStateObservationLog StateObservationLog => Logs.e();
		public ITallyObservationLog TallyObservationLog => Logs.F();
		public IPeriodicOutputStatisticLog PeriodicOutputStatisticLog => Logs.I();
		public IPeriodicStateStatisticLog PeriodicStateStatisticLog => Logs.i();
		public IPeriodicTallyStatisticLog PeriodicTallyStatisticLog => Logs.J();
		public ITargetResults TargetResults => Logs.C();

		public IEnumerable<IExportableLog> AllExportableLogs =>
			new object[] { Logs.C(), Logs.c(), Logs.D(), Logs.h(), Logs.d(), Logs.E(), Logs.f(), Logs.G(), Logs.g(), Logs.H(), Logs.e(), Logs.F(), Logs.I(), Logs.i(), Logs.J() }.OfType<IExportableLog>();
	}
}
