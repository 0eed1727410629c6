/*
 * Turns token sequences from expressions into resolved references. It handles element paths, which
 * may start with My, a Foreign, Candidate or Owner specifier, a token class, a table, a registered
 * definition or a member, and may chain through attached objects. It also handles table or repeat
 * group references with row, column and index subscripts. Each Resolve method takes a token array
 * and an index, moves the index past what it used, and reports failure as an error message in its
 * result struct. ResolveElementPath and ResolveTableReference build on ResolveChainStep,
 * ResolveSubscript and ResolveObjectPath, and InvokeContext later reads a cell from what a table
 * reference found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AddInContexts;
using AgentModel;
using App.Bindings;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using Csv;
using Parsing;
using Dorvetec;

namespace Engine
{
    /// <summary>
    /// Has only static methods and keeps no state, so the token index, passed by ref or returned,
    /// is all that links one resolution step to the next.
    /// </summary>
    class ReferenceResolver
    {
        /// <summary>
        /// Result of ResolveElementPath: the resolved state, the index of the first token not used,
        /// and an error message that is null on success.
        /// </summary>
        public struct ElementPathResult
        {
            public readonly EvalState Element;
            public readonly int NextIndex;
            public readonly string ErrorMessage;
            public ElementPathResult(EvalState element, int nextIndex, string errorMessage) { this.Element = element; this.NextIndex = nextIndex; this.ErrorMessage = errorMessage; }
        }

        /// <summary>
        /// CanContinue is true for errors found after the table or repeat group name matched, such
        /// as bad subscripts or a missing column name. It is false when the name or the named
        /// column cannot be found, and on success.
        /// </summary>
        public struct TableReferenceResult
        {
            public readonly InvokeContext TableReference;
            public readonly int NextIndex;
            public readonly string ErrorMessage;
            public readonly bool CanContinue;
            public TableReferenceResult(InvokeContext tableReference, int nextIndex, string errorMessage, bool canContinue) { this.TableReference = tableReference; this.NextIndex = nextIndex; this.ErrorMessage = errorMessage; this.CanContinue = canContinue; }
        }

        /// <summary>
        /// ResolveSubscript passes AllowParent and AllowDefinition to the compiler as one parent
        /// switch. UpperBits is 255 minus the low three bits, 248, so it includes Member (8).
        /// </summary>
        [Flags]
        public enum ReferenceFlags
        {
            None = 0,
            AllowParent = 1,
            AllowDefinition = 2,
            Foreign = 4,
            Member = 8,
            All = 255,
            UpperBits = 248
        }

        /// <summary>
        /// An empty link with no error means the name is not an element of the model, and callers
        /// then try something else.
        /// </summary>
        private struct ChainStep
        {
            public ElementPathLink ResultObject;
            public string ErrorMessage;
        }

        public struct ObjectPathResult
        {
            public ElementPathLink Result;
            public string Error;
        }

        public struct SubscriptResult
        {
            public IExpressionEvaluator Subscript;
            public string Error;
        }

        /// <summary>
        /// Index is the token index of the last name joined into DottedName.
        /// </summary>
        public struct DottedNameSegment
        {
            public int Index;
            public string DottedName;
        }

        /// <summary>
        /// Matches the token at nextIndex against owner's elements and, on a match, uses that token
        /// and any bracket subscript after it. A null owner, or a name owner does not hold, gives
        /// an empty link with no error and leaves nextIndex alone. Callers therefore test
        /// ResultObject.element, not the error.
        /// </summary>
        private static ChainStep ResolveChainStep(FacilityModel owner, ReferenceFlags flags, Token2[] tokens, ref int nextIndex, bool requirePublic)
        {
            ElementPathLink path = ElementPathLink.Empty;
            if (owner != null)
            {
                // Running out of tokens is an error only when there is an owner to look in.
                if (tokens.Length <= nextIndex) return new ChainStep() { ErrorMessage = ResourceStrings.IncompleteReference() };

                Token2 token = tokens[nextIndex];
                string name = token.Text;
                Element element = owner.FindElement(name, null);
                if (element != null)
                {
                    // A non-public element is rejected only when requirePublic is true.
                    if (!element.IsPublic() & requirePublic)
                    {
                        return new ChainStep() { ErrorMessage = ResourceStrings.IncompleteReference() };
                    }
                    path.element = element;
                    // Null when the element's definition is not a model, which makes a following
                    // bracket an error.
                    FacilityModel definition = element.definition as FacilityModel;
                    // The name is used before the bracket check, so after an indexing error
                    // nextIndex already points past it.
                    ++nextIndex;
                    if (nextIndex < tokens.Length)
                    {
                        token = tokens[nextIndex];
                        // A bracket is allowed only after an agent definition. The subscript
                        // compiles in owner's scope, and ResolveSubscript moves nextIndex past the
                        // group.
                        if (token.Kind == ItemState.Member22)
                        {
                            if (definition is AgentDefinition)
                            {
                                SubscriptResult subscriptResult = ResolveSubscript(owner, flags, tokens, ref nextIndex);
                                if (subscriptResult.Error != null)
                                {
                                    return new ChainStep() { ErrorMessage = subscriptResult.Error };
                                }
                                path.index = subscriptResult.Subscript;
                            }
                            else
                            {
                                return new ChainStep() { ErrorMessage = "Trying to index into a non-agent instance" };
                            }
                        }
                    }
                }
            }
            return new ChainStep() { ResultObject = path };
        }

        /// <summary>
        /// Compiles the one bracket group at nextIndex. Foreign sets the compiler's foreign switch,
        /// AllowParent or AllowDefinition its parent switch, and Member its member switch.
        /// </summary>
        public static SubscriptResult ResolveSubscript(FacilityModel owner, ReferenceFlags flags, Token2[] tokens, ref int nextIndex)
        {
            ExpressionParser.BracketGroup[] bracketGroups = ExpressionParser.GetBracketGroups(tokens, nextIndex, ItemState.Member22);

            // More than one group is rejected here, while ResolveTableReference accepts up to two.
            if (bracketGroups.Length != 1)
                return new SubscriptResult() { Error = "You can only index in one dimension" };

            string expressionParseError = null;
            ExpressionParser.BracketGroup bracketGroup = bracketGroups[0];
            IExpressionEvaluator subscriptExpr = ExpressionCompiler.CompileTokens(tokens, bracketGroup.FirstIdx, bracketGroup.LastIdx, owner, (flags & ReferenceFlags.Foreign) == ReferenceFlags.Foreign, (flags & ReferenceFlags.AllowDefinition) == ReferenceFlags.AllowDefinition || (flags & ReferenceFlags.AllowParent) == ReferenceFlags.AllowParent, (flags & ReferenceFlags.Member) == ReferenceFlags.Member, out expressionParseError);
            // On a failed compile nextIndex is left unchanged.
            if (subscriptExpr == null)
            {
                return new SubscriptResult() { Error = expressionParseError };
            }

            // Skips the token after the last compiled one: if the expression ends at token 5,
            // reading resumes at token 7.
            nextIndex = bracketGroup.LastIdx + 2;

            return new SubscriptResult() { Subscript = subscriptExpr };
        }

        /// <summary>
        /// While the current link names an element whose definition is a model, the next token is
        /// looked up among that model's elements. Each link that gets extended is passed to
        /// addChild before it is replaced. The callback thus sees the passed-over links in order,
        /// and Result is the last link.
        /// </summary>
        public static ObjectPathResult ResolveObjectPath(ElementPathLink path, Token2[] tokens, ReferenceFlags flags, Action<ElementPathLink> addChild, ref int nextIndex)
        {
            ElementPathLink current = ElementPathLink.Empty;

            // Only an attached object starts the walk; any other path comes back unchanged and no
            // token is read.
            if (path.element is AttachedObjectType)
            {
                current = path;
            }

            while (current.element != null && !current.IsResolved())
            {
                // The cast holds because IsResolved is false only when the definition is a model.
                FacilityModel owner = (FacilityModel)current.element.definition;

                // An attached object whose model still needs a member name cannot be the last
                // token.
                if (tokens.Length <= nextIndex) return new ObjectPathResult() { Error = ResourceStrings.IncompleteReference() };

                // requirePublic is true, so only public members of an attached model can be
                // reached.
                ChainStep result = ResolveChainStep(owner, flags, tokens, ref nextIndex, true);
                if (result.ErrorMessage != null) return new ObjectPathResult() { Error = result.ErrorMessage };

                path = result.ResultObject;

                if (path.element != null)
                {
                    if (!path.element.IsPublic())
                    {
                        return new ObjectPathResult() { Error = ResourceStrings.IncompleteReference() };
                    }
                    // Records the link being left, not the newly found one.
                    addChild(current);
                    // The walk goes on only into further attached objects; any other element found
                    // ends it as the result.
                    if (path.element is AttachedObjectType)
                    {
                        current = path;
                    }
                    else
                    {
                        current = ElementPathLink.Empty;
                    }
                }
                else
                {
                    // No member of that name: the attached object itself is the result, and the
                    // token is left for the caller.
                    path = current;
                    current = ElementPathLink.Empty;
                }
            }

            return new ObjectPathResult() { Result = path };
        }

        /// <summary>
        /// ResolveElementPath honours these words only with the Foreign flag, while
        /// ResolveTableReference checks them whatever its arguments say.
        /// </summary>
        public static bool IsForeignSpecifier(string label)
        {
            return NameComparer.AreEqual(label, "Foreign") || NameComparer.AreEqual(label, "Candidate") || NameComparer.AreEqual(label, "Owner");
        }

        /// <summary>
        /// Tries, in order: My, an optional specifier, a token class or table of the parent, a
        /// registered definition, then a member of the parent. The flags gate each of these.
        /// </summary>
        public static ElementPathResult ResolveElementPath(Token2[] tokens, int startIdx, FacilityModel parentObjectDefinition, ReferenceFlags flags)
        {
            EvalState state = default(EvalState);
            int nextIdx = startIdx;
            // An empty array gives a default state, startIdx and no error.
            if (tokens.Length == 0)
            {
                return new ElementPathResult(state, nextIdx, null);
            }

            string token = tokens[nextIdx].Text;
            // My names the parent object itself and counts only with the Member flag.
            if (NameComparer.AreEqual(token, "My") && (flags & ReferenceFlags.Member) == ReferenceFlags.Member)
            {
                state.SetDefinition((ElementDefinitionBase)parentObjectDefinition);
                state.SetElementType(ElementType.Object);
                ++nextIdx;
            }
            else
            {
                // The specifier is stored and skipped. It then blocks the token class and table
                // lookups below and, with a parent, allows the registry lookup without
                // AllowDefinition.
                if ((flags & ReferenceFlags.Foreign) == ReferenceFlags.Foreign && IsForeignSpecifier(token))
                {
                    state.SetSpecifier(token);                              // Store to say we want foreign/candidate/owner
                    ++nextIdx;
                    if (nextIdx >= tokens.Length) return new ElementPathResult(state, nextIdx, string.Format(ResourceStrings.MissingNameAfterSpecifier(), token));
                    token = tokens[nextIdx].Text;
                }

                if (parentObjectDefinition != null && (flags & ReferenceFlags.AllowParent) == ReferenceFlags.AllowParent && !state.HasSpecifier())
                {
                    // FindByName may return null. A table of the same name found next replaces any
                    // token class.
                    state.SetDefinition(parentObjectDefinition.GetTokenClasses().FindByName(token));
                }
                if (parentObjectDefinition != null && !state.HasSpecifier())
                {
                    Table2 table = parentObjectDefinition.GetTables().FindTable(token);
                    if (table != null)
                    {
                        state.SetDefinition(table.GetScopeContext().GetDefinition());
                    }
                }

                // A definition that is neither a token nor a table state keeps whatever element
                // type the state had.
                if (state.GetDefinition() != null)
                {
                    if (state.GetDefinition() is TokenDefinition)
                    {
                        state.SetElementType(ElementType.ActiveToken);
                    }
                    else if (state.GetDefinition() is TableStateDefinition)
                    {
                        state.SetElementType(ElementType.DataTable);
                    }

                    ++nextIdx;
                    // A data table may be followed by a row subscript, and the path then carries
                    // only the index. A subscript that fails to compile is dropped without an
                    // error, and nextIdx stays at the bracket.
                    if (state.GetElementType() == ElementType.DataTable && nextIdx < tokens.Length)
                    {
                        SubscriptResult subscriptInfo = ResolveSubscript(parentObjectDefinition, flags, tokens, ref nextIdx);
                        if (subscriptInfo.Subscript != null)
                        {
                            state.SetPath(new ElementPathLink() { index = subscriptInfo.Subscript });
                        }
                    }
                }
                else
                {
                    if (parentObjectDefinition != null)
                    {
                        // With a parent, the whole registry is searched by name when
                        // AllowDefinition or a specifier permits it; the result is an associated
                        // object.
                        if ((flags & ReferenceFlags.AllowDefinition) == ReferenceFlags.AllowDefinition || state.HasSpecifier())
                        {
                            state.SetDefinition((ElementDefinitionBase)parentObjectDefinition.GetDefinitionRegistry().GetDefinitionByName(token));
                            state.SetPath(ElementPathLink.Empty);
                        }
                    }

                    if (state.GetDefinition() != null)
                    {
                        state.SetElementType(ElementType.AssociatedObject);
                        ++nextIdx;

                        // The token after an associated object's model may name one of its
                        // elements, public or not. An error from that step is not reported, and
                        // the path then stays empty.
                        if (nextIdx < tokens.Length && state.GetDefinition() is FacilityModel)
                        {
                            ChainStep result = ResolveChainStep(state.GetDefinition() as FacilityModel, flags, tokens, ref nextIdx, false);
                            if (result.ResultObject.element != null)
                            {
                                state.SetPath(result.ResultObject);
                            }
                        }
                    }
                    else if ((flags & ReferenceFlags.Member) == ReferenceFlags.Member)
                    {
                        // As a member of the parent, errors are reported, such as a bracket after
                        // a non-agent element. A null parent yields an empty link here.
                        ChainStep result = ResolveChainStep(parentObjectDefinition, flags, tokens, ref nextIdx, false);
                        if (result.ErrorMessage != null)
                        {
                            return new ElementPathResult(state, nextIdx, result.ErrorMessage);
                        }
                        if (result.ResultObject.element != null)
                        {
                            state.SetPath(result.ResultObject);
                            state.SetElementType(ElementType.MemberElement);
                        }
                    }

                    // Any path that names an element goes on through attached objects.
                    if (state.GetPath().element != null)
                    {
                        ObjectPathResult objectPath = ResolveObjectPath(state.GetPath(), tokens, flags, child =>
                        {
                            // state is a captured local, so the chain written here is part of the
                            // state that is returned; the list is created on the first link.
                            if (state.GetChain() == null)
                            {
                                state.SetChain(new List<ElementPathLink>());
                            }
                            state.GetChain().Add(child);
                        }, ref nextIdx);
                        if (objectPath.Error != null)
                        {
                            return new ElementPathResult(state, nextIdx, objectPath.Error);
                        }
                        state.SetPath(objectPath.Result);
                    }
                    else if (state.GetDefinition() == null && (flags & ReferenceFlags.Member) == ReferenceFlags.Member)
                    {
                        // Nothing matched but Member is set, so the reference falls back to the
                        // parent object itself. nextIdx returns to startIdx, so no token counts as
                        // used, not even a specifier.
                        state.SetDefinition((ElementDefinitionBase)parentObjectDefinition);
                        state.SetElementType(ElementType.Object);

                        nextIdx = startIdx;
                    }
                }
            }
            return new ElementPathResult(state, nextIdx, null);
        }

        /// <summary>
        /// Parses a table or repeat group name, optional row and column bracket subscripts and a
        /// column name into an InvokeContext. The group found at startIdx bounds the specifier
        /// check, and its size decides whether anything follows the name. The three allow switches
        /// go straight to ExpressionCompiler for the subscripts.
        /// </summary>
        public static TableReferenceResult ResolveTableReference(Token2[] tokens, int startIdx, FacilityModel owner, bool allowParent, bool allowForeign, bool allowMember, bool matchOwner)
        {
            InvokeContext inferenceResult = new InvokeContext();
            int nextTokenIdx = startIdx;

            ExpressionParser.BracketGroup startToken = ExpressionParser.GetGroup(tokens, startIdx);

            Token2 token = tokens[nextTokenIdx];
            // The specifier is accepted here regardless of allowForeign.
            if (IsForeignSpecifier(token.Text))
            {
                inferenceResult.treatAsForeignContext = true;
                inferenceResult.foreignCandidateOwner = token.Text;
                ++nextTokenIdx;
                if (nextTokenIdx > startToken.LastIdx)
                {
                    return new TableReferenceResult(inferenceResult, nextTokenIdx, "Must specify something after a foreign/candidate specifier", false);
                }
                token = tokens[nextTokenIdx];
            }

            string tableOrRepeatGroupName = token.Text;

            if (owner != null)
            {
                TableCollection.TableGroup tableGroup = owner.GetTables().FindTableGroup(tableOrRepeatGroupName);
                // With matchOwner, the table owned by owner is taken from the group, else its
                // first table. The repeat group row is the first RepeatingPropertyDefinition
                // registered under the name, limited under matchOwner to groups whose parent
                // definition is owner.
                inferenceResult.foundTableReference = matchOwner ? tableGroup.FindOwnedTable(owner) : tableGroup.GetFirst();
                inferenceResult.foundRepeatGroupRowReference = ((IEnumerable)owner.GetNameRegistry().FindAll(tableOrRepeatGroupName)).OfType<RepeatingPropertyDefinition>().Where(row => !matchOwner || row.RepeatGroup.ParentObjectDefinition == owner).FirstOrDefault();
            }

            // Fails when nothing has that name, or when a specifier leads a name that is only a
            // repeat group, since a specifier needs a table.
            if ((inferenceResult.foundTableReference == null && inferenceResult.foundRepeatGroupRowReference == null) || (inferenceResult.foundTableReference == null && inferenceResult.treatAsForeignContext))
            {
                return new TableReferenceResult(inferenceResult, nextTokenIdx, string.Format("Cannot find table or repeat group '{0}'", tableOrRepeatGroupName), false);
            }
            ++nextTokenIdx;

            // The group must hold more than the name token alone, or there is nothing to read from
            // the table.
            if (startToken.NumInside() > 1)
            {
                bool afterParen = true;

                Token2 next = tokens[nextTokenIdx];
                // The error message treats this kind of token as a parenthesis.
                if (next.Kind == ItemState.Member6)
                {
                    return new TableReferenceResult(inferenceResult, nextTokenIdx, "Table indexing must be done using brackets [], not parentheses ()", true);
                }

                if (next.Kind == ItemState.Member22)
                {
                    ExpressionParser.BracketGroup[] parenGroups = ExpressionParser.GetBracketGroups(tokens, nextTokenIdx, ItemState.Member22);
                    // One group gives a row subscript and two give row and column; zero or more
                    // than two is an error.
                    if (parenGroups.Length == 0 || parenGroups.Length > 2)
                    {
                        return new TableReferenceResult(inferenceResult, nextTokenIdx, "Can only give one or two subscripts for a table or repeat group row", true);
                    }

                    if (parenGroups.Length > 0)
                    {
                        ExpressionParser.BracketGroup rowParen = parenGroups[0];
                        // An empty bracket pair is rejected.
                        if (rowParen.NumInside() >= 1)
                        {
                            string exprParseErr = null;
                            IExpressionEvaluator rowExpr = ExpressionCompiler.CompileTokens(tokens, rowParen.FirstIdx, rowParen.LastIdx, owner, allowForeign, allowParent, allowMember, out exprParseErr);
                            if (rowExpr == null)
                            {
                                return new TableReferenceResult(inferenceResult, nextTokenIdx, exprParseErr, true);
                            }
                            inferenceResult.rowSubscriptExpr = rowExpr;
                        }
                        else
                        {
                            return new TableReferenceResult(inferenceResult, nextTokenIdx, "Bad row subscript", true);
                        }

                        // Same jump as in ResolveSubscript, past the token after the row
                        // expression.
                        nextTokenIdx = rowParen.LastIdx + 2;
                    }

                    if (parenGroups.Length > 1)
                    {
                        ExpressionParser.BracketGroup colParen = parenGroups[1];
                        if (colParen.NumInside() >= 1)
                        {
                            string exprParseErr = null;
                            IExpressionEvaluator colExpr = ExpressionCompiler.CompileTokens(tokens, colParen.FirstIdx, colParen.LastIdx, owner, allowForeign, allowParent, allowMember, out exprParseErr);
                            if (colExpr == null)
                            {
                                return new TableReferenceResult(inferenceResult, nextTokenIdx, exprParseErr, true);
                            }
                            inferenceResult.colSubscriptExpr = colExpr;
                        }
                        else
                        {
                            return new TableReferenceResult(inferenceResult, nextTokenIdx, "Bad column subscript", true);
                        }
                        nextTokenIdx = colParen.LastIdx + 2;
                        // With both subscripts the cell is fully addressed, and no column name is
                        // read.
                        afterParen = false;
                    }

                    // With only a row subscript, a column name must still follow.
                    if (afterParen)
                    {
                        if (nextTokenIdx >= tokens.Length)
                        {
                            return new TableReferenceResult(inferenceResult, nextTokenIdx, "No property given", true);
                        }
                        next = tokens[nextTokenIdx];
                    }
                }

                // A name token is looked up as a column of the table, else as a property of the
                // repeat group row. A non-name token here ends the reference with no property and
                // no error.
                if (afterParen && next.Kind == ItemState.Member1)
                {
                    PropertyDefinition propertyDefinition = null;
                    if (inferenceResult.foundTableReference != null)
                    {
                        propertyDefinition = inferenceResult.foundTableReference.GetScopeContext().FindColumn(next.Text);
                    }
                    else if (inferenceResult.foundRepeatGroupRowReference != null)
                    {
                        propertyDefinition = inferenceResult.foundRepeatGroupRowReference.ChildDefinitions.FindProperty(next.Text, RuleOrigin.Cod);
                    }

                    ++nextTokenIdx;
                    if (propertyDefinition != null)
                    {
                        inferenceResult.propertyDefinition = propertyDefinition;
                        // An indexed reference column may take one more bracket subscript.
                        // allowParent sets both AllowParent and AllowDefinition, so the compiler
                        // gets the same parent switch as for the row subscript. Resolving on a
                        // copy of the index keeps nextTokenIdx just after the column name if this
                        // fails.
                        if (propertyDefinition.ElementReferenceValueIsIndexed)
                        {
                            int indexedAtIdx = nextTokenIdx;
                            ReferenceFlags flags = ReferenceFlags.None;
                            if (allowParent)
                                flags |= (ReferenceFlags.AllowParent | ReferenceFlags.AllowDefinition);
                            if (allowForeign)
                                flags |= ReferenceFlags.Foreign;
                            if (allowMember)
                                flags |= ReferenceFlags.Member;

                            if (nextTokenIdx < tokens.Length && tokens[nextTokenIdx].Kind == ItemState.Member22)
                            {
                                SubscriptResult indexInfo = ResolveSubscript(owner, flags, tokens, ref indexedAtIdx);
                                if (indexInfo.Subscript != null)
                                {
                                    inferenceResult.indexExpressionForIndexedProperty = indexInfo.Subscript;

                                    nextTokenIdx = indexedAtIdx;
                                }
                            }
                        }
                    }
                    else
                    {
                        return new TableReferenceResult(inferenceResult, nextTokenIdx, string.Format("Cannot find table or repeat group property '{0}'", next.Text), false);
                    }
                }
            }
            else
            {
                // Only the name was given, and there is nothing to read from it.
                return new TableReferenceResult(inferenceResult, nextTokenIdx, "No table or repeat group property given", true);
            }

            return new TableReferenceResult(inferenceResult, nextTokenIdx, null, false);
        }

        /// <summary>
        /// Lists, longest first, the dotted names that can be built from the run of name tokens
        /// starting at start. The run stops at the first non-name token and covers at most tokens
        /// start through past. For names A, B, C at 4, 5, 6, with start 4 and past 6, it yields (6,
        /// "A.B.C"), (5, "A.B"), (4, "A").
        /// </summary>
        public static IEnumerable<DottedNameSegment> GetDottedNames(Token2[] tokens, int start, int past)
        {
            int count = SequenceHelper.FromIndex(tokens, start).TakeWhile((tok, i) => tok.Kind == ItemState.Member1 && i < past - start + 1).Count();
            // The count is taken at once, but the segments are built lazily each time the result
            // is enumerated.
            IEnumerable<DottedNameSegment> validTokenLists = Enumerable.Reverse(Enumerable.Range(start, count)).Select(index => new DottedNameSegment() { Index = index, DottedName = string.Join(".", SequenceHelper.FromIndex(tokens, start).Take(index - start + 1).Select(t => t.Text)) });
            return validTokenLists;
        }
    }

    /// <summary>
    /// One link of an element path in an expression: the element named and, for an agent
    /// population, the expression of the subscript that picks the member.
    /// </summary>
    internal struct ElementPathLink
    {
        public Element element;
        public IExpressionEvaluator index;

        /// <summary>
        /// Has no element and no index, and IsResolved is true for it, which ends the walk in
        /// ResolveObjectPath.
        /// </summary>
        public static readonly ElementPathLink Empty = default(ElementPathLink);

        /// <summary>The element the path names, and the subscript that picks a population member.</summary>
        public Element Owner => element;
        public IExpressionEvaluator Instance => index;

        /// <summary>
        /// A path ends at an element whose definition is not a model; one whose definition is a
        /// model may go on into that model's own elements.
        /// </summary>
        public bool IsResolved() => !(element?.definition is FacilityModel);
    }

    /// <summary>
    /// What a table or repeat group reference in an expression names: the table or the repeat
    /// group, the column, the row and column subscripts, the subscript of an indexed reference
    /// column, and a foreign or candidate specifier before the name.
    /// </summary>
    internal class InvokeContext
    {
        /// <summary>
        /// Set together when a specifier leads the reference; foreignCandidateOwner keeps the word
        /// as written.
        /// </summary>
        public bool treatAsForeignContext;
        public string foreignCandidateOwner;
        /// <summary>
        /// Both may be set; the column lookup uses the table when there is one.
        /// </summary>
        public Table2 foundTableReference;
        public RepeatingPropertyDefinition foundRepeatGroupRowReference;
        public PropertyDefinition propertyDefinition;
        /// <summary>
        /// Null when no bracket was given; colSubscriptExpr is set only when both subscripts were
        /// given.
        /// </summary>
        public IExpressionEvaluator rowSubscriptExpr;
        public IExpressionEvaluator colSubscriptExpr;
        public IExpressionEvaluator indexExpressionForIndexedProperty;

        /// <summary>The table, the object run space and the repeat group a Table[row, column] call reads.</summary>
        public Table2 table;
        /// <summary>
        /// When set, runSpace replaces the run space passed to ReadCell, both for finding the
        /// repeat group and for evaluating the cell.
        /// </summary>
        public ObjectRunSpace runSpace;
        public RepeatingPropertyDefinition repeatGroup;

        /// <summary>
        /// Reads the cell at a 1-based row and column of the table, else of the repeat group of
        /// the object run space, with the unit type of the column it was read from.
        /// </summary>
        public InvokeState ReadCell(AutoCompleteProviders.IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, bool strict, IRuleReporter errorReporter, int row, int column)
        {
            // Rows come from the table when one is set, else from the repeat group found in the
            // run space's definition. If no repeat group is found there, rows is null.
            RowCollection rows = table != null ? table.bz().d() : ((runSpace ?? objectRunSpace).Definition.dVz[repeatGroup.dup] as RepeatGroup)?.Rows;
            // The checks run left to right, so rows[row - 1] is read only after row is known to be
            // in range. For 3 rows and row 4, the error gets 4, the name and 3, and the result is
            // 0.0 with no unit.
            if (rows == null || row < 1 || row > rows.Count || column < 1 || column > rows[row - 1].Count)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.aHg(), row, table != null ? table.Name : repeatGroup.Name, rows?.Count ?? 0), tokenRunSpace, objectRunSpace, contextElement);
                return new InvokeState(new ExpressionValue(0.0), NumericPropertyDefinition.NumericPropertyUnitType.Unspecified);
            }
            // Converts to 0-based indexes: row 2, column 1 reads rows[1][0].
            PropertyInstance cell = rows[row - 1][column - 1];
            // Only numeric columns carry a unit type; others give Unspecified.
            var numeric = cell.GetDefinition() as NumericPropertyDefinition;
            return new InvokeState((ExpressionValue)cell.A(tokenRunSpace, runSpace ?? objectRunSpace, elementRunSpace, contextElement, strict), numeric != null ? numeric.GetUnitType() : NumericPropertyDefinition.NumericPropertyUnitType.Unspecified);
        }

        /// <summary>The value read from a cell and the unit type of its column.</summary>
        public struct InvokeState
        {
            private ExpressionValue value;
            private readonly NumericPropertyDefinition.NumericPropertyUnitType unitType;

            public InvokeState(ExpressionValue value, NumericPropertyDefinition.NumericPropertyUnitType unitType)
            {
                this.value = value;
                this.unitType = unitType;
            }

            public ExpressionValue GetValue() => value;

            /// <summary>
            /// Being a struct, SetValue changes only the copy it is called on.
            /// </summary>
            public void SetValue(ExpressionValue newValue) => value = newValue;

            public NumericPropertyDefinition.NumericPropertyUnitType GetUnitType() => unitType;
        }
    }
}
