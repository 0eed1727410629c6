/*
 * Holds the small callback objects that ProjectController's commands hand out as delegates.
 * DelegateCache gathers one-line callbacks: getters and setters for a SceneView's display options,
 * type tests on model objects, trace setters on an ExperimentRunner, and builders of
 * CommandMenuItem entries. Each closure class below captures the controller plus either a
 * CommandItem or a fixed value. Its Apply writes one property of one object through
 * GetProjectContext().HUX.ChangeValue, passing a label, the object's current value, the new value
 * and a setter. Handler closures let an Action on one concrete type run over IPositionedObject
 * values, and the refresh closures push an execution scope before raising the run-state event.
 */
using AgentModel;
using AgentPopulations;
using App.Adapters2;
using App.Commands;
using App.Containers;
using App.Drawing;
using App.Experimentation;
using App.Facility;
using App.Gauges;
using App.Model;
using App.Model2;
using App.ModelHelper;
using App.Tables;
using App.Tokens;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Displays;
using Editing;
using Presentation;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using EvlaRex;
using StepDefinitions;
using ValueProviders;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using App.Links;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;

namespace Commands
{
	internal sealed partial class ProjectController : IDisposable
	{
		private sealed partial class DelegateCache
		{
			// The view-option callbacks under the names the enable handlers use (each option has a
			// setter, a getter and a checked-state getter, in that order).
			internal bool I(SceneView oa) => IsPolylineArrowsEnabled(oa);

			internal bool i(SceneView oa) => IsPolylineArrowsChecked(oa);

			internal void e(SceneView oa, bool ob) => ApplyNodesVisible(oa, ob);

			internal bool j(SceneView oa) => IsNodesVisibleChecked(oa);

			internal bool k(SceneView oa) => IsQueuesVisibleChecked(oa);

			/// <summary>
			/// L and l both end in GetLinksVisible, so the links item reports enabled exactly when
			/// it reports checked.
			/// </summary>
			internal bool L(SceneView oa) => IsLinksVisibleEnabled(oa);

			internal bool l(SceneView oa) => IsLinksVisibleChecked(oa);

			internal void G(SceneView oa, bool ob) => ApplyStatusObjectsVisible(oa, ob);

			internal bool M(SceneView oa) => IsStatusObjectsVisibleEnabled(oa);

			internal bool m(SceneView oa) => IsStatusObjectsVisibleChecked(oa);

			internal void g(SceneView oa, bool ob) => ApplyButtonsVisible(oa, ob);

			internal bool N(SceneView oa) => IsButtonsVisibleEnabled(oa);

			internal bool n(SceneView oa) => IsButtonsVisibleChecked(oa);

			internal void H(SceneView oa, bool ob) => ApplyShadowsVisible(oa, ob);

			internal bool O(SceneView oa) => IsShadowsVisibleEnabled(oa);

			internal bool o(SceneView oa) => IsShadowsVisibleChecked(oa);

			internal void h(SceneView oa, bool ob) => ApplySsaoEnabled(oa, ob);

			internal bool P(SceneView oa) => IsSsaoOn(oa);

			internal bool p(SceneView oa) => IsSsaoChecked(oa);

			/// <summary>
			/// Second overload of I, told apart from the getter above only by the extra bool:
			/// I(view) reads polyline arrows, I(view, flag) sets object display.
			/// </summary>
			internal void I(SceneView oa, bool ob) => ApplyObjectDisplayEnabled(oa, ob);

			internal bool Q(SceneView oa) => IsObjectDisplayOn(oa);

			internal bool q(SceneView oa) => IsObjectDisplayChecked(oa);

			/// <summary>
			/// For every option in this group, the enabled and checked getters call the same
			/// SceneView getter, so the two answers never differ for one view.
			/// </summary>
			internal bool IsPolylineArrowsEnabled(SceneView oa)
			{
				return oa.GetPolylineArrows();
			}

			internal bool IsPolylineArrowsChecked(SceneView oa)
			{
				return oa.GetPolylineArrows();
			}

			internal void ApplyNodesVisible(SceneView oa, bool ob)
			{
				oa.SetNodesVisible(ob);
			}

			/// <summary>
			/// Reads node visibility through GetNodesVisible, the same value IsNodesVisibleChecked
			/// returns.
			/// </summary>
			internal bool IsVisible(SceneView oa)
			{
				return oa.GetNodesVisible();
			}

			internal bool IsNodesVisibleChecked(SceneView oa)
			{
				return oa.GetNodesVisible();
			}

			/// <summary>
			/// SetVisible writes queue visibility and IsLocked reads it; neither touches any lock
			/// state, whatever the names suggest.
			/// </summary>
			internal void SetVisible(SceneView oa, bool ob)
			{
				oa.SetQueuesVisible(ob);
			}

			internal bool IsLocked(SceneView oa)
			{
				return oa.GetQueuesVisible();
			}

			internal bool IsQueuesVisibleChecked(SceneView oa)
			{
				return oa.GetQueuesVisible();
			}

			/// <summary>
			/// SetLocked writes link visibility, the value that IsLinksVisibleEnabled and
			/// IsLinksVisibleChecked below read back.
			/// </summary>
			internal void SetLocked(SceneView oa, bool ob)
			{
				oa.SetLinksVisible(ob);
			}

			internal bool IsLinksVisibleEnabled(SceneView oa)
			{
				return oa.GetLinksVisible();
			}

			internal bool IsLinksVisibleChecked(SceneView oa)
			{
				return oa.GetLinksVisible();
			}

			internal void ApplyStatusObjectsVisible(SceneView oa, bool ob)
			{
				oa.SetStatusObjectsVisible(ob);
			}

			internal bool IsStatusObjectsVisibleEnabled(SceneView oa)
			{
				return oa.GetStatusObjectsVisible();
			}

			internal bool IsStatusObjectsVisibleChecked(SceneView oa)
			{
				return oa.GetStatusObjectsVisible();
			}

			internal void ApplyButtonsVisible(SceneView oa, bool ob)
			{
				oa.SetButtonsVisible(ob);
			}

			internal bool IsButtonsVisibleEnabled(SceneView oa)
			{
				return oa.GetButtonsVisible();
			}

			internal bool IsButtonsVisibleChecked(SceneView oa)
			{
				return oa.GetButtonsVisible();
			}

			internal void ApplyShadowsVisible(SceneView oa, bool ob)
			{
				oa.SetShadowsVisible(ob);
			}

			internal bool IsShadowsVisibleEnabled(SceneView oa)
			{
				return oa.GetShadowsVisible();
			}

			internal bool IsShadowsVisibleChecked(SceneView oa)
			{
				return oa.GetShadowsVisible();
			}

			internal void ApplySsaoEnabled(SceneView oa, bool ob)
			{
				oa.SetSsaoEnabled(ob);
			}

			internal bool IsSsaoOn(SceneView oa)
			{
				return oa.GetSsaoEnabled();
			}

			internal bool IsSsaoChecked(SceneView oa)
			{
				return oa.GetSsaoEnabled();
			}

			internal void ApplyObjectDisplayEnabled(SceneView oa, bool ob)
			{
				oa.SetObjectDisplayEnabled(ob);
			}

			internal bool IsObjectDisplayOn(SceneView oa)
			{
				return oa.GetObjectDisplayEnabled();
			}

			internal bool IsObjectDisplayChecked(SceneView oa)
			{
				return oa.GetObjectDisplayEnabled();
			}

			/// <summary>
			/// Builds an AnimationInfo from the tuple in order, Item1 as the int and Item2 as the
			/// string; a null tuple throws on the Item1 access.
			/// </summary>
			internal AnimationInfo CreateAnimationInfo(Tuple<int, string> oa)
			{
				return new AnimationInfo(oa.Item1, oa.Item2);
			}

			/// <summary>
			/// True for any positioned object that implements IPathSegment; a null argument gives
			/// false because an is test on null is false.
			/// </summary>
			internal bool IsAKaObject(IPositionedObject oa)
			{
				return oa is IPathSegment;
			}

			/// <summary>
			/// r is the alias under which the node-settings test is handed out.
			/// </summary>
			internal bool r(IPositionedObject oa) => IsNodeSettingsItem(oa);

			/// <summary>
			/// The is test runs first and &amp;&amp; short-circuits, so the as cast cannot yield
			/// null here; the object counts only when its Cm() result is a FacilityNode.
			/// </summary>
			internal bool IsNodeSettingsItem(IPositionedObject oa)
			{
				return oa is ChartSettings && (oa as ChartSettings).Cm() is FacilityNode;
			}

			/// <summary>
			/// &amp;&amp; binds tighter than ||, so this reads as AgentDefinition, or
			/// FixedDefinition that is neither LinkElement nor NodeObject. An AgentDefinition
			/// passes without the other checks; a FixedDefinition that is also a LinkElement gives
			/// false.
			/// </summary>
			internal bool IsFilteredObject(FacilityModel oa)
			{
				return oa is AgentDefinition || oa is FixedDefinition && !(oa is LinkElement) && !(oa is NodeObject);
			}

			/// <summary>
			/// SetRunFlag switches tracing; SetTraceType and ApplyTraceType below both forward to
			/// the runner's SetTraceType, so either gives the same effect.
			/// </summary>
			internal void SetRunFlag(ExperimentRunner oa, bool ob)
			{
				oa.SetTraceOn(ob);
			}

			internal void SetTraceType(ExperimentRunner oa, ExperimentRunner.TraceType ob)
			{
				oa.SetTraceType(ob);
			}

			internal void ApplyTraceType(ExperimentRunner oa, ExperimentRunner.TraceType ob)
			{
				oa.SetTraceType(ob);
			}

			/// <summary>
			/// SetRunOption forwards the flag to SetTraceResolveTableRow.
			/// </summary>
			internal void SetRunOption(ExperimentRunner oa, bool ob)
			{
				oa.SetTraceResolveTableRow(ob);
			}

			internal void AssignFixedInstance(FixedDefinition oa, VolumetricEntityElement ob)
			{
				oa.SetFixedInstance(ob);
			}

			/// <summary>
			/// Returns its argument unchanged, so it can stand wherever a bool-to-bool delegate is
			/// required.
			/// </summary>
			internal bool PassThroughFlag(bool oa)
			{
				return oa;
			}

			/// <summary>
			/// Each call writes through a newly created ModelWriter instead of sharing one across
			/// calls.
			/// </summary>
			internal void WriteImageList(ImageList2 oa, XmlWriter writer)
			{
				oa.WriteXml(writer, new ModelWriter());
			}

			/// <summary>
			/// The three name setters assign Name directly, without going through HUX.ChangeValue
			/// as the closures below do.
			/// </summary>
			internal void SetSteeringModelName(FreeSpaceSteeringModel oa, string ob)
			{
				oa.Name = ob;
			}

			internal void SetRunnerName(ExperimentRunner oa, string ob)
			{
				oa.Name = ob;
			}

			internal void SetExperimentName(Experiment2 oa, string ob)
			{
				oa.Name = ob;
			}

			/// <summary>
			/// Companion test for FormatInstanceWithParent, which dereferences Parent and throws on
			/// an instance whose Parent is null.
			/// </summary>
			internal bool HasParent(ObjectInstance oa)
			{
				return oa.Parent != null;
			}

			/// <summary>
			/// LocalizedStrings.KA() supplies the format; the instance name is argument 0 and the
			/// parent's name argument 1.
			/// </summary>
			internal string FormatInstanceWithParent(ObjectInstance oa)
			{
				return string.Format(LocalizedStrings.KA(), oa.InstanceName, oa.Parent.Name);
			}

			/// <summary>
			/// Returns its argument unchanged, serving as an identity delegate for strings.
			/// </summary>
			internal string PassThroughLabel(string oa)
			{
				return oa;
			}

			internal bool IsRecordLocked(ElementRecord oa)
			{
				return oa.IsLocked;
			}

			/// <summary>
			/// A record counts as changed when either flag holds; being modified alone or a version
			/// change alone is enough.
			/// </summary>
			internal bool IsRecordChanged(ElementRecord oa)
			{
				return oa.IsModified || oa.HasVersionChanged;
			}

			/// <summary>
			/// Tuple equality is structural, so two records with the same Id2, OriginalVersion,
			/// Name and Version give equal keys with equal hashes; a different Version alone gives
			/// a distinct key.
			/// </summary>
			internal Tuple<Guid, int, string, int> ToRecordKey(ElementRecord oa)
			{
				return Tuple.Create(oa.Id2, oa.OriginalVersion, oa.Name, oa.Version);
			}

			/// <summary>
			/// GetReferenceName and GetReferenceKey both return Name, so two references with the
			/// same name share a key.
			/// </summary>
			internal string GetReferenceName(ReferenceItem oa)
			{
				return oa.Name;
			}

			internal FacilityModel GetReferenceOwner(ReferenceItem oa)
			{
				return oa.Owner;
			}

			internal string GetReferenceKey(ReferenceItem oa)
			{
				return oa.Name;
			}

			internal bool IsReferenceChanged(ReferenceItem oa)
			{
				return oa.HasReferenceChanged;
			}

			/// <summary>
			/// IsReferenced and IsUnreferenced are exact negations over Referenced, so each
			/// reference falls into exactly one of the two groups; the owner getters after each
			/// return the same Owner.
			/// </summary>
			internal bool IsReferenced(ReferenceItem oa)
			{
				return oa.Referenced;
			}

			internal FacilityModel GetOwnerOfReferenced(ReferenceItem oa)
			{
				return oa.Owner;
			}

			internal bool IsUnreferenced(ReferenceItem oa)
			{
				return !oa.Referenced;
			}

			internal FacilityModel GetOwnerOfUnreferenced(ReferenceItem oa)
			{
				return oa.Owner;
			}

			internal string GetAgentName(AgentInstance oa)
			{
				return oa.Name;
			}

			/// <summary>
			/// Agent entries carry the SelectEntityList command with the agent itself as the item's
			/// payload.
			/// </summary>
			internal CommandMenuItem CreateEntityListItem(AgentInstance oa)
			{
				return new CommandMenuItem(oa.Name, DorvetecCommand.SelectEntityList, oa);
			}

			internal FacilityModel GetEntryDefinition(ReferenceStore.ReferenceEntry oa)
			{
				return oa.Definition;
			}

			/// <summary>
			/// Negates IsRootClass, keeping every model that is not a root class.
			/// </summary>
			internal bool IsNotRootClass(FacilityModel oa)
			{
				return !oa.IsRootClass();
			}

			internal string GetFacilityModelName(FacilityModel oa)
			{
				return oa.Name;
			}

			/// <summary>
			/// Object-type entries use SelectObjectListType with the model as payload; step entries
			/// below use the same command with the step definition.
			/// </summary>
			internal CommandMenuItem CreateObjectListItem(FacilityModel oa)
			{
				return new CommandMenuItem(oa.Name, DorvetecCommand.SelectObjectListType, oa);
			}

			internal IEnumerable<StepBase> GetSteps(ProcessElement oa)
			{
				return oa.Steps();
			}

			/// <summary>
			/// The as cast gives null when the step's definition is not a Step2.
			/// </summary>
			internal Step2 GetStepDefinition(StepBase oa)
			{
				return oa.definition as Step2;
			}

			/// <summary>
			/// Drops begin and end steps; a null argument yields true, since is tests on null are
			/// false.
			/// </summary>
			internal bool IsNotBeginOrEndStep(Step2 oa)
			{
				return !(oa is BeginStep) && !(oa is EndStep);
			}

			internal string GetStepName(Step2 oa)
			{
				return oa.Name;
			}

			internal CommandMenuItem CreateStepListItem(Step2 oa)
			{
				return new CommandMenuItem(oa.Name, DorvetecCommand.SelectObjectListType, oa);
			}

			/// <summary>
			/// IsPathSegmentFlagSet and IsPathSegmentFlagChecked both read IsFlagged, so a flagged
			/// segment is both set and checked.
			/// </summary>
			internal bool IsPathSegmentFlagSet(IPathSegment oa)
			{
				return oa.IsFlagged();
			}

			internal void SetPathSegmentFlag(IPathSegment oa, bool ob)
			{
				oa.SetFlagged(ob);
			}

			internal bool IsPathSegmentFlagChecked(IPathSegment oa)
			{
				return oa.IsFlagged();
			}
		}

		/// <summary>
		/// Run uses both fields with no null check, so Owner and Refresher must be assigned before
		/// the delegate fires; Push completes before any run-state listener runs.
		/// </summary>
		private sealed class RefreshOnSelectionClosure
		{
			public ProjectController Owner;
			public CommandManager.ExecutionScope Refresher;

			internal void Run()
			{
				Refresher.Push();
				Owner.RaiseRunStateChanged();
			}
		}

		/// <summary>
		/// The progress callback of the training-data run, shaped as the selection-driven edits'
		/// closure: the command scope is pushed before the run-state event is raised.
		/// </summary>
		private sealed class LockReleaser
		{
			/// <summary>
			/// Finish repeats the refresh closures' two steps in the same order, and both fields
			/// must be set before it is called.
			/// </summary>
			public ProjectController Owner;
			public CommandManager.ExecutionScope Lock;

			internal void Finish()
			{
				Lock.Push();
				Owner.RaiseRunStateChanged();
			}
		}

		/// <summary>
		/// The as cast hands the handler null for any object that is not a StatusChart2 instead of
		/// throwing.
		/// </summary>
		private sealed class AkcHandlerClosure
		{
			public Action<StatusChart2> Handler;

			internal void Invoke3(IPositionedObject oa)
			{
				Handler(oa as StatusChart2);
			}
		}

		/// <summary>
		/// Apply takes the chart's current title as the old value and the command's current value,
		/// passed through Owner.ToStringOrEmpty, as the new one; the lambda calls SetTitle.
		/// </summary>
		private sealed class TitleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart2>(oa, "title", oa.GetTitle(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetTitle(value));
			}
		}

		private sealed class StyleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart2>(oa, "style", oa.GetLook(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetLook(value));
			}

			internal void A(StatusChart2 oa) => Apply(oa);
			/// <summary>
			/// These ref-returning members return the captured fields by reference, so assigning
			/// through ebV replaces Source itself rather than a copy.
			/// </summary>
			internal ref CommandItem ebV => ref Source;
			internal ref ProjectController ebu => ref Owner;
		}

		/// <summary>
		/// Unlike the CommandItem-bound closures, this one carries a fixed bool captured when the
		/// closure is built.
		/// </summary>
		private sealed class LegendVisibilityClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(StatusChart2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, StatusChart2>(oa, "legend visibility", oa.GetShowLegend(), Value, (_, value) => _.SetShowLegend(value));
			}

			internal void A(StatusChart2 oa) => Apply(oa);
			internal ref bool ebW => ref Value;
			internal ref ProjectController ebv => ref Owner;
		}

		/// <summary>
		/// Value goes straight to SetHideZeroValuesInLegend with GetHideZeroValuesInLegend as the
		/// old value: Value true calls SetHideZeroValuesInLegend(true), whatever the label text
		/// says.
		/// </summary>
		private sealed class ShowZeroLegendClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(StatusChart2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, StatusChart2>(oa, "show zero values in legend", oa.GetHideZeroValuesInLegend(), Value, (_, value) => _.SetHideZeroValuesInLegend(value));
			}

			internal void A(StatusChart2 oa) => Apply(oa);
			internal ref bool ebX => ref Value;
			internal ref ProjectController ebw => ref Owner;
		}

		/// <summary>
		/// Text scale is a float here; the numeric display's version below uses double.
		/// </summary>
		private sealed class TextScaleClosure
		{
			public ProjectController Owner;
			public float Value;

			internal void Apply(StatusChart2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<float, StatusChart2>(oa, "text scale", oa.GetTextScale(), Value, (_, value) => _.SetTextScale(value));
			}

			internal void A(StatusChart2 oa) => Apply(oa);
			internal ref float ebY => ref Value;
			internal ref ProjectController ebx => ref Owner;
		}

		/// <summary>
		/// Same push-then-raise order as the other refresh closures, captured for the bar-chart
		/// edits.
		/// </summary>
		private sealed class RefreshOnSelectionAkaClosure
		{
			public ProjectController Owner;
			public CommandManager.ExecutionScope Refresher;

			internal void Run()
			{
				Refresher.Push();
				Owner.RaiseRunStateChanged();
			}
		}

		/// <summary>
		/// Casts with as, so objects that are not StatusChartBar arrive at the handler as null.
		/// </summary>
		private sealed class AkaHandlerClosure
		{
			public Action<StatusChartBar> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as StatusChartBar);
			}

			internal void A(IPositionedObject oa) => Invoke(oa);
			internal ref Action<StatusChartBar> ebz => ref Handler;
		}

		/// <summary>
		/// The StatusChartBar closures mirror the StatusChart2 ones: each reads the bar chart's
		/// current value and writes the new one through its own Set method.
		/// </summary>
		private sealed class AkaTitleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChartBar>(oa, "title", oa.GetTitle(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetTitle(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCA => ref Owner;
			internal ref CommandItem eCa => ref Source;
		}

		/// <summary>
		/// The label comes from the command's current value through ToStringOrEmpty, and
		/// SetXAxisLabel is the setter passed along.
		/// </summary>
		private sealed class AkaXAxisLabelClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChartBar>(oa, "x-axis label", oa.GetXAxisLabel(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetXAxisLabel(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCB => ref Owner;
			internal ref CommandItem eCb => ref Source;
		}

		private sealed class AkaYAxisLabelClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChartBar>(oa, "y-axis label", oa.GetYAxisLabel(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetYAxisLabel(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCC => ref Owner;
			internal ref CommandItem eCc => ref Source;
		}

		private sealed class AkaStyleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChartBar>(oa, "style", oa.GetLook(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetLook(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCD => ref Owner;
			internal ref CommandItem eCd => ref Source;
		}

		private sealed class AkaLegendVisibilityClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, StatusChartBar>(oa, "legend visibility", oa.GetShowLegend(), Value, (_, value) => _.SetShowLegend(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCE => ref Owner;
			internal ref bool eCe => ref Value;
		}

		private sealed class AkaTextScaleClosure
		{
			public ProjectController Owner;
			public float Value;

			internal void Apply(StatusChartBar oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<float, StatusChartBar>(oa, "text scale", oa.GetTextScale(), Value, (_, value) => _.SetTextScale(value));
			}

			internal void A(StatusChartBar oa) => Apply(oa);
			internal ref ProjectController eCF => ref Owner;
			internal ref float eCf => ref Value;
		}

		/// <summary>
		/// Adapts an Action&lt;StatusChart&gt; to IPositionedObject; non-StatusChart objects reach
		/// the handler as null.
		/// </summary>
		private sealed class AkDHandlerClosure
		{
			public Action<StatusChart> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as StatusChart);
			}

			internal void A(IPositionedObject oa) => Invoke(oa);
			internal ref Action<StatusChart> eCG => ref Handler;
		}

		private sealed class AkDStyleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart>(oa, "style", oa.GetLook(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetLook(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCH => ref Source;
			internal ref ProjectController eCg => ref Owner;
		}

		private sealed class AkDTitleBindingClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart>(oa, "title", oa.GetTitle(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetTitle(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCI => ref Source;
			internal ref ProjectController eCh => ref Owner;
		}

		private sealed class AkDXAxisLabelClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart>(oa, "x-axis label", oa.GetXAxisLabel(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetXAxisLabel(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCJ => ref Source;
			internal ref ProjectController eCi => ref Owner;
		}

		private sealed class AkDYAxisLabelClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, StatusChart>(oa, "y-axis label", oa.GetYAxisLabel(), Owner.ToStringOrEmpty(Source.GetCurrentValue()), (_, value) => _.SetYAxisLabel(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCK => ref Source;
			internal ref ProjectController eCj => ref Owner;
		}

		/// <summary>
		/// A null current value becomes 0; otherwise the boxed value is unboxed to int, so a boxed
		/// 30 gives 30, while a boxed long or string makes the cast throw. GetCurrentValue is
		/// called twice.
		/// </summary>
		private sealed class AkDTimeRangeClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<int, StatusChart>(oa, "time range", oa.GetRangeInterval(), Source.GetCurrentValue() != null ? (int)Source.GetCurrentValue() : 0, (_, value) => _.SetRangeInterval(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCL => ref Source;
			internal ref ProjectController eCk => ref Owner;
		}

		/// <summary>
		/// The current value's text form goes through UnitConverter.A with UnitType.Time into the
		/// int that SetRangeUnit takes; a null current value throws at ToString.
		/// </summary>
		private sealed class AkDTimeScaleClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<int, StatusChart>(oa, "time scale", oa.GetRangeUnit(), UnitConverter.A(UnitType.Time, Source.GetCurrentValue().ToString(), false), (_, value) => _.SetRangeUnit(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref CommandItem eCM => ref Source;
			internal ref ProjectController eCl => ref Owner;
		}

		/// <summary>
		/// Same push-then-raise order, captured for the StatusChart edits.
		/// </summary>
		private sealed class RefreshOnSelectionAkDClosure
		{
			public ProjectController Owner;
			public CommandManager.ExecutionScope Refresher;

			internal void Run()
			{
				Refresher.Push();
				Owner.RaiseRunStateChanged();
			}
		}

		/// <summary>
		/// Captures a float fixed when the closure is built, unlike the CommandItem-bound closures
		/// for the same chart type.
		/// </summary>
		private sealed class AkDTextScaleClosure
		{
			public ProjectController Owner;
			public float Value;

			internal void Apply(StatusChart oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<float, StatusChart>(oa, "text scale", oa.GetTextScale(), Value, (_, value) => _.SetTextScale(value));
			}

			internal void A(StatusChart oa) => Apply(oa);
			internal ref float eCO => ref Value;
			internal ref ProjectController eCn => ref Owner;
		}

		/// <summary>
		/// Casts to StackedBarObject with as; other objects arrive at the handler as null.
		/// </summary>
		private sealed class AkEHandlerClosure
		{
			public Action<StackedBarObject> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as StackedBarObject);
			}

			internal void A(IPositionedObject oa) => Invoke(oa);
			internal ref Action<StackedBarObject> eCo => ref Handler;
		}

		/// <summary>
		/// The three stacked-bar closures each carry one enum value and write it through the
		/// matching Set method, with the current Get value as the old one.
		/// </summary>
		private sealed class StackedBarShapeClosure
		{
			public ProjectController Owner;
			public StackedBarShape Value;

			internal void Apply(StackedBarObject oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<StackedBarShape, StackedBarObject>(oa, "shape", oa.GetShape(), Value, (_, value) => _.SetShape(value));
			}

			internal void A(StackedBarObject oa) => Apply(oa);
			internal ref ProjectController eCP => ref Owner;
			internal ref StackedBarShape eCp => ref Value;
		}

		private sealed class StackedBarScaleTypeClosure
		{
			public ProjectController Owner;
			public StackedBarScaleType Value;

			internal void Apply(StackedBarObject oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<StackedBarScaleType, StackedBarObject>(oa, "scale type", oa.GetScaleType(), Value, (_, value) => _.SetScaleType(value));
			}

			internal void A(StackedBarObject oa) => Apply(oa);
			internal ref ProjectController eCQ => ref Owner;
			internal ref StackedBarScaleType eCq => ref Value;
		}

		private sealed class StackedBarFloorDisplayClosure
		{
			public ProjectController Owner;
			public StackedBarFloorDisplayType Value;

			internal void Apply(StackedBarObject oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<StackedBarFloorDisplayType, StackedBarObject>(oa, "floor display", oa.GetFloorDisplayType(), Value, (_, value) => _.SetFloorDisplayType(value));
			}

			internal void A(StackedBarObject oa) => Apply(oa);
			internal ref ProjectController eCR => ref Owner;
			internal ref StackedBarFloorDisplayType eCr => ref Value;
		}

		/// <summary>
		/// Casts to NumericDisplay with as; other objects reach the handler as null.
		/// </summary>
		private sealed class AKyHandlerClosure
		{
			public Action<NumericDisplay> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as NumericDisplay);
			}

			internal void A(IPositionedObject oa) => Invoke(oa);
			internal ref Action<NumericDisplay> eCS => ref Handler;
		}

		private sealed class AKyTextScaleClosure
		{
			public ProjectController Owner;
			public double Value;

			/// <summary>
			/// Passes the setter held on DelegateCache.Instance, SetNumericValue, instead of a
			/// lambda, with the display's current text scale as the old value.
			/// </summary>
			internal void Apply(NumericDisplay oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<double, NumericDisplay>(oa, "text scale", oa.GetTextScale(), Value, DelegateCache.Instance.SetNumericValue);
			}

			internal void A(NumericDisplay oa) => Apply(oa);
			internal ref double eCT => ref Value;
			internal ref ProjectController eCs => ref Owner;
		}

		/// <summary>
		/// Casts to FloorLabel with as; other objects arrive as null.
		/// </summary>
		private sealed class AkdHandlerClosure
		{
			public Action<FloorLabel> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as FloorLabel);
			}
		}

		/// <summary>
		/// Add appends to Items, which must be assigned before the first Add; Apply writes the same
		/// Text to whichever label it receives.
		/// </summary>
		private sealed class AkdTextListClosure
		{
			public ProjectController Owner;
			public List<FloorLabel> Items;
			public string Text;

			internal void Add(FloorLabel oa)
			{
				Items.Add(oa);
			}

			internal void Apply(FloorLabel oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, FloorLabel>(oa, "text", oa.GetText(), Text, (_, value) => _.SetText(value));
			}
		}

		/// <summary>
		/// The int is written through SetCharsPerLine with GetCharsPerLine as the old value.
		/// </summary>
		private sealed class AkdLabelWidthClosure
		{
			public ProjectController Owner;
			public int Value;

			internal void Apply(FloorLabel oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<int, FloorLabel>(oa, "label character width", oa.GetCharsPerLine(), Value, (_, value) => _.SetCharsPerLine(value));
			}
		}

		/// <summary>
		/// Same push-then-raise order, captured for the floor-label edits.
		/// </summary>
		private sealed class RefreshOnSelectionAkdClosure
		{
			public ProjectController Owner;
			public CommandManager.ExecutionScope Refresher;

			internal void Run()
			{
				Refresher.Push();
				Owner.RaiseRunStateChanged();
			}
		}

		private sealed class AkdBackgroundColorClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			/// <summary>
			/// The boxed Color is unboxed, ToArgb packs it as a signed int and the cast
			/// reinterprets the bits: Color.Red gives -65536, stored as 4294901760. A null current
			/// value throws on unboxing.
			/// </summary>
			internal void Apply(FloorLabel oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<uint, FloorLabel>(oa, "background color", oa.GetBackColor(), (uint)((Color)Source.GetCurrentValue()).ToArgb(), (_, value) => _.SetBackColor(value));
			}
		}

		/// <summary>
		/// Carries a RichLabelDefaultFont value and writes it through SetDefaultFont.
		/// </summary>
		private sealed class AkdDefaultFontClosure
		{
			public ProjectController Owner;
			public RichLabelDefaultFont Value;

			internal void Apply(FloorLabel oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<RichLabelDefaultFont, FloorLabel>(oa, "default font", oa.GetDefaultFont(), Value, (_, value) => _.SetDefaultFont(value));
			}
		}

		/// <summary>
		/// Casts to QueueShape with as; other objects arrive as null.
		/// </summary>
		private sealed class AHHHandlerClosure
		{
			public Action<QueueShape> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as QueueShape);
			}
		}

		private sealed class QueueAlignmentClosure
		{
			public ProjectController Owner;
			public QueueShape.AlignmentType Value;

			internal void Apply(QueueShape oa)
			{
				// The alignment enum is nested in QueueShape and is shared with the queue-set edit below.
				Owner.GetProjectContext().HUX.ChangeValue<QueueShape.AlignmentType, QueueShape>(oa, "queue alignment", oa.GetAlignment(), Value, DelegateCache.Instance.SetAlignment);
			}
		}

		/// <summary>
		/// Add appends each queue to Items, which must already hold a list.
		/// </summary>
		private sealed class AHHListClosure
		{
			public List<QueueShape> Items;

			internal void Add(QueueShape oa)
			{
				Items.Add(oa);
			}
		}

		/// <summary>
		/// Reads GetNoShift as the old value and writes through
		/// DelegateCache.Instance.SetAlignmentFlag.
		/// </summary>
		private sealed class NoShiftClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(QueueShape oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, QueueShape>(oa, "no shift", oa.GetNoShift(), Value, DelegateCache.Instance.SetAlignmentFlag);
			}
		}

		/// <summary>
		/// Reads GetMatchAnimationSpeed as the old value and writes through
		/// DelegateCache.Instance.SetAlignmentLocked.
		/// </summary>
		private sealed class MatchAnimationSpeedClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(QueueShape oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, QueueShape>(oa, "match animation speed of attached object", oa.GetMatchAnimationSpeed(), Value, DelegateCache.Instance.SetAlignmentLocked);
			}
		}

		/// <summary>
		/// Casts to QueueSetLabel with as; other objects arrive as null.
		/// </summary>
		private sealed class AjyHandlerClosure
		{
			public Action<QueueSetLabel> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as QueueSetLabel);
			}
		}

		private sealed class QueueSetAlignmentClosure
		{
			public ProjectController Owner;
			public QueueShape.AlignmentType Value;

			internal void Apply(QueueSetLabel oa)
			{
				// Uses QueueShape.AlignmentType, so queue sets and queues share the same alignment
				// values.
				Owner.GetProjectContext().HUX.ChangeValue<QueueShape.AlignmentType, QueueSetLabel>(oa, "queue set alignment", oa.GetAlignment(), Value, DelegateCache.Instance.SetLabelAlignment);
			}
		}

		/// <summary>
		/// Collects queue set labels into Items, which must already hold a list.
		/// </summary>
		private sealed class AjyListClosure
		{
			public List<QueueSetLabel> Items;

			internal void Add(QueueSetLabel oa)
			{
				Items.Add(oa);
			}
		}

		/// <summary>
		/// Same shape as NoShiftClosure, but for queue set labels, with
		/// DelegateCache.Instance.SetLabelWrapped as the setter.
		/// </summary>
		private sealed class AjyNoShiftClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(QueueSetLabel oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, QueueSetLabel>(oa, "no shift", oa.GetNoShift(), Value, DelegateCache.Instance.SetLabelWrapped);
			}
		}

		/// <summary>
		/// Casting to an interface with as lets every positioned object that implements
		/// IDisplayStyled through; others arrive as null.
		/// </summary>
		private sealed class ZoHandlerClosure
		{
			public Action<IDisplayStyled> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as IDisplayStyled);
			}
		}

		/// <summary>
		/// Objects that do not implement IHeightful reach the handler as null.
		/// </summary>
		private sealed class OSHandlerClosure
		{
			public Action<IHeightful> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as IHeightful);
			}
		}

		private sealed class HeightClosure
		{
			public ProjectController Owner;
			public float Value;

			internal void Apply(IHeightful oa)
			{
				// The float Value widens to double for ChangeValue<double>: 2.5f stays 2.5, while
				// 0.1f becomes 0.10000000149011612.
				Owner.GetProjectContext().HUX.ChangeValue<double, IHeightful>(oa, "height", oa.Height, Value, (_, value) => _.Height = value);
			}
		}

		private sealed class LineWidthClosure
		{
			public ProjectController Owner;
			public double Value;

			internal void Apply(IDisplayStyled oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<double, IDisplayStyled>(oa, "line width", oa.LineWidth, Value, (_, value) => _.LineWidth = value);
			}
		}

		private sealed class LineStyleMatchClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			/// <summary>
			/// Checked test for a line-style command: true when the object's LineStyle equals the
			/// style LineStyleFromCommand maps the command to.
			/// </summary>
			internal bool Matches(IDisplayStyled oa)
			{
				return oa.LineStyle == Owner.LineStyleFromCommand(Source.GetCommand());
			}
		}

		private sealed class LineStyleClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(IDisplayStyled oa)
			{
				// Maps the command with the same LineStyleFromCommand call Matches uses, so after
				// Apply the command's checked test holds for that object.
				Owner.GetProjectContext().HUX.ChangeValue<LineStyle, IDisplayStyled>(oa, "line style", oa.LineStyle, Owner.LineStyleFromCommand(Source.GetCommand()), (_, value) => _.LineStyle = value);
			}
		}

		private sealed class EditingLockClosure
		{
			public ProjectController Owner;
			public bool Value;

			/// <summary>
			/// Works on any ILockable, writing EditsLocked through a lambda setter.
			/// </summary>
			internal void Apply(ILockable oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, ILockable>(oa, "editing lock", oa.EditsLocked, Value, (_, value) => _.EditsLocked = value);
			}
		}

		private sealed class ParentRotationLocationClosure
		{
			public ProjectController Owner;
			public bool Value;

			/// <summary>
			/// The two rotation closures write separate IRotationBehavior flags, one for location
			/// and one for orientation.
			/// </summary>
			internal void Apply(IRotationBehavior oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, IRotationBehavior>(oa, "parent rotation changes location", oa.ParentRotationChangesLocation, Value, (_, value) => _.ParentRotationChangesLocation = value);
			}
		}

		private sealed class ParentRotationOrientationClosure
		{
			public ProjectController Owner;
			public bool Value;

			internal void Apply(IRotationBehavior oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, IRotationBehavior>(oa, "parent rotation changes orientation", oa.ParentRotationChangesOrientation, Value, (_, value) => _.ParentRotationChangesOrientation = value);
			}
		}

		private sealed class ExternallyVisibleClosure
		{
			public ProjectController Owner;
			public bool Value;

			/// <summary>
			/// Works on any IExternalViewOption and writes UseInExternalView.
			/// </summary>
			internal void Apply(IExternalViewOption oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, IExternalViewOption>(oa, "externally visible", oa.UseInExternalView, Value, (_, value) => _.UseInExternalView = value);
			}
		}

		private sealed class QueueLineExternallyVisibleClosure
		{
			public ProjectController Owner;
			public bool Value;

			/// <summary>
			/// QueueShape-specific: reads GetExternallyVisible and writes through
			/// DelegateCache.Instance.SetAlignmentHidden.
			/// </summary>
			internal void Apply(QueueShape oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<bool, QueueShape>(oa, "queue line externally visible", oa.GetExternallyVisible(), Value, DelegateCache.Instance.SetAlignmentHidden);
			}
		}

		/// <summary>
		/// CircleGauge, LinearGauge2 and ILookSettings handlers cast with as; objects of other
		/// types arrive as null.
		/// </summary>
		private sealed class AkBHandlerClosure
		{
			public Action<CircleGauge> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as CircleGauge);
			}
		}

		private sealed class AkCHandlerClosure
		{
			public Action<LinearGauge2> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as LinearGauge2);
			}
		}

		private sealed class PLHandlerClosure
		{
			public Action<ILookSettings> Handler;

			internal void Invoke(IPositionedObject oa)
			{
				Handler(oa as ILookSettings);
			}
		}

		private sealed class GaugeStyleAkBClosure
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(CircleGauge oa)
			{
				// The current value is cast to string, so null passes through as null while any
				// non-string value throws InvalidCastException.
				Owner.GetProjectContext().HUX.ChangeValue<string, CircleGauge>(oa, "gauge style", oa.LookIndex, (string)Source.GetCurrentValue(), (_, value) => _.LookIndex = value);
			}

			internal void A(CircleGauge oa) => Apply(oa);
			internal ref ProjectController ecS => ref Owner;
			internal ref CommandItem ecs => ref Source;
		}

		/// <summary>
		/// Despite its name, Apply writes a LinearGauge2's LookIndex under the same "gauge style"
		/// label as the circle gauge closure.
		/// </summary>
		private sealed class CompositeNodeApplier
		{
			public ProjectController Owner;
			public CommandItem Source;

			internal void Apply(LinearGauge2 oa)
			{
				Owner.GetProjectContext().HUX.ChangeValue<string, LinearGauge2>(oa, "gauge style", oa.LookIndex, (string)Source.GetCurrentValue(), (_, value) => _.LookIndex = value);
			}

			internal void A(LinearGauge2 oa) => Apply(oa);
			internal ref ProjectController ecT => ref Owner;
			internal ref CommandItem ect => ref Source;
		}

		private sealed partial class FloatPropertyWriter
		{
			public ProjectController Binder;
			public float Value;

			/// <summary>Writes the value as the gauge's minimum, as one undoable change.</summary>
			internal void Apply(ILookSettings settings)
			{
				// nameof yields the label "MinimumValue", unlike the spaced phrases the other
				// closures pass.
				Binder.GetProjectContext().HUX.ChangeValue<float, ILookSettings>(settings, nameof(ILookSettings.MinimumValue), settings.MinimumValue, Value, DelegateCache.Instance.SetMinimumValue);
			}
		}

		private sealed class MaximumValueBinding
		{
			public ProjectController Binder;
			public float Value;

			/// <summary>Writes the value as the gauge's maximum, as one undoable change.</summary>
			internal void Apply(ILookSettings settings)
			{
				Binder.GetProjectContext().HUX.ChangeValue<float, ILookSettings>(settings, nameof(ILookSettings.MaximumValue), settings.MaximumValue, Value, DelegateCache.Instance.SetMaximumValue);
			}
		}

		private sealed class IntegerPropertyWriter
		{
			public ProjectController Binder;
			public int Value;

			/// <summary>Writes the value as the gauge's tick count, as one undoable change.</summary>
			internal void Apply(ILookSettings settings)
			{
				// The label here is "Ticks" from nameof, and the setter is
				// DelegateCache.Instance.SetTickCount.
				Binder.GetProjectContext().HUX.ChangeValue<int, ILookSettings>(settings, nameof(ILookSettings.Ticks), settings.Ticks, Value, DelegateCache.Instance.SetTickCount);
			}
		}

		private sealed class AnimateParkingBinding
		{
			public ProjectController Binder;
			public bool Animate;

			/// <summary>Turns the node's parking queue animation on or off, as one undoable change.</summary>
			internal void Apply(AgentModel.ChartSettings settings)
			{
				// The old value comes from DelegateCache.Instance.IsCopyableFlag(settings) and the
				// new one is written through SetCopyable.
				Binder.GetProjectContext().HUX.ChangeValue<bool, AgentModel.ChartSettings>(settings, "Animate parking queue", DelegateCache.Instance.IsCopyableFlag(settings), Animate, DelegateCache.Instance.SetCopyable);
			}
		}

		/// <summary>The merge command's checked test: the chart's node links are merged as the command says.</summary>
		private sealed class MergeTypeFilter
		{
			public EvlaRex.NodeLinkMergeType MergeType;

			internal bool Matches(AgentModel.ChartSettings settings)
			{
				// Compares enum values directly, so exactly one merge type matches a given chart.
				return settings.GetNodeLinkMergeType() == MergeType;
			}
		}

		private sealed class MergeTypeBinding
		{
			public ProjectController Binder;
			public EvlaRex.NodeLinkMergeType MergeType;

			/// <summary>Sets how the chart's node links merge, as one undoable change.</summary>
			internal void Apply(AgentModel.ChartSettings settings)
			{
				// Reads GetNodeLinkMergeType as the old value and writes MergeType through
				// DelegateCache.Instance.SetNodeLinkMergeType.
				Binder.GetProjectContext().HUX.ChangeValue<EvlaRex.NodeLinkMergeType, AgentModel.ChartSettings>(settings, "Node link merge type", settings.GetNodeLinkMergeType(), MergeType, DelegateCache.Instance.SetNodeLinkMergeType);
			}
		}
	}
}
