using System;

namespace App.Model2
{
	/// <summary>
	/// Exposes the run space that holds the model's entities.
	/// </summary>
	internal interface IRunSpaceHost
	{
		// Object space for model entities.
		App.Facility.ObjectRunSpace ObjectRunSpace { get; }
	}
}
