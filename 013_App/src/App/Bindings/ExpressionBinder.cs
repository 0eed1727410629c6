/*
 * Turns a dotted reference text into an object inside a model, and keeps the text, the resolved
 * path and that object in step. SetExpressionText stores the text and calls Resolve. Resolve
 * parses the text, walks the leading tokens through ReferenceResolver to an EvalState, then passes
 * the rest to the subclass's FindByName; a failure at any step leaves a warning and a null result,
 * and each resolve raises the change event. BuildExpressionText works the other way, rebuilding
 * text from the EvalState path and the subclass's GetName, so the reference carries over when the
 * root changes. EvalState also walks the same path at run time, taking 1-based subscripts into
 * agent populations.
 */
using System;
using System.ComponentModel;
using AddInContexts;
using AgentModel;
using App.Elements;
using App.Facility;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;

namespace App.Bindings
{
    /// <summary>
    /// Resolves a reference text against a model and keeps the resolved object.
    /// </summary>
    internal abstract class ExpressionBinder
    {
        private PropertyChangedEventHandler instanceChangedHandler;
        /// <summary>
        /// SetRoot sets one of rootObject and rootNode and clears the other; GetRootObject prefers
        /// the node's definition whenever rootNode is set.
        /// </summary>
        private FacilityModel? rootObject;
        private AttachedObjectType? rootNode;
        /// <summary>
        /// The text last given to SetExpressionText, or the text OnInstanceChanged rebuilt; null
        /// after Reset.
        /// </summary>
        private String referenceText;
        /// <summary>
        /// The object FindByName returned for the text; null when the text is empty, fails to parse
        /// or resolve, or names nothing.
        /// </summary>
        private Object? result;
        /// <summary>
        /// What the leading tokens resolved to; Empty for an empty or failed text, but kept when
        /// only the FindByName lookup fails.
        /// </summary>
        private EvalState evalState;
        private String? warningMessage;
        private EventHandler? resultChanged;

        public ExpressionBinder()
        {
            instanceChangedHandler = new PropertyChangedEventHandler(this.OnInstanceChanged);
        }

        // the model that contains the referenced item
        public FacilityModel? GetRootObject()
        {
            // A node-rooted binder looks up through the node's definition, so a node whose
            // definition is not a FacilityModel gives null, since rootObject was cleared when the
            // node was set.
            if (rootNode != null)
            {
                return rootNode.definition as FacilityModel;
            }
            return rootObject;
        }

        public void SetRootObject(FacilityModel model)
        { 
            // Passing a null node clears any node root, so GetRootObject returns this model.
            this.SetRoot(model, (AttachedObjectType)null!);
        }

        public void SetRootNode(AttachedObjectType node)
        {
            this.SetRoot((FacilityModel)null!, node);
        }

        /// <summary>
        /// A and the other short-named members below only forward to the named method beside them.
        /// </summary>
        public void A(FacilityModel model) => SetRootObject(model);

        public void A(AttachedObjectType node) => SetRootNode(node);

        private void SetRoot(FacilityModel? model, AttachedObjectType? node)
        {
            // The text is captured before the root changes because BuildExpressionText reads the
            // result and path that belong to the old root; the same text is then resolved against
            // the new root.
            String referrer = this.BuildExpressionText();
            rootObject = model;
            rootNode = node;

            referenceText = null!;
            result = null!;
            warningMessage = null!;
            this.SetExpressionText(referrer);
        }

        public Object? GetResolvedTarget()
        {
            return result;
        }

        public Object? b() => GetResolvedTarget();

        public EvalState GetEvalState()
        {
            return evalState;
        }

        // the object to be targeted in an expression
        public ElementRunSpace EvaluateFor(ObjectRunSpace runSpace)
        {
            // Walks the stored path at run time from runSpace with no autocomplete context; errors
            // found on the way go to a new ThrowingErrorSink.
            return evalState.ResolveElement(null, runSpace, new ThrowingErrorSink());
        }

        public ElementRunSpace A(ObjectRunSpace runSpace) => EvaluateFor(runSpace);

        private void OnInstanceChanged(Object? sender, PropertyChangedEventArgs e)
        {
            // Only an instance-name change matters: the stored text is recomputed from the
            // resolved path and result, so a later Resolve uses their current names rather than
            // the text as first typed.
            if (e.PropertyName == Element.InstanceNamePropertyName)
            {
                referenceText = this.BuildExpressionText();
            }
        }

        public String BuildExpressionText()
        {
            // With nothing resolved the stored text is returned as typed, which keeps text that
            // failed to resolve, or gives null after Reset.
            if (result == null)
            {
                return referenceText;
            }
            // Example: a path text of "Sub1" and a result named "Evt" give "Sub1.Evt"; an empty
            // path gives just "Evt", because StringJoiner drops empty and null parts.
            String text = evalState.GetPathText();
            if (text == null)
            {
                text = string.Empty;
            }

            if (result != null)
            {
                text = StringJoiner.Join(new String[]{ text, GetName(result)},".");
            }
            // When both parts are empty the result is the literal "null", which Resolve reads back
            // as no reference.
            if (String.IsNullOrEmpty(text))
            {
                text = "null";
            }

            return text;
        }

        public String c() => BuildExpressionText();

        public void A(String newReferenceText) => SetExpressionText(newReferenceText);

        // stores reference text, then resolves it
        public void SetExpressionText(String newReferenceText)
        {
            referenceText = newReferenceText;
            evalState = EvalState.Empty;

            // Each text change goes through Resolve, which raises the change event even when the
            // new text is empty or invalid.
            this.Resolve();
        }

        /// <summary>
        /// Subclasses return false to offer only the names found at the top level, without
        /// descending into child objects.
        /// </summary>
        protected virtual Boolean ShowChildrenInPossibleValues
        {
            get { return true; }
        }

        public String[] GetPossibleValues()
        {
            // Needs a root; the harvester starts from the root model's parent element, adds child
            // names when ShowChildrenInPossibleValues is true, and returns the names sorted.
            return this.ReferenceHarvester.HarvestNames(this.GetRootObject()!, this.ShowChildrenInPossibleValues).ToArray();
        }

        public String[] D() => GetPossibleValues();

        // clear all the cached info
        public void Reset()
        {
            // Unlike Resolve, Reset raises no change event and also clears the text, so
            // BuildExpressionText afterwards returns null.
            referenceText = null!;
            warningMessage = null!;
            result = null!;
            evalState = EvalState.Empty;
        }

        public void E() => Reset();

        public void Resolve()
        {
            warningMessage = null!;
            result = null!;
            evalState = EvalState.Empty;

            // An empty text, or one NameComparer matches to "null", counts as no reference: no
            // warning and no result.
            if (String.IsNullOrEmpty(referenceText) || NameComparer.AreEqual(referenceText, "null"))
            {
                evalState = EvalState.Empty;
            }
            else
            {
                // A parse error stops resolution here, and the parser's message becomes the
                // warning.
                ExpressionParser.ParsedPath parsedPath = ExpressionParser.Parse(referenceText, null);

                if (parsedPath.GetError() != null)
                {
                    warningMessage = parsedPath.GetError();
                }
                else
                { 
                    // Resolution starts at token 0 from the root model with all reference flags;
                    // NextIndex marks where the tokens the resolver did not consume begin.
                    ReferenceResolver.ReferenceFlags flags = ReferenceResolver.ReferenceFlags.All;
                    ReferenceResolver.ElementPathResult pathResult = ReferenceResolver.ResolveElementPath(parsedPath.GetTokens(), 0, this.GetRootObject(), flags);

                    if (pathResult.ErrorMessage != null)
                    {
                        warningMessage = pathResult.ErrorMessage;
                    }
                    else if (pathResult.Element.GetReference().Owner != null && pathResult.Element.GetReference().Owner is AgentInstance && pathResult.Element.GetReference().Instance == null)
                    {
                        // A path whose reference is owned by an AgentInstance with no Instance is
                        // rejected as invalid, and evalState stays Empty.
                        warningMessage = string.Format(ResourceStrings.InvalidReferenceFormat(), referenceText);
                    }
                    else
                    {
                        // From here on evalState is kept even if the lookup below fails, so
                        // GetEvalState still reports the resolved path alongside a warning.
                        evalState = pathResult.Element;

                        if (pathResult.Element.GetDefinition() != null)
                        {
                            // The tokens from NextIndex through the last index are joined into the
                            // identifier the subclass looks up in the definition; ObjectBinder and
                            // TypedObjectBinder accept only a blank identifier and then return the
                            // path link itself.
                            result = this.FindByName(pathResult.Element.GetDefinition(), ExpressionParser.JoinTokens(parsedPath.GetTokens(), pathResult.NextIndex, parsedPath.GetTokens().Length - 1));
                        }

                        // A null definition also ends up here, because result was cleared at the
                        // start of Resolve.
                        if (result == null)
                        {
                            warningMessage = string.Format(ResourceStrings.InvalidReferenceFormat(), referenceText);
                        }
                    }
                }
            }

            // Raised on every path through Resolve, including an empty or failed text.
            this.RaiseResultChanged();
        }

        public Boolean HasResolvedTarget()
        {
            return result != null;
        }

        // the message, if any, about the current text and result
        public String? GetErrorText()
        {
            return warningMessage;
        }

        public String? F() => GetErrorText();

        /// <summary>
        /// Drops the target but leaves the text, path and warning as they are, then notifies
        /// listeners.
        /// </summary>
        protected void ClearResolvedTarget()
        {
            result = null;
            this.RaiseResultChanged();
        }

        private void RaiseResultChanged()
        {
            if (resultChanged != null)
            {
                resultChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public void AddChangedHandler(EventHandler handler)
        {
            // Handlers are multicast: adding the same handler twice makes it run twice per change,
            // and each remove takes off one of them.
            resultChanged += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            resultChanged -= handler;
        }

        /// <summary>
        /// Gives the name that ends the rebuilt text for a resolved result; a null or empty name
        /// leaves only the path text.
        /// </summary>
        protected abstract String GetName(Object? sender);
        /// <summary>
        /// Turns the part of the reference the resolver did not consume into the target, or null
        /// when nothing matches, which Resolve reports as an invalid reference.
        /// </summary>
        protected abstract Object? FindByName(ElementDefinitionBase attachableTable, String identifier);
        /// <summary>
        /// Used by GetPossibleValues; each subclass here builds a new harvester on every access.
        /// </summary>
        protected abstract HarvesterBase ReferenceHarvester { get; }
    }
}

namespace App.Bindings
{
    /// <summary>
    /// Joins the parts of a dotted reference, leaving out empty parts, so a reference with no
    /// path before the name is the name alone.
    /// </summary>
    internal static class StringJoiner
    {
        /// <summary>
        /// Example: parts "", "A", null and "B" joined with "." give "A.B"; when every part is
        /// empty the result is an empty string, not a lone separator.
        /// </summary>
        public static String Join(String[] parts, String separator)
        {
            return String.Join(separator, System.Linq.Enumerable.Where(parts, part => !String.IsNullOrEmpty(part)));
        }
    }
}

namespace Engine
{
    /// <summary>
    /// What the leading part of a reference resolved to (see ReferenceResolver.ResolveElementPath):
    /// the definition it names, the kind of element, a foreign, candidate or owner specifier, the
    /// element path and the objects passed through on the way to it.
    /// </summary>
    internal struct EvalState
    {
        /// <summary>
        /// All fields are at their defaults; Resolve uses this for no reference and for a failed
        /// resolution.
        /// </summary>
        public static readonly EvalState Empty = default(EvalState);

        private App.Elements.ElementDefinitionBase definition;
        private Dorvetec.ElementType elementType;
        private string specifier;
        /// <summary>
        /// The element the reference ends at; chain holds the objects passed through before it, in
        /// order from the starting run space.
        /// </summary>
        private ElementPathLink path;
        private System.Collections.Generic.List<ElementPathLink> chain;

        public App.Elements.ElementDefinitionBase GetDefinition() => definition;
        public void SetDefinition(App.Elements.ElementDefinitionBase value) => definition = value;
        public Dorvetec.ElementType GetElementType() => elementType;
        public void SetElementType(Dorvetec.ElementType value) => elementType = value;
        public void SetSpecifier(string value) => specifier = value;
        public bool HasSpecifier() => !string.IsNullOrEmpty(specifier);
        public ElementPathLink GetPath() => path;
        public void SetPath(ElementPathLink value) => path = value;
        public System.Collections.Generic.List<ElementPathLink> GetChain() => chain;
        public void SetChain(System.Collections.Generic.List<ElementPathLink> value) => chain = value;

        /// <summary>The element path the reference ends at.</summary>
        public ElementPathLink GetReference() => path;

        /// <summary>
        /// The text of the path: the specifier, the definition a reference starts from, then the
        /// names of the objects passed through and of the element reached, joined by dots.
        /// </summary>
        public string GetPathText()
        {
            // Example: no specifier, a DataTable definition named "T", a chain with "A" and a path
            // element "S" give "T.A.S"; null names are dropped by StringJoiner.
            var parts = new System.Collections.Generic.List<string>();
            parts.Add(specifier);
            // The definition name is included only for these three element types; for any other
            // type the text starts at the specifier or the chain.
            if (elementType == Dorvetec.ElementType.AssociatedObject || elementType == Dorvetec.ElementType.DataTable || elementType == Dorvetec.ElementType.ActiveToken)
            {
                parts.Add(definition?.Name);
            }
            if (chain != null)
            {
                foreach (ElementPathLink link in chain)
                {
                    parts.Add(link.element?.Name);
                }
            }
            parts.Add(path.element?.Name);
            return App.Bindings.StringJoiner.Join(parts.ToArray(), ".");
        }

        /// <summary>
        /// Finds at run time the element the path names, starting from runSpace and going through
        /// each object on the way; a subscript picks the member of an agent population as
        /// ElementReferenceNode does. A path that names no element gives runSpace itself.
        /// </summary>
        public App.Elements.ElementRunSpace ResolveElement(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace runSpace, App.Bindings.IRuleReporter errorReporter)
        {
            App.Facility.ObjectRunSpace owner = runSpace;
            if (chain != null)
            {
                foreach (ElementPathLink link in chain)
                {
                    // Each link is resolved from the run space the previous link gave; a link that
                    // gives no ObjectRunSpace ends the walk with null, because nothing can be
                    // looked up inside it.
                    owner = ResolveLink(link, context, owner, errorReporter) as App.Facility.ObjectRunSpace;
                    if (owner == null)
                    {
                        return null;
                    }
                }
            }
            // A path with no element names the last object reached, which is runSpace itself when
            // the chain is null or empty.
            if (path.element == null)
            {
                return owner;
            }
            return ResolveLink(path, context, owner, errorReporter);
        }

        private static App.Elements.ElementRunSpace ResolveLink(ElementPathLink link, AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace owner, App.Bindings.IRuleReporter errorReporter)
        {
            // Without an index this run space is the answer; with an index, it must be an agent
            // population to pick a member from.
            App.Elements.ElementRunSpace result = link.element.GetRunSpace(owner);
            if (link.index != null)
            {
                AgentModel.Agent2 agent = result as AgentModel.Agent2;
                // The index value is truncated to int and is 1-based: 1 picks Instances[0], and
                // 2.7 becomes 2.
                int requestedIndex = (int)link.index.GetExpressionValue(context, owner, null, Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, errorReporter).GetNumber();
                // The size is zero unless the run space is an agent marked as a static population
                // parent, so an agent that is not one gets the empty-population error.
                int populationSize = agent != null && agent.IsAgentPopulationStaticParent ? agent.GetHierarchicalDisplayName().Instances.Count : 0;
                // Example: with 3 instances, index 3 picks Instances[2], while 0 or 4 reports the
                // index as out of range.
                if (requestedIndex - 1 >= 0 && requestedIndex - 1 < populationSize)
                {
                    result = agent.GetHierarchicalDisplayName().Instances[requestedIndex - 1];
                }
                else if (agent == null)
                {
                    // If ReportError returns, the run space without the index is returned, not
                    // null.
                    errorReporter.ReportError(AddInContexts.ResourceStrings.IndexingRequiresAgent(), context, owner, null);
                }
                else if (populationSize == 0)
                {
                    errorReporter.ReportError(string.Format(AddInContexts.ResourceStrings.PopulationIsEmpty(), requestedIndex), context, owner, null);
                }
                else
                {
                    errorReporter.ReportError(string.Format(AddInContexts.ResourceStrings.PopulationIndexOutOfRange(), requestedIndex, populationSize), context, owner, null);
                }
            }
            return result;
        }

        /// <summary>Whether a run space found for element is the run space of that element.</summary>
        public static bool BelongsTo(App.Elements.Element element, App.Elements.Element definition)
        {
            return definition == element;
        }
    }
}
