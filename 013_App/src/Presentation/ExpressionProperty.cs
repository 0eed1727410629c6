using System;
using System.Diagnostics.CodeAnalysis;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Engine;
using AutoCompleteProviders;
using AgentPopulations;
using App.Adapters;
using App.Drawing;
using App.Facility;
using App.Memory;
using PropertyGrid;
using ValueProviders;
using Displays;
using ChangeKind = AgentPopulations.ChangeKind;

namespace Presentation;

/// <summary>
/// Representation of a value for a property that can be selected in the editor to be a fixed value or an expression.
/// </summary>
internal class ExpressionProperty
{
    private readonly DataSourceExpressions owner;
    private string? expressionText;
    private IExpressionEvaluator? expression;
    private string? errorText;
    private readonly string name;
    private readonly string category;
    private readonly PortKind kind;
    private readonly bool allowUnsetValue;
    
    public ExpressionProperty(DataSourceExpressions pageStateInfo, string name, string category, PortKind allowedOption, bool allowUnsetValue = false)
    {
        owner = pageStateInfo;
        this.name = name;
        this.category = category;
        kind = allowedOption;
        this.allowUnsetValue = allowUnsetValue;
    }

    public string DisplayName => name;

    /// <summary>
    /// Get the string representation of the value. Takes the expression over the fixed value when set.
    /// </summary>
    public string? ExpressionString() => expression?.ToString() ?? expressionText;

    public void SetExpression(string? value) => SetExpressionString(value);

    /// <summary>
    /// Set the value. The expression is parsed and converted to an <see cref="IExpressionEvaluator"/>. If this changes the value, UI is refreshed and recompile expression is forced.
    /// </summary>
    /// <param name="value">Expression to set, or null to set the value back to unset.</param>
    public void SetExpressionString(string? value)
    {
        // Skipped only when the text is unchanged and already compiled with no recompile forced,
        // so a repeated set with the same text does no work and raises no notifications.
        if (expressionText != value || expression == null || owner.GetOwner().InForceRecompileExpressions) // Always recompile if the forcing is in progress as the value might not be in sync
                                              // or if the expression was not compiled in an earlier call while the text may have been set.
        {
            // Captured before errorText is reset so the later check can tell whether the error
            // state flipped in either direction.
            bool valueErrorsExisted = errorText != null;
            bool valueWasEdited = expressionText != value;
            expressionText = value;
            errorText = null;
            // Null means unset: no compile is attempted and the previous compiled expression is
            // cleared.
            if (expressionText is null)
            {
                expression = null;
                owner.NotifyExpressionChanged(this, valueWasEdited);
                return;
            }
            
            // Expressions compile against the facility model by default, or against the associated
            // instance's definition with the facility registry for references when an instance is
            // attached.
            FacilityModel controlExpressionContext = ((ObjectHost)owner.GetOwner().Context).GetFacilityModel();
            ReferenceStore? references = null;
            if (owner.GetOwner().AssociatedObjectInstance != null)
            {
                controlExpressionContext = (FacilityModel) owner.GetOwner().AssociatedObjectInstance.Definition;
                references = ((ObjectHost)owner.GetOwner().Context).GetFacilityModel().GetDefinitionRegistry();
            }

            expression = ExpressionCompiler.CompileWithReferences(expressionText, controlExpressionContext, references, false, false, true, out errorText);

            // Series and Argument allow unset values, so a failed compile there is not an error:
            // the raw text is kept and later used as a column reference.
            if (expression is null && allowUnsetValue)
            {
                errorText = null;
            }

            // If the expression refers to referenced objects, let them know to pass the Dorvetec objects to this object
            if (owner.GetOwner() is IDisplayContainer display)
            {
                (owner.GetOwner().Context as ObjectHost)?.RefreshDisplay(display);
            }

            if (expression != null)
            {
                // Stores the compiler's normalised form, so the grid and saved XML show the text
                // as the compiler renders it rather than as typed.
                expressionText = expression.ToString();
            }
            
            // The host is marked modified when the text was edited or when the error state
            // appeared or cleared, so the grid's error display is refreshed.
            if (valueWasEdited || (errorText != null && !valueErrorsExisted || errorText == null && valueErrorsExisted))
            {
                if (owner.GetOwner() is IDisplayContainer changedDisplay)
                {
                    owner.GetOwner().Context.NotifyChanged(changedDisplay, ChangeKind.ObjectChangeKind.Modified, true);
                }
            }

            owner.NotifyExpressionChanged(this);
        }
    }
    
    /// <summary>
    /// Get the error text of the last compilation.
    /// </summary>
    public string? GetExpressionError()
    {
        return errorText;
    }

    /// <summary>
    /// Ensures that <see cref="ExpressionString"/> is non-null.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ExpressionString))] 
    public bool HasExpression
    {
        get
        {
            // With allowUnsetValue, raw uncompiled text still counts as an expression, because
            // EvaluateValue returns that text as the value.
            return expression is not null || allowUnsetValue && !string.IsNullOrWhiteSpace(this.ExpressionString());
        }
    }

    /// <summary>
    /// Get the reference to value expression itself.
    /// </summary>
    public IExpressionEvaluator? GetExpression()
    {
        return expression;
    }

    /// <summary>
    /// Re-set the string representation of the value and recompile the expression to ensure the reference integrity has not been broken.
    /// </summary>
    public void Refresh()
    {
        // Passing the current text still recompiles whenever the stored expression is null or a
        // forced recompile is running.
        this.SetExpressionString(expressionText);
    }

    public PropertyGridItem CreateGridProperty(PropertyGridItem parent, string? description = null, Func<bool>? additionalEnabledCheck = null, string? displayNameOverride = null)
    {
            return new PropertyGridItem(displayNameOverride ?? DisplayName, parent, this.ExpressionString(), string.Empty, PropertyGridFeel.editWithAutoCompleteJustForStatusObjects, category,
            new GridPropertyBase<string>(ReadExpressionText, WriteExpressionText, null, null, ReadErrorText, additionalEnabledCheck, null, null, null))
                        {
                Description = description ?? string.Empty,
            };
    }

    public ExpressionValue EvaluateValue(IRunSpaceContext? context, ObjectRunSpace? runSpace)
    {
        // With no compiled expression, only the raw text for properties that allow unset values
        // yields a value; otherwise AnyValue is returned.
        if (this.GetExpression() == null)
        {
            // Check to see if the unset value should be an expression. This is to support things like column references in Microsoft Charts.
            if (allowUnsetValue && !string.IsNullOrWhiteSpace(this.ExpressionString()))
            {
                return (ExpressionValue)this.ExpressionString();
            }

            return ExpressionValue.AnyValue;
        }

        // Without a run context, as when building demo points, only the static value or string of
        // the expression is used and nothing is evaluated.
        if (context == null || runSpace == null) 
        {
            return kind switch
            {
                PortKind.Numeric => (ExpressionValue) this.GetExpression().StaticValue,
                PortKind.Text => (ExpressionValue) (this.GetExpression().StringValue ?? this.ExpressionString() ?? string.Empty),
                _ => (ExpressionValue) this.GetExpression().StaticValue,
            };
        }

        // Evaluation errors are reported as runtime warnings and turned into AnyValue, so one bad
        // expression does not stop the run.
        try
        {
            return this.GetExpression().GetExpressionValue(context, runSpace, null, UnitType.Unspecified, 0, null, false, new ThrowingErrorSink());
        }
        catch (ExpressionException e)
        {
            // The warning names the owner's grid class when the owner is a grid object, and is
            // empty otherwise.
            string lbObjectName =
                owner.GetOwner() is not IGridObject lbCall ? "" : lbCall.GetGridObjectClassName();

            WarningReporter.ReportRuntimeWarning(e, lbObjectName, this.ExpressionString() ?? string.Empty, runSpace);
            return ExpressionValue.AnyValue;
        }
        catch (DorvetecRuntimeException e)
        {
            string lbObjectName =
                owner.GetOwner() is not IGridObject lbCall ? "" : lbCall.GetGridObjectClassName();

            WarningReporter.ReportRuntimeWarning(e, lbObjectName, this.ExpressionString() ?? string.Empty, runSpace);
            return ExpressionValue.AnyValue;
        }
    }

    private string? ReadExpressionText()
    {
        return this.ExpressionString();
    }

    private void WriteExpressionText(string value)
    {
        SetExpressionString(value);
    }

    private string? ReadErrorText()
    {
        return errorText;
    }
}
