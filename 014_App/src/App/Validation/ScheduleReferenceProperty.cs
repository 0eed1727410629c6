/*
 * Validates and resolves a property whose text names a schedule. CompileValue clears the stored
 * schedule, then either returns null with nothing stored, returns an error message, or stores the
 * match found in the owning facility model. StringValue and GetObjectValue report that stored
 * schedule, and the grid editor edits the raw text through GetRawValue and SetRawValue.
 */
using System.Linq;

namespace App.Validation;

internal partial class ScheduleReferenceProperty : Bindings2.ErrorDetail, GridDataImport.IGridItemSource
{
    /// <summary>
    /// Set only by a successful CompileValue and cleared at the start of every compile, so it is
    /// null whenever the last compile failed or skipped the lookup.
    /// </summary>
    private ObjectRuntime.OK schedule;


    public ScheduleReferenceProperty(TW definition, Bindings2.ProcessItem item)
      : base(definition, item)
    {
    }


    public override object GetObjectValue => schedule;


    /// <summary>
    /// The as cast yields null instead of throwing when the resolved object is not an
    /// ObjectRuntime.OK; the overload below does the same.
    /// </summary>
    public ObjectRuntime.OK ResolveEntry(ObjectRuntime.IObjectRunContext context, global::App.Facility.ObjectRunSpace destination) => E(context, destination) as ObjectRuntime.OK;


    public ObjectRuntime.OK ResolveEntry(ObjectRuntime.IObjectRunContext context, global::App.Facility.ObjectRunSpace destination, global::App.Elements.ElementRunSpace result, int index) => base.A(context, destination, result, index) as ObjectRuntime.OK;


    public override void UpdateForNewPropertyDefinition() => eeP = BU().NullString;


    public override bool ShouldRecompileWhenGivenNewDefinition => true;


    public override string CompileValue()
    {
        ScheduleNameFilter filter = new ScheduleNameFilter();
        bB();
        schedule = null;
        filter.targetName = o(eeL);
        // When n(null) holds, the result depends only on RequiredValue: the MC message when it is
        // set, otherwise null, with the schedule left null.
        if (n(null))
        {
            return BU().RequiredValue ? ModelDefinitions.ErrorMessages.MC() : null;
        }

        if (A<TW>(filter.targetName, gfg.DKI))
        {
            return null;
        }

        Dorvetec.ScheduleType scheduleType = ((TW)BU()).TypeOfSchedule;
        global::App.Facility.FacilityModel container = ees;
        if (container != null)
        {
            FilterContext context = new FilterContext();
            context.filter = filter;
            // Holds the first SH entry whose Name passes ExtensionMatcher; the Sh lookup below
            // uses its own MatchesEntry result first and falls back to this entry.
            context.firstMatch = Configuration.mT.A(container.CB().A()).FirstOrDefault(new System.Func<TempDirectories.SH, bool>(context.filter.MatchesName));
            ObjectRuntime.OK match = Configuration.mT.A(container.CB().B()).FirstOrDefault(new System.Func<TempDirectories.Sh, bool>(context.MatchesEntry)) ?? (ObjectRuntime.OK)context.firstMatch;
            ObjectRuntime.OK found = match;
            // A match is stored only when TypeOfSchedule is the default value; any other type, or
            // no match at all, returns the ES message.
            if (scheduleType == default(Dorvetec.ScheduleType) && found != null)
            {
                schedule = found;
                return null;
            }

            return ModelDefinitions.ErrorMessages.ES();
        }

        // Reached only when there is no facility model to search.
        return ModelDefinitions.ErrorMessages.Er();
    }


    public override PropertyGrid.PropertyGridItem GetGridItemProperties(Bindings2.PropertyTarget target)
    {
        return new PropertyGrid.PropertyGridItem(BU().Name, BU().GetCategory(target), eeP, b(target), Dorvetec.PropertyGridFeel.editlist, BU().GetDisplayName(target), BU().GetDescription(target, false), new Bindings2.ValueAccessor<string>(this, GetRawValue, SetRawValue, (System.Func<string[]>)null, GetCandidatePropertyReferences));
    }


    public override string StringValue
    {
        get
        {
            // Shows the resolved schedule's own name once compiled, and the raw text otherwise.
            if (schedule != null)
            {
                return schedule.GetName();
            }

            return base.eeP;
        }
        set => base.eeP = value;
    }


    public override void UpdateForParentObjectWorkScheduleChange(ObjectRuntime.OK changedSchedule, GridDataImport.SelectionScope scope)
    {
        if (changedSchedule == schedule && scope == GridDataImport.SelectionScope.DIb)
        {
            I(null);
        }
        else
        {
            base.UpdateForParentObjectWorkScheduleChange(changedSchedule, scope);
        }
    }


    private string GetRawValue()
    {
        return eeP;
    }


    private void SetRawValue(string value)
    {
        eeP = value;
    }


    private sealed class ScheduleNameFilter
    {
        public string targetName;

        internal bool MatchesName(TempDirectories.SH entry)
        {
            return Interop.ExtensionMatcher.a(targetName, entry.Name);
        }
    }


    private sealed partial class FilterContext
    {
        public ScheduleNameFilter filter;
    }
}
