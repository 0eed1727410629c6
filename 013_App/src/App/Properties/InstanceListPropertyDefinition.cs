using App.Model;

namespace App.Properties
{
    /// <summary>
    /// The base of a property definition whose value names a list of the model's instances (a
    /// transporter list, ...): the kind of list it refers to.
    /// </summary>
    internal abstract class InstanceListPropertyDefinition : PropertyDefinition
    {
        protected InstanceListPropertyDefinition(string name)
            : base(name)
        {
        }

        public abstract Dorvetec.ListType ListType { get; }
    }
}
