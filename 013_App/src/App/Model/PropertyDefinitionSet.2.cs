namespace App.Model
{
    using System.Collections.Generic;
    using App.Bindings;
    using App.Properties;
    using ValueProviders;

    /// <summary>
    /// The rest of PropertyDefinitionSet: the bag nodes it keeps for its properties, by the
    /// properties' positions (the defaults this set gives each property in place of its own),
    /// its lookups by name, and the repeating property it belongs to.
    /// </summary>
    internal sealed partial class PropertyDefinitionSet
    {
        private readonly List<BagNode> bags = new List<BagNode>();

        public List<BagNode> Bags => bags;

        public List<BagNode> dvF => Bags;

        /// <summary>The repeating property whose rows these definitions are the columns of, or null.</summary>
        public RepeatingPropertyDefinition RepeatingParent => repeatingParent as RepeatingPropertyDefinition;

        /// <summary>
        /// The definition with this name, or null. Names compare as the model compares them, except
        /// in Exact mode, where the case must match too; in Own mode only a definition this set
        /// owns (not one it shares with another set) is found. Other modes are passed on unused.
        /// </summary>
        public PropertyDefinition FindPropertyDefinition(string name, RuleOrigin origin)
        {
            PropertyDefinition found = this[name];
            if (found == null)
                return null;
            if (origin == RuleOrigin.Exact && !string.Equals(found.Name, name, System.StringComparison.Ordinal))
                return null;
            if (origin == RuleOrigin.Own && !ReferenceEquals(found.Owner, this))
                return null;
            return found;
        }

        public PropertyDefinition A(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition Find(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition FindByName(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition FindProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition GetProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);

        public PropertyDefinition GetOwnProperty(string name, RuleOrigin origin) => FindPropertyDefinition(name, origin);
    }
}
