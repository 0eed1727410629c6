using System;
using System.Drawing;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a user-defined element: its name, its properties, states, events and functions, and how its run-time elements are made.
	/// </summary>
	public interface IElementDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		void DefineSchema(IElementSchema schema);
		/// <summary>Creates the run-time element over its data.</summary>
		IElement CreateElement(IElementData data);
	}
}
