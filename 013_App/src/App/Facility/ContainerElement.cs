namespace App.Facility
{
    using App.Model;

    /// <summary>
    /// A property that names a node: the steps' and elements' node name properties (the node to
    /// travel to, search from or drop off at). Object reference properties accept it as a source of
    /// nodes, and a row's value of it is read through NodeNameProperty.
    /// </summary>
    internal class ContainerElement : App.Properties.ObjectReferenceProperty
    {
        public ContainerElement(string name) : base(name, Dorvetec.DorvetecEnums.ValidObjectType.Node)
        {
        }

        /// <summary>
        /// A row's value of a node name property is a NodeNameProperty, which resolves the name to
        /// the node at run time.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new NodeNameProperty(this, row);
        }
    }
}
