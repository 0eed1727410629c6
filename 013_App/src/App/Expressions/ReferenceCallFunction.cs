/*
 * Expression node that reads one cell of a changeover matrix held in matrixProperty, from a matrix
 * reference plus row and column arguments. Execute resolves the reference, reads the cell with
 * ReadCellChecked, converts it from base units and writes it over the reference slot.
 * IncrementParameterCount and ToInfixString handle the two index arguments while parsing and
 * printing.
 */
namespace App.Expressions {
    using AddInContexts;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.ModelHelper;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Linq;
    using ValueProviders;

    internal class ReferenceCallFunction : ExpressionNode, IParameterCounter, IArgumentValidation {
        private readonly ChangeoverMatrixPropertyDefinition matrixProperty;
        private int parameterCount;

        public ReferenceCallFunction(ChangeoverMatrixPropertyDefinition matrixProperty, int maxArgumentParameterStackCount) {
            this.matrixProperty = matrixProperty;
            SetPrecedence(10 * maxArgumentParameterStackCount + 9);
            // The node consumes three values and produces one, a net change of two.
            SetStackEffect(-2);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int stackPointer, ExpressionValue[] valueStack, UnitType unitType, int displayPrecision, UnitConversionsSet unitConversions, bool flag, IRuleReporter errorReporter) {
            // With stackPointer 5, top is 4, so the reference is at slot 2, the row at 3 and the
            // column at 4; on success the cell value goes to slot 2 and stackPointer drops to 3.
            int top = stackPointer - 1;
            ExpressionValue matrixReference = valueStack[top - 2];
            int row = (int)valueStack[top - 1].GetNumber();
            int column = (int)valueStack[top].GetNumber();
            // The using block disposes the resolver on every path, including both error branches.
            using (ElementResolver resolver = matrixReference.ResolveRow(runSpaceContext, objectRunSpace, elementRunSpace, matrixProperty.dup, errorReporter)) {
                // Both resolved parts must be present before the matrix is looked up; otherwise
                // the error is reported.
                if (resolver.A() != null && resolver.a() != null) {
                    ChangeoverMatrix2 matrix = (ChangeoverMatrix2)((ChangeoverMatrixReference)(object)resolver.A()[matrixProperty.dup]).A(runSpaceContext, resolver.a(), resolver.B());
                    if (matrix != null) {
                        valueStack[stackPointer - (NumberRequiredParameters + 1)] = (ExpressionValue)UnitConverter.ConvertFromBase(unitType, displayPrecision, (IUnitFilterSource)unitConversions, matrix.ReadCellChecked(runSpaceContext, row, column));
                        stackPointer = stackPointer - NumberRequiredParameters;
                    } else {
                        // On either failure the stack and stackPointer are left as they were, and
                        // Handle.Zero is still returned.
                        errorReporter.ReportError(ResourceStrings.My(), runSpaceContext, objectRunSpace, callerRunSpace);
                    }
                } else {
                    errorReporter.ReportError(ResourceStrings.My(), runSpaceContext, objectRunSpace, callerRunSpace);
                }
                return Handle.Zero;
            }
        }

        /// <summary>
        /// Matches only this exact definition instance, not an equal one.
        /// </summary>
        public override bool MakesPropertyReference(PropertyDefinition property) => ReferenceEquals(matrixProperty, property);

        public override bool RequiresRunSpaceToEvaluate() => true;

        public int ParameterCount => parameterCount;

        public int NumberRequiredParameters => 2;

        public string TooFewParametersMessage => string.Format(ResourceStrings.kT(), matrixProperty.Name + "." + PropertyNames.MatrixName);

        /// <summary>
        /// Two arguments are allowed; the third and each later call return the same formatted text
        /// as TooFewParametersMessage.
        /// </summary>
        public string IncrementParameterCount() {
            parameterCount++;
            if (parameterCount > NumberRequiredParameters) {
                return string.Format(ResourceStrings.kT(), matrixProperty.Name + "." + PropertyNames.MatrixName);
            }
            return null;
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent) {
            return JoinQualifiedName(popFunc, () => string.Format("{0}.{1}[{2}]", matrixProperty.Name, PropertyNames.MatrixName, string.Join(",", Enumerable.Reverse(SequenceHelper.A<string>(popFunc, ParameterCount)))));
        }
    }
}
