/*
 * Holds a named symbol definition made of several parts: a graph of graphic objects, descriptive
 * text, comma lists of types, domains and actions, and an ordered list of looks. It exposes the
 * symbol to the property grid and to the library. Data derived from the geometry is computed
 * lazily and cached: the bounding box, the static display formation, the animated flag and the
 * thumbnails. When the graph raises a change while updateLock.A() is false, OnOwnerChanged drops
 * those caches, clears the id and raises Changed. WriteXml and ReadSymbolXml persist the symbol as
 * a Symbol element, and WriteReferenceTo and ReadReference persist references to it by GUID.
 * WriteContainer and ReadContainer wrap the element in a standalone container stream.
 */
using ChangeKind = AgentPopulations.ChangeKind;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using AddInContexts;
using AgentPopulations;
using AgentStatistics;
using App.Drawing;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.ResourceLocations;
using Containers;
using Csv;
using Displays;
using Parsing;
using Presentation;
using PropertyGrid;
using Dorvetec;
using ValueProviders;

using Vector3 = AldaLix.Vector3;
using AxisAlignedBox = AldaLix.AxisAlignedBox;
using IGridObject = PropertyGrid.IGridObject;

namespace App.Adapters
{
	/// <summary>
	/// Represents a symbol used to describe an animated element (typically) going through a process.
	/// </summary>
	internal sealed class SymbolDefinition : IGridObject, ILibraryItem, INotifyPropertyChanged, IDisposable, IItemDescriptor
	{
		/// <summary>
		/// Element name written by WriteXml, matched by ReadSymbol and passed to XmlHelper when
		/// ReadSymbolXml parses the element.
		/// </summary>
		public const string SymbolElement = "Symbol";
		private const string LooksElement = "SymbolLooks";
		private const string ReferenceElement = "SymbolRef";
		/// <summary>
		/// Written as a reference Id when the reference points at the external symbol given to
		/// WriteReferenceTo, so that symbol's real GUID is not stored; ReadReference maps this
		/// marker back to its own external symbol.
		/// </summary>
		private const string ExternalSymbolId = "[UseExternalSymbol]";
		/// <summary>
		/// Root element of the document that WriteContainer produces and that ReadContainer expects
		/// on its second pass.
		/// </summary>
		private const string StoreElement = "SymbolStore";

		public static readonly System.Drawing.Color DefaultFlowColor = System.Drawing.Color.Green;

		private readonly ModelContext model;
		/// <summary>
		/// Invoked from the Name setter, so it also fires when ReadSymbolXml assigns a name read
		/// from the file.
		/// </summary>
		private EventHandler nameChanged;

		private string name;

		/// <remarks>
		/// Description of Symbol.
		/// </remarks>
		private string description;

		// optional cached thumbnails.
		private Dictionary<System.Drawing.Size, Image> thumbnails;

		/// <summary>
		/// Its items, enumerated through graph.l(), drive the bounds, the formation, the animated
		/// flag and the reference queries, and its change event is what OnOwnerChanged listens to.
		/// </summary>
		private ObjectSelectionHost graph;

		/// <summary>
		/// Include bounding box for padding (not persisted).
		/// </summary>
		private bool padBoundingBox;

		/// <summary>
		/// Cached box.
		/// </summary>
		private AxisAlignedBox bounds;

		/// <summary>
		/// Reference to symbol owner.
		/// </summary>
		private ChangeKind policy;

		/// <summary>
		/// Cached static formation.
		/// </summary>
		private WeakReference cachedFormation;

		/// <summary>
		/// Cached value.
		/// </summary>
		private bool? hasAnimatedObjects;

		private UpdateLock updateLock = new UpdateLock(null);

		// Unique ID of this symbol.
		private Guid uniqueId = Guid.Empty;

		/// <summary>
		/// Each list keeps trimmed, non-empty entries and reads back comma-joined; setting them
		/// raises neither Changed nor PropertyChanged.
		/// </summary>
		private readonly DelimitedList types = new DelimitedList();
		private readonly DelimitedList domains = new DelimitedList();
		private readonly DelimitedList actions = new DelimitedList();

		/// <summary>
		/// Kept in insertion order; AddLook, InsertLook and RemoveLook raise Changed, while
		/// ReadSymbolXml appends looks without raising it.
		/// </summary>
		private readonly List<SymbolLook> looks = new List<SymbolLook>();

		#region C'tor and other methods
		/// <summary>
		/// Initialize the symbol.
		/// </summary>
		public SymbolDefinition(ModelContext model)
		{
			this.model = model;
			graph = new ObjectSelectionHost(model);
			// The graph is created and given this symbol before SubscribeOwner runs, because the
			// subscription goes through the graph.
			graph.SetSelectedObject(this);

			SubscribeOwner();

			// A fresh id per instance; ReadSymbolXml overwrites it when the file carries a
			// non-empty Id.
			uniqueId = Guid.NewGuid();
		}

		/// <summary>
		/// Get the model associated with this symbol
		/// </summary>
		public ModelContext GetHost()
		{
			return model;
		}

		/// <summary>
		/// Destroy the cached formation.
		/// </summary>
		private void DestroyCachedFormation()
		{
			if( this.cachedFormation != null )
			{
				// The formation is held weakly, so its target may already be collected; it is
				// disposed only if still alive, and the reference is dropped either way so the
				// next GetOrCreateFormation builds a new one.
				IStaticFormation staticFormation = cachedFormation.Target as IStaticFormation;
				if( staticFormation != null ) staticFormation.Dispose();
				cachedFormation = null;
			}
		}

		private void SubscribeOwner()
		{
			((ChangeKind)graph).A(OnOwnerChanged);
		}

		private void UnsubscribeOwner()
		{
			graph.a(OnOwnerChanged);
		}

		private void OnOwnerChanged(object sender, ChangeKind.GraphChangedEventArgs e)
		{
			// Resets happen only while updateLock.A() is false; the Name setter notifies the graph
			// inside an updateLock.b() scope.
			if (!updateLock.A())
			{
				ResetCaches();
				ClearBounds();
				// With the id cleared, the next UniqueID read generates a new GUID through
				// EnsureId, so an edited symbol gets a new identity.
				uniqueId = Guid.Empty;
				RaiseChanged();
			}
		}

		internal void ResetCaches()
		{
			// Drops the formation, the thumbnails and the animated flag but not the bounds, which
			// only ClearBounds resets.
			DestroyCachedFormation();
			if (thumbnails != null)
			{
				thumbnails.Clear();
			}
			hasAnimatedObjects = null;
		}

		internal void ClearBounds()
		{
			bounds = null;
		}

		/// <summary>
		/// Subscribes a handler raised when a user defining symbol name has changed (but not as affected by undo/redo).
		/// </summary>
		public void AddNameChanged(EventHandler handler)
		{
			nameChanged += handler;
		}

		/// <summary>
		/// Unsubscribes a handler from the symbol name change notification.
		/// </summary>
		public void RemoveNameChanged(EventHandler handler)
		{
			nameChanged -= handler;
		}
		#endregion //C'tor and other methods

		#region Mechanism Methods
		/// <summary>
		/// Gets or sets the name of the Symbol.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string Name
		{
			get { return name; }
			set
			{
				// Order kept: store the value, notify the graph inside the update scope, fire
				// nameChanged, raise Changed, then PropertyChanged.
				name = value;
				if (graph != null)
				{
					using (var scope = updateLock.b())
						((ChangeKind)graph).a(null, true);
				}
				if (nameChanged != null)
				{
					nameChanged(this, EventArgs.Empty);
				}
				RaiseChanged();
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Gets or sets a description of the Symbol.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public string Description
		{
			get { return description; }
			set
			{
				// Unlike Name, the graph is notified without an update scope, and neither
				// nameChanged nor Changed is raised.
				description = value;
				if (graph != null)
				{
					((ChangeKind)graph).a(null, true);
				}
				OnPropertyChanged("Description");
			}
		}

		private void EnsureId()
		{
			// Lazily replaces an id cleared by OnOwnerChanged, so UniqueID never returns
			// Guid.Empty.
			if( uniqueId == Guid.Empty )
			{
				uniqueId = Guid.NewGuid();
			}
		}

		/// <summary>
		/// Gets the unique ID of this Symbol.
		/// </summary>
		public Guid UniqueID
		{
			get
			{
				EnsureId();
				return uniqueId;
			}
		}

		/// <summary>
		/// Try to find best thumbnail within the given max size.
		/// Return null of no thumbnails avail.
		/// Create thumbnail if symbol is defined, and no thumnails avail.
		/// </summary>
		public System.Drawing.Image GetOrCreateThumbnail(IHostProvider manager, int maxW, int maxH)
		{
			// Cached results are keyed by the requested size. Example: with a 256-wide image
			// cached, a request for 64x64 scales it down with GetThumbnailImage and stores it
			// under (64,64). If nothing is cached, or the largest image is not wider than maxW,
			// the symbol is rendered through manager instead. With no manager, null is returned
			// and nothing is cached.
			if (thumbnails == null)
				thumbnails = new Dictionary<System.Drawing.Size, Image>();
			bool changed = false;
			var key = new System.Drawing.Size(maxW, maxH);
			Image icon = null;
			// A cache hit returns the stored image directly and raises no Icon notification.
			if (thumbnails.TryGetValue(key, out icon) == false)
			{
				Image symbolImage = GetLargestThumbnail();
				if (symbolImage != null && symbolImage.Width > maxW)
				{

					icon = symbolImage.GetThumbnailImage(maxW, maxH, null, IntPtr.Zero);
					thumbnails[key] = icon;
					changed = true;
				}
				else if (manager != null)
				{
					using (var graphicsHost = manager.CreateHost(HostKind.CVN))
					{
						// A temporary IStaticSymbol wraps this symbol at the origin; its display
						// instance is created in the graphics host, the image is taken, and the
						// display's graphics are destroyed before the host is disposed.
						IStaticSymbol reference = new IStaticSymbol(Vector3.ZERO, this, graph, GetHost());
						IDisplayInstance display = reference.CreateDisplayInstance(graphicsHost, graph, DisplayRole.CWw, Vector3.ZERO);
						icon = graphicsHost.CreateImage(maxW, maxH);
						thumbnails[key] = icon;
						changed = true;
						display.DestroyGraphics(null);
					}
				}
			}

			// Icon is announced only when a new image was added to the cache.
			if (changed)
				OnPropertyChanged("Icon");

			return icon;
		}

		private Image GetLargestThumbnail()
		{
			Image result = null;

			if (thumbnails != null)
			{
				// Starting at -1 lets any entry win, even one of zero width; only widths are
				// compared, and among equal widths the first entry enumerated is kept.
				int maxWidth = -1;

				// find biggest thumbnail
				foreach (var kvp in thumbnails)
				{
					if (kvp.Key.Width > maxWidth)
					{
						result = kvp.Value;
						maxWidth = kvp.Key.Width;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the set of state objects defining this Symbol.
		/// </summary>
		public ObjectSelectionHost GetGraph()
		{
			return graph;
		}

		public bool GetPadBoundingBox()
		{
			return padBoundingBox;
		}

		public void SetPadBoundingBox(bool padBoundingBox)
		{
			this.padBoundingBox = padBoundingBox;
		}

		private AxisAlignedBox GetBoundingBox()
		{
			// Built once and cached until ClearBounds; ILinkBox items contribute LinkBounds
			// instead of BoundingBox unless padding is on, in which case every item uses
			// BoundingBox.
			if( bounds == null )
			{
				bounds = new AxisAlignedBox();
				foreach( var graphic in graph.l() )
				{
					if( !GetPadBoundingBox() )
					{
						var surfaceObject = graphic as ILinkBox;
						if( surfaceObject != null )
						{
							bounds.Merge( surfaceObject.LinkBounds );
							continue;
						}
					}
					bounds.Merge( graphic.BoundingBox );
				}
			}
			return bounds;
		}

		public Vector3 GetCenter()
		{
			var result = Vector3.ZERO;
			AxisAlignedBox box = GetBoundingBox();
			// A non-finite box yields the origin; otherwise the box center is used with y forced
			// to 0, so only x and z follow the geometry.
			if (box.IsFinite)
			{
				result = box.Center;
				result.y = 0;
			}
			return result;
		}

		public double GetWidth()
		{
			var box = GetBoundingBox();
			return box.Maximum.x - box.Minimum.x;
		}

		public double GetHeight()
		{
			// The top of the box, Maximum.y, rather than Maximum minus Minimum as width and depth
			// use.
			return GetBoundingBox().Maximum.y;
		}

		public double GetDepth()
		{
			var box = GetBoundingBox();
			return box.Maximum.z - box.Minimum.z;
		}

		internal ChangeKind GetPolicy()
		{
			return policy;
		}

		internal void SetPolicy(ChangeKind symbolOwner)
		{
			// Read back by GetOrCreateFormation to choose a DisplayRole per graphic; with no
			// policy the default role is used.
			policy = symbolOwner;
		}

		/// <summary>
		/// Gets the collection of 'static' DisplayInstance objects representing the Symbol geometry.
		/// </summary>
		public IEnumerable<IDisplayInstance> GetDisplayInstances()
		{
			// Returns the list GetOrCreateFormation stored in UserData, or an empty sequence when
			// no formation was built or the weak target was collected.
			IStaticFormation graphics = null;
			if (cachedFormation != null)
				graphics = cachedFormation.Target as IStaticFormation;

			if( graphics != null )
				return graphics.UserData as List<IDisplayInstance>;

			return System.Linq.Enumerable.Empty<IDisplayInstance>();
		}

		/// <summary>
		/// Gets the cached static formation of the symbol geometry, creating it in the given scene if needed.
		/// </summary>
		public IStaticFormation GetOrCreateFormation( IModelScene host )
		{
			IStaticFormation g = null;

			// A null host returns null without touching the cache.
			if (host != null)
			{
				if (cachedFormation != null)
				{
					g = cachedFormation.Target as IStaticFormation;
				}

				// Rebuilt when there is no weak reference or its target was collected; the center
				// is computed first, which also fills the cached bounds.
				if (cachedFormation == null || g == null)
				{
					g = host.CreateStaticFormation();
					g.SetParameters( GetCenter() );
					cachedFormation = new WeakReference(g);
					
					
					var displaylist = new List<IDisplayInstance>();
					g.UserData = displaylist;

					// create a single display objects from each graphic object
					foreach( var graphic in graph.l() )
					{
						var symbolObject = graphic as IDisplayFactory;
						// Included are static items plus IDisplayFactory items that ask for
						// IncludeStaticInSymbol, which may be animated.
						if (IsStaticObject(graphic) || (symbolObject != null && symbolObject.IncludeStaticInSymbol) )
						{
							var noPosition = Vector3.ZERO;
							var symbolOwner = GetPolicy();

							var flags = (symbolOwner == null) ? default(DisplayRole) : symbolOwner.CreateReasonFor( graphic );
							var display = symbolObject != null ?
								symbolObject.CreateStaticDisplayInstance( host, graph, flags, noPosition ) :
								null;
							// A factory's static display instance is preferred; the item's
							// ordinary display instance is the fallback.
							if( display == null )
								display = graphic.CreateDisplayInstance( host, graph, flags, noPosition );
							// Each top-level display is tagged with its source graphic before
							// being added to the formation, while the parent display goes into the
							// UserData list.
							foreach( var subdisplay in display.TopLevelDisplays )
							{
								subdisplay.Object = graphic;
								g.Add( subdisplay );
							}
							displaylist.Add( display );
						}
					}
				}

			}

			return g;
		}

		/// <summary>
		/// Returns true if contains move-related symbol(s).
		/// </summary>
		public bool HasAnimatedObjects()
		{
			// Computed once and kept until ResetCaches clears it; the scan stops at the first
			// animated item.
			if (!hasAnimatedObjects.HasValue)
			{
				hasAnimatedObjects = false;
				foreach (var graphic in graph.l())
				{
					if (IsAnimatedObject(graphic))
					{
						hasAnimatedObjects = true;
						break;
					}
				}
			}

			return hasAnimatedObjects.Value;
		}

		/// <summary>
		/// Gets the non-static display objects defining this Symbol.
		/// </summary>
		public IEnumerable<IDisplayContainer> GetDisplayObjects()
		{
			// Yields animated items and nested IStaticSymbol items, the complement of what
			// IsStaticObject selects.
			foreach( var graphic in graph.l() )
				if( !IsStaticObject( graphic ) )
					yield return graphic;
		}

		public static bool IsAnimatedObject(IDisplayContainer graphic)
		{
			var maooObject = graphic as IAnimatable;
			return maooObject != null && maooObject.IsAnimated;
		}

		public static bool IsStaticObject(IDisplayContainer graphic)
		{
			// Static means neither animated nor a nested static symbol.
			return !IsAnimatedObject(graphic) && !(graphic is IStaticSymbol);
		}

		public bool ReferencesSymbol( SymbolDefinition symbol )
		{
			// A symbol counts as referencing itself, so the recursion below also reports any
			// symbol reachable through nested references.
			if( symbol == this ) return true;

			foreach( var graphic in this.GetGraph().l() )
			{
				var refGraphic = graphic as IReferenceVisitor;
				if( refGraphic != null )
				{
					bool found = false;
					// The visitor runs over all referenced symbols even after a match, and the
					// result is checked only afterwards.
					refGraphic.ForEachReferencedSymbol( delegate( SymbolDefinition referencedSymbol )
					{
						if( referencedSymbol.ReferencesSymbol( symbol ) )
							found = true;
					} );
					if( found )
						return true;
				}
			}
			
			return false;
		}

		public bool ReferencesPathDecorator( PathDecorator pathDecorator )
		{
			// Unlike ReferencesSymbol there is no self check; matching is delegated to each
			// decorator's ReferencesDecorator.
			foreach( var graphic in this.GetGraph().l() )
			{
				var refGraphic = graphic as IReferenceVisitor;
				if( refGraphic != null )
				{
					bool found = false;
					refGraphic.ForEachReferencedPathDecorator( delegate( PathDecorator referencedDecorator )
					{
						if( referencedDecorator.ReferencesDecorator( pathDecorator ) )
							found = true;
					} );
					if( found )
						return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Gets a scale vector adjusted by the bounds of the receiving symbol to
		/// create an object of the give width and depth.
		/// </summary>
		public Vector3 ComputeNormalizedScale( double width, double length, double height )
		{
			// Example: a symbol 2 wide, 4 deep and 0.5 high asked for width 1, length 2, height 1
			// gives (0.5, 2, 0.5) as (x, y, z). A zero symbol dimension uses the requested value
			// itself as the scale, or 1 if that is also 0. A requested height of 0 always yields
			// 1.
			var scaledWidth = width / GetWidth();
			var scaledLength = length / GetDepth();
			var scaledHeight = 1.0;
			if( GetWidth() == 0 )
			{
				if( width == 0 )
					scaledWidth = 1;
				else
					scaledWidth = width;
			}
			if( GetDepth() == 0 )
			{
				if( length == 0 )
					scaledLength = 1;
				else
					scaledLength = length;
			}
			if( GetHeight() == 0 )
			{
				if( height == 0 )
					scaledHeight = 1;
				else
					scaledHeight = height;
			}
			else if( height == 0 )
				scaledHeight = 1;
			else
				scaledHeight = height / GetHeight();
			return new Vector3( scaledWidth, scaledHeight, scaledLength );
		}

		/// <summary>
		/// Initializes the default flow graphic of a shape.
		/// </summary>
		public static void DrawFlowGraphics( GraphicsContainer flowGraphic )
		{
			// An arrow-like triangle in the xz plane pointing toward +x, 0.5 long and 0.5 wide,
			// raised to height 0.25 with no outline.
			var relRoute = flowGraphic.CreatePolygon( new List<Vector3> { new Vector3(-0.25, 0, 0.25), new Vector3(-0.25, 0,-0.25), new Vector3( 0.25, 0, 0) } );
			relRoute.Height = 0.25;
			relRoute.LineWidth = 0;
			relRoute.SetFillColor( (uint)DefaultFlowColor.ToArgb() );

			flowGraphic.DefaultFlowMaterial = new ColorMaterial(DefaultFlowColor);
		}

		public static MaterialBase CreateFlowMaterial()
		{
			return new ColorMaterial( DefaultFlowColor );
		}

		/// <summary>
		/// Adds default graphics to newly created symbols.
		/// </summary>
		public static void DrawBoundsGraphics( GraphicsContainer surface )
		{
			// A gray 1 by 1 base centered on the origin, raised to height 1 with no outline,
			// giving a unit box.
			var baseBox = surface.CreateRectangle( new Vector3( -0.5, 0.0, -0.5 ), new Vector3( 0.5, 0.0, 0.5 ) );
			baseBox.SetHeight( 1.0 );
			baseBox.LineWidth = 0.0;
			uint color = (uint)System.Drawing.Color.Gray.ToArgb();
			baseBox.SetFillColor( color );
		}
		#endregion //Mechanism Methods

		/// <summary>
		/// Gets the collection of Types affected by this symbol's actions.
		/// </summary>
		public string GetTypes()
		{
			return types.GetText();
		}

		/// <summary>
		/// Sets the collection of Types affected by this symbol's actions.
		/// </summary>
		public void SetTypes(string types)
		{
			this.types.SetText(types);
		}

		/// <summary>
		/// Gets the collection of Domains that will run this symbol's actions.
		/// </summary>
		public string GetDomains()
		{
			return domains.GetText();
		}

		/// <summary>
		/// Sets the collection of Domains that will run this symbol's actions.
		/// </summary>
		public void SetDomains(string domains)
		{
			this.domains.SetText(domains);
		}

		/// <summary>
		/// Gets the collection of asset actions.
		/// </summary>
		public string GetActions()
		{
			return actions.GetText();
		}

		/// <summary>
		/// Sets the collection of asset actions.
		/// </summary>
		public void SetActions(string actions)
		{
			this.actions.SetText(actions);
		}

		/// <summary>
		/// Comma separated list; removes leading and trailing spaces and empty entries.
		/// </summary>
		private sealed class DelimitedList
		{
			private readonly List<string> items = new List<string>();

			public string GetText()
			{
				return string.Join(",", items);
			}

			public void SetText( string text )
			{
				// Example: " a, ,b ,," yields items "a" and "b", and GetText returns "a,b"; null
				// text leaves the list empty.
				items.Clear();
				if( text != null )
					foreach( string s in text.Split( ',', StringSplitOptions.None ) )
					{
						var tmp = s.Trim();
						if( !string.IsNullOrWhiteSpace( tmp ) )
							items.Add( tmp );
					}
			}
		}

		public string GetGridObjectClassName() { return BitmapFactory.CT(); }
		public string GetGridObjectDescription() { return BitmapFactory.Cs(); }
		public string GetGridObjectInstanceName() { return Name; }

		/// <remarks>
		/// This gets invoked for every grid item, so be sure to keep your routine efficient!
		/// </remarks>
		public GridItemList GetGridPropertyItemList(GridItemList additions, PropertyGridContext gridSettings)
		{
			var defaultCategory = additions.AddCategory(ResourceStrings.DE());

			// Name and Description pass the current value twice, while the three list rows pass an
			// empty string as the second value; every row edits through the private accessors at
			// the end of the class.
			additions.Add(new PropertyGridItem(BitmapFactory.BK(), defaultCategory, Name, Name, PropertyGridFeel.none, BitmapFactory.BL(), new GridPropertyBase<string>(GetNameValue, SetNameValue)));
			additions.Add(new PropertyGridItem(BitmapFactory.ap(), defaultCategory, Description, Description, PropertyGridFeel.multilineedit, BitmapFactory.aQ(), new GridPropertyBase<string>(GetDescriptionValue, SetDescriptionValue)));

			additions.Add(new PropertyGridItem(BitmapFactory.bh(), defaultCategory, types.GetText(), String.Empty, PropertyGridFeel.none, BitmapFactory.bI(), new GridPropertyBase<string>(GetTypesValue, SetTypesValue)));
			additions.Add(new PropertyGridItem(BitmapFactory.aq(), defaultCategory, domains.GetText(), String.Empty, PropertyGridFeel.none, BitmapFactory.aR(), new GridPropertyBase<string>(GetDomainsValue, SetDomainsValue)));
			additions.Add(new PropertyGridItem(BitmapFactory.aB(), defaultCategory, actions.GetText(), String.Empty, PropertyGridFeel.none, BitmapFactory.ab(), new GridPropertyBase<string>(GetActionsValue, SetActionsValue)));

			return additions;
		}

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion	

		#region Changed Members

		internal void RaiseChanged()
		{
			// Raised by the Name setter, OnOwnerChanged and the look edits, with this symbol as
			// the argument.
			if( this.Changed != null )
				this.Changed( this );
		}

		public event Action<ILibraryItem> Changed;
		#endregion

		public IGridObject PropertyGridObject
		{
			get { return this; }
		}

		public void Dispose()
		{
			// Releases the cached formation if its weak target is still alive.
			DestroyCachedFormation();
		}

		public object Item
		{
			get { return this; }
		}

		public string Group { get { return null; } }

		public int GroupImportance { get { return 0; } }

		public string DisplayName { get { return Name; } }

		public string ObjectType
		{
			get
			{
				if( graph != null ) return graph.n();
				return null;
			}
		}

		public string Category { get { return null; } }

		public int IconIndex { get { return -1; } }

		public int StateIconIndex { get { return -1; } }

		public string Summary { get { return null; } }

		[Obfuscation(Exclude = true)]
		public Image Icon
		{
			get
			{
				// if thumbnail asked for before 3d display will return something close, otherwise null
				if (thumbnails != null && thumbnails.Count > 0)
					return thumbnails.First().Value;
				return null;
			}
		}

		public void Rename(string newName)
		{
			Name = newName;
		}

		public bool CanRenameTo(string newName, ref string reasonCannotRename)
		{
			// Every new name is accepted, including duplicates and empty strings.
			return true;
		}

		public IEnumerable<SymbolLook> GetLooks()
		{
			return looks;
		}

		public bool HasLooks()
		{
			return looks.Count > 0;
		}

		public SymbolLook AddLook()
		{
			// Numbering starts at the current count and skips taken names. Example: with looks
			// "Look0" and "Look2", it tries "Look2", finds it taken and picks "Look3".
			int i = looks.Count;
			string newName = string.Empty;
			do
			{
				newName = string.Format("Look{0}", i);
				++i;
			} while (looks.Any(existing => existing.GetName() == newName));

			var look = new SymbolLook(this, newName);
			looks.Add(look);
			RaiseChanged();
			return look;
		}

		public void InsertLook(int index, SymbolLook look)
		{
			// Follows List.Insert, so an index outside 0 to Count throws
			// ArgumentOutOfRangeException.
			looks.Insert(index, look);
			RaiseChanged();
		}

		public int IndexOfLook(SymbolLook look)
		{
			return looks.IndexOf(look);
		}

		public void RemoveLook(SymbolLook look)
		{
			// Changed is raised even when the look was not in the list.
			looks.Remove(look);
			RaiseChanged();
		}

		/// <summary>
		/// Find by Name
		/// </summary>
		public SymbolLook FindLook(string name)
		{
			// The first look whose name matches exactly, or null.
			return looks.FirstOrDefault(look => look.GetName() == name);
		}

		/// <summary>
		/// Writes the symbol definition.
		/// </summary>
		public void WriteXml(XmlWriter writer, ModelWriter context)
		{
			// Name and Description are written only when non-empty, whereas Id is always written,
			// which forces an id to exist. The three lists and the padding flag follow, then at
			// most one thumbnail, then the graph, then the looks.
			writer.WriteStartElement(SymbolElement);

			if (!String.IsNullOrEmpty(Name))
			{
				XmlHelper.a(writer, @"Name", Name);
			}

			if (!String.IsNullOrEmpty(Description))
			{
				XmlHelper.a(writer, @"Description", Description);
			}

			//Not sure that we want this, but it's stored in the StreamStore
			XmlHelper.a(writer, @"Id", UniqueID.ToString());

			XmlHelper.B(writer, "Types", types.GetText());
			XmlHelper.B(writer, "Domains", domains.GetText());
			XmlHelper.B(writer, "Actions", actions.GetText());
			XmlHelper.A(writer, "PadBoundingBox", GetPadBoundingBox());

			// Only the largest cached thumbnail is saved, under a stream store path built from the
			// symbol name with a .png extension.
			if (thumbnails != null && thumbnails.Count > 0)
			{
				writer.WriteStartElement("Thumbnail");

				Image image = GetLargestThumbnail();

				XmlHelper.A(writer, context, thumbnailFilename: null, image: image, streamStorePath: string.Format(@"Thumbnails\{0}", Name), extension: ".png");

				writer.WriteEndElement();
			}

			GetGraph().WriteXml(writer, context);

			if( looks.Count > 0 )
			{
				writer.WriteStartElement(LooksElement);
				
				foreach (var look in looks)
					look.WriteXml(writer, context);
				
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		public void OnRemoved()
		{
			// Paired with OnAdded, which subscribes again through SubscribeOwner.
			UnsubscribeOwner();
		}

		public void OnAdded()
		{
			SubscribeOwner();
		}

		private bool HasGraphics()
		{
			return graph.l().Count > 0;
		}

		private bool ReadSymbolXml(XmlReader reader, ModelReader context, bool queryOnly = false)
		{
			bool symbolSerialized = false;
			// A symbol that already has graphics skips the whole element and still reports
			// success.
			if (HasGraphics())
			{
				reader.Skip();
				symbolSerialized = true;
			}
			else
			{
				// When context.L() is below 165, padding is switched on before the element is
				// read; a stored PadBoundingBox value read afterwards overrides it.
				if( context.L() < 165 )
					SetPadBoundingBox(true);

				Image thumbnail = null;
				string idVal = null;

				// The first callback reads attributes; the second is offered each child element
				// and returns true when it consumed it.
				symbolSerialized = XmlHelper.A(reader, SymbolElement, (subreader) =>
				{
					string valueStr = reader.GetAttribute("Name");
					if (!String.IsNullOrEmpty(valueStr))
					{
						Name = valueStr;
					}

					valueStr = reader.GetAttribute("Description");
					if (!String.IsNullOrEmpty(valueStr))
					{
						Description = valueStr;
					}

					idVal = reader.GetAttribute("Id");

					XmlHelper.A(reader, "Types", types.SetText);
					XmlHelper.A(reader, "Domains", domains.SetText);
					XmlHelper.A(reader, "Actions", actions.SetText);

					XmlHelper.A(reader, "PadBoundingBox", SetPadBoundingBox);
				},
				(subreader) =>
				{
					// Each child is tried in turn: as a thumbnail, then by the graph (skipped when
					// queryOnly), then as a looks element.
					if (XmlHelper.A(subreader, "Thumbnail", null, (thumbnailReader) =>
						{
							byte[] data;
							return XmlHelper.A(thumbnailReader, (LoadContext)context, out data, image => thumbnail = image);
						}))
					{
						return true;
					}
					else
					{
						// Let the symbol shapes read first, so we know if they are using the thumbnail
						if (!queryOnly && graph.ReadXml(reader, context))
							return true;

						if (XmlHelper.A(subreader, LooksElement, null, (lookReader) =>
							{
								var look = SymbolLook.TryReadSymbolLook(lookReader, context, this);
								if (look != null)
								{
									looks.Add(look);
									return true;
								}
								return false;
							}))
							return true;
					}

					return false;
				}
				);

				//set Id
				if (!String.IsNullOrEmpty(idVal))
				{
					// The Guid constructor throws on text that is not a GUID.
					uniqueId = new Guid(idVal);
				}

				// Caches are reset before the read thumbnail is installed, so the new dictionary
				// holds only that image, keyed by its own size.
				ResetCaches();
				if (thumbnail != null)
				{
					// The thumbnail is kept only when context.L() is at least 4; otherwise it is
					// disposed.
					if (context.L() >= 4)
					{
						thumbnails = new Dictionary<System.Drawing.Size, Image>();
						thumbnails[thumbnail.Size] = thumbnail;
					}
					else
					{
						thumbnail.Dispose();
						thumbnail = null;
					}
				}
			}

			return symbolSerialized;
		}

		/// <summary>
		/// Returns a new symbol object parsed from the current position or null if is not a symbol definition.
		/// </summary>
		public static SymbolDefinition ReadSymbol(XmlReader reader, ModelReader context)
		{
			//Is it a Symbol right?
			if( reader.Name == SymbolElement )
			{
				// The new symbol is built on the model from the load context, and it is returned
				// whatever ReadSymbolXml reports.
				SymbolDefinition symbol = new SymbolDefinition( ((LoadContext)context).GetContext() );
				symbol.ReadSymbolXml( reader, context, false );
				return symbol;
			}

			return null;
		}

		/// <summary>
		/// Saves a symbol reference.
		/// </summary>
		internal void WriteReference(XmlWriter writer, ModelWriter context)
		{
			// With no external symbol, the real GUID is always written.
			WriteReferenceTo( writer, context, (SymbolDefinition)null );
		}

		/// <summary>
		/// Saves a symbol reference, marking it as external when it is the given symbol.
		/// </summary>
		internal void WriteReferenceTo(XmlWriter writer, ModelWriter context, SymbolDefinition externalSymbol)
		{
			writer.WriteStartElement( ReferenceElement );

			//Write Symbol Guid/uid
			if (externalSymbol != null && externalSymbol.UniqueID == UniqueID)
			{
				XmlHelper.a(writer, @"Id", ExternalSymbolId);
			}
			else
			{
				XmlHelper.a(writer, @"Id", UniqueID.ToString());

				// Each written reference registers its symbol in context.Symbols once per id;
				// references written with the external marker register nothing.
				if( context.Symbols.Find( HasSameId ) == null )
					context.Symbols.Add( this );
			}

			//close element
			writer.WriteEndElement();
		}

		private bool HasSameId(SymbolDefinition other)
		{
			return other.UniqueID == UniqueID;
		}

		/// <summary>
		/// Reads in a symbol reference.  Returns true if successful.
		/// </summary>
		public static bool ReadReference(XmlReader reader, ModelReader context, SymbolDefinition externalSymbol, Action<SymbolDefinition> onResolved)
		{
			// onResolved runs only when a symbol was found. The return value reports whether the
			// element was read, not whether it resolved. An Id that is null or malformed makes the
			// Guid constructor throw.
			SymbolDefinition resultSymbol = null;
			Action<string> tryResolve =
				(id) =>
				{
					if( externalSymbol != null && NameComparer.A( id, ExternalSymbolId ) )
					{
						resultSymbol = externalSymbol;
					}
					else
					{
						var symbolId = new Guid( id );
						resultSymbol = context.FindSymbol( symbolId );
					}
				};
			bool successful = XmlHelper.A(reader, ReferenceElement, (subreader) => { tryResolve(subreader.GetAttribute("Id")); }, null);
			if (resultSymbol != null)
			{
				onResolved(resultSymbol);
			}
			return successful;
		}

		/// <summary>
		/// Save the content of the symbol to a stream.
		/// </summary>
		/// <param name="stream">Target stream</param>
		/// <param name="storeLoader">Stream container to save to</param>
		public void WriteContainer(Stream stream, IContainerFactory storeLoader)
		{
			// The nested usings close the XML writer, stream writer, main stream and container in
			// reverse order. The model writer gets the stream store before any XML is written, and
			// its two calls bracket WriteXml inside the Store element.
			using (var fileWriter = storeLoader.OpenContainerForWrite( stream, ContainerSigningMode.Unsigned))
			{
				using (Stream mainStream = fileWriter.OpenMainStream())
				{
					using (StreamWriter streamWriter = new StreamWriter(mainStream))
					{
						using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, XmlSettings.DocumentWriterSettings))
						{
							var subtreeWriter = new ModelWriter();
							subtreeWriter.A( fileWriter.StreamStore );

							xmlWriter.WriteStartDocument();
							xmlWriter.WriteStartElement(StoreElement, "http://www.dorvetec.com/projects/v1");

							subtreeWriter.a( xmlWriter );

							WriteXml( xmlWriter, subtreeWriter );

							subtreeWriter.A( xmlWriter );

							xmlWriter.WriteEndElement();
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads in the symbol document from the given stream.
		/// </summary>
		public bool ReadContainer(Stream stream, IContainerFactory storeLoader, ModelContext model, bool queryOnly = false)
		{
			// The document is read twice: first ReadItems over the whole content, then the Store
			// element itself.
			using( var containerResult = queryOnly ? storeLoader.OpenContainerForQuery( stream ) : storeLoader.OpenContainerForRead( stream ) )
			{
				using( var mainStream = containerResult.OpenMainStream() )
				{
					Stream temp;
					if( queryOnly )
					{
						// In query mode the content is copied to memory so it can be rewound.
						// Otherwise the main stream is rewound directly, which needs it to be
						// seekable.
						temp = new MemoryStream( 1024 );
						mainStream.CopyTo( temp );
						temp.Position = 0;
					}
					else
						temp = mainStream;

					var subtreeReader = new ModelReader( model );
					((LoadContext)subtreeReader).SetStreamStore( containerResult.StreamStore );

					// The reader leaves temp open so that the second pass can reuse it.
					using( StreamReader reader = new StreamReader( temp, Encoding.UTF8, true, 1024, true ) )
					{
						using( XmlReader xmlreader = XmlReader.Create( reader, XmlSettings.ReaderSettings ) )
						{
							xmlreader.MoveToContent();
							subtreeReader.ReadItems( xmlreader );
						}
					}
					temp.Position = 0;

					using( StreamReader reader = new StreamReader( temp, Encoding.UTF8, true, 1024, true ) )
					{
						using( XmlReader xmlreader = XmlReader.Create( reader, XmlSettings.ReaderSettings ) )
						{
							xmlreader.MoveToContent();
							// Store attributes go to ReadDocumentAttributes, and each child is
							// offered to subtreeReader.c first and to ReadSymbolXml second.
							bool success = XmlHelper.A( xmlreader, StoreElement,
								(storeReader) => { subtreeReader.ReadDocumentAttributes( storeReader ); },
								(storeReader) => subtreeReader.c( storeReader ) || ReadSymbolXml( storeReader, subtreeReader, queryOnly ) );
							// Closed explicitly because both readers were created with leaveOpen
							// set.
							temp.Close();
							return success;
						}
					}
				}
			}
		}

		/// <summary>
		/// The grid edits go through the properties, so a Name edit triggers the same events as
		/// direct assignment, while list edits raise none.
		/// </summary>
		private string GetNameValue() { return Name; }
		private void SetNameValue(string value) { Name = value; }
		private string GetDescriptionValue() { return Description; }
		private void SetDescriptionValue(string value) { Description = value; }
		private string GetTypesValue() { return types.GetText(); }
		private void SetTypesValue(string value) { types.SetText(value); }
		private string GetDomainsValue() { return domains.GetText(); }
		private void SetDomainsValue(string value) { domains.SetText(value); }
		private string GetActionsValue() { return actions.GetText(); }
		private void SetActionsValue(string value) { actions.SetText(value); }
	}
}
