/*
 * Defines the "Table" property definition, which holds a single hidden, optional element list
 * named "TableData" and creates RQ instances. Change notifications on that list's group go to the
 * Owner before the base handling runs. Renames, display-name changes and format changes go to the
 * Owner whatever group they come from. After a default unit subtype change, each row's matching
 * cell is given the old subtype.
 */
using Dorvetec;
using System.Collections.Generic;
using Notifications;
using Outflow;

namespace Rules
{
    internal class TableProperty : PropertyDefinition
    {
        /// <summary>
        /// Backing field for Owner. The handlers below call into it, and only the compile-options
        /// handler skips the call when it is null.
        /// </summary>
        o.op owner;
        public TableProperty(AgentStatistics.ModelContext project)
            : base("Table", project)
        {
            // There is one one sub group
            ElementListProperty sub = new ElementListProperty("TableData", this);
            // The list becomes entry 0 of ay(). TableDefinition, GetPropertyGroupDefinition and
            // every notification handler read index 0 directly, so it has to stay first.
            this.ay().Add(sub);
            sub.RequiredValue = false;
            sub.SetLocalVisible(false, this.ay());
        }
        public override BaseElement CreateInstance(string InstanceName)
        {
            return new RQ(this, InstanceName);
        }
        /// <summary>
        /// This is the group object that the notification handlers compare against by reference.
        /// </summary>
        internal Or TableDefinition { get { return (this.ay()[0] as ElementListProperty).czm; } }

        internal o.op Owner { get { return owner; } set { owner = value; } }
        public override Or GetPropertyGroupDefinition(Dorvetec.PropertyGroupClass group)
        {
            // Only ResultsCollected maps to the table's element list; any other group is resolved
            // by the base class.
            if (group == Dorvetec.PropertyGroupClass.ResultsCollected)
                return (this.ay()[0] as ElementListProperty).czm;

            return base.GetPropertyGroupDefinition(group);
        }
        public override void NotifyPropertyRemoved(Or propGroupDef, BaseProperty propSpec, int propSpecIndex,
            Dictionary<OS, IPropertyStringSource> itemsToNotify)
        {
            // Only changes inside the table's own element list are forwarded to the owner; the
            // base handler runs in every case.
            if (propGroupDef == ((this.ay()[0] as ElementListProperty).czm))
            {
                Owner.d(propSpec);
            }
            base.NotifyPropertyRemoved(propGroupDef, propSpec, propSpecIndex, itemsToNotify);
        }
        public override void NotifyPropertyInserted(Or propGroupDef, BaseProperty propSpec, int propSpecIndex,
            Dictionary<OS, IPropertyStringSource> itemsToNotify)
        {
            if (propGroupDef == ((this.ay()[0] as ElementListProperty).czm))
            {
                Owner.A(propSpec, propSpecIndex);
            }
            base.NotifyPropertyInserted(propGroupDef, propSpec, propSpecIndex, itemsToNotify);
        }
        public override void NotifyPropertyMoved(Or propGroupDef, int oldIndex, int newIndex)
        {
            if (propGroupDef == ((this.ay()[0] as ElementListProperty).czm))
            {
                // After the move, propGroupDef[newIndex] is the moved entry at its new position.
                Owner.E(propGroupDef[newIndex]);
            }
            base.NotifyPropertyMoved(propGroupDef, oldIndex, newIndex);
        }
        /// <summary>
        /// Unlike the insert, remove and move handlers, this one forwards without checking which
        /// group the property belongs to.
        /// </summary>
        public override void NotifyPropertyDefinitionRenamed(BaseProperty propSpec, string oldName)
        {
            Owner.a(propSpec, oldName);
            base.NotifyPropertyDefinitionRenamed(propSpec, oldName);
        }
        public override void NotifyPropertyDefinitionDisplayNameChanged(BaseProperty propSpec)
        {
            Owner.e(propSpec);
            base.NotifyPropertyDefinitionDisplayNameChanged(propSpec);
        }
        public override void NotifyPropertyDefinitionDisplayFormatChanged(BaseProperty propSpec)
        {
            Owner.F(propSpec);
            base.NotifyPropertyDefinitionDisplayFormatChanged(propSpec);
        }
        public override void NotifyPropertyCompileOptionsChanged(Or propGroupDef, BaseProperty propSpec)
        {
            if (Owner != null)
                Owner.f(propSpec);
            base.NotifyPropertyCompileOptionsChanged(propGroupDef, propSpec);
        }
        public override void NotifyNumericPropertyDefaultUnitSubTypeChanged(ParameterGrid.IntegerPropertyDefinition propSpec, Or propGroupDef, int propSpecIndex, int oldSubType)
        {
            // The base handler runs first. Then, for every row, the cell at propSpec.COl is cast
            // to qU and given oldSubType; a cell of another type makes the cast yield null.
            base.NotifyNumericPropertyDefaultUnitSubTypeChanged(propSpec, propGroupDef, propSpecIndex, oldSubType);

            var rows = Owner.X().BV().d();
            foreach (OS row in rows)
            {
                (row[propSpec.COl] as ParameterGrid.qU).b(oldSubType);
            }
        }
    }
}
