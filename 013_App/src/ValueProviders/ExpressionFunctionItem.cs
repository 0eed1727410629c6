namespace ValueProviders
{
    using Dorvetec;

    /// <summary>
    /// A function defined in a model: a named expression that other expressions call, with the
    /// kind of value it returns and the description shown in the expression editor.
    /// </summary>
    internal partial class ExpressionFunctionItem : PropertyGrid.IGridObject
    {
        public ExpressionFunctionItem(string name)
        {
            Name = name ?? string.Empty;
            Description = string.Empty;
            ExpressionText = string.Empty;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The expression the function returns.</summary>
        public string ExpressionText { get; set; }

        public ExpressionResultType ResultType { get; set; }

        public ExpressionResultType GetResultType() => ResultType;

        /// <summary>The unit the function's real value is in (Unitless for none).</summary>
        public Dorvetec.DorvetecEnums.UnitType UnitType { get; set; }

        public Dorvetec.DorvetecEnums.UnitType GetUnitType() => UnitType;

        /// <summary>Whether expressions may call the function on another object; one not public is called from its own object only.</summary>
        public bool IsPublic { get; set; }

        public bool GetIsPublic() => IsPublic;

        /// <summary>Whether the function is kept only for older models and no longer offered for new expressions.</summary>
        public bool IsDeprecated { get; set; }

        public bool GetIsDeprecated() => IsDeprecated;

        /// <summary>The model whose function list holds the function (set when the list takes it).</summary>
        public global::App.Facility.FacilityModel Owner { get; set; }

        /// <summary>Whether the function is defined by this model object itself (compared by reference).</summary>
        public bool IsOwnedBy(global::App.Model.PropertyGridContext context)
        {
            return (object)Owner == context;
        }

        public override string ToString() => Name;

        // The property grid shows a function under its name and description, with the items it is given.
        string PropertyGrid.IGridObject.GetGridObjectClassName() => "[Function]";

        string PropertyGrid.IGridObject.GetGridObjectDescription() => Description;

        string PropertyGrid.IGridObject.GetGridObjectInstanceName() => Name;

        PropertyGrid.GridItemList PropertyGrid.IGridObject.GetGridPropertyItemList(PropertyGrid.GridItemList initialList, global::App.Model.PropertyGridContext propertyBagDefinition) => initialList;
    }
}
