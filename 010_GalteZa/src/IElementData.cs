namespace GalteZa
{
    /// <summary>
    /// Runtime view shared by every element: properties, states, events and context.
    /// </summary>
    public interface IElementData
    {
        /// <summary>
        /// Used to access the object's run-time property values. Property values are read and written with PropertyReader structs.
        /// </summary>
        IPropertyReaders Properties { get; }

        /// <summary>
        /// Used to access the object's run-time states. Property values are read and written with StateReader structs.
        /// </summary>
        IStates States { get; }

        /// <summary>
        /// Used to access the object's run-time events. Events are used in code to respond to and fire custom events.
        /// </summary>
        IEvents Events { get; }

        /// <summary>
        /// Used to get the hierarchical instance name (for example, if the run-time object name is "SanFrancisco" and it belongs
        /// to "MyServerList", the Hierarchical Display Name would be "MyServerList.SanFrancisco")
        /// </summary>
        string HierarchicalDisplayName { get; }

        /// <summary>
        /// Used to access the execution context of the current execution context (ie: the data and methods used during the execution of the code).
        /// </summary>
        IExecutionContext ExecutionContext { get; }
    }
}
