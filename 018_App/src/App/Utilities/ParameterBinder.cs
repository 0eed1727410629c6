/*
 * Binds indexed double parameters to a value of type A kept in Dbk, using the T1 adapter from aa()
 * to convert both ways. Writes go through AssignParameterCore, which refuses read-only parameters
 * and skips unchanged values. Only SetParameter then reports the change through this.A.
 */
using ExpressionBindings;
using o;
using ParameterGrid;
using PooledBuffers;
using Q;
using Rules;
using Statistics;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using ExpressionResult = Engine.ExpressionValue;

namespace App.Utilities;

internal abstract class ParameterBinder<A, T1> : ParameterRegistryBase<A, T1> where T1 : IExpressionValueAdapter<A>, new()
{
    public ParameterBinder(StateInstanceBase instance, ElementRunSpaceBase runSpace) : base(instance, runSpace)
    {
    }

    protected virtual bool InitializeParameters
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Returns true only when Dbk was replaced, so callers notify only on real changes; a read-only
    /// parameter or an equal value leaves Dbk untouched.
    /// </summary>
    protected virtual bool AssignParameterCore(int index, double value)
    {
        if (p() != null && ((ParameterizedObject)p().CrO).ParameterIsReadOnly(index))
        {
            return false;
        }
        if (GetParameter(index).G() != value)
        {
            A y = ParameterRegistryBase<A, T1>.aa().FromExpressionResult(Dbk, value, index, this);
            Dbk = y;
            return true;
        }
        return false;
    }

    private void AssignParameter(int index, double value)
    {
        if (AssignParameterCore(index, value))
        {
            // Reached only after an actual change, passing the changed index along with
            // EvaluationContext.B.Dbg.
            this.A(EvaluationContext.B.Dbg, index);
        }
    }

    public override ExpressionResult GetParameter(int index)
    {
        return ParameterRegistryBase<A, T1>.aa().ToExpressionResult(Dbk, index, this);
    }

    public override void SetParameter(int index, ExpressionResult value)
    {
        AssignParameter(index, value.G());
    }

    /// <summary>
    /// Same write path as SetParameter but never calls this.A, so nothing is notified.
    /// </summary>
    public override void SetParameterWithoutRunSpaceNotifications(int index, ExpressionResult value)
    {
        AssignParameterCore(index, (double)value);
    }

    public override string FormattedParameterValue(IUnitStatisticsSource source, int index)
    {
        return ParameterRegistryBase<A, T1>.aa().FormattedValue(source, Dbk, index, this);
    }
}
