using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AldaLix;
using AgentPopulations;
using AgentStatistics;
using AgentModel;
using App.Adapters;
using App.Drawing;
using App.Gauges;
using App.Model2;
using App.Tokens;
using Parsing;

namespace Displays
{
	#region Model Backdrop

	/////////////////////////////////////////////////////////////
	//  Class: GraphicsContainer
	//  Handles the display graphics for the modeling setting of the model - this 
	//    is the collections of shapes that get drawn at the background of the 
	//    model window.
	/////////////////////////////////////////////////////////////
	internal class GraphicsContainer : ChangeKind
	{
		////////////////////////////////////////////////////////////
		//  Method: constructor
		//  Create one of these things
		////////////////////////////////////////////////////////////
		public GraphicsContainer( ISelectionHandler iParentModuleDefinition, ModelContext iParent ) : base( iParentModuleDefinition, iParent )
		{}

		// Add specific graphics elements to the backdrop
		/// <summary>Add a rectangle to the Graphics</summary>
		/// <param name="iCenter">the center of the rectangle</param>
		/// <param name="iSize">the size of the rectangle</param>
		public RectangleObject CreateRectangle( Vector3 iCenter, Vector3 iSize )
		{
			return A( new RectangleObject( iCenter, iSize, this ) );
		}

		public RectangleObject AddRectangle( Vector3 iCenter, Vector3 iSize )
		{
			return CreateRectangle( iCenter, iSize );
		}

		/// <summary>Add a flat filled rectangle between two opposite corners (the rectangle's two defining points)</summary>
		public RectangleObject AddPlane( Vector3 iCorner0, Vector3 iCorner1 )
		{
			return A( new RectangleObject( iCorner0, iCorner1, this ) );
		}

		/// <summary>Add a polygon to the Graphics</summary>
		/// <param name="iPoints">the vertices of the polygon</param>
		public PolygonDefinition CreatePolygon( List<Vector3> iPoints )
		{
			return A( new PolygonDefinition( iPoints, this ) );
		}
		/// <summary>Add a closed curve to the Graphics</summary>
		public ClosedCurve CreateClosedCurve( List<Vector3> iPoints )
		{
			return A( new ClosedCurve( iPoints, this ) );
		}
		/// <summary>Add a line to the Graphics</summary>
		public Line2 CreateLine( List<Vector3> iPoints )
		{
			return A( new Line2( iPoints, this ) );
		}
		public Line2 AddLine( List<Vector3> iPoints )
		{
			return CreateLine( iPoints );
		}
		/// <summary>Add a curve to the Graphics</summary>
		public Curve CreateCurve( List<Vector3> iPoints )
		{
			return A( new Curve( iPoints, this ) );
		}

		/// <summary>Add a ellipse to the Graphics</summary>
		/// <param name="iCenter">the center of the ellipse</param>
		/// <param name="iSize">the size of the ellipse</param>
		public Ellipse2 CreateEllipse( Vector3 iCenter, Vector3 iSize )
		{
			return A( new Ellipse2( iCenter, iSize, this ) );
		}

		/// <summary>Add a symbol instance to the Graphics</summary>
		/// <param name="iCenter">the location of the symbol</param>
		/// <param name="iSymbol">the symbol to show</param>
		public IStaticSymbol CreateSymbolInstance( Vector3 iCenter, SymbolDefinition iSymbol )
		{
			return A( new IStaticSymbol( iCenter, iSymbol, this, base.C() ) );
		}

		/// <summary>Add a label to the Graphics</summary>
		/// <param name="iCenter">the location of the label</param>
		public FloatingLabel CreateFloatingLabel( Vector3 iCenter )
		{
			return A( new FloatingLabel( iCenter, this ) );
		}

		/// <summary>Add a label to the Graphics</summary>
		/// <param name="iCenter">the location of the label</param>
		/// <param name="iSize">the size of the label</param>
		public FloorLabel CreateFloorLabel( Vector3 iCenter, Vector3 iSize )
		{
			return A( new FloorLabel( iCenter, iSize, this ) );
		}
		/// <summary>Add a label to the Graphics</summary>
		/// <param name="iCenter">the location of the label</param>
		/// <param name="iSize">the size of the label</param>
		/// <param name="iFirstUse">is this the first reference to the font, if so no warning is given</param>
		public FloorLabel CreateFloorLabel( Vector3 iCenter, Vector3 iSize, bool iFirstUse )
		{
			return A( new FloorLabel( iCenter, iSize, this ), iFirstUse );
		}

		/// <summary>Add a Geometry to the Graphics</summary>
		/// <param name="iCenter">the location of the geometry</param>
		/// <param name="iScale">the scale of the geometry</param>
		/// <param name="iAttributes">the style of the geometry</param>
		public RectangleGraphic CreateGeometry( Vector3 iCenter, double iScale, PenStyle iAttributes )
		{
			return A( new RectangleGraphic( iCenter, iScale, iAttributes, this ) );
		}
		/// <summary>Add a Geometry to the Graphics</summary>
		/// <param name="iCenter">the location of the geometry</param>
		/// <param name="iScale">the scale of the geometry</param>
		/// <param name="iAttributes">the style of the geometry</param>
		/// <param name="iFirstUse">is this the first reference to the geometry, if so no warning is given</param>
		public RectangleGraphic CreateGeometry( Vector3 iCenter, double iScale, PenStyle iAttributes, bool iFirstUse )
		{
			return A( new RectangleGraphic( iCenter, iScale, iAttributes, this ), iFirstUse );
		}

		/// <summary>The elements, in drawing order</summary>
		public IList<IDisplayContainer> GetObjects()
		{
			return l();
		}

		private SnapService snapService;

		/// <summary>Snaps points collected in this container onto its path shapes</summary>
		public SnapService GetSnapService()
		{
			return snapService ?? ( snapService = new SnapService( this ) );
		}

		/// <summary>The scene the container is shown in, where tools draw their previews and handles</summary>
		public global::App.ModelHelper.IModelScene Overlay {
			get {
				return Host;
			}
		}

		public global::App.ModelHelper.IModelScene ArtRender {
			get {
				return Host;
			}
		}

		public global::App.ModelHelper.IModelScene Display {
			get {
				return Host;
			}
		}

		// User interface properties
		public virtual MaterialBase DefaultFlowMaterial {
			get {
				return defaultFlowMaterial;
			}
			set {
				defaultFlowMaterial = value;
			}
		}
		private MaterialBase defaultFlowMaterial;
		protected const string GraphicsElementName = "Graphics";

		#region Order

		private const string DefaultFlowMaterialElementName = "DefaultFlowMaterial";
		private readonly List<Tuple<IDisplayContainer, int>> pendingInserts = new List<Tuple<IDisplayContainer, int>>();

		//////////////////////////////////////////////////////////
		//  Method: QueueInsert
		//  Queues a change of the relative order of an object.
		//////////////////////////////////////////////////////////
		internal void QueueInsert( IDisplayContainer iObject, int iNewIndex )
		{
			pendingInserts.Add( Tuple.Create( iObject, iNewIndex ) );
		}

		/// <summary>
		/// Applies the queued order changes in one batch. Every queued object is removed first and
		/// then put back by ascending target index, so each index counts positions in the list as
		/// it is rebuilt, not as it was.
		/// </summary>
		private void OrderSelectedImpl()
		{
			if ( pendingInserts.Count == 0 )
			{
				return;
			}

			// A single negative index throws away the whole queue and leaves the list order as it
			// is, so no partial reorder is ever applied.
			if ( pendingInserts.Any( entry => entry.Item2 < 0 ) )
			{
				pendingInserts.Clear();
				return;
			}

			// Sorting ascending means an earlier insert never moves an object that was already
			// placed at a lower index. With targets 5 and 2, the object for 2 goes in first and
			// the one for 5 lands after it.
			pendingInserts.Sort( ( first, second ) => first.Item2.CompareTo( second.Item2 ) );

			// Tracks which queued objects were really in the list. An object queued twice, or one
			// that is not in the list, removes nothing and so is not added back.
			bool[] removed = new bool[pendingInserts.Count];
			int index = 0;
			foreach ( Tuple<IDisplayContainer, int> entry in pendingInserts )
			{
				// Remove them all from the list.
				removed[index] = l().Remove( entry.Item1 );
				++index;
			}
			index = 0;
			foreach ( Tuple<IDisplayContainer, int> entry in pendingInserts )
			{
				// only add back the ones we formerly removed.
				if ( removed[index] )
				{
					// A target past the end appends, so in a list of 3 a target of 7 puts the
					// object at index 3. A target equal to Count is a valid Insert position and
					// goes through Insert.
					if ( l().Count < entry.Item2 )
					{
						l().Add( entry.Item1 );
					}
					else
					{
						l().Insert( entry.Item2, entry.Item1 );
					}
				}
				++index;
			}
			// The queue is always emptied once applied, so a later read never reapplies old
			// entries.
			pendingInserts.Clear();
		}

		#endregion

		#region Reading/Writing

		///////////////////////////////////////////////////////////////
		// Reading and Writing
		///////////////////////////////////////////////////////////////

		// Adds a graphic that draws the geometry at the center and scale given (as a read "Geometry" element is made) and returns it
		public RectangleGraphic A( Vector3 center, double scale, PenStyle geometry )
		{
			return A( new RectangleGraphic( center, scale, geometry, this ), true );
		}

		// Create the graphics object that matches the element name
		protected override IXmlPersistable CreateReaderFromName( string name, XmlReader r, ModelReader iContext )
		{
			// Each element name gets a placeholder shape that is registered without the first-use
			// flag. Reading the element then fills in the real values. Polygons and closed curves
			// start with three points, lines and curves with two. An unknown name returns null,
			// which the body reader counts as not handled.
			switch ( name )
			{
			case "Rectangle":
				return A( new RectangleObject( Vector3.ZERO, Vector3.ZERO, this ), false);
			case Ellipse2.EllipseElementName:
				return A( new Ellipse2( Vector3.ZERO, Vector3.ZERO, this ), false );
			case "Polygon":
				return A( new PolygonDefinition( new List<Vector3>() { Vector3.ZERO, Vector3.ZERO, Vector3.ZERO }, this ), false );
			case "ClosedCurve":
				return A( new ClosedCurve( new List<Vector3>() { Vector3.ZERO, Vector3.ZERO, Vector3.ZERO }, this ), false );
			case "Line":
				return A( new Line2( new List<Vector3>() { Vector3.ZERO, Vector3.ZERO }, this ), false );
			case "Curve":
				return A( new Curve( new List<Vector3>() { Vector3.ZERO, Vector3.ZERO }, this ), false );
			case "FloatingLabel":
				return A( new FloatingLabel( Vector3.ZERO, this ), false );
			case "FloorLabel":
				return A( new FloorLabel( Vector3.ZERO, Vector3.ZERO, this ), false );
			case "Geometry":
				// The geometry starts at scale 1 with no pen style until the element body is read.
				return A( new RectangleGraphic( Vector3.ZERO, 1, null, this ), false );
			case "SymbolInstance":
				return A( new IStaticSymbol( Vector3.ZERO, null, this, base.C() ), false );
			default:
				return null;
			}
		}

		protected virtual bool HasAdditionalContentToWriteToXml
		{
			get { return false; }
		}

		protected override void WriteBodyToXml( XmlWriter w, ModelWriter iContext )
		{
			base.WriteBodyToXml(w, iContext);

			if ( DefaultFlowMaterial != null )
			{
				w.WriteStartElement(DefaultFlowMaterialElementName);
				DefaultFlowMaterial.WriteReference(w,iContext);
				w.WriteEndElement();
			}
		}
		public override bool HasXMLToWrite
		{
			// The Graphics element is written when any shape, extra content or a default flow
			// material exists, so a model with only a default material still saves it.
			get { return base.HasXMLToWrite || HasAdditionalContentToWriteToXml || DefaultFlowMaterial!=null; }
		}

		// Write the graphics out to XML
		public void WriteXml( XmlWriter w, ModelWriter iContext )
		{
			// Attached objects are left out here because they are written elsewhere. Writing them
			// here too would store them twice.
			if ( HasXMLToWrite )
			{
				w.WriteStartElement(GraphicsElementName);
				foreach ( IDisplayContainer element in l() )
				{
					// Skip attached objects, since they get written out
					// elsewhere.
					IXmlPersistable persistable = element as IXmlPersistable;
					bool shouldWrite = true;
					IAttachable attachable = element as IAttachable;
					if ( attachable != null && attachable.IsAttached )
					{
						shouldWrite = false;
					}

					if ( (persistable != null) && shouldWrite)
					{
						persistable.WriteToXml(w,iContext);
					}
				}
				// The body is written after the shapes, so the default flow material follows the
				// shape elements inside Graphics.
				WriteBodyToXml(w,iContext);
				w.WriteEndElement();
			}
		}

		protected override bool ReadBodyFromXml( XmlReader r, ModelReader iContext )
		{
			// The base reader gets first claim on each child element, and the default flow
			// material is tried only after it.
			if ( base.ReadBodyFromXml( r, iContext ) )
			{
				return true;
			}
			if ( XmlHelper.A( r, DefaultFlowMaterialElementName, null, ( reader ) =>
				                           MaterialBase.ReadReference( reader, iContext,
					                           material => { DefaultFlowMaterial = material; } ) ) )
			{
				return true;
			}
			return false;
		}

		protected virtual void ReadAttributesFromXml( XmlReader r, ModelReader iContext )
		{}
		// Read the graphics from XML
		public bool ReadXml(XmlReader r, ModelReader iContext)
		{
			// Each child element goes to the body reader first and then to the shape factory. The
			// queued reordering runs only when the Graphics element was read, so the order applies
			// to the loaded shapes.
			bool ret = XmlHelper.A(r, GraphicsElementName, attrXml => ReadAttributesFromXml(attrXml, iContext),
				elXml => ReadBodyFromXml(r, iContext) || (CreateObjectFromXml(r, iContext) != null));
			if ( ret)
			{
				OrderSelectedImpl();
			}

			return ret;
		}

		#endregion
	}
	#endregion
}

