using System;
using System.Drawing;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a user-defined step: its name, its properties and how its steps are made.
	/// </summary>
	public interface IStepDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		/// <summary>The number of exits the step has, one or two.</summary>
		int NumberOfExits { get; }
		/// <summary>Adds the step's properties to the schema.</summary>
		void DefineSchema(IPropertyDefinitions schema);
		/// <summary>Creates a step that reads its properties through the given readers.</summary>
		IStep CreateStep(IPropertyReaders properties);
	}
}
