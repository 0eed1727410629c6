/*
 * Rewrites a DevExpress filter string by parsing it into a criteria tree, rebuilding each node
 * through a visitor, and printing the result back to text. The outer class only holds the visitor
 * built from its constructor arguments and forwards Translate to it. The visitor's main change is
 * in IN lists, where a parameter whose name is a key of the string-parameter map is replaced by
 * constant values or removed. A visit that returns null means the node is dropped. Group operators
 * leave such children out, while most other nodes become null themselves, so a drop climbs to the
 * nearest group or to the root.
 */
#nullable disable

using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoCompleteUi {
    class CriteriaTranslator {
        /// <summary>
        /// Built once per translator, so the same parameter map, behavior-variable list and flag
        /// apply to every Translate call.
        /// </summary>
        CriteriaTranslator.CriteriaVisitor visitor;
        public CriteriaTranslator(Dictionary<string, string> stringParameters, string[] behaviorVariables, bool convertBehaviorToString) {
            visitor = new CriteriaTranslator.CriteriaVisitor(stringParameters, behaviorVariables, convertBehaviorToString);
        }
        public string Translate(string filter) {
            return visitor.Translate(filter);
        }
        class CriteriaVisitor : IClientCriteriaVisitor<CriteriaOperator>, ICriteriaVisitor<CriteriaOperator> {
            Dictionary<string, string> stringParameters;
            string[] behaviorVariables;
            bool convertBehaviorToString;
            public CriteriaVisitor(Dictionary<string, string> parameters, string[] behaviorVariables, bool convertBehaviorToString) {
                stringParameters = parameters;
                this.behaviorVariables = behaviorVariables;
                this.convertBehaviorToString = convertBehaviorToString;
            }
            /// <summary>
            /// A string that fails to parse, or that parses to null, comes back unchanged; a tree
            /// that is dropped entirely comes back as an empty string.
            /// </summary>
            public string Translate(string filter) {
                CriteriaOperator criteria;
                try {
                    // The parameter list that Parse reports is discarded; parameters are found
                    // while walking the tree instead.
                    criteria = CriteriaOperator.Parse(filter, out _);
                } catch(CriteriaParserException) {
                    return filter;
                }
                if(criteria is null)
                    return filter;
                var res = criteria.Accept(this);
                if(res is null)
                    return string.Empty;
                return res.ToString();
            }
            /// <summary>
            /// The join is kept only if each part that was present is still present after
            /// conversion; a part that was missing stays missing.
            /// </summary>
            public CriteriaOperator Visit(JoinOperand theOperand) {
                CriteriaOperator containerExpressionConverted = theOperand.Condition?.Accept(this);
                CriteriaOperator aggregatedExpressionConverted = theOperand.AggregatedExpression?.Accept(this);
                if((theOperand.Condition is not null && containerExpressionConverted is null) || (theOperand.AggregatedExpression is not null && aggregatedExpressionConverted is null))
                    return null;
                return new JoinOperand(theOperand.JoinTypeName, containerExpressionConverted, theOperand.AggregateType, aggregatedExpressionConverted);
            }
            public CriteriaOperator Visit(OperandProperty theOperand) {
                return theOperand;
            }
            public CriteriaOperator Visit(AggregateOperand theOperand) {
                // A collection property that is missing, or that does not stay an OperandProperty,
                // drops the aggregate, as does a condition or expression that is dropped.
                var collectionProperty = theOperand.CollectionProperty?.Accept(this) as OperandProperty;
                CriteriaOperator condition = theOperand.Condition?.Accept(this);
                CriteriaOperator expression = theOperand.AggregatedExpression?.Accept(this);
                if((theOperand.Condition is not null && condition is null) || (theOperand.AggregatedExpression is not null && expression is null) || collectionProperty is null)
                    return null;
                return new AggregateOperand(collectionProperty, expression, theOperand.AggregateType, condition);
            }
            /// <summary>
            /// One dropped argument drops the whole function call, rather than calling it with
            /// fewer arguments.
            /// </summary>
            public CriteriaOperator Visit(FunctionOperator theOperator) {
                var list = new List<CriteriaOperator>();
                foreach(CriteriaOperator operand in theOperator.Operands) {
                    var converted = operand.Accept(this);
                    if(converted is null)
                        return null;
                    list.Add(converted);
                }
                return new FunctionOperator(theOperator.OperatorType, list);
            }
            /// <summary>
            /// Value leaves are returned as they are; parameters pass through this way too, which
            /// is how the IN visit can find them as OperandParameter.
            /// </summary>
            public CriteriaOperator Visit(OperandValue theOperand) {
                return theOperand;
            }
            /// <summary>
            /// Unlike the other visits, a dropped child is only left out here, so in an And of two
            /// conditions where one is dropped, the other is kept. If every child is dropped, the
            /// group is still returned, with no operands.
            /// </summary>
            public CriteriaOperator Visit(GroupOperator theOperator) {
                List<CriteriaOperator> operands = new List<CriteriaOperator>();
                foreach(CriteriaOperator op in theOperator.Operands) {
                    CriteriaOperator converted = op.Accept(this);
                    if(converted is not null)
                        operands.Add(converted);
                }
                return new GroupOperator(theOperator.OperatorType, operands);
            }
            public CriteriaOperator Visit(InOperator theOperator) {
                var leftOperand = theOperator.LeftOperand.Accept(this);
                if(leftOperand is null)
                    return null;
                var values = new List<CriteriaOperator>();
                foreach(CriteriaOperator operand in theOperator.Operands) {
                    var convertedOperand = operand.Accept(this);
                    var parameterOperator = convertedOperand as OperandParameter;
                    // Only a parameter with an entry in stringParameters is expanded or skipped;
                    // other operands, including parameters with no entry, fall through and are
                    // kept as converted.
                    if(parameterOperator is not null && stringParameters.TryGetValue(parameterOperator.ParameterName, out var str)) {
                        // A behavior variable is removed from the list when
                        // convertBehaviorToString is true, whatever its value; names are matched
                        // with Csv.NameComparer.a.
                        if(behaviorVariables != null && behaviorVariables.Any(item => Csv.NameComparer.a(item, parameterOperator.ParameterName)) && convertBehaviorToString) {
                            continue;
                        }
                        else if(!string.IsNullOrWhiteSpace(str)) {
                            // Example: the value "A, B" yields constants "A" and " B"; Split does
                            // not trim, and each piece becomes its own list entry.
                            var additionalValues = str.Split(',');
                            foreach(var value in additionalValues) {
                                values.Add(new ConstantValue(value));
                            }
                            continue;
                        }
                    }
                    // A null result from a dropped operand fails this pattern, so that operand is
                    // skipped rather than ending the whole IN.
                    if(convertedOperand is CriteriaOperator converted)
                        values.Add(converted);
                }
                // If nothing survives, for instance when the only entry was a removed behavior
                // variable, the IN is dropped and a surrounding group leaves it out.
                if(values.Count == 0)
                    return null;
                return new InOperator(leftOperand, values);
            }
            public CriteriaOperator Visit(UnaryOperator theOperator) {
                var operand = theOperator.Operand.Accept(this);
                if(operand is null)
                    return null;
                return new UnaryOperator(theOperator.OperatorType, operand);
            }
            /// <summary>
            /// Both sides are visited before the check, and either one being dropped drops the
            /// comparison.
            /// </summary>
            public CriteriaOperator Visit(BinaryOperator theOperator) {
                var leftOperand = theOperator.LeftOperand.Accept(this);
                var rightOperand = theOperator.RightOperand.Accept(this);
                if(leftOperand is null || rightOperand is null)
                    return null;
                return new BinaryOperator(leftOperand, rightOperand, theOperator.OperatorType);
            }
            public CriteriaOperator Visit(BetweenOperator theOperator) {
                var testExpression = theOperator.TestExpression.Accept(this);
                var beginExpression = theOperator.BeginExpression.Accept(this);
                var endExpression = theOperator.EndExpression.Accept(this);
                if(testExpression is null || beginExpression is null || endExpression is null)
                    return null;
                return new BetweenOperator(testExpression, beginExpression, endExpression);
            }
        }
    }
}
