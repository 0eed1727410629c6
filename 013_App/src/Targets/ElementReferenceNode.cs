/*
 * Expression nodes that run against a shared value stack. Most of them read an owner value near
 * stackTop, replace it with the item they reference, and lower stackTop by the number of extra
 * arguments they used, which must match the stack effect set in the constructor. Each node can
 * also print itself back to infix text through popFunc and JoinQualifiedName. Each one also
 * answers reference queries such as MakesElementReference, so callers can find which elements,
 * lists, schedules, states or definitions an expression uses. DefinitionMatcher checks a run space
 * against an expected definition and builds the mismatch text that DefinitionReferenceNode
 * reports. Nodes that accept bracketed arguments implement IParameterCounter, which counts
 * arguments one at a time and returns error text once there are too many.
 */
using WorkSchedule = App.Experimentation.WorkSchedule;
namespace Targets
{
    using System;
    using App.Bindings;
    using App.Elements;
    using App.Facility;
    using App.ModelHelper;
    using AutoCompleteProviders;
    using Engine;

    /// <summary>
    /// Puts the evaluating object run space itself on the stack as a fresh value, so it can serve
    /// as the starting owner for the member references that follow.
    /// </summary>
    internal class RunSpaceNode : ExpressionNode
    {
        private readonly FacilityModel facility;
        private readonly string identifier;
        public RunSpaceNode(FacilityModel facility, int precedence, string identifier = null)
        {
            // Unlike the member-reference nodes, precedence is scaled by 10 with no +9 offset. The
            // stack effect is +1 because Execute pushes one value and pops none.
            SetPrecedence(10 * precedence);
            SetStackEffect(1);
            this.facility = facility;
            this.identifier = identifier;
        }
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            // Writes at stackTop and then increments it, so the caller's valueStack needs one free
            // slot above the current top.
            valueStack[stackTop++] = new ExpressionValue(objectRunSpace);
            return Handle.Zero;
        }
        public override EvalCursor Scope => EvalCursor.FromSourceNode(facility);
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            // A null identifier prints as empty text, so an unnamed node adds nothing to the infix
            // form.
            return identifier ?? string.Empty;
        }
        public override DisplayMode Classification => DisplayMode.Option1;
    }
}
namespace App.Expressions
{
    using System;
    using System.Linq;
    using AddInContexts;
    using AgentModel;
    using AgentStatistics;
    using App.Bindings;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions2;
    using App.Facility;
    using App.Model;
    using App.ModelHelper;
    using App.Properties;
    using App.ResourceLocations;
    using App.Support;
    using App.Tokens;
    using AddInRegistry;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using IParameterCounter = App.ModelHelper.IParameterCounter;

    /// <summary>
    /// Swaps the owner object on top of the stack for one of its reserved node run spaces, chosen
    /// by the transfer point's elementIndex.
    /// </summary>
    internal class TransferPointElementNode : ExpressionNode
    {
        private readonly ExternalNode node;
        public TransferPointElementNode(ExternalNode node, int precedence)
        {
            this.node = node;
            // The stack effect is 0 because the result overwrites the owner's slot and the depth
            // does not change.
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
        }
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top;
            // The owner is read from stackTop - 1 and the result is written back to the same slot.
            int resultIndex = top = (stackTop - 1);
            ObjectRunSpace owner = valueStack[top].GetElement() as ObjectRunSpace;
            // Both a non-object owner and an out-of-range index take the error path. For example,
            // with three reserved run spaces, an elementIndex of 3 fails the Length check.
            if (owner != null && owner.ReservedNodeRunSpaces.Length > node.elementIndex)
            {
                valueStack[resultIndex] = new ExpressionValue(owner.ReservedNodeRunSpaces[node.elementIndex]);
            }
            else
            {
                errorReporter.ReportError(ResourceStrings.TransferPointNotAvailable(), context, objectRunSpace, errorRunSpace);
                // AnyValue fills the slot so that later nodes still find one value where the owner
                // was.
                valueStack[resultIndex] = ExpressionValue.AnyValue;
            }
            return Handle.Zero;
        }
        public override bool MakesTransferPointReference(ExternalNode candidate)
        {
            return node == candidate;
        }
        public override bool MakesObjectDefinitionReference(FacilityModel candidate)
        {
            // A transfer point also counts as a reference to the class definition named by its
            // NodeClassName.
            return node.NodeClassName == candidate;
        }
        public override EvalCursor Scope => EvalCursor.FromSourceNode(node.NodeClassName);
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            // Hands popFunc and the instance-name getter to JoinQualifiedName, which builds the
            // qualified text for this member.
            return JoinQualifiedName(popFunc, GetNodeName);
        }
        private string GetNodeName()
        {
            return node.InstanceName;
        }
    }
    /// <summary>
    /// Turns the owner object on top of the stack into a ListReference2 that pairs this list
    /// definition with that owner.
    /// </summary>
    internal class ListReferenceNode : ExpressionNode
    {
        private readonly ListDefinition list;
        public ListReferenceNode(ListDefinition list, int precedence)
        {
            this.list = list;
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
        }
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top;
            int resultIndex = top = (stackTop - 1);
            ObjectRunSpace owner = valueStack[top].GetElement() as ObjectRunSpace;
            // A non-object owner is reported, but execution continues: owner is null here, and a
            // ListReference2 is still built with it and written to the slot.
            if (owner == null)
            {
                errorReporter.ReportError(ResourceStrings.ListOwnerNotObject(), context, objectRunSpace, errorRunSpace);
            }
            valueStack[resultIndex] = new ExpressionValue(new ListReference2(list, owner));
            return Handle.Zero;
        }
        public override bool MakesListReference(ListDefinition candidate)
        {
            return list == candidate;
        }
        /// <summary>
        /// The scope is Deferred, not tied to a source node, so completion for a list reference is
        /// settled later.
        /// </summary>
        public override EvalCursor Scope => EvalCursor.Deferred;
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, GetListName);
        }
        private string GetListName()
        {
            return list.InstanceName;
        }
    }
    /// <summary>
    /// Replaces the owner on top of the stack with the run's instance of a work schedule. The run
    /// comes from VariateStreamResolver using that owner and the context.
    /// </summary>
    internal class ScheduleReferenceNode : ExpressionNode
    {
        private readonly WorkSchedule schedule;
        public ScheduleReferenceNode(WorkSchedule schedule, int precedence)
        {
            this.schedule = schedule;
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
        }
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top;
            int resultIndex = top = (stackTop - 1);
            // The top value is cast with "as", so a non-object value reaches ResolveStreamSet as
            // null together with the context.
            SimulationRun run = VariateStreamResolver.ResolveStreamSet(valueStack[top].GetElement() as ObjectRunSpace, context);
            // When no run is available the error is reported, and the result becomes AnyValue.
            if (run == null)
            {
                errorReporter.ReportError(ResourceStrings.ScheduleRunUnavailable(), context, objectRunSpace, errorRunSpace);
                valueStack[resultIndex] = ExpressionValue.AnyValue;
                return Handle.Zero;
            }
            // The schedule instance is looked up per run in that run's work schedule cache, keyed
            // by the WorkSchedule definition held by this node.
            Schedule2 result = run.GetWorkScheduleCache().GetSchedule(schedule);
            valueStack[resultIndex] = new ExpressionValue(result);
            return Handle.Zero;
        }
        public override bool MakesScheduleReference(WorkSchedule candidate)
        {
            return schedule == candidate;
        }
        /// <summary>
        /// The scope is Skipped, so this reference does not move the evaluation cursor.
        /// </summary>
        public override EvalCursor Scope => EvalCursor.Skipped;
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, GetScheduleName);
        }
        private string GetScheduleName()
        {
            return schedule.GetName();
        }
    }

    /// <summary>
    /// References a named element within an owner object. For agent instances it also accepts one
    /// bracketed, one-based index that picks a member of a static population.
    /// </summary>
    internal class ElementReferenceNode : ExpressionNode, IParameterCounter
    {
        private readonly Element element;
        /// <summary>
        /// When set, a name that is already a valid identifier is still quoted in the printed form
        /// if it equals conflictingName.
        /// </summary>
        private readonly bool quoteIfConflicting;
        private readonly string conflictingName;
        /// <summary>
        /// The number of bracketed arguments counted so far by IncrementParameterCount. Execute
        /// uses it to find the owner's slot, and Scope and ToInfixString use it to choose their
        /// form.
        /// </summary>
        private int parameterCount;
        
        public ElementReferenceNode(Element element, int precedence, bool quoteIfConflicting, string conflictingName)
        {
            this.element = element;
            this.quoteIfConflicting = quoteIfConflicting;
            this.conflictingName = conflictingName;
            SetPrecedence(10 * precedence + 9);
            // The stack effect starts at 0 and drops to -1 in IncrementParameterCount once an
            // index is attached.
            SetStackEffect(0);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top = stackTop - 1;
            // With an index, the owner sits one slot below the index. For example, with stackTop 5
            // and parameterCount 1, the owner is at 3 and the index at 4; with no index, the owner
            // is at 4.
            int ownerIndex = top - parameterCount;
            int resultIndex = top;
            ElementRunSpace ownerRunSpace = valueStack[ownerIndex].GetElement();
            ObjectRunSpace owner = ownerRunSpace as ObjectRunSpace;
            // A null value and a non-object value give the same error. Execution still continues
            // with owner possibly null, and that null is what GetRunSpace receives.
            if (ownerRunSpace == null || owner == null)
            {
                errorReporter.ReportError(ResourceStrings.ObjectReferenceIsNull(), context, objectRunSpace, errorRunSpace);
            }
            ElementRunSpace result = element.GetRunSpace(owner);
            // The element's run space must exist and must belong to the element according to
            // EvalState.BelongsTo; otherwise a mismatch is reported and the unchecked result still
            // goes on the stack.
            if (result == null || !EvalState.BelongsTo(element, result.Definition))
            {
                // The message names the evaluating object, not the owner, and uses "[Nothing]" for
                // both the instance name and the definition name when there is no evaluating
                // object.
                string message = string.Format(ResourceStrings.ElementNotInObject(), objectRunSpace != null ? objectRunSpace.Definition.InstanceName : "[Nothing]", objectRunSpace != null ? objectRunSpace.Definition.definition.Name : "[Nothing]");
                errorReporter.ReportError(message, context, objectRunSpace, errorRunSpace);
            }
            Agent2 agent = result as Agent2;
            if (parameterCount == 1)
            {
                // The index is the number at stackTop - 1, and the cast to int truncates toward
                // zero, so 2.7 selects member 2.
                int requestedIndex = (int)valueStack[stackTop - 1].GetNumber();
                // Pops the index and moves the write target down into the owner's slot. For
                // example, stackTop 5 becomes 4 and resultIndex 4 becomes 3.
                stackTop = stackTop - 1;
                resultIndex--;
                if (agent != null)
                {
                    // Indices are one-based: a requested index of 1 maps to Instances[0].
                    int zeroBasedIndex = requestedIndex - 1;
                    // Only an agent that is a static population parent has members counted. Any
                    // other agent gets size 0 and falls to the empty-population error.
                    int populationSize = agent.IsAgentPopulationStaticParent ? agent.GetHierarchicalDisplayName().Instances.Count : 0;
                    // Worked cases with 3 members: index 3 gives Instances[2]; index 4 gives
                    // zero-based 3, which is not below 3, so the error reports (4, 3); index 0
                    // gives -1, which also reaches the out-of-range branch.
                    if (zeroBasedIndex >= 0 && zeroBasedIndex < populationSize)
                    {
                        result = agent.GetHierarchicalDisplayName().Instances[zeroBasedIndex];
                    }
                    else if (populationSize == 0)
                    {
                        errorReporter.ReportError(string.Format(ResourceStrings.PopulationIsEmpty(), requestedIndex), context, objectRunSpace, errorRunSpace);
                    }
                    else
                    {
                        errorReporter.ReportError(string.Format(ResourceStrings.PopulationIndexOutOfRange(), requestedIndex, populationSize), context, objectRunSpace, errorRunSpace);
                    }
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.IndexingRequiresAgent(), context, objectRunSpace, errorRunSpace);
                }
            }
            // On every error path the slot still receives the value of result, which is the
            // unindexed run space, or null when GetRunSpace found none.
            valueStack[resultIndex] = new ExpressionValue(result);
            return Handle.Zero;
        }

        public override bool MakesElementReference(Element candidate)
        {
            return this.element == candidate;
        }

        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }
        public override EvalCursor Scope
        {
            get
            {
                // Only an agent instance referenced without an index takes the kind-based cursor.
                // An indexed agent, or any other element, takes the role-based cursor on its
                // definition.
                if (element is AgentInstance && parameterCount == 0)
                {
                    return EvalCursor.FromSourceNodeWithKind((ElementDefinitionBase)element.definition, element);
                }
                return EvalCursor.FromSourceNodeWithRole((ElementDefinitionBase)element.definition, element);
            }
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, () =>
            {
                string name = element.InstanceName;
                string error = string.Empty;
                // A name that fails identifier validation is quoted unless it is exactly two valid
                // identifiers joined by '@'.
                if (!NameValidator.TryValidateIdentifier(name, false, ref error, false))
                {
                    bool needsQuoting = true;
                    if (name.Contains("@"))
                    {
                        // For example, "a@b" splits into two valid parts and stays unquoted, while
                        // "a@b@c" splits into three parts and gets quoted.
                        string[] parts = name.Split('@');
                        if (parts.Length == 2 && NameValidator.TryValidateIdentifier(parts[0], false, ref error, false) && NameValidator.TryValidateIdentifier(parts[1], false, ref error, false))
                        {
                            needsQuoting = false;
                        }
                    }
                    if (needsQuoting)
                    {
                        name = CsvEscaping.Quote(name);
                    }
                }
                else if (quoteIfConflicting && name == conflictingName)
                {
                    name = CsvEscaping.Quote(name);
                }
                // An indexed reference prints as name[index], with the index text taken from
                // popFunc.
                if (parameterCount != 0)
                {
                    return string.Format("{0}[{1}]", name, popFunc());
                }
                return name;
            });
        }

        public override DisplayMode Classification
        {
            get
            {
                return DisplayMode.Option1;
            }
        }

        /// <summary>
        /// Each call adds one parameter. The stack effect is set to -1 rather than decreased, so a
        /// second index does not lower it further. Over the maximum, the call returns the
        /// TooManyParameters text; otherwise it returns null.
        /// </summary>
        public string IncrementParameterCount()
        {
            this.parameterCount++;
            SetStackEffect(-1);
            if (parameterCount > MaximumParameterCount)
            {
                return ResourceStrings.TooManyParameters();
            }
            return null;
        }
        
        private int MaximumParameterCount
        {
            get
            {
                // Only agent instances accept an index. For every other element the maximum is 0,
                // so the first index already returns the error text.
                if (element is AgentInstance)
                {
                    return 1;
                }
                return 0;
            }
        }
        
        public int ParameterCount
        {
            get
            {
                return this.parameterCount;
            }
        }

        /// <summary>
        /// Always 0, so the agent index is optional and a bare reference to an agent instance is
        /// still valid.
        /// </summary>
        public int NumberRequiredParameters
        {
            get
            {
                return 0;
            }
        }
    }
}
namespace App.ModelHelper
{
    using System;
    using System.Linq;
    using AddInContexts;
    using App.Elements;
    using App.Facility;
    using App.Tokens;
    using Csv;

    /// <summary>
    /// Decides whether a run space's definition matches an expected definition. On request it also
    /// writes a message explaining any mismatch.
    /// </summary>
    internal static class DefinitionMatcher
    {
        /// <summary>
        /// Convenience form for callers that need only the yes or no answer; no message is built.
        /// </summary>
        public static bool MatchesDefinition(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition)
        {
            bool reportError = false;
            string message = null;
            return MatchesDefinition(runSpace, expectedDefinition, reportError, ref message);
        }
        /// <summary>
        /// Both forms named A, like Matches, forward their arguments unchanged to the matching
        /// MatchesDefinition overload.
        /// </summary>
        public static bool Matches(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition) => MatchesDefinition(runSpace, expectedDefinition);
        public static bool A(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition, bool reportError, ref string message) => MatchesDefinition(runSpace, expectedDefinition, reportError, ref message);
        public static bool A(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition, bool reportError, ref string message, out bool isInheritanceConflict) => MatchesDefinition(runSpace, expectedDefinition, reportError, ref message, out isInheritanceConflict);
        public static bool MatchesDefinition(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition, bool reportError, ref string message)
        {
            bool isInheritanceConflict = false;
            return MatchesDefinition(runSpace, expectedDefinition, reportError, ref message, out isInheritanceConflict);
        }
        /// <summary>
        /// The message is assigned only when reportError is true. Otherwise the caller's message
        /// string is left as it was.
        /// </summary>
        public static bool MatchesDefinition(ElementRunSpace runSpace, ElementDefinitionBase expectedDefinition, bool reportError, ref string message, out bool isInheritanceConflict)
        {
            isInheritanceConflict = false;
            if (runSpace == null)
            {
                if (reportError)
                {
                    message = ResourceStrings.ObjectReferenceIsNull();
                }
                return false;
            }
            // If both sides are FacilityModel instances, inheritance decides the result. If either
            // one is not, the runtime types of the two definitions are compared in the else
            // branch.
            FacilityModel actual = runSpace.Definition.definition as FacilityModel;
            FacilityModel expected = expectedDefinition as FacilityModel;
            if (actual != null && expected != null)
            {
                FacilityModel.FacilityRelation relation = actual.CompareInheritance(expected);
                // A Derived relation sets isInheritanceConflict. If reportError is false,
                // execution falls through to the next check, which also returns false because
                // Derived is not Same.
                if (relation == FacilityModel.FacilityRelation.Derived)
                {
                    isInheritanceConflict = true;
                    if (reportError)
                    {
                        message = string.Format(ResourceStrings.DefinitionMismatch(), expected.Name);
                        if (!actual.HasSameGuid(expected))
                        {
                            // Builds the ancestor list from actual through ParentFacility, with
                            // IsRootClass as the stopping test, and then finds the first ancestor
                            // whose guid matches expected.
                            FacilityModel[] ancestors = SequenceHelper.Unfold<FacilityModel>(actual, definition => definition.ParentFacility, definition => !definition.IsRootClass()).ToArray();
                            int index = SequenceHelper.IndexOf<FacilityModel>(ancestors, definition => definition.HasSameGuid(expected));
                            if (index != -1)
                            {
                                // Keeps the first index + 1 ancestors. For example, index 2 keeps
                                // three names, which are joined as "A > B > C" in the added
                                // message.
                                FacilityModel[] chain = new FacilityModel[index + 1];
                                Array.Copy(ancestors, chain, index + 1);
                                message += string.Format(ResourceStrings.InheritanceChain(), string.Join(" > ", chain.Select(definition => definition.Name)));
                            }
                        }
                        return false;
                    }
                }
                if (relation != FacilityModel.FacilityRelation.Same)
                {
                    if (reportError)
                    {
                        // A relation other than Same between two definitions with the same name is
                        // reported as a version mismatch. Each side is shown by name plus the
                        // first four characters of its model id text.
                        if (expected.Name == actual.Name)
                        {
                            message = string.Format(ResourceStrings.DefinitionVersionMismatch(), new object[]
                            {
                                expected.Name,
                                expected.GetModelId().ToString().Substring(0, 4),
                                actual.Name,
                                actual.GetModelId().ToString().Substring(0, 4)
                            });
                        }
                        else
                        {
                            message = string.Format(ResourceStrings.ObjectDefinitionMismatch(), expected.Name, actual.Name);
                        }
                    }
                    return false;
                }
            }
            else if (runSpace.Definition.definition.GetType() != expectedDefinition.GetType() || (expectedDefinition is TokenDefinition && runSpace.Definition.definition != expectedDefinition && expectedDefinition.ModelContext != null && expectedDefinition != TokenDefinition.Resolve(expectedDefinition.ModelContext)))
            {
                if (reportError)
                {
                    message = string.Format(ResourceStrings.ElementDefinitionMismatch(), expectedDefinition.Name, runSpace.Definition.definition.Name);
                }
                return false;
            }
            // True is reached only when no check above rejected the pair. This includes a null
            // definition on either side of the facility check, as long as the types match.
            return true;
        }
    }
}
namespace App.Expressions
{
    using System;
    using System.Linq;
    using AddInContexts;
    using AddInRegistry;
    using AgentModel;
    using AgentStatistics;
    using App.Bindings;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.Model;
    using App.ModelHelper;
    using App.Properties;
    using App.Support;
    using App.Tokens;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using PropertyGrid;
    using IParameterCounter = App.ModelHelper.IParameterCounter;

    /// <summary>
    /// Checks that the object on top of the stack has the expected definition. It leaves the stack
    /// unchanged and only reports a mismatch.
    /// </summary>
    internal class DefinitionReferenceNode : ExpressionNode
    {
        private readonly ElementDefinitionBase definition;
        private readonly IDefinitionLookup definitionLookup;
        public DefinitionReferenceNode(ElementDefinitionBase definition, IDefinitionLookup definitionLookup, int precedence)
        {
            this.definition = definition;
            this.definitionLookup = definitionLookup;
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top = stackTop - 1;
            ElementRunSpace runSpace = valueStack[top].GetElement();
            string text = null;
            // The first call passes reportError false, so on success no message is formatted. The
            // second call runs only on failure, to build the text that gets reported.
            if (!DefinitionMatcher.MatchesDefinition(runSpace, definition, false, ref text))
            {
                DefinitionMatcher.MatchesDefinition(runSpace, definition, true, ref text);
                errorReporter.ReportError(text, context, objectRunSpace, errorRunSpace);
            }
            return Handle.Zero;
        }
        public override bool MakesObjectDefinitionReference(FacilityModel candidate)
        {
            return (definition as FacilityModel) == candidate;
        }
        /// <summary>
        /// Only facility definitions are passed to the collector; other definition kinds add
        /// nothing.
        /// </summary>
        public override void CollectReferencedObjects(IReferenceCollector collector)
        {
            if (definition is FacilityModel facility)
            {
                collector.ObjectReferenced(facility);
            }
        }
        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override EvalCursor Scope => EvalCursor.FromSourceNode(definition);
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, GetDefinitionName);
        }
        private string GetDefinitionName()
        {
            // A facility prints by the name that definitionLookup chooses for it; any other
            // definition prints its ExpressionIdentifier.
            FacilityModel facility = definition as FacilityModel;
            if (facility == null)
            {
                return definition.ExpressionIdentifier;
            }
            return definitionLookup.GetReferenceNameForDefinition(facility);
        }
    }
    /// <summary>
    /// Calls a function defined on a state variable of the owner object. A function with no
    /// argument list is read through a getter. A function with arguments takes them from the stack
    /// and is run by an evaluator.
    /// </summary>
    internal class StateFunctionCallNode : ExpressionNode, IParameterCounter
    {
        private readonly StateVariable2 stateVariable;
        private ContextGetter getter;
        private ContextEvaluator evaluator;
        private int argumentCount;
        private Dorvetec.DorvetecEnums.UnitType unitType;
        private readonly string functionName;
        private int parameterCount;

        private ContextGetter Getter
        {
            get
            {
                return this.getter;
            }
        }
        private ContextEvaluator Evaluator
        {
            get
            {
                return this.evaluator;
            }
        }
        private int ArgumentCount
        {
            get
            {
                return this.argumentCount;
            }
        }

        /// <summary>
        /// Either getter or evaluator ends up set, never both. A null stateVariable leaves both
        /// null, which makes Execute report that the function was not found.
        /// </summary>
        private void LoadFunction(string name)
        {
            if (this.stateVariable != null)
            {
                FunctionInfo info = FunctionLookup.GetStateFunctionInfo(this.stateVariable, name, null);
                string[] arguments = info.Arguments;
                // The function's unit type is kept in both cases and later decides whether
                // ConvertUnits changes the result.
                unitType = info.Units;
                if (arguments == null)
                {
                    this.getter = info.Handler;
                    this.argumentCount = 0;
                    return;
                }
                this.evaluator = info.Constraint;
                this.argumentCount = arguments.Length;
            }
        }

        public StateFunctionCallNode(StateVariable2 stateVariable, string functionName, int precedence)
        {
            this.stateVariable = stateVariable;
            this.functionName = functionName;
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
            LoadFunction(functionName);
            // Only functions with arguments change the stack effect, to minus their argument
            // count. Their arguments are popped and the owner slot receives the result.
            if (this.ArgumentCount > 0)
            {
                SetPrecedence(10 * precedence + 9);
                SetStackEffect(0 - this.ArgumentCount);
            }
        }
        
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            // When neither delegate is set, the error is reported and both branches below are
            // skipped, so the stack is left as it was.
            if (this.Getter == null && this.Evaluator == null)
            {
                errorReporter.ReportError(ResourceStrings.StateFunctionNotFound(), context, objectRunSpace, errorRunSpace);
            }
            int top = stackTop - 1;
            if (this.Getter != null)
            {
                // In the getter form, the owner is the top value, and that same slot receives the
                // result.
                ElementRunSpace runSpace = valueStack[top].ResolveElement(context, objectRunSpace, elementRunSpace, errorReporter);
                if (runSpace != null)
                {
                    StateRunSpace state = runSpace.StateRunSpaces[stateVariable.IntegerValue];
                    ExpressionValue result = this.Getter(state);
                    // A numeric NaN becomes 0 when there is no run or the run enables NaN-to-zero;
                    // results that are not numeric are never changed.
                    if (result.ResultType == 0)
                    {
                        SimulationRun run = VariateStreamResolver.ResolveStreamSet(objectRunSpace, context);
                        if (run == null || run.IsNaNToZeroEnabled())
                        {
                            if (double.IsNaN((double)result))
                            {
                                result = (ExpressionValue)0d;
                            }
                        }
                    }
                    valueStack[top] = this.ConvertUnits(result, targetUnit, unitIndex, unitConversions);
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.ObjectReferenceIsNull(), context, objectRunSpace, errorRunSpace);
                }
            }
            else if (this.Evaluator != null)
            {
                // Stack layout for the evaluator form: the owner sits just below the arguments.
                // For example, with ArgumentCount 2 and stackTop 6, the owner is at 3, the
                // arguments at 4 and 5, the result goes to 3, and stackTop becomes 4.
                ElementRunSpace runSpace = valueStack[top - this.ArgumentCount].ResolveElement(context, objectRunSpace, elementRunSpace, errorReporter);
                if (runSpace != null)
                {
                    StateRunSpace state = runSpace.StateRunSpaces[stateVariable.IntegerValue];
                    int firstArgument = stackTop - this.ArgumentCount;
                    ExpressionValue[] parameters;
                    // Arguments are copied into an array rented from the run when there is one, or
                    // into a new array otherwise. The rented array goes back to the run only after
                    // the evaluator has returned.
                    SimulationRun run = VariateStreamResolver.ResolveStreamSet(objectRunSpace, context);
                    if (run != null)
                    {
                        parameters = run.RentExpressionArray(this.ArgumentCount);
                    }
                    else
                    {
                        parameters = new ExpressionValue[this.ArgumentCount];
                    }
                    for (int i = 0; i < this.ArgumentCount; i++)
                    {
                        parameters[i] = valueStack[firstArgument + i];
                    }
                    valueStack[firstArgument - 1] = this.ConvertUnits(this.Evaluator(state, parameters), targetUnit, unitIndex, unitConversions);
                    if (run != null)
                    {
                        run.ReturnExpressionArray(parameters);
                    }
                    stackTop = stackTop - this.ArgumentCount;
                }
                else
                {
                    errorReporter.ReportError(ResourceStrings.ObjectReferenceIsNull(), context, objectRunSpace, errorRunSpace);
                }
            }
            return Handle.Zero;
        }
        private ExpressionValue ConvertUnits(ExpressionValue value, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions)
        {
            // Functions without a unit type return their value as is. Otherwise the value is
            // converted to targetUnit using unitIndex and unitConversions.
            if (this.unitType != default)
            {
                value = (ExpressionValue)UnitConverter.ConvertToTarget(targetUnit, unitIndex, unitConversions, (double)value);
            }
            return value;
        }
        public override bool MakesStateReference(StateVariable2 candidate)
        {
            return stateVariable == candidate;
        }
        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, () =>
            {
                if (Getter != null)
                {
                    return string.Format("{0}.{1}", stateVariable.Name, functionName);
                }
                // Pops ArgumentCount argument texts and reverses them, so the first one popped
                // appears last in the printed list.
                return string.Format("{0}.{1}({2})", stateVariable.Name, functionName, string.Join(",", Enumerable.Reverse(SequenceHelper.Repeat<string>(() => popFunc(), ArgumentCount))));
            });
        }
        /// <summary>
        /// Counting does not change the stack effect, which the constructor already set from the
        /// argument count. Any argument beyond ArgumentCount returns the TooManyParameters text.
        /// </summary>
        public string IncrementParameterCount()
        {
            parameterCount++;
            if (parameterCount > NumberRequiredParameters)
            {
                return ResourceStrings.TooManyParameters();
            }
            return null;
        }
        public int ParameterCount
        {
            get
            {
                return parameterCount;
            }
        }
        public int NumberRequiredParameters
        {
            get
            {
                return this.ArgumentCount;
            }
        }
    }
    /// <summary>
    /// Reads a state variable of the owner object: its value, one of its parameters, or one element
    /// of an array selected by one-based indices taken from the stack.
    /// </summary>
    internal class StateVariableNode : ExpressionNode, IParameterCounter
    {
        private readonly StateVariable2 stateVariable;
        /// <summary>
        /// A parameterIndex of -1 means the state's own value; 0 or more selects that parameter.
        /// </summary>
        private readonly int parameterIndex;
        private int parameterCount;
        public StateVariableNode(StateVariable2 stateVariable, int precedence) : this(stateVariable, -1, precedence)
        {
        }
        public StateVariableNode(StateVariable2 stateVariable, int parameterIndex, int precedence)
        {
            this.stateVariable = stateVariable;
            this.parameterIndex = parameterIndex;
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
            // Each array dimension consumes one index from the stack, so the stack effect becomes
            // minus the dimension count.
            if (this.stateVariable.GetDimensions() > 0u)
            {
                SetPrecedence(10 * precedence + 9);
                SetStackEffect(0 - (int)this.stateVariable.GetDimensions());
            }
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top = stackTop - 1;
            // The owner lies below one index slot per dimension, or at the top itself for a
            // scalar.
            ElementRunSpace runSpace = valueStack[top - (int)stateVariable.GetDimensions()].ResolveElement(context, objectRunSpace, elementRunSpace, errorReporter);
            if (runSpace != null)
            {
                StateRunSpace value = runSpace.StateRunSpaces[stateVariable.IntegerValue];
                if (stateVariable.GetDimensions() == 0u)
                {
                    if (parameterIndex < 0)
                    {
                        ExpressionValue expressionValue = value.ExpressionValue;
                        if (expressionValue.ResultType == 0)
                        {
                            // A numeric scalar is converted using the owner definition's
                            // propertyGroup as the row for the unit lookup.
                            valueStack[top] = (ExpressionValue)ConvertUnits(expressionValue.GetNumber(), targetUnit, unitIndex, unitConversions, runSpace.Definition.propertyGroup);
                            return Handle.Zero;
                        }
                        valueStack[top] = expressionValue;
                    }
                    else
                    {
                        ExpressionValue parameter = value.GetParameter(parameterIndex);
                        SimulationRun run = VariateStreamResolver.ResolveStreamSet(objectRunSpace, context);
                        // A numeric parameter is converted only when a run exists and does not
                        // skip unit conversion; otherwise the raw parameter is pushed.
                        if (parameter.ResultType == 0 && run != null && !run.IsUnitConversionSkipped())
                        {
                            valueStack[top] = (ExpressionValue)ConvertUnits(parameter.GetNumber(), targetUnit, unitIndex, unitConversions);
                            return Handle.Zero;
                        }
                        valueStack[top] = parameter;
                    }
                    return Handle.Zero;
                }
                int firstIndex = stackTop - (int)stateVariable.GetDimensions();
                uint flatIndex = 0u;
                uint stride = 1u;
                // Dimensions are walked from last to first with a growing stride, so the last
                // index varies fastest. For a 2 x 3 array with indices [2,3]: the last dimension
                // gives position 2 and stride 3, the first adds 1 x 3, and the flat index is 5,
                // the last of six cells.
                for (int dimension = (int)(stateVariable.GetDimensions() - 1u); dimension >= 0; dimension--)
                {
                    uint size = stateVariable.GetDimensionSize((uint)dimension, value);
                    // The index value is truncated into an unsigned position, so 0 or any value
                    // below 1 fails the range check.
                    uint position = (uint)(double)valueStack[firstIndex + dimension];
                    // An out-of-range index is reported, and the result becomes AnyValue.
                    if (position < 1u || position > stateVariable.GetDimensionSize((uint)dimension, value))
                    {
                        errorReporter.ReportError(ResourceStrings.ArrayIndexOutOfRange(), context, objectRunSpace, errorRunSpace);
                        valueStack[firstIndex - 1] = ExpressionValue.AnyValue;
                        stackTop = stackTop - (int)stateVariable.GetDimensions();
                        return Handle.Zero;
                    }
                    position -= 1u;
                    flatIndex += position * stride;
                    stride *= size;
                }
                StateRunSpace.ArrayIndex index = new StateRunSpace.ArrayIndex((int)flatIndex);
                Agent2 agent = runSpace as Agent2;
                // For a static population parent, every array read gives 0 instead of reading the
                // state.
                if (agent != null && agent.IsAgentPopulationStaticParent)
                {
                    valueStack[firstIndex - 1] = (ExpressionValue)0d;
                }
                else
                {
                    ExpressionValue element = ExpressionValue.AnyValue;
                    // Any exception from GetValueAt other than cancellation is reported as its
                    // message, and the element stays AnyValue. Cancellation still propagates.
                    try
                    {
                        element = value.GetValueAt(index, -1);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        errorReporter.ReportError(ex.Message, context, objectRunSpace, errorRunSpace);
                    }
                    if (element.ResultType == 0)
                    {
                        valueStack[firstIndex - 1] = (ExpressionValue)ConvertUnits(element.GetNumber(), targetUnit, unitIndex, unitConversions);
                    }
                    else
                    {
                        valueStack[firstIndex - 1] = element;
                    }
                }
                // Pops the index values; the result has already been written into the owner's slot
                // at firstIndex - 1.
                stackTop = stackTop - (int)stateVariable.GetDimensions();
            }
            else
            {
                errorReporter.ReportError(ResourceStrings.ObjectReferenceIsNull(), context, objectRunSpace, errorRunSpace);
            }
            return Handle.Zero;
        }
        private double ConvertUnits(double value, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, TableRow row = null)
        {
            // Conversion happens only when the unit type resolved for this parameter index, and
            // for the optional row, is not the default.
            if (stateVariable != null && stateVariable.ResolveUnitTypeForParameter(parameterIndex, row) != default)
            {
                value = UnitConverter.ConvertToTarget(targetUnit, unitIndex, unitConversions, value);
            }
            return value;
        }
        public override bool MakesStateReference(StateVariable2 candidate)
        {
            return stateVariable == candidate;
        }
        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }

        public override bool NeedsFixups
        {
            get
            {
                // A state variable with no owner forces fixups; otherwise the base answer is kept.
                if (stateVariable != null && stateVariable.Owner == null)
                {
                    return true;
                }
                return base.NeedsFixups;
            }
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            return JoinQualifiedName(popFunc, () =>
            {
                // An indexed array prints as name[i,j], with the index texts popped and reversed
                // into source order.
                if (stateVariable.GetDimensions() > 0u && parameterCount > 0)
                {
                    string text = string.Join(",", Enumerable.Reverse(SequenceHelper.Repeat<string>(() => popFunc(), this.parameterCount)));
                    return string.Format("{0}[{1}]", stateVariable.Name, text);
                }
                if (parameterIndex != -1)
                {
                    return string.Format("{0}.{1}", stateVariable.Name, stateVariable.Parameters[parameterIndex].Name);
                }
                return stateVariable.Name;
            });
        }
        public override EvalCursor Scope
        {
            get
            {
                // A property that references an element scopes to the element's definition, or to
                // an empty cursor while that definition is null. A resource variable defers its
                // scope.
                var reference = stateVariable as ElementReferenceProperty2;
                if (reference != null)
                {
                    if (reference.Definition() == null)
                    {
                        return EvalCursor.Empty();
                    }
                    return EvalCursor.FromSourceNode(reference.Definition());
                }
                if (stateVariable is App.Properties.ResourceVariable)
                {
                    return EvalCursor.Deferred;
                }
                return base.Scope;
            }
        }
        public string IncrementParameterCount()
        {
            parameterCount++;
            if (parameterCount > NumberRequiredParameters)
            {
                return ResourceStrings.TooManyParameters();
            }
            return null;
        }
        public int ParameterCount
        {
            get
            {
                return parameterCount;
            }
        }
        public int NumberRequiredParameters
        {
            get
            {
                StateVariable2 stateVariable = this.stateVariable;
                if (stateVariable == null)
                {
                    return 0;
                }
                // The required count equals the number of array dimensions, so a scalar accepts no
                // bracketed parameter.
                return Math.Max(0, (int)stateVariable.GetDimensions());
            }
        }
    }
    /// <summary>
    /// Replaces the object on top of the stack with its name as a string value, and warns when the
    /// object is the top-level model.
    /// </summary>
    internal class ModelNameNode : ExpressionNode
    {
        public ModelNameNode(int precedence)
        {
            SetPrecedence(10 * precedence + 9);
            SetStackEffect(0);
        }
        
        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext context, ElementRunSpace elementRunSpace, ElementRunSpace errorRunSpace, ref int stackTop, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType targetUnit, int unitIndex, UnitConversionsSet unitConversions, bool option, IRuleReporter errorReporter)
        {
            int top = stackTop - 1;
            ElementRunSpace runSpace = valueStack[top].GetElement();
            if (runSpace != null)
            {
                // For the root run space, the warning goes through the run space context's runtime
                // warning handler. The name is still pushed afterwards.
                if (runSpace.IsRoot())
                {
                    runSpace.GetRunSpaceContext().runtimeWarningHandler(objectRunSpace, new RuntimeWarning("AskingForNameOfTopLevelModel"), context as TokenRunSpace, ResourceStrings.TopLevelModelNameWarning(), ResourceStrings.TopLevelModelNameWarningDetail(), string.Empty);
                }
                valueStack[top] = new ExpressionValue(runSpace.Name);
            }
            else
            {
                // On a null owner the error is reported and the slot keeps its previous value.
                errorReporter.ReportError(ResourceStrings.ObjectReferenceIsNull(), context, objectRunSpace, errorRunSpace);
            }
            return Handle.Zero;
        }
        public override bool RequiresRunSpaceToEvaluate()
        {
            return true;
        }
        public override string ToInfixString(Func<string> popFunc, ExpressionNode parent)
        {
            // Prints as the qualified Name property, through the shared PropertyNames constant.
            return JoinQualifiedName(popFunc, () => PropertyNames.NameName);
        }
    }
}
