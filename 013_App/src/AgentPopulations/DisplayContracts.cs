/*
 * Declares the contracts the agent display layer is built from: enums that tag hosts, display
 * roles, alignment and update groups, and interfaces that objects implement to be drawn, moved,
 * rotated, selected, saved to XML or imported. Graphics import goes through IImporterInfo, which
 * lists file extensions and creates an IGraphicsImporter whose Import reports to an
 * IProgressReporter. IGeometrySource2 hands out the same importer type. IDisplayFactory creates
 * IDisplayInstance objects for a host, role and offset, and each instance then updates and
 * destroys its own graphics against a display transform.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AldaLix;
using AgentModel;
using App.Adapters;
using App.Drawing;
using App.Facility;
using App.ModelHelper;
using Displays;
using Engine;
using Presentation;

namespace AgentPopulations
{
	/// <summary>
	/// Default, CVN and Template have no values of their own. Default equals Standard (0), and CVN
	/// and Template both equal Preview (1), so each compares equal to the member it names. A switch
	/// cannot list such a pair as separate cases.
	/// </summary>
	internal enum HostKind
	{
		Standard = 0,
		Preview = 1,
		Default = Standard,
		// Temporary hosts that only draw a thumbnail image.
		CVN = Preview,
		Template = Preview,
	}

	internal interface IImporterInfo
	{
		string[] FileExtensions { get; }
		string FileDescription { get; }
		IGraphicsImporter CreateImporterFor(string fileName, IImportOptionsPrompt prompt);
	}

	internal interface IGeometrySource2
	{
		IGraphicsImporter GetGeometry(IProgressReporter progress);
	}

	internal interface ISelectionHandler
	{
		void SelectObjects(PropertyGrid.IGridObject[] objects, FacilityModel model);
	}

	internal interface IPositionedObject
	{
		void Offset(Vector3 delta, SymbolAlignment alignment);
		Vector3 Position { get; }
	}

	internal interface IRotationHandle
	{
		object RotationEffectsHandle { get; set; }
	}

	/// <summary>
	/// Values 0 to 4 are distinct roles. CWw is only a second name for Preview (2), never a role of
	/// its own.
	/// </summary>
	internal enum DisplayRole
	{
		Primary = 0,
		Secondary = 1,
		Preview = 2,
		// Shown in a facility that does not own it (it comes from the parent facility).
		Inherited = 3,
		CWw = Preview,
		// Shown as a child attached to another object's display (a dynamic linear display's children).
		Attached = 4,
	}

	internal interface IDisplayInstance
	{
		/// <summary>
		/// Both UpdateGraphics and DestroyGraphics receive the transform as an argument. The group
		/// kind tells whether the static or the animated graphics are being updated.
		/// </summary>
		void UpdateGraphics(DisplayGroupKind groupKind, IModelScene host, ChangeKind context, Vector3 offset, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement);
		void DestroyGraphics(IDisplayTransform transform);
		IEnumerable<IDrawingElement> TopLevelDisplays { get; }
		Vector3 Offset { get; set; }
		IEnumerable<IDisplayInstance> ChildDisplays { get; }
		IDisplayContainer Source { get; }
		IEnumerable<IMaterial> AppliedMaterials { get; }
	}

	internal interface IAdditionalDisplays
	{
		void DestroyAdditionalDisplays(IDrawingElement display);
		void RestoreAdditionalDisplays();
	}

	internal interface IHeightful
	{
		double Height { get; set; }
	}

	internal interface IReferenceVisitor
	{
		void ForEachReferencedSymbol(Action<SymbolDefinition> action);
		void ForEachReferencedPathDecorator(Action<PathDecorator> action);
	}

	internal interface IObjectTipProvider
	{
		string ObjectTip { get; }
	}

	internal interface IExternalViewOption
	{
		bool UseInExternalView { get; set; }
	}

	internal delegate void DisplayUpdateHandler(Agent2 agent, Location2 location, Vector3 offset, Quaternion orientation, Location2[] points, IDisplayTransform group);

	internal interface IAnimatable
	{
		bool IsAnimated { get; }
	}

	internal interface IHostProvider
	{
		IModelScene CreateHost(HostKind kind);
		ILookCollection BarLookProvider { get; }
		ILookCollection CircleGaugeLookProvider { get; }
		ILookCollection LinearGaugeLookProvider { get; }
		ILookCollection PieLookProvider { get; }
		ILookCollection PlotLookProvider { get; }
		string LogFilePath { get; }
		string StatusMessage { get; }
		string StatusMessageDetail { get; }
	}

	internal interface IGraphicsImporter
	{
		Action DoEventsAction { get; set; }
		ImportResult Import(IProgressReporter progress);
	}

	internal interface IImportOptionsPrompt
	{
		bool PromptForOptions(object options);
	}

	/// <summary>
	/// Relative (0) and Absolute (1) are the ordinary modes, and CWv is Relative under another
	/// name. CWW has its own value, 2, so a test against Relative or Absolute alone treats it as
	/// neither.
	/// </summary>
	internal enum SymbolAlignment
	{
		Relative = 0,
		Absolute = 1,
		CWv = Relative,
		// A handle drag that turns its object instead of moving it.
		CWW = 2,
	}

	internal interface IRotatable
	{
		double Rotation { get; set; }
	}

	internal interface ISelectionMoveRule
	{
		bool CanMoveUnderSelectionSet(SelectionSet selection);
	}

	/// <summary>
	/// Only two values exist. Dynamic is Animated (1), so a group is either Static (0) or the one
	/// non-static kind.
	/// </summary>
	internal enum DisplayGroupKind
	{
		Static = 0,
		Animated = 1,
		// The display controller's name for the non-static update.
		Dynamic = Animated,
	}

	internal interface ITopLevelLocator
	{
		IDrawingElement TopLevelDisplayThatContains(IDisplayContainer container);
	}

	internal interface IXmlPersistable
	{
		void WriteToXml(XmlWriter writer, ModelWriter context);
		void ReadFromXml(XmlReader reader, ModelReader context);
	}

	internal interface ISelectionObserver
	{
		void NotifySelectionChanged(bool selected);
	}

	internal interface ILockable
	{
		bool EditsLocked { get; set; }
	}

	internal interface IMaterialSetter
	{
		ObjectHandle? SetMaterial(IList<IDisplayContainer> targets, int index, ObjectHandle material);
	}

	internal interface IAssociatedObjects
	{
		IEnumerable<IDisplayContainer> AssociatedObjects { get; }
	}

	internal interface IStackingBounds
	{
		bool IncludeBoundingBoxForStacking { get; }
	}

	/// <summary>
	/// The Can members sit beside the operations they concern: CanEdit applies to the shape as a
	/// whole, and CanRemovePoint applies to a single index for RemovePoint.
	/// </summary>
	internal interface IPathShape
	{
		IEnumerable<LineSegment> Segments { get; }
		bool Closed { get; }
		int GetRemovalIndexForHandle(ILinkNode handle);
		int InsertPoint(int index, Vector3 point);
		bool CanRemovePoint(int index);
		IndexedPoint RemovePoint(int index);
		bool CanEdit { get; }
	}

	internal interface IDisplayFactory
	{
		/// <summary>
		/// The two factory methods share one signature and differ only in the kind of instance they
		/// return. IncludeStaticInSymbol is one flag on the factory, not one per instance.
		/// </summary>
		IDisplayInstance CreateAnimatedDisplayInstance(IModelScene host, ChangeKind context, DisplayRole role, Vector3 offset);
		IDisplayInstance CreateStaticDisplayInstance(IModelScene host, ChangeKind context, DisplayRole role, Vector3 offset);
		bool IncludeStaticInSymbol { get; }
	}
}
