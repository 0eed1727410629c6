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
        private FacilityModel? rootObject;
        private AttachedObjectType? rootNode;
        private String referenceText;
        private Object? result;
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
            // A root node takes precedence over a root model; the node's definition is used as the
            // model.
            if (rootNode != null)
            {
                return rootNode.definition as FacilityModel;
            }
            return rootObject;
        }

        public void SetRootObject(FacilityModel model)
        { 
            this.SetRoot(model, (AttachedObjectType)null!);
        }

        public void SetRootNode(AttachedObjectType node)
        {
            this.SetRoot((FacilityModel)null!, node);
        }

        public void A(FacilityModel model) => SetRootObject(model);

        public void A(AttachedObjectType node) => SetRootNode(node);

        /// <summary>
        /// The text is built before the root changes, then parsed again against the new root, so a
        /// rename of the root keeps the same path text.
        /// </summary>
        private void SetRoot(FacilityModel? model, AttachedObjectType? node)
        {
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
            return evalState.ResolveElement(null, runSpace, new ThrowingErrorSink());
        }

        public ElementRunSpace A(ObjectRunSpace runSpace) => EvaluateFor(runSpace);

        private void OnInstanceChanged(Object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Element.InstanceNamePropertyName)
            {
                referenceText = this.BuildExpressionText();
            }
        }

        /// <summary>
        /// Before a target is resolved this returns the raw text; after that, it rebuilds the text
        /// from the path and the target's current name. Empty text becomes "null".
        /// </summary>
        public String BuildExpressionText()
        {
            if (result == null)
            {
                return referenceText;
            }
            String text = evalState.GetPathText();
            if (text == null)
            {
                text = string.Empty;
            }

            if (result != null)
            {
                text = StringJoiner.Join(new String[]{ text, GetName(result)},".");
            }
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
            // Any earlier resolution is dropped before resolving the new text.
            evalState = EvalState.Empty;

            this.Resolve();
        }

        protected virtual Boolean ShowChildrenInPossibleValues
        {
            get { return true; }
        }

        public String[] GetPossibleValues()
        {
            // Throws if no root model or root node has been set.
            return this.ReferenceHarvester.HarvestNames(this.GetRootObject()!, this.ShowChildrenInPossibleValues).ToArray();
        }

        public String[] D() => GetPossibleValues();

        // clear all the cached info
        public void Reset()
        {
            referenceText = null!;
            warningMessage = null!;
            result = null!;
            evalState = EvalState.Empty;
        }

        public void E() => Reset();

        /// <summary>
        /// Each call starts from no result and no warning; listeners are always notified at the
        /// end, failures included.
        /// </summary>
        public void Resolve()
        {
            warningMessage = null!;
            result = null!;
            evalState = EvalState.Empty;

            // Empty text or the word "null" means no reference and raises no warning.
            if (String.IsNullOrEmpty(referenceText) || NameComparer.AreEqual(referenceText, "null"))
            {
                evalState = EvalState.Empty;
            }
            else
            {
                ExpressionParser.ParsedPath parsedPath = ExpressionParser.Parse(referenceText, null);

                if (parsedPath.GetError() != null)
                {
                    warningMessage = parsedPath.GetError();
                }
                else
                { 
                    ReferenceResolver.ReferenceFlags flags = ReferenceResolver.ReferenceFlags.All;
                    ReferenceResolver.ElementPathResult pathResult = ReferenceResolver.ResolveElementPath(parsedPath.GetTokens(), 0, this.GetRootObject(), flags);

                    if (pathResult.ErrorMessage != null)
                    {
                        warningMessage = pathResult.ErrorMessage;
                    }
                    else if (pathResult.Element.GetReference().Owner != null && pathResult.Element.GetReference().Owner is AgentInstance && pathResult.Element.GetReference().Instance == null)
                    {
                        warningMessage = string.Format(ResourceStrings.InvalidReferenceFormat(), referenceText);
                    }
                    else
                    {
                        evalState = pathResult.Element;

                        if (pathResult.Element.GetDefinition() != null)
                        {
                            // The tokens after the resolved element path are joined into the name
                            // passed to FindByName; it is empty when the path used up every token.
                            result = this.FindByName(pathResult.Element.GetDefinition(), ExpressionParser.JoinTokens(parsedPath.GetTokens(), pathResult.NextIndex, parsedPath.GetTokens().Length - 1));
                        }

                        // The path resolved but no item matched, so a warning is set while
                        // evalState keeps the path.
                        if (result == null)
                        {
                            warningMessage = string.Format(ResourceStrings.InvalidReferenceFormat(), referenceText);
                        }
                    }
                }
            }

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
            resultChanged += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            resultChanged -= handler;
        }

        protected abstract String GetName(Object? sender);
        protected abstract Object? FindByName(ElementDefinitionBase attachableTable, String identifier);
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
        public static String Join(String[] parts, String separator)
        {
            return String.Join(separator, System.Linq.Enumerable.Where(parts, part => !String.IsNullOrEmpty(part)));
        }
    }
}
