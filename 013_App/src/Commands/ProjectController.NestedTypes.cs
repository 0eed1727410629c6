/*
 * Nested helper types for the project controller, mostly small records that a property grid or
 * data grid edits: exchange-rate rows, element and reference rows, application settings and
 * documentation options. Several of these records keep the value they were built with beside the
 * editable value, so callers can ask whether a row changed before applying it. The remaining types
 * are a hash key, an import-options prompt that remembers a cancel, a path-decorator UI factory, a
 * composite undo command that redraws objects after it runs, and a clipboard wrapper. The
 * clipboard wrapper stores text as base64 behind a marker prefix when the export settings forbid
 * plain text. One method writes the active model's documentation report to disk using
 * DocumentationOptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

using AddInRegistry;
using AgentPopulations;
using App.Adapters;
using App.Facility;
using App.Memory;
using App.ResourceLogs;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Displays;
using Editing;
using Engine;
using Resources;
using App.Support2;

namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
		#region Nested Classes

		private partial class CurrencyExchangeRate
		{
			/// <summary>
			/// Conversion rate shown as "1 USD =" in the grid; it must stay positive and starts at
			/// 1.0.
			/// </summary>
			[DisplayName("Exchange Rate : 1 USD =")]
			public double Rate
			{
				get
				{
					return _rate;
				}
				set
				{
					// Values of zero or below are ignored, so the previous rate stays. NaN also
					// fails the comparison and is ignored. For example, setting -2 leaves a rate
					// of 1.5 at 1.5.
					if(value > 0.0d)
					{
						_rate = value;
					}
				}
			}

			private double _rate = 1.0d;

			/// <summary>The currency the rate converts to (its code, or its display name as picked from the list).</summary>
			public string Currency { get; set; }
		}

		/// <summary>
		/// Grid data source for exchange-rate rows. It allows adding, removing and editing rows,
		/// offers a pick list for the Currency column through GetValuesFor, and publishes
		/// CurrencyExchangeRate's properties as its columns through ITypedList.
		/// </summary>
		private class ExchangeRateBindingList : BindingList<CurrencyExchangeRate>, IValueProvider2, ITypedList
		{
			/// <summary>
			/// The given rates are copied into the list in order; the context is only stored in a
			/// field.
			/// </summary>
			public ExchangeRateBindingList(IEnumerable<CurrencyExchangeRate> rates, ProjectContext context)
			{
				dataSource = context;
				AllowNew = true;
				AllowRemove = true;
				AllowEdit = true;
				// List-change events are switched off while the initial rows are added, so no
				// ItemAdded notification is raised per row during construction; they are switched
				// back on before the constructor returns.
				RaiseListChangedEvents = false;
				foreach(CurrencyExchangeRate rate in rates)
				{
					Add(rate);
				}
				RaiseListChangedEvents = true;
			}

			/// <summary>
			/// Supplies the allowed values for an editable column. Only the Currency property has a
			/// list; the property is matched by the name PropertyNameResolver returns for it.
			/// </summary>
			public IList GetValuesFor(string propertyName, object instance)
			{
				if(propertyName == PropertyNameResolver<CurrencyExchangeRate>.GetName(r => r.Currency))
				{
					// Offers the display names of currencies other than the base currency (its unit id,
					// coT), leaving out any currency already present in a row. Each
					// currency can therefore appear only once in the list.
					return CurrencyConverter.A()
						.Where((currency, unitId) => !(unitId == CurrencyConverter.coT))
						.Select(currency => currency.GetDisplayName())
						.Except(this.Select(rate => rate.Currency))
						.ToList();
				}

				// Columns other than Currency get no value list.
				return null;
			}

			/// <summary>
			/// The column set is fixed: listAccessors is ignored, and the cached descriptors of
			/// CurrencyExchangeRate are always returned.
			/// </summary>
			public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
			{
				return properties;
			}

			public string GetListName(PropertyDescriptor[] listAccessors)
			{
				return null;
			}

			private ProjectContext dataSource;
			/// <summary>
			/// Read once per type load by TypeDescriptor and shared by every instance of the list.
			/// </summary>
			private static readonly PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(CurrencyExchangeRate));
		}

		/// <summary>
		/// Equatable key that pairs a label with an integer. Two keys are equal only when both the
		/// label (ordinal string equality) and Index15 match; a null label equals only another null
		/// label.
		/// </summary>
		private struct LookupKey : IEquatable<LookupKey>
		{
			public LookupKey(string label, int index)
			{
				Label = label;
				Index15 = index;
			}

			public bool Equals(LookupKey other)
			{
				return Label == other.Label && Index15 == other.Index15;
			}

			public override bool Equals(object obj)
			{
				return obj is LookupKey other && Equals(other);
			}

			/// <summary>
			/// Hash combines 17 and 23 in the usual pattern. A null label skips its term: for a
			/// null label and index 2 the result is 17 * 23 + 2 = 393, since an int hashes to its
			/// own value.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 17;
				if(Label != null)
				{
					hash = hash * 23 + Label.GetHashCode();
				}
				hash = hash * 23 + Index15.GetHashCode();
				return hash;
			}

			public readonly int Index15;
			public readonly string Label;
		}

		/// <summary>
		/// Exception type without a message, used to signal that a load was cancelled rather than
		/// failed.
		/// </summary>
		private class CancelLoadException : GalteZa.DorvetecException
		{
			/// <summary>
			/// The cast to string selects the base constructor that takes a message, passing null.
			/// </summary>
			public CancelLoadException() : base((string)null)
			{
			}
		}

		/// <summary>Thrown when a document read gives no usable result; its message is reported and no backup is offered.</summary>
		private class DocumentLoadException : GalteZa.DorvetecException
		{
			public DocumentLoadException(string message) : base(message)
			{
			}
		}

		/// <summary>
		/// Plain holder of application-wide settings, edited in a property grid where Category
		/// groups the rows and DisplayName and Description label them. Its members are
		/// auto-properties with no validation, so callers get whatever was set, including null
		/// strings and a null ReplicationRunnerAddresses array.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public class ApplicationSettings
		{
			//Graphics
			[Category("Graphics")]
			[DisplayName("Graphics Type")]
			[Description("Indicates the type of graphics driver to use for 3d display. Changes to this setting will take effect the next time Dorvetec is started.")]
			public Dorvetec.Subdermal.GraphicsType GraphicsType
			{
				get;
				set;
			}
			[Category("Graphics")]
			[DisplayName("DirectX Rendering Device")]
			[Description("Indicates the explicit graphics device to use for 3d display. If blank, Dorvetec will pick the first device it finds. Setting this value may be necessary to make virtual reality headsets work, where the application (Dorvetec) must run on the same graphics device as the virtual reality headset. Changes to this setting will take effect the next time Dorvetec is started.")]
			public string GraphicsRenderingDevice
			{
				get;
				set;
			}
			[Category("Graphics")]
			[DisplayName("Compressed Texture Hardware Support")]
			[Description("Indicates if hardware support for compressed textures should be used. The 'Auto' setting will disable it for known bad graphics drivers. Changes to this setting will take effect the next time Dorvetec is started.")]
			public Dorvetec.Subdermal.GraphicOption CompressedTextureHardwareSupport
			{
				get;
				set;
			}
			[Category("Graphics")]
			[DisplayName("Hardware Instancing Draw Support")]
			[Description("Indicates if hardware support for instanced drawing should be used. Instanced drawing improves performance by making less draw calls for repeated geometry on the screen. The 'Auto' setting will disable it for unsupported hardware. Changes to this setting will take effect the next time Dorvetec is started.")]
			public Dorvetec.Subdermal.GraphicOption HardwareInstancingDrawSupport
			{
				get;
				set;
			}
			[Category("Graphics")]
			[DisplayName("Anti-aliasing Support")]
			[Description("Indicates if hardware support for anti-aliased drawing should be used. Anti-aliased drawing improves the visual fidelity of what is drawn at the expense of performance and memory. The 'Auto' setting will disable it for potentially weaker or unsupported hardware or graphics types. Changes to this setting will take effect the next time Dorvetec is started.")]
			public Dorvetec.Subdermal.GraphicOption AntiAliasedSupport
			{
				get;
				set;
			}
			[Category("Graphics")]
			[DisplayName("Hardware Skeletal Animation")]
			[Description("Indicates if hardware support for skeletal animation should be used. Hardware skeletal animation can offload the processing needed for skeletal pose animations (like walking people) to the GPU. The 'Auto' setting will disable it for potentially weaker or unsupported hardware or graphics types. Changes to this setting will take effect the next time Dorvetec is started.")]
			public Dorvetec.Subdermal.GraphicOption HardwareSkeletalAnimationSupport
			{
				get;
				set;
			}

			//Libraries
			[Category("Libraries")]
			[DisplayName("Load Standard Library")]
			[Description("Indicates if Dorvetec should load the Standard Library when opening a model.")]
			public bool LoadStandardLibrary
			{
				get;
				set;
			}
			[Category("Libraries")]
			[DisplayName("Load Flow Library")]
			[Description("Indicates if Dorvetec should load the Flow Library when opening a model.")]
			public bool LoadFlowLibrary
			{
				get;
				set;
			}
			[Category("Libraries")]
			[DisplayName("Load Extras Library")]
			[Description("Indicates if Dorvetec should load the Extras Library when opening a model.")]
			public bool LoadExtrasLibrary
			{
				get;
				set;
			}
			[Category("Libraries")]
			[DisplayName("Additional Libraries To Load")]
			[Description("A semi-colon separated list of fully qualified path names to additional libraries to load when opening a model.")]
			public string AdditionalLibrariesToLoad
			{
				get;
				set;
			}

			//Dorvetec Portal
			[Category("Dorvetec Portal")]
			[DisplayName("Dorvetec Portal URL")]
			[Description("The URL for your Dorvetec Portal installation. For example 'https://myportalserver.example'. Portal functionality is only available for Dorvetec RPS Edition.")]
			public string DorvetecPortalURL
			{
				get;
				set;
			}

			//Experimentation
			[Category("Experimentation")]
			[DisplayName("Replication Runner Addresses")]
			[Description("A list of addresses of replication runners to use for distribute runs in experimentation. This is useful if the replication runners you have will not work with the automatic WS-Discovery protocol.")]
			public string[] ReplicationRunnerAddresses
			{
				get;
				set;
			}
			/// <summary>
			/// Declared unsigned, so the grid cannot accept a negative limit.
			/// </summary>
			[Category("Experimentation")]
			[DisplayName("Scenario Generator Max Scenarios")]
			[Description("Scenario Generator will not run when configured to create more than this many scenarios.")]
			public uint ScenarioGeneratorMaxScenarios
			{
				get;
				set;
			}

			//GUI
			[Category("GUI")]
			[DisplayName("Show Version in Title Bar")]
			[Description("If set to true, the current software version will be included in the title bar text.")]
			public bool ShowVersionInTitleBar
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Restore Docking Window Locations")]
			[Description("If set to true, attempts to restore the top level docking windows to the same location they were at when Dorvetec last shut down.")]
			public bool RestoreDockingWindowLocations
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Display Deprecated Steps In Processes Window Panels")]
			[Description("If set to true, displays deprecated steps in the Common Steps and All Steps panels of the Processes Window. Note that Dorvetec may need to be restarted for a change to this setting to take effect.")]
			public bool DisplayDeprecatedSteps
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Display Deprecated Properties In Properties Window")]
			[Description("If set to true, displays deprecated properties in the Properties Window.")]
			public bool DisplayDeprecatedProperties
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Display Deprecated Object Or Element Types")]
			[Description("If set to true, displays deprecated object or element types in dropdown menus. Note that Dorvetec may need to be restarted for a change to this setting to take effect.")]
			public bool DisplayDeprecatedObjectOrElementTypes
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Font Scale (percentage)")]
			[Description("Indicates how much to scale the fonts used in various parts of the UI. A value of 100 is the default size. Using a larger size may help when using the UI on a projector in front of large groups.")]
			public int FontScalePercent
			{
				get;
				set;
			}
			[Category("GUI")]
			[DisplayName("Cache Dashboard Datasources")]
			[Description("If set to true, uses intermediate data file extracts when loading datasource data into dashboards in order to lower overall dashboard load times.")]
			public bool CacheDashboardDatasources
			{
				get;
				set;
			}

			//Workflow
			[Category("Workflow")]
			[DisplayName("Start In Scheduling Mode")]
			[Description("If set to true, and Dorvetec is opened with a license that supports it (like Enterprise), Dorvetec will open in 'scheduling mode'. You can also use the -start-in-scheduling-mode command line option.")]
			public bool ActAsScheduling
			{
				get;
				set;
			}

			// Add-in properties
			[Category("Add-ins")]
			[DisplayName("Allow Add-ins To Create Properties With Invalid Names")]
			[Description("If set to true, then Dorvetec will allow add-ins to create properties with invalid names. This can allow older add-ins that accidentally created properties with invalid names to continue to work.")]
			public bool AllowAddinsToCreatePropertiesWithInvalidNames
			{
				get;
				set;
			}

			[Category("Add-ins")]
			[DisplayName("Show Obsolete Table Bindings")]
			[Description("If set to true, then Dorvetec will show table bindings that were marked as obsolete (most likely because they were superceded by a Data Connector implementation). If set to false, then Dorvetec will only show an obsolete binding if it is being used by one or more tables in the model.")]
			public bool ShowObsoleteTableBindings
			{
				get;
				set;
			}

			[Category("Add-ins")]
			[DisplayName("Show Obsolete Design AddIns")]
			[Description("If set to true, then Dorvetec will show design add-ins that were marked as obsolete. If set to false, then Dorvetec will not show them.")]
			public bool ShowObsoleteDesignAddIns
			{
				get;
				set;
			}
			
			//Project Recovery
			[Category("Project Recovery")]
			[DisplayName("Minutes Between Recovery Save")]
			[Description("Indicates the number of minutes between automatically saving the active project for recovery. A value of 0 here indicates no recovery saves should take place. Project Recovery is used to restore potentially lost work after an unexpected Dorvetec shutdown. For example, an unexpected computer shutdown.")]
			public int MinutesBetweenAutoRecoverySave
			{
				get;
				set;
			}
			[Category("Project Recovery")]
			[DisplayName("Save For Auto-Recovery Before Run")]
			[Description("If set to true, the active project will be saved for recovery before the start of an interactive or experiment run. Project Recovery is used to restore potentially lost work after an unexpected Dorvetec shutdown. For example, an unexpected computer shutdown.")]
			public bool SaveAutoRecoveryBeforeRun
			{
				get;
				set;
			}

			// Scripting
			[Category("Scripting")]
			[DisplayName("IDE")]
			[Description("The IDE used to edit script files (e.g. VS Code). The IDE will be lauched by running the executable specified here, passing the path to the scripts directory for an individual model as a parameter.")]
			public string PythonIDEPath { get; set; }
			[Category("Scripting")]
			[DisplayName("IDE Arguments")]
			[Description("Any additional command-line arguments to be passed to the IDE executable. These will precede the path to the scripting directory.")]
			public string PythonIDEArgs { get; set; }
			[Category("Scripting")]
			[DisplayName("Debug Port")]
			[Description("The port used by the debugpy debugger.")]
			public int PythonDebuggingPort { get; set; }

			// Maps
			[Category("Maps")]
			[DisplayName("Token Url")]
			[Description("The URL used to get access token. Leave empty to use default URL.")]
			public string ArcGISTokenUrl { get; set; }

			[Category("Maps")]
			[DisplayName("Use Authentication")]
			[Description("Indicates whether to use authentication for ArcGIS endpoints.")]
			public bool ArcGISUseAuthentication { get; set; }

			[Category("Maps")]
			[DisplayName("Find Address Candidates Url")]
			[Description("The URL for FindAddressCandidates URL. Leave empty to use default URL. Example: https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates.")]
			public string ArcGISFindAddressCandidatesUrl { get; set; }

			[Category("Maps")]
			[DisplayName("Solve Url")]
			[Description("The URL for Solve endpoint. Leave empty to use default URL. Example: https://route.arcgis.com/arcgis/rest/services/World/Route/NAServer/Route_World/solve.")]
			public string ArcGISSolveUrl { get; set; }

			[Category("Maps")]
			[DisplayName("Suggest Url")]
			[Description("The URL for Suggest endpoint. Leave empty to use default URL. Example: https://mymapserver.example/arcgis/rest/services/World/GeocodeServer/suggest.")]
			public string ArcGISSuggestUrl { get; set; }

			[Category("Maps")]
			[DisplayName("World Street Map URL")]
			[Description("The URL for the World Street Map, excluding /tile/x/y/z part. Leave empty to use default URL. Example: https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer.")]
			public string ArcGISWorldStreetMapUrl { get; set; }

			[Category("Maps")]
			[DisplayName("World Imagery Map URL")]
			[Description("The URL for the World Imagery Map, excluding /tile/x/y/z part. Leave empty to use default URL. Example: https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer.")]
			public string ArcGISWorldImageryUrl { get; set; }
		}

		/// <summary>
		/// Adds no members; it has exactly the same properties as ApplicationSettings.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public class ApplicationSettingsInternal : ApplicationSettings
		{
		}

		/// <summary>
		/// Pairs a display mode with a percentage clamped to 0..100. Being a struct, SetMode and
		/// SetPercent change only the copy they are called on, so a value read from a property or
		/// collection must be written back.
		/// </summary>
		public struct PercentageSetting
		{
			public readonly DisplayMode GetMode()
			{
				return mode;
			}

			public void SetMode(DisplayMode value)
			{
				mode = value;
			}

			public int GetPercent()
			{
				return percent;
			}

			/// <summary>
			/// Clamps rather than rejects: 150 is stored as 100, -5 as 0, and 42 as 42.
			/// </summary>
			public void SetPercent(int value)
			{
				percent = Math.Max(0, Math.Min(100, value));
			}

			private DisplayMode mode;
			private int percent;
		}

		/// <summary>
		/// Import options prompt that shows the options object in the controller's host window and
		/// remembers whether the user cancelled.
		/// </summary>
		private class ImporterContext : IImportOptionsPrompt
		{
			public ImporterContext(ProjectController editor)
			{
				host = editor;
			}

			public bool IsCancelled()
			{
				return cancelled;
			}

			/// <summary>
			/// With no host window there is nothing to show, so the options are accepted as they
			/// are and true is returned.
			/// </summary>
			public bool PromptForOptions(object parentDialog)
			{
				if(host.GetHostWindow() != null)
				{
					bool resolved = host.GetHostWindow().PromptWithObject(parentDialog, LocalizedStrings.ImportOptionsTitle());
					// Once set, cancelled is never cleared, so IsCancelled stays true for the rest
					// of this context's life.
					if(resolved == false)
					{
						cancelled = true;
					}

					return resolved;
				}

				return true;
			}

			private ProjectController host;
			private bool cancelled;
		}

		/// <summary>
		/// Creates the editor object for a path decorator, bound to the controller given at
		/// construction. It asks the workbench's primary view container to host that editor.
		/// </summary>
		private class ModelFactory : IUiFactory<PathDecorator, PathDecoratorEditor>
		{
			public ModelFactory(ProjectController editorView)
			{
				_editorView = editorView;
			}

			public PathDecoratorEditor CreateUIFor(PathDecorator runtimeDecorator)
			{
				return new PathDecoratorEditor(_editorView, runtimeDecorator);
			}

			/// <summary>
			/// The returned view comes from the primary view container of the given services, not
			/// from the controller held by this factory.
			/// </summary>
			public object CreateHostView(IWorkbenchServices editorControl, PathDecoratorEditor view)
			{
				return editorControl.PrimaryViewContainer.CreatePathDecoratorEditingView(view);
			}

			public void SetupEditingFor(PathDecorator runtimeDecorator, ProjectController editorView)
			{
			}

			private ProjectController _editorView;
		}

		/// <summary>
		/// Tracks a color together with a 32 x 32 preview swatch image drawn for it.
		/// </summary>
		private struct ChangeTracker
		{
			public static readonly Color EmptyColor = Color.Transparent;

			public ChangeTracker(Color value)
			{
				color = value;
				swatch = null;
			}

			/// <summary>
			/// Rebuilds the swatch only when the color actually changes. Because the constructor
			/// leaves swatch null, GetSwatch returns null until ApplyColor is called with a color
			/// different from the one the tracker was built with.
			/// </summary>
			public void ApplyColor(Color value)
			{
				if(color != value)
				{
					color = value;
					// A new bitmap is made each time the color changes; the previous image is no
					// longer referenced by this struct.
					swatch = new Bitmap(32, 32);
					using(Graphics graphics = Graphics.FromImage(swatch))
					{
						using(Brush brush = new SolidBrush(color))
						{
							// Fills the square in the new color, then outlines it in black inside
							// the 32-pixel bitmap.
							graphics.FillRectangle(brush, 0, 0, 31, 31);
						}
						graphics.DrawRectangle(Pens.Black, 0, 0, 30, 30);
					}
				}
			}

			public Color GetColor()
			{
				return color;
			}

			public Image GetSwatch()
			{
				return swatch;
			}

			private Color color;
			private Image swatch;
		}

		/// <summary>
		/// Read-only pair of an animation index and its name; default(AnimationInfo) has index 0
		/// and a null name.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public struct AnimationInfo
		{
			public AnimationInfo(int index, string name)
			{
				_index = index;
				_name = name;
			}

			public int Index
			{
				get
				{
					return _index;
				}
			}

			public string Name
			{
				get
				{
					return _name;
				}
			}

			private readonly int _index;
			private readonly string _name;
		}

		/// <summary>
		/// Composite undoable action that runs its child actions with the active model and the
		/// object view both suspended. After a redo it redraws the objects in one list, after an
		/// undo the objects in the other.
		/// </summary>
		private class ActionRequest : CompositeCommand
		{
			public ActionRequest(IList<IUndoableAction> undoDocuments, string description, ExperimentRunner runner, ObjectView objectBrowser, List<AttachedObjectType> undoObjects, List<AttachedObjectType> redoObjects) : base(undoDocuments, description, null)
			{
				context = runner;
				tracker = objectBrowser;
				undoItems = undoObjects;
				redoItems = redoObjects;
			}

			/// <summary>
			/// The base actions run first, and the selection is cleared and the objects redrawn
			/// afterward, so the redraw sees the state the actions produced. Both suspensions end
			/// when the using blocks exit, the view first and then the model.
			/// </summary>
			public override void Do()
			{
				using(context.GetActiveModel().SuspendScope())
				{
					using(tracker.SuspendUpdates())
					{
						base.Do();

						// A null or empty list skips both the clearing of the selection and the redraw.
						if(redoItems != null && redoItems.Count > 0)
						{
							tracker.ClearSelection();
							redoItems.ForEach(ApplyItem);
						}
					}
				}
			}

			/// <summary>
			/// Mirrors Do with the undo list: the base actions are undone first, then the selection
			/// is cleared and each listed object redrawn.
			/// </summary>
			public override void Undo()
			{
				using(context.GetActiveModel().SuspendScope())
				{
					using(tracker.SuspendUpdates())
					{
						base.Undo();
	
						if(undoItems != null && undoItems.Count > 0)
						{
							tracker.ClearSelection();
							undoItems.ForEach(RevertItem);
						}
					}
				}
			}

			private void ApplyItem(AttachedObjectType item)
			{
				tracker.RedrawObject(item);
			}
		
			private void RevertItem(AttachedObjectType item)
			{
				tracker.RedrawObject(item);
			}

			private ExperimentRunner context;
			private ObjectView tracker;
			private List<AttachedObjectType> undoItems;
			private List<AttachedObjectType> redoItems;
		}

		/// <summary>
		/// Session provider that wraps each session from the inner provider in an EncodedSession
		/// applying the given export settings.
		/// </summary>
		private class ClipboardAdapter : ISessionProvider
		{
			public ClipboardAdapter(ISessionProvider original, ExportSettings fileAccessManager)
			{
				innerProvider = original;
				encodingPolicy = fileAccessManager;
			}

			/// <summary>
			/// A new wrapper is created on each call around a new inner session, so the policy is
			/// read at use time rather than cached per session.
			/// </summary>
			public IClipboardPayload GetSession()
			{
				return new EncodedSession(innerProvider.GetSession(), encodingPolicy);
			}

			/// <summary>
			/// Clipboard session that, when the policy disallows plain copy, writes text as the
			/// marker followed by base64 of the bytes written through StreamWrappers.A. On read,
			/// when the policy allows it, that form is turned back into text through
			/// StreamWrappers.a. Data, images and disposal are passed straight to the inner
			/// session.
			/// </summary>
			private class EncodedSession : IClipboardPayload, IDisposable
			{
				public EncodedSession(IClipboardPayload originalSession, ExportSettings fileAccessManager)
				{
					innerSession = originalSession;
					policy = fileAccessManager;
				}

				public object GetData()
				{
					return innerSession.GetData();
				}

				/// <summary>
				/// Returns null when there is no inner session or it holds no text. Text without
				/// the marker, or marked text when the policy does not allow decoding as a source,
				/// is returned unchanged, marker included.
				/// </summary>
				public string GetString()
				{
					string clipboardString = innerSession?.GetString();
					if(clipboardString?.StartsWith(encodingMarker) == true && policy.GetAllowCopyPasteSource())
					{
						clipboardString = clipboardString.Substring(encodingMarker.Length);
						// The marker is stripped, then the remainder is base64-decoded; text after
						// the marker that is not valid base64 makes Convert.FromBase64String throw
						// a FormatException.
						using(StreamReader clipboardReader = new StreamReader(Containers.StreamWrappers.a(new MemoryStream(Convert.FromBase64String(clipboardString)))))
						{
							clipboardString = clipboardReader.ReadToEnd();
						}
					}
					
					return clipboardString;
				}

				public void SetData(object value)
				{
					innerSession?.SetData(value);
				}

				public void SetImage(Image value)
				{
					innerSession?.SetImage(value);
				}

				/// <summary>
				/// When plain text is allowed as a target, the value is stored as is; otherwise it
				/// is encoded so GetString can recognize it by the marker.
				/// </summary>
				public void SetString(string value)
				{
					if(policy.GetAllowCopyPasteTarget())
					{
						innerSession?.SetString(value);
					}
					else
					{
						// The writer is disposed before the bytes are read, which flushes any
						// buffered text; MemoryStream.ToArray still returns the contents after the
						// stream is closed.
						MemoryStream memoryStream = new MemoryStream();
						
						using(StreamWriter writer = new StreamWriter(Containers.StreamWrappers.A(memoryStream)))
						{
							writer.Write(value);
						}
						// The stored form is the marker followed by standard base64, the exact
						// shape GetString checks for with StartsWith.
						innerSession?.SetString(encodingMarker + Convert.ToBase64String(memoryStream.ToArray()));
					}
				}

				public void Dispose()
				{
					innerSession?.Dispose();
				}

				/// <summary>
				/// Prefix that tells encoded clipboard text from plain text; GetString and
				/// SetString must use the same value.
				/// </summary>
				private static readonly string encodingMarker = "!!l333t!!";
				private readonly IClipboardPayload innerSession;
				private readonly ExportSettings policy;
			}

			private readonly ISessionProvider innerProvider;
			private readonly ExportSettings encodingPolicy;
		}

		/// <summary>
		/// Property-grid settings for following an object with the camera; the single ratio scales
		/// the default follow distance.
		/// </summary>
		private class CameraFollowSettings
		{
			[DisplayName("Follow Distance Ratio")]
			[Description("Indicates how much closer or farther the camera should be than the default distance when following an object from behind. A value 0.5 would follow twice as close, a value of 2 would follow twice as far.")]
			[DefaultValue(1.0d)]
			public double FollowDistanceRatio
			{
				get
				{
					return followDistanceRatio;
				}
				set
				{
					// Only positive ratios are kept; 0, negative values and NaN leave the previous
					// ratio, which starts at 1.0.
					if(value > 0.0d)
					{
						followDistanceRatio = value;
					}
				}
			}

			private double followDistanceRatio = 1.0d;
		}

		/// <summary>
		/// Writes the active model's documentation report (the items its class owns, as the options
		/// choose) as one HTML page to the user's documentation folder, and opens it; with Output XML,
		/// the report XML too, beside it. Nothing is written when no model is active.
		/// </summary>
		internal void GenerateDocumentationReport(global::Parsing.XmlWriteContext writeContext, DocumentationOptions options)
		{
			// ActiveRun is read once into a local, so the rest of the method uses one run even if
			// the active run changes meanwhile.
			ExperimentRunner run = ActiveRun;
			if (run == null)
			{
				return;
			}
			// The report goes to WorkbenchModels\Documentation under My Documents, and the folder
			// is created if it is missing.
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WorkbenchModels", "Documentation");
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			// Falls back to "New Project" when there is no project context, no document, or no
			// document name.
			string projectName = GetProjectContext()?.Document?.Name ?? "New Project";
			string fileName = projectName + "_" + run.Name + "_Documentation.html";
			// Each character that is invalid in a file name becomes an underscore. For example,
			// project "A/B" and run "Main" give "A_B_Main_Documentation.html".
			foreach (char invalid in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(invalid, '_');
			}
			string path = Path.Combine(folder, fileName);
			// The XML is built once and used both for the HTML output and for the optional .xml
			// file, so the two always match.
			var report = new DocumentationReportWriter(run.GetFacilityModel(), options);
			System.Xml.Linq.XDocument documentation = report.WriteXml(writeContext);
			// StreamWriter creates or overwrites the file, so a report from an earlier run with
			// the same project and run names is replaced.
			using (StreamWriter writer = new StreamWriter(path))
			{
				report.WriteHtml(writer, documentation);
			}
			// The XML file shares the HTML file's name with an .xml extension, for example
			// "A_B_Main_Documentation.xml".
			if (options.OutputXml)
			{
				documentation.Save(Path.ChangeExtension(path, ".xml"));
			}
			// The page is only opened when a host is present; the files are written either way.
			host?.OpenLink(path);
		}

		/// <summary>
		/// Options that pick which parts of the model the documentation report covers and how it is
		/// formatted, edited in a property grid.
		/// </summary>
		public class DocumentationOptions
		{
			/// <summary>
			/// The constructor sets the same values the DefaultValue attributes declare, so a new
			/// instance shows every option at its default.
			/// </summary>
			public DocumentationOptions()
			{
				includeProcesses = true;
				includeAutoCreatedElements = true;
				includeAutoCreatedObjects = true;
				includeTableSchema = true;
				outputXml = false;
				ReportDensity = DocumentationDensityType.Average;
				ReportType = DocumentationReportType.Interactive;
			}

			[Category("Report Format")]
			[DisplayName("Report Type")]
			[DefaultValue(DocumentationReportType.Interactive)]
			public DocumentationReportType ReportType
			{
				get
				{
					return reportType;
				}
				set
				{
					reportType = value;
				}
			}

			[Category("Report Format")]
			[DisplayName("Report Density")]
			[DefaultValue(DocumentationDensityType.Average)]
			public DocumentationDensityType ReportDensity
			{
				get
				{
					return reportDensity;
				}
				set
				{
					reportDensity = value;
				}
			}

			[Category("Report Options")]
			[DisplayName("Output XML")]
			[Description("If true, write the report XML to user's Documentation folder")]
			[DefaultValue(false)]
			public bool OutputXml
			{
				get
				{
					return outputXml;
				}
				set
				{
					outputXml = value;
				}
			}

			[Category("Filter Contents")]
			[DisplayName("Include Table Schema")]
			[Description("Generate documentation for Dorvetec Table schema.")]
			[DefaultValue(true)]
			public bool IncludeTableSchema
			{
				get
				{
					return includeTableSchema;
				}
				set
				{
					includeTableSchema = value;
				}
			}

			[Category("Filter Contents")]
			[DisplayName("Include Processes")]
			[Description("Generate documentation for Process objects and their children.")]
			[DefaultValue(true)]
			public bool IncludeProcesses
			{
				get
				{
					return includeProcesses;
				}
				set
				{
					includeProcesses = value;
				}
			}

			[Category("Filter Contents")]
			[DisplayName("Include AutoCreated Objects")]
			[Description("Generate documentation for Autocreated Objects.")]
			[DefaultValue(true)]
			public bool IncludeAutoCreatedObjects
			{
				get
				{
					return includeAutoCreatedObjects;
				}
				set
				{
					includeAutoCreatedObjects = value;
				}
			}

			[Category("Filter Contents")]
			[DisplayName("Include AutoCreated Elements")]
			[Description("Generate documentation for Autocreated Elements.")]
			[DefaultValue(true)]
			public bool IncludeAutoCreatedElements
			{
				get
				{
					return includeAutoCreatedElements;
				}
				set
				{
					includeAutoCreatedElements = value;
				}
			}

			private DocumentationReportType reportType;
			private bool outputXml;
			private bool includeTableSchema;
			private bool includeProcesses;
			private bool includeAutoCreatedObjects;
			private bool includeAutoCreatedElements;
			private DocumentationDensityType reportDensity = DocumentationDensityType.Average;
		}

		/// <summary>
		/// Editable grid row for a model element. It keeps the starting name and version, so
		/// IsModified and HasVersionChanged report edits, and FieldIsEditable limits editing to the
		/// name and, when allowed, the version.
		/// </summary>
		private class ElementRecord : IFieldEditability
		{
			/// <summary>
			/// The name parameter becomes both the current and the starting name, while the
			/// parameter called originalName becomes DefinitionName, which a blank name falls back
			/// to.
			/// </summary>
			public ElementRecord(string name, string originalName, Guid id, int version, double userVersion, bool isLocked, string description, string associatedTo, bool isVersionFieldEditable)
			{
				this.originalName = name;
				this.name = name;
				definitionName = originalName;
				id2 = id;
				this.version = version;
				this.userVersion = userVersion;
				originalVersion = version;
				this.isLocked = isLocked;
				this.description = description;
				this.associatedTo = associatedTo;
				allowVersionEdit = isVersionFieldEditable;
			}

			[System.Reflection.Obfuscation(Exclude = true)]
			[DisplayName("Name")]
			public string Name
			{
				get
				{
					return name;
				}
				// A null, empty or whitespace-only name resets the row to DefinitionName instead
				// of storing the blank.
				set
				{
					if(String.IsNullOrWhiteSpace(value))
					{
						name = DefinitionName;
						return;
					}

					name = value;
				}
			}

			/// <summary>
			/// Compares the starting and current names with NameComparer.AreEqual, so only a name
			/// change that comparer does not treat as equal counts as a modification.
			/// </summary>
			[Browsable(false)]
			public bool IsModified
			{ 
				get
				{
					return !NameComparer.AreEqual(originalName, name);
				}
			}

			[DisplayName("Definition Name")]
			public string DefinitionName
			{
				get
				{
					return definitionName;
				}
			}

			[Browsable(false)]
			public bool IsLocked
			{ 
				get
				{
					return isLocked;
				}
			}

			[DisplayName("Id")]
			public Guid Id2
			{
				get
				{
					return id2;
				}
			}

			[DisplayName("Associated To")]
			public string AssociatedTo
			{
				get
				{
					return associatedTo;
				}
			}

			[Browsable(false)]
			public int OriginalVersion 
			{
				get
				{
					return originalVersion;
				}
			}

			[DisplayName("User Defined Version")]
			[System.Reflection.Obfuscation(Exclude = true)]
			public double UserVersion
			{
				get
				{
					return userVersion;
				}
			}

			[DisplayName("Internal Version")]
			[System.Reflection.Obfuscation(Exclude = true)]
			public int Version
			{
				get
				{
					return version;
				}
				set
				{
					version = value;
				}
			}

			/// <summary>
			/// True whenever Version differs from the starting value; setting it back to the
			/// starting value makes it false again.
			/// </summary>
			[Browsable(false)]
			public bool HasVersionChanged
			{ 
				get
				{
					return !(originalVersion == version);
				}
			}

			[DisplayName("Description")]
			public string Description
			{
				get
				{
					return description;
				}
			}

			/// <summary>
			/// The Name field is editable unless the row is locked; Version is editable only when
			/// the constructor allowed it; every other field is read-only.
			/// </summary>
			public bool FieldIsEditable(string fieldName)
			{
				if(fieldName == PropertyNameResolver<ElementRecord>.GetName(r => r.Name))
				{
					return !isLocked;
				}

				// The Version check applies only when fieldName is the Version property's name;
				// for any other name the result is false regardless of allowVersionEdit.
				return fieldName == PropertyNameResolver<ElementRecord>.GetName(r => r.Version) && allowVersionEdit;
			}

			private string name;
			private string originalName;
			private readonly string definitionName;
			private bool isLocked;
			private readonly Guid id2;
			private readonly string associatedTo;
			private readonly bool allowVersionEdit;
			private readonly int originalVersion;
			private readonly double userVersion;
			private int version;
			private readonly string description;
		}

		/// <summary>
		/// Grid row for a named reference held by a facility model, with a Referenced check box. It
		/// keeps the starting value so HasReferenceChanged tells whether the box was changed.
		/// </summary>
		private class ReferenceItem
		{
			public ReferenceItem(string name, bool referenced, FacilityModel owner)
			{
				this.name = name;
				this.referenced = referenced;
				originalReferenced = referenced;
				this.owner = owner;
			}

			[System.Reflection.Obfuscation(Exclude = true)]
			[DisplayName("Name")]
			public string Name
			{
				get
				{
					return name;
				}
			}

			[System.Reflection.Obfuscation(Exclude = true)]
			[DisplayName("Referenced")]
			public bool Referenced
			{
				get
				{
					return referenced;
				}

				set
				{
					referenced = value;
				}
			}

			/// <summary>
			/// Compares with the starting value only, so ticking and then unticking the box reports
			/// no change.
			/// </summary>
			[Browsable(false)]
			internal bool HasReferenceChanged
			{
				get
				{
					return originalReferenced != referenced;
				}
			}

	        [Browsable(false)]
	        internal FacilityModel Owner
	        {
	        	get
	        	{
	        		return owner;
	        	}
	        }

	        private readonly string name;
			private readonly bool originalReferenced;
			private bool referenced;
			private readonly FacilityModel owner;
		}

		#endregion
	}
}
