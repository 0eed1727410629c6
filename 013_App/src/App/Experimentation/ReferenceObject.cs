/*
 * A property value that names a rate table, resolved by CompileValue into a cached table that then
 * drives StringValue and GetObjectValue. The grid edits the raw value through GetValue and
 * SetValue. If the resolved table is removed, the value is cleared.
 */
using AddInContexts;
using App.Facility;
using App.Model;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using Dorvetec;
using System.Collections.ObjectModel;
using ValueProviders;

namespace App.Experimentation
{
    internal class ReferenceObject : PropertyInstance
    {
        public ReferenceObject(PropertyDefinition prop, TableRow row) : base(prop, row)
        {
        }

        public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet context)
        {

            // Shown as an edit-list, with ReferencePropertyItem reading and writing the raw value
            // and offering candidate references.
            return new PropertyGridItem
                (
                    Prop().Name,
                    Prop().GetCategory(context),
                    Value,
                    GetDisplayValue(context),
                    PropertyGridFeel.editlist,
                    Prop().GetDisplayName(context),
                    Prop().GetDescription(context, false),
                    new ReferencePropertyItem<string>(this, GetValue, SetValue, null, GetCandidatePropertyReferences)
                );
        }

        /// <summary>
        /// Table matched by the last CompileValue; null before any match and after any failed or
        /// skipped compile.
        /// </summary>
        RateTable m_unitrate = null;
        /// <summary>
        /// Once resolved, the matched table's own name is shown instead of the raw text.
        /// </summary>
        public override string StringValue
        {
            get
            {
                if (m_unitrate != null)
                    return m_unitrate.Name;
                return base.StringValue;
            }
            set
            {
                base.StringValue = value;
            }
        }
        /// <summary>
        /// Returns null on success or skip, otherwise an error message. Status and cache are
        /// cleared first, so a failed compile leaves no stale table behind.
        /// </summary>
        public override string CompileValue()
        {
            ClearStatus();
            m_unitrate = null;
            string unitRateName = o(HXF);
            if (n(null))
            {
                // Gives an error only for required properties; otherwise null with no table.
                return Prop().RequiredValue ? ResourceStrings.ValueRequired() : null;
            }
            if (shouldBeSkipped<TableProperty>(unitRateName, PropertyFlags.fbF))
                return null;
            // see if it matches one of the object's rate tables.

            foreach (RateTable list in SequenceHelper.Enumerate((Collection<RateTable>)HXm.GetRateTables()))
            {
                // The first table with an equal name wins, so later tables with the same name are
                // never chosen.
                if (NameComparer.AreEqual(o(list.Name), unitRateName))
                {
                    m_unitrate = list;
                    return null;
                }
            }

            // No name matched, so m_unitrate stays null.
            return ResourceStrings.InvalidConstantForInitializeValue();
        }

        public override object GetObjectValue
        {
            get
            {
                return m_unitrate;
            }
        }
        public RateTable GetUnitRateList(IRunSpaceContext context, ObjectRunSpace runSpace)
        {
            return E(context, runSpace) as RateTable;
        }

        public RateTable GetRateTable(IRunSpaceContext context, ObjectRunSpace runSpace) => GetUnitRateList(context, runSpace);

        public override void UpdateForParentObjectRateTableChange(RateTable rt, ChangeKind action)
        {
            // The value is cleared only when the removed table is the one currently resolved;
            // every other change goes to the base class.
            if ((m_unitrate == rt) && (action == ChangeKind.Remove))
                SetValue(null);
            else
                base.UpdateForParentObjectRateTableChange(rt, action);
        }
        #region Grid support
        private string GetValue()
        {
            return Value;
        }
        private void SetValue(string v)
        {
            Value = v;
        }
        #endregion
    }

}
