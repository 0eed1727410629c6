/*
 * Evaluates a property read on an element taken from the value stack, optionally followed by an
 * index. Execute resolves the stack entry to a row through an ElementResolver and picks the
 * context object. It then reads the property instance, checks element results against the
 * property's FacilityModel, converts numbers from base units, applies the index when one parameter
 * was counted, and writes the result over the element's slot. IncrementParameterCount runs while
 * parsing and sets m_parameterCount, which Execute, ToInfixString and the stack effect all depend
 * on.
 */
using App.Elements;
using Engine;
using AddInContexts;
using App.Bindings;
using App.ModelHelper;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using Csv;
using AutoCompleteProviders;
using App.Model;
using App.Facility;
using App.Properties;
using AgentModel;
using App.ResourceLocations;
using Parsing;
using App.Expressions2;

namespace App.Expressions
{
    class ElementReferenceExpression : ExpressionNode, IParameterCounter
    {
        readonly PropertyDefinition m_property;
        /// <summary>
        /// Non-null only when the property is a NumericPropertyDefinition; only then can number
        /// results be unit-converted.
        /// </summary>
        readonly NumericPropertyDefinition m_userProperty;
        /// <summary>
        /// Set by IncrementParameterCount; only the value 1 makes Execute and ToInfixString handle
        /// an index.
        /// </summary>
        int m_parameterCount;

        public PropertyDefinition Element => m_property;

        public ElementReferenceExpression(PropertyDefinition property, int ILoc)
        {
            m_property = property;
            m_userProperty = m_property as NumericPropertyDefinition;
            // Precedence is 10 * ILoc + 9, so ILoc 2 gives 29. The stack effect stays 0 until an
            // index is counted, because the element slot is read and overwritten in place.
            SetPrecedence(10 * ILoc + 9);
            SetStackEffect(0);
        }

        public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext runSpace, ElementRunSpace contextObject, ElementRunSpace contextObject2, ref int stackIndex, ExpressionValue[] valueStack, UnitType defaultTimeUnit, int defaultTimeExponent, UnitConversionsSet unitConversions, bool requireResultExactly, IRuleReporter errorReporter)
        {
            int StackPainter = stackIndex - 1;
            // With an index, the element sits one below the top. For example, stackIndex 5 gives
            // StackPainter 4 and StackBase 3.
            int StackBase = StackPainter - m_parameterCount;
            int StackTop = StackPainter;
            ElementRunSpace objWithProp = null;
            TableRow rpDef = null;
            ObjectRunSpace PreCompObject = null;
            ExpressionValue rpObject = valueStack[StackBase];
            int StorageSlot = -1;
            if (rpObject.ResultType == ExpressionResultType.ElementReference)
            {
                // Kept as the fallback context object when none is passed in.
                objWithProp = rpObject.GetElement();
            }
            using ElementResolver resolver = rpObject.ResolveRow(runSpace, objectRunSpace, contextObject, m_property.dup, errorReporter);
            // The resolver from the using declaration lives until Execute returns. A null rpDef
            // sends control to the error branch at the end.
            rpDef = resolver.A();
            PreCompObject = resolver.a();
            StorageSlot = resolver.B();
            if (rpDef != null)
            {
                PropertyInstance PropDef = rpDef[m_property.dup];
                // A passed-in context is replaced by its ParentObjectRunSpace2 when it has one. A
                // missing context falls back to the element from the stack.
                if (contextObject != null && contextObject.ParentObjectRunSpace2 != null)
                    contextObject = contextObject.ParentObjectRunSpace2;
                else if (contextObject == null)
                    contextObject = objWithProp;
                // A row reference always clears the context, whatever was chosen above.
                if (rpObject.IsRowReference())
                    contextObject = null;
                ExpressionValue r = (ExpressionValue)PropDef.A(runSpace, PreCompObject, contextObject, contextObject2, requireResultExactly, StorageSlot);
                // When m_property.HXE is a FacilityModel and the value is an element whose
                // Definition.dVy is a FacilityModel, any relation other than gMZ is reported. The
                // value is still written afterwards.
                if (this.m_property.HXE is FacilityModel testType && r.ResultType == ExpressionResultType.ElementReference)
                {
                    FacilityModel valueType = (r.GetElement()?.Definition.dVy) as FacilityModel;
                    if (valueType != null)
                    {
                        if (valueType.CompareInheritance(testType) != FacilityModel.FacilityRelation.gMZ)
                            errorReporter.ReportError(string.Format(ResourceStrings.NS(), testType?.Name, valueType.Name), runSpace, objectRunSpace, contextObject2);
                    }
                }
                if (r.ResultType == ExpressionResultType.Number && m_userProperty != null)
                {
                    // Numbers are converted from base units into the default time unit only when
                    // ResolveUnitType on PropDef.BW() gives a unit other than Unspecified.
                    if (m_userProperty.ResolveUnitType(PropDef.BW()) != UnitType.Unspecified)
                        r = (ExpressionValue)UnitConverter.ConvertFromBase(defaultTimeUnit, defaultTimeExponent, unitConversions, r.GetNumber());
                }
                if (m_parameterCount == 1)
                {
                    // The index is on top of the stack. The int cast truncates, so 2.9 becomes
                    // index 2.
                    var index = (int)valueStack[stackIndex - 1].GetNumber();
                    // Dropping the index makes StackTop equal StackBase, so the result overwrites
                    // the element's slot: with stackIndex 5 it lands at 3 and stackIndex becomes
                    // 4.
                    stackIndex--;
                    StackTop--;
                    Agent2 indexedObject = null;
                    if (r.ResultType == ExpressionResultType.ElementReference)
                    {
                        indexedObject = r.GetElement() as Agent2;
                        if (indexedObject != null)
                        {
                            // The index is one-based. Index 2 reads Cjv[1] and needs a count of at
                            // least 2; index 0 gives -1 and is out of range.
                            int zeroIndex = index - 1;
                            // Only an agent with IsAgentPopulationStaticParent supplies entries.
                            // Any other agent has count 0 and gets the error that takes only the
                            // index.
                            int count = indexedObject.IsAgentPopulationStaticParent ? indexedObject.GetHierarchicalDisplayName().Cjv.Count : 0;
                            if (zeroIndex >= 0 && zeroIndex < count)
                                r = (ExpressionValue)indexedObject.GetHierarchicalDisplayName().Cjv[zeroIndex];
                            else if (count == 0)
                                errorReporter.ReportError(string.Format(ResourceStrings.Lo(), index), runSpace, objectRunSpace, contextObject2);
                            else
                                errorReporter.ReportError(string.Format(ResourceStrings.LO(), index, count), runSpace, objectRunSpace, contextObject2);
                        }
                    }
                    // Any value that is not an Agent2 element cannot be indexed, including numbers
                    // and null elements.
                    if (indexedObject == null)
                        errorReporter.ReportError(ResourceStrings.LP(), runSpace, objectRunSpace, contextObject2);
                }
                valueStack[StackTop] = r;
            }
            else
            {
                // No row was resolved, so only the error is reported and no stack slot is written.
                errorReporter.ReportError(ResourceStrings.My(), runSpace, objectRunSpace, contextObject2);
            }
            return Handle.Zero;
        }

        public override bool MakesPropertyReference(PropertyDefinition p)
        {
            return m_property == p;
        }

        public override bool MakesPropertyReference(string s, Type t)
        {
            if (m_property == null) return false;
            // Matches only when the name and the exact runtime type both agree; an instance of a
            // subclass of t does not match.
            return NameComparer.a(s, m_property.Name) && m_property.GetType() == t;
        }

        public override EvalCursor Scope
        {
            get
            {
                // Scope is chosen in this order: an explicit ExpressionScope, then an empty cursor
                // for any-element references, then the HXE type, then the base scope.
                if (m_property.ExpressionScope.HasValue)
                    return m_property.ExpressionScope.Value;
                else if (m_property.ElementReferenceValueIsAnyElement)
                    return EvalCursor.Empty();
                else
                {
                    ElementDefinitionBase pType = m_property.HXE;
                    if (pType != null)
                        return EvalCursor.FromSourceNode(pType);
                    else
                        return base.Scope;
                }
            }
        }

        public override string ToInfixString(Func<string> popFunc, ExpressionNode next)
        {
            return JoinQualifiedName(popFunc, () =>
            {
                string name = m_property.Name;
                string name2 = String.Empty;
                // A name that fails identifier validation is shown as CsvEscaping.D(name) instead.
                if (!NameValidator.TryValidateIdentifier(NameParser.A(name), false, ref name2, false))
                    name = CsvEscaping.D(name);
                // With an index the text is name[index], where the index text comes from popFunc.
                if (m_parameterCount == 1)
                    return String.Format("{0}[{1}]", name, popFunc());
                else
                    return name;
            });
        }

        public string IncrementParameterCount()
        {
            ++m_parameterCount;
            // Counting an index means the expression pops one extra value, so the stack effect
            // becomes -1.
            SetStackEffect(-1);
            // MaximumParameterCount is 0 or 1. So a first index on a property without the gMZ
            // relation, or any second index, returns the non-null string.
            if (m_parameterCount > MaximumParameterCount)
                return ResourceStrings.nE();
            return null;
        }

        /// <summary>
        /// Recomputed on every read from the property's current HXE and HXo; it gives 0 whenever
        /// HXE is not a FacilityModel.
        /// </summary>
        int MaximumParameterCount => m_property.HXE is FacilityModel t && t.HXo != null && t.CompareInheritance(FacilityModel.a(t.HXo)) == FacilityModel.FacilityRelation.gMZ ? 1 : 0;

        public int ParameterCount => m_parameterCount;

        /// <summary>
        /// The index is optional, so no parameter is required.
        /// </summary>
        public int NumberRequiredParameters => 0;
    }
}
