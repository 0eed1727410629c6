/*
 * Holds a boolean setting as both a flag and a numeric mirror, 1.0 for true and 0.0 for false,
 * kept in step by CompileValue and SetBoolValue. In a grid it is edited as text in a list editor.
 * ResolveBoolValue and GetValueInContext may read another element instead, and fall back to the
 * stored flag.
 */
using App.Processing;
using Extensibility;
using GridData;
using Native.Interop;
using Notifications;
using Outflow;
using ParameterGrid;
using ReplicationResolution;
using Dorvetec;
using AssociatedObject = App.Facility.ObjectRunSpace;

namespace Properties;
internal class BooleanProperty : DataElement, IGridItemPropertyProvider
{
    private bool boolValue;

    public BooleanProperty(BooleanPropertyDefinition v, ElementOwner w) : base(v, w) { }
    public override GridItem GetGridItemProperties(ChildWriteScope v) => new(ax().Name, ax().GetCategory(v), dXG, b(v), PropertyGridFeel.list, ax().GetDisplayName(v), ax().GetDescription(v, false), new ListEditorDescriptor<string>(this, GetValueText, SetValueText, GetListChoices, GetCandidatePropertyReferences));
    public override object GetNativeObject() => boolValue;
    public override object GetObjectValue => boolValue;
    public override bool CanChangeValueDueToDefaultChange => true;

    public override string CompileValue()
    {
        Be();
        // Reset first, so any early return leaves the flag false.
        boolValue = false;
        string v = n(dXC);
        // On this branch the flag stays false and no error is returned.
        if (A<IntegerPropertyDefinition>(v, Attachment.fze.cxr))
        {
            return null;
        }
        if (StringUtil.A(dXC, "True"))
        {
            cwU = 1.0;
            boolValue = true;
            return null;
        }
        if (StringUtil.A(dXC, "False"))
        {
            cwU = 0.0;
            boolValue = false;
            return null;
        }
        // Only "True" and "False" compile; any other text yields an error message.
        return StringResources.nK();
    }

    /// <summary>
    /// Uses the same 1.0/0.0 encoding as CompileValue, so both paths leave cwU matching the flag.
    /// </summary>
    public void SetBoolValue(bool v)
    {
        boolValue = v;
        if (boolValue)
        {
            cwU = 1.0;
        }
        else
        {
            cwU = 0.0;
        }
    }

    public bool ResolveBoolValue()
    {
        if (BC() == ElementType.Object && ReferenceEquals(dXD, dXj))
        {
            DataElement v = dXj.Dql.Cov[dXd.COl] as DataElement;
            if (v is not null)
            {
                // Only exactly 1.0 counts as true; for example 0.5 gives false.
                return v.Bs() == 1.0;
            }
        }
        return boolValue;
    }

    public bool GetValueInContext(IObjectRunContext v, AssociatedObject w)
    {
        if (!(dXd is null) && BC() != 0)
        {
            DataElement v2 = A(v, w, -1, true, false) as DataElement;
            // If nothing is found, or the value is anything other than 1.0, the result is false,
            // not the stored flag.
            if (v2 is not null && v2.Bs() == 1.0)
            {
                return true;
            }
            return false;
        }
        return boolValue;
    }

    private string GetValueText() => dXG;
    private void SetValueText(string w) => dXG = w;
    private string[] GetListChoices() => GetListValues();
}
