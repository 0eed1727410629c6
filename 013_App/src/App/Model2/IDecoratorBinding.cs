using System.Collections.Generic;
using Displays;
using Presentation;

namespace App.Model2
{
	/// <summary>
	/// Binds a decorator and its width to a path and exposes surfaces of repeated parts.
	/// </summary>
	internal interface IDecoratorBinding
	{
		// Decorator simple model displayable owned by the path.
		PathDecorator Decorator { get; set; }

		IEnumerable<SurfaceAddress> RepeatPartSurfaceInfo { get; }

		// Width for the decorator.
		double DecoratorWidth { get; set; }
	}
}
