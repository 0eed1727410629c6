using System.Collections;

namespace App.Support2
{
	/// <summary>
	/// A list that offers the values a property of one of its items may take.
	/// </summary>
	internal interface IValueProvider2
	{
		IList GetValuesFor(string propertyName, object component);
	}
}
