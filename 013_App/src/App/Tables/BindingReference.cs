/*
 * Holds a table row's reference text and, in CompileValue, resolves it to an element definition
 * that is cached in resolvedToken. StringValue shows that definition's name once it is resolved,
 * and the raw text otherwise. The grid editor reads and writes only the raw text, through
 * GetStoredValue and SetStoredValue. GetResolvedToken and its aliases return null until
 * CompileValue has succeeded. Token definition changes affect this property only when the changed
 * definition is the cached one.
 */
using System;

namespace App.Tables
{
    class BindingReference : App.Model.PropertyInstance, global::PropertyGrid.IGridItemProvider
    {
        /// <summary>
        /// Set only by CompileValue, and null when nothing has been compiled yet or resolution
        /// failed.
        /// </summary>
        private App.Elements.ElementDefinitionBase resolvedToken;

        public BindingReference(App.Tables.TokenClassProperty property, App.Model.TableRow context)
            : base(property, context)
        {
        }
        public override global::PropertyGrid.PropertyGridItem GetGridItemProperties(App.Model.PropertyDefinitionSet context)
        {
            // The editor gets delegates to the raw stored text, so edits bypass the resolved name
            // that StringValue displays.
            return new global::PropertyGrid.PropertyGridItem(this.GetDefinition().Name, this.GetDefinition().GetCategory(context), (System.Object)this.RawValue, this.b(context), Dorvetec.PropertyGridFeel.list, this.GetDefinition().GetDisplayName(context), this.GetDefinition().GetDescription(context, false), new global::ValueProviders.ReferencePropertyItem<System.String>(this, new System.Func<System.String>(this.GetStoredValue), new System.Action<System.String>(this.SetStoredValue)));
        }
        public override System.String StringValue
        {
            set
            {
                this.RawValue = value;
            }
            get
            {
                // After a successful compile, the display follows the definition's current Name
                // rather than the text that was typed.
                if (this.resolvedToken != null)
                {
                    return this.resolvedToken.Name;
                }
                return this.RawValue;
            }
        }
        public override System.String CompileValue()
        {
            System.String text;
            // Cleared first so that an empty or failed compile never leaves an earlier definition
            // cached.
            this.resolvedToken = null;
            text = this.o(this.HXF);
            // Empty input is an error only when the definition requires a value; otherwise null
            // reports it as valid.
            if (this.IsEmpty(null))
            {
                if (this.GetDefinition().RequiredValue)
                {
                    return global::AddInContexts.ResourceStrings.RequiredValueMissing();
                }
                return null;
            }
            // The default token name is tried before the model lookup, and if it does not resolve,
            // the same text is still searched among the model's token classes, then the element
            // definitions.
            if (global::Csv.NameComparer.AreEqual(text, App.Tokens.TokenDefinition.DefaultTokenName))
            {
                this.resolvedToken = App.Tokens.TokenDefinition.Resolve(this.ModelContext);
            }
            if (this.resolvedToken == null)
            {
                // If HXm is null or its token classes have no match, the element-definition search
                // runs instead.
                this.resolvedToken = (App.Elements.ElementDefinitionBase)this.HXm?.GetTokenClasses().FindByName(text) ?? App.Elements.ElementDefinitionBase.FindDefinition(text, this.ModelContext);
            }
            if (this.resolvedToken == null)
            {
                return global::AddInContexts.ResourceStrings.InvalidReference();
            }
            // A null result means success; errors come back as resource strings.
            return null;
        }
        public App.Elements.ElementDefinitionBase GetResolvedToken()
        {
            return this.resolvedToken;
        }
        public App.Elements.ElementDefinitionBase GetBoundObject() => this.GetResolvedToken();
        // The resolved token under the short name ProcessElement reads it by.
        public App.Elements.ElementDefinitionBase bK() => this.GetResolvedToken();
        public override void UpdateForParentObjectTokenDefinitionChange(App.Tokens.TokenDefinition definition, global::PropertyGrid.ChangeKind kind)
        {
            // The comparison is by reference, so only the cached definition object itself matches.
            if ((object)this.resolvedToken == (object)definition)
            {
                global::PropertyGrid.ChangeKind changeKind = kind;
                // For the matched definition, Val clears the value and Cmd raises a change
                // notification; any other kind does nothing.
                if (changeKind == global::PropertyGrid.ChangeKind.Val)
                {
                    this.Value = null;
                    return;
                }
                if (changeKind == global::PropertyGrid.ChangeKind.Cmd)
                {
                    base.NotifyChanged(null, null);
                    return;
                }
            }
            else
            {
                base.UpdateForParentObjectTokenDefinitionChange(definition, kind);
            }
        }
        private System.String GetStoredValue()
        {
            return this.RawValue;
        }
        /// <summary>
        /// This changes only the raw text, and resolvedToken keeps its value until the next
        /// CompileValue.
        /// </summary>
        private void SetStoredValue(System.String value)
        {
            this.RawValue = value;
        }
    }
}
