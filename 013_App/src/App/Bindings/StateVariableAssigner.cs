/*
 * Assigns a new value to a state variable on behalf of a running token. A mismatched value is
 * reported through ErrorReporter and the method stops. Otherwise it may write a trace line with
 * the new and old values, warns when the variable belongs to an agent-population static parent,
 * and then stores the value. The trace is built before the store so the old value can still be
 * read.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AgentModel;
using App.Diagnostics;
using App.Elements;
using App.ModelHelper;
using App.Tokens;
using Engine;

namespace App.Bindings
{
    internal static class StateVariableAssigner
    {
        public static void Assign(TokenRunSpace token, ResolvedSlot<App.Facility.StateReference> statePropertyInstance, App.Expressions3.StateReference state, ExpressionValue value)
        {
            // Only states whose Kind is 0 are assigned; any other kind returns with no error and
            // no trace.
            if ((state.Kind != 0))
            {
                return;
            }

            if (!ExpressionValue.IsCompatible(value.ResultType, state.ResultType))
            {
                // Passing a non-null token as context sends the error to its handler instead of
                // throwing, and the return leaves the state unchanged.
                ErrorReporter.Report(token, statePropertyInstance.GetValue(), string.Format(ResourceStrings.StateAssignmentTypeMismatch(), state.QualifiedName(token), state.ResultType.ToString(), value.ToString(), value.ResultType.ToString()));
                return;
            }

            if ((state.ResultType == ExpressionResultType.ElementReference))
            {
                ElementRunSpace e = value.GetElement();
                // A null element, or a state with no ElementType, skips the definition check, so
                // null references are accepted.
                if ((e is not null && state.ElementType is not null && !DefinitionMatcher.MatchesDefinition(e, state.ElementType)))
                {
                    ErrorReporter.Report(token, statePropertyInstance.GetValue(), string.Format(ResourceStrings.StateAssignmentTypeMismatch(), state.QualifiedName(token), state.ElementType.Name, value.ToString(), e.Definition.definition.Name));
                    return;
                }
            }

            if (token.TraceFlag)
            {
                string newText;
                string oldText;
                string unitText = null;
                // For numbers, both values are converted to the display unit of the state's
                // UnitType. unitText stays null for Unspecified, which string.Format renders as
                // empty.
                if (value.ResultType == ExpressionResultType.Number)
                {
                    UnitType unit = state.Unit;
                    newText = token.GetRunSpaceContext().ConvertToDisplayUnit(value.GetNumber(), unit).ToString();
                    oldText = token.GetRunSpaceContext().ConvertToDisplayUnit(state.ToExpressionValue().GetNumber(), unit).ToString();
                    if (unit != UnitType.Unspecified)
                    {
                        unitText = " " + token.GetRunSpaceContext().GetDisplayUnitName(unit);
                    }
                }
                else
                {
                    newText = value.ToString();
                    oldText = state.ToExpressionValue().ToString();
                }

                string traceText = string.Format(ResourceStrings.StateAssignmentTrace(), state.QualifiedName(token), newText, oldText, unitText);
                token.traceMethod(token, ExperimentPhase.Member0, traceText);
            }

            // The warning does not block the assignment. Its id includes the parent's hierarchical
            // name, so each such parent gets a distinct warning id.
            Agent2 parent = state.Variable.GetParent() as Agent2;
            if ((parent is not null && parent.IsAgentPopulationStaticParent))
            {
                token.GetRunSpaceContext().runtimeWarningHandler(token.ParentObjectRunSpace2, new RuntimeWarning("RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_" + parent.HierarchicalName), token, ResourceStrings.StateVariableParentEntityInstanceHeading(), string.Format(ResourceStrings.StateVariableParentEntityInstanceBody(), parent.HierarchicalName, state.QualifiedName(token)), null);
            }

            state.SetExpressionValue(value);
        }
    }
}
