/*
 * Turns a dotted name, read relative to a property instance's model, into a record of what it
 * points at: a target property plus a table, a compiled table expression, a repeat group, or an
 * owning element with its kind. Resolve tries these cases in a fixed order: a column of a named
 * table, a compiled table expression (only with the Compile flag), a child of a named repeat
 * group, and then an owner chosen by the first node. In each case the target must be of type T and
 * must not be the anchor's own definition or must pass QualifyAsValidReference.
 * TryGetTableReference is the helper that compiles the leading tokens.
 */
namespace AddInLoader
{
    using App.Bindings;
    using App.Containers;
    using App.Elements;
    using App.Facility;
    using App.Memory;
    using App.Model;
    using App.Properties;
    using App.Tables;
    using Engine;
    using Parsing;
    using ParsedPath = Parsing.ExpressionParser.ParsedPath;
    using Targets;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Only the static factories fill an instance, through the private setters, so each instance
    /// carries just the fields of the case that produced it and leaves the rest null.
    /// </summary>
    internal class ElementReference2
    {
        private ElementDefinitionBase scope;
        private PropertyDefinition target;
        private Table2 table;
        private IExpressionEvaluator tableReference;
        private RepeatingPropertyDefinition repeatGroup;
        /// <summary>
        /// Records which resolution branch succeeded, so it tells a caller which of the other
        /// fields are set.
        /// </summary>
        private Dorvetec.ElementType elementType;

        internal ElementDefinitionBase GetScope() => scope;
        private void SetScope(ElementDefinitionBase value) => scope = value;

        internal PropertyDefinition GetTarget() => target;
        private void SetTarget(PropertyDefinition value) => target = value;

        internal Table2 GetTable() => table;
        private void SetTable(Table2 value) => table = value;

        internal IExpressionEvaluator GetTableReference() => tableReference;
        private void SetTableReference(IExpressionEvaluator value) => tableReference = value;

        internal RepeatingPropertyDefinition GetRepeatGroup() => repeatGroup;
        private void SetRepeatGroup(RepeatingPropertyDefinition value) => repeatGroup = value;

        internal Dorvetec.ElementType GetElementType() => elementType;
        private void SetElementType(Dorvetec.ElementType value) => elementType = value;

        /// <summary>
        /// Creates a reference to the given data table.
        /// </summary>
        public static ElementReference2 ForDataTable(Table2 anchorDef)
        {
            // No target is set here; the reference stands for the whole table.
            ElementReference2 i = new ElementReference2();
            i.SetTable(anchorDef);
            i.SetElementType(Dorvetec.ElementType.DataTable);
            return i;
        }

        /// <summary>
        /// Returns null whenever no case matches, the name is blank, the anchor is not of a
        /// reference type, or the anchor has no parent model. For example, "Orders.Qty" splits into
        /// two nodes; if the model has a table Orders with a column Qty of type T, the result is a
        /// DataTable reference holding both.
        /// </summary>
        public static ElementReference2 Resolve<T>(PropertyInstance anchorProp, string compileString, PropertyInstance.PropertyFlags flags = PropertyInstance.PropertyFlags.IncludeAll) where T : PropertyDefinition
        {
            if (compileString == null)
                return null;

            if (string.IsNullOrWhiteSpace(compileString))
                return null;

            // A name without a dot leaves nodes null and is handled like a single node: the whole
            // string is looked up as a property of the model itself.
            string[] nodes;
            if (compileString.IndexOf('.') == -1)
                nodes = null;
            else
                nodes = compileString.Split('.');

            if (nodes != null && nodes.Length == 0)
                return null;

            if (!anchorProp.GetDefinition().IsReferenceType())
                return null;

            FacilityModel currScope = anchorProp.ParentModel;
            if (currScope == null)
                return null;

            string lastNode = null;

            ElementDefinitionBase retOwner;
            Dorvetec.ElementType elementType;

            if (nodes == null || nodes.Length == 1)
            {
                // A single node always belongs to the current model and gives an Object reference.
                retOwner = currScope;
                elementType = Dorvetec.ElementType.Object;
                lastNode = compileString;
            }
            else
            {
                if (nodes.Length == 2)
                {
                    lastNode = nodes[1];
                    string tableName = nodes[0];

                    // Column of a table of the current model
                    Table2 tableDef = currScope.GetTables().Find(tableName);
                    if (tableDef != null)
                    {
                        PropertyDefinition column = tableDef.GetScopeContext().Find(lastNode);
                        if (column != null && PropertyInstance.IsOfType<T>(column))
                        {
                            // Casting to object makes this a reference comparison; it keeps a
                            // property from referring to itself.
                            if (column == (object)anchorProp.GetDefinition())
                                return null;

                            ElementReference2 i = new ElementReference2();
                            i.SetTarget(column);
                            i.SetTable(tableDef);
                            i.SetElementType(Dorvetec.ElementType.DataTable);
                            return i;
                        }
                    }
                }

                // This runs only with the Compile flag and needs at least three parsed tokens: the
                // last token names the column or child, and the tokens before it must compile to a
                // table or a matching kind.
                if (flags.HasFlag(PropertyInstance.PropertyFlags.Compile) &&
                    TryGetTableReference(ExpressionParser.Parse(compileString, null), currScope, ExpressionKind.Kind11, 3, out IExpressionEvaluator tableRefExpr, out EvalCursor? endingScope, out Token2? lastToken, out string _))
                {
                    PropertyDefinition extraProp = null;
                    // The ending scope decides where the last token's text is looked up: among the
                    // table's columns, or among the repeat group's own child definitions.
                    Table2 endingTable = endingScope?.Value as Table2;
                    if (endingTable != null)
                    {
                        ElementCollection columns = endingTable.GetScopeContext();
                        string columnName = lastToken?.Text ?? string.Empty;
                        extraProp = columns.Find(columnName);
                    }
                    else
                    {
                        RepeatingPropertyDefinition endingRepeatGroup = endingScope?.Value as RepeatingPropertyDefinition;
                        if (endingRepeatGroup != null)
                        {
                            PropertyDefinitionSet childDefs = endingRepeatGroup.ChildDefinitions;
                            string childName = lastToken?.Text ?? string.Empty;
                            extraProp = childDefs.Find(childName, RuleOrigin.Own);
                        }
                    }

                    if (extraProp != null && PropertyInstance.IsOfType<T>(extraProp))
                    {
                        if (extraProp == (object)anchorProp.GetDefinition())
                            return null;

                        ElementReference2 i = new ElementReference2();
                        i.SetTarget(extraProp);
                        i.SetTableReference(tableRefExpr);
                        i.SetElementType(Dorvetec.ElementType.DataTable);
                        return i;
                    }
                }

                // The remaining lookups by name need exactly two nodes, so longer paths that did
                // not resolve as an expression fail here.
                if (nodes.Length != 2)
                {
                    return null;
                }

                lastNode = nodes[1];
                string repGroupName = nodes[0];

                // Property within a repeat group
                RepeatingPropertyDefinition repeatDef = currScope.GetProperties().Find(repGroupName, RuleOrigin.Inherited) as RepeatingPropertyDefinition;
                if (repeatDef != null)
                {
                    // Only the group's own children are searched, while the group itself may be
                    // inherited by the model.
                    PropertyDefinition childProp = repeatDef.ChildDefinitions.Find(lastNode, RuleOrigin.Own);
                    if (childProp != null && PropertyInstance.IsOfType<T>(childProp))
                    {
                        if (childProp == (object)anchorProp.GetDefinition())
                            return null;

                        ElementReference2 i = new ElementReference2();
                        i.SetTarget(childProp);
                        i.SetRepeatGroup(repeatDef);
                        i.SetElementType(Dorvetec.ElementType.RepeatGroup);
                        return i;
                    }
                }

                // The first node picks the owner: "My" means the current model, then a token class
                // of that name, then another definition of that name, but only when the anchor
                // allows dynamic object references.
                if (Csv.NameComparer.AreEqual(nodes[0], "My"))
                {
                    retOwner = currScope;
                    elementType = Dorvetec.ElementType.Object;
                }
                else if ((retOwner = currScope.GetTokenClasses().FindByName(nodes[0])) != null)
                {
                    elementType = Dorvetec.ElementType.ActiveToken;
                }
                else
                {
                    if (anchorProp.SupportsDynamicObjectPropertyReferences)
                    {
                        FacilityModel otherClassDef = currScope.GetDefinitionRegistry().GetDefinitionByName(nodes[0]);
                        retOwner = otherClassDef as EntityDefinition;
                        // Under a hidden parent model any definition found is accepted as the
                        // owner, not only an EntityDefinition.
                        if (anchorProp.ParentModel?.IsHidden() ?? false)
                            retOwner = otherClassDef;
                    }
                    if (retOwner != null)
                        elementType = Dorvetec.ElementType.AssociatedObject;
                    else
                        return null;
                }
            }

            // Property within the repeat group that holds the anchor property
            PropertyDefinition found;
            // When the anchor sits in a repeat group, the last node is looked up in the owner's
            // property at the same index as that group's definition; the index check keeps the
            // lookup in range.
            RepeatGroup repeatContext = anchorProp.GetContext().RepeatGroup;
            if (repeatContext != null && repeatContext.Definition is RepeatingPropertyDefinition)
            {
                RepeatingPropertyDefinition ownerRepeatDef = null;
                if (repeatContext.Definition.Index < retOwner.GetProperties().Count)
                    ownerRepeatDef = retOwner.GetProperties()[repeatContext.Definition.Index] as RepeatingPropertyDefinition;

                PropertyDefinitionSet childDefs = ownerRepeatDef != null ? ownerRepeatDef.ChildDefinitions : null;
                PropertyDefinition childProp;
                if (childDefs == null)
                    childProp = null;
                else
                    childProp = childDefs.Find(lastNode, RuleOrigin.Own);

                found = childProp;
                // A name found in the group context settles the outcome here, either a reference
                // or null, without falling back to the owner's own properties.
                if (found != null)
                {
                    if (PropertyInstance.IsOfType<T>(found) && anchorProp.GetDefinition().QualifyAsValidReference(found))
                    {
                        ElementReference2 i = new ElementReference2();
                        i.SetScope(retOwner);
                        i.SetTarget(found);
                        i.SetElementType(elementType);
                        return i;
                    }
                    return null;
                }
            }

            // Otherwise the owner's properties, including inherited ones, are searched.
            found = retOwner.GetProperties().Find(lastNode, RuleOrigin.Inherited);
            if (found != null)
            {
                if (PropertyInstance.IsOfType<T>(found) && anchorProp.GetDefinition().QualifyAsValidReference(found))
                {
                    ElementReference2 i = new ElementReference2();
                    i.SetScope(retOwner);
                    i.SetTarget(found);
                    i.SetElementType(elementType);
                    return i;
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// All outputs start as null, so they stay null on every failure path; error is only what
        /// the compiler reports. It succeeds when the compiled scope is of Kind10 holding a Table2,
        /// or is of the expected kind.
        /// </summary>
        internal static bool TryGetTableReference(ParsedPath parsed, FacilityModel objectDefinition, ExpressionKind? expectedKind, int minTokenCount, [NotNullWhen(true)] out IExpressionEvaluator tableRefExpression, [NotNullWhen(true)] out EvalCursor? endingScope, [NotNullWhen(true)] out Token2? lastToken, out string error)
        {
            endingScope = null;
            tableRefExpression = null;
            lastToken = null;
            error = null;
            // Null tokens make the lifted comparison false, so no tokens fail the same way as too
            // few.
            if (parsed.GetError() == null && parsed.GetTokens()?.Length >= minTokenCount)
            {
                Token2 nextToken = parsed.GetTokens()[parsed.GetTokens().Length - 1];
                // The last token must be a named Member1; it is not compiled and is returned as
                // lastToken.
                if (nextToken.Kind == ItemState.Member1 && nextToken.Text != null)
                {
                    // The tokens are compiled from index 0 with the bound Length - 2; with five
                    // tokens the bound is 3, and token 4 becomes lastToken.
                    tableRefExpression = ExpressionCompiler.CompileTokens(parsed.GetTokens(), 0, parsed.GetTokens().Length - 2, objectDefinition, false, true, true, out error);
                    if (tableRefExpression != null)
                    {
                        EvalCursor temp = tableRefExpression.EndingScope;
                        if ((temp.Kind == ExpressionKind.Kind10 && temp.Value is Table2) || temp.Kind == expectedKind)
                        {
                            lastToken = nextToken;
                            endingScope = temp;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public ElementReference2()
        {
        }
    }
}
