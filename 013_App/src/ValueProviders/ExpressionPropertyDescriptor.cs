/*
 * Exposes one log expression as a read-only property of a component. The name is fixed at
 * construction, while the display name and property type are asked of the expression on every
 * read. GetValue asks the component, through IExpressionEvaluator, for the expression's value in
 * the unit context given at construction. A component that does not implement that interface
 * yields null. Reset and Set do nothing, and CanResetValue and ShouldSerializeValue return false.
 */
using System;


using System.ComponentModel;
using System.Windows.Forms;


using Dorvetec.Containers;
using Dorvetec;
using GalteZa;
using App.Expressions2;
using App.Expressions3;
namespace ValueProviders;
internal class ExpressionPropertyDescriptor<TExpression, TComponent>: PropertyDescriptor, ILogExpressionDescriptor where TExpression: LogExpressionBase where TComponent: IExpressionEvaluator<TExpression>
{
    public ExpressionPropertyDescriptor(TExpression curElement_IDispExt, IUnitContext curExpressionParameter_SearchData): base(curElement_IDispExt.GetName(), null)
    {
        this.logExpression = curElement_IDispExt;
        this.unitContext = curExpressionParameter_SearchData;
    }
    private TExpression logExpression;
    private IUnitContext unitContext;
    public override string DisplayName
    {
        get
        {
            return this.logExpression.GetDisplayName(this.unitContext);
        }
    }
    /// <summary>
    /// This is TComponent, while GetValue accepts any object that implements
    /// IExpressionEvaluator&lt;TExpression&gt;.
    /// </summary>
    public override Type ComponentType
    {
        get
        {
            return typeof (TComponent);
        }
    }
    public override bool IsReadOnly
    {
        get
        {
            return true;
        }
    }
    public override Type PropertyType
    {
        get
        {
            return this.logExpression.GetDataType();
        }
    }
    public override bool CanResetValue(object component)
    {
        return false;
    }
    public override object GetValue(object component)
    {
        var logExpressionContainer = component as IExpressionEvaluator<TExpression>;
        switch (logExpressionContainer)
        {
        case null:
            return null;
        default:
            return logExpressionContainer.GetExpressionValue(this.logExpression, this.unitContext);
        }
    }
    public override void ResetValue(object component)
    {
    }
    public override void SetValue(object component, object value)
    {
    }
    public override bool ShouldSerializeValue(object component)
    {
        return false;
    }
}
