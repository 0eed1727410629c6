namespace App.Model
{
    using System.Collections.Generic;
    using ValueProviders;

    /// <summary>
    /// The rest of PropertyDefinitionSet: the bag nodes it keeps for its properties, by the
    /// properties' positions (the defaults this set gives each property in place of its own).
    /// </summary>
    internal sealed partial class PropertyDefinitionSet
    {
        private readonly List<BagNode> bags = new List<BagNode>();

        public List<BagNode> Bags => bags;
    }
}
