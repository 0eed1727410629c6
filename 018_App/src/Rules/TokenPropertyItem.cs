/*
 * Resolves this property's text value to a token element definition and shows it in a property
 * grid as a string list editor. CompileValue resets the cached token, then tries two lookups and
 * returns an error message string on failure or null on success. StringValue and GetToken read
 * that cache, and the token-change handler reacts when the changed definition is the cached one.
 */
#region Using/Imports
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.UserControls;
using TokenClassProperty = App.Tables.TokenClassProperty;
#endregion

namespace Rules
{
    internal class TokenPropertyItem : global::App.Model.PropertyInstance, GridData.IGridItemPropertyProvider
    {
        /// <summary>
        /// Holds the result of the latest CompileValue only, and is null until a compile resolves a
        /// token.
        /// </summary>
        private global::App.Elements.ElementDefinitionBase token;
        public TokenPropertyItem(TokenClassProperty property, Outflow.ElementOwner owner) : base(property, owner)
        {
        }
        public override Notifications.GridItem GetGridItemProperties(Outflow.ChildWriteScope scope)
        {
            // The list editor reads and writes the raw text dXG through the private accessors, so
            // it shows the typed text rather than the resolved token's name.
            return new Notifications.GridItem(ax().Name, ax().GetCategory(scope), dXG, this.b(scope), Dorvetec.PropertyGridFeel.list, ax().GetDisplayName(scope), ax().GetDescription(scope, false), new Outflow.ListEditorDescriptor<string>(this, GetStringValue, this.SetStringValue), null);
        }
        public override string StringValue
        {
            get
            {
                if (token != null)
                    return token.Name;
                return dXG;
            }
            set
            {
                dXG = value;
            }
        }
        public override string CompileValue()
        {
            // Clearing first means an empty or failed compile leaves no token from an earlier
            // compile.
            token = null;
            string value = this.n(dXC);
            if (this.m(value))
            {
                if (ax().RequiredValue)
                    return global::Extensibility.StringResources.MC();
                return null;
            }
            if (Native.Interop.StringUtil.A(value, App.Hierarchy.TokenReferenceType.daL))
                token = App.Hierarchy.TokenReferenceType.A(dXc);
            // Fallback lookup, reached when the first path did not apply or returned null.
            if (token == null)
                token = dXj.bW().A(value);
            // Neither lookup succeeded, so an error message is returned.
            if (token == null)
                return global::Extensibility.StringResources.nx();
            return null;
        }
        public global::App.Elements.ElementDefinitionBase GetToken()
        {
            return token;
        }
        public override void UpdateForParentObjectTokenDefinitionChange(App.Hierarchy.TokenReferenceType tokenType, Notifications.ChangeScope scope)
        {
            // Only reference identity with the cached token takes this path, and other definitions
            // go to the base handler.
            if (ReferenceEquals(token, tokenType))
            {
                if (scope == Notifications.ChangeScope.Removed)
                {
                    this.H(null);
                    return;
                }
                if (scope == Notifications.ChangeScope.Parent)
                {
                    base.A(default(global::App.Model.PropertyInstance.PropertyChangeKind?), null);
                    return;
                }
            }
            else
            {
                base.UpdateForParentObjectTokenDefinitionChange(tokenType, scope);
            }
        }
        private string GetStringValue()
        {
            return dXG;
        }
        private void SetStringValue(string value)
        {
            dXG = value;
        }
    }
}
