namespace PropertyGrid
{
    internal interface IGridPropertyProvider : global::PropertyGrid.IGridObject
    {
        /// <summary>
        /// Takes an existing list plus the property bag definition and returns the grid's property
        /// items. The flag's effect is not visible here.
        /// </summary>
        global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList p0, global::App.Model.PropertyGridContext propertyBagDefinition, bool p2);
    }
}
