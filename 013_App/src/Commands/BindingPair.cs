namespace Commands
{
    /// <summary>
    /// One table binding as the binding menus list it: the data binding's name, the name of the
    /// table it belongs to, and whether the binding is a multi-binding. Values are set once.
    /// </summary>
    internal sealed class BindingPair<TDataBindingName, TTableName, TMultiBinding>
    {
        public BindingPair(TDataBindingName dataBindingName, TTableName tableName, TMultiBinding multiBinding)
        {
            DataBindingName = dataBindingName;
            TableName = tableName;
            MultiBinding = multiBinding;
        }

        public TDataBindingName DataBindingName { get; }

        public TTableName TableName { get; }

        public TMultiBinding MultiBinding { get; }
    }
}
