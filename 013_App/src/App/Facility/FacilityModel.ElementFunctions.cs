/*
 * Exposes runtime object state to the expression language as static functions. Each one carries an
 * ElementFunction or DeprecatedElementFunction attribute that gives its expression name, argument
 * names and return hints. Every function takes the element being evaluated, treats it as an
 * ObjectRunSpace, and reads a live collection such as SeizeRecordsView or ElementRunSpaces,
 * returning a double or an ExpressionValue. Seized-resource lookups go through SeizureQueries, and
 * deprecated names mostly forward to current functions so old expressions evaluate the same way.
 * The helper region holds FacilityModel instance methods that compare model ids and update counts,
 * walk the ParentFacility chain, check whether nested definitions are resolved, and merge named
 * references from the definition registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInContexts;
using App.Containers;
using App.Elements;
using App.Storage;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Containers;
using Engine;
using Dorvetec.DorvetecEnums;
using App.Interop;

namespace App.Facility {

	internal partial class FacilityModel : ElementDefinitionBase, global::GalteZa.IModel, global::GalteZa.IElementObjects, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IElementObject>, global::GalteZa.IDorvetecCollection<global::GalteZa.IElementObject>, IEnumerable<global::GalteZa.IElementObject>, System.Collections.IEnumerable, global::GalteZa.IMutableDorvetecCollection<global::GalteZa.IElementObject>, global::GalteZa.IFacility, global::GalteZa.IIntelligentObjects, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IIntelligentObject>, global::GalteZa.IDorvetecCollection<global::GalteZa.IIntelligentObject>, IEnumerable<global::GalteZa.IIntelligentObject>, global::GalteZa.IExperiments, global::GalteZa.INamedDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IDorvetecCollection<global::GalteZa.IExperiment>, IEnumerable<global::GalteZa.IExperiment>, global::GalteZa.INamedMutableDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IMutableDorvetecCollection<global::GalteZa.IExperiment>, global::GalteZa.IRunSetup, global::GalteZa.Extensions.IGenericQuery
			{
	#region Element functions

		/// <summary>
		/// Returns the target resource of the first seize record. A null or empty view yields
		/// ExpressionValue.ElementReferenceValue instead of an error, so callers always get a
		/// reference value.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("SeizedResources.FirstItem", ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue SeizedFirstItem(ElementRunSpace element, IRunSpaceContext context)
		{
			// A direct cast, so evaluating this on an element that is not an ObjectRunSpace throws
			// InvalidCastException instead of returning the empty reference.
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.SeizeRecordsView != null && runSpace.SeizeRecordsView.Count > 0)
				return (ExpressionValue)(ElementRunSpace)runSpace.SeizeRecordsView[0].TargetResource();
			else
				return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// Same as FirstItem but reads position Count - 1, so with three records it returns the
		/// resource of record [2].
		/// </summary>
		[Dorvetec.Containers.ElementFunction("SeizedResources.LastItem", ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue SeizedLastItem(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.SeizeRecordsView != null && runSpace.SeizeRecordsView.Count > 0)
				return (ExpressionValue)(ElementRunSpace)runSpace.SeizeRecordsView[runSpace.SeizeRecordsView.Count - 1].TargetResource();
			else
				return ExpressionValue.ElementReferenceValue;
		}

		[Dorvetec.Containers.ElementFunction("SeizedResources.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue SeizedItemAtIndex(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// The (int) cast truncates toward zero, so 2.9 becomes 2 and 0.5 becomes 0, which then
			// fails the index < 1 test below.
			int index = (int)arguments[0].GetNumber();
			// Indexes are 1-based, so valid values run from 1 to Count. With Count 3, index 3
			// passes and reads [2], while index 4 fails Count < index and index 0 fails index < 1.
			if (runSpace.SeizeRecordsView == null || runSpace.SeizeRecordsView.Count < index || index < 1)
			{
				// Whether an out-of-range index is an error is decided by the run space context of
				// the element itself, not by the context parameter; when that setting is off, the
				// empty reference is returned.
				if (((ElementRunSpace)runSpace).GetRunSpaceContext().IsIndexRangeErrorThrown())
					throw new ExpressionException(string.Format(ResourceStrings.MV(), "SeizedResources.ItemAtIndex"));
				return ExpressionValue.ElementReferenceValue;
			}
			// Subtracting 1 turns the 1-based expression index into the 0-based list position.
			return (ExpressionValue)(ElementRunSpace)runSpace.SeizeRecordsView[index - 1].TargetResource();
		}

		/// <summary>
		/// Returns the 1-based position of the resource among this object's seize records; an
		/// argument that is not an ObjectRunSpace gives 0.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("SeizedResources.IndexOfItem", new string[] { "resource" })]
		public static double SeizedIndexOf(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// The as cast gives null for an empty reference or a non-object element, and the next
			// line maps that to 0.
			ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
			// Adding 1 matches the 1-based numbering used by ItemAtIndex. Contains treats any
			// negative IndexOfTarget result as not found.
			return resource != null ? SeizureQueries.IndexOfTarget(resource, runSpace.SeizeRecordsView) + 1 : 0;
		}

		[Dorvetec.Containers.ElementFunction("SeizedResources.Contains", new string[] { "resource" })]
		public static double SeizedContains(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
			// Found means IndexOfTarget returned 0 or more. The answer is 1 or 0 because these
			// functions report booleans as doubles.
			return (resource != null && SeizureQueries.IndexOfTarget(resource, runSpace.SeizeRecordsView) >= 0) ? 1 : 0;
		}

		/// <summary>
		/// Capacity this object holds of the given resource, as computed by
		/// SeizureQueries.TotalUnitsFor over this object's own seize records.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("SeizedResources.CapacitySeizedOf", new string[] { "resource" })]
		public static double SeizedCapacitySeizedOf(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
			if (resource == null)
				return 0;
			return SeizureQueries.TotalUnitsFor(resource, runSpace.SeizeRecordsView);
		}

		[Dorvetec.Containers.ElementFunction("SeizedResources.DestinationNodeFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue SeizedDestinationNodeFor(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
			if (resource == null)
				return ExpressionValue.ElementReferenceValue;
			// The result of AllocationFor is converted through ElementRunSpace before becoming an
			// ExpressionValue, like the other reference-returning functions here.
			return (ExpressionValue)(ElementRunSpace)SeizureQueries.AllocationFor(resource, runSpace.SeizeRecordsView);
		}

		[Dorvetec.Containers.ElementFunction("SeizedResources.TokenFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(TokenDefinition))]
		public static ExpressionValue SeizedTokenFor(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace resource = arguments[0].GetElement() as ObjectRunSpace;
			if (resource == null)
				return ExpressionValue.ElementReferenceValue;
			// Same pattern as DestinationNodeFor, but the reference comes from
			// SeizureQueries.QueueFor and is hinted as a TokenDefinition.
			return (ExpressionValue)(ElementRunSpace)SeizureQueries.QueueFor(resource, runSpace.SeizeRecordsView);
		}

		[Dorvetec.Containers.ElementFunction("SeizedResources.AggregateEfficiency", new string[] { "type" })]
		public static double SeizedAggregateEfficiency(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// The number is truncated to int and cast to AggregateEfficiencyType. C# enum casts
			// accept any integer, so values outside the declared members reach AggregateSeizures
			// unchanged.
			AggregateEfficiencyType type = (AggregateEfficiencyType)(int)arguments[0].GetNumber();
			return SeizureQueries.AggregateSeizures(runSpace.SeizeRecordsView, type);
		}

		/// <summary>
		/// Opens the Location function namespace and returns the biE member of the object's
		/// Location, tagged with a length unit.
		/// </summary>
		[Dorvetec.Containers.FunctionNamespace("Location", 29)]
		[Dorvetec.Containers.ElementFunction("Location.X", UnitType = UnitType.Length)]
		public static double LocationX(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).Location.biE;
		}

		[Dorvetec.Containers.ElementFunction("Location.Y", UnitType = UnitType.Length)]
		public static double LocationY(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).Location.bie;
		}

		[Dorvetec.Containers.ElementFunction("Location.Z", UnitType = UnitType.Length)]
		public static double LocationZ(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).Location.biF;
		}

		/// <summary>
		/// Converts the Location to a Vector3 and passes it to the statistics logger's A method. If
		/// the run space context or its logger is null, the null-conditional chain stops and NaN is
		/// returned.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Location.Latitude")]
		public static double LocationLatitude(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			return ((ElementRunSpace)runSpace).GetRunSpaceContext()?.GetStatisticsLogger()?.A(runSpace.Location.ToVector3()).Latitude ?? double.NaN;
		}

		/// <summary>
		/// Same chain as Latitude, reading Longitude instead, with NaN when the context or logger
		/// is absent.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Location.Longitude")]
		public static double LocationLongitude(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			return ((ElementRunSpace)runSpace).GetRunSpaceContext()?.GetStatisticsLogger()?.A(runSpace.Location.ToVector3()).Longitude ?? double.NaN;
		}

		/// <summary>
		/// Returns the object's CurrentLocationParent as an element reference.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Location.Parent", ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue LocationParent(ElementRunSpace element, IRunSpaceContext context)
		{
			return (ExpressionValue)(ElementRunSpace)((ObjectRunSpace)element).CurrentLocationParent;
		}

		/// <summary>
		/// Distance from this object to another object via DistanceToRunSpace. NaN, not 0, marks an
		/// argument that is not an ObjectRunSpace, so a true zero distance stays distinguishable.
		/// </summary>
		[Dorvetec.Containers.FunctionNamespace("DirectDistanceTo", 27)]
		[Dorvetec.Containers.ElementFunction("DirectDistanceTo.Object", new string[] { "object" }, UnitType = UnitType.Length)]
		public static double DirectDistanceToObject(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ObjectRunSpace other = arguments[0].GetElement() as ObjectRunSpace;
			if (other == null)
				return double.NaN;
			return runSpace.DistanceToRunSpace(other);
		}

		/// <summary>
		/// The three numeric arguments are read in x, y, z order and packed into a Location2 for
		/// DistanceTo.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("DirectDistanceTo.Location", new string[] { "x", "y", "z" }, UnitType = UnitType.Length)]
		public static double DirectDistanceToLocation(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			double x = arguments[0].GetNumber();
			double y = arguments[1].GetNumber();
			double z = arguments[2].GetNumber();
			return runSpace.DistanceTo(new Location2(x, y, z));
		}

		/// <summary>
		/// Count of the ElementRunSpaces array, treating a null array as empty.
		/// </summary>
		[Dorvetec.Containers.FunctionNamespace("Elements", 5)]
		[Dorvetec.Containers.ElementFunction("Elements.NumberItems")]
		public static double ElementCount(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			return runSpace.ElementRunSpaces != null ? runSpace.ElementRunSpaces.Length : 0;
		}

		/// <summary>
		/// Returns the first entry of ElementRunSpaces, or the empty reference when the array is
		/// null or empty.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Elements.FirstItem", ElementReferenceReturnType = typeof(ElementDefinitionBase))]
		public static ExpressionValue ElementFirstItem(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Length > 0)
				return (ExpressionValue)runSpace.ElementRunSpaces[0];
			else
				return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// Returns ElementRunSpaces[Length - 1]; with five elements that is [4].
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Elements.LastItem", ElementReferenceReturnType = typeof(ElementDefinitionBase))]
		public static ExpressionValue ElementLastItem(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			if (runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Length > 0)
				return (ExpressionValue)runSpace.ElementRunSpaces[runSpace.ElementRunSpaces.Length - 1];
			else
				return ExpressionValue.ElementReferenceValue;
		}

		/// <summary>
		/// Uses the same 1-based index rules and the same context-controlled range error as
		/// SeizedResources.ItemAtIndex, applied to ElementRunSpaces.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Elements.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(ElementDefinitionBase))]
		public static ExpressionValue ElementItemAtIndex(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			int index = (int)arguments[0].GetNumber();
			if (runSpace.ElementRunSpaces == null || runSpace.ElementRunSpaces.Length < index || index < 1)
			{
				if (((ElementRunSpace)runSpace).GetRunSpaceContext().IsIndexRangeErrorThrown())
					throw new ExpressionException(string.Format(ResourceStrings.MV(), "Elements.ItemAtIndex"));
				return ExpressionValue.ElementReferenceValue;
			}
			return (ExpressionValue)runSpace.ElementRunSpaces[index - 1];
		}

		[Dorvetec.Containers.ElementFunction("Elements.IndexOfItem", new string[] { "element" })]
		public static double ElementIndexOf(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ElementRunSpace item = arguments[0].GetElement();
			// An argument that is itself an ObjectRunSpace is cleared to null, so objects always
			// report 0 here and only non-object elements are looked up.
			if (item is ObjectRunSpace)
				item = null;
			// Array.IndexOf returns -1 when the item is absent, so adding 1 gives 0 for "not
			// found" and 1 for the first element.
			return item != null && runSpace.ElementRunSpaces != null ? Array.IndexOf(runSpace.ElementRunSpaces, item) + 1 : 0;
		}

		[Dorvetec.Containers.ElementFunction("Elements.Contains", new string[] { "element" })]
		public static double ElementContains(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			ElementRunSpace item = arguments[0].GetElement();
			if (item is ObjectRunSpace)
				item = null;
			// Enumerable.Contains with default equality; objects and null arguments are ruled out
			// first, so they give 0.
			return item != null && runSpace.ElementRunSpaces != null && runSpace.ElementRunSpaces.Contains(item) ? 1 : 0;
		}

		/// <summary>
		/// Orientation functions read the object's orientation members directly. Each repeats the
		/// FunctionNamespace attribute for the Orientation group.
		/// </summary>
		[Dorvetec.Containers.FunctionNamespace("Orientation", 49)]
		[Dorvetec.Containers.ElementFunction("Orientation.Yaw")]
		public static double OrientationYaw(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).OrientationYaw;
		}

		[Dorvetec.Containers.FunctionNamespace("Orientation", 49)]
		[Dorvetec.Containers.ElementFunction("Orientation.Roll")]
		public static double OrientationRoll(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).OrientationRoll;
		}

		[Dorvetec.Containers.FunctionNamespace("Orientation", 49)]
		[Dorvetec.Containers.ElementFunction("Orientation.Direction.X")]
		public static double OrientationDirectionX(ElementRunSpace element, IRunSpaceContext context)
		{
			// Direction components come from the bGL, bGl and bGM members of OrientationDirection,
			// mapped to X, Y and Z in that order.
			return ((ObjectRunSpace)element).OrientationDirection.bGL;
		}

		[Dorvetec.Containers.FunctionNamespace("Orientation", 49)]
		[Dorvetec.Containers.ElementFunction("Orientation.Direction.Y")]
		public static double OrientationDirectionY(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).OrientationDirection.bGl;
		}

		[Dorvetec.Containers.FunctionNamespace("Orientation", 49)]
		[Dorvetec.Containers.ElementFunction("Orientation.Direction.Z")]
		public static double OrientationDirectionZ(ElementRunSpace element, IRunSpaceContext context)
		{
			return ((ObjectRunSpace)element).OrientationDirection.bGM;
		}

		/// <summary>
		/// Wraps the result of ae() on the resource state in an ExpressionValue hinted as a
		/// schedule reference. A null resource state passes null to the constructor through the
		/// null-conditional call.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("CurrentWorkSchedule", IsResourceFunction = true, ExpressionResultTypeHint = Dorvetec.ExpressionResultType.ScheduleReference)]
		public static ExpressionValue CurrentWorkSchedule(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			return new ExpressionValue(runSpace.GetResourceState()?.ae());
		}

		[Dorvetec.Containers.ElementFunction("HasActiveChangeover", IsResourceFunction = true)]
		public static double HasActiveChangeover(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = (ObjectRunSpace)element;
			// GetResourceState is called twice. The result is 1 only when a state exists and its
			// w() is strictly positive, so zero or negative gives 0.
			if (runSpace.GetResourceState() == null || runSpace.GetResourceState().w() <= 0)
				return 0;
			else
				return 1;
		}

		/// <summary>
		/// The Capacity.CurrentOwners deprecated names forward to the ResourceOwners_ functions, so
		/// each old name returns exactly what its current counterpart returns.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners", IsResourceFunction = true)]
		public static double CapacityCurrentOwners(ElementRunSpace element, IRunSpaceContext context)
		{
			return ResourceOwners_NumberItems(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners.NumberItems", IsResourceFunction = true)]
		public static double CapacityCurrentOwnersCount(ElementRunSpace element, IRunSpaceContext context)
		{
			return ResourceOwners_NumberItems(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners.FirstItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue CapacityCurrentOwnersFirst(ElementRunSpace element, IRunSpaceContext context)
		{
			return ResourceOwners_FirstItem(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners.LastItem", IsResourceFunction = true, ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue CapacityCurrentOwnersLast(ElementRunSpace element, IRunSpaceContext context)
		{
			return ResourceOwners_LastItem(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners.ItemAtIndex", new string[] { "index" }, IsResourceFunction = true, ElementReferenceReturnType = typeof(FacilityModel))]
		public static ExpressionValue CapacityCurrentOwnersAtIndex(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return ResourceOwners_ItemAtIndex(element, context, arguments);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.CurrentOwners.IndexOfItem", new string[] { "owner" }, IsResourceFunction = true)]
		public static double CapacityCurrentOwnersIndexOf(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return ResourceOwners_IndexOfItem(element, context, arguments);
		}

		/// <summary>
		/// Reverses the perspective of SeizedResources.CapacitySeizedOf: here the element is the
		/// resource and the owner comes from the evaluation context.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("Capacity.UnitsOwned", IsResourceFunction = true)]
		public static double CapacityUnitsOwned(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			// Without a context, or when the context has no associated object, the owner is null
			// and the result is 0.
			ObjectRunSpace owner = context != null ? context.AssociatedObjectRunSpace : null;
			if (owner == null)
				return 0;
			// Looks this resource up in the owner's seize records, not in the resource's own
			// records.
			return SeizureQueries.TotalUnitsFor(runSpace, owner.SeizeRecordsView);
		}

		/// <summary>
		/// Total number of seize records held by this object, with a null view counted as 0.
		/// SeizedObjects.Count and SeizedListCount forward here.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects")]
		public static double SeizedObjectsTotal(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.SeizeRecordsView != null)
				return runSpace.SeizeRecordsView.Count;
			else
				return 0;
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects.Count")]
		public static double SeizedObjectsCountAlias(ElementRunSpace element, IRunSpaceContext context)
		{
			return SeizedObjectsTotal(element, context);
		}

		/// <summary>
		/// Returns the numeric value of IsReportable() on the last record's target resource, or 0
		/// when there are no records.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects.LastID")]
		public static double SeizedObjectsLastId(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.SeizeRecordsView != null && runSpace.SeizeRecordsView.Count > 0)
				return runSpace.SeizeRecordsView[runSpace.SeizeRecordsView.Count - 1].TargetResource().IsReportable();
			return 0;
		}

		/// <summary>
		/// Same as LastID but reads the first seize record.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects.FirstID")]
		public static double SeizedObjectsFirstId(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.SeizeRecordsView != null && runSpace.SeizeRecordsView.Count > 0)
				return runSpace.SeizeRecordsView[0].TargetResource().IsReportable();
			return 0;
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedResources.CapacityUnitsOwned", new string[] { "resource" })]
		public static double SeizedResourcesCapacityUnitsOwned(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return SeizedCapacitySeizedOf(element, context, arguments);
		}

		/// <summary>
		/// Finds a seized object by the number its IsReportable() returns, then reports the
		/// capacity units held of it.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects.CapacityUnitsOwned", new string[] { "seizedObjectID" })]
		public static double SeizedObjectsCapacityUnitsOwned(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			int objectId = (int)arguments[0].GetNumber();
			ObjectRunSpace seized = null;
			// The search starts at this object when GetSupportsFacilityView is true, otherwise at
			// its CurrentFacilityRunSpace. It then moves outward one CurrentFacilityRunSpace at a
			// time until a match is found or the chain ends.
			for (ObjectRunSpace facility = runSpace.GetSupportsFacilityView() ? runSpace : runSpace.CurrentFacilityRunSpace; seized == null && facility != null; facility = facility.CurrentFacilityRunSpace)
			{
				if (facility.ChildRunSpaces != null)
				{
					foreach (ObjectRunSpace child in facility.ChildRunSpaces)
					{
						// Within one facility level, child run spaces are checked before node run
						// spaces, and the first matching id wins.
						if (child.IsReportable() == objectId)
						{
							seized = child;
							// This break leaves only the inner foreach; the outer for stops
							// through its seized == null condition.
							break;
						}
					}
				}
				// Nodes are scanned only when no child at this level matched.
				if (seized == null && facility.NodeRunSpaces != null)
				{
					foreach (TransferNode node in facility.NodeRunSpaces)
					{
						if (((ObjectRunSpace)node).IsReportable() == objectId)
						{
							seized = node;
							break;
						}
					}
				}
			}
			// seized stays null when no level held a matching id, and it is passed to
			// TotalUnitsFor as is.
			return SeizureQueries.TotalUnitsFor(seized, runSpace.SeizeRecordsView);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedResources.CapacityOwnedOf", new string[] { "resource" })]
		public static double SeizedResourcesCapacityOwnedOf(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return SeizedCapacitySeizedOf(element, context, arguments);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedResources.RequestedDestinationNodeFor", new string[] { "resource" }, ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue SeizedResourcesRequestedDestinationNodeFor(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return SeizedDestinationNodeFor(element, context, arguments);
		}

		/// <summary>
		/// The numeric IsReportable() value of the current parent object, or 0 when there is no
		/// parent.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("ParentRunSpaceID")]
		public static double ParentRunSpaceIdentifier(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.CurrentParentObjectRunSpace != null)
				return runSpace.CurrentParentObjectRunSpace.IsReportable();
			return 0;
		}

		/// <summary>
		/// Forwards to CapacityUnitsOwned, so the owner again comes from the context.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberOwned", IsResourceFunction = true)]
		public static double NumberOwned(ElementRunSpace element, IRunSpaceContext context)
		{
			return CapacityUnitsOwned(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedObjects.UnitsOwned", new string[] { "objectID" })]
		public static double SeizedObjectsUnitsOwned(ElementRunSpace element, IRunSpaceContext context, ExpressionValue[] arguments)
		{
			return SeizedObjectsCapacityUnitsOwned(element, context, arguments);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("LastCapacity", IsResourceFunction = true)]
		public static double LastCapacity(ElementRunSpace element, IRunSpaceContext context)
		{
			return GetPreviousCapacity(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("NumberWaitingAllocation", IsResourceFunction = true)]
		public static double NumberWaitingAllocation(ElementRunSpace element, IRunSpaceContext context)
		{
			// Reads NumberInQueue from the object returned by IsRoot().
			return ((ObjectRunSpace)element).IsRoot().NumberInQueue;
		}

		[Dorvetec.Containers.DeprecatedElementFunction("IsTransporter")]
		public static double IsTransporter(ElementRunSpace element, IRunSpaceContext context)
		{
			// A pure type test: 1 for any TransporterRunSpace, including derived types.
			if (element is TransporterRunSpace)
				return 1;
			return 0;
		}

		/// <summary>
		/// The deprecated busy and remaining-capacity names forward one-to-one to the matching
		/// Capacity_ functions.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberBusy", IsResourceFunction = true)]
		public static double NumberBusy(ElementRunSpace element, IRunSpaceContext context)
		{
			return Capacity_NumberUtilized(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("AverageNumberBusy", IsResourceFunction = true)]
		public static double AverageNumberBusy(ElementRunSpace element, IRunSpaceContext context)
		{
			return Capacity_NumberUtilizedAverage(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("MinimumNumberBusy", IsResourceFunction = true)]
		public static double MinimumNumberBusy(ElementRunSpace element, IRunSpaceContext context)
		{
			return Capacity_NumberUtilizedMinimum(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("MaximumNumberBusy", IsResourceFunction = true)]
		public static double MaximumNumberBusy(ElementRunSpace element, IRunSpaceContext context)
		{
			return Capacity_NumberUtilizedMaximum(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("RemainingCapacity", IsResourceFunction = true)]
		public static double RemainingCapacity(ElementRunSpace element, IRunSpaceContext context)
		{
			return Capacity_NumberRemaining(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("SeizedListCount")]
		public static double SeizedListCount(ElementRunSpace element, IRunSpaceContext context)
		{
			return SeizedObjectsTotal(element, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("DisableRandomness")]
		public static double DisableRandomness(ElementRunSpace element, IRunSpaceContext context)
		{
			// Reports the context's randomness-disabled flag as 1 or 0.
			if (((ElementRunSpace)(element as ObjectRunSpace)).GetRunSpaceContext().GetRandomnessDisabled())
				return 1;
			else
				return 0;
		}

		/// <summary>
		/// Counts only ElementRunSpaces entries that are ContainerRunSpace; other element kinds are
		/// skipped, and a null array gives 0.
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("Elements.NumberItems.Containers")]
		public static double ElementContainersCount(ElementRunSpace element, IRunSpaceContext context)
		{
			ObjectRunSpace runSpace = element as ObjectRunSpace;
			if (runSpace.ElementRunSpaces != null)
			{
				int num = 0;
				foreach (ElementRunSpace item in runSpace.ElementRunSpaces)
					if (item is ContainerRunSpace)
						num++;

				return num;
			}
			else
				return 0;
		}

		[Dorvetec.Containers.DeprecatedElementFunction("TimeNow", UnitType = UnitType.Time)]
		public static double TimeNow(ElementRunSpace element, IRunSpaceContext context)
		{
			// Current time read through the element's time source via d(), tagged with a time
			// unit.
			return element.GetTimeSource().d();
		}
	#endregion Element functions

		#region Helper methods
		/// <summary>
		/// Two models match when their GetModelId values are equal. other must be non-null.
		/// </summary>
		public bool HasSameGuid(FacilityModel other)
			{
				return this.GetModelId() == other.GetModelId();
			}

			/// <summary>
			/// Stricter than HasSameGuid because the update counts must also be equal.
			/// FindCommonAncestor relies on this stricter test.
			/// </summary>
			public bool HasSameIdentity(FacilityModel other)
			{
				return this.HasSameGuid(other) && this.GetUpdateCount() == other.GetUpdateCount();
			}

			/// <summary>
			/// The default is true when otherClass's model id equals this class's TypeGuid; the
			/// method is virtual so derived classes can change the rule.
			/// </summary>
			protected virtual bool IsImplicitlySubclassedFrom(FacilityModel otherClass)
			{
				return otherClass.GetModelId() == TypeGuid;
			}

			/// <summary>
			/// Only a root class, one with no ParentFacility, can have an implicit base, and the
			/// default ImplicitBaseClassCore is null.
			/// </summary>
			public FacilityModel GetImplicitBaseClass()
			{
				if (IsRootClass())
					return ImplicitBaseClassCore;
				else
					return null;
			}

			protected virtual FacilityModel ImplicitBaseClassCore => null;

			/// <summary>
			/// Climbs this class's ParentFacility chain looking for otherClass. Example: if
			/// otherClass has this class's id but a different update count, the result is
			/// SameClassOnlyByImplication; if the ids differ and the parent matches exactly, the
			/// result is Exact. A null otherClass gives Incompatible.
			/// </summary>
			public FacilityRelation CompareInheritance(FacilityModel otherClass)
			{
				if (otherClass != null)
				{
					if (otherClass.HasSameGuid(this))
						return (GetUpdateCount() != otherClass.GetUpdateCount()) ? FacilityRelation.SameClassOnlyByImplication : FacilityRelation.Exact;
					// Recursion continues only while the parent is a FacilityModel, so the
					// implicit-subclass check below runs only at the top of the chain.
					if (ParentFacility is FacilityModel parent)
						return parent.CompareInheritance(otherClass);
					if (IsImplicitlySubclassedFrom(otherClass))
						return FacilityRelation.Exact;
				}
				return FacilityRelation.Incompatible;
			}

			/// <summary>
			/// Walks Elements2, not ParentFacility. The result is true when any entry's definition
			/// has otherClass's id or passes this same test recursively, and an empty Elements2
			/// gives false.
			/// </summary>
			public bool InheritsFrom(FacilityModel otherClass)
			{
				foreach (AttachedObjectType element in Elements2)
				{
					var definition = (FacilityModel)element.definition;
					if (definition.HasSameGuid(otherClass) || definition.InheritsFrom(otherClass))
						return true;
				}
				return false;
			}

				/// <summary>
				/// These three tests check whether a model id appears in one of the static GUID
				/// arrays; Array.IndexOf returns -1 when it does not.
				/// </summary>
				private static bool IsImplicitRootGuid(Guid objectDefinitionId)
				{
					return Array.IndexOf(ImplicitRootGuids, objectDefinitionId) != -1;
				}

				private static bool IsImplicitSubclassGuid(Guid objectDefinitionId)
				{
					return Array.IndexOf(ExtraGuids, objectDefinitionId) != -1;
				}

				private static bool IsImplicitSpecialGuid(Guid objectDefinitionId)
				{
					return Array.IndexOf(AdditionalGuids, objectDefinitionId) != -1;
				}

			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsRootType()
			{
				return IsImplicitRootGuid(GetModelId());
			}
			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsSubclassType()
			{
				return IsImplicitSubclassGuid(GetModelId());
			}
			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsSpecialType()
			{
				return IsImplicitSpecialGuid(GetModelId());
			}

			/// <summary>
			/// Returns true only when all checks below pass: there is a parent of root or subclass
			/// type, no checked collection's last entry points back here, and no Experiments2
			/// process is parented here.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsStandalone()
			{
				if (ParentFacility == null)
					return false;
				if (!ParentFacility.IsRootType() && !ParentFacility.IsSubclassType())
					return false;
				// For most collections only the last entry is inspected, while Experiments2 is
				// scanned in full further down.
				if (Elements3.Count > 0 && (object)Elements3[Elements3.Count - 1].Parent == (object)this)
					return false;
				// The state and event checks compare the owner of the last entry with the
				// collection object itself, not with this model.
				if (GetStates().Count > 0 && (object)GetStates().A(GetStates().Count - 1).dYG == (object)GetStates())
					return false;
				if (GetEvents().Count > 0 && (object)GetEvents().A(GetEvents().Count - 1).doG == (object)GetEvents())
					return false;
				if (Elements2.Count > 0 && (object)Elements2[Elements2.Count - 1].Parent == (object)this)
					return false;
				if (Connectors.Count > 0 && (object)Connectors[Connectors.Count - 1].Parent == (object)this)
					return false;
				if (Bw().Count > 0 && (object)Bw()[Bw().Count - 1].duy == (object)Bw())
					return false;
				foreach (ProcessElement process in Experiments2)
					if ((object)process.Parent == (object)this)
						return false;
				return true;
			}

			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsFullyResolved()
			{
				if (IsRootType())
					return true;
				if (IsCurrentVersion())
					return true;
				if (Experiments2 != null && Experiments2.Count(DelegateCache.Instance.IsUnchangedAndUnbound) > 0)
					return false;
				return AllBasesResolved();
			}

			/// <summary>
			/// Recurses into every definition referenced by Elements2 and Connectors and stops at
			/// the first unresolved one. IsFullyResolved and this method call each other.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			public bool AllBasesResolved()
			{
				foreach (AttachedObjectType element in Elements2)
				{
					if (!(element.definition as FacilityModel).IsFullyResolved())
						return false;
				}
				foreach (FacilityNode node in Connectors)
				{
					if (!(node.definition as FacilityModel).IsFullyResolved())
						return false;
				}
				return true;
			}

			/// <summary>
			/// Collects the unresolved direct definitions into a HashSet so each appears once, then
			/// joins their names with ", ". The order follows HashSet enumeration, and an empty
			/// string means none were found.
			/// </summary>
			public string DescribeUnresolved()
			{
				HashSet<FacilityModel> unresolved = new HashSet<FacilityModel>();
				foreach (AttachedObjectType element in Elements2)
				{
					FacilityModel definition = element.definition as FacilityModel;
					if (!definition.IsFullyResolved())
						unresolved.Add(definition);
				}
				foreach (FacilityNode node in Connectors)
				{
					FacilityModel definition = node.definition as FacilityModel;
					if (!definition.IsFullyResolved())
						unresolved.Add(definition);
				}
				return string.Join(", ", unresolved.Select(a => a.Name));
			}

			/// <summary>
			/// Being a root class depends only on having no ParentFacility; it is separate from the
			/// GUID-based IsRootType.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			public bool IsRootClass()
			{
				return ParentFacility == null;
			}

			/// <summary>
			/// Searches this class, then each ancestor, with ordinal case-sensitive equality, and
			/// returns the nearest match or null.
			/// </summary>
			public FacilityModel FindByName(string className)
			{
				if (className == Name)
					return this;
				if (ParentFacility != null)
					return ParentFacility.FindByName(className);
				return null;
			}

			/// <summary>
			/// Same walk as FindByName, matching on model id instead.
			/// </summary>
			public FacilityModel FindByGuid(Guid classID)
			{
				if (classID == GetModelId())
					return this;
				if (ParentFacility != null)
					return ParentFacility.FindByGuid(classID);
				return null;
			}

			/// <summary>
			/// There is no null check, so this requires a parent; on a root class the
			/// ParentFacility access throws.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			public string GetParentName()
			{
				return ParentFacility.Name;
			}

			/// <summary>
			/// Recursive form of CountAncestors: a root gives 0 and a class with parent and
			/// grandparent gives 2. Both methods return the same value.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			public int GetDepth()
			{
				if (ParentFacility == null)
					return 0;
				else
					return ParentFacility.GetDepth() + 1;
			}

			[global::System.Runtime.CompilerServices.SpecialName]
			public int CountAncestors()
			{
				int depth = 0;
				for (FacilityModel ancestor = ParentFacility; ancestor != null; ancestor = ancestor.ParentFacility)
				{
					depth++;
				}
				return depth;
			}

			/// <summary>
			/// For each ancestor of otherClass, nearest first, it scans this class's whole chain,
			/// so the shared ancestor closest to otherClass wins. Example: for this A→B→R and other
			/// C→B→R, it returns B; it returns null when nothing matches.
			/// </summary>
			public FacilityModel FindCommonAncestor(FacilityModel otherClass)
			{
				for (FacilityModel other = otherClass; other != null; other = other.ParentFacility)
				{
					for (FacilityModel own = this; own != null; own = own.ParentFacility)
					{
						// Identity needs both the same model id and the same update count, so two
						// updates of one class do not match here.
						if (other.HasSameIdentity(own))
							return own;
						// Two different roots can still be related through implicit subclassing,
						// which is tested in both directions.
						if (other.IsRootClass() && own.IsRootClass())
						{
							if (other.IsImplicitlySubclassedFrom(own))
								return own;
							if (own.IsImplicitlySubclassedFrom(other))
								return other;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Merges registry references into a dictionary keyed by name without regard to case. A
			/// filter of null keeps everything.
			/// </summary>
			internal IEnumerable<FacilityModel> CollectNamedMembers(Func<FacilityModel, bool> filter = null)
			{
				var combined = new Dictionary<string, FacilityModel>(StringComparer.OrdinalIgnoreCase);

				foreach (var entry in GetDefinitionRegistry().AllReferencesIncludingDefinitions)
				if (filter == null || filter(entry.Definition))
					combined[entry.Name] = entry.Definition;

				// Sibling references are added second, so they replace same-named entries from the
				// first pass; "Pump" and "PUMP" collide.
				foreach (var entry in GetDefinitionRegistry().SiblingReferences)
				if (filter == null || filter(entry.Definition))
					combined[entry.Name] = entry.Definition;

				// The dictionary is filled eagerly, and only its Values are returned, so the names
				// are dropped.
				return combined.Values;
			}

			/// <summary>
			/// Short form that forwards to CollectNamedMembers with a required filter.
			/// </summary>
			internal IEnumerable<FacilityModel> A(Func<FacilityModel, bool> filter) => CollectNamedMembers(filter);

			internal IEnumerable<FacilityModel> CollectMembersExcluding(FacilityModel scopeRestriction, Func<FacilityModel, bool> filter = null)
			{
				// The scope model is stored on the filter object before the query is built, and
				// IsOtherModelInState reads it.
				ExclusionFilter exclusion = new ExclusionFilter();
				exclusion.Model = scopeRestriction;
				// Where is deferred, so the exclusion test runs only when the result is
				// enumerated, on the already-merged set.
				return CollectNamedMembers(filter).Where(exclusion.IsOtherModelInState);
			}

			internal List<TokenDefinition> GetTokenBindings()
			{
				// Copies the token definitions into a new list, so the Add below does not change
				// the source collection.
				List<TokenDefinition> bindings = new List<TokenDefinition>(GetTokenDefinitions());
				// The definition resolved from HXo is always appended last, after the copied
				// entries.
				bindings.Add(TokenDefinition.Resolve(HXo));
				return bindings;
			}
		#endregion Helper methods
	}
}
