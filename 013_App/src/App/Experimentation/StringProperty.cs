using App.Model;

namespace App.Experimentation {
	/// <summary>
	/// A property whose text names an item (a neural network model); each row's value is
	/// compiled and resolved by StringPropertyBase.
	/// </summary>
	internal class StringProperty : PropertyDefinition {

		public StringProperty(string name) : base(name) {

		}

		public override PropertyInstance CreateInstance(TableRow row) {
			return new StringPropertyBase(this, row);
		}
	}
}
