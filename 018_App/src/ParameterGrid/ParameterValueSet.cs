/*
 * Keeps one double per parameter of a ParameterizedObject, seeded from the definition's cXY
 * values. It presents them in a property grid as a group row with a summary line and one editable
 * child row per visible parameter. Grid edits flow back through ParameterValueProperty into
 * AssignParameterInitialValue, which raises a change notification only when the value differs.
 */
using System.Collections.Generic;
using Extensibility;
using Notifications;
using o;
using Outflow;
using Dorvetec;
using Statistics;

namespace ParameterGrid;

public class ParameterValueSet : StateInstanceBase
{
    public double[] ParameterValues;

    /// <summary>
    /// The array is sized by Parameters.Length, and the first cXY.Count entries are copied in; any
    /// slots after those keep 0.
    /// </summary>
    public ParameterValueSet(ParameterizedObject definition, ParameterContext context) : base(definition, context)
    {
        ParameterValues = new double[definition.Parameters.Length];
        for (int i = 0; i < definition.cXY.Count; i++)
        {
            ParameterValues[i] = definition.cXY[i];
        }
    }

    /// <summary>
    /// The new value is always stored, but the notification and the true result happen only when it
    /// differs from the old one; Cro or BVG being null skips the notification.
    /// </summary>
    public virtual bool AssignParameterInitialValue(int index, double value)
    {
        double previous = ParameterValues[index];
        ParameterValues[index] = value;
        if (value != previous)
        {
            Cro?.BVG?.NotifyStateInstanceValueChanged();
            return true;
        }
        return false;
    }

    public double GetParameterValue(int index)
    {
        return ParameterValues[index];
    }

    /// <summary>
    /// Joins "name = value" pairs with at most three decimals. For example, parameters Rate 1.5 and
    /// Count 3 give "Rate = 1.5, Count = 3".
    /// </summary>
    protected virtual string SummaryValue
    {
        get
        {
            List<string> list = new List<string>();
            for (int i = 0; i < CrO.Parameters.Length; i++)
            {
                list.Add(string.Format("{0} = {1:0.###}", CrO.Parameters[i].BVD, ParameterValues[i]));
            }
            return string.Join(", ", list.ToArray());
        }
    }

    protected virtual bool ShowShouldParameterInGridItemProperties(int index)
    {
        return !(CrO as ParameterizedObject).ParameterIsReadOnly(index);
    }

    /// <summary>
    /// Adds a group row whose value is the summary text, then one child row per parameter that
    /// ShowShouldParameterInGridItemProperties allows, each marked read-only from the owner.
    /// </summary>
    public GridItemCollection BuildGridItems(GridItemCollection items)
    {
        GridItem rootNode = items.A(StringResources.Dn());
        GridItem groupItem = new(CrO.Name, rootNode, SummaryValue, SummaryValue,
            PropertyGridFeel.none, CrO.Description,
            new PropertyDescriptorBase<string>(FormatSummary, _ => { }));
        groupItem.a(true);
        items.Add(groupItem);
        ParameterizedObject owner = CrO as ParameterizedObject;
        ParameterizedObject definition = (ParameterizedObject)CrO;
        for (int i = 0; i < definition.Parameters.Length; i++)
        {
            if (ShowShouldParameterInGridItemProperties(i))
            {
                string parameterName = definition.Parameters[i].BVD;
                double value = ParameterValues[i];
                GridItem item = new(parameterName, groupItem, value, value, PropertyGridFeel.none, null, new ParameterValueProperty(this, i));
                items.Add(item);
                item.a(owner.ParameterIsReadOnly(i));
            }
        }
        return items;
    }

    private string FormatSummary()
    {
        return SummaryValue;
    }

    /// <summary>
    /// Links one grid row to one slot of the owning set, so reads and writes go straight to
    /// ParameterValues through its methods.
    /// </summary>
    private class ParameterValueProperty(ParameterValueSet valueSet, int index) : PropertyDescriptorBase<double>(null, null)
    {
        private ParameterValueSet owner = valueSet;
        private int parameterIndex = index;

        protected override double GetPropertyValue()
        {
            return owner.GetParameterValue(parameterIndex);
        }

        protected override void SetPropertyValue(double value)
        {
            owner.AssignParameterInitialValue(parameterIndex, value);
        }
    }
}
