namespace ValueProviders
{
	/// <summary>
	/// A named group (category) of properties in the property grid, with its description and
	/// whether it starts expanded. A group may sit inside a parent group, which must be listed
	/// before it.
	/// </summary>
	internal class PropertyGroup
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public bool InitiallyExpanded { get; set; }

		public PropertyGroup ParentGroup { get; set; }

		public PropertyGroup GetParentGroup()
		{
			return ParentGroup;
		}

		public PropertyGroup Property() => GetParentGroup();

		public void A(PropertyGroup parentGroup) => ParentGroup = parentGroup;

		/// <summary>
		/// Groups are named with their display text, so the name is what the grid shows.
		/// </summary>
		public string GetDisplayName()
		{
			return Name;
		}

		public string DisplayName() => GetDisplayName();
	}
}
