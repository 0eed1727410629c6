namespace ObjectRuntime
{

    /// <summary>
    /// The three runspaces form a chain. ContextElementRunSpace belongs to this element,
    /// ParentObjectRunSpace to the object holding it, and AssociatedObjectRunSpace to the child
    /// object.
    /// </summary>
    public interface IObjectRunContext : Licensing.IContextElement
    {
        global::App.Elements.ElementRunSpace ContextElementRunSpace { get; }

        /// <summary>
        /// gets the child object's runspace for this context element.  
        /// In particular for the DataSource object it will be the "ContextElement.AssociatedObject.RunSpace", e.g. - the modelentity instance
        /// </summary>
        /// <seealso cref="ParentObjectRunSpace"/>
        /// <seealso cref="TableRowSource"/>
        global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace { get; }

        /// <summary>
        /// The parent object runspace for this context element.
        /// In particular, for a DataSource object, it will be the ContextElement RunSpace - e.g. - the object instance containing the ModelEntity.
        /// </summary>
        /// <seealso cref="AssociatedObjectRunSpace"/>
        /// <seealso cref="TableRowSource"/>
        global::App.Facility.ObjectRunSpace ParentObjectRunSpace { get; }

        /// <summary>
        /// The model object whose table rows are reached through GetTableRowReferences.
        /// </summary>
        s.ModelObject TableRowSource { get; }

        Statistics.BindingContext GetTableRowReferences();
    }
}
