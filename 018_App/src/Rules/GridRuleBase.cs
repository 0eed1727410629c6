namespace Rules
{
    /// <summary>
    /// Base class for rule items. Provides access to the owning attachment
    /// and error-list context information.
    /// </summary>
    internal abstract class GridRuleBase : global::App.Model.ObjectInstance, PooledBuffers.IErrorListItem
    {
        /// <summary>
        /// Stays null until SetOwner is called; nothing here checks or clears it.
        /// </summary>
        private global::App.Model.PropertyInstance owner;

        /// <summary>Initialises the rule item base.</summary>
        public GridRuleBase(Outflow.PropertyDefinition definition, string name) : base(definition, name) { }

        /// <summary>Gets the attachment that owns this item.</summary>
        public global::App.Model.PropertyInstance GetOwner() => owner;

        /// <summary>Sets the attachment that owns this item.</summary>
        public void SetOwner(global::App.Model.PropertyInstance value) => owner = value;

        /// <summary>
        /// Resolves the grid object from the owner's error-list object:
        /// the error-list object itself when its source object is set,
        /// otherwise its grid object.
        /// </summary>
        private GridData.IGridObject GetGridObject()
        {
            // A missing owner and an owner with no error-list object both yield null, so every
            // error-list property below is null rather than throwing before an owner is set.
            if (GetOwner()?.GetErrorListObject() != null)
            {
                if (GetOwner().GetErrorListObject().SourceObject != null)
                {
                    // The error-list object is itself returned as the grid object, so it must also
                    // be a grid object; only when its source object is null does the lookup fall
                    // back to its separate GridObject.
                    return GetOwner().GetErrorListObject();
                }
                return GetOwner().GetErrorListObject().GridObject;
            }
            return null;
        }

        /// <summary>
        /// Gets the default value override for a rule property.
        /// Delegates to the owner's override mechanism.
        /// </summary>
        public override string GetDefaultValueOverrideFor(global::App.Model.PropertyInstance attachment)
        {
            // Owners that do not supply rule property defaults give null, meaning no override.
            return (GetOwner() as ExpressionBindings.IRulePropertyDefaults)?.GetDefaultValueOverrideForRuleProperty(attachment);
        }

        /// <summary>
        /// Gets the class name of the object shown in the error list.
        /// Null when there is no such object.
        /// </summary>
        public string ErrorListObjectType => GetGridObject()?.GetGridObjectClassName();

        /// <summary>
        /// Gets the instance name of the object shown in the error list.
        /// Null when there is no such object.
        /// </summary>
        public string ErrorListObjectName => GetGridObject()?.GetGridObjectInstanceName();

        /// <summary>Gets the display name of the owner.</summary>
        public string PropertyNamePrefix => GetOwner()?.DisplayName;
    }
}
