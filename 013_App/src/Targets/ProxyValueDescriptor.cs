/*
 * Shows the same column and units as a given plan descriptor, but lets a supplied function provide
 * the raw values. For a TableInnerJoinView proxy object, GetValue calls the function with the
 * proxy's row and the column and converts the result, or gives null without a function. Other
 * components take the usual row route. There GetValueFrom also prefers the function and otherwise
 * reads through the child collection's a, as the plan descriptor does.
 */
using System;
using App.Expressions3;
using App.Model;
using App.Tables;
using Dorvetec.Containers;

namespace Targets
{
    internal class ProxyValueDescriptor : StateValueDescriptorBase
    {
        /// <summary>
        /// No suffix is passed, so the name is the bare column name even though the column comes
        /// from a plan descriptor.
        /// </summary>
        public ProxyValueDescriptor(PlanValueDescriptor boundColPD, Func<int, StateVariable2, object> getStateValueFunc) : base(boundColPD.GetColumn(), boundColPD.GetUnits(), string.Empty) { this.StateValueGetter = getStateValueFunc; }

        #region Properties
        private Func<int, StateVariable2, object> StateValueGetter { get { return this.stateValueGetter; } set { this.stateValueGetter = value; } }
        #endregion Properties

        #region Functions: public override object GetValue(object component)
        public override object GetValue(object component)
        {
            var pdd = component as TableInnerJoinView.GetStateValueProxyObject;
            if (pdd != null)
            {
                if (StateValueGetter != null)
                {
                    var value = StateValueGetter(pdd.Row, this.GetColumn());
                    return this.ConvertValue(value);
                }
                else
                    return null;
            }
            return base.GetValue(component);
        }
        #endregion Functions: public override object GetValue(object component)

        #region Functions: protected internal override object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column)
        protected internal override object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column)
        {
            if (StateValueGetter != null)
            {
                return StateValueGetter(inRecordIndex, column);
            }
            else
                return world.Engine.GetOwnerTable().GetChildCollection().a(inRecordIndex, column);
        }
        #endregion Functions: protected internal override object GetValueFrom(TableDefinition world, int inRecordIndex, StateVariable2 column)

        private Func<int, StateVariable2, object> stateValueGetter = null;
    }
}
