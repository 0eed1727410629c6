/*
 * A named configuration owned by one importer, which it notifies whenever its name changes.
 */
namespace App.Support
{
    internal class Configuration2
    {
		public ValueProviders.ImporterBase GetOwner()
		{
			return owner;
		}

		private readonly ValueProviders.ImporterBase owner;

		private string name;

		private Configuration2()
		{
		}

		public Configuration2(ValueProviders.ImporterBase importer, string value)
		{
			owner = importer;
			name = value;
		}

		public string GetName()
		{
			return name;
		}

		public string a() => GetName();

		public string GetDisplayName() => GetName();

		public void SetName(string value)
		{
			// The old name is kept so the owner can act on the rename after the new name is set.
			string oldName = name;
			name = value;
			this.GetOwner().NotifyConfigurationNameChanged(this, oldName);
		}
    }
}
