/*
 * Records the state type a function belongs to and, once bound, the element definition of that
 * type. FunctionLookup.ResolveFunctionInfo sets the definition on first lookup when only the type
 * is known. Definition() and a() return the same field as GetDefinition.
 */
namespace App.Support
{
    using App.Elements;
    using System;

    internal class FunctionSource
    {
        private Type _stateType;
        private ElementDefinitionBase _definition;

        public Type GetStateType()
        {
            return this._stateType;
        }

        public void SetStateType(Type stateType)
        {
            this._stateType = stateType;
        }

        public ElementDefinitionBase GetDefinition()
        {
            return this._definition;
        }

        public ElementDefinitionBase Definition() => GetDefinition();

        // The expression and its auto-complete read the owning definition under this name as well.
        public ElementDefinitionBase a() => GetDefinition();

        public void SetDefinition(ElementDefinitionBase definition)
        {
            this._definition = definition;
        }
    }
}
